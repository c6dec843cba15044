// The stand-in server's operations on its inventory: rename, destroy, unregister, power, move and
// custom attributes. Each refuses what the model refuses (a withheld privilege, a method the
// entity disables, a bad or taken name, a powered-on machine, a datastore or network in use),
// changes the model through Set and Remove so that updates flow, and logs its event
// (Operations.History.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VirtualInfrastructure;
using Vmomi;
using Vmomi.Fault;
using Ev = Vmomi.Event;

namespace StandInServer
{
   public partial class Server
   {
      private const int MaxNameLength = 80;
      private const int MaxDatastoreNameLength = 42;

      /// <summary>The folder a renamed machine's files stay in: its name before the first rename.</summary>
      private readonly Dictionary<VirtualMachine, string> mVmFolders = new Dictionary<VirtualMachine, string>();

      #region Checks

      private void DemandPresent(ManagedObject mo)
      {
         if (!Contains(mo)) {
            throw new ManagedObjectNotFound("The object " + mo + " has already been deleted or has not been completely created.") {
               Obj = mo, Service = Service
            };
         }
      }

      /// <summary>Refuses with MethodDisabled when the method is in the entity's disabledMethod.</summary>
      private void DemandEnabled(ManagedEntity entity, string method)
      {
         StringArray disabled = Read(entity, "disabledMethod") as StringArray;
         if (disabled != null && disabled.Contains(method)) {
            throw new MethodDisabled("The method " + method + " is disabled on '" + EntityName(entity) + "'.") {
               Source = entity.WsdlTypeName, Service = Service
            };
         }
      }

      /// <summary>
      /// The checks of a call on an entity: present, method enabled, privilege granted (a null
      /// privilege: the entity does not support the call); the fault names the call.
      /// </summary>
      private void DemandCall(ManagedEntity entity, string method, string privilegeId)
      {
         try {
            DemandPresent(entity);
            DemandEnabled(entity, method);
            if (privilegeId == null) {
               throw new NotSupported("The operation " + method + " is not supported on '" + EntityName(entity) + "'.");
            }
            CheckPrivilege(entity, privilegeId);
         } catch (FaultObject fault) {
            throw Stamped(fault, entity, method);
         }
      }

      /// <summary>The checks of a call that needs no privilege of its own: present, method enabled.</summary>
      private void DemandCall(ManagedEntity entity, string method)
      {
         try {
            DemandPresent(entity);
            DemandEnabled(entity, method);
         } catch (FaultObject fault) {
            throw Stamped(fault, entity, method);
         }
      }

      private FaultObject Stamped(FaultObject fault, ManagedObject target, string method)
      {
         fault.Service = Service;
         if (fault.InvocationInfo == null) {
            fault.InvocationInfo = new MethodInvocationInfo { Target = target, MethodName = new MethodName(target.GetType(), method) };
         }
         return Described(fault);
      }

      private static string RenamePrivilege(ManagedEntity e)
      {
         if (e is VirtualMachine) return "VirtualMachine.Config.Rename";
         if (e is ClusterComputeResource) return "Host.Inventory.RenameCluster";
         if (e is Datacenter) return "Datacenter.Rename";
         if (e is DistributedVirtualSwitch) return "DVSwitch.Modify";
         if (e is Vmomi.Dvs.DistributedVirtualPortgroup) return "DVPortgroup.Modify";
         if (e is VirtualApp) return "VApp.Rename";
         if (e is ResourcePool) return "Resource.RenamePool";
         if (e is Datastore) return "Datastore.Rename";
         if (e is Folder) return "Folder.Rename";
         return null;
      }

