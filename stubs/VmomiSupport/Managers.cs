// Stand-in for the client's per-connection managers (VmomiSupport): privileges and disabled
// methods, tags, fault-tolerance data and extensions, each read from the stand-in server's model
// and reporting its changes on the service's thread; and the registry of connections
// (ServiceManager, MultiServiceGroup) with the login types.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;

namespace VmomiSupport
{
   /// <summary>How a call waits for the server.</summary>
   public enum InvocationType { Synchronous, NonAsynchronous, Asynchronous }

   /// <summary>A privilege by its dotted id, e.g. "VirtualMachine.Inventory.Delete".</summary>
   public class PrivilegeId
   {
      public PrivilegeId(string value) { Value = value; }
      public string Value { get; private set; }
      public override string ToString() { return Value; }
      public override bool Equals(object obj) { PrivilegeId p = obj as PrivilegeId; return p != null && p.Value == Value; }
      public override int GetHashCode() { return Value.GetHashCode(); }
   }

   /// <summary>Enum values by the names the server gives them.</summary>
   public static class TypeOps
   {
      public static string ServerGivenEnumName(Enum value) { return value == null ? null : value.ToString(); }

      /// <summary>The enum value named name; an unknown name throws ArgumentException.</summary>
      public static object ValueForServiceGivenEnumName(Type enumType, string name)
      {
         if (!Enum.GetNames(enumType).Contains(name)) {
            throw new ArgumentException("'" + name + "' is not a value of " + enumType.Name);
         }
         return Enum.Parse(enumType, name);
      }
   }

   /// <summary>What the user may do: the server's privileges and the methods it disables on entities.</summary>
   public class PermissionsManager
   {
      protected readonly Service mService;
      protected readonly List<object> mDataSources = new List<object>();

      public PermissionsManager(Service service) { mService = service; }

      /// <summary>The methods the server refuses on the entity (its "disabledMethod" property).</summary>
      public ReadOnlySet<MethodName> MethodsDisabledOnEntity(Vmomi.ManagedEntity entity)
      {
         StringArray names = entity == null ? null : mService.Server.Read(entity, "disabledMethod") as StringArray;
         if (names == null) {
            return ImmutableSet<MethodName>.Empty;
         }
         return new ImmutableSet<MethodName>(names.Select(n => new MethodName(entity.GetType(), n)));
      }

      public bool IsPrivilegeGrantedOnEntity(Vmomi.ManagedEntity entity, PrivilegeId privilegeId)
      {
         return entity != null && privilegeId != null && mService.Server.IsPrivilegeGranted(entity, privilegeId.Value);
      }

      /// <summary>Registers a view whose entities' permissions are followed.</summary>
      public void AddDataSource(object source)
      {
         if (!mDataSources.Contains(source)) {
            mDataSources.Add(source);
         }
      }
   }

   public class PermissionsManager2 : PermissionsManager
   {
      public PermissionsManager2(Service service) : base(service) { }
      public void RemoveDataSource(object source) { mDataSources.Remove(source); }
   }

   public delegate void TagsChangeHandler(ManagedEntityTagsManager manager, Vmomi.ManagedEntity[] newEntities, Vmomi.ManagedEntity[] updatedEntities);

   /// <summary>The tags the server keeps on entities (property "tag").</summary>
   public class ManagedEntityTagsManager
   {
      private readonly Service mService;
      private readonly HashSet<Vmomi.ManagedEntity> mTagged = new HashSet<Vmomi.ManagedEntity>();
      private readonly List<object> mDataSources = new List<object>();

      public ManagedEntityTagsManager(Service service)
      {
         mService = service;
         service.Server.PropertyChanged += OnPropertyChanged;
      }

      /// <summary>Entities whose tags were first set (new) or changed (updated), posted to the service's thread.</summary>
      public event TagsChangeHandler ChangeListeners;

      public Vmomi.TagArray TagsFor(Vmomi.ManagedEntity entity)
      {
         return mService.Server.Read(entity, "tag") as Vmomi.TagArray ?? new Vmomi.TagArray();
      }

