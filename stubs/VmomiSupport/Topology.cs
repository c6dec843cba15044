// Stand-in for the client's topology of the inventory (VmomiSupport.Inventory): names, parent
// links and children of the server's entities, read live from the stand-in server's model, with
// the change events the inventory cache raises, and static helpers over it (Utils).
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using Vmomi;

namespace VmomiSupport.Inventory
{
   /// <summary>Whether a count takes the direct children only (Self) or everything below (Contains).</summary>
   public enum ContainmentType { Self, Contains }

   public enum TopologyEventType { Constructed, Updated }

   public class TopologyEventArgs : EventArgs
   {
      public TopologyEventArgs(TopologyEventType type) { EventType = type; }
      public TopologyEventType EventType { get; private set; }
   }

   /// <summary>Entities that came into the inventory, left it, or changed (renamed, moved, ...).</summary>
   public class TopologyChangeEventArgs : EventArgs
   {
      public TopologyChangeEventArgs(Topology sender, ManagedEntity[] added, ManagedEntity[] removed, ManagedEntity[] modified)
      {
         Sender = sender;
         EntitiesAdded = added;
         EntitiesRemoved = removed;
         EntitiesModified = modified;
      }

      public Topology Sender { get; private set; }
      public ManagedEntity[] EntitiesAdded { get; private set; }
      public ManagedEntity[] EntitiesRemoved { get; private set; }
      public ManagedEntity[] EntitiesModified { get; private set; }
   }

   public delegate void TopologyChangeHandler(TopologyChangeEventArgs args);
   public delegate void TopologyEventHandler(Topology topology, TopologyEventArgs e);

   /// <summary>An entity and its place in the inventory.</summary>
   public class TopologyNode
   {
      public ManagedEntity Entity { get; internal set; }
      internal InventoryData Inventory { get; set; }

      public ManagedEntity Parent { get { return Inventory.Server.Read(Entity, "parent") as ManagedEntity; } }
      public string Name { get { return Inventory.Server.Read(Entity, "name") as string; } }

      /// <summary>The nodes of the entities under this one (for a folder also the vApps it holds).</summary>
      public IList<TopologyNode> Children
      {
         get { return Inventory.Topology.ChildrenOf(Entity).Select(e => (TopologyNode)Inventory.GetNode(e)).Where(n => n != null).ToList(); }
      }

      public override string ToString() { return Name + " (" + Entity + ")"; }
   }

   /// <summary>Names, parent links and children of the inventory's entities.</summary>
   public class Topology
   {
      protected readonly InventoryData mInventory;

      public Topology(InventoryData inventory) { mInventory = inventory; }

      public Service Service { get { return mInventory.Service; } }
      /// <summary>The inventory's root: the root folder, or a single host's compute resource.</summary>
      public ManagedEntity Root { get { return mInventory.Server.Root; } }

      /// <summary>Entities that came, went or changed; posted to the service's thread.</summary>
      public event TopologyChangeHandler ChangeListeners;

      public string NameOf(ManagedEntity entity) { return entity == null ? null : mInventory.Server.Read(entity, "name") as string; }
      public ManagedEntity ParentOf(ManagedEntity entity) { return entity == null ? null : mInventory.Server.Read(entity, "parent") as ManagedEntity; }
      public bool Exists(ManagedEntity entity) { return mInventory.Contains(entity); }
      public TopologyNode GetNode(ManagedEntity entity) { return mInventory.GetNode(entity); }

      /// <summary>
      /// The entities under entity that are in the inventory: those it is the parent of; a folder
      /// also holds its vApps, a resource pool also the machines it runs.
      /// </summary>
      public IList<ManagedEntity> ChildrenOf(ManagedEntity entity)
      {
         if (entity == null || !Exists(entity)) {
            return new List<ManagedEntity>();
         }
         IEnumerable<ManagedEntity> children = mInventory.Server.ChildEntitiesOf(entity);
         if (entity is ResourcePool) {
            children = children.Concat((mInventory.Server.Read(entity, "vm") as VirtualMachineArray ?? new VirtualMachineArray()));
         }
         return children.Distinct().Where(mInventory.Contains).ToList();
      }

      /// <summary>The type of entities the folder holds.</summary>
      public Type ChildTypeOf(Folder folder)
      {
         return folder == null ? null : mInventory.Server.Read(folder, "childType") as Type;
      }

      public ResourcePool ResourcePoolOf(VirtualMachine vm)
      {
         return vm == null ? null : mInventory.Server.Read(vm, "resourcePool") as ResourcePool;
      }

      /// <summary>The virtual machine folder that lists the vApp.</summary>
      public Folder ParentFolderOf(VirtualApp vApp)
      {
         return vApp == null ? null : mInventory.Server.Read(vApp, "parentFolder") as Folder;
      }

      public DistributedVirtualSwitch DvsOf(Vmomi.Dvs.DistributedVirtualPortgroup portgroup)
      {
         Vmomi.Dvs.DVPortgroupConfigInfo config = portgroup == null ? null :
            mInventory.Server.Read(portgroup, "config") as Vmomi.Dvs.DVPortgroupConfigInfo;
         return config == null ? null : config.DistributedVirtualSwitch;
      }