      private string DeletePrivilege(ManagedEntity e)
      {
         if (e is VirtualMachine) return "VirtualMachine.Inventory.Delete";
         if (e is HostSystem || (e is ComputeResource && !(e is ClusterComputeResource))) return "Host.Inventory.RemoveHostFromCluster";
         if (e is ClusterComputeResource || e is StoragePod) return "Host.Inventory.DeleteCluster";
         if (e is Datacenter) return "Datacenter.Delete";
         if (e is VirtualApp) return "VApp.Delete";
         if (e is ResourcePool) return Read(e, "parent") is ResourcePool ? "Resource.DeletePool" : null;
         if (e is DistributedVirtualSwitch) return "DVSwitch.Delete";
         if (e is Vmomi.Dvs.DistributedVirtualPortgroup) return "DVPortgroup.Delete";
         if (e is Network) return "Network.Delete";
         if (e is Datastore) return "Datastore.Delete";
         if (e is Folder) return IsFixedFolder(e) ? null : "Folder.Delete";
         return null;
      }

      /// <summary>The root folder and a datacenter's four folders cannot be removed.</summary>
      private bool IsFixedFolder(ManagedEntity e)
      {
         return e == RootFolder || Read(e, "parent") is Datacenter;
      }

      private static string MovePrivilege(ManagedEntity e)
      {
         if (e is VirtualMachine) return "VirtualMachine.Inventory.Move";
         if (e is VirtualApp) return "VApp.Move";
         if (e is ClusterComputeResource) return "Host.Inventory.MoveCluster";
         if (e is ComputeResource) return "Host.Inventory.MoveHost";
         if (e is Datacenter) return "Datacenter.Move";
         if (e is Datastore) return "Datastore.Move";
         if (e is DistributedVirtualSwitch) return "DVSwitch.Move";
         if (e is Network) return "Network.Move";
         if (e is Folder) return "Folder.Move";
         return null;
      }

      #endregion

      #region Rename

      internal Task RenameEntity(ManagedEntity e, string newName)
      {
         DemandCall(e, "Rename", RenamePrivilege(e));
         return StartTask(e, "Rename", e, delegate(int chain) {
            DemandPresent(e);
            string old = EntityName(e);
            CheckNewName(e, newName);
            if (e is VirtualMachine && !mVmFolders.ContainsKey((VirtualMachine)e)) {
               mVmFolders[(VirtualMachine)e] = old;
            }
            Set(e, "name", newName);
            foreach (string data in new[] { "config", "summary" }) {
               object renamed = WithName(Read(e, data), newName);
               if (renamed != null) {
                  Set(e, data, renamed);
               }
            }
            Store store = mStores.FirstOrDefault(s => s.Datastore == e);
            if (store != null) {
               store.Name = newName;
               Refresh(store);
            }
            if (e is VirtualMachine) {
               LogEvent(new Ev.VmRenamedEvent { OldName = old, NewName = newName, Template = IsTemplate(e) }, e, chain,
                  "Renamed " + old + " to " + newName);
            } else {
               // Entities other than machines get an EventEx of type entity.renamed in this stub.
               // vCenter logs typed events for some of them instead, such as DatastoreRenamedEvent
               // or DatacenterRenamedEvent.
               LogEntityEvent("entity.renamed", "info", e, chain, "Renamed " + old + " to " + newName);
            }
            return null;
         });
      }

      /// <summary>An empty or too long name is InvalidName; a name a sibling has (ignoring case) is DuplicateName.</summary>
      private void CheckNewName(ManagedEntity e, string newName)
      {
         string name = newName == null ? "" : newName.Trim();
         int max = e is Datastore ? MaxDatastoreNameLength : MaxNameLength;
         if (name.Length == 0 || name.Length > max) {
            throw new InvalidName("The name '" + newName + "' is not valid: it must have 1 to " + max + " characters.") { Name = newName };
         }
         IEnumerable<ManagedEntity> peers;
         if (e is Datastore) {
            ManagedEntity dc = DatacenterOf(e);
            peers = Objects.OfType<Datastore>().Where(d => DatacenterOf(d) == dc);
         } else if (e is DistributedVirtualSwitch) {
            peers = Objects.OfType<DistributedVirtualSwitch>();
         } else {
            peers = ChildEntitiesOf((ManagedObject)Read(e, "parent") ?? RootFolder);
         }
         ManagedEntity same = peers.FirstOrDefault(p => p != e && string.Equals(EntityName(p), name, StringComparison.OrdinalIgnoreCase));
         if (same != null) {
            throw new DuplicateName("The name '" + name + "' already exists.") { Name = name, Object = same };
         }
      }

