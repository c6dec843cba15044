// Stand-in for the server's storage I/O control (Vmomi.StorageResourceManager): whether a
// datastore's I/O control is on and at what congestion threshold (the datastore's
// "iormConfiguration"), changed by a task of the stand-in server (stubs/Server/InventoryStorage.cs).
using VirtualInfrastructure;

namespace Vmomi
{
   public class StorageResourceManager : ManagedObject
   {
      public class IORMConfigInfo : DataObject
      {
         public bool Enabled { get; set; }
         /// <summary>Milliseconds of latency above which I/O is throttled.</summary>
         public int CongestionThreshold { get; set; }
      }

      /// <summary>What to change; unset values stay as they are.</summary>
      public class IORMConfigSpec : DataObject
      {
         public bool? Enabled { get; set; }
         public int? CongestionThreshold { get; set; }
      }

      /// <summary>Starts a task that applies the spec to the datastore; the handler gets the task.</summary>
      public MethodInvocation ConfigureDatastoreIORM(Datastore datastore, IORMConfigSpec spec, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "ConfigureDatastoreIORM_Task", new object[] { datastore, spec }, handler,
            () => Service.Server.ConfigureDatastoreIorm(this, datastore, spec));
      }
   }
}
