// Stand-in for the client's query-service providers (VmomiSupport.Providers): live sets of the
// entities of some types that a container holds, answered from the stand-in server's model. A
// filter-order provider hands out the entities that pass its filter criteria, sorted; a delta
// provider hands out the set, then what joins and leaves it. Every answer is posted to the
// service's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using EvteTo.VimServices.Search;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using Vmomi;

namespace VmomiSupport.Providers
{
   /// <summary>An entity the provider hands out.</summary>
   public class ObjectView<T> where T : ManagedEntity
   {
      public ObjectView(T entity)
      {
         Entity = entity;
      }

      public T Entity { get; private set; }
   }

   public class ObjectSetEventArgs<V> : EventArgs
   {
      public ObjectSetEventArgs(IEnumerable<V> entities, Exception error)
      {
         Entities = new ImmutableList<V>(entities ?? new V[0]);
         Error = error;
      }

      public ReadOnlyList<V> Entities { get; private set; }
      public Exception Error { get; private set; }
   }

   public class DeltaObjectSetChangeEventArgs<T> : EventArgs
   {
      public DeltaObjectSetChangeEventArgs(IEnumerable<T> added, IEnumerable<T> removed)
      {
         EntitiesAdded = added.ToList();
         EntitiesRemoved = removed.ToList();
      }

      public IList<T> EntitiesAdded { get; private set; }
      public IList<T> EntitiesRemoved { get; private set; }
   }

   public delegate void ObjectSetHandler<V>(ObjectSetEventArgs<V> args);
   public delegate void DeltaObjectSetHandler<T>(DeltaObjectSetChangeEventArgs<T> args);

   /// <summary>What a container holds, as the lists show it: what lies below it and what it runs or uses.</summary>
   internal static class Contents
   {
      private static readonly string[] sRelations = { "vm", "host", "datastore", "network", "resourcePool" };

      public static List<T> Of<T>(ManagedEntity container, Type[] types) where T : ManagedEntity
      {
         InventoryData inventory = container.Service.Inventory;
         HashSet<ManagedEntity> below = new HashSet<ManagedEntity>(Inventory.Utils.AllDescendentsOfType<ManagedEntity>(container));
         HashSet<ManagedEntity> found = new HashSet<ManagedEntity>(below);
         foreach (ManagedEntity e in below.Concat(new[] { container })) {
            foreach (string relation in sRelations) {
               foreach (object item in (container.Service.Server.Read(e, relation) as ArrayObject ?? new ManagedEntityArray())) {
                  ManagedEntity related = item as ManagedEntity ?? (item is Datastore.HostMount ? ((Datastore.HostMount)item).Key : null);
                  if (related != null) {
                     found.Add(related);
                  }
               }
            }
         }
         found.Remove(container);
         return found.Where(e => inventory.Contains(e) && types.Any(t => t.IsInstanceOfType(e))).OfType<T>()
            .OrderBy(e => inventory.GetName(e), StringComparer.CurrentCultureIgnoreCase).ToList();
      }

      /// <summary>The value at a path such as "summary.capacity" or "customValue[3].value"; null when a part is missing.</summary>
      public static object ValueAt(ManagedObject mo, PropertyPath path)
      {
         object value = mo;
         foreach (string part in path.Path.Split('.')) {
            if (value == null) {
               return null;
            }
            int open = part.IndexOf('[');
            string name = open < 0 ? part : part.Substring(0, open);
            value = value is ManagedObject ? ((ManagedObject)value).GetPropertyValue(name) : Member(value, name);
            if (open >= 0 && value is ArrayObject) {
               string key = part.Substring(open + 1, part.Length - open - 2).Trim('"');
               value = ((ArrayObject)value).Cast<object>().FirstOrDefault(item => Convert.ToString(Member(item, "Key")) == key);
            }
         }
         return value;
      }

      private static object Member(object value, string name)
      {
         System.Reflection.PropertyInfo p = value == null ? null : value.GetType().GetProperty(name,
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
         return p == null ? null : p.GetValue(value, null);
      }

      public static string Text(object value)
      {
         if (value is CustomFieldsManager.StringValue) {
            return ((CustomFieldsManager.StringValue)value).Value;
         }
         if (value is ManagedObject) {
            return ((ManagedObject)value).GetPropertyValue("name") as string ?? value.ToString();
         }
         return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? "";
      }
   }