      /// <summary>A copy of a data object whose Name is set, or null when it has no Name.</summary>
      private static object WithName(object data, string name)
      {
         DataObject d = data as DataObject;
         System.Reflection.PropertyInfo p = d == null ? null : d.GetType().GetProperty("Name");
         if (p == null || !p.CanWrite || p.PropertyType != typeof(string)) {
            return null;
         }
         DataObject copy = (DataObject)d.ValueClone();
         p.SetValue(copy, name, null);
         return copy;
      }

      #endregion

      #region Destroy and unregister

      internal Task DestroyEntity(ManagedEntity e)
      {
         DemandCall(e, "Destroy", DeletePrivilege(e));
         return StartTask(e, "Destroy", e, delegate(int chain) {
            DemandPresent(e);
            if (e is ResourcePool && !(e is VirtualApp)) {
               DestroyPool((ResourcePool)e, chain);
               return null;
            }
            // A standalone host goes with its compute resource.
            ManagedEntity top = e is HostSystem && Read(e, "parent") is ComputeResource && !(Read(e, "parent") is ClusterComputeResource)
               ? (ManagedEntity)Read(e, "parent") : e;
            List<ManagedEntity> gone = Below(top);
            // A host takes its machines out of the inventory with it; their files stay.
            List<VirtualMachine> kept = Objects.OfType<VirtualMachine>()
               .Where(vm => !gone.Contains(vm) && gone.Contains(HostOf(vm))).ToList();
            List<VirtualMachine> destroyed = gone.OfType<VirtualMachine>().ToList();
            gone.AddRange(kept);
            RefuseRemoval(gone, destroyed);
            foreach (VirtualMachine vm in destroyed) {
               DeleteFilesOf(vm);
            }
            string name = EntityName(e);
            ManagedEntity parent = Read(top, "parent") as ManagedEntity;
            if (e is VirtualMachine) {
               LogEvent(new Ev.VmRemovedEvent { Template = IsTemplate(e) }, e, chain, "Removed " + name + " from the inventory and deleted its files");
            } else {
               LogEntityEvent("entity.removed", "info", e, chain, "Removed " + name);
            }
            RemoveAll(gone);
            Touched(parent, "childEntity");
            return null;
         });
      }

      /// <summary>Takes a VM folder's machines out of the inventory (their files stay) and removes the folders.</summary>
      internal Task UnregisterAndDestroyFolder(Folder folder)
      {
         DemandCall(folder, "UnregisterAndDestroy", IsFixedFolder(folder) ? null : "Folder.Delete");
         if (Read(folder, "childType") as Type != typeof(VirtualMachine)) {
            throw Stamped(new NotSupported("'" + EntityName(folder) + "' does not hold virtual machines."), folder, "UnregisterAndDestroy");
         }
         foreach (VirtualMachine vm in Below(folder).OfType<VirtualMachine>()) {
            try {
               CheckPrivilege(vm, "VirtualMachine.Inventory.Unregister");
            } catch (FaultObject fault) {
               throw Stamped(fault, folder, "UnregisterAndDestroy");
            }
         }
         return StartTask(folder, "UnregisterAndDestroy", folder, delegate(int chain) {
            DemandPresent(folder);
            List<ManagedEntity> gone = Below(folder);
            RefuseRemoval(gone, gone.OfType<VirtualMachine>().ToList());
            foreach (VirtualMachine vm in gone.OfType<VirtualMachine>()) {
               LogEvent(new Ev.VmRemovedEvent { Template = IsTemplate(vm) }, vm, chain, "Removed " + EntityName(vm) + " from the inventory");
            }
            LogEntityEvent("entity.removed", "info", folder, chain, "Removed " + EntityName(folder));
            ManagedEntity parent = Read(folder, "parent") as ManagedEntity;
            RemoveAll(gone);
            Touched(parent, "childEntity");
            return null;
         });
      }

