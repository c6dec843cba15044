using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StandInServer;
using VpxClientCommon;
using VpxClientCommon.DatastoreBrowserClient;
using VpxClientCommon.DatastoreBrowserClient.Private;
using Xunit;
using FileInfo = Vmomi.Host.DatastoreBrowser.FileInfo;

namespace Tests
{
   /// <summary>The datastore browser: the pickers, the existence checks, the explorer, the file operations and transfers.</summary>
   public class BrowserTests : IDisposable
   {
      private readonly Server mServer = Sample.Load();
      private readonly DatastoreBrowserClipboard mClipboard = DatastoreBrowserClipboard.Instance;

      public void Dispose()
      {
         foreach (Form form in Application.OpenForms.OfType<Form>().Where(f => f is DatastoreExplorerForm || f is FileTransferProgressBar).ToList()) {
            form.Dispose();
         }
         mClipboard.FlushClipboard();
      }

      private Vmomi.Datastore Store(string name)
      {
         return mServer.Objects.OfType<Vmomi.Datastore>().First(d => d.GetSummary().Name == name);
      }

      /// <summary>The local file or folder a datastore path ("[ds] dir/x") names.</summary>
      private string Local(string datastorePath)
      {
         return mServer.LocalPathOf(null, datastorePath);
      }

      private static string NewTempFolder()
      {
         string dir = Path.Combine(Path.GetTempPath(), "vpxbrowse-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }

      #region Windows

      /// <summary>
      /// Runs show, which opens a modal window; the first visible modal window that which accepts
      /// goes to answer (once), and is closed after it when still open.
      /// </summary>
      private static void OnModal(Func<Form, bool> which, Action show, Action<Form> answer)
      {
         using (Timer timer = new Timer { Interval = 50 }) {
            timer.Tick += delegate {
               Form form = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f.Modal && which(f));
               if (form != null) {
                  timer.Stop();
                  answer(form);
                  if (form.Visible) {
                     form.Close();
                  }
               }
            };
            timer.Start();
            show();
         }
      }

      private static bool IsMessageBox(Form f) { return f.GetType().Name == "MessageBoxForm"; }

      /// <summary>Answers the message box that show opens with the button; returns its caption.</summary>
      private static string AnswerBox(Action show, string button)
      {
         string caption = null;
         OnModal(IsMessageBox, show, box => {
            caption = box.Text;
            box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
         });
         return caption;
      }

      private static string[] Names(ListView list)
      {
         return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
      }

      /// <summary>In the picker: waits for the entry and selects it.</summary>
      private static void Select(Form picker, string name)
      {
         ListView list = Ui.Find<ListView>(picker, "mListViewFiles");
         Assert.True(Ui.PumpUntil(() => Names(list).Contains(name) && Ui.Find<ComboBox>(picker, "mComboBoxFileType").Enabled),
                     name + " not in " + string.Join(",", Names(list)));
         list.SelectedItems.Clear();
         list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
      }

      /// <summary>In the picker: selects the entry and presses OK (Open).</summary>
      private static void Open(Form picker, string name)
      {
         Select(picker, name);
         Ui.Find<Button>(picker, "mButtonOK").PerformClick();
      }

      private static void DoubleClick(Form picker, string name)
      {
         Select(picker, name);
         typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Ui.Find<ListView>(picker, "mListViewFiles"), new object[] { EventArgs.Empty });
      }

      /// <summary>The names the picker lists once it has listed something.</summary>
      private static string[] Listed(Form picker)
      {
         ListView list = Ui.Find<ListView>(picker, "mListViewFiles");
         Ui.PumpUntil(() => list.Items.Count > 0 && Ui.Find<ComboBox>(picker, "mComboBoxFileType").Enabled);
         return Names(list);
      }

      private static void Pick(Action browse, Action<Form> answer)
      {
         OnModal(f => f is DatastoreBrowserForm, browse, answer);
      }

      #endregion

      #region Picking

