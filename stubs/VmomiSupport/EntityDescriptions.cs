// Stand-in for the client's cache of the server's event descriptions (VmomiSupport.EntityDescriptions):
// the category of each kind of event, read from the stand-in server's event manager, and the
// categories' labels.
using System;
using System.Linq;
using VirtualInfrastructure;
using Vmomi.Event;

namespace VmomiSupport
{
   public class EntityDescriptions
   {
      private readonly VcService mService;

      public EntityDescriptions(VcService service) { mService = service; }

      /// <summary>The server's description of the event's kind; null when it has none (an EventEx says its own severity).</summary>
      public EventDescription.EventDetail GetEventDescription(Event e)
      {
         EventManager manager = mService.Server.Objects.OfType<EventManager>().FirstOrDefault();
         EventDescription description = manager == null ? null : mService.Server.Read(manager, "description") as EventDescription;
         return description == null ? null : description.DetailOf(e);
      }

      /// <summary>The category the server's label names; null for a label the client does not know.</summary>
      public EventDescription.EventCategory? GetEventCategory(string label)
      {
         EventDescription.EventCategory category;
         if (label != null && Enum.GetNames(typeof(EventDescription.EventCategory)).Contains(label) && Enum.TryParse(label, out category)) {
            return category;
         }
         return null;
      }

      /// <summary>The catalog's text for "eventCategory.NAME" when it has one, else the name capitalised.</summary>
      public string GetLocalizedEventCategoryLabel(EventDescription.EventCategory category)
      {
         string name = category.ToString();
         CatalogManager2 catalog = mService.CatalogManager as CatalogManager2;
         if (catalog != null && catalog.HasKey("eventCategory." + name)) {
            return catalog.LocalizedMessageFor("eventCategory." + name, null);
         }
         return char.ToUpperInvariant(name[0]) + name.Substring(1);
      }
   }
}
