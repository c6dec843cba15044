// Stand-in for the client's inventory cache (VmomiSupport.InventoryData and its nodes): a view of
// the stand-in server's model, one node an entity, each node reading its values live from the
// model. Changes on the server (entities made, renamed, moved, changed or removed) are gathered
// and reported after the current call, on the service's thread, through the topology's and the
// inventory's change events.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using Vmomi;
using VmomiSupport.Inventory;

namespace VmomiSupport
{
   public delegate void InventoryChangeHandler(InventoryData inventory, InventoryTreeNode[] changedNodes, InventoryTreeNode[] removedNodes);
   public delegate void InventoryNodeChangeHandler(InventoryTreeNode node);

   /// <summary>An indexer from an entity to a related entity (its compute resource, host, datacenter).</summary>
   public class EntityLookup<T> where T : ManagedEntity
   {
      private readonly Func<ManagedObject, T> mLookup;
      internal EntityLookup(Func<ManagedObject, T> lookup) { mLookup = lookup; }
      public T this[ManagedObject entity] { get { return entity == null ? null : mLookup(entity); } }
   }

   public class InventoryData
   {
      private readonly Dictionary<ManagedEntity, InventoryTreeNode> mNodes = new Dictionary<ManagedEntity, InventoryTreeNode>();
      private readonly Dictionary<ManagedEntity, HashSet<object>> mSubscribers = new Dictionary<ManagedEntity, HashSet<object>>();
      private readonly HashSet<ManagedEntity> mChanged = new HashSet<ManagedEntity>();
      private readonly HashSet<ManagedEntity> mMoved = new HashSet<ManagedEntity>();
      private readonly Dictionary<VirtualMachine, HostSystem> mVmHosts = new Dictionary<VirtualMachine, HostSystem>();
      private HashSet<ManagedEntity> mMembers;
      private bool mFlushPosted;

      public InventoryData(Service service)
      {
         Service = service;
         Topology = new Topology2(this);
         ComputeResourceFor = new EntityLookup<ComputeResource>(FindComputeResource);
         HostFor = new EntityLookup<HostSystem>(FindHost);
         DatacenterFor = new EntityLookup<Datacenter>(mo => Ancestor<Datacenter>(mo as ManagedEntity));
         mMembers = Members();
         Server.PropertyChanged += OnPropertyChanged;
         Server.ObjectAdded += OnObjectAddedOrRemoved;
         Server.ObjectRemoved += OnObjectAddedOrRemoved;
      }

      internal StandInServer.Server Server { get { return Service.Server; } }

      public Service Service { get; private set; }
      public Topology Topology { get; private set; }
      /// <summary>Set by a view that shows this inventory.</summary>
      public bool Activated { get; set; }
      /// <summary>
      /// False: views ask for children node by node (SetChildrenDataSubscription), and a view's
      /// expansion follows the tree's masking (a datacenter expands into its folders). The stand-in
      /// holds every entity, so the children are there when asked for.
      /// </summary>
      public bool RetrievesEntireInventory { get { return false; } }

      /// <summary>The node of the inventory's root: the root folder, or a single host's compute resource.</summary>
      public InventoryTreeNode Root { get { return GetNode(Server.Root); } }
      public Folder RootFolder { get { return Server.RootFolder; } }

      public bool IsSingleHost { get { return Server.IsSingleHost; } }

      /// <summary>The host of a single-host connection; null otherwise.</summary>
      public HostSystem SingleHost
      {
         get { return IsSingleHost ? Server.Descendants(Server.RootFolder).OfType<HostSystem>().FirstOrDefault(Contains) : null; }
      }

      public EntityLookup<ComputeResource> ComputeResourceFor { get; private set; }
      public EntityLookup<HostSystem> HostFor { get; private set; }
      public EntityLookup<Datacenter> DatacenterFor { get; private set; }

