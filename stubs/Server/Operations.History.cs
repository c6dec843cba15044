// The stand-in server's histories: every task it runs (with the TaskEvent that starts the task's
// event chain and the recent-task list), every event its operations log, the history collectors
// that page through the tasks or events that pass a filter, and the list views of the view
// manager. Collectors' pages and the recent tasks are model properties, so their updates flow.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using Vmomi;
using Vmomi.Fault;
using Vmomi.View;
using Ev = Vmomi.Event;

namespace StandInServer
{
   public partial class Server
   {
      private const int DefaultPageSize = 10;
      private const int MaxPageSize = 1000;
      private static readonly TimeSpan RecentTaskTime = TimeSpan.FromMinutes(10);

      /// <summary>A logged event, with the entity chains (entity, parent, ... ) of the entities it named.</summary>
      private class EventRecord
      {
         public Ev.Event Event;
         public List<ManagedEntity[]> Scope;
      }

      /// <summary>A task the server ran, with the chain of its entity when it was queued.</summary>
      private class TaskRecord
      {
         public Task Task;
         public ManagedEntity[] Scope;
         public TaskInfo.State State;
      }

      /// <summary>A history collector's filter, page size and read position.</summary>
      private class CollectorState
      {
         public object Filter;
         public int PageSize = DefaultPageSize;
         public int Position;
      }

      private readonly List<EventRecord> mEvents = new List<EventRecord>();
      private readonly List<TaskRecord> mTasks = new List<TaskRecord>();
      private readonly Dictionary<HistoryCollector, CollectorState> mCollectors = new Dictionary<HistoryCollector, CollectorState>();
      private TaskManager mTaskManager;
      private Ev.EventManager mEventManager;
      private ViewManager mViewManager;
      private int mLastEventKey;

      public TaskManager TaskManager { get { StartHistory(); return mTaskManager; } }
      public Ev.EventManager EventManager { get { StartHistory(); return mEventManager; } }
      public ViewManager ViewManager { get { return mViewManager ?? (mViewManager = Create<ViewManager>("ViewManager")); } }

      /// <summary>Starts keeping the histories: from now on every task's info change is followed; tasks made before are taken in.</summary>
      public void StartHistory()
      {
         if (mTaskManager != null) {
            return;
         }
         mTaskManager = Create<TaskManager>("TaskManager");
         mTaskManager.Properties["recentTask"] = new TaskArray();
         mEventManager = Create<Ev.EventManager>("EventManager");
         mEventManager.Properties["description"] = EventKinds();
         PropertyChanged += OnHistoryChanged;
         foreach (Task task in Objects.OfType<Task>().Where(t => Read(t, "info") is TaskInfo)
                                     .OrderBy(t => ((TaskInfo)Read(t, "info")).QueueTime).ToList()) {
            OnHistoryChanged(task, "info");
         }
      }

      /// <summary>Every kind of event the server logs (each Event class but EventEx), in category info.</summary>
      private static Ev.EventDescription EventKinds()
      {
         Ev.EventDescription.EventDetailArray kinds = new Ev.EventDescription.EventDetailArray();
         foreach (Type t in typeof(Ev.Event).Assembly.GetTypes()
                     .Where(t => typeof(Ev.Event).IsAssignableFrom(t) && !typeof(Ev.EventEx).IsAssignableFrom(t))) {
            kinds.Append(new Ev.EventDescription.EventDetail {
               Key = t.Name, Category = Ev.EventDescription.EventCategory.info.ToString(),
               Description = System.Text.RegularExpressions.Regex.Replace(t.Name, "(?<=[a-z])(?=[A-Z])", " ")
            });
         }
         return new Ev.EventDescription { EventInfo = kinds };
      }

      /// <summary>Runs work as a task of target (see RunTask); work gets the task's event chain.</summary>
      private Task StartTask(ManagedObject target, string method, ManagedEntity entity, Func<int, object> work)
      {
         StartHistory();
         Task task = null;
         task = RunTask(target, method, entity, () => work(((TaskInfo)Read(task, "info")).EventChainId));
         return task;
      }

      #region Tasks

