// Stand-in for the client runtime's update machinery (VirtualInfrastructure.UpdatesManager):
// property-collector filters on the stand-in server. A filter first reports every object it
// reaches as "enter", then "modify" when a watched property changes and "enter"/"leave" when an
// object comes into or goes out of its reach. A filter that asks for partial updates gets a changed
// array of keyed elements (alarm states) as the elements removed, added and changed, each under
// its path with the element's key. Every callback is posted to the service's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Vmomi;
using Vmomi.Core;

namespace VirtualInfrastructure
{
   public delegate void FilterUpdateHandler(PropertyCollector.FilterUpdateArray updates);
   public delegate void FilterCreationHandler(CreateFilterArgs args);

   public class CreateFilterArgs
   {
      public Exception Error { get; set; }
   }

   public class UpdatesManager
   {
      private class Filter
      {
         public PropertyCollector.FilterSpec Spec;
         public FilterUpdateHandler Handler;
         public bool Partial;
         public List<ManagedObject> Reached = new List<ManagedObject>();
         /// <summary>The arrays last sent, by object and path, for partial updates.</summary>
         public Dictionary<string, ArrayObject> Sent = new Dictionary<string, ArrayObject>();
      }

      private readonly VmomiSupport.Service mService;
      private readonly List<Filter> mFilters = new List<Filter>();

      public UpdatesManager(VmomiSupport.Service service)
      {
         mService = service;
         Enabled = true;
         service.Server.PropertyChanged += OnPropertyChanged;
      }

      public bool Enabled { get; set; }
      public PropertyCollector PropertyCollector { get { return mService.Server.PropertyCollector; } }

      public void CreateFilter(FilterCreationHandler onCreated, PropertyCollector.FilterSpec spec,
                               bool partialUpdates, FilterUpdateHandler onUpdates)
      {
         Filter filter = new Filter { Spec = spec, Handler = onUpdates, Partial = partialUpdates };
         Exception error = null;
         PropertyCollector.ObjectUpdateArray enter = new PropertyCollector.ObjectUpdateArray();
         try {
            filter.Reached = PropertyCollector.Select(spec);
            foreach (ManagedObject mo in filter.Reached) {
               AppendUpdate(enter, mo, PropertyCollector.ObjectUpdate.Kind.enter, filter, null);
            }
            mFilters.Add(filter);
         } catch (Exception e) {
            error = e;
         }
         if (onCreated != null) {
            mService.Post(() => onCreated(new CreateFilterArgs { Error = error }));
         }
         if (error == null) {
            Deliver(filter, enter);
         }
      }

      /// <summary>Drops every filter whose updates go to the handler.</summary>
      public void RemoveAssociatedFilters(FilterUpdateHandler handler)
      {
         mFilters.RemoveAll(f => f.Handler == handler);
      }

      private void OnPropertyChanged(ManagedObject changed, string name)
      {
         foreach (Filter filter in mFilters.ToArray()) {
            PropertyCollector.ObjectUpdateArray updates = new PropertyCollector.ObjectUpdateArray();
            List<ManagedObject> reached = PropertyCollector.Select(filter.Spec);
            foreach (ManagedObject mo in filter.Reached.Where(o => !reached.Contains(o))) {
               AppendUpdate(updates, mo, PropertyCollector.ObjectUpdate.Kind.leave, null, null);
               foreach (string key in filter.Sent.Keys.Where(k => k.StartsWith(mo.Id + "|")).ToList()) {
                  filter.Sent.Remove(key);
               }
            }
            foreach (ManagedObject mo in reached.Where(o => !filter.Reached.Contains(o))) {
               AppendUpdate(updates, mo, PropertyCollector.ObjectUpdate.Kind.enter, filter, null);
            }
            if (filter.Reached.Contains(changed) && reached.Contains(changed)) {
               AppendUpdate(updates, changed, PropertyCollector.ObjectUpdate.Kind.modify, filter, name);
            }
            filter.Reached = reached;
            Deliver(filter, updates);
         }
      }

      /// <summary>Adds the object's update; a modify only when a watched path starts at the changed property.</summary>
      private static void AppendUpdate(PropertyCollector.ObjectUpdateArray updates, ManagedObject mo,
                                       PropertyCollector.ObjectUpdate.Kind kind,
                                       Filter filter, string changedProperty)
      {
         PropertyCollector.ChangeArray changes = new PropertyCollector.ChangeArray();
         if (filter != null) {
            PropertyCollector.ObjectContent content = PropertyCollector.Contents(mo, filter.Spec.PropSet);
            if (content == null) {
               return;
            }
            foreach (DynamicProperty dp in content.PropSet) {
               if (changedProperty == null || dp.Name.Path == changedProperty ||
                   dp.Name.Path.StartsWith(changedProperty + ".")) {
                  if (!filter.Partial || !AppendElementChanges(changes, filter, mo, dp)) {
                     changes.Append(new PropertyCollector.Change {
                        Name = dp.Name, Op_ = PropertyCollector.Change.Op.assign, Val = dp.Val });
                  }
               }
            }
            if (kind == PropertyCollector.ObjectUpdate.Kind.modify && changes.Count == 0) {
               return;
            }
         }
         updates.Append(new PropertyCollector.ObjectUpdate { Kind_ = kind, Obj = mo, ChangeSet = changes });
      }

      /// <summary>
      /// Sends a keyed array that was sent before as its changed elements; false when the value
      /// is no such array or was not sent yet (it then goes whole).
      /// </summary>
      private static bool AppendElementChanges(PropertyCollector.ChangeArray changes, Filter filter, ManagedObject mo, DynamicProperty dp)
      {
         string sentKey = mo.Id + "|" + dp.Name.Path;
         ArrayObject now = dp.Val as ArrayObject;
         ArrayObject before;
         filter.Sent.TryGetValue(sentKey, out before);
         if (now == null || now.ElementType.GetProperty("Key") == null) {
            return false;
         }
         filter.Sent[sentKey] = (ArrayObject)now.ValueClone();
         if (before == null) {
            return false;
         }
         Func<object, string> key = e => Convert.ToString(e.GetType().GetProperty("Key").GetValue(e, null));
         Dictionary<string, object> old = before.Cast<object>().ToDictionary(key);
         Dictionary<string, object> cur = now.Cast<object>().ToDictionary(key);
         foreach (KeyValuePair<string, object> gone in old.Where(p => !cur.ContainsKey(p.Key))) {
            changes.Append(new PropertyCollector.Change { Name = dp.Name[gone.Value], Op_ = PropertyCollector.Change.Op.remove });
         }
         foreach (KeyValuePair<string, object> item in cur.Where(p => !old.ContainsKey(p.Key) || !DataObject.Equivalent(old[p.Key], p.Value))) {
            changes.Append(new PropertyCollector.Change {
               Name = dp.Name[item.Value], Val = item.Value,
               Op_ = old.ContainsKey(item.Key) ? PropertyCollector.Change.Op.assign : PropertyCollector.Change.Op.add });
         }
         return true;
      }

      private void Deliver(Filter filter, PropertyCollector.ObjectUpdateArray objectUpdates)
      {
         if (objectUpdates.Count == 0) {
            return;
         }
         PropertyCollector.FilterUpdateArray updates = new PropertyCollector.FilterUpdateArray();
         updates.Append(new PropertyCollector.FilterUpdate { ObjectSet = objectUpdates });
         mService.Post(delegate {
            if (Enabled && mFilters.Contains(filter)) {
               filter.Handler(updates);
            }
         });
      }
   }
}
