// The stand-in management server: a plain in-memory model of a virtual infrastructure (objects,
// their properties and the parent links between them) that the stand-ins of the server's object
// model (Vmomi, VmomiSupport) read and change. It is not a rebuilt server: it answers only what
// the library asks, computed from the inventory it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;

namespace StandInServer
{
   public partial class Server
   {
      private readonly Dictionary<string, ManagedObject> mObjects = new Dictionary<string, ManagedObject>();
      private int mNextId;

      public Server(string name)
      {
         Name = name;
         Uuid = Guid.NewGuid().ToString();
         Catalog = new CatalogManager2();
         Service = new VmomiSupport.VcService(this);
         PropertyCollector = Create<Vmomi.Core.PropertyCollector>("propertyCollector");
         ServiceDirectory = Create<Vmomi.ServiceDirectory.ServiceDirectory>("serviceDirectory");
         ServiceDirectory.Properties["serviceEndpointList"] = new Vmomi.ServiceDirectory.ServiceEndpointArray();
      }

      public string Name { get; private set; }
      public string Uuid { get; private set; }
      /// <summary>The one client connection to this server.</summary>
      public VmomiSupport.VcService Service { get; private set; }
      public CatalogManager2 Catalog { get; private set; }
      public Vmomi.Core.PropertyCollector PropertyCollector { get; private set; }
      public Vmomi.ServiceDirectory.ServiceDirectory ServiceDirectory { get; private set; }

      /// <summary>Raised after a property of an object changed: the object and the property's name.</summary>
      public event Action<ManagedObject, string> PropertyChanged;

      public IEnumerable<ManagedObject> Objects { get { return mObjects.Values; } }

      /// <summary>Makes a new object of the model; id null gives the next free one.</summary>
      public T Create<T>(string id = null) where T : ManagedObject, new()
      {
         T mo = new T();
         mo.Service = Service;
         mo.Id = id ?? (typeof(T).Name.ToLowerInvariant() + "-" + (++mNextId));
         mObjects.Add(mo.Id, mo);
         return mo;
      }

      public ManagedObject Find(string id)
      {
         ManagedObject mo;
         return mObjects.TryGetValue(id, out mo) ? mo : null;
      }

      /// <summary>Reads a property as the server would send it; "childEntity" follows the parent links.</summary>
      public object Read(ManagedObject mo, string name)
      {
         object value;
         if (mo.Properties.TryGetValue(name, out value)) {
            return value;
         }
         if (name == "childEntity") {
            return new Vmomi.ManagedEntityArray(ChildrenOf(mo).ToList());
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
      public IEnumerable<Vmomi.ManagedEntity> ChildrenOf(ManagedObject mo)
      {
         return mObjects.Values.OfType<Vmomi.ManagedEntity>().Where(e => Read(e, "parent") == mo);
      }
   }
}