      /// <summary>The switch's port groups that carry its uplinks.</summary>
      public Vmomi.Dvs.DistributedVirtualPortgroupArray UplinkPortgroupsOf(DistributedVirtualSwitch dvs)
      {
         Vmomi.Dvs.DistributedVirtualPortgroupArray uplinks = new Vmomi.Dvs.DistributedVirtualPortgroupArray();
         if (dvs == null) {
            return uplinks;
         }
         foreach (Vmomi.Dvs.DistributedVirtualPortgroup pg in mInventory.Server.Objects.OfType<Vmomi.Dvs.DistributedVirtualPortgroup>()) {
            Vmomi.Dvs.DVPortgroupConfigInfo config = mInventory.Server.Read(pg, "config") as Vmomi.Dvs.DVPortgroupConfigInfo;
            if (config != null && config.Uplink && config.DistributedVirtualSwitch == dvs && Exists(pg)) {
               uplinks.Append(pg);
            }
         }
         return uplinks;
      }

      internal void RaiseChange(TopologyChangeEventArgs args)
      {
         if (ChangeListeners != null) {
            ChangeListeners(args);
         }
      }
   }

   /// <summary>A topology that is built as a whole; the stand-in's is built at once, and reports each update.</summary>
   public class Topology2 : Topology
   {
      public Topology2(InventoryData inventory) : base(inventory) { }

      /// <summary>True: the stand-in reads the whole model at once.</summary>
      public bool Constructed { get { return true; } }

      /// <summary>"Updated" after each batch of changes, posted to the service's thread.</summary>
      public event TopologyEventHandler TopologyEvent;

      internal void RaiseEvent(TopologyEventType type)
      {
         if (TopologyEvent != null) {
            TopologyEvent(this, new TopologyEventArgs(type));
         }
      }
   }

   /// <summary>Helpers over the topology of an entity's service.</summary>
   public static class Utils
   {
      private static Topology TopologyOf(ManagedEntity entity) { return entity.Service.Inventory.Topology; }

      /// <summary>The first direct child of the entity of type T, or null.</summary>
      public static T AnyChildOfType<T>(ManagedEntity entity) where T : ManagedEntity
      {
         return entity == null ? null : TopologyOf(entity).ChildrenOf(entity).OfType<T>().FirstOrDefault();
      }

      /// <summary>The entity's child folder that holds entities of type T (e.g. a datacenter's vm folder).</summary>
      public static Folder ChildFolderOfType<T>(ManagedEntity entity) where T : ManagedEntity
      {
         if (entity == null) {
            return null;
         }
         Topology topology = TopologyOf(entity);
         List<Folder> folders = topology.ChildrenOf(entity).OfType<Folder>().ToList();
         return folders.FirstOrDefault(f => topology.ChildTypeOf(f) == typeof(T))
            ?? folders.FirstOrDefault(f => topology.ChildTypeOf(f) != null && typeof(T).IsAssignableFrom(topology.ChildTypeOf(f)));
      }

      public static List<T> ChildrenOfType<T>(ManagedEntity entity) where T : ManagedEntity
      {
         return entity == null ? new List<T>() : TopologyOf(entity).ChildrenOf(entity).OfType<T>().ToList();
      }

      /// <summary>Everything of type T below the entity, each once.</summary>
      public static ICollection<T> AllDescendentsOfType<T>(ManagedEntity entity) where T : ManagedEntity
      {
         List<T> found = new List<T>();
         if (entity == null) {
            return found;
         }
         Topology topology = TopologyOf(entity);
         HashSet<ManagedEntity> seen = new HashSet<ManagedEntity> { entity };
         Queue<ManagedEntity> pending = new Queue<ManagedEntity>();
         pending.Enqueue(entity);
         while (pending.Count > 0) {
            foreach (ManagedEntity child in topology.ChildrenOf(pending.Dequeue())) {
               if (seen.Add(child)) {
                  if (child is T) {
                     found.Add((T)child);
                  }
                  pending.Enqueue(child);
               }
            }
         }
         return found;
      }

      public static int ChildCountOfType<T>(ManagedEntity entity, ContainmentType containment) where T : ManagedEntity
      {
         return containment == ContainmentType.Self ? ChildrenOfType<T>(entity).Count : AllDescendentsOfType<T>(entity).Count;
      }

      /// <summary>The root resource pool of the compute resource the entity belongs to.</summary>
      public static ResourcePool RootResourcePoolOf(ManagedEntity entity)
      {
         if (entity == null) {
            return null;
         }
         ComputeResource cr = entity as ComputeResource ?? entity.Service.Inventory.ComputeResourceFor[entity];
         return cr == null ? null : entity.Service.Server.Read(cr, "resourcePool") as ResourcePool;
      }

      /// <summary>Follows (subscribing) or stops following (unsubscribing) the children of the nodes for the subscriber.</summary>
      public static void SetChildrenDataSubscription(InventoryTreeNode[] nodes, object subscriber, bool subscribe, InvocationType invocationType)
      {
         foreach (InventoryTreeNode node in nodes.Where(n => n != null)) {
            node.Owner.Subscribe(node.Entity, subscriber, subscribe);
         }
      }

      /// <summary>The object of any service of the group with that Guid.</summary>
      public static ManagedObject EntityByGuid(string guid, MultiServiceGroup group)
      {
         if (group == null) {
            return null;
         }
         return group.ParticipatingServices.Select(s => s.ManagedObjects[guid]).FirstOrDefault(mo => mo != null);
      }

      /// <summary>Notes a call that waits on the server for topology the cache lacks.</summary>
      public static void LogBlockingTopologyCall(Service service)
      {
         service.Log.Trace("Blocking topology call: " + Environment.StackTrace, VirtualInfrastructure.Utils.Log.TraceType.PERFORMANCE);
      }
   }
}
