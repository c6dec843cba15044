// Stand-in for the client's inventory cache (VmomiSupport.InventoryData and its nodes, and
// VmomiSupport.Inventory.Topology): a view of the stand-in server's model, one node an entity.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using VmomiSupport.Inventory;

namespace VmomiSupport
{
   public class InventoryData
   {
      private readonly Dictionary<ManagedObject, InventoryTreeNode> mNodes = new Dictionary<ManagedObject, InventoryTreeNode>();

      public InventoryData(Service service)
      {
         Service = service;
         Topology = new Topology(this);
      }

      public Service Service { get; private set; }
      public Topology Topology { get; private set; }

      /// <summary>The node of an entity of the inventory, or null for an object outside it.</summary>
      public InventoryTreeNode GetNode(ManagedObject mo)
      {
         if (!(mo is Vmomi.ManagedEntity) || mo.Service != Service) {
            return null;
         }
         InventoryTreeNode node;
         if (!mNodes.TryGetValue(mo, out node)) {
            node = NewNode((Vmomi.ManagedEntity)mo);
            mNodes[mo] = node;
         }
         return node;
      }

      private InventoryTreeNode NewNode(Vmomi.ManagedEntity e)
      {
         InventoryTreeNode node = e is Vmomi.VirtualMachine ? new VirtualMachineNode() : new InventoryTreeNode();
         node.Owner = this;
         node.Entity = e;
         return node;
      }
   }

   /// <summary>An entity of the inventory tree.</summary>
   public class InventoryTreeNode : TopologyNode
   {
      public InventoryData Owner { get; internal set; }
      public ManagedObject ManagedObject { get { return Entity; } }
   }

   public class VirtualMachineNode : InventoryTreeNode
   {
      /// <summary>The machine's fault-tolerance role with its primary and secondaries.</summary>
      public Vmomi.FaultToleranceInfo FaultToleranceInfo
      {
         get
         {
            Vmomi.Vm.ConfigInfo config = ((Vmomi.VirtualMachine)Entity).GetConfig();
            return config == null ? null : config.FtInfo as Vmomi.FaultToleranceInfo;
         }
      }
   }
}

namespace VmomiSupport.Inventory
{
   /// <summary>An entity and its place in the inventory.</summary>
   public class TopologyNode
   {
      public Vmomi.ManagedEntity Entity { get; internal set; }
      public Vmomi.ManagedEntity Parent { get { return Entity.GetParent(); } }
      public string Name { get { return Entity.GetPropertyValue("name") as string; } }
   }

   /// <summary>Names and parent links of the inventory's entities.</summary>
   public class Topology
   {
      private readonly InventoryData mInventory;
      public Topology(InventoryData inventory) { mInventory = inventory; }

      public string NameOf(Vmomi.ManagedEntity entity) { return entity.GetPropertyValue("name") as string; }
      public Vmomi.ManagedEntity ParentOf(Vmomi.ManagedEntity entity) { return entity.GetParent(); }
   }
}