      /// <summary>Takes a powered-off machine out of the inventory; its files stay.</summary>
      internal void UnregisterVm(VirtualMachine vm)
      {
         DemandCall(vm, "Unregister", "VirtualMachine.Inventory.Unregister");
         List<ManagedEntity> gone = new List<ManagedEntity> { vm };
         RefuseRemoval(gone, new List<VirtualMachine> { vm });
         ManagedEntity parent = Read(vm, "parent") as ManagedEntity;
         LogEvent(new Ev.VmRemovedEvent { Template = IsTemplate(vm) }, vm, 0, "Removed " + EntityName(vm) + " from the inventory");
         RemoveAll(gone);
         Touched(parent, "childEntity");
      }

      /// <summary>Removes a resource pool; its machines and child pools go to the pool above it.</summary>
      private void DestroyPool(ResourcePool pool, int chain)
      {
         ResourcePool up = (ResourcePool)Read(pool, "parent");
         List<ManagedEntity> children = ChildrenOf(pool).ToList();
         foreach (ManagedEntity child in children) {
            Set(child, "parent", up);
         }
         foreach (ResourcePool child in children.OfType<ResourcePool>().Union(ItemsOf(pool, "resourcePool").OfType<ResourcePool>())) {
            AddTo(up, "resourcePool", child, () => new ResourcePoolArray());
         }
         IEnumerable<VirtualMachine> vms = Objects.OfType<VirtualMachine>().Where(vm => Read(vm, "resourcePool") == pool);
         foreach (VirtualMachine vm in vms.Union(ItemsOf(pool, "vm").OfType<VirtualMachine>()).ToList()) {
            Set(vm, "resourcePool", up);
            AddTo(up, "vm", vm, () => new VirtualMachineArray());
         }
         LogEntityEvent("entity.removed", "info", pool, chain, "Removed " + EntityName(pool));
         RemoveAll(new List<ManagedEntity> { pool });
         Touched(up, "childEntity");
      }

      /// <summary>
      /// Refuses the removal of these entities: a powered-on machine to destroy, a connected host
      /// out of maintenance, a datastore or network others still use.
      /// </summary>
      private void RefuseRemoval(List<ManagedEntity> gone, List<VirtualMachine> destroyed)
      {
         foreach (VirtualMachine vm in destroyed) {
            Vmomi.Vm.RuntimeInfo runtime = Read(vm, "runtime") as Vmomi.Vm.RuntimeInfo;
            if (runtime != null && runtime.PowerState == VirtualMachine.PowerState.poweredOn) {
               throw new InvalidPowerState("The virtual machine '" + EntityName(vm) + "' is powered on; it must be powered off.");
            }
         }
         foreach (HostSystem host in gone.OfType<HostSystem>()) {
            Vmomi.Host.RuntimeInfo runtime = Read(host, "runtime") as Vmomi.Host.RuntimeInfo;
            if (runtime != null && runtime.ConnectionState == HostSystem.ConnectionState.connected && !runtime.InMaintenanceMode) {
               throw new InvalidState("The host '" + EntityName(host) + "' must be in maintenance mode or disconnected.");
            }
         }
         foreach (ManagedEntity e in gone.Where(g => g is Datastore || g is Network)) {
            // A network is used by its machines and hosts, a port group by its machines and connected ports.
            Vmomi.Dvs.DistributedVirtualPortgroup pg = e as Vmomi.Dvs.DistributedVirtualPortgroup;
            IEnumerable<object> users = pg == null && e is Network ? ItemsOf(e, "vm").Concat(ItemsOf(e, "host")) : ItemsOf(e, "vm");
            ManagedEntity user = users.OfType<ManagedEntity>().FirstOrDefault(u => !gone.Contains(u));
            bool portsInUse = pg != null && PortsOf(pg).Any(p => p.Connected && (p.ConnectedEntity == null || !gone.Contains(p.ConnectedEntity)));
            if (user != null || portsInUse) {
               throw new ResourceInUse("'" + EntityName(e) + "' is in use" + (user == null ? "" : " by '" + EntityName(user) + "'") + ".") {
                  Name = EntityName(e)
               };
            }
         }
      }

