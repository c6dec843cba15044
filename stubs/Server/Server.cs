// The stand-in management server: a plain in-memory model of a virtual infrastructure (objects,
// their properties and the parent links between them) that the stand-ins of the server's object
// model (Vmomi, VmomiSupport) read and change. It is not a rebuilt server: it answers only what
// the library asks, computed from the inventory it was given (see InventoryFile.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using Vmomi;

namespace StandInServer
{
   public partial class Server
   {
      private readonly Dictionary<string, ManagedObject> mObjects = new Dictionary<string, ManagedObject>();
      private readonly List<KeyValuePair<ManagedEntity, string>> mWithheld = new List<KeyValuePair<ManagedEntity, string>>();
      private int mNextId;

      /// <summary>A server of the name; its uuid is new unless given.</summary>
      public Server(string name, string uuid = null)
      {
         Name = name;
         Uuid = uuid ?? Guid.NewGuid().ToString();
         Host = "localhost";
         Catalog = new CatalogManager2();
         About = new AboutInfo {
            Name = "Management Server", FullName = "Management Server 1.0.0 build-1", Version = "1.0.0",
            Build = "1", ApiType = "ManagementServer", ApiVersion = "1.0", ProductLineId = "vpx",
            OsType = Environment.OSVersion.Platform.ToString(), InstanceUuid = Uuid
         };
         Service = new VmomiSupport.VcService(this);
         PropertyCollector = Create<Vmomi.Core.PropertyCollector>("propertyCollector");
         ServiceDirectory = Create<Vmomi.ServiceDirectory.ServiceDirectory>("serviceDirectory");
         ServiceDirectory.Properties["serviceEndpointList"] = new Vmomi.ServiceDirectory.ServiceEndpointArray();
         Setting = Create<Vmomi.Option.OptionManager>("VpxSettings");
         Setting.Properties["setting"] = new Vmomi.Option.OptionValueArray();
         CustomFieldsManager = Create<CustomFieldsManager>("CustomFieldsManager");
         CustomFieldsManager.Properties["field"] = new CustomFieldsManager.FieldDefArray();
         ExtensionManager = Create<Vmomi.ExtensionManager>("ExtensionManager");
         ExtensionManager.Properties["extensionList"] = new Vmomi.ExtensionArray();
         RootFolder = Create<Folder>("group-d1");
         RootFolder.Properties["name"] = "Datacenters";
         RootFolder.Properties["childType"] = typeof(Datacenter);
         RootFolder.Properties["overallStatus"] = ManagedEntity.Status.green;
         VmomiSupport.VcExtensionManager.GetExtensionManager(Service);
      }

      public string Name { get; private set; }
      public string Uuid { get; private set; }
      /// <summary>The host name clients reach the server at; "*" in extension icon URLs stands for it.</summary>
      public string Host { get; set; }
      /// <summary>The one client connection to this server.</summary>
      public VmomiSupport.VcService Service { get; private set; }
      public CatalogManager2 Catalog { get; private set; }
      public AboutInfo About { get; set; }
      public Vmomi.Core.PropertyCollector PropertyCollector { get; private set; }
      public Vmomi.ServiceDirectory.ServiceDirectory ServiceDirectory { get; private set; }
      public Vmomi.Option.OptionManager Setting { get; private set; }
      public CustomFieldsManager CustomFieldsManager { get; private set; }
      public Vmomi.ExtensionManager ExtensionManager { get; private set; }
      /// <summary>The top folder of the inventory; its children are the datacenters.</summary>
      public Folder RootFolder { get; private set; }
      /// <summary>True for a connection to one host rather than to a server managing many.</summary>
      public bool IsSingleHost { get; set; }

      /// <summary>Raised after a property of an object changed: the object and the property's name.</summary>
      public event Action<ManagedObject, string> PropertyChanged;
      /// <summary>Raised after an object was made.</summary>
      public event Action<ManagedObject> ObjectAdded;
      /// <summary>Raised after an object was taken out of the model.</summary>
      public event Action<ManagedObject> ObjectRemoved;

      public IEnumerable<ManagedObject> Objects { get { return mObjects.Values; } }

      /// <summary>Makes a new object of the model; id null gives the next free one.</summary>
      public T Create<T>(string id = null) where T : ManagedObject, new()
      {
         T mo = new T();
         mo.Service = Service;
         mo.Id = id ?? (typeof(T).Name.ToLowerInvariant() + "-" + (++mNextId));
         mObjects.Add(mo.Id, mo);
         if (ObjectAdded != null) {
            ObjectAdded(mo);
         }
         return mo;
      }

      public ManagedObject Find(string id)
      {
         ManagedObject mo;
         return id != null && mObjects.TryGetValue(id, out mo) ? mo : null;
      }

      public bool Contains(ManagedObject mo)
      {
         ManagedObject found;
         return mo != null && mObjects.TryGetValue(mo.Id, out found) && found == mo;
      }

      /// <summary>
      /// Reads a property as the server would send it; "childEntity" follows the parent links (and
      /// a folder also holds the vApps whose "parentFolder" it is); a storage pod's "summary" adds
      /// up its datastores'.
      /// </summary>
      public object Read(ManagedObject mo, string name)
      {
         object value;
         if (mo.Properties.TryGetValue(name, out value)) {
            return value;
         }
         if (name == "childEntity") {
            return new ManagedEntityArray(ChildEntitiesOf(mo).ToList());
         }
         if (name == "summary" && mo is StoragePod) {
            return PodSummary((StoragePod)mo);
         }
         return null;
      }

      public void Set(ManagedObject mo, string name, object value)
      {
         mo.Properties[name] = value;
         if (PropertyChanged != null) {
            PropertyChanged(mo, name);
         }
      }