      /// <summary>The entities of the inventory that carry the tag.</summary>
      public IEnumerable<Vmomi.ManagedEntity> EntitiesWithTag(string key)
      {
         return mService.Server.Objects.OfType<Vmomi.ManagedEntity>()
            .Where(e => mService.Server.InInventory(e) && TagsFor(e).Any(t => t.Key == key)).ToList();
      }

      public void AddDataSource(object source)
      {
         if (!mDataSources.Contains(source)) {
            mDataSources.Add(source);
         }
      }

      public void RemoveDataSource(object source) { mDataSources.Remove(source); }

      private void OnPropertyChanged(ManagedObject mo, string name)
      {
         Vmomi.ManagedEntity entity = mo as Vmomi.ManagedEntity;
         if (entity == null || name != "tag") {
            return;
         }
         bool isNew = mTagged.Add(entity);
         mService.Post(delegate {
            if (ChangeListeners != null) {
               Vmomi.ManagedEntity[] one = { entity };
               ChangeListeners(this, isNew ? one : new Vmomi.ManagedEntity[0], isNew ? new Vmomi.ManagedEntity[0] : one);
            }
         });
      }
   }

   public delegate void FTConfigChangeHandler(VMFTConfigDataManager manager, Vmomi.VirtualMachine[] newVMs, Vmomi.VirtualMachine[] updatedVMs);

   /// <summary>Fault-tolerance roles and states of virtual machines, as the server reports them.</summary>
   public class VMFTConfigDataManager
   {
      private readonly Service mService;
      private readonly Dictionary<Vmomi.VirtualMachine, string> mKnown = new Dictionary<Vmomi.VirtualMachine, string>();
      private readonly List<object> mDataSources = new List<object>();

      public VMFTConfigDataManager(Service service)
      {
         mService = service;
         service.Server.PropertyChanged += OnPropertyChanged;
      }

      /// <summary>Machines whose role or state was first seen (new) or changed (updated), posted to the service's thread.</summary>
      public event FTConfigChangeHandler ChangeListeners;

      public Vmomi.FaultToleranceConfigInfo FTConfigInfoFor(Vmomi.VirtualMachine vm)
      {
         Vmomi.Vm.ConfigInfo config = mService.Server.Read(vm, "config") as Vmomi.Vm.ConfigInfo;
         return config == null ? null : config.FtInfo;
      }

      public Vmomi.VirtualMachine.FaultToleranceState? FTStateFor(Vmomi.VirtualMachine vm)
      {
         Vmomi.Vm.RuntimeInfo runtime = mService.Server.Read(vm, "runtime") as Vmomi.Vm.RuntimeInfo;
         return runtime == null ? (Vmomi.VirtualMachine.FaultToleranceState?)null : runtime.FaultToleranceState;
      }

      public void AddDataSource(object source)
      {
         if (!mDataSources.Contains(source)) {
            mDataSources.Add(source);
         }
      }

      public void RemoveDataSource(object source) { mDataSources.Remove(source); }

      private void OnPropertyChanged(ManagedObject mo, string name)
      {
         Vmomi.VirtualMachine vm = mo as Vmomi.VirtualMachine;
         if (vm == null || (name != "config" && name != "runtime")) {
            return;
         }
         Vmomi.FaultToleranceConfigInfo info = FTConfigInfoFor(vm);
         Vmomi.VirtualMachine.FaultToleranceState? state = FTStateFor(vm);
         string now = (info == null ? "-" : info.Role.ToString()) + "/" + state;
         string before;
         bool known = mKnown.TryGetValue(vm, out before);
         if (known && before == now) {
            return;
         }
         mKnown[vm] = now;
         if (!known && info == null) {
            return;
         }
         mService.Post(delegate {
            if (ChangeListeners != null) {
               Vmomi.VirtualMachine[] one = { vm };
               ChangeListeners(this, known ? new Vmomi.VirtualMachine[0] : one, known ? one : new Vmomi.VirtualMachine[0]);
            }
         });
      }
   }