      /// <summary>The entity with everything below it (a folder's vApps included), a switch with its port groups.</summary>
      private List<ManagedEntity> Below(ManagedEntity e)
      {
         List<ManagedEntity> all = new List<ManagedEntity> { e };
         for (int i = 0; i < all.Count; i++) {
            IEnumerable<ManagedEntity> next = ChildEntitiesOf(all[i]);
            if (all[i] is DistributedVirtualSwitch) {
               next = next.Concat(ItemsOf(all[i], "portgroup").OfType<ManagedEntity>());
            }
            all.AddRange(next.Where(c => !all.Contains(c)).ToList());
         }
         return all;
      }

      /// <summary>Takes the entities out of the model (their datastores out of the server's stores).</summary>
      private void RemoveAll(List<ManagedEntity> gone)
      {
         mStores.RemoveAll(s => gone.Contains(s.Datastore));
         foreach (VirtualMachine vm in gone.OfType<VirtualMachine>()) {
            mVmFolders.Remove(vm);
         }
         foreach (Store store in mStores.Where(s => s.Hosts.Any(gone.Contains)).ToList()) {
            store.Hosts.RemoveAll(gone.Contains);
            Refresh(store);
         }
         foreach (ManagedEntity e in gone.Where(Contains).ToList()) {
            Remove(e);
         }
      }

      /// <summary>Deletes a machine's folder (named as the machine was first) on each of its datastores.</summary>
      private void DeleteFilesOf(VirtualMachine vm)
      {
         string name;
         if (!mVmFolders.TryGetValue(vm, out name)) {
            name = EntityName(vm);
         }
         foreach (Datastore ds in ItemsOf(vm, "datastore").OfType<Datastore>()) {
            Store store = mStores.FirstOrDefault(s => s.Datastore == ds);
            if (store == null || store.ReadOnly || !store.Accessible || name.Length == 0 ||
                name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..") {
               continue;
            }
            string folder = Path.Combine(store.Folder, name);
            if (Directory.Exists(folder)) {
               Directory.Delete(folder, true);
               Refresh(store);
            }
         }
      }

      private IEnumerable<Vmomi.Dvs.DistributedVirtualPort> PortsOf(Vmomi.Dvs.DistributedVirtualPortgroup pg)
      {
         Vmomi.Dvs.DVPortgroupConfigInfo config = Read(pg, "config") as Vmomi.Dvs.DVPortgroupConfigInfo;
         string key = Read(pg, "key") as string ?? (config == null ? null : config.Key);
         DistributedVirtualSwitch dvs = config == null ? null : config.DistributedVirtualSwitch;
         if (dvs == null || key == null) {
            return new Vmomi.Dvs.DistributedVirtualPort[0];
         }
         return ItemsOf(dvs, "port").OfType<Vmomi.Dvs.DistributedVirtualPort>().Where(p => p.PortgroupKey == key);
      }

      #endregion

      #region Power and move