      /// <summary>Nodes changed (new ones included) and removed; posted to the service's thread after each batch of changes.</summary>
      public event InventoryChangeHandler InventoryChangeListeners;

      /// <summary>Whether mo is an entity of this server hanging below the root folder.</summary>
      public bool Contains(ManagedObject mo)
      {
         ManagedEntity e = mo as ManagedEntity;
         return e != null && mo.Service == Service && Server.InInventory(e);
      }

      /// <summary>The node of an entity of the inventory, or null for an object outside it.</summary>
      public InventoryTreeNode GetNode(ManagedObject mo)
      {
         return Contains(mo) ? NodeOf((ManagedEntity)mo) : null;
      }

      public T GetNode<T>(ManagedObject mo) where T : InventoryTreeNode
      {
         return GetNode(mo) as T;
      }

      /// <summary>Hands the entity's node (null outside the inventory) to the handler on the service's thread.</summary>
      public void GetNode(ManagedObject mo, NotifyHandler<InventoryTreeNode> handler)
      {
         Service.Post(delegate { handler(GetNode(mo)); });
      }

      /// <summary>The nodes of the objects, in order; null for each one outside the inventory.</summary>
      public InventoryTreeNode[] GetNodes(IEnumerable<ManagedObject> objects)
      {
         return objects.Select(GetNode).ToArray();
      }

      public string GetName(ManagedObject mo)
      {
         return mo == null ? null : Server.Read(mo, "name") as string;
      }

      /// <summary>Whether any host of the cluster is connected.</summary>
      public bool ClusterHasConnectedHosts(ClusterComputeResource cluster)
      {
         return Topology.ChildrenOf(cluster).OfType<HostSystem>()
            .Any(h => ((HostSystemNode)GetNode(h)).ConnectionState == HostSystem.ConnectionState.connected);
      }

      /// <summary>Whether the machine is a template; null when its configuration is not known.</summary>
      public bool? IsVirtualMachineTemplate(VirtualMachine vm)
      {
         Vmomi.Vm.ConfigInfo config = vm == null ? null : Server.Read(vm, "config") as Vmomi.Vm.ConfigInfo;
         return config == null ? (bool?)null : config.Template;
      }

      /// <summary>Makes the nodes of the entity and its ancestors (through requiredPath first, when given).</summary>
      public void EnsureAncestrallyAvailable(ManagedEntity entity, PropertyPath requiredPath, InvocationType invocationType)
      {
         foreach (ManagedEntity e in Ancestry(entity, requiredPath)) {
            GetNode(e);
         }
      }

      /// <summary>Whether the entity and every ancestor (through requiredPath first, when given) are in the inventory.</summary>
      public bool IsAncestrallyAvailable(ManagedObject mo, PropertyPath requiredPath)
      {
         ManagedEntity entity = mo as ManagedEntity;
         if (!Contains(entity)) {
            return false;
         }
         return Ancestry(entity, requiredPath).All(Contains);
      }

      /// <summary>Follows (or stops following) the children of the entities, for the inventory itself as subscriber.</summary>
      public void SetChildrenDataSubscription(List<ManagedEntity> entities, bool subscribe)
      {
         foreach (ManagedEntity e in entities) {
            Subscribe(e, this, subscribe);
         }
      }

      internal void Subscribe(ManagedEntity entity, object subscriber, bool subscribe)
      {
         HashSet<object> subscribers;
         if (!mSubscribers.TryGetValue(entity, out subscribers)) {
            mSubscribers[entity] = subscribers = new HashSet<object>();
         }
         if (subscribe) {
            subscribers.Add(subscriber);
         } else {
            subscribers.Remove(subscriber);
         }
      }

      /// <summary>Whether someone follows the children of the entity.</summary>
      public bool IsSubscribed(ManagedEntity entity)
      {
         HashSet<object> subscribers;
         return mSubscribers.TryGetValue(entity, out subscribers) && subscribers.Count > 0;
      }

