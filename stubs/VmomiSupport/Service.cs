// Stand-in for the client's connection to a management server (VmomiSupport.Service): the
// session, its inventory cache and its managers. It talks to the stand-in server (stubs/Server)
// and posts every callback to the thread that created it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;

namespace VmomiSupport
{
   /// <summary>What happened to a connection. The names the callers use for the same happening share a value.</summary>
   public enum ServiceEventType
   {
      ServiceConnected,
      ServiceDisconnecting,
      ServiceDisconnected,
      ServiceConnectionLost,
      SessionTerminated,
      SessionLogout,
      ServerDown,
      Exception,
      ManagedObjectCreatedEvent,
      ManagedObjectRemovedEvent,
      ManagedObjectMovedEvent,
      VmMigratedEvent,
      VmRelocatedEvent,
      ServerDisconnected = ServiceDisconnected,
      ConnectionDown = ServiceConnectionLost,
      EOF = ServiceConnectionLost,
      ConnectionTerminated = SessionTerminated,
      Logout = SessionLogout,
      Error = ServerDown
   }

   public class ServiceEventArgs : EventArgs
   {
      public ServiceEventArgs(Service service, ServiceEventType type, ManagedObject obj = null)
      {
         Service = service;
         EventType = type;
         ManagedObject = obj;
      }

      public Service Service { get; private set; }
      public ServiceEventType EventType { get; private set; }
      /// <summary>The object an inventory event is about; null for connection events.</summary>
      public ManagedObject ManagedObject { get; private set; }
   }

   public delegate void ServiceEventHandler(ServiceEventArgs args);
   public delegate void ServiceDisposingHandler();

   /// <summary>Where the service connects to.</summary>
   public class ConnectionInfo
   {
      public ConnectionInfo(Uri url) { Url = url; }
      public Uri Url { get; private set; }
   }

   /// <summary>The options the user started the client with: "-name value", or "-name" alone.</summary>
   public class UserOptions
   {
      private readonly Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      public UserOptions(string[] args)
      {
         for (int i = 0; i < args.Length; i++) {
            if (!args[i].StartsWith("-") || args[i].Length < 2) {
               continue;
            }
            string name = args[i].TrimStart('-');
            bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
            mValues[name] = hasValue ? args[++i] : "";
         }
      }

      public bool IsSpecified(string name) { return mValues.ContainsKey(name); }

      /// <summary>The option's value; null when it was not given.</summary>
      public string GetValue(string name)
      {
         string value;
         return mValues.TryGetValue(name, out value) ? value : null;
      }

      public void SetValue(string name, string value) { mValues[name] = value ?? ""; }
   }

   /// <summary>The objects of the connection by their Guid ("server uuid/type/id").</summary>
   public class ManagedObjectTable
   {
      private readonly Service mService;
      internal ManagedObjectTable(Service service) { mService = service; }

      public ManagedObject this[string guid]
      {
         get
         {
            string[] parts = (guid ?? "").Split('/');
            if (parts.Length != 3 || parts[0] != mService.ServerUuid) {
               return null;
            }
            ManagedObject mo = mService.Server.Find(parts[2]);
            return mo != null && mo.WsdlTypeName == parts[1] ? mo : null;
         }
      }
   }

   /// <summary>Names of the client's types as the server spells them.</summary>
   public class TypeDomainConverter
   {
      public string ToWsdlTypeName(Type type) { return type == null ? null : type.Name; }
   }

   public class Service : IDisposable
   {
      private readonly SynchronizationContext mContext;
      private InventoryData mInventory;
      private bool mConnected = true;

      internal readonly StandInServer.Server Server;