   /// <summary>
   /// The entities of a type in a container that pass the filter criteria (any of them: the text is
   /// in one of the properties), sorted by the ordering criteria. A subscriber gets the set at
   /// once (posted), and again when the model changes, at most once per interval.
   /// </summary>
   public class LiveFilterOrderObjectSetProvider<T> : IDisposable where T : ManagedEntity
   {
      private readonly Service mService;
      private readonly T mContainer;
      private readonly Type mType;
      private readonly int mInterval;
      private readonly List<ObjectSetHandler<ObjectView<T>>> mSubscribers = new List<ObjectSetHandler<ObjectView<T>>>();
      private System.Threading.Timer mTimer;
      private bool mDirty;

      internal LiveFilterOrderObjectSetProvider(Service service, T container, Type type, int interval)
      {
         mService = service;
         mContainer = container;
         mType = type;
         mInterval = interval;
         PropertiesToRetrieve = ImmutableSet<PropertyPath>.Empty;
         FilteringCriteria = ImmutableSet<FilterCriterion>.Empty;
         OrderingCriteria = new OrderingCriteria();
         mService.Server.PropertyChanged += OnPropertyChanged;
         mService.Server.ObjectRemoved += OnObjectRemoved;
      }

      public ReadOnlySet<PropertyPath> PropertiesToRetrieve { get; set; }
      public ReadOnlySet<FilterCriterion> FilteringCriteria { get; set; }
      public OrderingCriteria OrderingCriteria { get; set; }

      public void SubscribeForUpdates(ObjectSetHandler<ObjectView<T>> handler)
      {
         if (!mSubscribers.Contains(handler)) {
            mSubscribers.Add(handler);
         }
         mService.Post(() => Deliver(new[] { handler }));
      }

      public void UnsubscribeFromUpdates(ObjectSetHandler<ObjectView<T>> handler)
      {
         mSubscribers.Remove(handler);
      }

      public void Dispose()
      {
         mSubscribers.Clear();
         mService.Server.PropertyChanged -= OnPropertyChanged;
         mService.Server.ObjectRemoved -= OnObjectRemoved;
         if (mTimer != null) {
            mTimer.Dispose();
            mTimer = null;
         }
      }

      private void Deliver(IEnumerable<ObjectSetHandler<ObjectView<T>>> handlers)
      {
         List<ObjectView<T>> views = null;
         Exception error = null;
         try {
            views = Retrieve();
         } catch (Exception e) {
            error = e;
         }
         foreach (ObjectSetHandler<ObjectView<T>> h in handlers.Where(mSubscribers.Contains).ToList()) {
            h(new ObjectSetEventArgs<ObjectView<T>>(views, error));
         }
      }

      private List<ObjectView<T>> Retrieve()
      {
         if (!mService.Inventory.Contains(mContainer)) {
            throw new Vmomi.Fault.ManagedObjectNotFound("The object has already been deleted or has not been completely created.") {
               Obj = mContainer, Service = mService
            };
         }
         IEnumerable<T> entities = Contents.Of<T>(mContainer, new[] { mType }).Where(Passes);
         List<PropertyPath> order = OrderingCriteria.ApplicableProperties.ToList();
         if (order.Count > 0) {
            Func<T, string> key = e => string.Join("\u0001", order.Select(p => SortText(Contents.ValueAt(e, p))));
            entities = OrderingCriteria.Type == OrderingType.Descending
               ? entities.OrderByDescending(key, StringComparer.CurrentCultureIgnoreCase)
               : entities.OrderBy(key, StringComparer.CurrentCultureIgnoreCase);
         }
         return entities.Select(e => new ObjectView<T>(e)).ToList();
      }

      /// <summary>Numbers sort by value: they are padded to a fixed width.</summary>
      private static string SortText(object value)
      {
         if (value is int || value is long || value is short) {
            return Convert.ToInt64(value).ToString("D20");
         }
         return Contents.Text(value);
      }

      private bool Passes(T entity)
      {
         if (FilteringCriteria.Count == 0) {
            return true;
         }
         foreach (FilterCriterion c in FilteringCriteria) {
            string text = Contents.Text(Contents.ValueAt(entity, c.Property));
            string wanted = c.Value ?? "";
            if (text.IndexOf(wanted, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                wanted.Split(' ').Any(w => w.Length > 0 && string.Equals(w, text, StringComparison.OrdinalIgnoreCase))) {
               return true;
            }
         }
         return false;
      }

      private void OnObjectRemoved(ManagedObject mo) { MarkDirty(); }
      private void OnPropertyChanged(ManagedObject mo, string name) { if (mo is ManagedEntity) MarkDirty(); }

      /// <summary>A change is delivered after the interval; more changes in the meantime join it.</summary>
      private void MarkDirty()
      {
         if (mDirty || mSubscribers.Count == 0) {
            return;
         }
         mDirty = true;
         mTimer = new System.Threading.Timer(delegate {
            mService.Post(delegate {
               mDirty = false;
               Deliver(mSubscribers.ToList());
            });
         }, null, Math.Max(0, mInterval), System.Threading.Timeout.Infinite);
      }
   }