      [Fact]
      public void PicksAnIsoImageAmongTheDatastoresAndVmimages()
      {
         var ui = new DatastoreBrowserUserInterface(mServer.Service, null, Store("datastore1").GetBrowser());
         string path = null;
         string[] stores = null, files = null;
         Pick(() => ui.BrowseForIsoImage(out path), picker => {
            stores = Listed(picker);
            Open(picker, "datastore1");
            Open(picker, "iso");
            files = Listed(picker);
            Open(picker, "tools-installer.iso");
         });
         Assert.Equal(new[] { "datastore1", "vmimages" }, stores);
         Assert.Equal(new[] { "tools-installer.iso" }, files);
         Assert.Equal("[datastore1] iso/tools-installer.iso", path);
      }

      [Fact]
      public void PicksADiskWithItsDetailsAndDatastore()
      {
         Vmomi.Vm.DatastoreInfoArray infos = new Vmomi.Vm.DatastoreInfoArray();
         foreach (string host in new[] { "host-01.lab.local", "host-03.lab.local" }) {
            foreach (Vmomi.Vm.DatastoreInfo info in mServer.DatastoreInfosFor(mServer.Find<Vmomi.HostSystem>(host))) {
               infos.Append(info);
            }
         }
         var ui = new DatastoreBrowserUserInterface(mServer.Service, infos, null);
         var flat = new VirtualInfrastructure.TypeArray();
         flat.Append(typeof(Vmomi.Vm.Device.VirtualDisk.FlatVer2BackingInfo));
         string path = null;
         string[] stores = null, files = null;
         Vmomi.Host.DatastoreBrowser.VmDiskInfo disk = null;
         Vmomi.Vm.DatastoreInfo store = null;
         Pick(() => ui.BrowseForVmDisk(out path, flat, out disk, out store), picker => {
            stores = Listed(picker);
            Open(picker, "local-store");
            Open(picker, "build-01");
            files = Listed(picker);
            Open(picker, "build-01.vmdk");
         });
         Assert.Equal(new[] { "datastore1", "local-store" }, stores);
         Assert.Equal(new[] { "build-01.vmdk" }, files);
         Assert.Equal("[local-store] build-01/build-01.vmdk", path);
         Assert.Equal(1048576L, disk.CapacityKb);
         Assert.True(disk.Thin);
         Assert.Equal(7, disk.HardwareVersion);
         Assert.Equal("local-store", store.Datastore.Name);
      }

      [Fact]
      public void PicksAFileOrAFolderFromAStartingPath()
      {
         var ui = new DatastoreBrowserUserInterface(mServer.Service, null, Store("datastore1").GetBrowser());
         string file = null, folder = null;
         string[] files = null, folders = null;
         Pick(() => ui.BrowseForFiles("[datastore1] web-01/web-01.vmx", out file), picker => {
            files = Listed(picker);
            Open(picker, "web-01.log");
         });
         Pick(() => ui.BrowseForFolders("[datastore1] web-01/web-01.vmx", out folder), picker => {
            Ui.Find<Button>(picker, "mButtonUpOneLevel").PerformClick();
            folders = Listed(picker);
            DoubleClick(picker, "iso");
         });
         Assert.Equal(new[] { "web-01.log", "web-01.nvram", "web-01.vmdk", "web-01.vmx" }, files);
         Assert.Equal("[datastore1] web-01/web-01.log", file);
         Assert.Equal(new[] { "iso", "web-01" }, folders);
         Assert.Equal("[datastore1] iso", folder);
      }

