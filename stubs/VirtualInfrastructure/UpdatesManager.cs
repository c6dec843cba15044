// Stand-in for the client runtime's update machinery (VirtualInfrastructure.UpdatesManager):
// property-collector filters on the stand-in server. A filter first reports every object it
// reaches as "enter", then "modify" when a watched property changes and "enter"/"leave" when an
// object comes into or goes out of its reach. Every callback is posted to the service's thread.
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
      public PropertyCollector.FilterSpec Spec { get; set; }
   }

   public class UpdatesManager
   {
      private class Filter
      {
         public PropertyCollector.FilterSpec Spec;
         public FilterUpdateHandler Handler;
         public List<ManagedObject> Reached = new List<ManagedObject>();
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
         Filter filter = new Filter { Spec = spec, Handler = onUpdates };
         Exception error = null;
         PropertyCollector.ObjectUpdateArray enter = new PropertyCollector.ObjectUpdateArray();
         try {
            filter.Reached = PropertyCollector.Select(spec);
            foreach (ManagedObject mo in filter.Reached) {
               AppendUpdate(enter, mo, PropertyCollector.ObjectUpdate.Kind.enter, spec, null);
            }
            mFilters.Add(filter);
         } catch (Exception e) {
            error = e;
         }
         if (onCreated != null) {
            mService.Post(() => onCreated(new CreateFilterArgs { Error = error, Spec = spec }));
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
            }
            foreach (ManagedObject mo in reached.Where(o => !filter.Reached.Contains(o))) {
               AppendUpdate(updates, mo, PropertyCollector.ObjectUpdate.Kind.enter, filter.Spec, null);
            }
            if (filter.Reached.Contains(changed) && reached.Contains(changed)) {
               AppendUpdate(updates, changed, PropertyCollector.ObjectUpdate.Kind.modify, filter.Spec, name);
            }
            filter.Reached = reached;
            Deliver(filter, updates);
         }
      }

      /// <summary>Adds the object's update; a modify only when a watched path starts at the changed property.</summary>
      private static void AppendUpdate(PropertyCollector.ObjectUpdateArray updates, ManagedObject mo,
                                       PropertyCollector.ObjectUpdate.Kind kind,
                                       PropertyCollector.FilterSpec spec, string changedProperty)
      {
         PropertyCollector.ChangeArray changes = new PropertyCollector.ChangeArray();
         if (spec != null) {
            PropertyCollector.ObjectContent content = PropertyCollector.Contents(mo, spec.PropSet);
            if (content == null) {
               return;
            }
            foreach (DynamicProperty dp in content.PropSet) {
               if (changedProperty == null || dp.Name.Path == changedProperty ||
                   dp.Name.Path.StartsWith(changedProperty + ".")) {
                  changes.Append(new PropertyCollector.Change {
                     Name = dp.Name, Op_ = PropertyCollector.Change.Op.assign, Val = dp.Val });
               }
            }
            if (kind == PropertyCollector.ObjectUpdate.Kind.modify && changes.Count == 0) {
               return;
            }
         }
         updates.Append(new PropertyCollector.ObjectUpdate { Kind_ = kind, Obj = mo, ChangeSet = changes });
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
