/*
 * Drives the client's Windows Forms list, toolbar and property-panel controls against a server
 * loaded fresh from Sample.Load in each test, and checks what the user would see. Most tests build
 * a DatastoreView through ShowDatastores and then wait with Ui.PumpUntil until the rows, cells or
 * counters reach the expected state. Server-side changes such as renames, mounts, alarms and power
 * changes are made straight on the server objects, and the controls are expected to follow them.
 * User actions like inline edits, header clicks, key presses and export dialogs are simulated
 * through the Edit, ClickColumn and Export helpers, reflection or Ui.Answer. One test changes the
 * current user's registry and restores it in a finally block; others write files into fresh temp
 * folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvteTo.CustomControls;
using EvteTo.Vim.Ui.Framework;
using Microsoft.Win32;
using StandInServer;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using Vmomi;
using VpxClientCommon;
using VpxClientCommon.Forms;
using VpxClientCommon.PropertyCollectorData;
using VpxClientCommon.Toolbars;
using Xunit;
using PC = Vmomi.Core.PropertyCollector;

namespace Tests
{
   public class ListTests
   {
      /// <summary>
      /// Builds a context whose service is the server's own and whose data holds the entity. The
      /// cast assumes the new context's Data is a DynamicPropertySetImpl.
      /// </summary>
      private static VimContext ContextOf(Server server, ManagedObject entity)
      {
         VimContextImpl context = new VimContextImpl { Service = server.Service };
         ((DynamicPropertySetImpl)context.Data).AddProperty(entity);
         return context;
      }

      /// <summary>
      /// The view is docked, initialised with the form as both host arguments, and shown before its
      /// context is set. Whatever the view loads in reaction to the context therefore happens on a
      /// control that is already on screen.
      /// </summary>
      private static DatastoreView ShowDatastores(Form form, Server server, ManagedObject entity)
      {
         DatastoreView view = new DatastoreView { Dock = DockStyle.Fill };
         form.Controls.Add(view);
         view.Init(form, form, 0);
         form.Show();
         view.VimContext = ContextOf(server, entity);
         return view;
      }

      private static string Names(ListView list)
      {
         // Joins the item texts in display order with bare commas, giving "" for an empty list.
         // Assertions compare the whole string, so both the order and the exact row texts matter.
         return string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text));
      }

      private static string Cell(ListView list, string row, int column)
      {
         // Picks the first row whose text equals row exactly and returns one of its cells; column
         // 0 is the row text itself. First throws when no row matches, which fails the calling
         // test.
         return list.Items.Cast<ListViewItem>().First(i => i.Text == row).SubItems[column].Text;
      }

      /// <summary>The message an error window shows.</summary>
      private static string MessageText(ErrorForm box)
      {
         // Reads the text of the child control the error window names "mMessage".
         return Ui.Find<Control>(box, "mMessage").Text;
      }

      /// <summary>Edits a cell inline as the user does: the row is selected, the editor opens, takes the text, and the edit ends.</summary>
      private static void Edit(ListViewEx list, ListViewItem row, int column, string text)
      {
         // The row is selected before the editor is created, and the editor is taken to be the
         // last control added to the list.
         row.Selected = true;
         list.CreateTextBox(row, column);
         Control editor = list.Controls.Cast<Control>().Last();
         // Choice columns such as Storage I/O Control open a ComboBox, so the value is picked as
         // an item rather than typed.
         if (editor is ComboBox) {
            ((ComboBox)editor).SelectedItem = text;
         } else {
            editor.Text = text;
         }
         // Commits the edit, which is what sends the change to the server in the tests below.
         list.FinishPendingInlineEditing();
      }

      private static IEnumerable<Control> All(Control c)
      {
         // Yields the control itself first, then every descendant depth-first, so dialogs can be
         // searched without knowing their layout.
         return new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
      }

      [Fact]
      public void DatastoreListShowsTheDatastoresOfAHostLive()
      {
         Server server = Sample.Load();
         HostSystem host = server.Find<HostSystem>("host-01.lab.local");
         Datastore ds = server.Find<Datastore>("datastore1");
         using (Form form = new Form()) {
            DatastoreList list = ShowDatastores(form, server, host).List;
            // The host sees only datastore1, so the list must end with exactly that single row.
            Assert.True(Ui.PumpUntil(() => Names(list) == "datastore1"));
            Assert.Equal("Green", Cell(list, "datastore1", DatastoreList.STATUS_COLUMN_INDEX));
            Assert.Equal("20.00 GB", Cell(list, "datastore1", DatastoreList.CAPACITY_COLUMN_INDEX));
            Assert.Equal("20.00 GB", Cell(list, "datastore1", DatastoreList.FREE_SPACE_COLUMN_INDEX));
            Assert.Equal("VMFS5", Cell(list, "datastore1", DatastoreList.FILE_SYSTEM_COLUMN_INDEX));
            Assert.StartsWith("Disk of datastore1", Cell(list, "datastore1", DatastoreList.DEVICE_COLUMN_INDEX));
            // The sample's datastore1 is on SSD, hardware-accelerated, with its alarm actions off.
            Assert.Equal("SSD", Cell(list, "datastore1", DatastoreList.DRIVE_TYPE_COLUMN_INDEX));
            Assert.Equal("Supported", Cell(list, "datastore1", DatastoreList.HARDWARE_ACCELERATION_COLUMN_INDEX));
            Assert.Equal("Disabled", Cell(list, "datastore1", DatastoreList.ALARM_ACTIONS_COLUMN_INDEX));

            // The pointer left of or above the items (as over the filter bar) is over no item.
            foreach (string handler in new[] { "OnMouseMove", "OnMouseClick" }) {
               // Calls the protected mouse handlers with the pointer at x 340, y -18, which is
               // above the first row. The test only requires that neither handler throws when no
               // item lies under the pointer.
               typeof(Control).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                  .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 340, -18, 0) });
            }

            // The rename happens on the server, and the same row must take the new name without
            // the list being rebuilt by the test.
            ds.Rename("fast-store");
            Assert.True(Ui.PumpUntil(() => Names(list) == "fast-store"));

            // A fresh folder per run keeps files from earlier runs from changing the reported free
            // space.
            string folder = Path.Combine(Path.GetTempPath(), "vpxlist-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // 4 << 20 is 4,194,304 bytes, a 4 MB file placed in the datastore's folder.
            File.WriteAllBytes(Path.Combine(folder, "disk.bin"), new byte[4 << 20]);
            // 10L << 20 gives a 10 MB capacity. With the 4 MB file already in the folder, the
            // expected free space is 10 - 4 = 6.00 MB.
            Datastore added = server.AddDatastore(server.Find<Datacenter>("Lab"), "nfs-store", folder, 10L << 20, true, "NFS");
            server.MountDatastore(added, host);
            Assert.True(Ui.PumpUntil(() => list.Items.Count == 2));
            // This row's text carries " Read-Only" after the name, so cells are looked up by that
            // full text.
            Assert.Equal("10.00 MB", Cell(list, "nfs-store Read-Only", DatastoreList.CAPACITY_COLUMN_INDEX));
            Assert.Equal("6.00 MB", Cell(list, "nfs-store Read-Only", DatastoreList.FREE_SPACE_COLUMN_INDEX));
            Assert.Equal("NFS", Cell(list, "nfs-store Read-Only", DatastoreList.FILE_SYSTEM_COLUMN_INDEX));
            Assert.Equal("Unknown", Cell(list, "nfs-store Read-Only", DatastoreList.DRIVE_TYPE_COLUMN_INDEX));
            Assert.Equal("Not supported", Cell(list, "nfs-store Read-Only", DatastoreList.HARDWARE_ACCELERATION_COLUMN_INDEX));
            Assert.Equal("Enabled", Cell(list, "nfs-store Read-Only", DatastoreList.ALARM_ACTIONS_COLUMN_INDEX));

            // Destroying the datastore must drop its row again, leaving only the renamed one.
            added.Destroy();
            Assert.True(Ui.PumpUntil(() => Names(list) == "fast-store"));
         }
      }

      /// <summary>
      /// Each case names a kind of container and the rows the list must end with when showing it.
      /// The pod cases first move datastore1 into a new storage pod.
      /// </summary>
      [Theory]
      [InlineData("cluster", "datastore1,local-store")]
      [InlineData("computeResource", "local-store")]
      [InlineData("datacenter", "datastore1,local-store")]
      [InlineData("folder", "datastore1,local-store")]
      [InlineData("vm", "local-store")]
      [InlineData("vApp", "datastore1")]
      [InlineData("pod", "datastore1")]
      [InlineData("datacenterWithPod", "local-store,pod-1")]
      public void DatastoreListFollowsEachKindOfContainer(string kind, string expected)
      {
         Server server = Sample.Load();
         Datacenter lab = server.Find<Datacenter>("Lab");
         HostSystem host = server.Find<HostSystem>("host-03.lab.local");
         ManagedObject entity;
         switch (kind) {
            case "cluster": entity = server.Find<ClusterComputeResource>("Cluster-A"); break;
            // The host's parent is the compute resource that holds it.
            case "computeResource": entity = host.GetParent(); break;
            case "datacenter": entity = lab; break;
            case "folder": entity = server.RootFolder; break;
            case "vm": entity = server.Find<VirtualMachine>("build-01"); break;
            case "vApp": entity = server.Find<VirtualApp>("shop"); break;
            // Both pod cases land here. A pod is created in the datacenter's datastore folder and
            // datastore1 is moved into it; the test waits for the move so the list never sees the
            // old layout.
            default:
               StoragePod pod = server.AddStoragePod((Folder)lab.GetPropertyValue("datastoreFolder"), "pod-1");
               pod.MoveInto(new ManagedEntityArray(new ManagedEntity[] { server.Find<Datastore>("datastore1") }), null);
               Assert.True(Ui.PumpUntil(() => server.Find<Datastore>("datastore1").GetParent() == pod));
               // Showing the pod lists datastore1. Showing the datacenter then lists the pod in
               // place of datastore1, giving "local-store,pod-1".
               entity = kind == "pod" ? (ManagedObject)pod : lab;
               break;
         }
         using (Form form = new Form()) {
            DatastoreList list = ShowDatastores(form, server, entity).List;
            // Both the names and the end of loading must hold together, so a list still filling
            // cannot pass early. On failure the message names the case and the rows seen.
            Assert.True(Ui.PumpUntil(() => Names(list) == expected && !list.Loading), kind + ": " + Names(list));
         }
      }

      [Fact]
      public void RenameAndStorageIoControlInTheList()
      {
         Server server = Sample.Load();
         Datastore ds = server.Find<Datastore>("datastore1");
         // Storage I/O control is made supported before the list loads, so the column can be
         // edited.
         server.SetIormSupported(ds, true);
         using (Form form = new Form()) {
            DatastoreView view = ShowDatastores(form, server, server.Find<HostSystem>("host-01.lab.local"));
            view.CanEditStorageIOControl = true;
            DatastoreList list = view.List;
            Assert.True(Ui.PumpUntil(() => Names(list) == "datastore1"));
            // The same item object is kept and checked after each edit, so updates must land on
            // the existing row rather than on a replacement.
            ListViewItem row = list.Items[0];

            Edit(list, row, DatastoreList.NAME_COLUMN_INDEX, "fast-store");
            Assert.True(Ui.PumpUntil(() => (string)ds.GetPropertyValue("name") == "fast-store"));
            Assert.Equal("fast-store", row.Text);

            Assert.Equal("Disabled", row.SubItems[DatastoreList.STORAGE_IO_CONTROL_COLUMN_INDEX].Text);
            Edit(list, row, DatastoreList.STORAGE_IO_CONTROL_COLUMN_INDEX, "Enabled");
            // The edit must first reach the server's setting, and only then is the cell expected
            // to show it.
            Assert.True(Ui.PumpUntil(() => server.IormOf(ds).Enabled));
            Assert.True(Ui.PumpUntil(() => row.SubItems[DatastoreList.STORAGE_IO_CONTROL_COLUMN_INDEX].Text == "Enabled"));

            List<string> messages = new List<string>();
            // Ui.Answer runs the action and hands each error window to the callback. A name made
            // only of blanks is rejected.
            Ui.Answer<ErrorForm>(() => Edit(list, row, DatastoreList.NAME_COLUMN_INDEX, "  "), box => messages.Add(MessageText(box)));
            // The clash with an existing name is reported by a later error window, so the action
            // keeps pumping until the second message has been collected.
            Ui.Answer<ErrorForm>(() => {
               Edit(list, row, DatastoreList.NAME_COLUMN_INDEX, "local-store");
               Ui.PumpUntil(() => messages.Count == 2);
            }, box => messages.Add(MessageText(box)));
            // The messages are checked word for word and in order: blank name first, duplicate
            // name second.
            Assert.Equal(new[] { "VM Path cannot be blank", "A datastore already exists with the name local-store" }, messages);
            // Neither failed edit may change the server's name or the row's text.
            Assert.Equal("fast-store", (string)ds.GetPropertyValue("name"));
            Assert.Equal("fast-store", row.Text);
         }
      }

      /// <summary>Clicks the column's header, as the user does.</summary>
      private static void ClickColumn(ListView list, int column)
      {
         // Invokes the protected OnColumnClick, which raises ColumnClick just as a click on the
         // header does.
         typeof(ListView).GetMethod("OnColumnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(list, new object[] { new ColumnClickEventArgs(column) });
      }

      [Fact]
      public void FilterBarKeepsTheRowsThatContainTheTextAndClearingBringsAllBack()
      {
         Server server = Sample.Load();
         using (Form form = new Form()) {
            DatastoreView view = ShowDatastores(form, server, server.Find<Datacenter>("Lab"));
            Assert.True(Ui.PumpUntil(() => Names(view.List) == "datastore1,local-store"));
            // The filter bar is shown for the datastore view without any setup from the test.
            Assert.True(view.FilterControl.Visible);

            // "vmfs" matches no name, so the filter must also search the other columns, where
            // datastore1 shows its file system.
            view.FilterControl.FilterTextBox.Text = "vmfs";
            Assert.True(Ui.PumpUntil(() => Names(view.List) == "datastore1"));
            // Upper-case "LOCAL-" still keeps local-store, so matching ignores case.
            view.FilterControl.FilterTextBox.Text = "LOCAL-";
            Assert.True(Ui.PumpUntil(() => Names(view.List) == "local-store"));
            // With the filter limited to the name column, "vmfs" no longer matches any row.
            ColumnHeaderCollection nameOnly = new ColumnHeaderCollection();
            nameOnly.Add(view.List.GetColumnHeader(DatastoreList.NAME_COLUMN_INDEX));
            view.FilterControl.SetFilterLabelText(nameOnly);
            view.FilterControl.FilterTextBox.Text = "vmfs";
            Assert.True(Ui.PumpUntil(() => view.List.Items.Count == 0));

            // Clearing the text brings back every row in the original order.
            view.FilterControl.FilterTextBox.Text = "";
            Assert.True(Ui.PumpUntil(() => Names(view.List) == "datastore1,local-store"));
         }
      }

      [Fact]
      public void SortingByCapacityComparesSizesAsNumbersBothWays()
      {
         Server server = Sample.Load();
         Datacenter lab = server.Find<Datacenter>("Lab");
         string folder = Path.Combine(Path.GetTempPath(), "vpxlist-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(folder);
         // 512L << 20 bytes is 512 MB, smaller than local-store and datastore1 going by the
         // capacity order expected below.
         server.MountDatastore(server.AddDatastore(lab, "archive", folder, 512L << 20, false), server.Find<HostSystem>("host-03.lab.local"));
         using (Form form = new Form()) {
            DatastoreList list = ShowDatastores(form, server, lab).List;
            Assert.True(Ui.PumpUntil(() => Names(list) == "archive,datastore1,local-store"));

            // The first click sorts ascending. As text, "20.00 GB" would sort before "512.00 MB",
            // so "archive" coming first shows the sizes are compared as quantities.
            ClickColumn(list, DatastoreList.CAPACITY_COLUMN_INDEX);
            Assert.Equal("archive,local-store,datastore1", Names(list));
            // A second click on the same column reverses the order.
            ClickColumn(list, DatastoreList.CAPACITY_COLUMN_INDEX);
            Assert.Equal("datastore1,local-store,archive", Names(list));
            // Switching to the name column sorts ascending again, and its second click sorts
            // descending.
            ClickColumn(list, DatastoreList.NAME_COLUMN_INDEX);
            Assert.Equal("archive,datastore1,local-store", Names(list));
            ClickColumn(list, DatastoreList.NAME_COLUMN_INDEX);
            Assert.Equal("local-store,datastore1,archive", Names(list));
         }
      }

      /// <summary>Exports the list through its export command, saving as the type-th file type under path.</summary>
      private static string Export(ListViewData list, int type, string path)
      {
         // Ui.Answer opens the export dialog and fills it in. Its result must be 1 for the export
         // to count.
         Assert.Equal(1, Ui.Answer<Form>(() => list.OnExportList(), dialog => {
            // Only controls whose exact type is ComboBox are taken; classes derived from it are
            // left out.
            ComboBox[] boxes = All(dialog).Where(c => c.GetType() == typeof(ComboBox)).Cast<ComboBox>().ToArray();
            // The file-type box is recognised by its five entries. type is 1-based, so type 4
            // selects index 3.
            boxes.First(b => b.Items.Count == 5).SelectedIndex = type - 1;
            // The path box is the combo box with no entries, and the path is typed into it.
            boxes.First(b => b.Items.Count == 0).Text = path;
            All(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
         }));
         return File.ReadAllText(path);
      }

      [Fact]
      public void ExportWritesTheHeaderAndEveryVisibleRowInEachFileType()
      {
         Server server = Sample.Load();
         string dir = Path.Combine(Path.GetTempPath(), "vpxexport-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         using (Form form = new Form()) {
            DatastoreView view = ShowDatastores(form, server, server.Find<Datacenter>("Lab"));
            Assert.True(Ui.PumpUntil(() => Names(view.List) == "datastore1,local-store"));
            // Each entry gives the file name for one file type, in the order of the dialog's type
            // list, followed by pieces the exported text must contain.
            string[][] expected = {
               new[] { "a.xls", "<th>Capacity</th>", "<tr><td>datastore1</td><td>Green</td>", "<tr><td>local-store</td>" },
               new[] { "b.html", "<th>Identification</th>", "<td>20.00 GB</td>", "<tr><td>local-store</td>" },
               new[] { "c.html", "<th>Free</th>", "<td>VMFS5</td>", "<tr><td>local-store</td>" },
               new[] { "d.csv", "IDENTIFICATION,STATUS,DEVICE,", "\ndatastore1,Green,", "\nlocal-store,Green," },
               new[] { "e.xml", "<VirtualCenter>", "<CAPACITY>20.00 GB</CAPACITY>", "<IDENTIFICATION>local-store</IDENTIFICATION>" }
            };
            // type runs from 1 to 5 to match the 1-based type that Export expects.
            for (int type = 1; type <= expected.Length; type++) {
               string text = Export(view.List, type, Path.Combine(dir, expected[type - 1][0]));
               foreach (string part in expected[type - 1].Skip(1)) {
                  Assert.Contains(part, text);
               }
            }

            // Filtering straight through DoFilter leaves only local-store visible, and the export
            // must include only visible rows.
            view.List.DoFilter(view.FilterControl.FilterColumns, "local-");
            // Type 4 is CSV. Trim drops the final line break so Split does not add an empty last
            // entry, leaving the header and one row.
            string[] lines = Export(view.List, 4, Path.Combine(dir, "f.csv")).Trim().Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("local-store,", lines[1]);
         }
      }

      [Fact]
      public void CopyToClipboardListCopiesTheSelectedRowsALineARow()
      {
         using (Form form = new Form()) {
            CopyToClipboardList list = new CopyToClipboardList { View = View.Details, Dock = DockStyle.Fill };
            list.Columns.Add("Name");
            list.Columns.Add("State");
            foreach (string[] row in new[] { new[] { "web-01", "On" }, new[] { "web-02", "Off" }, new[] { "db-01", "On" } }) {
               list.Items.Add(new ListViewItem(row));
            }
            form.Controls.Add(list);
            form.Show();
            list.Items[0].Selected = true;
            list.Items[2].Selected = true;
            // Clearing first means an old clipboard text cannot satisfy the assertion.
            Clipboard.Clear();

            // Ctrl+C is delivered through the protected OnKeyDown, as a key press would be.
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
               .Invoke(list, new object[] { new KeyEventArgs(Keys.Control | Keys.C) });
            // Only the selected rows are copied, in list order. Cells are joined by a space and
            // every line, the last included, ends with a new line.
            Assert.Equal("web-01 On" + Environment.NewLine + "db-01 On" + Environment.NewLine, Clipboard.GetText());
         }
      }

      /// <summary>A plug-in component whose content is a control, as the client's plug-ins hand it over.</summary>
      private class PlugIn : ExtensionVimComponent
      {
         public string Id { get { return "plugin"; } }
         /// <summary>
         /// The toolbar test puts the plug-in's own button here.
         /// </summary>
         public object Content { get; set; }
         public VimComponent Owner { get; set; }
         public VimContext VimContext { get; set; }
         public DynamicPropertySpec VimContextSpec { get { return new DynamicPropertySpecImpl(); } }
         public void BeforeAdded(ManagedVimComponent parent) { }
         public void AddComponent(ManagedVimComponent child, DynamicPropertySet customizations) { }
         public bool RemoveComponent(ManagedVimComponent child) { return false; }
         public bool AdmitsSubComponents { get { return false; } }
         public List<VimComponent> SubComponents { get { return new List<VimComponent>(); } }
         public DynamicPropertySpec ExpectedChildCustomizations { get { return new DynamicPropertySpecImpl(); } }
         public Control View { get; set; }
         public bool UnloadExtension { get { return true; } }
         public void Activate() { }
      }

      [Fact]
      public void ToolbarShowsItsButtonsAndMirrorsAPlugInButtonUntilItIsRemoved()
      {
         using (Form form = new Form())
         using (Bitmap image = new Bitmap(16, 16)) {
            ToolbarBase toolbar = new ToolbarBase { Dock = DockStyle.Top };
            form.Controls.Add(toolbar);
            // The first button takes its image from a path and the second from the Bitmap; the
            // separator between them is not a button.
            toolbar.AddButton("powerOn", "Power On", "Powers on the machine", "icons/virtualMachine-template");
            toolbar.AddSeparator();
            toolbar.AddButton("refresh", "Refresh", "Reloads the list", image);
            form.Show();
            Assert.Equal(new[] { "powerOn", "refresh" }, toolbar.Buttons.Cast<ButtonEx>().Select(b => b.ID));
            Assert.Equal(new[] { "Power On", "Refresh" }, toolbar.Buttons.Cast<ButtonEx>().Select(b => b.Text));
            Assert.Equal("Powers on the machine", toolbar.Buttons[0].Tooltip);
            // The separator added right after the first button is reported on that button.
            Assert.True(toolbar.Buttons[0].HasSeparator);
            Assert.NotNull(toolbar.Buttons[0].BackgroundImageEx);
            // The toolbar must hold the very Bitmap it was given.
            Assert.Same(image, toolbar.Buttons[1].BackgroundImageEx);

            int clicks = 0;
            Button pluginButton = new Button { Text = "Back Up" };
            pluginButton.Click += delegate { clicks++; };
            PlugIn plugIn = new PlugIn { Content = pluginButton };
            DynamicPropertySetImpl customizations = new DynamicPropertySetImpl();
            // The customization supplies "backup", which becomes the mirrored button's ID.
            customizations.AddProperty("backup", "buttonId");
            toolbar.AddComponent(plugIn, customizations);
            ButtonEx mirror = toolbar.Buttons.Cast<ButtonEx>().Single(b => b.ID == "backup");
            Assert.Equal("Back Up", mirror.Text);
            // Clicking the mirror runs the plug-in button's own handler once.
            mirror.PerformClick();
            Assert.Equal(1, clicks);
            pluginButton.Enabled = false;
            // Disabling the plug-in button must disable the mirror too.
            Assert.False(mirror.Enabled);

            // Removal succeeds and leaves exactly the buttons from before the plug-in was added.
            Assert.True(toolbar.RemoveComponent(plugIn));
            Assert.Equal(new[] { "powerOn", "refresh" }, toolbar.Buttons.Cast<ButtonEx>().Select(b => b.ID));
         }
      }

      /// <summary>A property panel as the client builds one: its tabs, and a hidden tab put back by name.</summary>
      private class Panel : PropViewBase
      {
         /// <summary>
         /// Exposes the panel's protected PutTabBack, which restores a hidden tab by its text.
         /// </summary>
         public void PutBack(string tab)
         {
            PutTabBack(tab);
         }
      }

      private static string Tabs(PropViewBase panel)
      {
         // Joins the visible tab texts in order with bare commas.
         return string.Join(",", panel.Buttons.Cast<ButtonEx>().Select(b => b.Text));
      }

      [Fact]
      public void PropertyPanelBuildsItsTabsAndFollowsTheNameAndAlarmsOfItsObject()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("web-01");
         // Disabling a tab is stored in this registry key, so the test records whether the key
         // existed before it ran and restores that state in the finally block.
         const string client = @"Software\EvteTo\Virtual Infrastructure Client";
         bool clientKeyWasThere;
         using (RegistryKey key = Registry.CurrentUser.OpenSubKey(client)) {
            clientKeyWasThere = key != null;
         }
         try {
            using (Form form = new Form { ClientSize = new Size(900, 340) }) {
               Panel panel = new Panel { Dock = DockStyle.Fill };
               form.Controls.Add(panel);
               panel.AddTabButton("Getting Started", ViewID.GettingStarted, typeof(ViewData));
               // This tab is given through ViewConstructorProp, while the second panel below uses
               // a plain type for the same tab.
               panel.AddTabButton("Datastores", ViewID.VM, new ViewConstructorProp(typeof(DatastoreView), ViewType.Content));
               form.Show();
               panel.VimContext = ContextOf(server, vm);
               Assert.True(Ui.PumpUntil(() => panel.HeaderText == "web-01"));
               Assert.Equal("Getting Started,Datastores", Tabs(panel));

               // SetActiveView returns the view it opened, which is expected to be the
               // DatastoreView.
               DatastoreView datastores = (DatastoreView)panel.SetActiveView(ViewID.VM);
               Assert.True(Ui.PumpUntil(() => Names(datastores.List) == "datastore1"));

               // The counter is found by its control name and stays hidden while the machine has
               // no alarms.
               AlarmCounter counter = Ui.Find<AlarmCounter>(panel, "mAlarmCounter");
               Assert.False(counter.Visible);
               server.TriggerAlarm(vm, "alarm-1", ManagedEntity.Status.red);
               server.TriggerAlarm(vm, "alarm-2", ManagedEntity.Status.yellow);
               // One red and one yellow alarm must show the counter with one of each.
               Assert.True(Ui.PumpUntil(() => counter.Visible && counter.NumRed == 1 && counter.NumYellow == 1));
               server.ClearAlarm(vm, "alarm-1");
               // Clearing the red alarm lowers only the red count.
               Assert.True(Ui.PumpUntil(() => counter.NumRed == 0 && counter.NumYellow == 1));
               vm.Rename("web-01a");
               Assert.True(Ui.PumpUntil(() => panel.HeaderText == "web-01a"));

               // The sample's host-02 comes with a red and a yellow alarm; the counter shows at
               // the panel's top right, clear of the tabs.
               panel.VimContext = ContextOf(server, server.Find<HostSystem>("host-02.lab.local"));
               Assert.True(Ui.PumpUntil(() => panel.HeaderText == "host-02.lab.local" && counter.Visible &&
                                              counter.NumRed == 1 && counter.NumYellow == 1));
               // The counter's right edge must sit 4 pixels inside the panel, and no tab button
               // may overlap it.
               Assert.Equal(panel.ClientSize.Width - 4, counter.Right);
               Assert.All(panel.Buttons.Cast<ButtonEx>(), b => Assert.False(b.Bounds.IntersectsWith(counter.Bounds)));

               // Removing by view ID drops the Datastores tab, and putting it back by its text
               // restores it after Getting Started.
               panel.RemoveTab(ViewID.VM);
               Assert.Equal("Getting Started", Tabs(panel));
               panel.PutBack("Datastores");
               Assert.Equal("Getting Started,Datastores", Tabs(panel));

               // Disabling Getting Started hides it, and the choice is written to the registry.
               panel.DisableTab(panel.Buttons[0]);
               Assert.Equal("Datastores", Tabs(panel));
            }
            // A new panel already lacks Getting Started, so the disabled tab is remembered across
            // panel instances.
            using (Panel again = new Panel()) {
               again.AddTabButton("Getting Started", ViewID.GettingStarted, typeof(ViewData));
               again.AddTabButton("Datastores", ViewID.VM, typeof(DatastoreView));
               Assert.Equal("Datastores", Tabs(again));
               // Putting back every disabled tab restores the full tab list.
               again.PutBackAllDisabledTabs();
               Assert.Equal("Getting Started,Datastores", Tabs(again));
            }
            using (LoadingPropView loading = new LoadingPropView()) {
               // A loading panel must hold exactly one list, already marked as loading; Single
               // fails on none or several.
               Assert.True(loading.Controls.OfType<ListViewEx>().Single().Loading);
            }
         } finally {
            // If the key already existed, only the value this test wrote is removed; otherwise the
            // whole key tree created during the test is deleted.
            if (clientKeyWasThere) {
               using (RegistryKey key = Registry.CurrentUser.OpenSubKey(client + @"\Preferences\UI\DisabledTabs", true)) {
                  // Adding a string to typeof(Panel) uses the type's full name, so the value name
                  // is "Tests.ListTests+Panel" followed by the tab text.
                  key.DeleteValue(typeof(Panel) + "Getting Started", false);
               }
            } else {
               Registry.CurrentUser.DeleteSubKeyTree(client, false);
            }
         }
      }

      /// <summary>A virtual machine as a grid row: its name and whether it runs.</summary>
      private class VmRow
      {
         public string Name { get; set; }
         public bool On { get; set; }
      }

      /// <summary>The machines of a folder, grouped into those that run and those that do not.</summary>
      private class PowerGroups : GroupBindingListProvider<VmRow>
      {
         /// <summary>
         /// The folder whose child machines are collected.
         /// </summary>
         private readonly Folder mFolder;

         /// <summary>
         /// The provider works with the folder's own service.
         /// </summary>
         public PowerGroups(Folder folder) : base(folder.Service)
         {
            mFolder = folder;
            // Each set gets a heading row carrying the group's name. The test below expects each
            // heading in the binding list ahead of its members.
            AddSet(new GroupBindingListProviderSet<VmRow>("Running", row => !row.On), new VmRow { Name = "Running" });
            AddSet(new GroupBindingListProviderSet<VmRow>("Stopped", row => row.On), new VmRow { Name = "Stopped" });
         }

         protected override PC.FilterSpec FilterSpec
         {
            get
            {
               // The collection starts at the folder, and Skip stops the folder itself from being
               // reported. The traversal over childEntity reaches its children.
               PC.ObjectSpec objects = PC.ObjectSpec.NewInstance();
               objects.Obj = mFolder;
               objects.Skip = true;
               objects.SelectSet.Append(PropertyCollectorOps.ToTraversalSpec(new PropertyPath("childEntity", typeof(Folder))));
               PC.FilterSpec spec = PC.FilterSpec.NewInstance();
               spec.ObjectSet.Append(objects);
               // Only the name and power state of virtual machines are collected; these are the
               // two keys the row factory reads.
               spec.PropSet = PropertyCollectorOps.ToPropSpecs(new PropertyPath("name", typeof(VirtualMachine)),
                                                               new PropertyPath("runtime.powerState", typeof(VirtualMachine)));
               return spec;
            }
         }

         /// <summary>
         /// Turns one reported machine into a row. The casts need both properties to be present;
         /// only poweredOn counts as on, so any other state falls under off.
         /// </summary>
         protected override VmRow CreatePresentationObject(ManagedObject obj, IDictionary<string, object> properties)
         {
            return new VmRow {
               Name = (string)properties["name"],
               On = (VirtualMachine.PowerState)properties["runtime.powerState"] == VirtualMachine.PowerState.poweredOn
            };
         }
      }

      [Fact]
      public void GroupBindingListsFollowTheServerObjects()
      {
         Server server = Sample.Load();
         VirtualMachine web01 = server.Find<VirtualMachine>("web-01");
         PowerGroups groups = new PowerGroups((Folder)web01.GetParent());
         // Start begins collecting; rows lists the heading rows and the machines together in
         // binding-list order.
         groups.Start();
         Func<string> rows = () => string.Join(",", groups.BindingList.Select(r => r.Name));
         // At first web-01 is listed under Running and web-02 under Stopped.
         Assert.True(Ui.PumpUntil(() => rows() == "Running,web-01,Stopped,web-02"), rows());

         web01.PowerOff(null);
         // Once both machines are under Stopped, their order is not fixed, so either order is
         // accepted.
         Assert.True(Ui.PumpUntil(() => rows() == "Running,Stopped,web-01,web-02" || rows() == "Running,Stopped,web-02,web-01"), rows());
         web01.Rename("web-01a");
         // A rename on the server must reach the existing row.
         Assert.True(Ui.PumpUntil(() => rows().Contains("web-01a")), rows());

         // Stopping empties the binding list, headings included.
         groups.Stop();
         Assert.Equal("", rows());
      }
   }
}