      /// <summary>Powers a machine on or off; a template cannot be powered on.</summary>
      internal Task PowerVm(VirtualMachine vm, VirtualMachine.PowerState state)
      {
         bool on = state == VirtualMachine.PowerState.poweredOn;
         string method = on ? "PowerOn" : "PowerOff";
         DemandCall(vm, method, on ? "VirtualMachine.Interact.PowerOn" : "VirtualMachine.Interact.PowerOff");
         if (IsTemplate(vm)) {
            throw Stamped(new NotSupported("'" + EntityName(vm) + "' is a template; it cannot be powered on or off."), vm, method);
         }
         return StartTask(vm, method, vm, delegate(int chain) {
            DemandPresent(vm);
            Vmomi.Vm.RuntimeInfo runtime = Read(vm, "runtime") as Vmomi.Vm.RuntimeInfo ?? new Vmomi.Vm.RuntimeInfo();
            if (runtime.PowerState == state) {
               throw new InvalidPowerState("The virtual machine '" + EntityName(vm) + "' is already " + state + ".");
            }
            if (runtime.ConnectionState != VirtualMachine.ConnectionState.connected) {
               throw new InvalidState("The virtual machine '" + EntityName(vm) + "' is " + runtime.ConnectionState + ".");
            }
            runtime = (Vmomi.Vm.RuntimeInfo)runtime.ValueClone();
            runtime.PowerState = state;
            runtime.BootTime = on ? DateTime.Now : (DateTime?)null;
            Set(vm, "runtime", runtime);
            Ev.VmEvent ev = on ? (Ev.VmEvent)new Ev.VmPoweredOnEvent() : new Ev.VmPoweredOffEvent();
            LogEvent(ev, vm, chain, EntityName(vm) + (on ? " is powered on" : " is powered off"));
            return null;
         });
      }

      /// <summary>Moves entities into the folder: each must be of the folder's kind, from its datacenter, and not hold the folder.</summary>
      internal Task MoveIntoFolder(Folder folder, ManagedEntityArray list)
      {
         DemandCall(folder, "MoveInto");
         ManagedEntity[] moved = list == null ? new ManagedEntity[0] : list.ToArray();
         foreach (ManagedEntity e in moved) {
            DemandCall(e, "MoveInto", MovePrivilege(e));
         }
         return StartTask(folder, "MoveInto", folder, delegate(int chain) {
            DemandPresent(folder);
            foreach (ManagedEntity e in moved) {
               DemandPresent(e);
               CheckMove(folder, e, moved);
            }
            foreach (ManagedEntity e in moved) {
               string link = e is VirtualApp ? "parentFolder" : "parent";
               ManagedEntity from = Read(e, link) as ManagedEntity;
               if (from == folder) {
                  continue;
               }
               Set(e, link, folder);
               Touched(from, "childEntity");
               LogEntityEvent("entity.moved", "info", e, chain, "Moved " + EntityName(e) + " from " + EntityName(from) + " to " + EntityName(folder));
            }
            Touched(folder, "childEntity");
            return null;
         });
      }

      private void CheckMove(Folder folder, ManagedEntity e, ManagedEntity[] moved)
      {
         Type kind = Read(folder, "childType") as Type;
         bool fits = kind != null && (kind.IsInstanceOfType(e)
            || (e is Folder && !(e is StoragePod) && Read(e, "childType") as Type == kind)
            || (kind == typeof(Datastore) && e is StoragePod)
            || (kind == typeof(Network) && e is DistributedVirtualSwitch)
            || (kind == typeof(VirtualMachine) && e is VirtualApp));
         if (!fits || e is ResourcePool && !(e is VirtualApp)) {
            throw new InvalidFolder("The folder '" + EntityName(folder) + "' cannot hold '" + EntityName(e) + "'.") { Target = e };
         }
         if (Below(e).Contains(folder)) {
            throw new InvalidFolder("'" + EntityName(folder) + "' lies inside '" + EntityName(e) + "'.") { Target = e };
         }
         if (!(e is Datacenter) && DatacenterOf(e) != DatacenterOf(folder)) {
            throw new NotSupported("'" + EntityName(e) + "' cannot move to another datacenter.");
         }
         ManagedEntity same = ChildEntitiesOf(folder).FirstOrDefault(c => c != e && !moved.Contains(c) &&
            string.Equals(EntityName(c), EntityName(e), StringComparison.OrdinalIgnoreCase));
         if (same != null) {
            throw new DuplicateName("The name '" + EntityName(e) + "' already exists.") { Name = EntityName(e), Object = same };
         }
      }

