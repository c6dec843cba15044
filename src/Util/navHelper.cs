/*
 * Turns client URLs and moref strings into inventory objects and navigation, and converts between
 * inventory objects and plugin-facing object references. NavigateUsingVpxUrl parses the URL and
 * resolves its moref through ToManagedObject. That lookup finds the server by UUID and swaps a
 * host outside a cluster for its compute resource. Navigation then goes either to the named view
 * or to the object itself. ConstructNewVimContext builds a plugin context from an existing one
 * plus the navigation target.
 */
using System;
using System.Collections.Generic;

using VirtualInfrastructure.Utils;
using VirtualInfrastructure.Utils.ClientHub;
using VirtualInfrastructure;
using VmomiSupport;
using EvteTo.CustomControls;

using VpxClient.Common;
namespace VpxClientCommon.Util
{
   public static class NavHelper
   {
      public static void NavigateUsingVpxUrl( string url )
      {
         if ( string.IsNullOrEmpty( url ) ) return;


         VpxClientUrl vpxUrl = new VpxClientUrl(url);

         string mor    = vpxUrl.Mor;
         string viewID = vpxUrl.QueryString["view"];

         ManagedObject target = ToManagedObject(mor);

         // A missing or unknown view name falls back to plain navigation; only a non-empty unknown
         // name triggers the debug assert.
         ViewID? id = GetViClientViewId(viewID);
         if (!id.HasValue)
         {
            if(!string.IsNullOrEmpty(viewID))
            {
               VpxDebug.Assert(false, "Navigating to an unknown view: " + viewID);
            }
            Globals.TheApp.NavigateTo(target);


         }
         else
         {
            Globals.TheApp.NavigateTo(target, id.Value);
         }
      }

      public static  ManagedObject ContainedHostIfNonClusterCompRes(ManagedObject entity)
      {
         if (entity is Vmomi.HostSystem)
         {
            Vmomi.HostSystem host = entity as Vmomi.HostSystem;
            // A host in a cluster stays the target; otherwise the compute resource that holds it
            // is returned instead.
            Vmomi.ComputeResource compRes = host.Service.Inventory.ComputeResourceFor[host];
            if (!(compRes is Vmomi.ClusterComputeResource))
            {
               entity = compRes; // Stand-Alone Hosts are treated the same as ComputeResources... 
            }
         }
         return entity;
      }

      public static  ManagedObject ToManagedObject(string moref)
      {
         VpxDebug.Assert(moref != "", "empty moref returned");
         GuidInfo mor;
         // A string that does not parse returns null without any server lookup.
         if (GuidInfo.Parse(moref, out mor) == false) return null;

         Service service = ServiceManager.ServiceByUuid(mor.ServerUuid);
         if(service == null)
         {
            // A parsed moref whose server UUID has no matching service raises an error instead of
            // returning null.
            throw new VirtualInfrastructure.Exceptions.ServerNotFoundError(VpxClientCommonStrings.NavigationError_ServerNotFound);
         }

         ManagedObject target = service.ManagedObjects[moref];
         target = ContainedHostIfNonClusterCompRes(target);
         return target;
      }



      public static EvteTo.Vim.Ui.Framework.VimContext ConstructNewVimContext(EvteTo.Vim.Ui.Framework.VimContext sourceContext,
                                                                              object moref, List<KeyValuePair<string, object>> properties)
      {
         // Returns null when either input is missing, or when the target is neither an inventory
         // object nor a plugin reference.
         if (moref == null) return null;
         if (sourceContext == null) return null;
         
         ManagedObject entity = moref as ManagedObject;
         EvteTo.VIClient.Plugins2.ManagedObjectReference entity2 = moref as EvteTo.VIClient.Plugins2.ManagedObjectReference;
         
         if (entity2 == null && entity == null) return null;