      private IEnumerable<ManagedEntity> Ancestry(ManagedEntity entity, PropertyPath requiredPath)
      {
         List<ManagedEntity> chain = new List<ManagedEntity>();
         ManagedEntity e = entity;
         if (e != null && requiredPath != null && requiredPath.Path.Length > 0) {
            ManagedEntity via = e.GetPropertyValue(requiredPath.Path) as ManagedEntity;
            if (via != null) {
               chain.Add(e);
               e = via;
            }
         }
         for (int depth = 0; e != null && depth < 1000; depth++) {
            chain.Add(e);
            e = Server.Read(e, "parent") as ManagedEntity;
         }
         return chain;
      }

      private T Ancestor<T>(ManagedEntity e) where T : ManagedEntity
      {
         for (int depth = 0; e != null && depth < 1000; depth++) {
            if (e is T) {
               return (T)e;
            }
            e = Server.Read(e, "parent") as ManagedEntity;
         }
         return null;
      }

      private ComputeResource FindComputeResource(ManagedObject mo)
      {
         VirtualMachine vm = mo as VirtualMachine;
         if (vm != null) {
            ComputeResource viaPool = Ancestor<ComputeResource>(Server.Read(vm, "resourcePool") as ManagedEntity);
            if (viaPool != null) {
               return viaPool;
            }
            return Ancestor<ComputeResource>(vm.GetPropertyValue("runtime.host") as ManagedEntity);
         }
         return Ancestor<ComputeResource>(mo as ManagedEntity);
      }

      private HostSystem FindHost(ManagedObject mo)
      {
         if (mo is HostSystem) {
            return (HostSystem)mo;
         }
         if (mo is VirtualMachine) {
            return mo.GetPropertyValue("runtime.host") as HostSystem;
         }
         ComputeResource cr = FindComputeResource(mo);
         return cr == null ? null : Topology.ChildrenOf(cr).OfType<HostSystem>().FirstOrDefault();
      }

      private InventoryTreeNode NodeOf(ManagedEntity e)
      {
         InventoryTreeNode node;
         if (!mNodes.TryGetValue(e, out node)) {
            node = NewNode(e);
            node.Entity = e;
            node.Inventory = this;
            mNodes[e] = node;
         }
         return node;
      }

      private static InventoryTreeNode NewNode(ManagedEntity e)
      {
         if (e is VirtualMachine) return new VirtualMachineNode3();
         if (e is VirtualApp) return new VirtualAppNode3();
         if (e is ResourcePool) return new ResourcePoolNode();
         if (e is ClusterComputeResource) return new ClusterNode();
         if (e is ComputeResource) return new ComputeResourceNode();
         if (e is HostSystem) return new HostSystemNode();
         if (e is Datacenter) return new DatacenterNode();
         if (e is Folder) return new FolderNode();
         if (e is Datastore) return new DatastoreNode2();
         if (e is DistributedVirtualSwitch) return new DVSNode();
         if (e is Vmomi.Dvs.DistributedVirtualPortgroup) return new DVPortgroupNode();
         return new InventoryTreeNode();
      }

      #region Change tracking

      private HashSet<ManagedEntity> Members()
      {
         return new HashSet<ManagedEntity>(Server.Objects.OfType<ManagedEntity>().Where(Server.InInventory));
      }

      private void OnPropertyChanged(ManagedObject mo, string name)
      {
         ManagedEntity e = mo as ManagedEntity;
         if (e == null) {
            return;
         }
         mChanged.Add(e);
         if (name == "parent" || name == "parentFolder") {
            mMoved.Add(e);
         }
         if (name == "datastore" && mNodes.ContainsKey(e)) {
            mNodes[e].RaiseDatastoresChanged();
         }
         Schedule();
      }

      private void OnObjectAddedOrRemoved(ManagedObject mo)
      {
         if (mo is ManagedEntity) {
            Schedule();
         }
      }