   public delegate void ExtensionChangeHandler(VcExtensionManager manager, IEnumerable<Vmomi.Extension> updatedExtensions, IEnumerable<string> removedExtensions);
   public delegate void ExtensionManagerChangeHandler(VcExtensionManager manager);

   /// <summary>
   /// The extensions registered with a server (its extension manager's "extensionList"). A new
   /// listener first hears of every extension known, then of each change.
   /// </summary>
   public class VcExtensionManager
   {
      private static readonly Dictionary<VcService, VcExtensionManager> sManagers = new Dictionary<VcService, VcExtensionManager>();
      private static ExtensionManagerChangeHandler sManagerListeners;

      private ExtensionChangeHandler mListeners;
      private Vmomi.Extension[] mKnown;

      private VcExtensionManager(VcService service)
      {
         Service = service;
         mKnown = Current();
         service.Server.PropertyChanged += OnPropertyChanged;
      }

      public VcService Service { get; private set; }

      /// <summary>The service's extension manager, made on first use; the manager listeners hear of a new one.</summary>
      public static VcExtensionManager GetExtensionManager(VcService service)
      {
         if (service == null) {
            return null;
         }
         VcExtensionManager manager;
         lock (sManagers) {
            if (sManagers.TryGetValue(service, out manager)) {
               return manager;
            }
            manager = new VcExtensionManager(service);
            sManagers[service] = manager;
         }
         service.Disposing += delegate {
            lock (sManagers) {
               sManagers.Remove(service);
            }
         };
         service.Post(delegate {
            ExtensionManagerChangeHandler listeners = sManagerListeners;
            if (listeners != null) {
               listeners(manager);
            }
         });
         return manager;
      }

      /// <summary>Hears of each extension manager: those already made at once (posted), later ones as they come.</summary>
      public static event ExtensionManagerChangeHandler ExtensionManagerChangeListeners
      {
         add
         {
            sManagerListeners += value;
            VcExtensionManager[] managers;
            lock (sManagers) {
               managers = sManagers.Values.ToArray();
            }
            foreach (VcExtensionManager m in managers) {
               VcExtensionManager manager = m;
               manager.Service.Post(() => value(manager));
            }
         }
         remove { sManagerListeners -= value; }
      }

      /// <summary>Hears of extensions updated or removed; a new listener first gets all known ones as updated.</summary>
      public event ExtensionChangeHandler ChangeListeners
      {
         add
         {
            mListeners += value;
            Vmomi.Extension[] known = mKnown;
            Service.Post(() => value(this, known, new string[0]));
         }
         remove { mListeners -= value; }
      }

      public Vmomi.Extension GetExtension(string key)
      {
         return Current().FirstOrDefault(e => e.Key == key);
      }

      private Vmomi.Extension[] Current()
      {
         Vmomi.ExtensionArray list = Service.Server.Read(Service.Server.ExtensionManager, "extensionList") as Vmomi.ExtensionArray;
         return list == null ? new Vmomi.Extension[0] : list.ToArray();
      }

      private void OnPropertyChanged(ManagedObject mo, string name)
      {
         if (mo != Service.Server.ExtensionManager || name != "extensionList") {
            return;
         }
         Vmomi.Extension[] before = mKnown;
         Vmomi.Extension[] now = Current();
         mKnown = now;
         Vmomi.Extension[] updated = now.Where(e => !before.Any(b => b.Key == e.Key && b.IsEquivalent(e))).ToArray();
         string[] removed = before.Where(b => !now.Any(e => e.Key == b.Key)).Select(b => b.Key).ToArray();
         if (updated.Length == 0 && removed.Length == 0) {
            return;
         }
         Service.Post(delegate {
            if (mListeners != null) {
               mListeners(this, updated, removed);
            }
         });
      }
   }

   public class ServiceAddRemoveEventArgs : EventArgs
   {
      public ServiceAddRemoveEventArgs(bool added, Service[] services)
      {
         AreServicesAdded = added;
         Services = services;
      }