         try
         {
            EvteTo.Vim.Ui.Framework.VimContextImpl newcontext = new EvteTo.Vim.Ui.Framework.VimContextImpl();
            EvteTo.Vim.Ui.Framework.DynamicPropertySetImpl newdata = newcontext.Data as EvteTo.Vim.Ui.Framework.DynamicPropertySetImpl;
            newcontext.Service = sourceContext.Service;
            newcontext.Manager = sourceContext.Manager;
            
            foreach (KeyValuePair<string, object> pr in sourceContext.Data)
            {
               // By operator precedence, an entry is copied when its value is not an object
               // reference or its key is non-empty. Only unnamed object references are dropped, so
               // the new target is the sole unnamed one.
               if (!(pr.Value is ManagedObject) && !(pr.Value is EvteTo.VIClient.Plugins2.ManagedObjectReference) ||
                   (pr.Key != string.Empty))
                  newdata.AddProperty(pr.Value, pr.Key);
            }

            // add the properties if any provided by the caller.
            if (properties != null)
            {
               foreach (KeyValuePair<string, object> pr in properties)
               {
                  // Caller properties are added after the copied ones.
                  newdata.AddProperty(pr.Value, pr.Key);
               }
            }

            // finally add the moref tht triggered the navigation.
            // backcompat - plugins by default require the property to
            // be named moref to be considered a moref.
            newdata.AddProperty(moref);

            return newcontext;
         }
         catch (Exception excp)
         {
            // Any error while building the context is shown to the user, and the method returns
            // null.
            Dialogs.ShowException(excp);
            return null;
         }
      }

      public static ViewID? GetViClientViewId(string key)
      {
         if (string.IsNullOrEmpty(key))
            return null;

         // Enum.Parse is told to ignore case, so a key differing only in letter case still
         // matches. Unmatched text throws, and the catch below turns that into null.
         try
         {
            // attempt to convert it to the client storedView ID.
            return (ViewID)Enum.Parse(typeof(ViewID), key, true);
         }
         catch
         {
         }

         return null;
      }


      /// <summary>
      /// Plugin-facing reference that holds the id, server UUID and type name read at creation. The
      /// factory methods return null for a null object or for GuidInfo.INVALID.
      /// </summary>
      private class MORImpl : EvteTo.VIClient.Plugins2.ManagedObjectReference
      {
        
         private MORImpl(ManagedObject mo)
         {
            _id = mo.Id;
            _serverUuid = mo.ServerUuid;
            _wsdlTypeName = mo.WsdlTypeName;
         }

         private MORImpl(GuidInfo mor)
         {
            _id = mor.Id;
            _serverUuid = mor.ServerUuid;
            _wsdlTypeName = mor.WsdlTypeName;
         }

         public static EvteTo.VIClient.Plugins2.ManagedObjectReference CreateInstance(ManagedObject mo)
         {
            if (mo == null)
               return null;

            return new MORImpl(mo);
         }

         public static EvteTo.VIClient.Plugins2.ManagedObjectReference CreateInstance(GuidInfo mor)
         {
            if (GuidInfo.INVALID.Equals(mor))
               return null;

            return new MORImpl(mor);
         }

         public string Id
         {
            get { return _id; }
         }

         public string ServerUuid
         {
            get { return _serverUuid; }
         }

         public string WsdlTypeName
         {
            get { return _wsdlTypeName;  }
         }

         private string _id;
         private string _serverUuid;
         private string _wsdlTypeName;
 

      }

      public static EvteTo.VIClient.Plugins2.ManagedObjectReference ToManagedObjectReference(ManagedObject mo)
      {
         return MORImpl.CreateInstance(mo);
      }

      public static EvteTo.VIClient.Plugins2.ManagedObjectReference ToManagedObjectReference(string moref)
      {
         GuidInfo guidInfo;
         if (!GuidInfo.Parse(moref, out guidInfo))
            return null;

         return MORImpl.CreateInstance(guidInfo);
      }

      public static bool Equals(EvteTo.VIClient.Plugins2.ManagedObjectReference lhs, EvteTo.VIClient.Plugins2.ManagedObjectReference rhs)
      {
         // Compares field by field, so two separate wrappers of the same object are equal; both
         // arguments must be non-null.
         return lhs.ServerUuid == rhs.ServerUuid &&
                lhs.WsdlTypeName == rhs.WsdlTypeName &&
                lhs.Id == rhs.Id;
      }

   }
}
