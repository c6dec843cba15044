// Stand-in for the server's datastore (Vmomi.Datastore) and a virtual machine's view of one
// (Vmomi.Vm.DatastoreInfo): a store of files kept by the stand-in server in a local folder
// (stubs/Server/Datastores.cs), with its summary, volume, host mounts and browser; and the browser
// of a host, which searches every datastore the host mounts.
using System;
using VirtualInfrastructure;

namespace Vmomi
{
   public partial class Datastore
   {
      public class Summary : DataObject
      {
         public enum MaintenanceModeState { normal, enteringMaintenance, inMaintenance }

         public Datastore Datastore { get; set; }
         public string Name { get; set; }
         public string Url { get; set; }
         public long Capacity { get; set; }
         public long FreeSpace { get; set; }
         public bool Accessible { get; set; }
         /// <summary>"VMFS", "NFS" or "local".</summary>
         public string Type { get; set; }
         /// <summary>The MaintenanceModeState's name.</summary>
         public string MaintenanceMode { get; set; }
      }

      /// <summary>The datastore's volume; the subclasses in Vmomi.Host say which kind.</summary>
      public class Info : DataObject
      {
         public string Url { get; set; }
         /// <summary>When the free space was last computed.</summary>
         public DateTime? Timestamp { get; set; }
      }

      /// <summary>How one host mounts the datastore.</summary>
      public class HostMount : DataObject
      {
         public HostSystem Key { get; set; }
         public Host.MountInfo MountInfo { get; set; }
      }

      public class HostMountArray : ArrayObject<HostMount>
      {
         public HostMountArray() { }
      }

      public class Capability : DataObject
      {
         public bool StorageIORMSupported { get; set; }
      }

      public Host.DatastoreBrowser GetBrowser() { return Get<Host.DatastoreBrowser>("browser"); }
      public Summary GetSummary() { return Get<Summary>("summary"); }
      public HostMountArray GetHost() { return Get<HostMountArray>("host"); }
      public VirtualMachineArray GetVm() { return Get<VirtualMachineArray>("vm"); }
   }

   public partial class HostSystem
   {
      /// <summary>The browser that searches the datastores the host mounts.</summary>
      public Host.DatastoreBrowser GetDatastoreBrowser() { return Get<Host.DatastoreBrowser>("datastoreBrowser"); }
   }
}

namespace Vmomi.Vm
{
   using VirtualInfrastructure;

   /// <summary>A datastore a virtual machine may use, and how ("readWrite" or "readOnly").</summary>
   public class DatastoreInfo : DataObject
   {
      public Datastore.Summary Datastore { get; set; }
      public string Mode { get; set; }
   }

   public class DatastoreInfoArray : ArrayObject<DatastoreInfo>
   {
      public DatastoreInfoArray() { }
   }
}
