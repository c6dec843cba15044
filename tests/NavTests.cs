/*
 * Tests the NavView inventory tree against a server loaded from a fresh copy of a sample inventory
 * file. xUnit makes a new instance for each test, so the constructor and Dispose run once per
 * test. The constructor loads the server, shows the tree in its own form, and waits for the
 * extension icons. The helpers build on each other. Node finds an entity's tree node and Children
 * expands a node before reading it, so tests expand each ancestor first. Press, TypeLabel and Drag
 * call WinForms handlers through reflection instead of sending real input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using StandInServer;
using Vmomi;
using VpxClientCommon;
using VpxClientCommon.Util;
using Xunit;

namespace Tests
{
   /// <summary>The inventory tree (NavView) over the sample inventory.</summary>
   public class NavTests : IDisposable
   {
      /// <summary>
      /// Each test works on its own copy, so renames, moves and deletions never reach the sample or
      /// another test.
      /// </summary>
      private readonly string mFile = Sample.NewCopy();
      private readonly Server mServer;
      private readonly Form mForm = new Form { ClientSize = new System.Drawing.Size(300, 700) };
      /// <summary>
      /// The name is unique per instance because saved tree state is stored in registry values
      /// named after it (see the cleanup at the end of the persistence test).
      /// </summary>
      private readonly NavView mView = new NavView { Dock = DockStyle.Fill, Name = "NavTest" + Guid.NewGuid().ToString("N") };

      public NavTests()
      {
         mServer = Server.Load(mFile);
         mForm.Controls.Add(mView);
         mForm.Show();
         // The server's extension icons arrive soon after it starts, and rebuild every tree (as
         // those of the servers before it may): wait until this tree has them, and a little more.
         ManagedByIcons icons = (ManagedByIcons)typeof(NavViewUtils).GetField("sManagedByIcons", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
         // shop-backup is the machine the sample's extension manages, so its icon comes from that
         // extension.
         VmomiSupport.VirtualMachineNode3 managed = (VmomiSupport.VirtualMachineNode3)mServer.Service.Inventory.GetNode(Find<VirtualMachine>("shop-backup"));
         // A throwaway node lets the icon index be read without touching any node in the tree.
         TreeNode probe = new TreeNode();
         Assert.True(Ui.PumpUntil(() => {
            icons.SetImageIndex(managed, probe);
            // An index past the 99 + 12 built-in images, yet inside this tree's image list, means
            // the extension icon has arrived and this tree's list already holds it.
            return probe.ImageIndex >= 99 + 12 && probe.ImageIndex < mView.NavTree.ImageList.Images.Count;
         }));
         // The condition never holds, so this only pumps messages until the call gives up; its
         // result is ignored.
         Ui.PumpUntil(() => false, 200);
      }

      public void Dispose()
      {
         // Disposing the form also disposes the NavView it contains.
         mForm.Dispose();
      }

      private T Find<T>(string name) where T : ManagedEntity { return mServer.Find<T>(name); }

      /// <summary>
      /// Returns null when the entity has no node, either because its parent was never expanded or
      /// because the entity is gone.
      /// </summary>
      private TreeNode Node(string name) { return mView.GetNode(Find<ManagedEntity>(name)); }

      /// <summary>The texts of the node's children, after expanding it.</summary>
      private string[] Children(TreeNode node)
      {
         // Children are built lazily, so expanding comes first. Before this, a cluster holds only
         // a placeholder child.
         node.Expand();
         // The ordinal sort makes expected arrays independent of tree order. Uppercase sorts
         // before lowercase, so "Cluster-A" comes before "datastore1" and "VM Network" before
         // "dvSwitch-1".
         return node.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal).ToArray();
      }

      private string[] Children(string name) { return Children(Node(name)); }

      private void Show()
      {
         // The server's root becomes NavTree.Nodes[0].
         mView.AddInventory(mServer.Service.Inventory);
         // Expanding the root creates the datacenter node that the tests look up by name.
         Children(mView.NavTree.Nodes[0]);
      }

      [Fact]
      public void ShowsTheInventoryInEachStyleWithIconsAndFoldersMasked()
      {
         // Here the inventory arrives through the VimContext rather than AddInventory; the next
         // assertions show the root and its datacenter exist afterwards.
         mView.VimContext = new EvteTo.Vim.Ui.Framework.VimContextImpl { Service = mServer.Service };
         Assert.Equal(new[] { "Lab" }, Children(mView.NavTree.Nodes[0]));
         Assert.Equal(TreeImages.VirtualCenter, mView.NavTree.Nodes[0].ImageIndex);

         // Hosts and clusters: the datacenter's folders are not shown, their contents are.
         Assert.Equal(new[] { "Cluster-A", "Lab Network", "VM Network", "datastore1", "dvSwitch-1", "host-03.lab.local", "local-store" }, Children("Lab"));
         Assert.Equal(new[] { "Production", "db-01", "host-01.lab.local", "host-02.lab.local" }, Children("Cluster-A"));
         Assert.Equal(new[] { "shop", "web-01", "web-02" }, Children("Production"));
         Assert.Equal(new[] { "build-01" }, Children("host-03.lab.local"));
         Assert.Equal(TreeImages.ComputeResource, Node("Cluster-A").ImageIndex);
         Assert.Equal(TreeImages.VirtualMachineOn, Node("web-01").ImageIndex);
         Assert.Equal(TreeImages.VirtualMachine, Node("web-02").ImageIndex);
         Assert.Equal(TreeImages.VirtualMachineOnPrimaryFT, Node("db-01").ImageIndex);
         Assert.Equal(TreeImages.HostRed, Node("host-02.lab.local").ImageIndex);   // its alarms in the file

         // Changing the style rebuilds the tree, so the root has to be expanded again before its
         // datacenter can be found.
         mView.TreeStyle = TreeStyles.VmTemplateFolders;
         Children(mView.NavTree.Nodes[0]);
         Assert.Equal(new[] { "Databases", "Templates", "Web", "build-01", "shop" }, Children("Lab"));
         Assert.Equal(new[] { "base-template" }, Children("Templates"));
         Assert.Equal(TreeImages.VirtualMachineTemplate, Node("base-template").ImageIndex);

         mView.TreeStyle = TreeStyles.Datastores;
         Children(mView.NavTree.Nodes[0]);
         Assert.Equal(new[] { "datastore1", "local-store" }, Children("Lab"));

         mView.TreeStyle = TreeStyles.Networks;
         Children(mView.NavTree.Nodes[0]);
         Assert.Equal(new[] { "Lab Network", "VM Network", "dvSwitch-1" }, Children("Lab"));
         // The distributed switch lists its port groups, including its uplink group, as children.
         Assert.Equal(new[] { "dv-prod", "dv-test", "dvSwitch-1-uplinks" }, Children("dvSwitch-1"));
      }

      [Fact]
      public void ExpandsOnDemandAndFollowsTheServer()
      {
         Show();
         Children("Lab");
         TreeNode cluster = Node("Cluster-A");
         // The one child of an unexpanded cluster is a placeholder that maps to no managed object.
         Assert.Single(cluster.Nodes);
         Assert.Null(NavViewUtils.ToManagedObject(cluster.Nodes[0]));
         Assert.Contains("Production", Children(cluster));
         // What is on screen is followed on the server: the cluster's children, and its pool's.
         Assert.True(Ui.PumpUntil(() => mServer.Service.Inventory.IsSubscribed(Find<ClusterComputeResource>("Cluster-A"))));

         Folder hostFolder = Find<Folder>("host");
         // The host folder itself is masked, so the new folder shows up directly under the
         // datacenter.
         Folder rack = mServer.AddFolder(hostFolder, "Rack", typeof(ComputeResource));
         // Server changes reach the tree asynchronously, so the test polls while pumping messages
         // instead of asserting at once.
         Assert.True(Ui.PumpUntil(() => Children("Lab").Contains("Rack")));

         Find<VirtualMachine>("web-02").Rename("web-02b");
         Assert.True(Ui.PumpUntil(() => Children("Production").Contains("web-02b")));

         // host-03's compute resource moves into the new folder; then a machine is taken away.
         ComputeResource cr = Find<ComputeResource>("host-03.lab.local");
         // Moving the compute resource carries the host node with it, out of the datacenter and
         // into Rack.
         rack.MoveInto(new ManagedEntityArray(new ManagedEntity[] { cr }), null);
         Assert.True(Ui.PumpUntil(() => Children("Rack").Contains("host-03.lab.local")));
         Assert.DoesNotContain("host-03.lab.local", Children("Lab"));

         VirtualMachine vm = Find<VirtualMachine>("web-02b");
         vm.Destroy();
         // Both conditions are checked: the object's node lookup is cleared and the node is gone
         // from its parent.
         Assert.True(Ui.PumpUntil(() => mView.GetNode(vm) == null && !Children("Production").Contains("web-02b")));
      }

      [Fact]
      public void SelectsDeepEntitiesSwitchesStyleAndFilters()
      {
         mView.AddInventory(mServer.Service.Inventory);
         List<string> selections = new List<string>();
         int styleChanges = 0;
         // The handlers record each selection's text and count style changes, so the assertions
         // can check how many events fired.
         mView.SelectionChanged += v => selections.Add(v.SelectedNode.Text);
         mView.TreeStyleChanged += delegate { styleChanges++; };

         // web-01 sits in a collapsed branch: the tree builds down to it and selects it.
         VirtualMachine web01 = Find<VirtualMachine>("web-01");
         // Setting the selection builds every collapsed branch down to the machine before
         // selecting it.
         mView.SelectedObject = web01;
         Assert.Same(web01, mView.SelectedObject);
         Assert.Equal("Production", mView.SelectedNode.Parent.Text);
         Assert.Equal(new[] { "web-01" }, selections);

         // Hiding machines moves the selection to the machine's parent.
         mView.CanShowVMs = false;
         // With machines hidden, the machine's node no longer exists at all.
         Assert.Null(mView.GetNode(web01));
         Assert.Equal("Production", mView.SelectedNode.Text);
         Assert.DoesNotContain("web-02", Children("Production"));
         mView.CanShowVMs = true;

         // A template is not in the hosts view: selecting one switches to the machines view.
         mView.SelectedObject = Find<VirtualMachine>("base-template");
         // The template is found only in the machines-and-templates style, so selecting it changes
         // the style.
         Assert.Equal(TreeStyles.VmTemplateFolders, mView.TreeStyle);
         Assert.Equal("Templates", mView.SelectedNode.Parent.Text);
         // The selection's style switch raised TreeStyleChanged exactly once.
         Assert.Equal(1, styleChanges);

         mView.TreeFilter = TreeFilters.Datastore;
         // Setting any filter puts the tree in the Custom style, which raises the second style
         // change below.
         Assert.Equal(TreeStyles.Custom, mView.TreeStyle);
         Children(mView.NavTree.Nodes[0]);
         Assert.Equal(new[] { "datastore1", "local-store" }, Children("Lab"));
         Assert.Equal(2, styleChanges);

         // From another style the filter starts again from Custom's base, not from the Custom
         // filter saved when Custom was left.
         mView.TreeStyle = TreeStyles.Hosts;
         mView.TreeFilter = TreeFilters.Network;
         Children(mView.NavTree.Nodes[0]);
         Assert.Equal(new[] { "Lab Network", "VM Network", "dvSwitch-1" }, Children("Lab"));
      }

      /// <summary>Puts the focus in the tree, as a click into it does.</summary>
      private void Focus()
      {
         // Making the tree the active control gives it focus; the wait covers the focus messages
         // that follow.
         mForm.ActiveControl = mView.NavTree;
         Assert.True(Ui.PumpUntil(() => mView.NavTree.Focused));
      }

      /// <summary>Presses the key in the tree, as the user would with the tree focused.</summary>
      private void Press(Keys key)
      {
         // OnKeyDown is protected, so reflection delivers the key as if it were typed, without
         // real keyboard input.
         typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(mView.NavTree, new object[] { new KeyEventArgs(key) });
      }

      /// <summary>Types the text into the label being edited and ends the edit.</summary>
      private void TypeLabel(string text)
      {
         TreeNode node = mView.SelectedNode;
         Assert.True(node.IsEditing);
         // The edit box is a private TreeView field read by reflection, so this helper depends on
         // that field existing in the WinForms in use.
         TextBox box = (TextBox)typeof(TreeView).GetField("edit_text_box", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mView.NavTree);
         box.Text = text;
         // Passing false ends the edit without cancelling, so the new label is submitted.
         node.EndEdit(false);
      }

      [Fact]
      public void RenamesInPlaceThroughTheServerAndRefusesAnEmptyName()
      {
         mView.AddInventory(mServer.Service.Inventory);
         Focus();
         VirtualMachine vm = Find<VirtualMachine>("web-02");
         mView.SelectedObject = vm;

         Press(Keys.F2);
         // A name made only of blanks is refused and the node keeps its old text.
         TypeLabel("   ");
         Assert.Equal("web-02", mView.SelectedNode.Text);

         Press(Keys.F2);
         TypeLabel("web-02-new");
         // The rename is applied on the server, and the node's text follows the server's new name.
         Assert.True(Ui.PumpUntil(() => (string)vm.GetPropertyValue("name") == "web-02-new"));
         Assert.Equal("web-02-new", mView.GetNode(vm).Text);

         // The root of the server is renamed through the server's settings.
         mView.SelectedObject = mServer.RootFolder;
         // DoRename returns true when it starts editing; here the edit is on the root node.
         Assert.True(mView.DoRename());
         TypeLabel("lab-server");
         // Renaming the root changes the service's instance name, not an entity's name.
         Assert.Equal("lab-server", mServer.Service.InstanceName);
      }

      [Fact]
      public void RemovesAfterTheConfirmationAndTellsListenersFirst()
      {
         Show();
         Focus();
         VirtualMachine vm = Find<VirtualMachine>("web-02");
         mView.SelectedObject = vm;
         List<string> steps = new List<string>();
         mView.OnRemoveManagedObject += mo => steps.Add("told " + mo.GetPropertyValue("name"));
         // Pressing Delete opens a confirmation form, which is answered by clicking its Yes
         // button.
         Ui.Answer<Form>(() => Press(Keys.Delete), f => {
            steps.Add("asked");
            f.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick();
         });
         // Listeners are told about the removal before the question is shown.
         Assert.Equal(new[] { "told web-02", "asked" }, steps);
         Assert.True(Ui.PumpUntil(() => !mServer.Contains(vm) && mView.GetNode(vm) == null));

         // The root of the inventory is never removed.
         mView.SelectedObject = mServer.RootFolder;
         // DoRemove returns false for the root, and the unchanged count of 2 shows that no
         // listener was told and no question was asked.
         Assert.False(mView.DoRemove());
         Assert.Equal(2, steps.Count);
      }

      [Fact]
      public void WithNothingSelectedDeleteAndHidingATypeLeaveTheTreeAsItIs()
      {
         Show();
         Focus();
         Assert.Null(mView.SelectedNode);
         Assert.False(mView.DoRemove());
         // Hiding templates with no node selected leaves the selection null and throws nothing.
         mView.ShowType(VpxClientCommon.Util.Inventory.Types.Template, false);
         Assert.Null(mView.SelectedNode);
      }

      /// <summary>Drags the object over the node (dropping it when drop is set); the effect the tree shows.</summary>
      private DragDropEffects Drag(object dragged, string target, bool drop = false)
      {
         TreeNode node = Node(target);
         node.EnsureVisible();
         // The point lies 2 pixels inside the node's left edge, halfway down its height. It is
         // turned into screen coordinates because DragEventArgs carries screen positions.
         System.Drawing.Point at = mView.NavTree.PointToScreen(new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + node.Bounds.Height / 2));
         // Move is the only allowed effect, and the effect starts at None, so any Move returned
         // was set by the tree.
         DragEventArgs args = new DragEventArgs(new DataObject(new DragEventData(new[] { dragged })), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.None);
         // The same args object passes through every handler, so the effect returned is whatever
         // the last handler set.
         foreach (string step in drop ? new[] { "OnDragEnter", "OnDragOver", "OnDragDrop" } : new[] { "OnDragEnter", "OnDragOver" }) {
            typeof(NavTree).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mView.NavTree, new object[] { args });
         }
         return args.Effect;
      }

      [Fact]
      public void AcceptsDropsOnlyWhereTypeAndPrivilegesAllow()
      {
         Show();
         Children("Lab");
         Children("Cluster-A");
         Children("Production");
         VirtualMachine vm = Find<VirtualMachine>("web-02");
         // A machine may be moved into a resource pool or onto a datastore, but not onto the
         // datacenter or onto itself. A host may be moved into a cluster.
         Assert.Equal(DragDropEffects.Move, Drag(vm, "Production"));
         Assert.Equal(DragDropEffects.Move, Drag(vm, "datastore1"));
         Assert.Equal(DragDropEffects.None, Drag(vm, "Lab"));
         Assert.Equal(DragDropEffects.None, Drag(vm, "web-02"));
         Assert.Equal(DragDropEffects.Move, Drag(Find<HostSystem>("host-03.lab.local"), "Cluster-A"));

         List<string> drops = new List<string>();
         mView.OnDrop += (view, dragged, node) => drops.Add(((ManagedEntity)dragged).GetPropertyValue("name") + " on " + node.Text);
         // Withholding the assign privilege on Production makes the tree refuse that drop, and
         // OnDrop is not raised for it.
         mServer.WithholdPrivilege("Resource.AssignVMToPool", Find<ResourcePool>("Production"));
         Assert.Equal(DragDropEffects.None, Drag(vm, "Production", true));
         Assert.Equal(DragDropEffects.Move, Drag(vm, "Cluster-A", true));
         // Only the accepted drop reached the OnDrop listener.
         Assert.Equal(new[] { "web-02 on Cluster-A" }, drops);
      }

      [Fact]
      public void HidesDisablesAndLabelsNodesByDisplayRules()
      {
         Show();
         Children("Lab");
         // The secondary of a fault-tolerant pair is not shown; its primary is.
         Assert.Contains("db-01", Children("Cluster-A"));
         // The fault-tolerant secondary is left out entirely, not just shown under a different
         // label.
         Assert.DoesNotContain("db-01 (secondary)", Children("Cluster-A"));

         // An object the system manages for itself is hidden unless the user's preference shows it.
         VirtualMachine vm = Find<VirtualMachine>("web-02");
         Assert.Contains("web-02", Children("Production"));
         // This tag marks the machine as system-managed, which hides it.
         mServer.AddTag(vm, "system/com.evteto.vim.svimanagedobject");
         Assert.True(Ui.PumpUntil(() => mView.GetNode(vm) == null && !Children("Production").Contains("web-02")));
         // The user's preference is saved first and restored in finally. If it was unset before
         // the test, it is deleted again.
         using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey.ClientKeys.PREFERENCES_UI)) {
            object saved = key.GetValue(RegKey.ClientKeys.SHOW_SVI_OBJECTS_KEY);
            try {
               key.SetValue(RegKey.ClientKeys.SHOW_SVI_OBJECTS_KEY, "yes");
               // Subscribers re-read the preference here, and the machine is back at once without
               // pumping messages.
               TagsBasedCustomDisplaySpecPublisher.RefreshSubscribers();
               Assert.Contains("web-02", Children("Production"));
            } finally {
               if (saved == null) {
                  key.DeleteValue(RegKey.ClientKeys.SHOW_SVI_OBJECTS_KEY, false);
               } else {
                  key.SetValue(RegKey.ClientKeys.SHOW_SVI_OBJECTS_KEY, saved);
               }
            }
         }

         // When the server drops, its root says so, greyed, and what it holds is hidden.
         TreeNode root = mView.NavTree.Nodes[0];
         mServer.Disconnect();
         // The root's text joins the server's name with "Disconnected".
         Assert.True(Ui.PumpUntil(() => root.Text == "mgmt-server Disconnected"));
         // The connection state is kept in the NodeInfo stored in the node's Tag.
         Assert.False(((NodeInfo)root.Tag).IsConnected);
         Assert.Empty(root.Nodes);
      }

      [Fact]
      public void RemembersExpandedAndSelectedNodesAndFiltersPerStyle()
      {
         try {
            // Serializable makes the view save its expanded nodes, selection and filter per style
            // under its name.
            mView.Serializable = true;
            Show();
            Children("Lab");
            Children("Cluster-A");
            mView.SelectedObject = Find<VirtualMachine>("web-01");

            // Another style keeps its own state; coming back restores this one.
            mView.TreeStyle = TreeStyles.VmTemplateFolders;
            // The machines-and-templates style has no saved state yet, so its root starts
            // collapsed.
            Assert.False(mView.NavTree.Nodes[0].IsExpanded);
            mView.TreeStyle = TreeStyles.Hosts;
            Assert.True(Node("Cluster-A").IsExpanded);
            Assert.Equal("web-01", mView.SelectedNode.Text);

            // So does the style's filter: hosts and clusters without machines.
            mView.CanShowVMs = false;
            mView.TreeStyle = TreeStyles.VmTemplateFolders;
            mView.TreeStyle = TreeStyles.Hosts;
            Assert.DoesNotContain("web-02", Children("Production"));
            // With machines hidden, the selection saved for this style is web-01's parent.
            Assert.Equal("Production", mView.SelectedNode.Text);

            // A tree of the same name, made later for the server started again from the same
            // file (whose uuid is the same), picks it all up from the user's settings.
            mForm.Dispose();
            mServer.Service.Dispose();
            Server again = Server.Load(mFile);
            // The same file gives the same uuid, which is what lets the saved state be matched to
            // the new server.
            Assert.Equal(mServer.Uuid, again.Uuid);
            using (Form form = new Form()) {
               NavView view = new NavView { Dock = DockStyle.Fill, Name = mView.Name };
               form.Controls.Add(view);
               form.Show();
               view.Serializable = true;
               view.AddInventory(again.Service.Inventory);
               // The restored state is the last one saved: machines hidden, so Production is
               // selected rather than web-01.
               Assert.Equal("Production", view.SelectedNode.Text);
               Assert.True(view.GetNode(again.Find<ClusterComputeResource>("Cluster-A")).IsExpanded);
            }
         } finally {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey.ClientKeys.PREFERENCES_UI)) {
               // Every saved value is named after the view and a dot, so this removes exactly this
               // test's state from the user's settings.
               foreach (string name in key.GetValueNames().Where(n => n.StartsWith(mView.Name + "."))) {
                  key.DeleteValue(name);
               }
            }
         }
      }

      [Fact]
      public void TheServerUuidIsTheInventoryFilesOwnOrMadeFromItsPath()
      {
         string other = Sample.NewCopy();
         // Two copies at different paths, neither declaring a uuid, get different uuids.
         Assert.NotEqual(mServer.Uuid, Server.Load(other).Uuid);
         // Inserts a uuid attribute into the inventory element's opening tag.
         System.IO.File.WriteAllText(other, System.IO.File.ReadAllText(other).Replace("<inventory ", "<inventory uuid=\"lab-server-1\" "));
         Assert.Equal("lab-server-1", Server.Load(other).Uuid);
      }

      [Fact]
      public void OpensAnEntityFromALinkOrAReference()
      {
         Show();
         VpxClient.Common.ClientApp app = VpxClient.Common.Globals.TheApp;
         List<VpxClient.Common.NavigationRequest> requests = new List<VpxClient.Common.NavigationRequest>();
         // The handler stands in for the application's navigation: it records each request and
         // selects its target in this tree.
         Action<VpxClient.Common.NavigationRequest> open = r => { requests.Add(r); mView.SelectedObject = r.Target; };
         // The application's global navigator is saved here and restored in finally, because the
         // test replaces it.
         System.Windows.Forms.Control navigator = VpxClient.Common.Globals.TheNavView;
         app.NavigationRequested += open;
         try {
            VirtualMachine vm = Find<VirtualMachine>("web-01");
            // The link carries the machine's guid and a view name in its query, which becomes the
            // request's ViewId.
            NavHelper.NavigateUsingVpxUrl("vpxclient://localhost/" + vm.Guid + "?view=Triggered");
            Assert.Same(vm, mView.SelectedObject);
            Assert.Equal(EvteTo.CustomControls.ViewID.Triggered, requests.Last().ViewId);

            // A standalone host opens as its compute resource.
            NavHelper.NavigateUsingVpxUrl("vpxclient://localhost/" + Uri.EscapeDataString(Find<HostSystem>("host-03.lab.local").Guid));
            Assert.Same(Find<ComputeResource>("host-03.lab.local"), mView.SelectedObject);
            // A reference naming an unknown server throws instead of returning null.
            Assert.Throws<VirtualInfrastructure.Exceptions.ServerNotFoundError>(() => NavHelper.ToManagedObject("no-server/VirtualMachine/vm-1"));

            // A plug-in's context made for the machine resolves, for a web page, to its reference.
            EvteTo.VIClient.Plugins2.ManagedObjectReference reference = NavHelper.ToManagedObjectReference(vm);
            // A reference built from the object equals one built from its guid.
            Assert.True(NavHelper.Equals(reference, NavHelper.ToManagedObjectReference(vm.Guid)));
            EvteTo.Vim.Ui.Framework.VimContext context = NavHelper.ConstructNewVimContext(mView.VimContext, vm,
               new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("from", "test") });
            VpxClientCommon.NGC.FlexNavigationContext flex = new VpxClientCommon.NGC.FlexNavigationContext();
            EvteTo.VIClient.Plugins2.ManagedObjectReference resolved = null;
            // Resolve fires when the context is set, which is why the assertion can follow
            // immediately.
            flex.Resolve += f => resolved = f.ServerObjectReference;
            flex.VimContext = context;
            Assert.True(NavHelper.Equals(reference, resolved));

            // The application's navigator follows the link given on the command line ("-e").
            VpxClient.Common.Globals.TheNavView = mView;
            mServer.Service.UserOptions.SetValue("e", "vpxclient://localhost/" + Find<VirtualMachine>("web-02").Guid);
            // Refreshing the tree makes the application's navigator follow the "e" option,
            // selecting the machine it names.
            mView.RefreshTree();
            Assert.Equal("web-02", mView.SelectedNode.Text);
         } finally {
            app.NavigationRequested -= open;
            VpxClient.Common.Globals.TheNavView = navigator;
         }
      }

      [Fact]
      public void ShowsMachinesAnExtensionManagesWithTheExtensionsIcon()
      {
         Show();
         Children("Lab");
         Children("Cluster-A");
         Children("Production");
         Children("shop");
         // After the 99 tree images come the two default managed icons (six badges each), then the
         // extensions' icons, fetched from the server over HTTP.
         int index = Node("shop-backup").ImageIndex;
         ImageList images = mView.NavTree.ImageList;
         // The extension icon sits after the 99 + 12 built-in images and inside the image list.
         Assert.InRange(index, 99 + 12, images.Images.Count - 1);
         string url = VmomiSupport.VcExtensionManager.GetExtensionManager(mServer.Service).GetExtension("com.example.backup").ManagedEntityInfo[0].SmallIconUrl;
         // The icon's URL uses "*" as its host, so the test replaces it with localhost before
         // fetching the image.
         Assert.StartsWith("http://*:", url);
         System.Drawing.Color served = ((System.Drawing.Bitmap)VirtualInfrastructure.Utils.WebQuery.GetHttpImage(url.Replace("*", "localhost"))).GetPixel(8, 8);
         System.Drawing.Color shown = ((System.Drawing.Bitmap)images.Images[index]).GetPixel(8, 8);
         // The centre pixels of the served and shown icons are compared with a tolerance. The
         // channel differences are summed, so 10 + 8 + 6 = 24 still passes.
         Assert.InRange(Math.Abs(served.R - shown.R) + Math.Abs(served.G - shown.G) + Math.Abs(served.B - shown.B), 0, 24);
         // A machine the extension does not manage keeps the ordinary powered-on icon.
         Assert.Equal(TreeImages.VirtualMachineOn, Node("shop-frontend").ImageIndex);
      }
   }
}
