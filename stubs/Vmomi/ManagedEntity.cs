// Stand-in for the server's object model (Vmomi): the managed entities of the inventory. Each
// call is carried out by the stand-in server (stubs/Server, the operations in Operations.cs)
// against its model.
using System;
using System.Linq;
using VirtualInfrastructure;

namespace Vmomi
{
   public partial class ManagedEntity : ManagedObject
   {
      public enum Status { gray, green, yellow, red }


      public CustomFieldsManager.ValueArray GetCustomValue() { return Get<CustomFieldsManager.ValueArray>("customValue"); }
      public ManagedEntity GetParent() { return Get<ManagedEntity>("parent"); }

      /// <summary>The first child entity of type T, or null.</summary>
      public T AnyChildOfType<T>() where T : ManagedEntity
      {
         return Service.Server.ChildEntitiesOf(this).OfType<T>().FirstOrDefault();
      }

      /// <summary>The child folder that holds entities of type T (a datacenter's vm, host, datastore or network folder).</summary>
      public Folder ChildFolderOfType<T>() where T : ManagedEntity
      {
         return Service.Server.ChildrenOf(this).OfType<Folder>()
            .FirstOrDefault(f => f.GetPropertyValue("childType") as Type == typeof(T));
      }

      /// <summary>Renames the entity; the task fails with InvalidName or DuplicateName.</summary>
      public Task Rename(string newName) { return Service.Server.RenameEntity(this, newName); }

      /// <summary>Removes the entity and what it holds; the task fails where the server refuses.</summary>
      public Task Destroy() { return Service.Server.DestroyEntity(this); }

      public MethodInvocation Destroy(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "Destroy", new object[0], handler, () => Service.Server.DestroyEntity(this));
      }
   }

   public partial class Folder : ManagedEntity
   {
      /// <summary>Takes the folder's machines out of the inventory, keeping their files, and removes the folders.</summary>
      public MethodInvocation UnregisterAndDestroy(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "UnregisterAndDestroy", new object[0], handler,
            () => Service.Server.UnregisterAndDestroyFolder(this));
      }

      /// <summary>Moves the entities into this folder.</summary>
      public MethodInvocation MoveInto(ManagedEntityArray list, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "MoveInto", new object[] { list }, handler,
            () => Service.Server.MoveIntoFolder(this, list));
      }
   }

   public partial class Datacenter : ManagedEntity { }
   public partial class ComputeResource : ManagedEntity
   {
      public ResourcePool GetResourcePool() { return Get<ResourcePool>("resourcePool"); }
   }
   public partial class ClusterComputeResource : ComputeResource { }

   public partial class HostSystem : ManagedEntity
   {
      public enum ConnectionState { connected, notResponding, disconnected }
      public enum PowerState { poweredOn, poweredOff, standBy, unknown }
   }

   public partial class ResourcePool : ManagedEntity
   {
      public ResourcePoolArray GetResourcePool() { return Get<ResourcePoolArray>("resourcePool"); }
   }
   public partial class VirtualApp : ResourcePool { }

   public partial class VirtualMachine : ManagedEntity
   {
      public enum PowerState { poweredOff, poweredOn, suspended }
      public enum ConnectionState { connected, disconnected, orphaned, inaccessible, invalid }
      public enum FaultToleranceState { notConfigured, disabled, enabled, needSecondary, starting, running }

      public Vm.ConfigInfo GetConfig() { return Get<Vm.ConfigInfo>("config"); }

      /// <summary>Takes the machine out of the inventory; its files stay.</summary>
      public MethodInvocation Unregister(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "Unregister", new object[0], handler, delegate {
            Service.Server.UnregisterVm(this);
            return null;
         });
      }

      public MethodInvocation PowerOn(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "PowerOn", new object[0], handler,
            () => Service.Server.PowerVm(this, PowerState.poweredOn));
      }

      public MethodInvocation PowerOff(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "PowerOff", new object[0], handler,
            () => Service.Server.PowerVm(this, PowerState.poweredOff));
      }
   }

   public partial class Datastore : ManagedEntity { }

   public partial class StoragePod : Folder
   {
      public class Summary : DataObject
      {
         public long Capacity { get; set; }
         public long FreeSpace { get; set; }
      }
   }

   public partial class Network : ManagedEntity
   {
      public HostSystemArray GetHost() { return Get<HostSystemArray>("host"); }
      public VirtualMachineArray GetVm() { return Get<VirtualMachineArray>("vm"); }
   }

   public partial class DistributedVirtualSwitch : ManagedEntity { }

   public class VirtualMachineArray : ArrayObject<VirtualMachine>
   {
      public VirtualMachineArray() { }
   }
   public class HostSystemArray : ArrayObject<HostSystem>
   {
      public HostSystemArray() { }
      public void Clear() { mItems.Clear(); }
   }
   public class ResourcePoolArray : ArrayObject<ResourcePool>
   {
      public ResourcePoolArray() { }
   }
   public class DatastoreArray : ArrayObject<Datastore>
   {
      public DatastoreArray() { }
   }
   public class ManagedEntityArray : ArrayObject<ManagedEntity>
   {
      public ManagedEntityArray() { }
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
      }

      /// <summary>Sets the entity's value of the attribute key; an empty value clears it.</summary>
      public void SetField(ManagedEntity entity, int key, string value) { Service.Server.SetCustomField(entity, key, value); }
   }
}

namespace Vmomi.Dvs
{
   public partial class EvtetoDistributedVirtualSwitch : DistributedVirtualSwitch { }
   public partial class DistributedVirtualPortgroup : Network { }
}