      [Fact]
      public void ShowsTheHostsVmimagesOnASingleHostConnection()
      {
         string dir = NewTempFolder();
         Directory.CreateDirectory(Path.Combine(dir, "store1"));
         Directory.CreateDirectory(Path.Combine(dir, "images", "floppies"));
         File.WriteAllText(Path.Combine(dir, "images", "floppies", "boot.flp"), "floppy");
         File.WriteAllText(Path.Combine(dir, "inventory.xml"),
            "<inventory name='esx-01' singleHost='true' vmimages='images'>" +
            "<about name='Host Server' version='1.0.0' build='2001' productLineId='esx' apiType='HostAgent' apiVersion='1.0'/>" +
            "<datacenter name='ha-datacenter'><host name='esx-01' productLineId='esx'/><datastore name='store1' folder='store1'/></datacenter>" +
            "</inventory>");
         Server server = Server.Load(Path.Combine(dir, "inventory.xml"));
         Vmomi.Datastore store1 = server.Objects.OfType<Vmomi.Datastore>().Single();
         var ui = new DatastoreBrowserUserInterface(server.Service, null, store1.GetBrowser());
         string path = null;
         string[] stores = null;
         Pick(() => ui.BrowseForFloppyImage(out path), picker => {
            stores = Listed(picker);
            Open(picker, "vmimages");
            Open(picker, "floppies");
            Open(picker, "boot.flp");
         });
         Assert.Equal(new[] { "store1", "vmimages" }, stores);
         Assert.Equal("[] /vmimages/floppies/boot.flp", path);
      }

      [Fact]
      public void NamesANewFileRefusingAnExistingNameAndAReadOnlyStore()
      {
         string roFolder = NewTempFolder();
         Vmomi.HostSystem host = mServer.Find<Vmomi.HostSystem>("host-03.lab.local");
         Vmomi.Datastore ro = mServer.AddDatastore(mServer.Find<Vmomi.Datacenter>("Lab"), "ro-store", roFolder, 1 << 30, true);
         mServer.MountDatastore(ro, host);
         var ui = new DatastoreBrowserUserInterface(mServer.Service, mServer.DatastoreInfosFor(host), null);
         string path = null;
         string warning = null;
         int errors = 0;
         Pick(() => ui.BrowseNewFloppyImage(out path), picker => {
            warning = AnswerBox(() => DoubleClick(picker, "ro-store"), "OK");
            Assert.Contains("ro-store", Listed(picker));
            DoubleClick(picker, "local-store");
            DoubleClick(picker, "floppy");
            Assert.Equal(new[] { "drivers.flp" }, Listed(picker));
            TextBox name = Ui.Find<TextBox>(picker, "mTextBoxFileName");
            name.Text = "drivers.flp";
            OnModal(f => f is VpxClientCommon.Forms.ErrorForm, () => Ui.Find<Button>(picker, "mButtonOK").PerformClick(), f => errors++);
            Assert.True(picker.Visible);
            name.Text = "blank.flp";
            Ui.Find<Button>(picker, "mButtonOK").PerformClick();
         });
         Assert.NotNull(warning);
         Assert.Equal(1, errors);
         Assert.Equal("[local-store] floppy/blank.flp", path);
      }

      #endregion

      [Fact]
      public void ChecksThatFilesExistWithoutAWindow()
      {
         var ui = new DatastoreBrowserUserInterface(mServer.Service, null, Store("local-store").GetBrowser());
         int forms = Application.OpenForms.Count;
         var folders = new Vmomi.Host.DatastoreBrowser.QueryArray();
         folders.Append(new Vmomi.Host.DatastoreBrowser.FolderQuery());
         FileInfo info;

         Assert.True(ui.CheckFileExists("[local-store] build-01/build-01.vmx"));
         Assert.False(ui.CheckFileExists("[local-store] build-01/none.vmx"));
         Assert.False(ui.CheckFileExists("[datastore1] iso/tools-installer.iso"));
         Assert.False(ui.CheckFileExists("local-store/build-01"));
         Assert.True(ui.CheckFileExists("[local-store] floppy", out info, folders, true));
         Assert.IsType<Vmomi.Host.DatastoreBrowser.FolderInfo>(info);
         Assert.True(ui.CheckFileExists("[local-store] floppy", out info, folders));
         Assert.Null(info);
         Assert.True(ui.CheckIfFileExists("[local-store] floppy/drivers.flp", SearchFileTypes.FLOPPY_IMAGE_FILE));
         Assert.False(ui.CheckIfFileExists("[local-store] floppy/drivers.flp", SearchFileTypes.ISO_IMAGE_FILE));
         Assert.Equal(forms, Application.OpenForms.Count);
      }
   }
}
