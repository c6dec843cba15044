// The stand-in server's storage I/O control: each datastore keeps its I/O control settings in
// "iormConfiguration"; a datastore whose capability says it is not supported refuses a change.
using System;
using VirtualInfrastructure;
using Vmomi;

namespace StandInServer
{
   public partial class Server
   {
      private StorageResourceManager mStorageResourceManager;

      public StorageResourceManager StorageResourceManager
      {
         get { return mStorageResourceManager ?? (mStorageResourceManager = Create<StorageResourceManager>("StorageResourceManager")); }
      }

      /// <summary>The datastore's I/O control as it stands; off at 30 ms until configured.</summary>
      public StorageResourceManager.IORMConfigInfo IormOf(Datastore ds)
      {
         return Read(ds, "iormConfiguration") as StorageResourceManager.IORMConfigInfo
            ?? new StorageResourceManager.IORMConfigInfo { Enabled = false, CongestionThreshold = 30 };
      }

      /// <summary>Says whether the datastore supports I/O control (its capability).</summary>
      public void SetIormSupported(Datastore ds, bool supported)
      {
         Set(ds, "capability", new Datastore.Capability { StorageIORMSupported = supported });
         if (Read(ds, "iormConfiguration") == null) {
            Set(ds, "iormConfiguration", IormOf(ds));
         }
      }

      internal Task ConfigureDatastoreIorm(StorageResourceManager manager, Datastore ds, StorageResourceManager.IORMConfigSpec spec)
      {
         CheckPrivilege(ds, "Datastore.Config");
         return RunTask(manager, "ConfigureDatastoreIORM_Task", ds, delegate {
            Datastore.Capability capability = Read(ds, "capability") as Datastore.Capability;
            if (capability == null || !capability.StorageIORMSupported) {
               throw new Vmomi.Fault.NotSupported("Storage I/O control is not supported on datastore '" + Read(ds, "name") + "'.");
            }
            if (spec.CongestionThreshold.HasValue && (spec.CongestionThreshold < 5 || spec.CongestionThreshold > 100)) {
               throw new Vmomi.Fault.InvalidArgument("The congestion threshold must be between 5 and 100 ms.") { InvalidProperty = "congestionThreshold" };
            }
            StorageResourceManager.IORMConfigInfo now = (StorageResourceManager.IORMConfigInfo)IormOf(ds).ValueClone();
            now.Enabled = spec.Enabled ?? now.Enabled;
            now.CongestionThreshold = spec.CongestionThreshold ?? now.CongestionThreshold;
            Set(ds, "iormConfiguration", now);
            return null;
         });
      }
   }
}