      private void OnHistoryChanged(ManagedObject mo, string name)
      {
         Task task = mo as Task;
         TaskInfo info = task == null || name != "info" ? null : Read(task, "info") as TaskInfo;
         if (info == null) {
            return;
         }
         TaskRecord record = mTasks.FirstOrDefault(r => r.Task == task);
         if (record == null) {
            // The info is new: no client has it yet, so its chain and reason are filled in place.
            record = new TaskRecord { Task = task, Scope = Chain(info.Entity) };
            mTasks.Add(record);
            if (info.Reason == null) {
               info.Reason = new TaskReasonUser { UserName = Environment.UserName };
            }
            // The task's event is the first of its chain, so the chain is named by that event's key.
            info.EventChainId = mLastEventKey + 1;
            LogEvent(new Ev.TaskEvent { Info = (TaskInfo)info.ValueClone() }, info.Entity, 0, "Task: " + info.DescriptionId);
         } else if (record.State != TaskInfo.State.error && info.State_ == TaskInfo.State.error) {
            LogEntityEvent("task.failed", "error", info.Entity, info.EventChainId,
               "Task " + info.DescriptionId + " failed: " + (info.Error == null ? "" : info.Error.Message));
         }
         record.State = info.State_;
         SetIfChanged(mTaskManager, "recentTask", new TaskArray(mTasks.Where(r => IsRecent(r.Task)).Select(r => r.Task)));
         foreach (KeyValuePair<HistoryCollector, CollectorState> c in mCollectors.ToList()) {
            if (c.Key is TaskHistoryCollector) {
               SetIfChanged(c.Key, "latestPage", TaskPage(c.Value));
            }
         }
      }

      private bool IsRecent(Task task)
      {
         TaskInfo info = Read(task, "info") as TaskInfo;
         return info != null && (info.CompleteTime == null || DateTime.Now - info.CompleteTime.Value < RecentTaskTime);
      }

      internal TaskHistoryCollector CreateTaskCollector(TaskManager manager, TaskFilterSpec filter)
      {
         StartHistory();
         TaskHistoryCollector collector = Create<TaskHistoryCollector>();
         CollectorState state = new CollectorState { Filter = filter == null ? new TaskFilterSpec() : (TaskFilterSpec)filter.ValueClone() };
         mCollectors[collector] = state;
         Set(collector, "filter", state.Filter);
         Set(collector, "latestPage", TaskPage(state));
         return collector;
      }

      /// <summary>
      /// Only the filter's entity is applied in this stub. vCenter's task collectors also honour
      /// the spec's time range, task states, user names and other criteria.
      /// </summary>
      private IEnumerable<TaskRecord> TasksPassing(TaskFilterSpec filter)
      {
         return mTasks.Where(r => filter.Entity == null ||
            Passes(new List<ManagedEntity[]> { r.Scope }, filter.Entity.Entity, filter.Entity.Recursion.ToString()));
      }

      private TaskInfoArray TaskPage(CollectorState state)
      {
         TaskRecord[] all = TasksPassing((TaskFilterSpec)state.Filter).ToArray();
         return new TaskInfoArray(all.Skip(Math.Max(0, all.Length - state.PageSize)).Select(r => (TaskInfo)Read(r.Task, "info")));
      }

      #endregion

      #region Events

      /// <summary>
      /// Logs an event about subject (null: about no entity) with its entity arguments, time, user
      /// and message; chain 0 starts a chain of its own. Returns the event's key.
      /// </summary>
      private int LogEvent(Ev.Event ev, ManagedEntity subject, int chain, string message)
      {
         StartHistory();
         ev.Key = ++mLastEventKey;
         ev.ChainId = chain == 0 ? ev.Key : chain;
         ev.CreatedTime = DateTime.Now;
         // The user recorded here is the operating-system account running this process. vCenter
         // records the user of the session that made the call.
         ev.UserName = Environment.UserName;
         ev.FullFormattedMessage = message;
         EventRecord record = new EventRecord { Event = ev, Scope = new List<ManagedEntity[]>() };
         if (subject != null && Contains(subject)) {
            record.Scope.Add(Chain(subject));
            NameArguments(ev, subject, record.Scope);
         }
         mEvents.Add(record);
         foreach (KeyValuePair<HistoryCollector, CollectorState> c in mCollectors.ToList()) {
            if (c.Key is Ev.EventHistoryCollector) {
               SetIfChanged(c.Key, "latestPage", EventPage(c.Value));
            }
         }
         return ev.Key;
      }