      private void Schedule()
      {
         if (!mFlushPosted) {
            mFlushPosted = true;
            Service.Post(Flush);
         }
      }

      /// <summary>Compares the inventory with the one last reported, and tells the listeners what came, went and changed.</summary>
      private void Flush()
      {
         mFlushPosted = false;
         HashSet<ManagedEntity> members = Members();
         ManagedEntity[] added = Ordered(members.Where(e => !mMembers.Contains(e)));
         ManagedEntity[] removed = mMembers.Where(e => !members.Contains(e)).ToArray();
         ManagedEntity[] moved = mMoved.Where(e => members.Contains(e) && mMembers.Contains(e)).ToArray();
         ManagedEntity[] modified = Ordered(mChanged.Where(e => members.Contains(e) && mMembers.Contains(e)));
         VirtualMachine[] migrated = members.OfType<VirtualMachine>().Where(MigratedSinceLastFlush).ToArray();
         mMembers = members;
         mChanged.Clear();
         mMoved.Clear();

         InventoryTreeNode[] removedNodes = removed.Select(NodeOf).ToArray();
         foreach (ManagedEntity e in removed) {
            mNodes.Remove(e);
            mSubscribers.Remove(e);
         }
         if (added.Length + removed.Length + modified.Length == 0) {
            return;
         }
         foreach (InventoryTreeNode node in removedNodes) {
            node.RaiseRemoved();
         }
         ((Topology2)Topology).RaiseChange(new TopologyChangeEventArgs(Topology, added, removed, modified));
         if (InventoryChangeListeners != null) {
            InventoryChangeListeners(this, added.Concat(modified).Select(NodeOf).ToArray(), removedNodes);
         }
         ((Topology2)Topology).RaiseEvent(TopologyEventType.Updated);
         foreach (ManagedEntity e in added) {
            Service.Raise(ServiceEventType.ManagedObjectCreatedEvent, e);
         }
         foreach (ManagedEntity e in removed) {
            Service.Raise(ServiceEventType.ManagedObjectRemovedEvent, e);
         }
         foreach (ManagedEntity e in moved) {
            Service.Raise(ServiceEventType.ManagedObjectMovedEvent, e);
         }
         foreach (VirtualMachine vm in migrated) {
            Service.Raise(ServiceEventType.VmMigratedEvent, vm);
         }
      }

      /// <summary>Whether the machine's host changed since the last check (the first check only notes it).</summary>
      private bool MigratedSinceLastFlush(VirtualMachine vm)
      {
         HostSystem host = vm.GetPropertyValue("runtime.host") as HostSystem;
         HostSystem before;
         bool known = mVmHosts.TryGetValue(vm, out before);
         mVmHosts[vm] = host;
         return known && before != host;
      }

      /// <summary>Parents before their children, so that a view can place each node under one it has.</summary>
      private ManagedEntity[] Ordered(IEnumerable<ManagedEntity> entities)
      {
         return entities.OrderBy(Depth).ToArray();
      }

      private int Depth(ManagedEntity e)
      {
         int depth = 0;
         for (ManagedEntity p = Server.Read(e, "parent") as ManagedEntity; p != null && depth < 1000; p = Server.Read(p, "parent") as ManagedEntity) {
            depth++;
         }
         return depth;
      }

      #endregion
   }

   /// <summary>An entity of the inventory tree; its values are read from the server's model.</summary>
   public class InventoryTreeNode : TopologyNode
   {
      public InventoryData Owner { get { return Inventory; } }
      public ManagedObject ManagedObject { get { return Entity; } }

      protected StandInServer.Server Server { get { return Inventory.Server; } }
      protected object Read(string name) { return Server.Read(Entity, name); }

      /// <summary>The node of the parent entity, or null for the root.</summary>
      public InventoryTreeNode ParentNode { get { return Inventory.GetNode(Parent); } }

