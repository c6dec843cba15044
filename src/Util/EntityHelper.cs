/*
 * Turns a managed entity into a display name and a localized type label, and checks entity tags.
 * The entity is first swapped for the object users see in the inventory: a folder directly under a
 * datacenter becomes that datacenter, and a resource pool directly under a compute resource
 * becomes the compute resource. Name and parent come from the inventory topology reached through
 * the entity's service, and tags come from the service's tags manager. When any link of that chain
 * is null, the helpers return empty text, null or false instead of throwing.
 */
using System;
using System.Diagnostics;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Fault;
using VmomiSupport;
using VmomiSupport.Inventory;

namespace VpxClientCommon.Util
{
   /// <summary>
   /// Helper Class for managed entity.  Most methods have different names than Get/TryGet.
   /// TryGet should return true if a value could be computed.
   /// Get should return null if a value was not computed.
   /// HasX should return true if something exists otherwise false...
   /// </summary>
   public class EntityHelper
   {
      #region TAG_KEYS
      /// <summary>
      /// Tag keys are compared case-insensitively by IsTagPresent.
      /// </summary>
      public const string SVA_MANAGED_ENTITY_TAG =
         "system/com.evteto.vim.sva";
      public const string SVIOBJECT_TAG =
         "system/com.evteto.vim.svimanagedobject";
      #endregion TAG_KEYS

      /// <summary>
      /// Determine if a certain tag exists
      /// </summary>
      /// <param name="tags"></param>
      /// <param name="tagKey"></param>
      /// <returns></returns>
      /// <remarks>Do not use equal of "sva"</remarks>
      public static bool IsTagPresent( Vmomi.TagArray tags, string tagKey )
      {
         // A null tag array means no tags, so the result is false rather than an exception.
         if( tags == null )
         {
            return false;
         }
         foreach( Vmomi.Tag tag in tags )
         {
            // string.Compare with ignoreCase true lets keys that differ only in letter case still
            // match; the first match ends the scan.
            if( string.Compare( tag.Key, tagKey, true ) == 0 )
            {
               return true;
            }
         }
         return false;
      }


      /// <summary>
      /// Determine if a managed entity is a SvaEntity
      /// </summary>
      /// <param name="entity">The managed entity</param>
      /// <returns>true if it is an SVA entity</returns>
      public static bool IsSvaEntity(Vmomi.ManagedEntity entity)
      {
         // The tags manager is null for a null entity or for one without a service, and that makes
         // the answer false.
         ManagedEntityTagsManager tagsManager = TryGetTagsManager(entity);
         if (tagsManager != null)
         {
            var tags = tagsManager.TagsFor(entity);
            return IsTagPresent(tags, SVA_MANAGED_ENTITY_TAG);
         }
         return false;
      }


      public static void GetEntityText(
         Vmomi.ManagedEntity entity1, out string name, out string type)
      {
         // Name and type describe the visible entity; for example, a folder under a datacenter
         // reports the datacenter's name and the Datacenter label.
         Vmomi.ManagedEntity entity = GetVisibleEntity(entity1);

         // default
         name = string.Empty;
         // Both outputs start empty, so a null entity still leaves them assigned.
         type = string.Empty;

         if (entity != null)
         {
            name = GetEntityName(entity);
            type = GetEntityType(entity);
         }
      }

