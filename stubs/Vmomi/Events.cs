// Stand-in for the server's event history (Vmomi.Event): the events the stand-in server logs for
// each operation and task (stubs/Server/Operations.History.cs), the entities they name, the
// category of each kind of event, and the collectors that page through them.
using System;
using System.Linq;
using VirtualInfrastructure;

namespace Vmomi.Event
{
   /// <summary>An entity an event names, with its name when the event was logged.</summary>
   public class EntityEventArgument : DataObject
   {
      public string Name { get; set; }
   }

   public class DatacenterEventArgument : EntityEventArgument
   {
      public Datacenter Datacenter { get; set; }
   }

   public class ComputeResourceEventArgument : EntityEventArgument
   {
      public ComputeResource ComputeResource { get; set; }
   }

   public class HostEventArgument : EntityEventArgument
   {
      public HostSystem Host { get; set; }
   }

   public class VmEventArgument : EntityEventArgument
   {
      public VirtualMachine Vm { get; set; }
   }

   public class DatastoreEventArgument : EntityEventArgument
   {
      public Datastore Datastore { get; set; }
   }

   public class NetworkEventArgument : EntityEventArgument
   {
      public Network Network { get; set; }
   }

   public class DvsEventArgument : EntityEventArgument
   {
      public DistributedVirtualSwitch Dvs { get; set; }
   }

   /// <summary>Something that happened on the server; events of one operation share a chain id.</summary>
   public class Event : DataObject
   {
      public int Key { get; set; }
      public int ChainId { get; set; }
      public DateTime CreatedTime { get; set; }
      public string UserName { get; set; }
      public DatacenterEventArgument Datacenter { get; set; }
      public ComputeResourceEventArgument ComputeResource { get; set; }
      public HostEventArgument Host { get; set; }
      public VmEventArgument Vm { get; set; }
      public DatastoreEventArgument Ds { get; set; }
      public NetworkEventArgument Net { get; set; }
      public DvsEventArgument Dvs { get; set; }
      public string FullFormattedMessage { get; set; }
      public string ChangeTag { get; set; }
   }

   public class EventArray : ArrayObject<Event>
   {
      public EventArray() { }
      public EventArray(System.Collections.Generic.IEnumerable<Event> items) : base(items) { }
   }

   /// <summary>A task was started; Info is the task's info at that time.</summary>
   public class TaskEvent : Event
   {
      public TaskInfo Info { get; set; }
   }

   public class VmEvent : Event
   {
      public bool Template { get; set; }
   }

   public class VmPoweredOnEvent : VmEvent { }
   public class VmPoweredOffEvent : VmEvent { }
   public class VmRemovedEvent : VmEvent { }

   public class VmRenamedEvent : VmEvent
   {
      public string OldName { get; set; }
      public string NewName { get; set; }
   }

   public class GeneralEvent : Event
   {
      public string Message { get; set; }
   }

   /// <summary>An event an extension logged about one of its objects.</summary>
   public class ExtendedEvent : GeneralEvent
   {
      public ManagedObject ManagedObject { get; set; }
   }

   /// <summary>An event of a kind named by its type id, with its own severity ("info", "warning", "error", "user").</summary>
   public class EventEx : Event
   {
      public string EventTypeId { get; set; }
      public string Severity { get; set; }
      public string ObjectId { get; set; }
      public string ObjectType { get; set; }
      public string ObjectName { get; set; }
   }

   /// <summary>The kinds of events the server logs, each with its category.</summary>
   public class EventDescription : DataObject
   {
      public enum EventCategory { info, warning, error, user, unknown }

      public class EventDetail : DataObject
      {
         /// <summary>The event's type name, e.g. "VmPoweredOnEvent".</summary>
         public string Key { get; set; }
         /// <summary>The EventCategory's name.</summary>
         public string Category { get; set; }
         public string Description { get; set; }
      }

      public class EventDetailArray : ArrayObject<EventDetail>
      {
         public EventDetailArray() { }
      }

      public EventDetailArray EventInfo { get; set; }

      /// <summary>The detail of the event's kind; null for an EventEx, whose severity says its category.</summary>
      public EventDetail DetailOf(Event e)
      {
         if (e == null || e is EventEx || EventInfo == null) {
            return null;
         }
         return EventInfo.FirstOrDefault(d => d.Key == e.GetType().Name);
      }
   }

   /// <summary>Which events a collector holds; unset parts do not filter.</summary>
   public class EventFilterSpec : DataObject
   {
      public enum RecursionOption { self, children, all }

      /// <summary>Events naming the entity, or with Recursion its children or everything below it.</summary>
      public class ByEntity : DataObject
      {
         public ManagedEntity Entity { get; set; }
         public RecursionOption Recursion { get; set; }
      }

      public ByEntity Entity { get; set; }
      public int? EventChainId { get; set; }
   }

   /// <summary>The server's event history (property "description": the kinds of events).</summary>
   public class EventManager : ManagedObject
   {
      public EventHistoryCollector CreateCollector(EventFilterSpec filter)
      {
         return Service.Server.CreateEventCollector(this, filter);
      }

      public MethodInvocation CreateCollector(EventFilterSpec filter, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "CreateCollector", new object[] { filter }, handler,
            () => Service.Server.CreateEventCollector(this, filter));
      }
   }

   /// <summary>The events that pass a filter, oldest first (property "latestPage": the newest page of them).</summary>
   public class EventHistoryCollector : HistoryCollector
   {
      /// <summary>Up to maxCount events after the collector's position, which then moves past them.</summary>
      public EventArray ReadNext(int maxCount) { return Service.Server.ReadNextEvents(this, maxCount); }
   }
}