      /// <summary>Logs an EventEx of the type id and severity about subject.</summary>
      private void LogEntityEvent(string typeId, string severity, ManagedEntity subject, int chain, string message)
      {
         LogEvent(new Ev.EventEx {
            EventTypeId = typeId, Severity = severity,
            ObjectId = subject == null ? null : subject.Id,
            ObjectType = subject == null ? null : subject.WsdlTypeName,
            ObjectName = subject == null ? null : EntityName(subject)
         }, subject, chain, message);
      }

      /// <summary>Fills in the datacenter, compute resource, host, machine, datastore, network and switch the subject is or lies in.</summary>
      private void NameArguments(Ev.Event ev, ManagedEntity subject, List<ManagedEntity[]> scope)
      {
         HostSystem host = subject as HostSystem ?? (subject is VirtualMachine ? HostOf((VirtualMachine)subject) : null);
         ComputeResource cr = subject as ComputeResource ?? Above<ComputeResource>(host ?? subject);
         Datacenter dc = Above<Datacenter>(subject) ?? subject as Datacenter;
         Vmomi.Dvs.DVPortgroupConfigInfo pgConfig = subject is Vmomi.Dvs.DistributedVirtualPortgroup
            ? Read(subject, "config") as Vmomi.Dvs.DVPortgroupConfigInfo : null;
         DistributedVirtualSwitch dvs = subject as DistributedVirtualSwitch ?? (pgConfig == null ? null : pgConfig.DistributedVirtualSwitch);
         if (dc != null) {
            ev.Datacenter = new Ev.DatacenterEventArgument { Datacenter = dc, Name = EntityName(dc) };
         }
         if (cr != null) {
            ev.ComputeResource = new Ev.ComputeResourceEventArgument { ComputeResource = cr, Name = EntityName(cr) };
         }
         if (host != null) {
            ev.Host = new Ev.HostEventArgument { Host = host, Name = EntityName(host) };
            scope.Add(Chain(host));
         }
         if (subject is VirtualMachine) {
            ev.Vm = new Ev.VmEventArgument { Vm = (VirtualMachine)subject, Name = EntityName(subject) };
         }
         if (subject is Datastore) {
            ev.Ds = new Ev.DatastoreEventArgument { Datastore = (Datastore)subject, Name = EntityName(subject) };
         }
         if (subject is Network) {
            ev.Net = new Ev.NetworkEventArgument { Network = (Network)subject, Name = EntityName(subject) };
         }
         if (dvs != null) {
            ev.Dvs = new Ev.DvsEventArgument { Dvs = dvs, Name = EntityName(dvs) };
            scope.Add(Chain(dvs));
         }
      }

      internal Ev.EventHistoryCollector CreateEventCollector(Ev.EventManager manager, Ev.EventFilterSpec filter)
      {
         StartHistory();
         Ev.EventHistoryCollector collector = Create<Ev.EventHistoryCollector>();
         CollectorState state = new CollectorState { Filter = filter == null ? new Ev.EventFilterSpec() : (Ev.EventFilterSpec)filter.ValueClone() };
         mCollectors[collector] = state;
         Set(collector, "filter", state.Filter);
         Set(collector, "latestPage", EventPage(state));
         return collector;
      }

      /// <summary>
      /// Only the filter's chain id and entity count in this stub. vCenter also applies the spec's
      /// time range, user names, categories, event types and other criteria.
      /// </summary>
      private IEnumerable<Ev.Event> EventsPassing(Ev.EventFilterSpec filter)
      {
         return mEvents.Where(r => (filter.EventChainId == null || r.Event.ChainId == filter.EventChainId.Value) &&
                                   (filter.Entity == null || Passes(r.Scope, filter.Entity.Entity, filter.Entity.Recursion.ToString())))
                       .Select(r => r.Event);
      }

      private Ev.EventArray EventPage(CollectorState state)
      {
         Ev.Event[] all = EventsPassing((Ev.EventFilterSpec)state.Filter).ToArray();
         return new Ev.EventArray(all.Skip(Math.Max(0, all.Length - state.PageSize)));
      }

      internal Ev.EventArray ReadNextEvents(Ev.EventHistoryCollector collector, int maxCount)
      {
         CollectorState state = StateOf(collector, "ReadNext");
         if (maxCount < 0) {
            throw Stamped(new InvalidArgument("maxCount must not be negative.") { InvalidProperty = "maxCount" }, collector, "ReadNext");
         }
         Ev.Event[] read = EventsPassing((Ev.EventFilterSpec)state.Filter).Skip(state.Position).Take(maxCount).ToArray();
         state.Position += read.Length;
         return new Ev.EventArray(read);
      }