      private static string GetEntityType(Vmomi.ManagedEntity entity)
      {
         string type;
         // This is an exact runtime type comparison, not "is", so a subclass of a listed type
         // matches none of the branches.
         var entityType = entity.GetType();
         if (entityType == typeof(Vmomi.ClusterComputeResource))
         {
            type = Strings.Cluster;
         }
         else if (entityType == typeof(Vmomi.ComputeResource))
         {
            // A ComputeResource and a HostSystem share the Host label.
            type = Strings.Host;
         }
         else if (entityType == typeof(Vmomi.Datacenter))
         {
            type = Strings.Datacenter;
         }
         else if (entityType == typeof(Vmomi.Datastore))
         {
            type = Strings.Datastore;
         }
         else if (entityType == typeof(Vmomi.StoragePod))
         {
            type = Strings.StoragePod;
         }
         else if (entityType == typeof(Vmomi.DistributedVirtualSwitch))
         {
            type = Strings.DistributedVirtualSwitch;
         }
         else if (entityType == typeof(Vmomi.Dvs.DistributedVirtualPortgroup))
         {
            type = Strings.DistributedVirtualPortgroup;
         }
         else if (entityType == typeof(Vmomi.Folder))
         {
            type = Strings.Folder;
         }
         else if (entityType == typeof(Vmomi.HostSystem))
         {
            type = Strings.Host;
         }
         else if (entityType == typeof(Vmomi.Network))
         {
            type = Strings.Network;
         }
         else if (entityType == typeof(Vmomi.ResourcePool))
         {
            type = Strings.ResourcePool;
         }
         else if (entityType == typeof(Vmomi.VirtualMachine))
         {
            type = Strings.VirtualMachine;
         }
         else if (entityType == typeof(Vmomi.VirtualApp))
         {
            type = Strings.VirtualApp;
         }
         else if (entityType == typeof(Vmomi.Dvs.EvtetoDistributedVirtualSwitch))
         {
            type = Strings.EvtetoDistributedVirtualSwitch;
         }
         else
         {
            type = String.Empty;
            // Unknown types fail the assertion in debug builds and give an empty label in release
            // builds.
            Debug.Assert(false);
         }

         return type;
      }

      private static string GetEntityName(Vmomi.ManagedEntity entity)
      {

         string result = string.Empty;
         if (entity != null)
         {
            Topology topology = TryGetTopology(entity);
            if (topology != null)
            {
               try
               {
                  // NameOf failures are logged and the name stays empty, so the display call does
                  // not throw for a bad name.
                  result = topology.NameOf(entity);
               }
               catch (Exception e)
               {
                  Log(e);
               }
            }
         }
         return result;
      }

      private static Vmomi.ManagedEntity GetVisibleEntity(
         Vmomi.ManagedEntity entity)
      {
         Vmomi.ManagedEntity visibleEntity = entity;
         // Only a folder whose parent is a datacenter is replaced; other folders remain
         // themselves.
         if (entity is Vmomi.Folder)
         {
            Vmomi.ManagedEntity parent = TryGetParent(entity);
            if (parent is Vmomi.Datacenter)
            {
               visibleEntity = parent;
            }
         }
         // A pool nested under another pool remains itself, while a pool directly under a compute
         // resource is shown as that compute resource.
         if (entity is Vmomi.ResourcePool)
         {
            Vmomi.ManagedEntity parent = TryGetParent(entity);
            if (parent != null)
            {
               if (parent is Vmomi.ComputeResource)
               {
                  visibleEntity = parent;
               }
            }
         }
         return visibleEntity;
      }

      /// <summary>
      /// Returns null when the entity is null or its service has no inventory topology; otherwise
      /// the topology decides the parent.
      /// </summary>
      private static Vmomi.ManagedEntity TryGetParent(
         Vmomi.ManagedEntity entity)
      {
         if (entity == null)
         {
            return null;
         }
         Vmomi.ManagedEntity parent;
         Topology topology = TryGetTopology(entity);
         if (topology != null)
         {
            parent = topology.ParentOf(entity);
         }
         else
         {
            parent = null;
         }
         return parent;
      }

      /// <summary>
      /// Walks from the entity to its Service, Inventory and Topology, returning null at the first
      /// missing link.
      /// </summary>
      private static Topology TryGetTopology(Vmomi.ManagedEntity entity)
      {
         if (entity != null)
         {
            VmomiSupport.Service service = entity.Service;
            if (service != null)
            {
               InventoryData inventory = service.Inventory;
               if (inventory != null)
               {
                  return inventory.Topology;
               }
            }
         }
         return null;
      }

      private static ManagedEntityTagsManager
         TryGetTagsManager(Vmomi.ManagedEntity entity)
      {
         ManagedEntityTagsManager tagsManager = null;
         if (entity != null && entity.Service != null)
         {
            tagsManager = entity.Service.ManagedEntityTagsManager;
         }
         return tagsManager;
      }

      /// <summary>
      /// Logs the exception through the shared trace log.
      /// </summary>
      private static void Log(Exception exception)
      {
         VirtualInfrastructure.Utils.Log.Trace(exception);
      }
   }
}
