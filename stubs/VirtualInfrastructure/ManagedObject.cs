// Stand-in for the client runtime's managed-object base (VirtualInfrastructure): a client-side
// handle of an object that lives on the management server. Its properties are the ones the
// stand-in server (stubs/Server) holds for it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VirtualInfrastructure
{
   public class ManagedObject
   {
      /// <summary>The properties the stand-in server holds for this object, by their wire names.</summary>
      internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

      public VmomiSupport.Service Service { get; internal set; }
      public string Id { get; internal set; }
      public string ServerUuid { get { return Service == null ? "" : Service.ServerUuid; } }
      public virtual string WsdlTypeName { get { return GetType().Name; } }
      /// <summary>A server-wide unique text: server uuid, type and id.</summary>
      public string Guid { get { return ServerUuid + "/" + WsdlTypeName + "/" + Id; } }
      /// <summary>The same unique text, as the object's key in lists.</summary>
      public string Suid { get { return Guid; } }

      /// <summary>Reads a property path ("config.hardware.device") from the server.</summary>
      public object GetPropertyValue(string path)
      {
         string[] parts = path.Split('.');
         object value = Service.Server.Read(this, parts[0]);
         for (int i = 1; i < parts.Length && value != null; i++) {
            if (value is ArrayObject && parts[i] == "length") {
               value = ((ArrayObject)value).Count;
               continue;
            }
            PropertyInfo p = value.GetType().GetProperty(parts[i],
               BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            value = p == null ? null : p.GetValue(value, null);
         }
         return value;
      }

      protected T Get<T>(string path) { object v = GetPropertyValue(path); return v is T ? (T)v : default(T); }

      public override string ToString() { return WsdlTypeName + ":" + Id; }
   }
}
