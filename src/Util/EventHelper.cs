namespace VpxClientCommon.Util
{
   using System;
   
   using VirtualInfrastructure;
   using VirtualInfrastructure.Utils;

   using VmomiSupport;

   using Vmomi.Event;

   /// <summary>
   /// Static helpers that pick an event's category and work out the entity and name a task should
   /// link to.
   /// </summary>
   public static class EventHelper
   {

      public struct EventCategoryResult
      {
         public Vmomi.Event.EventDescription.EventCategory ID;
         public string Label;
         public EventCategoryResult(Vmomi.Event.EventDescription.EventCategory cat, string label)
         {
            this.ID = cat;
            this.Label = label;
         }
      }

      /// <summary>
      /// Determines the category of an event by defaulting to the server given category,
      /// this is the recommended implementation for determining an event's category.  If
      /// you use the category field of the EventEx event type if one exists, if the
      /// server did not specify the category, of if the specified category is missing
      /// from the server's eventDescriptions then we fallback to using the local
      /// eventDescriptions to determine an event's category.
      /// </summary>
      /// <param name="s">vcservice</param>
      /// <param name="e">The event</param>
      /// <returns>The event category with the associated label, the category will always be returned, but the label may be null of the category wasn't found.</returns>
      public static EventCategoryResult GetEventCategory(VcService s, Vmomi.Event.Event e)
      {
         // A description the server knows about takes priority over the EventEx severity field;
         // the severity is only consulted when the server has no description for this event.
         var eventType = s.EntityDescriptions.GetEventDescription(e);
         string serverCategoryLabel = null;
         EventDescription.EventCategory? category = null;

         //get the category from the server if it's available
         if (eventType != null)
         {
            serverCategoryLabel = eventType.Category;
            // Can yield null when the server label has no matching local category, which then
            // falls through to unknown below.
            category = s.EntityDescriptions.GetEventCategory(serverCategoryLabel); //check that we actually support it
         }
         else if (e is EventEx)
         {
            var eventEx = (EventEx)e;
            string severity = eventEx.Severity;
            try
            {
               if (severity != null)
               {
                  // A severity string that names no enum member throws here, and the catch leaves
                  // the category null so it ends up as unknown.
                  category = (EventDescription.EventCategory)TypeOps.ValueForServiceGivenEnumName(typeof(EventDescription.EventCategory), severity);
               }
            }
            catch
            {
               /* An invalid server-given category label was specified */
               Log.Trace("Invalid server given category: '{0}'", severity);
            }
         }

         // From here on the category always has a value, so the result never carries a null
         // category.
         if (!category.HasValue)
            category = EventDescription.EventCategory.unknown;

         // Only when the server supplied no label is the local localized label used; a server
         // label is kept even if its category mapped to unknown.
         if (serverCategoryLabel == null)
         {
            serverCategoryLabel = s.EntityDescriptions.GetLocalizedEventCategoryLabel(category.Value);
         }

         return new EventCategoryResult(category.Value, serverCategoryLabel);
      }

      /// <summary>
      /// This method will remap a given entity to the desired const(VM2 by default) version.
      /// Where reasonable this function should be used when generating navigation links.
      /// </summary>
      /// <param name="entity">The entity to be remapped.</param>
      /// <returns>The remapped entity, if the entity doesn't need to be remapped it's given back untouched.</returns>
      public static Vmomi.ManagedEntity RemapEntityForLinkDisplay(Vmomi.ManagedEntity entity)
      {
         if (entity == null)
         {
            return null;
         }
         else if (NavViewUtils.IsMasked(entity))
         {
            var serv = entity.Service;
            var parent = serv.Inventory.Topology.ParentOf(entity);
            // When the parent is a datacenter and the inventory holds a single host, the link goes
            // to that host's compute resource instead of the datacenter.
            bool cvc = parent is Vmomi.Datacenter && serv.Inventory.IsSingleHost;
            if(cvc)
            {
               parent = serv.Inventory.ComputeResourceFor[serv.Inventory.SingleHost];
            }

            return parent;
         }
         else
         {
            return entity;
         }
      }

      /// <summary>
      /// Get information about the target of a task.
      /// </summary>
      /// <param name="entity">The TaskInfo object whose target will be gathered.</param>
      /// <param name="entityName">Additional name information about the entity i.e. its user assigned name.</param>
      /// <returns>The managed entity which is the target of the task, may be null.</returns>
      public static Vmomi.ManagedEntity RemapEntityForLinkDisplay(Vmomi.TaskInfo ti, out string entityName)
      {
         // Starts from the task's own entity name, or an empty string, so callers never receive a
         // null name.
         entityName = ti.EntityName != null ? ti.EntityName : String.Empty;
         var serv = ti.Task.Service;

         // The note here is the entity doesn't reference the masked entity
         var ent = RemapEntityForLinkDisplay(ti.Entity);

         // Reference comparison: the name is only looked up again when the entity was actually
         // remapped to a different object.
         if (ent != ti.Entity)
         {
            entityName = serv.Inventory.Topology.NameOf(ent);
         }

         return ent;
      }

      public static String GetTaskDescription(Vmomi.TaskInfo ti)
      {
         VcService s = GetService(ti);
         // Returns null rather than throwing when the service or its descriptions are absent.
         if (s == null || s.EntityDescriptions == null)
         {
            // can be null for eg diagnostic console
            return null;
         }
         try
         {
            string id = ti.DescriptionId;

            // Any failure while resolving the label is traced and reported as a null description.
            return s.TaskMetaData.GetTaskMetaDataLabel(ti.DescriptionId);
         }
         catch (Exception ex)
         {
            s.Log.Trace(ex);
         }

         return null;
      }

      /// <summary>
      /// Returns null for a missing task info, a missing task, or a service that is not a
      /// VcService.
      /// </summary>
      private static VcService GetService(Vmomi.TaskInfo ti)
      {
         if(ti == null)
         {
            return null;
         }

         if(ti.Task == null)
         {
            return null;
         }

         VcService s = ti.Task.Service as VcService;

         return s;
      }

      public struct TaskTargetResult
      {
         public Vmomi.ManagedEntity Entity;
         public String DisplayName;
         public bool EntityExists;
         public TaskTargetResult(bool exists, Vmomi.ManagedEntity entity, String name)
         {
            this.EntityExists = exists;
            this.Entity = entity;
            this.DisplayName = name;
         }
      }

      /// <summary>
      /// Get information about the target of a task.
      /// </summary>
      /// <param name="entity">The task information whose target is being evaluated.</param>
      /// <returns>Information about the target of the task in a struct.</returns>
      public static TaskTargetResult? GetTaskTarget(Vmomi.TaskInfo ti)
      {
         VcService s = GetService(ti);
         if (s == null)
         {
            return null;
         }

         string entityName;
         Vmomi.ManagedEntity entity = RemapEntityForLinkDisplay(ti, out entityName);

         bool entityExists = s.Inventory.Topology.Exists(entity);

         // A non-empty name gets the secondary-VM format applied when the target is a secondary
         // virtual machine.
         if (!String.IsNullOrEmpty(entityName))
         {
            if ((entity is Vmomi.VirtualMachine) && VmHelper.IsSecondaryVm((Vmomi.VirtualMachine)entity))
            {
               entityName = String.Format(VpxClientCommon.VpxClientCommonStrings.EventHelper_SecondaryVm, entityName);
            }
         }
         else if (ti.EntityName != null)
         {
            entityName = ti.EntityName;
         }

         // Every returned name is unescaped, including names taken from the topology.
         entityName = Helper.UnescapeSpecialCharacters(entityName);
         return new TaskTargetResult(entityExists, entity, entityName);
      }
   }
}
