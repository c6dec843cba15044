using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using StandInServer;
using Vmomi;
using VpxClientCommon;
using Xunit;

namespace Tests
{
   /// <summary>The inventory tree (NavView) over the sample inventory.</summary>
   public class NavTests : IDisposable
   {
      private readonly Server mServer = Sample.Load();
      private readonly Form mForm = new Form { ClientSize = new System.Drawing.Size(300, 700) };
      private readonly NavView mView = new NavView { Dock = DockStyle.Fill, Name = "NavTest" + Guid.NewGuid().ToString("N") };

      public NavTests()
      {
         mForm.Controls.Add(mView);
         mForm.Show();
      }

      public void Dispose()
      {
         mForm.Dispose();
      }

      private T Find<T>(string name) where T : ManagedEntity { return mServer.Find<T>(name); }

      private TreeNode Node(string name) { return mView.GetNode(Find<ManagedEntity>(name)); }

      /// <summary>The texts of the node's children (of the roots for null), after expanding it.</summary>
      private string[] Children(TreeNode node)
      {
         if (node != null) {
            node.Expand();
         }
         return (node == null ? mView.NavTree.Nodes : node.Nodes).Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, StringComparer.Ordinal).ToArray();
      }

      private string[] Children(string name) { return Children(Node(name)); }

      private void Show()
      {
         mView.AddInventory(mServer.Service.Inventory);
         Children(mView.NavTree.Nodes[0]);
      }

      [Fact]
      public void ShowsTheInventoryInEachStyleWithIconsAndFoldersMasked()
      {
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
         Assert.Equal(new[] { "dv-prod", "dv-test", "dvSwitch-1-uplinks" }, Children("dvSwitch-1"));
      }

      [Fact]
      public void ExpandsOnDemandAndFollowsTheServer()
      {
         Show();
         Children("Lab");
         TreeNode cluster = Node("Cluster-A");
         Assert.Equal(1, cluster.Nodes.Count);
         Assert.Null(NavViewUtils.ToManagedObject(cluster.Nodes[0]));
         Assert.Contains("Production", Children(cluster));

         Folder hostFolder = Find<Folder>("host");
         Folder rack = mServer.AddFolder(hostFolder, "Rack", typeof(ComputeResource));
         Assert.True(Ui.PumpUntil(() => Children("Lab").Contains("Rack")));

         Find<VirtualMachine>("web-02").Rename("web-02b");
         Assert.True(Ui.PumpUntil(() => Children("Production").Contains("web-02b")));

         // host-03's compute resource moves into the new folder; then a machine is taken away.
         ComputeResource cr = Find<ComputeResource>("host-03.lab.local");
         rack.MoveInto(new ManagedEntityArray(new ManagedEntity[] { cr }), null);
         Assert.True(Ui.PumpUntil(() => Children("Rack").Contains("host-03.lab.local")));
         Assert.DoesNotContain("host-03.lab.local", Children("Lab"));

         VirtualMachine vm = Find<VirtualMachine>("web-02b");
         Task t = vm.Destroy();
         Ui.PumpUntil(() => false, 1000);
         Assert.Equal("x", t.GetPropertyValue("info.state") + " " + mServer.Contains(vm) + " " + (mView.GetNode(vm) != null) + string.Join(",", Children("Production")));
         Assert.True(Ui.PumpUntil(() => mView.GetNode(vm) == null && !Children("Production").Contains("web-02b")));
      }
   }
}