      public bool AreServicesAdded { get; private set; }
      public Service[] Services { get; private set; }
   }

   public delegate void ServiceAddRemoveHandler(ServiceAddRemoveEventArgs args);

   /// <summary>The connections the client works with together.</summary>
   public class MultiServiceGroup
   {
      private readonly List<Service> mServices = new List<Service>();

      public Service[] ParticipatingServices { get { lock (mServices) { return mServices.ToArray(); } } }
      public Service[] ConnectedServices { get { return ParticipatingServices.Where(s => s.Connected).ToArray(); } }
      public Service[] DisconnectedServices { get { return ParticipatingServices.Where(s => !s.Connected).ToArray(); } }

      /// <summary>Hears of services joining or leaving, on the joining or leaving service's thread.</summary>
      public event ServiceAddRemoveHandler ServiceAddRemoveListeners;

      internal void Add(Service service)
      {
         lock (mServices) {
            mServices.Add(service);
         }
         Notify(service, true);
      }

      internal void Remove(Service service)
      {
         bool removed;
         lock (mServices) {
            removed = mServices.Remove(service);
         }
         if (removed) {
            Notify(service, false);
         }
      }

      private void Notify(Service service, bool added)
      {
         ServiceAddRemoveEventArgs args = new ServiceAddRemoveEventArgs(added, new[] { service });
         service.Post(delegate {
            if (ServiceAddRemoveListeners != null) {
               ServiceAddRemoveListeners(args);
            }
         });
      }
   }

   /// <summary>The client's registry of connections: one group holds every service.</summary>
   public static class ServiceManager
   {
      private static readonly MultiServiceGroup sGroup = new MultiServiceGroup();

      internal static void Register(Service service) { sGroup.Add(service); }
      internal static void Unregister(Service service) { sGroup.Remove(service); }

      public static Service ServiceByUuid(string serverUuid)
      {
         return sGroup.ParticipatingServices.FirstOrDefault(s => s.ServerUuid == serverUuid);
      }

      public static MultiServiceGroup MultiServiceGroupFor(Service service)
      {
         return service != null && sGroup.ParticipatingServices.Contains(service) ? sGroup : null;
      }

      public static EvteTo.VimServices.Search.VimServerInfo VimServerInfoFor(Service service)
      {
         return service == null ? null : new EvteTo.VimServices.Search.VimServerInfo(service.Server.Name);
      }

      /// <summary>
      /// A connection to a new stand-in server named by the spec, not yet logged in; the server
      /// reads the spec's inventory file when it names one.
      /// </summary>
      public static VcService NewVcService(ClientSpec spec)
      {
         StandInServer.Server server = string.IsNullOrEmpty(spec.InventoryFile)
            ? new StandInServer.Server(spec.ServerName ?? "localhost") : StandInServer.Server.Load(spec.InventoryFile);
         server.Service.SetConnected(false, ServiceEventType.ServiceDisconnected);
         return server.Service;
      }

      public static LoginSpec NewLoginSpec() { return new LoginSpec(); }
   }

   /// <summary>What a client connection is made with.</summary>
   public class ClientSpec
   {
      /// <summary>The name of the server to start; its host name is "localhost".</summary>
      public string ServerName { get; set; }
      /// <summary>An inventory file for the server to read (see StandInServer.Server.Load).</summary>
      public string InventoryFile { get; set; }
   }

   public class LoginSpec
   {
      public string UserName { get; set; }
      public string Password { get; set; }
      public Uri Url { get; set; }
   }

   public enum LoginCompletionStatus { Success, Failure }

   public class LoginCompletedEventArgs : EventArgs
   {
      public LoginCompletedEventArgs(LoginCompletionStatus status, Exception error)
      {
         CompletionStatus = status;
         Error = error;
      }

      public LoginCompletionStatus CompletionStatus { get; private set; }
      public Exception Error { get; private set; }
   }

   /// <summary>One login attempt of a service.</summary>
   public class LoginWorker { }

   public delegate void LoginCompletedEventHandler(LoginWorker worker, LoginCompletedEventArgs args);
}