      /// <summary>The entities whose parent is mo, in the order they were made.</summary>
      public IEnumerable<ManagedEntity> ChildrenOf(ManagedObject mo)
      {
         return mObjects.Values.OfType<ManagedEntity>().Where(e => Read(e, "parent") == mo);
      }

      /// <summary>The children of mo, and for a folder the vApps it holds as well.</summary>
      public IEnumerable<ManagedEntity> ChildEntitiesOf(ManagedObject mo)
      {
         return mObjects.Values.OfType<ManagedEntity>()
            .Where(e => Read(e, "parent") == mo || (mo is Folder && e is VirtualApp && Read(e, "parentFolder") == mo));
      }

      /// <summary>The inventory's root entity: the root folder, or for a single host its compute resource.</summary>
      public ManagedEntity Root
      {
         get
         {
            if (IsSingleHost) {
               ComputeResource cr = Descendants(RootFolder).OfType<ComputeResource>().FirstOrDefault();
               if (cr != null) {
                  return cr;
               }
            }
            return RootFolder;
         }
      }

      /// <summary>Every entity below e, parents before children.</summary>
      public IEnumerable<ManagedEntity> Descendants(ManagedEntity e)
      {
         foreach (ManagedEntity child in ChildrenOf(e).ToList()) {
            yield return child;
            foreach (ManagedEntity below in Descendants(child)) {
               yield return below;
            }
         }
      }

      /// <summary>Whether e hangs below the root folder through its parent links.</summary>
      public bool InInventory(ManagedEntity e)
      {
         for (int depth = 0; e != null && depth < 1000 && Contains(e); depth++) {
            if (e == RootFolder) {
               return true;
            }
            e = Read(e, "parent") as ManagedEntity;
         }
         return false;
      }

      /// <summary>
      /// Takes an object out of the model: an entity with everything below it, children first.
      /// Every array property of the remaining objects that listed a removed object loses it.
      /// </summary>
      public void Remove(ManagedObject mo)
      {
         if (!Contains(mo)) {
            return;
         }
         List<ManagedObject> gone = new List<ManagedObject>();
         if (mo is ManagedEntity) {
            gone.AddRange(Descendants((ManagedEntity)mo).Reverse());
         }
         gone.Add(mo);
         foreach (ManagedObject o in gone) {
            mObjects.Remove(o.Id);
            mWithheld.RemoveAll(w => w.Key == o);
         }
         foreach (ManagedObject o in mObjects.Values.ToList()) {
            foreach (KeyValuePair<string, object> p in o.Properties.ToList()) {
               ArrayObject array = p.Value as ArrayObject;
               if (array != null && array.Cast<object>().Any(gone.Contains)) {
                  ArrayObject kept = (ArrayObject)Activator.CreateInstance(array.GetType());
                  System.Reflection.MethodInfo append = kept.GetType().GetMethod("Append");
                  foreach (object item in array.Cast<object>().Where(i => !gone.Contains(i))) {
                     append.Invoke(kept, new[] { item });
                  }
                  Set(o, p.Key, kept);
               }
            }
         }
         foreach (ManagedObject o in gone) {
            if (ObjectRemoved != null) {
               ObjectRemoved(o);
            }
         }
      }

      #region Privileges

      /// <summary>Withholds a privilege: everywhere when entity is null, else on entity and everything under it.</summary>
      public void WithholdPrivilege(string privilegeId, ManagedEntity entity = null)
      {
         mWithheld.Add(new KeyValuePair<ManagedEntity, string>(entity, privilegeId));
         // The catalog labels the privilege and its groups ("privilege.A.B.label") for the faults that name it.
         string[] parts = privilegeId.Split('.');
         for (int i = 1; i <= parts.Length; i++) {
            string key = "privilege." + string.Join(".", parts, 0, i) + ".label";
            if (!Catalog.HasKey(key)) {
               Catalog.Add(key, Words(parts[i - 1]));
            }
         }
      }

      /// <summary>Every privilege is granted unless withheld globally, on the entity or on an ancestor of it.</summary>
      public bool IsPrivilegeGranted(ManagedEntity entity, string privilegeId)
      {
         foreach (KeyValuePair<ManagedEntity, string> w in mWithheld.Where(w => w.Value == privilegeId)) {
            if (w.Key == null || IsSelfOrAncestor(w.Key, entity)) {
               return false;
            }
         }
         return true;
      }

      /// <summary>Refuses with NoPermission when the privilege is not granted on the entity.</summary>
      public void CheckPrivilege(ManagedEntity entity, string privilegeId)
      {
         if (!IsPrivilegeGranted(entity, privilegeId)) {
            string name = entity == null ? "" : Read(entity, "name") as string;
            throw new Vmomi.Fault.NoPermission("Permission to perform this operation was denied: " + privilegeId + " on '" + name + "'.") {
               Object = entity, PrivilegeId = privilegeId, Service = Service
            };
         }
      }

      /// <summary>Whether ancestor is e or lies above it, through the parent links and a vApp's folder.</summary>
      private bool IsSelfOrAncestor(ManagedEntity ancestor, ManagedEntity e)
      {
         for (int depth = 0; e != null && depth < 1000; depth++) {
            if (e == ancestor) {
               return true;
            }
            ManagedEntity folder = e is VirtualApp ? Read(e, "parentFolder") as ManagedEntity : null;
            if (folder != null && IsSelfOrAncestor(ancestor, folder)) {
               return true;
            }
            e = Read(e, "parent") as ManagedEntity;
         }
         return false;
      }

      #endregion
   }
}
