// Stand-in for the client's connection to a management server (VmomiSupport.Service): the
// session, its inventory cache and its managers. It talks to the stand-in server (stubs/Server)
// and posts every callback to the thread that created it.
using System;
using System.Threading;
using System.Windows.Forms;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;

namespace VmomiSupport
{
   public class Service
   {
      private readonly SynchronizationContext mContext;
      private InventoryData mInventory;

      internal readonly StandInServer.Server Server;

      public Service(StandInServer.Server server)
      {
         Server = server;
         if (SynchronizationContext.Current == null) {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
         }
         mContext = SynchronizationContext.Current;
         Log = new Logger(server.Name);
         InstanceName = server.Name;
         CatalogManager = server.Catalog;
         UpdatesManager = new VirtualInfrastructure.UpdatesManager(this);
         VMFTConfigDataManager = new VMFTConfigDataManager(this);
         ManagedEntityTagsManager = new ManagedEntityTagsManager(this);
      }

      public string ServerUuid { get { return Server.Uuid; } }
      public string InstanceName { get; set; }
      public Logger Log { get; private set; }
      public CatalogManager CatalogManager { get; private set; }
      public VirtualInfrastructure.UpdatesManager UpdatesManager { get; private set; }
      public VMFTConfigDataManager VMFTConfigDataManager { get; private set; }
      public ManagedEntityTagsManager ManagedEntityTagsManager { get; private set; }
      public InventoryData Inventory { get { return mInventory ?? (mInventory = new InventoryData(this)); } }

      /// <summary>Runs the action on the thread that created this service, after the current call.</summary>
      internal void Post(Action action)
      {
         mContext.Post(delegate { action(); }, null);
      }
   }

   /// <summary>A connection to a management server that manages many hosts.</summary>
   public class VcService : Service
   {
      public VcService(StandInServer.Server server) : base(server) { }

      public InternalServiceContent InternalContent { get { return new InternalServiceContent { ServiceDirectory = Server.ServiceDirectory }; } }
   }

   public class InternalServiceContent
   {
      public Vmomi.ServiceDirectory.ServiceDirectory ServiceDirectory { get; set; }
   }

   /// <summary>Fault-tolerance roles and states of virtual machines, as the server reports them.</summary>
   public class VMFTConfigDataManager
   {
      private readonly Service mService;
      public VMFTConfigDataManager(Service service) { mService = service; }

      public Vmomi.FaultToleranceConfigInfo FTConfigInfoFor(Vmomi.VirtualMachine vm)
      {
         Vmomi.Vm.ConfigInfo config = vm.GetConfig();
         return config == null ? null : config.FtInfo;
      }

      public Vmomi.VirtualMachine.FaultToleranceState? FTStateFor(Vmomi.VirtualMachine vm)
      {
         object state = vm.GetPropertyValue("runtime.faultToleranceState");
         return state == null ? (Vmomi.VirtualMachine.FaultToleranceState?)null : (Vmomi.VirtualMachine.FaultToleranceState)state;
      }
   }

   /// <summary>The tags the server keeps on entities.</summary>
   public class ManagedEntityTagsManager
   {
      private readonly Service mService;
      public ManagedEntityTagsManager(Service service) { mService = service; }

      public Vmomi.TagArray TagsFor(Vmomi.ManagedEntity entity)
      {
         return entity.GetPropertyValue("tag") as Vmomi.TagArray ?? new Vmomi.TagArray();
      }
   }
}
