/*
 * Drives the datastore browser's windows and commands against a server loaded from a sample
 * inventory, and checks the results both in the UI and in the local folders behind each datastore.
 * xUnit builds a new instance of the class for every test, so each test loads its own server. All
 * tests share the clipboard's static Instance, which Dispose flushes, along with closing leftover
 * explorer and progress windows. Modal pickers and dialogs are answered from inside their own
 * message loop by OnModal. The tests wait by polling with Ui.PumpUntil, and Local maps a datastore
 * path to a local path so file operations can be checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StandInServer;
using VpxClientCommon;
using VpxClientCommon.DatastoreBrowserClient;
using Xunit;
using FileInfo = Vmomi.Host.DatastoreBrowser.FileInfo;

namespace Tests
{
   /// <summary>The datastore browser: the pickers, the existence checks, the explorer, the file operations and transfers.</summary>
   public class BrowserTests : IDisposable
   {
      /// <summary>
      /// How long to wait for a picker's listing: it is made on a pool thread, and when other work
      /// holds the pool's threads a new one can be long in coming.
      /// </summary>
      private const int Slow = 30000;

      /// <summary>
      /// xUnit constructs the class once per [Fact], so this runs for every test, and changes a
      /// test makes with MountDatastore or AddDatastore apply to this test's server.
      /// </summary>
      private readonly Server mServer = Sample.Load();
      /// <summary>
      /// The same static Instance is used in every test. Dispose flushes it, and the
      /// completion-handler test detaches its handlers in a finally block.
      /// </summary>
      private readonly DatastoreBrowserClipboard mClipboard = DatastoreBrowserClipboard.Instance;

      public void Dispose()
      {
         // ToList snapshots the matching forms first, because disposing a form removes it from
         // Application.OpenForms, which would otherwise change while it is being enumerated.
         // Explore relies on this cleanup, since it asserts that exactly one explorer form is
         // open.
         foreach (Form form in Application.OpenForms.OfType<Form>().Where(f => f is DatastoreExplorerForm || f is FileTransferProgressBar).ToList()) {
            form.Dispose();
         }
         mClipboard.FlushClipboard();
      }

      private Vmomi.Datastore Store(string name)
      {
         // First throws if no datastore has that summary name, so a misspelled name fails the test
         // at this point.
         return mServer.Objects.OfType<Vmomi.Datastore>().First(d => d.GetSummary().Name == name);
      }

      /// <summary>The local file or folder a datastore path ("[ds] dir/x") names.</summary>
      private string Local(string datastorePath)
      {
         // Tests use this to check the effect of a browser operation on disk, for example that
         // Local("[datastore1] backups") exists after NewFolder.
         return mServer.LocalPathOf(null, datastorePath);
      }

      private static string NewTempFolder()
      {
         // The "N" format gives 32 hex digits with no dashes, so each call creates a distinct
         // folder, and tests never share one.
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
         // An exception thrown by answer is stored here rather than thrown inside the Tick
         // handler, where it would surface from the modal message loop instead of from the test.
         Exception failed = null;
         // This is the WinForms Timer, which ticks on the UI thread. While show() blocks in the
         // modal window's message loop, that loop still dispatches the ticks, so the handler can
         // find and answer the dialog. The 50 ms interval sets how often the open forms are
         // polled.
         using (Timer timer = new Timer { Interval = 50 }) {
            timer.Tick += delegate {
               // Requiring both Visible and Modal skips hidden forms and the modeless explorer
               // window. Only the predicate tells one modal dialog from another.
               Form form = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f.Modal && which(f));
               if (form != null) {
                  // The timer is stopped before answer runs, so answer runs only once. This
                  // matters when answer itself opens a nested modal loop, which would keep
                  // dispatching ticks.
                  timer.Stop();
                  try {
                     answer(form);
                  } catch (Exception e) {
                     failed = e;
                  }
                  // The answer may already have closed the form, for example by clicking a button
                  // that ends the dialog. Otherwise it is closed here, so show() returns and the
                  // test continues.
                  if (form.Visible) {
                     form.Close();
                  }
               }
            };
            timer.Start();
            // The form is polled for only while show() runs. If the dialog appears after show()
            // returns, it is never answered, which is why the copy test keeps pumping inside its
            // show delegate.
            show();
         }
         if (failed != null) {
            // The exception is rethrown after show() returns, and Capture keeps its original stack
            // trace.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed).Throw();
         }
      }

      /// <summary>
      /// This matches only by the runtime type's simple name, so any form class named
      /// MessageBoxForm counts, whatever its namespace.
      /// </summary>
      private static bool IsMessageBox(Form f) { return f.GetType().Name == "MessageBoxForm"; }

      /// <summary>Answers the message box that show opens with the button; returns its caption.</summary>
      private static string AnswerBox(Action show, string button)
      {
         string caption = null;
         OnModal(IsMessageBox, show, box => {
            caption = box.Text;
            // The "&" mnemonic markers are removed, so a button labelled "&Yes" matches "Yes". If
            // no button matches, First throws, and OnModal rethrows that in the test.
            box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
         });
         // The caption is the box's window title (box.Text), which the tests compare with resource
         // strings such as ConfirmDelete.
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
         // Two things are awaited: the entry being listed, and the file-type combo being enabled,
         // which Listed also treats as the end of a listing. The failure message shows what was
         // listed instead.
         Assert.True(Ui.PumpUntil(() => Names(list).Contains(name) && Ui.Find<ComboBox>(picker, "mComboBoxFileType").Enabled, Slow),
                     name + " not in " + string.Join(",", Names(list)));
         // ListView allows multiple selection by default, so the old selection is cleared first,
         // leaving only the named entry selected.
         list.SelectedItems.Clear();
         list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
      }

      /// <summary>In the picker: selects the entry and presses OK (Open).</summary>
      private static void Open(Form picker, string name)
      {
         Select(picker, name);
         // In these tests, OK on a datastore or folder descends into it, as in "datastore1" and
         // then "iso". OK on a file ends the pick and fills the out path.
         Ui.Find<Button>(picker, "mButtonOK").PerformClick();
      }

      private static void DoubleClick(Form picker, string name)
      {
         Select(picker, name);
         // OnDoubleClick is protected on Control, so it is invoked through reflection with
         // NonPublic and Instance flags. This raises the list's DoubleClick event on the entry
         // just selected, as a real double-click would.
         typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Ui.Find<ListView>(picker, "mListViewFiles"), new object[] { EventArgs.Empty });
      }

      /// <summary>The names the picker lists once it is done listing.</summary>
      private static string[] Listed(Form picker)
      {
         // Listing runs on a pool thread, so this waits up to Slow (30 s) for the combo to be
         // re-enabled before reading the names.
         Assert.True(Ui.PumpUntil(() => Ui.Find<ComboBox>(picker, "mComboBoxFileType").Enabled, Slow));
         return Names(Ui.Find<ListView>(picker, "mListViewFiles"));
      }

      private static void Pick(Action browse, Action<Form> answer)
      {
         // The predicate picks out the picker window, so message boxes or error forms that the
         // answer opens are not taken for it.
         OnModal(f => f is DatastoreBrowserForm, browse, answer);
      }

      #endregion

      #region Picking

      [Fact]
      public void PicksAnIsoImageAmongTheDatastoresAndVmimages()
      {
         // A null datastore-info list is passed here. With it, the first level lists datastore1
         // together with vmimages.
         var ui = new DatastoreBrowserUserInterface(mServer.Service, null, Store("datastore1").GetBrowser());
         string path = null;
         string[] stores = null, files = null;
         // The picker starts at the datastore level. The answer records that level, descends
         // through datastore1 and then iso, records the folder, and opens the image.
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
         Vmomi.HostSystem host = mServer.Find<Vmomi.HostSystem>("host-01.lab.local");
         // local-store is mounted before DatastoreInfosFor(host) is read, so the datastore level
         // lists it next to datastore1.
         mServer.MountDatastore(Store("local-store"), host);
         var ui = new DatastoreBrowserUserInterface(mServer.Service, mServer.DatastoreInfosFor(host), host.GetDatastoreBrowser());
         var flat = new VirtualInfrastructure.TypeArray();
         // The one-element TypeArray is passed to BrowseForVmDisk as its type-list argument.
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
         // 1048576 KB is 1 GiB. The capacity, thin flag and hardware version 7 are the disk's
         // details as the sample inventory gives them.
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
         // The starting path names a file in web-01, so the first listing is that folder's four
         // files.
         Pick(() => ui.BrowseForFiles("[datastore1] web-01/web-01.vmx", out file), picker => {
            files = Listed(picker);
            Open(picker, "web-01.log");
         });
         Pick(() => ui.BrowseForFolders("[datastore1] web-01/web-01.vmx", out folder), picker => {
            Listed(picker);
            // Going up from web-01 reaches the datastore root. The folder browse lists only the
            // folders iso and web-01 there.
            Ui.Find<Button>(picker, "mButtonUpOneLevel").PerformClick();
            folders = Listed(picker);
            DoubleClick(picker, "iso");
         });
         // After a folder browse, a file browse opens the folder that is double-clicked.
         string iso = null;
         Pick(() => ui.BrowseForFiles("[datastore1] web-01/web-01.vmx", out iso), picker => {
            Listed(picker);
            Ui.Find<Button>(picker, "mButtonUpOneLevel").PerformClick();
            // This browse starts in web-01 again, and going up then double-clicking iso descends
            // into iso before the image is opened.
            DoubleClick(picker, "iso");
            Open(picker, "tools-installer.iso");
         });
         Assert.Equal(new[] { "web-01.log", "web-01.nvram", "web-01.vmdk", "web-01.vmx" }, files);
         Assert.Equal("[datastore1] web-01/web-01.log", file);
         Assert.Equal(new[] { "iso", "web-01" }, folders);
         Assert.Equal("[datastore1] iso", folder);
         Assert.Equal("[datastore1] iso/tools-installer.iso", iso);
      }

      [Fact]
      public void ShowsTheHostsVmimagesOnASingleHostConnection()
      {
         string dir = NewTempFolder();
         Directory.CreateDirectory(Path.Combine(dir, "store1"));
         Directory.CreateDirectory(Path.Combine(dir, "images", "floppies"));
         File.WriteAllText(Path.Combine(dir, "images", "floppies", "boot.flp"), "floppy");
         // With singleHost='true' and vmimages='images', the host's vmimages are served from the
         // local images folder. The picker then lists vmimages next to store1.
         File.WriteAllText(Path.Combine(dir, "inventory.xml"),
            "<inventory name='host-a' singleHost='true' vmimages='images'>" +
            "<about name='Host Server' version='1.0.0' build='2001' productLineId='esx' apiType='HostAgent' apiVersion='1.0'/>" +
            "<datacenter name='dc-a'><host name='host-a' productLineId='esx'/><datastore name='store1' folder='store1'/></datacenter>" +
            "</inventory>");
         // This test loads its own inventory rather than using mServer, so only store1 exists and
         // Single() holds.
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
         // A vmimages file comes back with empty datastore brackets followed by an absolute path,
         // not in the "[store] dir/file" form.
         Assert.Equal("[] /vmimages/floppies/boot.flp", path);
      }

      [Fact]
      public void NamesANewFileRefusingAnExistingNameAndAReadOnlyStore()
      {
         string roFolder = NewTempFolder();
         Vmomi.HostSystem host = mServer.Find<Vmomi.HostSystem>("host-03.lab.local");
         // ro-store lives in a new temp folder and is mounted on host-03, so the picker for that
         // host lists it.
         Vmomi.Datastore ro = mServer.AddDatastore(mServer.Find<Vmomi.Datacenter>("Lab"), "ro-store", roFolder, 1 << 30, true);
         mServer.MountDatastore(ro, host);
         var ui = new DatastoreBrowserUserInterface(mServer.Service, mServer.DatastoreInfosFor(host), host.GetDatastoreBrowser());
         string path = null;
         string warning = null;
         int errors = 0;
         Pick(() => ui.BrowseNewFloppyImage(out path), picker => {
            // Double-clicking ro-store opens a message box, and its caption is kept as the
            // warning. The check after it shows that the picker stays at the datastore level.
            warning = AnswerBox(() => DoubleClick(picker, "ro-store"), "OK");
            Assert.Contains("ro-store", Listed(picker));
            DoubleClick(picker, "local-store");
            DoubleClick(picker, "floppy");
            // The floppy folder already holds drivers.flp, so naming a new file with that name
            // must be refused.
            Assert.Equal(new[] { "drivers.flp" }, Listed(picker));
            TextBox name = Ui.Find<TextBox>(picker, "mTextBoxFileName");
            name.Text = "drivers.flp";
            // OK with an existing name opens one ErrorForm, which is closed after being counted.
            // The picker stays visible, and the second name, blank.flp, completes the pick.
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
         // The form count is taken before and compared after, to show that none of these checks
         // opens a window.
         int forms = Application.OpenForms.Count;
         var folders = new Vmomi.Host.DatastoreBrowser.QueryArray();
         folders.Append(new Vmomi.Host.DatastoreBrowser.FolderQuery());
         FileInfo info;

         Assert.True(ui.CheckFileExists("[local-store] build-01/build-01.vmx"));
         Assert.False(ui.CheckFileExists("[local-store] build-01/none.vmx"));
         // The browser is bound to local-store, so a path on datastore1 is reported missing even
         // though the file exists. A path without brackets, as in the next check, is also reported
         // missing.
         Assert.False(ui.CheckFileExists("[datastore1] iso/tools-installer.iso"));
         Assert.False(ui.CheckFileExists("local-store/build-01"));
         // With the folder query and a trailing true, info is filled with a FolderInfo. The same
         // call without the flag returns true but leaves info null.
         Assert.True(ui.CheckFileExists("[local-store] floppy", out info, folders, true));
         Assert.IsType<Vmomi.Host.DatastoreBrowser.FolderInfo>(info);
         Assert.True(ui.CheckFileExists("[local-store] floppy", out info, folders));
         Assert.Null(info);
         Assert.True(ui.CheckIfFileExists("[local-store] floppy/drivers.flp", SearchFileTypes.FLOPPY_IMAGE_FILE));
         // CheckIfFileExists also checks the kind: drivers.flp passes as a floppy image and fails
         // as an ISO image.
         Assert.False(ui.CheckIfFileExists("[local-store] floppy/drivers.flp", SearchFileTypes.ISO_IMAGE_FILE));
         Assert.Equal(forms, Application.OpenForms.Count);
      }

      #region Exploring

      private DatastoreExplorerForm Explore(string store, DatastoreExplorerControl.RegisterSelectedVMHandler registerVM = null,
                                            DatastoreExplorerControl.ExportMediaToLibraryHandler exportMedia = null,
                                            DatastoreExplorerControl.ImportMediaFromLibraryHandler importMedia = null)
      {
         // Explore opens a modeless window, so this returns at once. The form is then looked up in
         // OpenForms, and Single() relies on Dispose having closed earlier explorers.
         DatastoreBrowserUserInterface.Explore(mServer.Service, Store(store), registerVM, exportMedia, importMedia, mClipboard);
         DatastoreExplorerForm form = Application.OpenForms.OfType<DatastoreExplorerForm>().Single();
         // This waits for the first listing. Every datastore explored here has a non-empty root.
         Assert.True(Ui.PumpUntil(() => List(form).Items.Count > 0));
         return form;
      }

      private static DatastoreExplorerControl Explorer(Form form) { return Ui.Find<DatastoreExplorerControl>(form, "mExplorer"); }

      private static FileReport List(Form form) { return Ui.Find<FileView>(form, "mFileView").List; }

      /// <summary>
      /// The selection, as the file view reports it, is what Delete and Download take.
      /// </summary>
      private static System.Collections.ICollection Selection(Form form) { return Ui.Find<FileView>(form, "mFileView").GetSelections(); }

      /// <summary>Chooses the folder ("" the root) in the explorer's tree and waits for its list.</summary>
      private static void ChooseFolder(Form form, string folder)
      {
         FolderTree tree = Ui.Find<FolderTree>(form, "mTreeView");
         // The walk starts at the tree's root node. For example, "web-01" splits into one name,
         // and "" splits into none, which leaves the root selected.
         TreeNode node = tree.Nodes[0];
         foreach (string name in folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
            // Each level is expanded before its children are searched by their text.
            node.Expand();
            node = node.Nodes.Cast<TreeNode>().First(n => n.Text == name);
         }
         tree.SelectedNode = node;
         Label status = Ui.Find<Label>(form, "mStatusLabel");
         // The status label ends with the folder path, or with "]" for the root, as in
         // "[datastore1]". That is how the new listing is detected. The current text is shown if
         // the wait fails.
         Assert.True(Ui.PumpUntil(() => status.Text.EndsWith(folder == "" ? "]" : folder)), status.Text);
      }

      /// <summary>Selects the rows of the list with the names.</summary>
      private static void SelectRows(Form form, params string[] names)
      {
         FileReport list = List(form);
         // The method group Names(list).Contains is rebuilt on each poll, so the condition sees
         // the list's current names.
         Assert.True(Ui.PumpUntil(() => names.All(Names(list).Contains)), string.Join(",", Names(list)));
         list.SelectedItems.Clear();
         foreach (ListViewItem item in list.Items) {
            // Every row's Selected flag is set, leaving exactly the named rows selected.
            item.Selected = names.Contains(item.Text);
         }
      }

      private static string[] Row(Form form, string name)
      {
         // Sub-item texts are returned in column order. The tests read index 2 as size, 3 as type,
         // 4 as folder path and 5 as modification time.
         return List(form).Items.Cast<ListViewItem>().First(i => i.Text == name)
            .SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
      }

      private static string Search(Form form, string kind, string pattern)
      {
         SearchControl search = Ui.Find<SearchControl>(form, "mSearchControl");
         ComboBox kinds = Ui.Find<ComboBox>(search, "mComboBoxFileTypes");
         // The search kind is chosen by the item's ToString, which the tests match against
         // resource strings.
         kinds.SelectedItem = kinds.Items.Cast<object>().First(k => k.ToString() == kind);
         Ui.Find<TextBox>(search, "mTextBoxFileName").Text = pattern;
         Ui.Find<Button>(search, "mButtonStart").PerformClick();
         // The status is read right after Start, with no wait. The test relies on it already
         // showing the result, such as NoFilesFound.
         return Ui.Find<Label>(form, "mStatusLabel").Text;
      }

      private static void ExpandAll(TreeNodeCollection nodes)
      {
         // The nodes are snapshotted with ToList, because expanding a node can add to the
         // collections being walked.
         foreach (TreeNode node in nodes.Cast<TreeNode>().ToList()) {
            node.Expand();
            ExpandAll(node.Nodes);
         }
      }

      private static bool TransfersDone()
      {
         // This is also true before any progress bar appears. That is why most callers combine it
         // with a check that the expected file exists.
         return !Application.OpenForms.OfType<FileTransferProgressBar>().Any(f => f.Visible);
      }

      [Fact]
      public void ExploresTheFoldersAndSearchesBelowThem()
      {
         Form form = Explore("datastore1");
         FolderTree tree = Ui.Find<FolderTree>(form, "mTreeView");
         // The root tree node's children and the root list both show only the folders iso and
         // web-01.
         Assert.Equal(new[] { "iso", "web-01" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
         Assert.Equal(new[] { "iso", "web-01" }, Names(List(form)));

         ChooseFolder(form, "web-01");
         Assert.Equal(new[] { "web-01.log", "web-01.nvram", "web-01.vmdk", "web-01.vmx" }, Names(List(form)));
         string[] disk = Row(form, "web-01.vmdk");
         Assert.Equal(VpxClientCommonStrings.Private_IFileInfoItemImpl_VirtualDisk, disk[3]);
         Assert.Equal("[datastore1] web-01", disk[4]);
         Assert.StartsWith("1048576", disk[2]);
         // The modified column is compared with the local file's last write time, formatted by the
         // default ToString.
         Assert.Equal(File.GetLastWriteTime(Local("[datastore1] web-01/web-01.vmdk")).ToString(), disk[5]);

         string iso = VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_ISOImages;
         // Searching for ISO images below web-01 finds nothing. From the root, the search finds
         // the image in iso.
         Assert.Equal(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NoFilesFound, Search(form, iso, ""));
         ChooseFolder(form, "");
         Search(form, iso, "");
         Assert.Equal(new[] { "tools-installer.iso" }, Names(List(form)));
         // "web-01.v*" matches web-01.vmdk and web-01.vmx, but not web-01.nvram or web-01.log. The
         // results keep their own folder in the path column.
         Search(form, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_FilesAndFolders, "web-01.v*");
         Assert.Equal(new[] { "web-01.vmdk", "web-01.vmx" }, Names(List(form)));
         Assert.Equal("[datastore1] web-01", Row(form, "web-01.vmx")[4]);

         // A FetchCompleted handler that asks again, with no browser to fetch from, is answered
         // without another fetch.
         var loose = new VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItemImpl("/", "[datastore1]");
         int fired = 0;
         // Trace: the first event makes fired 1 and calls GetFiles again. Had that call raised the
         // event again, fired would reach 3. The assertion of 1 shows that the nested calls finish
         // without raising it.
         loose.FetchCompleted += delegate { if (++fired < 3) loose.GetFiles(); };
         Assert.Empty(loose.GetFiles());
         Assert.Equal(1, fired);
      }

      [Fact]
      public void MakesRenamesAndDeletesFolders()
      {
         Form form = Explore("datastore1");
         DatastoreExplorerControl explorer = Explorer(form);
         int errors = 0;
         // NewFolder opens the GetFolderName dialog. This delegate types the name and presses OK
         // in it.
         Action<string> newFolder = name => OnModal(f => f is GetFolderName, explorer.NewFolder, dialog => {
            Ui.Find<TextBox>(dialog, "mNameBox").Text = name;
            Ui.Find<Button>(dialog, "mOKButton").PerformClick();
         });
         // Two OnModal calls are nested. The outer one waits for an ErrorForm while the inner one
         // answers the name dialog with a blank name. Both timers tick in the same modal loops,
         // and the error is counted once.
         OnModal(f => f is VpxClientCommon.Forms.ErrorForm, () => newFolder("  "), f => errors++);
         Assert.Equal(1, errors);
         newFolder("backups");
         Assert.True(Directory.Exists(Local("[datastore1] backups")));
         Assert.True(Ui.PumpUntil(() => Names(List(form)).Contains("backups")));

         SelectRows(form, "iso");
         // RenameSelectedItem starts an inline edit. The edit box is the list's only TextBox
         // child, and FinishPendingInlineEditing commits the new text.
         Ui.Find<FileView>(form, "mFileView").RenameSelectedItem();
         List(form).Controls.OfType<TextBox>().Single().Text = "images";
         List(form).FinishPendingInlineEditing();
         Assert.True(Ui.PumpUntil(() => Directory.Exists(Local("[datastore1] images")) && Names(List(form)).Contains("images")));
         Assert.False(Directory.Exists(Local("[datastore1] iso")));

         SelectRows(form, "backups");
         // Answering "No" leaves the folder in place. The "Yes" answer that follows deletes it,
         // and its caption is checked against ConfirmDelete.
         AnswerBox(() => explorer.Delete(Selection(form)), "No");
         Assert.True(Directory.Exists(Local("[datastore1] backups")));
         string caption = AnswerBox(() => explorer.Delete(Selection(form)), "Yes");
         Assert.Equal(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ConfirmDelete, caption);
         Assert.True(Ui.PumpUntil(() => !Directory.Exists(Local("[datastore1] backups")) && !Names(List(form)).Contains("backups")));
      }

      [Fact]
      public void CutsCopiesAndMovesFiles()
      {
         Form form = Explore("datastore1");
         DatastoreExplorerControl explorer = Explorer(form);
         ChooseFolder(form, "web-01");
         SelectRows(form, "web-01.log");
         // Cut followed by Paste in another folder moves the file, so the source is gone once
         // transfers finish.
         explorer.Clip(DatastoreBrowserClipboard.OperationType.Cut);
         ChooseFolder(form, "iso");
         explorer.Paste();
         Assert.True(Ui.PumpUntil(() => File.Exists(Local("[datastore1] iso/web-01.log")) && TransfersDone()));
         Assert.False(File.Exists(Local("[datastore1] web-01/web-01.log")));

         // A copy pasted twice: the second asks before it replaces the file.
         ChooseFolder(form, "web-01");
         SelectRows(form, "web-01.nvram");
         explorer.Clip(DatastoreBrowserClipboard.OperationType.Copy);
         ChooseFolder(form, "iso");
         explorer.Paste();
         Assert.True(Ui.PumpUntil(() => File.Exists(Local("[datastore1] iso/web-01.nvram")) && TransfersDone()));
         // The pasted copy is changed locally, so the second paste must replace the contents for
         // the later comparison with the original to pass.
         File.WriteAllText(Local("[datastore1] iso/web-01.nvram"), "changed");
         string caption = null;
         // The overwrite prompt may appear only after Paste returns. Pumping until the caption is
         // set keeps show() running, and therefore OnModal polling, until the box has been
         // answered.
         OnModal(IsMessageBox, () => { explorer.Paste(); Ui.PumpUntil(() => caption != null); }, box => {
            caption = box.Text;
            box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick();
         });
         Assert.Equal(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ForceFileCaption, caption);
         string original = File.ReadAllText(Local("[datastore1] web-01/web-01.nvram"));
         Assert.True(Ui.PumpUntil(() => File.ReadAllText(Local("[datastore1] iso/web-01.nvram")) == original && TransfersDone()));

         // Move To another folder of the datastore, chosen in the dialog.
         ChooseFolder(form, "web-01");
         SelectRows(form, "web-01.vmx");
         OnModal(f => f is MoveToDlg, explorer.MoveTo, dialog => {
            NavView nav = Ui.Find<NavView>(dialog, "mNavViewCopy");
            // The dialog's navigation tree fills gradually, so it is expanded on every poll until
            // the datastore's node can be found.
            Assert.True(Ui.PumpUntil(() => { ExpandAll(nav.NavTree.Nodes); return nav.GetNode(Store("datastore1")) != null; }));
            nav.NavTree.SelectedNode = nav.GetNode(Store("datastore1"));
            FolderTree folders = Ui.Find<FolderTree>(dialog, "mTreeView");
            Assert.True(Ui.PumpUntil(() => folders.Nodes.Count > 0 && folders.Nodes[0].Nodes.Count > 0));
            folders.SelectedNode = folders.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "iso");
            Button move = Ui.Find<Button>(dialog, "mMoveButton");
            // Move is enabled only after a target folder is chosen. The dialog is answered once it
            // is enabled.
            Assert.True(Ui.PumpUntil(() => move.Enabled));
            move.PerformClick();
         });
         Assert.True(Ui.PumpUntil(() => File.Exists(Local("[datastore1] iso/web-01.vmx")) && TransfersDone()));
         Assert.True(Ui.PumpUntil(() => !Names(List(form)).Contains("web-01.vmx")));
      }

      [Fact]
      public void UploadsAndDownloadsFilesAndFolders()
      {
         Form form = Explore("datastore1");
         DatastoreExplorerControl explorer = Explorer(form);
         string here = NewTempFolder();
         Directory.CreateDirectory(Path.Combine(here, "kit", "docs"));
         File.WriteAllText(Path.Combine(here, "notes.txt"), "notes");
         File.WriteAllText(Path.Combine(here, "kit", "docs", "readme.txt"), "readme");

         ChooseFolder(form, "iso");
         // The second argument is false for a single file and true for the kit folder, whose
         // nested docs/readme.txt arrives with it.
         explorer.Upload(new[] { Path.Combine(here, "notes.txt") }, false);
         Assert.True(Ui.PumpUntil(() => TransfersDone() && File.Exists(Local("[datastore1] iso/notes.txt"))));
         explorer.Upload(new[] { Path.Combine(here, "kit") }, true);
         Assert.True(Ui.PumpUntil(() => TransfersDone() && File.Exists(Local("[datastore1] iso/kit/docs/readme.txt"))));
         Assert.Equal("readme", File.ReadAllText(Local("[datastore1] iso/kit/docs/readme.txt")));
         Assert.True(Ui.PumpUntil(() => Names(List(form)).Contains("kit") && Names(List(form)).Contains("notes.txt")));

         string there = NewTempFolder();
         SelectRows(form, "kit", "tools-installer.iso");
         // A folder and a file are downloaded together. The folder keeps its tree under the
         // target, and the image arrives byte for byte.
         explorer.Download(Selection(form), there);
         Assert.True(Ui.PumpUntil(() => TransfersDone() && File.Exists(Path.Combine(there, "kit", "docs", "readme.txt"))));
         Assert.Equal(File.ReadAllBytes(Local("[datastore1] iso/tools-installer.iso")), File.ReadAllBytes(Path.Combine(there, "tools-installer.iso")));

         // A disk comes with its extent, alone and inside a folder.
         ChooseFolder(form, "");
         SelectRows(form, "web-01");
         explorer.Download(Selection(form), there);
         Assert.True(Ui.PumpUntil(TransfersDone));
         ChooseFolder(form, "web-01");
         SelectRows(form, "web-01.vmdk");
         explorer.Download(Selection(form), there);
         Assert.True(Ui.PumpUntil(TransfersDone));
         // Downloading the web-01 folder gives web-01/web-01.vmdk and web-01/web-01-flat.vmdk.
         // Downloading the disk alone adds web-01-flat.vmdk at the top level, so the flat extent
         // travels with its descriptor both times.
         foreach (string name in new[] { "web-01/web-01.vmdk", "web-01/web-01-flat.vmdk", "web-01-flat.vmdk" }) {
            Assert.Equal(File.ReadAllBytes(Local("[datastore1] web-01/" + Path.GetFileName(name))), File.ReadAllBytes(Path.Combine(there, name)));
         }
      }

      [Fact]
      public void HandsRegisterAndLibraryCommandsToTheCaller()
      {
         var calls = new System.Collections.Generic.List<string>();
         // The three delegates record each call, so the test can check which command reached which
         // handler and with which path.
         Form form = Explore("datastore1", (ds, dc, path) => calls.Add("register " + path),
                             (mode, ds, dc, path) => calls.Add(mode + " " + path), (ds, dc, folder) => calls.Add("import " + folder));
         ChooseFolder(form, "web-01");
         ContextMenuStrip menu = List(form).ContextMenuStrip;
         Func<string, ToolStripItem> item = text => menu.Items.Cast<ToolStripItem>().First(i => i.Text == text);
         SelectRows(form, "web-01.vmdk");
         menu.Show(List(form), 0, 0);
         // "Register this VM" is disabled when a disk is selected. The command runs once a .vmx
         // file is selected.
         Assert.False(item(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_RegisterThisVM).Enabled);
         menu.Close();
         SelectRows(form, "web-01.vmx");
         menu.Show(List(form), 0, 0);
         item(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_RegisterThisVM).PerformClick();
         item(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemUploadToIL).PerformClick();
         item(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemPublishToIL).PerformClick();
         item(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemUploadFileFromIL).PerformClick();
         menu.Close();
         // The mode values print as "Upload" and "Publish". Import gets the current folder, not
         // the selected file.
         Assert.Equal(new[] { "register [datastore1] web-01/web-01.vmx", "Upload [datastore1] web-01/web-01.vmx",
                              "Publish [datastore1] web-01/web-01.vmx", "import [datastore1] web-01" }, calls);
      }

      #endregion

      [Fact]
      public void FileOperationsFromCodeReportTheirCompletion()
      {
         VmomiSupport.Service service = mServer.Service;
         Vmomi.Datacenter dc = mServer.Find<Vmomi.Datacenter>("Lab");
         var done = new System.Collections.Generic.List<string>();
         int all = 0;
         // Per-task completions are recorded as operation and source path. The all-complete
         // handler only counts how often it is raised.
         DatastoreBrowserClipboard.FileTaskCompleteHandler any = info => done.Add(info.OpType + " " + info.SourcePath);
         DatastoreBrowserClipboard.AllFileTasksCompleteHandler last = info => all++;
         mClipboard.OnAnyFileTaskCompletion += any;
         mClipboard.OnAllFileTasksCompletion += last;
         try {
            Assert.True(FileManagerCommands.CreateFolder(service, dc, "[local-store] work", false));
            FileManagerCommands.CopyItem(service, dc, "[local-store] floppy/drivers.flp", dc, "[local-store] work/drivers.flp", false,
                                         DatastoreBrowserClipboard.ItemType.File, DatastoreBrowserClipboard.OperationType.Copy, mClipboard);
            FileManagerCommands.CopyItem(service, dc, "[local-store] build-01/build-01.vmdk", dc, "[local-store] work/copy.vmdk", false,
                                         DatastoreBrowserClipboard.ItemType.Disk, DatastoreBrowserClipboard.OperationType.Copy, mClipboard);
            Assert.True(Ui.PumpUntil(() => done.Count == 2));
            // Two copies started back to back complete as one batch, raising the all-complete
            // handler once.
            Assert.Equal(1, all);
            // Copying a disk also copies its flat extent, named after the target, so copy.vmdk
            // gets copy-flat.vmdk.
            Assert.True(File.Exists(Local("[local-store] work/copy-flat.vmdk")));

            FileManagerCommands.MoveItem(service, dc, "[local-store] work/drivers.flp", dc, "[local-store] work/moved.flp", false,
                                         DatastoreBrowserClipboard.ItemType.File, DatastoreBrowserClipboard.OperationType.Move, mClipboard);
            FileManagerCommands.DeleteItem(service, dc, "[local-store] work/copy.vmdk", DatastoreBrowserClipboard.ItemType.Disk,
                                           DatastoreBrowserClipboard.OperationType.Delete, mClipboard);
            Assert.True(Ui.PumpUntil(() => done.Count == 4));
            // After the move and the disk delete, moved.flp is the only file left in work. The
            // disk's extent went with its descriptor.
            Assert.Equal(new[] { "moved.flp" }, Directory.GetFiles(Local("[local-store] work")).Select(Path.GetFileName));
            Assert.Contains("Delete [local-store] work/copy.vmdk", done);

            // A delete the server can't do (the disk is gone) shows why, and completes as the others do.
            int before = all;
            string shown = null;
            // Deleting the already-deleted disk fails. The box's text is read through reflection
            // from its non-public msgbox_text field, and the 1 is the value Ui.Answer returns.
            Assert.Equal(1, Ui.Answer<Form>(() => {
               FileManagerCommands.DeleteItem(service, dc, "[local-store] work/copy.vmdk", DatastoreBrowserClipboard.ItemType.Disk,
                                              DatastoreBrowserClipboard.OperationType.Delete, mClipboard);
               Ui.PumpUntil(() => done.Count == 5);
            }, box => shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)));
            Assert.Equal("File Not Found: [local-store] work/copy.vmdk", shown);
            // The failed delete still raises the all-complete handler, raising the count by
            // exactly one.
            Assert.Equal(before + 1, all);
         } finally {
            // The handlers are detached in finally, because the clipboard outlives this test.
            mClipboard.OnAnyFileTaskCompletion -= any;
            mClipboard.OnAllFileTasksCompletion -= last;
         }
      }

      [Fact]
      public void DownloadsADiskWithItsExtents()
      {
         string there = NewTempFolder();
         // With these arguments, downloading the descriptor also brings web-01-flat.vmdk, which
         // the wait uses as its sign that the download is done.
         UiCommands.ImageLibrary.DownloadDatastoreFile(Store("datastore1"), "[datastore1] web-01/web-01.vmdk", there, true, mClipboard);
         Assert.True(Ui.PumpUntil(() => TransfersDone() && File.Exists(Path.Combine(there, "web-01-flat.vmdk"))));
         foreach (string name in new[] { "web-01.vmdk", "web-01-flat.vmdk" }) {
            Assert.Equal(File.ReadAllBytes(Local("[datastore1] web-01/" + name)), File.ReadAllBytes(Path.Combine(there, name)));
         }
      }
   }
}