      /// <summary>The nodes of the children, as Children holds them.</summary>
      public IList<InventoryTreeNode> childNodes { get { return Children.Cast<InventoryTreeNode>().ToList(); } }
      public int ChildCount { get { return Inventory.Topology.ChildrenOf(Entity).Count; } }

      public ManagedEntity.Status OverallStatus
      {
         get { object status = Read("overallStatus"); return status is ManagedEntity.Status ? (ManagedEntity.Status)status : ManagedEntity.Status.gray; }
      }

      public CustomFieldsManager.ValueArray CustomValue { get { return Read("customValue") as CustomFieldsManager.ValueArray; } }

      /// <summary>Raised (on the service's thread) when the entity leaves the inventory.</summary>
      public event InventoryNodeChangeHandler NodeRemovalListeners;

      internal void RaiseRemoved()
      {
         if (NodeRemovalListeners != null) {
            NodeRemovalListeners(this);
         }
      }

      internal virtual void RaiseDatastoresChanged() { }

      /// <summary>Calls the handler with the entity's datastores: at once (posted) for a new listener, then on each change.</summary>
      protected void PostDatastores(Action<DatastoreArray> handler)
      {
         Inventory.Service.Post(() => handler(Read("datastore") as DatastoreArray ?? new DatastoreArray()));
      }
   }

   /// <summary>A folder: FolderType is the type of entities it holds.</summary>
   public class FolderNode : InventoryTreeNode
   {
      public Type FolderType { get { return Inventory.Topology.ChildTypeOf((Folder)Entity); } }
   }

   public class DatacenterNode : InventoryTreeNode
   {
      private FolderNode FolderNodeOf(string property) { return Inventory.GetNode(Read(property) as ManagedObject) as FolderNode; }

      public FolderNode RootVirtualMachineFolder { get { return FolderNodeOf("vmFolder"); } }
      public FolderNode RootComputeResourceFolder { get { return FolderNodeOf("hostFolder"); } }
      public FolderNode RootDatastoreFolder { get { return FolderNodeOf("datastoreFolder"); } }
      public FolderNode RootNetworkFolder { get { return FolderNodeOf("networkFolder"); } }
      public DatastoreArray Datastores { get { return Read("datastore") as DatastoreArray; } }
      public NetworkArray Networks { get { return Read("network") as NetworkArray; } }
   }

   /// <summary>A host outside a cluster, with its root resource pool.</summary>
   public class ComputeResourceNode : InventoryTreeNode
   {
      public ResourcePoolNode RootResourcePool { get { return Inventory.GetNode(Read("resourcePool") as ManagedObject) as ResourcePoolNode; } }
      /// <summary>The node of the compute resource's host; null while it has none.</summary>
      public HostSystemNode HostSystemNode
      {
         get { return Inventory.GetNode(Inventory.Topology.ChildrenOf(Entity).OfType<HostSystem>().FirstOrDefault()) as HostSystemNode; }
      }
   }

   public class ClusterNode : InventoryTreeNode
   {
      public ResourcePoolNode RootResourcePool { get { return Inventory.GetNode(Read("resourcePool") as ManagedObject) as ResourcePoolNode; } }
      public int NumHosts { get { return Inventory.Topology.ChildrenOf(Entity).OfType<HostSystem>().Count(); } }

      public Vmomi.Cluster.DrsConfigInfo DrsConfig
      {
         get { Vmomi.Cluster.ConfigInfoEx config = Read("configurationEx") as Vmomi.Cluster.ConfigInfoEx; return config == null ? null : config.DrsConfig; }
      }
   }

   public delegate void HostDatastoresChangeHandler(HostSystemNode node, DatastoreArray datastores);
   public delegate void VirtualMachineDatastoresChangeHandler(VirtualMachineNode node, DatastoreArray datastores);
   public delegate void VirtualAppDatastoresChangeHandler(VirtualAppNode node, DatastoreArray datastores);