   /// <summary>The entities of some types in a container: first the whole set, then what joins and leaves it.</summary>
   public class PartialUpdatesObjectSetProvider<T> where T : ManagedEntity
   {
      private readonly Service mService;
      private readonly T mContainer;
      private readonly Type[] mTypes;
      private readonly List<DeltaObjectSetHandler<T>> mSubscribers = new List<DeltaObjectSetHandler<T>>();
      private List<T> mKnown;
      private bool mPosted;

      internal PartialUpdatesObjectSetProvider(T container, Type[] types)
      {
         mService = container.Service;
         mContainer = container;
         mTypes = types;
         mKnown = Contents.Of<T>(container, types);
         mService.Server.PropertyChanged += delegate(ManagedObject mo, string name) { Schedule(); };
         mService.Server.ObjectRemoved += delegate(ManagedObject mo) { Schedule(); };
      }

      /// <summary>The subscriber gets the whole set at once (posted), then each change.</summary>
      public void SubscribeForUpdates(DeltaObjectSetHandler<T> handler)
      {
         mSubscribers.Add(handler);
         List<T> all = mKnown.ToList();
         mService.Post(delegate {
            if (mSubscribers.Contains(handler)) {
               handler(new DeltaObjectSetChangeEventArgs<T>(all, new T[0]));
            }
         });
      }

      public void UnsubscribeFromUpdates(DeltaObjectSetHandler<T> handler)
      {
         mSubscribers.Remove(handler);
      }

      private void Schedule()
      {
         if (mPosted || mSubscribers.Count == 0) {
            return;
         }
         mPosted = true;
         mService.Post(delegate {
            mPosted = false;
            List<T> now = mService.Inventory.Contains(mContainer) ? Contents.Of<T>(mContainer, mTypes) : new List<T>();
            List<T> added = now.Where(e => !mKnown.Contains(e)).ToList();
            List<T> removed = mKnown.Where(e => !now.Contains(e)).ToList();
            mKnown = now;
            if (added.Count + removed.Count > 0) {
               foreach (DeltaObjectSetHandler<T> h in mSubscribers.ToList()) {
                  h(new DeltaObjectSetChangeEventArgs<T>(added, removed));
               }
            }
         });
      }
   }

   /// <summary>Makes the providers.</summary>
   public class ObjectSetProvider
   {
      public class LiveObjecSetProviderReturnHandlerArgs<T> : EventArgs where T : ManagedEntity
      {
         public LiveObjecSetProviderReturnHandlerArgs(PartialUpdatesObjectSetProvider<T> provider, Exception error)
         {
            Provider = provider;
            Error = error;
         }

         public PartialUpdatesObjectSetProvider<T> Provider { get; private set; }
         public Exception Error { get; private set; }
      }

      public delegate void LiveObjectSetProviderReturnHandler<T>(LiveObjecSetProviderReturnHandlerArgs<T> args) where T : ManagedEntity;

      public static class Factory
      {
         /// <summary>The stand-in answers the same with or without the server's query service.</summary>
         public static LiveFilterOrderObjectSetProvider<T> NewLiveFilterOrderObjectSetProvider<T>(Service service, bool useQueryService,
                                                                                               T container, Type type, int interval)
            where T : ManagedEntity
         {
            return new LiveFilterOrderObjectSetProvider<T>(service, container, type, interval);
         }

         /// <summary>Makes a delta provider of the container's entities of the types; the handler gets it (or the fault) posted.</summary>
         public static void NewLiveDeltaObjectSetProviderAsync<T>(T container, Type[] types, LiveObjectSetProviderReturnHandler<T> handler)
            where T : ManagedEntity
         {
            if (container == null) {
               throw new ArgumentNullException("container");
            }
            PartialUpdatesObjectSetProvider<T> provider = null;
            Exception error = null;
            if (!container.Service.Inventory.Contains(container)) {
               error = new Vmomi.Fault.ManagedObjectNotFound("The object has already been deleted or has not been completely created.") {
                  Obj = container, Service = container.Service
               };
            } else {
               provider = new PartialUpdatesObjectSetProvider<T>(container, types ?? new Type[0]);
            }
            container.Service.Post(() => handler(new LiveObjecSetProviderReturnHandlerArgs<T>(provider, error)));
         }
      }
   }
}
