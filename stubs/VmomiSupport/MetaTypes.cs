// Stand-in for the client's type descriptions of the server's object model
// (VmomiSupport.MetaTypes): the property paths and method names of the managed types.
using System;
using Path = VirtualInfrastructure.PropertyPath;
using VirtualInfrastructure;

namespace VmomiSupport
{
   public static class MetaTypes
   {
      /// <summary>A path to an array property; Length reads how many it holds.</summary>
      public class ArrayPath : Path
      {
         public ArrayPath(string path) : base(path) { }
         public Path Length { get { return Child("length"); } }
      }

      public static class Vmomi
      {
         private static MethodName M(Type type, string name) { return new MethodName(type, name); }

         public class ManagedEntity : Path
         {
            public ManagedEntity(string path) : base(path) { }
            public static readonly ManagedEntity PropertyPath = new ManagedEntity("");
            public static readonly MethodName Rename = M(typeof(global::Vmomi.ManagedEntity), "Rename");
            public static readonly MethodName Destroy = M(typeof(global::Vmomi.ManagedEntity), "Destroy");
            public Path Name { get { return Child("name"); } }
            public Path Parent { get { return Child("parent"); } }
            public Path CustomValue { get { return Child("customValue"); } }
            public Path TriggeredAlarmState { get { return Child("triggeredAlarmState"); } }
            public Path OverallStatus { get { return Child("overallStatus"); } }
            public Path AlarmActionsEnabled { get { return Child("alarmActionsEnabled"); } }
         }

         public class Folder : ManagedEntity
         {
            public Folder(string path) : base(path) { }
            public static new readonly Folder PropertyPath = new Folder("");
            public static readonly MethodName MoveInto = M(typeof(global::Vmomi.Folder), "MoveInto");
            public static readonly MethodName CreateVm = M(typeof(global::Vmomi.Folder), "CreateVm");
            public static readonly MethodName RegisterVm = M(typeof(global::Vmomi.Folder), "RegisterVm");
            public static readonly MethodName AddStandaloneHost = M(typeof(global::Vmomi.Folder), "AddStandaloneHost");
            public ArrayPath ChildEntity { get { return new ArrayPath(Child("childEntity").Path); } }
         }

         public class StoragePod : Folder
         {
            public StoragePod(string path) : base(path) { }
            public static new readonly StoragePod PropertyPath = new StoragePod("");
            public Path Summary_ { get { return Child("summary"); } }
         }

         public class Datacenter : ManagedEntity
         {
            public Datacenter(string path) : base(path) { }
            public static new readonly Datacenter PropertyPath = new Datacenter("");
            public ArrayPath Datastore { get { return new ArrayPath(Child("datastore").Path); } }
         }

         public class ComputeResource : ManagedEntity
         {
            public ComputeResource(string path) : base(path) { }
            public ArrayPath Datastore { get { return new ArrayPath(Child("datastore").Path); } }
         }

         public class ClusterComputeResource : ComputeResource
         {
            public ClusterComputeResource(string path) : base(path) { }
            public static new readonly ClusterComputeResource PropertyPath = new ClusterComputeResource("");
         }

         public class HostSystem : ManagedEntity
         {
            public class ConfigManagerPath : Path
            {
               public ConfigManagerPath(string path) : base(path) { }
               public Path StorageSystem { get { return Child("storageSystem"); } }
            }
            public HostSystem(string path) : base(path) { }
            public static new readonly HostSystem PropertyPath = new HostSystem("");
            public static readonly MethodName EnterStandbyMode = M(typeof(global::Vmomi.HostSystem), "EnterStandbyMode");
            public ConfigManagerPath ConfigManager { get { return new ConfigManagerPath(Child("configManager").Path); } }
            public ArrayPath Datastore { get { return new ArrayPath(Child("datastore").Path); } }
         }

         public class ResourcePool : ManagedEntity
         {
            public ResourcePool(string path) : base(path) { }
            public static readonly MethodName MoveInto = M(typeof(global::Vmomi.ResourcePool), "MoveInto");
         }

         public class VirtualApp : ResourcePool
         {
            public VirtualApp(string path) : base(path) { }
            public static new readonly VirtualApp PropertyPath = new VirtualApp("");
            public static new readonly MethodName MoveInto = M(typeof(global::Vmomi.VirtualApp), "MoveInto");
            public ArrayPath Datastore { get { return new ArrayPath(Child("datastore").Path); } }
         }