      #endregion

      #region Collectors

      internal void SetLatestPageSize(HistoryCollector collector, int maxCount)
      {
         CollectorState state = StateOf(collector, "SetLatestPageSize");
         if (maxCount < 0 || maxCount > MaxPageSize) {
            throw new InvalidArgument("The page size must be 0 to " + MaxPageSize + ".") { InvalidProperty = "maxCount" };
         }
         state.PageSize = maxCount;
         if (collector is TaskHistoryCollector) {
            SetIfChanged(collector, "latestPage", TaskPage(state));
         } else {
            SetIfChanged(collector, "latestPage", EventPage(state));
         }
      }

      internal void RemoveCollector(HistoryCollector collector)
      {
         StateOf(collector, "Remove");
         mCollectors.Remove(collector);
         Remove(collector);
      }

      private CollectorState StateOf(HistoryCollector collector, string method)
      {
         CollectorState state;
         if (!Contains(collector) || !mCollectors.TryGetValue(collector, out state)) {
            throw Stamped(new ManagedObjectNotFound("The collector " + collector + " has been removed.") { Obj = collector }, collector, method);
         }
         return state;
      }

      /// <summary>
      /// Whether an item about these entity chains passes an entity filter: self, the entity is
      /// named; children, the entity or one of its children is; all, anything at or below it is.
      /// </summary>
      private static bool Passes(List<ManagedEntity[]> scope, ManagedEntity entity, string recursion)
      {
         int depth = recursion == "self" ? 1 : recursion == "children" ? 2 : int.MaxValue;
         return entity == null || scope.Any(chain => chain.Take(depth).Contains(entity));
      }

      /// <summary>The entity and the entities above it, nearest first.</summary>
      private ManagedEntity[] Chain(ManagedEntity e)
      {
         List<ManagedEntity> chain = new List<ManagedEntity>();
         for (int depth = 0; e != null && depth < 1000; depth++) {
            chain.Add(e);
            e = Read(e, "parent") as ManagedEntity;
         }
         return chain.ToArray();
      }

      private T Above<T>(ManagedEntity e) where T : ManagedEntity
      {
         ManagedEntity[] chain = e == null ? new ManagedEntity[0] : Chain(e);
         return chain.Skip(1).OfType<T>().FirstOrDefault();
      }

      private void SetIfChanged(ManagedObject mo, string name, object value)
      {
         if (!DataObject.Equivalent(Read(mo, name), value)) {
            Set(mo, name, value);
         }
      }

      #endregion

      #region List views

      internal ListView CreateListView(ViewManager manager, ManagedObjectArray obj)
      {
         ListView view = Create<ListView>();
         Set(view, "view", new ManagedObjectArray(Known(obj)));
         return view;
      }

      internal ManagedObjectArray ResetListView(ListView view, ManagedObjectArray obj)
      {
         DemandView(view, "ResetListView");
         Set(view, "view", new ManagedObjectArray(Known(obj)));
         return Unknown(obj);
      }

      internal ManagedObjectArray ModifyListView(ListView view, ManagedObjectArray add, ManagedObjectArray remove)
      {
         DemandView(view, "ModifyListView");
         List<ManagedObject> now = ((ManagedObjectArray)Read(view, "view")).ToList();
         now.RemoveAll(mo => remove != null && remove.Contains(mo));
         now.AddRange(Known(add).Where(mo => !now.Contains(mo)));
         Set(view, "view", new ManagedObjectArray(now));
         return Unknown(add);
      }

      internal void DestroyView(View view)
      {
         DemandView(view, "DestroyView");
         Remove(view);
      }

      private void DemandView(View view, string method)
      {
         if (!Contains(view)) {
            throw Stamped(new ManagedObjectNotFound("The view " + view + " has been destroyed.") { Obj = view }, view, method);
         }
      }

      private IEnumerable<ManagedObject> Known(ManagedObjectArray obj)
      {
         return obj == null ? new ManagedObject[0] : obj.Where(mo => mo != null && Contains(mo)).Distinct().ToArray();
      }

      private ManagedObjectArray Unknown(ManagedObjectArray obj)
      {
         return new ManagedObjectArray(obj == null ? new ManagedObject[0] : obj.Where(mo => mo != null && !Contains(mo)).ToArray());
      }

      #endregion
   }
}