   public class HostSystemNode : InventoryTreeNode
   {
      private HostDatastoresChangeHandler mDatastoresListeners;

      private Vmomi.Host.RuntimeInfo Runtime { get { return Read("runtime") as Vmomi.Host.RuntimeInfo; } }

      public HostSystem.ConnectionState ConnectionState { get { return Runtime == null ? HostSystem.ConnectionState.disconnected : Runtime.ConnectionState; } }
      public bool InMaintenanceMode { get { return Runtime != null && Runtime.InMaintenanceMode; } }
      public HostSystem.PowerState PowerState { get { return Runtime == null ? HostSystem.PowerState.unknown : Runtime.PowerState; } }

      public AboutInfo AboutInfo
      {
         get { Vmomi.Host.ConfigInfo config = Read("config") as Vmomi.Host.ConfigInfo; return config == null ? null : config.Product; }
      }

      /// <summary>The host's datastores: at once for a new listener, then on each change.</summary>
      public event HostDatastoresChangeHandler DatastoresChangeListeners
      {
         add { mDatastoresListeners += value; PostDatastores(ds => value(this, ds)); }
         remove { mDatastoresListeners -= value; }
      }

      internal override void RaiseDatastoresChanged()
      {
         PostDatastores(ds => { if (mDatastoresListeners != null) mDatastoresListeners(this, ds); });
      }
   }

   public class ResourcePoolNode : InventoryTreeNode
   {
      /// <summary>The machines the pool runs directly.</summary>
      public int NumVMs { get { VirtualMachineArray vms = Read("vm") as VirtualMachineArray; return vms == null ? 0 : vms.Count(Inventory.Contains); } }
      /// <summary>The pools and vApps directly under it.</summary>
      public int NumRPs { get { return Inventory.Topology.ChildrenOf(Entity).OfType<ResourcePool>().Count(); } }
   }

   public class VirtualAppNode : ResourcePoolNode
   {
      private VirtualAppDatastoresChangeHandler mDatastoresListeners;

      protected IEnumerable<VirtualMachine.PowerState> MachineStates
      {
         get
         {
            return Inventory.Topology.ChildrenOf(Entity).OfType<VirtualMachine>()
               .Select(vm => ((VirtualMachineNode)Inventory.GetNode(vm)).PowerState);
         }
      }

      /// <summary>Running while any of its machines is powered on.</summary>
      public bool IsVAppRunning { get { return MachineStates.Any(s => s == VirtualMachine.PowerState.poweredOn); } }

      /// <summary>The vApp's datastores: at once for a new listener, then on each change.</summary>
      public event VirtualAppDatastoresChangeHandler DatastoresChangeListeners
      {
         add { mDatastoresListeners += value; PostDatastores(ds => value(this, ds)); }
         remove { mDatastoresListeners -= value; }
      }

      internal override void RaiseDatastoresChanged()
      {
         PostDatastores(ds => { if (mDatastoresListeners != null) mDatastoresListeners(this, ds); });
      }
   }

   public class VirtualAppNode2 : VirtualAppNode
   {
      /// <summary>Suspended when none of its machines runs and one is suspended.</summary>
      public bool IsVAppSuspended
      {
         get { return !IsVAppRunning && MachineStates.Any(s => s == VirtualMachine.PowerState.suspended); }
      }
   }

   public class VirtualAppNode3 : VirtualAppNode2
   {
      /// <summary>The extension that manages the vApp, if any (property "managedBy").</summary>
      public Vmomi.Ext.ManagedByInfo ManagedBy { get { return Read("managedBy") as Vmomi.Ext.ManagedByInfo; } }
   }

   public class VirtualMachineNode : InventoryTreeNode
   {
      private VirtualMachineDatastoresChangeHandler mDatastoresListeners;