         public class VirtualMachine : ManagedEntity
         {
            public class ConfigPath : Path
            {
               public ConfigPath(string path) : base(path) { }
               public HardwarePath Hardware { get { return new HardwarePath(Child("hardware").Path); } }
            }
            public class HardwarePath : Path
            {
               public HardwarePath(string path) : base(path) { }
               public Path Device { get { return Child("device"); } }
            }
            public class GuestPath : Path
            {
               public GuestPath(string path) : base(path) { }
               public Path Net { get { return Child("net"); } }
            }
            public class RuntimePath : Path
            {
               public RuntimePath(string path) : base(path) { }
               public Path Host { get { return Child("host"); } }
            }
            public VirtualMachine(string path) : base(path) { }
            public static new readonly VirtualMachine PropertyPath = new VirtualMachine("");
            public static new readonly MethodName Destroy = M(typeof(global::Vmomi.VirtualMachine), "Destroy");
            public static readonly MethodName PowerOn = M(typeof(global::Vmomi.VirtualMachine), "PowerOn");
            public static readonly MethodName Relocate = M(typeof(global::Vmomi.VirtualMachine), "Relocate");
            public static readonly MethodName Unregister = M(typeof(global::Vmomi.VirtualMachine), "Unregister");
            public ConfigPath Config { get { return new ConfigPath(Child("config").Path); } }
            public GuestPath Guest { get { return new GuestPath(Child("guest").Path); } }
            public RuntimePath Runtime { get { return new RuntimePath(Child("runtime").Path); } }
            public Path ResourcePool { get { return Child("resourcePool"); } }
            public ArrayPath Datastore { get { return new ArrayPath(Child("datastore").Path); } }
         }

         public class Datastore : ManagedEntity
         {
            public Datastore(string path) : base(path) { }
            public static new readonly Datastore PropertyPath = new Datastore("");
            public Path Summary_ { get { return Child("summary"); } }
            public Path Info_ { get { return Child("info"); } }
            public Path Capability_ { get { return Child("capability"); } }
            public Path IormConfiguration { get { return Child("iormConfiguration"); } }
            public ArrayPath Host { get { return new ArrayPath(Child("host").Path); } }
         }

         public class Network : ManagedEntity
         {
            public Network(string path) : base(path) { }
            public ArrayPath Vm { get { return new ArrayPath(Child("vm").Path); } }
         }

         public static class Dvs
         {
            public class DistributedVirtualPortgroup : Network
            {
               public DistributedVirtualPortgroup(string path) : base(path) { }
               public static new readonly DistributedVirtualPortgroup PropertyPath = new DistributedVirtualPortgroup("");
            }
         }

         public class DistributedVirtualSwitch : ManagedEntity
         {
            public DistributedVirtualSwitch(string path) : base(path) { }
            public static readonly MethodName FetchPorts = M(typeof(global::Vmomi.DistributedVirtualSwitch), "FetchPorts");
         }

         public class Task : Path
         {
            public Task(string path) : base(path) { }
            public static readonly Task PropertyPath = new Task("");
            public Path Info { get { return Child("info"); } }
         }

         public class CustomFieldsManager : Path
         {
            public class FieldDef : Path
            {
               public FieldDef(string path) : base(path) { }
               public static readonly FieldDef PropertyPath = new FieldDef("");
               public Path Name { get { return Child("name"); } }
            }
            public CustomFieldsManager(string path) : base(path) { }
            public static readonly CustomFieldsManager PropertyPath = new CustomFieldsManager("");
            public Path Field { get { return Child("field"); } }
         }

         public static class Host
         {
            public class StorageSystem : Path
            {
               public StorageSystem(string path) : base(path) { }
               public static readonly StorageSystem PropertyPath = new StorageSystem("");
               public Path FileSystemVolumeInfo { get { return Child("fileSystemVolumeInfo"); } }
               public Path StorageDeviceInfo { get { return Child("storageDeviceInfo"); } }
            }
         }

         public static class View
         {
            public class ManagedObjectView : Path
            {
               public ManagedObjectView(string path) : base(path) { }
               public Path View { get { return Child("view"); } }
            }
            public class ListView : ManagedObjectView
            {
               public ListView(string path) : base(path) { }
               public static readonly ListView PropertyPath = new ListView("");
            }
         }

         public static class Core
         {
            public static class PropertyCollector
            {
               public static readonly MethodName WaitForUpdates = M(typeof(global::Vmomi.Core.PropertyCollector), "WaitForUpdates");
            }
         }

         public static class Event
         {
            public static class EventManager
            {
               public static readonly MethodName CreateCollector = new MethodName(null, "CreateCollector");
            }
         }

         public static class TaskManager
         {
            public static readonly MethodName CreateCollector = new MethodName(null, "CreateCollector");
         }

         public static class HistoryCollector
         {
            public static readonly MethodName SetLatestPageSize = new MethodName(null, "SetLatestPageSize");
         }
      }
   }
}