      public Service(StandInServer.Server server)
      {
         Server = server;
         // A test runner's own context would post to the thread pool: the callbacks need this thread.
         if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext)) {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
         }
         mContext = SynchronizationContext.Current;
         Log = new Logger(server.Name);
         VIDebug = new Diagnostics(Log);
         InstanceName = server.Name;
         CatalogManager = server.Catalog;
         UpdatesManager = new VirtualInfrastructure.UpdatesManager(this);
         VMFTConfigDataManager = new VMFTConfigDataManager(this);
         ManagedEntityTagsManager = new ManagedEntityTagsManager(this);
         PermissionsManager = new PermissionsManager2(this);
         ManagedObjects = new ManagedObjectTable(this);
         TypeDomainConverter = new TypeDomainConverter();
         UserOptions = new UserOptions(Environment.GetCommandLineArgs().Skip(1).ToArray());
         ServiceManager.Register(this);
      }

      public string ServerUuid { get { return Server.Uuid; } }
      public string InstanceName { get; set; }
      public Logger Log { get; private set; }
      public Diagnostics VIDebug { get; private set; }
      public CatalogManager CatalogManager { get; private set; }
      public VirtualInfrastructure.UpdatesManager UpdatesManager { get; private set; }
      public VMFTConfigDataManager VMFTConfigDataManager { get; private set; }
      public ManagedEntityTagsManager ManagedEntityTagsManager { get; private set; }
      public PermissionsManager PermissionsManager { get; private set; }
      public ManagedObjectTable ManagedObjects { get; private set; }
      public TypeDomainConverter TypeDomainConverter { get; private set; }
      public UserOptions UserOptions { get; private set; }
      public InventoryData Inventory { get { return mInventory ?? (mInventory = new InventoryData(this)); } }
      public ConnectionInfo ConnectionInfo { get { return new ConnectionInfo(new Uri("https://" + Server.Host + "/sdk")); } }
      public bool Connected { get { return mConnected; } }
      public bool IsDisposed { get; private set; }

      /// <summary>The service instance's managers, as the server names them now.</summary>
      public Vmomi.ServiceInstanceContent ServiceInstanceContent
      {
         get
         {
            return new Vmomi.ServiceInstanceContent {
               RootFolder = Server.RootFolder, About = Server.About, Setting = Server.Setting,
               FileManager = Server.FileManager, CustomFieldsManager = Server.CustomFieldsManager,
               ExtensionManager = Server.ExtensionManager, PropertyCollector = Server.PropertyCollector,
               EventManager = Server.EventManager, ViewManager = Server.ViewManager, TaskManager = Server.TaskManager,
               StorageResourceManager = Server.StorageResourceManager
            };
         }
      }

      /// <summary>
      /// Opens a datastore file through the server's file access (what the client gets or puts
      /// over HTTP): FileMode.Open reads it, any other mode writes it. datacenter null: any.
      /// </summary>
      public System.IO.Stream OpenDatastoreFile(Vmomi.Datacenter datacenter, string datastorePath, System.IO.FileMode mode)
      {
         return StandInServer.Server.OpenDatastoreFile(this, datacenter, datastorePath, mode);
      }

      /// <summary>Connection and inventory happenings, posted to the service's thread.</summary>
      public event ServiceEventHandler EventListeners;
      /// <summary>Raised when the service is disposed, before it goes.</summary>
      public event ServiceDisposingHandler Disposing;

      /// <summary>Runs the action on the thread that created this service, after the current call.</summary>
      internal void Post(Action action)
      {
         mContext.Post(delegate { action(); }, null);
      }

      /// <summary>Posts a service event to the listeners.</summary>
      internal void Raise(ServiceEventType type, ManagedObject obj = null)
      {
         ServiceEventArgs args = new ServiceEventArgs(this, type, obj);
         Post(delegate {
            if (EventListeners != null) {
               EventListeners(args);
            }
         });
      }

      /// <summary>Marks the connection lost or back; the listeners hear of it.</summary>
      internal void SetConnected(bool connected, ServiceEventType type)
      {
         mConnected = connected;
         Raise(type);
      }

      /// <summary>Ends the connection: the Disposing listeners run at once, then the service leaves its group.</summary>
      public void Dispose()
      {
         if (IsDisposed) {
            return;
         }
         if (Disposing != null) {
            Disposing();
         }
         mConnected = false;
         IsDisposed = true;
         ServiceManager.Unregister(this);
      }

      public override string ToString() { return InstanceName; }
   }

   /// <summary>A connection to a management server that manages many hosts.</summary>
   public class VcService : Service
   {
      public VcService(StandInServer.Server server) : base(server)
      {
         EntityDescriptions = new EntityDescriptions(this);
         TaskMetaData = new TaskMetaData(this);
      }

      public InternalServiceContent InternalContent { get { return new InternalServiceContent { ServiceDirectory = Server.ServiceDirectory }; } }
      public EntityDescriptions EntityDescriptions { get; private set; }
      public TaskMetaData TaskMetaData { get; private set; }

      /// <summary>The custom attributes defined on the server.</summary>
      public IEnumerable<Vmomi.CustomFieldsManager.FieldDef> CustomFields
      {
         get
         {
            Vmomi.CustomFieldsManager.FieldDefArray fields =
               Server.Read(Server.CustomFieldsManager, "field") as Vmomi.CustomFieldsManager.FieldDefArray;
            return fields == null ? new Vmomi.CustomFieldsManager.FieldDef[0] : fields.ToArray();
         }
      }

      /// <summary>
      /// Logs in to the stand-in server named by the spec's URL host; the handler hears the outcome
      /// on the service's thread. An empty user name or an unknown server is refused.
      /// </summary>
      public void StartLogin(LoginSpec spec, LoginCompletedEventHandler handler, bool silent)
      {
         LoginWorker worker = new LoginWorker();
         LoginCompletedEventArgs args;
         string host = spec.Url == null ? null : spec.Url.Host;
         if (string.IsNullOrEmpty(spec.UserName)) {
            args = new LoginCompletedEventArgs(LoginCompletionStatus.Failure, new Vmomi.Fault.InvalidLogin("Cannot complete login due to an incorrect user name or password."));
         } else if (!string.Equals(host, Server.Host, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(host, Server.Name, StringComparison.OrdinalIgnoreCase)) {
            args = new LoginCompletedEventArgs(LoginCompletionStatus.Failure, new Vmomi.Fault.InvalidLogin("Cannot connect to '" + host + "'."));
         } else {
            args = new LoginCompletedEventArgs(LoginCompletionStatus.Success, null);
            SetConnected(true, ServiceEventType.ServiceConnected);
         }
         Post(delegate {
            if (handler != null) {
               handler(worker, args);
            }
         });
      }
   }

   public class InternalServiceContent
   {
      public Vmomi.ServiceDirectory.ServiceDirectory ServiceDirectory { get; set; }
   }

   /// <summary>Labels of the server's task descriptions: "Type.Method" ids made readable.</summary>
   public class TaskMetaData
   {
      private readonly VcService mService;
      public TaskMetaData(VcService service) { mService = service; }

      /// <summary>The catalog's text for "task:id" when it has one, else the method name split into words.</summary>
      public string GetTaskMetaDataLabel(string descriptionId)
      {
         if (string.IsNullOrEmpty(descriptionId)) {
            return null;
         }
         CatalogManager2 catalog = mService.CatalogManager as CatalogManager2;
         if (catalog != null && catalog.HasKey("task:" + descriptionId)) {
            return catalog.LocalizedMessageFor("task:" + descriptionId, null);
         }
         string method = descriptionId.Substring(descriptionId.LastIndexOf('.') + 1);
         if (method.EndsWith("_Task")) {
            method = method.Substring(0, method.Length - 5);
         }
         System.Text.StringBuilder label = new System.Text.StringBuilder();
         foreach (char c in method) {
            if (char.IsUpper(c) && label.Length > 0) {
               label.Append(' ');
               label.Append(char.ToLowerInvariant(c));
            } else {
               label.Append(label.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
         }
         return label.ToString();
      }
   }
}
