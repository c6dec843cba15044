// Stand-in for the server's object model (Vmomi): the managed entities of the inventory. Each
// call is carried out by the stand-in server (stubs/Server) against its model.
using System;
using VirtualInfrastructure;

namespace Vmomi
{
   public class ManagedEntity : ManagedObject
   {
      public enum Status { gray, green, yellow, red }

      public CustomFieldsManager.ValueArray GetCustomValue() { return Get<CustomFieldsManager.ValueArray>("customValue"); }
      public ManagedEntity GetParent() { return Get<ManagedEntity>("parent"); }
   }

   public class Folder : ManagedEntity { }
   public class Datacenter : ManagedEntity { }
   public class ComputeResource : ManagedEntity
   {
      public ResourcePool GetResourcePool() { return Get<ResourcePool>("resourcePool"); }
   }
   public class ClusterComputeResource : ComputeResource { }

   public class HostSystem : ManagedEntity
   {
      public enum ConnectionState { connected, notResponding, disconnected }
      public enum PowerState { poweredOn, poweredOff, standBy, unknown }
   }

   public class ResourcePool : ManagedEntity
   {
      public ResourcePoolArray GetResourcePool() { return Get<ResourcePoolArray>("resourcePool"); }
   }
   public class VirtualApp : ResourcePool { }

   public class VirtualMachine : ManagedEntity
   {
      public enum PowerState { poweredOff, poweredOn, suspended }
      public enum ConnectionState { connected, disconnected, orphaned, inaccessible, invalid }
      public enum FaultToleranceState { notConfigured, disabled, enabled, needSecondary, starting, running }

      public Vm.ConfigInfo GetConfig() { return Get<Vm.ConfigInfo>("config"); }
   }

   public partial class Datastore : ManagedEntity { }
   public class StoragePod : Folder { }
   public class Network : ManagedEntity { }
   public partial class DistributedVirtualSwitch : ManagedEntity { }

   public class VirtualMachineArray : ArrayObject<VirtualMachine>
   {
      public VirtualMachineArray() { }
      public VirtualMachineArray(int capacity) : base(capacity) { }
   }
   public class HostSystemArray : ArrayObject<HostSystem>
   {
      public HostSystemArray() { }
      public HostSystemArray(int capacity) : base(capacity) { }
   }
   public class ResourcePoolArray : ArrayObject<ResourcePool>
   {
      public ResourcePoolArray() { }
      public ResourcePoolArray(int capacity) : base(capacity) { }
   }
   public class DatastoreArray : ArrayObject<Datastore>
   {
      public DatastoreArray() { }
      public DatastoreArray(int capacity) : base(capacity) { }
   }
   public class ManagedEntityArray : ArrayObject<ManagedEntity>
   {
      public ManagedEntityArray() { }
      public ManagedEntityArray(int capacity) : base(capacity) { }
      public ManagedEntityArray(System.Collections.Generic.IEnumerable<ManagedEntity> items) : base(items) { }
   }

   /// <summary>A virtual machine's fault-tolerance role (1 primary, 2 and up secondaries).</summary>
   public class FaultToleranceConfigInfo : DataObject
   {
      public int Role { get; set; }
   }

   /// <summary>The role with the primary and its secondaries.</summary>
   public class FaultToleranceInfo : FaultToleranceConfigInfo
   {
      public VirtualMachine PrimaryVM { get; set; }
      public VirtualMachineArray SecondaryVMs { get; set; }
   }

   /// <summary>The custom attributes defined on the server, and their values on entities.</summary>
   public class CustomFieldsManager : ManagedObject
   {
      public class FieldDef : DataObject
      {
         public int Key { get; set; }
         public string Name { get; set; }
         public Type ManagedObjectType { get; set; }
      }
      public class FieldDefArray : ArrayObject<FieldDef>
      {
         public FieldDefArray() { }
         public FieldDefArray(int capacity) : base(capacity) { }
      }
      public class Value : DataObject
      {
         public int Key { get; set; }
      }
      public class StringValue : Value
      {
         public string Value { get; set; }
      }
      public class ValueArray : ArrayObject<Value>
      {
         public ValueArray() { }
         public ValueArray(int capacity) : base(capacity) { }
      }
   }
}

namespace Vmomi.Dvs
{
   public class EvtetoDistributedVirtualSwitch : DistributedVirtualSwitch { }
   public class DistributedVirtualPortgroup : Network { }
}