      private Vmomi.Vm.RuntimeInfo Runtime { get { return Read("runtime") as Vmomi.Vm.RuntimeInfo; } }
      private Vmomi.Vm.ConfigInfo Config { get { return Read("config") as Vmomi.Vm.ConfigInfo; } }

      public Vmomi.Vm.QuestionInfo Question { get { return Runtime == null ? null : Runtime.Question; } }
      public VirtualMachine.PowerState PowerState { get { return Runtime == null ? VirtualMachine.PowerState.poweredOff : Runtime.PowerState; } }
      public VirtualMachine.ConnectionState ConnectionState { get { return Runtime == null ? VirtualMachine.ConnectionState.disconnected : Runtime.ConnectionState; } }
      public VirtualMachine.FaultToleranceState FaultToleranceState
      {
         get { return Runtime == null ? VirtualMachine.FaultToleranceState.notConfigured : Runtime.FaultToleranceState; }
      }
      public bool IsTemplate { get { return Config != null && Config.Template; } }

      /// <summary>The machine's fault-tolerance role with its primary and secondaries.</summary>
      public FaultToleranceInfo FaultToleranceInfo { get { return Config == null ? null : Config.FtInfo as FaultToleranceInfo; } }

      /// <summary>The node of the pool the machine runs in; null for a template.</summary>
      public ResourcePoolNode ResourcePoolNode { get { return Inventory.GetNode(Read("resourcePool") as ManagedObject) as ResourcePoolNode; } }

      /// <summary>The machine's datastores: at once for a new listener, then on each change.</summary>
      public event VirtualMachineDatastoresChangeHandler DatastoresChangeListeners
      {
         add { mDatastoresListeners += value; PostDatastores(ds => value(this, ds)); }
         remove { mDatastoresListeners -= value; }
      }

      internal override void RaiseDatastoresChanged()
      {
         PostDatastores(ds => { if (mDatastoresListeners != null) mDatastoresListeners(this, ds); });
      }
   }

   public class VirtualMachineNode2 : VirtualMachineNode { }

   public class VirtualMachineNode3 : VirtualMachineNode2
   {
      /// <summary>The extension that manages the machine, if any (property "managedBy").</summary>
      public Vmomi.Ext.ManagedByInfo ManagedBy { get { return Read("managedBy") as Vmomi.Ext.ManagedByInfo; } }
   }

   public class DatastoreNode : InventoryTreeNode
   {
      private Datastore.Summary Summary { get { return Read("summary") as Datastore.Summary; } }

      public bool Accessible { get { return Summary != null && Summary.Accessible; } }
      /// <summary>The hosts that mount the datastore, with their mounts.</summary>
      public Datastore.HostMountArray Hosts { get { return Read("host") as Datastore.HostMountArray ?? new Datastore.HostMountArray(); } }
   }

   public class DatastoreNode2 : DatastoreNode
   {
      public Datastore.Summary.MaintenanceModeState MaintenanceModeState
      {
         get
         {
            Datastore.Summary summary = Read("summary") as Datastore.Summary;
            Datastore.Summary.MaintenanceModeState state;
            return summary != null && Enum.TryParse(summary.MaintenanceMode, out state) ? state : Datastore.Summary.MaintenanceModeState.normal;
         }
      }
   }

   public class DVSNode : InventoryTreeNode
   {
      public Vmomi.Dvs.DistributedVirtualPortgroupArray UplinkPGs { get { return Inventory.Topology.UplinkPortgroupsOf((DistributedVirtualSwitch)Entity); } }
      public Vmomi.Dvs.DVSCapability Capability { get { return Read("capability") as Vmomi.Dvs.DVSCapability; } }
   }

   public class DVPortgroupNode : InventoryTreeNode
   {
      public DistributedVirtualSwitch Dvs { get { return Inventory.Topology.DvsOf((Vmomi.Dvs.DistributedVirtualPortgroup)Entity); } }
   }
}