      #endregion

      #region Custom attributes

      private CustomFieldsManager.FieldDef[] FieldDefs()
      {
         CustomFieldsManager.FieldDefArray fields = Read(CustomFieldsManager, "field") as CustomFieldsManager.FieldDefArray;
         return fields == null ? new CustomFieldsManager.FieldDef[0] : fields.ToArray();
      }

      private CustomFieldsManager.FieldDef FieldDefOf(int key, string method)
      {
         CustomFieldsManager.FieldDef def = FieldDefs().FirstOrDefault(f => f.Key == key);
         if (def == null) {
            throw Stamped(new InvalidArgument("There is no custom attribute " + key + ".") { InvalidProperty = "key" }, CustomFieldsManager, method);
         }
         return def;
      }

      /// <summary>Sets the entity's value of attribute key.</summary>
      internal void SetCustomField(ManagedEntity entity, int key, string value)
      {
         DemandCall(entity, "SetField", "Global.SetCustomField");
         CustomFieldsManager.FieldDef def = FieldDefOf(key, "SetField");
         if (def.ManagedObjectType != null && !def.ManagedObjectType.IsInstanceOfType(entity)) {
            throw Stamped(new InvalidArgument("The attribute '" + def.Name + "' does not apply to '" + EntityName(entity) + "'.") {
               InvalidProperty = "entity" }, CustomFieldsManager, "SetField");
         }
         CustomFieldsManager.ValueArray values = new CustomFieldsManager.ValueArray();
         foreach (CustomFieldsManager.Value v in ItemsOf(entity, "customValue").OfType<CustomFieldsManager.Value>().Where(v => v.Key != key)) {
            values.Append(v);
         }
         values.Append(new CustomFieldsManager.StringValue { Key = key, Value = value ?? "" });
         Set(entity, "customValue", values);
         // This stub logs an EventEx of type customField.valueChanged. vCenter records a changed
         // value as a CustomFieldValueChangedEvent.
         LogEntityEvent("customField.valueChanged", "info", entity, 0,
            "Changed custom field " + def.Name + " on " + EntityName(entity) + " to " + value);
      }

      #endregion

      #region Model helpers

      private string EntityName(ManagedEntity e)
      {
         return e == null ? "" : Read(e, "name") as string ?? "";
      }

      private bool IsTemplate(ManagedEntity e)
      {
         Vmomi.Vm.ConfigInfo config = Read(e, "config") as Vmomi.Vm.ConfigInfo;
         return config != null && config.Template;
      }

      private HostSystem HostOf(VirtualMachine vm)
      {
         Vmomi.Vm.RuntimeInfo runtime = Read(vm, "runtime") as Vmomi.Vm.RuntimeInfo;
         return runtime == null ? null : runtime.Host;
      }

      /// <summary>The items of an array property; none when it is not set.</summary>
      private IEnumerable<object> ItemsOf(ManagedObject mo, string name)
      {
         ArrayObject array = Read(mo, name) as ArrayObject;
         return array == null ? new object[0] : array.Cast<object>().ToArray();
      }

      /// <summary>Sets a copy of an array property with the item added.</summary>
      private void AddTo<T>(ManagedObject mo, string name, T item, Func<ArrayObject<T>> empty)
      {
         ArrayObject<T> old = Read(mo, name) as ArrayObject<T>;
         if (old != null && old.Contains(item)) {
            return;
         }
         ArrayObject<T> list = empty();
         foreach (T existing in old == null ? new T[0] : old.ToArray()) {
            list.Append(existing);
         }
         list.Append(item);
         Set(mo, name, list);
      }

      /// <summary>Tells the filters that a computed property (a folder's childEntity) changed.</summary>
      private void Touched(ManagedObject mo, string name)
      {
         if (mo != null && Contains(mo) && PropertyChanged != null) {
            PropertyChanged(mo, name);
         }
      }

      #endregion
   }
}
