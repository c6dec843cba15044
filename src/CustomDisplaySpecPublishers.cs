using System.Collections.Generic;
using VirtualInfrastructure.Data.Model;
using VirtualInfrastructure.Utils;
using EvteTo.Utils;
using VirtualInfrastructure;
using VmomiSupport;
using Vmomi;

namespace VpxClientCommon
{
   /// <summary>
   /// A primitive class for aggregating display preferences.
   /// </summary>
   internal class CustomDisplaySpecImpl : CustomDisplaySpec
   {
      public bool Visible
      {
         get
         {
            return _visible;
         }
         set
         {
            _visible = value;
         }
      }

      public bool Enabled
      {
         get
         {
            return _enabled;
         }
         set
         {
            _enabled = value;
         }
      }

      public string SupplementalText
      {
         get
         {
            return _supplementalText;
         }
         set
         {
            _supplementalText = value;
         }
      }

      private bool _visible = true;
      private bool _enabled = true;
      private string _supplementalText = string.Empty;
   }

   /// <summary>
   /// A convenience base class for display spec publishers.
   /// </summary>
   /// <remarks>
   /// Contains the conventional machinery used by the publishers.</remarks>
   public abstract class CustomDisplaySpecPublisherBase
   : CustomDisplaySpecPublisher, System.IDisposable
   {
      #region Public events
      /// <summary>
      /// The add and remove accessors lock the instance, the same lock that AddService takes.
      /// </summary>
      public event CustomDisplaySpecsListener 
         Listeners
      {
         [System.Runtime.CompilerServices.MethodImpl
         (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            _listeners += value;
         }
         [System.Runtime.CompilerServices.MethodImpl
         (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            _listeners -= value;
         }
      }

      #endregion

      #region Public interface members

      /// <summary>
      /// See <see cref="CustomDisplaySpecPublisher.ViServices"/>.
      /// </summary>
      public ReadOnlyList<Service> ViServices 
      { 
         get 
         {
            // Returns a new wrapper on each call; callers that enumerate it still share the
            // underlying service list.
            return new ImmutableList<Service>(_viServices);
         } 
      }

      public ReadOnlyList<System.Type> IntendedSubscriberViewTypes
      {
         get
         {
            if(_intendedSubscriberViewTypes != null) {
               return _intendedSubscriberViewTypes;
            }
            // With no view types set, an empty list is returned instead of null.
            return new ImmutableList<System.Type>(
               new List<System.Type>());
         }
      }

      /// <summary>
      /// Returns the display spec for the given item, or null if this
      /// publisher has nothing to say about it.
      /// </summary>
      public abstract CustomDisplaySpec SpecFor(object displayItem);

      /// <summary>
      /// See <see cref="CustomDisplaySpecPublisher.AddService"/>.
      /// </summary>
      /// <remarks>
      /// Maintains a list of <see cref="Service"/> objects which the
      /// publisher iterates over in its <see cref="Dispose"/> method.<br/>
      /// <br/>
      /// Derived classes should call this method if overriden to
      /// preserve this behaviour.
      /// </remarks>
      public virtual bool AddService(Service service)
      {
         if(service == null) {
            return false;
         }

         // Locks the instance so the check for an existing service and the add happen as one step.
         lock(this) {
            if(_viServices.Contains(service)) {
               return false;
            }
            // The service drops itself from the list when it is disposed, so Dispose in derived
            // classes never walks a disposed service.
            service.Disposing += delegate { _viServices.Remove(service); };
            _viServices.Add(service);
            return true;
         }
      }

      #endregion
      #region Protected interface members

      protected virtual void NotifyListeners(
         ReadOnlyMap<object, CustomDisplaySpec> specsForDisplayItems)
      {
         // Copies the delegate first, so a listener removed during the null check cannot cause a
         // null call.
         CustomDisplaySpecsListener call = _listeners;
         if(call != null) {
            call(specsForDisplayItems);
         }
      }

      #endregion
      #region Protected data members

      /// <summary>
      /// The types of views for which objects can be described.
      /// </summary>
      /// <remarks>
      /// This should be set early on by all derived classes
      /// that have specific notions of what view and list
      /// view types they would like to supply display
      /// characteristics for objects of.
      /// </remarks>
      protected VirtualInfrastructure.Utils.ReadOnlyList<System.Type> 
         _intendedSubscriberViewTypes;

      #endregion

      #region Private data members

      /// <summary>
      /// The V(C/i)Service which this publisher supplies
      /// spec information about.
      /// </summary>
      private readonly IList<Service> _viServices;

      private CustomDisplaySpecsListener _listeners;

      #endregion
      #region Object lifetime

      public CustomDisplaySpecPublisherBase()
      {
         _viServices = new List<Service>(1);
      }

      /// <summary>
      /// Releases the resources used by this instance, and disconnects
      /// it from upstream notification sources.
      /// </summary>
      /// <remarks>
      /// Derived classes which override this method should set up
      /// disconnection from anything they are listening to, before
      /// calling this base implementation.<br/>
      /// <br/>
      /// If overriden to remove event listeners, it should account for
      /// the fact that <see cref="Dispose"/> may be called in a finalizer.
      /// </remarks>
      public virtual void Dispose()
      {
         // Drops every listener; later calls to NotifyListeners do nothing.
         _listeners = null;
      }
      #endregion
   }

   /// <summary>
   /// Publishes <see cref="CustomDisplaySpec"/> objects based on tag events
   /// delivered by a <see cref="Service"/> object.
   /// </summary>
   public class TagsBasedCustomDisplaySpecPublisher
   : CustomDisplaySpecPublisherBase
   {
      #region Private Static data members
      /// <summary>
      /// Allows us to calculate the set of managed objects for which we need
      /// to supply display specifications to see a refresh event.
      /// </summary>
      private static readonly string[] OBJECT_TAG_KEYS
         = new string[] { 
               "system/com.evteto.vim.svimanagedobject",
               "system/com.evteto.vim.sva",
         };

      /// <summary>
      /// Every live instance goes into this static list so RefreshSubscribers can reach all of
      /// them; Dispose takes the instance out again.
      /// </summary>
      private static List<TagsBasedCustomDisplaySpecPublisher> sInstances =
         new List<TagsBasedCustomDisplaySpecPublisher>();

      #endregion

      #region Object lifetime
      public TagsBasedCustomDisplaySpecPublisher()
      {
         _intendedSubscriberViewTypes = new ImmutableList<System.Type>(
            new System.Type[] { 
               typeof(NavView), typeof(ListViewData) }
         );

         // Stays reachable through the static list until Dispose is called.
         sInstances.Add(this);
      }
      #endregion

      #region Public interface methods
      public static void RefreshSubscribers()
      {
         var dict =
            new Dictionary<Service, IDictionary<object, CustomDisplaySpec>>();

         foreach(var publisher in sInstances) {
            foreach(var service in publisher.ViServices) {
               // Each service's specs are built once and then reused by every publisher that
               // watches the same service.
               if(!dict.ContainsKey(service)) {
                  var taggingMgr = service.ManagedEntityTagsManager;
                  var taggedEntities = new List<ManagedEntity>();
                  foreach(var tag in OBJECT_TAG_KEYS) {
                     taggedEntities.AddRange(
                        taggingMgr.EntitiesWithTag(tag));
                  }

                  // We will normally get (null, aka 'show normally') for a
                  // service because of #AddService, but the intention here is
                  // that *if* we get the set of tagged entities and it is
                  // EMPTY then we don't need to actually build a dict
                  IDictionary<object, CustomDisplaySpec> specsForService = null;

                  // A service with no tagged entities stores null, and its listeners are not
                  // notified at all.
                  if(taggedEntities.Count > 0) {
                     specsForService =
                        new Dictionary<object, CustomDisplaySpec>();
                     foreach(var taggedEntity in taggedEntities) {
                        // An entity holding both tags appears twice in the list; only its first
                        // entry is used.
                        if(!specsForService.ContainsKey(taggedEntity)) {
                           specsForService[taggedEntity] =
                              PreferencesFor(taggedEntity);
                        }
                     }
                  }
                  dict.Add(service, specsForService);
               }

               // The entry for the service is always present after the block above; the null test
               // skips services that had no tagged entities.
               if(dict.ContainsKey(service) && dict[service] != null) {
                  publisher.NotifyListeners(
                     new ImmutableMap<object, CustomDisplaySpec>(dict[service]));
               }
            }
         }
      }

      /// <summary>
      /// See <see cref="CustomDisplaySpecPublisherBase.AddService"/>.
      /// </summary>
      /// <remarks>
      /// Adds ourself as a listener for tag updates on this service.
      /// </remarks>
      public override bool AddService(Service service)
      {
         // Hooks the tag listener only when the service is new, so no handler is added twice.
         if(base.AddService(service)) {
            ManagedEntityTagsManager mtm = service.ManagedEntityTagsManager;
            mtm.ChangeListeners += OnTagsUpdate;
            return true;
         }
         return false;
      }

      /// <summary>
      /// See <see cref="CustomDisplaySpecPublisherBase.SpecFor"/>.
      /// </summary>
      public override CustomDisplaySpec SpecFor(object displayItem)
      {
         if(!(displayItem is ManagedEntity)) {
            return null;
         }
         return PreferencesFor((ManagedEntity)displayItem);
      }

      public override void Dispose()
      {
         // Unhooks from the services still in the list; services already disposed removed
         // themselves earlier.
         foreach(Service vix in ViServices) {
            ManagedEntityTagsManager mtm = vix.ManagedEntityTagsManager;
            mtm.ChangeListeners -= OnTagsUpdate;
         }
         sInstances.Remove(this);
         base.Dispose();
      }

      #endregion

      #region Private helpers

      private void OnTagsUpdate(
         ManagedEntityTagsManager mgr, ManagedEntity[] newEntities,
         ManagedEntity[] updatedEntities)
      {
         var affectedEntities = new List<ManagedEntity>();
         // Both arrays must be non-null, since AddRange throws on null.
         affectedEntities.AddRange(newEntities);
         affectedEntities.AddRange(updatedEntities);

         IDictionary<object, CustomDisplaySpec> modelSpecs =
            new Dictionary<object, CustomDisplaySpec>(affectedEntities.Count);
         
         foreach(var entity in affectedEntities) {
            // An entity found in both arrays is just overwritten with the same spec.
            modelSpecs[entity] = PreferencesFor(entity);
         }

         NotifyListeners(new ImmutableMap<object, CustomDisplaySpec>(modelSpecs));

      }

      /// <summary>
      /// Returns null, meaning default display, for any entity without the managed-object tag.
      /// </summary>
      private static CustomDisplaySpec PreferencesFor(ManagedEntity entity)
      {
         if (entity == null) {
            return null;
         }

         ManagedEntityTagsManager tags = entity.Service.ManagedEntityTagsManager;
         Vmomi.TagArray objectTags = tags.TagsFor(entity);
         CustomDisplaySpecImpl result = null;
         
         if ((objectTags != null) && Util.EntityHelper.IsTagPresent(
               objectTags, "system/com.evteto.vim.svimanagedobject")) {
            result = new CustomDisplaySpecImpl();

            // The setting is read again on every call, so changing it takes effect at the next
            // refresh.
            if (ShowSVIObjects()) {
               result.Visible = true;
            } else {
               result.Visible = false;
            }
         }

         return result;
      }
      
      /// <summary>
      /// Check the registry to see if show svi managed objects
      /// </summary>
      private static bool ShowSVIObjects()
      {
         string value = null;
         Util.RegKey.GetUIProp(Util.RegKey.ClientKeys.SHOW_SVI_OBJECTS_KEY,
            ref value);
         // Only a case-insensitive "yes" shows these objects; a missing, empty or other value
         // hides them.
         if(value != null && value.Length > 0 && 
            string.Compare(value, "yes", 
            System.StringComparison.OrdinalIgnoreCase) == 0) {

            return true;
         }

         return false;
      }
      #endregion
   }


   /// <summary>
   /// Publishes <see cref="CustomDisplaySpec"/> objects based on FT events
   /// delivered by a <see cref="Service"/> object.
   /// </summary>
   public class FtBasedCustomDisplaySpecPublisher : CustomDisplaySpecPublisherBase
   {
      #region Private data members
      private const string SECONDARY_VALUE_NAME = "ShowSecondaryVM";
      private const int SECONDARY_SHOWN = 1;

      #endregion

      #region Object lifetime
      public FtBasedCustomDisplaySpecPublisher()
      {
         _intendedSubscriberViewTypes = new ImmutableList<System.Type>(
            new System.Type[] { 
               typeof(NavView), typeof(ListViewData) }
         );
      }
      #endregion

      #region Public interface methods
      /// <summary>
      /// See <see cref="CustomDisplaySpecPublisherBase.AddService"/>.
      /// </summary>
      /// <remarks>
      /// Adds ourself as a listener for FT updates on this service.
      /// </remarks>
      public override bool AddService(Service service)
      {
         if(base.AddService(service)) {
            var vmFtConfig = service.VMFTConfigDataManager;
            // Only VMs reported as updated are handled; newly reported VMs get no spec from this
            // event.
            vmFtConfig.ChangeListeners += OnFTConfigDataUpdate;
            return true;
         }
         return false;
      }

      private void OnFTConfigDataUpdate(
         VMFTConfigDataManager mgr, Vmomi.VirtualMachine[] newVMs,
         Vmomi.VirtualMachine[] updatedVMs)
      {
         IDictionary<object, CustomDisplaySpec> modelSpecs =
            new Dictionary<object, CustomDisplaySpec>(updatedVMs.Length);
         foreach(var entity in updatedVMs) {
            modelSpecs[entity] = PreferencesFor(entity);
         }

         NotifyListeners(new ImmutableMap<object, CustomDisplaySpec>(
            modelSpecs));
      }

      /// <summary>
      /// See
      /// <see cref="CustomDisplaySpecPublisherBase.SpecFor"/>.
      /// </summary>
      public override CustomDisplaySpec SpecFor(object displayItem)
      {
         if(!(displayItem is Vmomi.VirtualMachine)) {
            return null;
         }
         return PreferencesFor((Vmomi.VirtualMachine)displayItem);
      }

      public override void Dispose()
      {
         foreach(var service in ViServices)
         {
            var vmFtConfig = service.VMFTConfigDataManager;    
            vmFtConfig.ChangeListeners -= OnFTConfigDataUpdate;
         }

         base.Dispose();
      }

      #endregion

      #region Private helpers

      private static CustomDisplaySpec PreferencesFor(Vmomi.VirtualMachine vm)
      {
         // When connected to a single host, every VM is shown, secondary ones included.
         bool isSingleHost = vm.Service.Inventory.IsSingleHost;
         bool bShown = isSingleHost || !Util.VmHelper.IsSecondaryVm(vm);

         return new CustomDisplaySpecImpl
         {
            Visible = bShown,
            Enabled = true
         };
      }
      #endregion
   }

   /// <summary>
   /// Contributes display preferences based on whether
   /// objects are disconnected from their VimAPI services.
   /// </summary>
   public class MultiVcRelatedCustomDisplaySpecPublisher 
   : CustomDisplaySpecPublisherBase
   {
      #region Object lifetime

      public MultiVcRelatedCustomDisplaySpecPublisher()
      {
         _intendedSubscriberViewTypes = new ImmutableList<System.Type>(
            new System.Type[] { 
               typeof(NavView), typeof(ListViewData) }
         );
      }
      #endregion

      #region Public interface members

      /// <summary>
      /// See <see cref="CustomDisplaySpecPublisherBase.AddService"/>.
      /// </summary>
      /// <remarks>
      /// Adds ourself as a listener for notification of service lifetime
      /// events.
      /// </remarks>
      public override bool AddService(Service service)
      {
         if(base.AddService(service)) {
            service.EventListeners += OnServiceEvent;
            return true;
         }
         return false;
      }

      /// <summary>
      /// See
      /// <see cref="CustomDisplaySpecPublisherBase.SpecFor"/>.
      /// </summary>
      public override CustomDisplaySpec SpecFor(object displayItem)
      {
         ManagedObject rsmo = displayItem as ManagedObject;
         if(rsmo == null) {
            return null;
         }
         var result = new CustomDisplaySpecImpl();

         // A disconnected object is disabled and labelled; only the root stays visible so the user
         // can still reach it.
         var connected = rsmo.Service.Connected;
         // RootSystem.ManagedObject is the RootSystem.
         var isRootSystem = 
            rsmo == rsmo.Service.Inventory.Root.ManagedObject;

         result.Visible = connected || isRootSystem;
         result.Enabled = connected;
         if(!connected) {
            // Visible entries keep the default empty text when connected.
            result.SupplementalText =
               VpxClientCommonStrings.vpxClient_NavView_Disconnected;
         }

         return result;
      }

      public override void Dispose()
      {
         foreach(Service service in ViServices) {
            service.EventListeners -= OnServiceEvent;
         }
         base.Dispose();
      }
      #endregion

      #region Private helpers
      private void OnServiceEvent(ServiceEventArgs args)
      {
         // When server or network connection disconnected.
         if(args.EventType == ServiceEventType.ServerDisconnected ||
            args.EventType == ServiceEventType.ConnectionDown ||
            args.EventType == ServiceEventType.ConnectionTerminated ||
            args.EventType == ServiceEventType.ServerDown ) {

            // Only connection-loss events lead to a refresh; a reconnect sends nothing from here.
            args.Service.Log.Trace(string.Format(
               "MultiVcRelatedCustomDisplaySpecPublisher:ServiceEvent[{0}]:type={1}", 
               args.Service, args.EventType));

            NotifyConnectionFailure(args.Service);
         }
      }

      private void NotifyConnectionFailure(Service service)
      {
         IDictionary<object, CustomDisplaySpec> modelSpecs =
            ConstructChangedSpecs(service.Inventory.Root);

         NotifyListeners(new ImmutableMap<object, CustomDisplaySpec>(modelSpecs));
      }

      private IDictionary<object, CustomDisplaySpec>
      ConstructChangedSpecs(InventoryTreeNode node)
      {
         IDictionary<object, CustomDisplaySpec> modelSpecs =
            new Dictionary<object, CustomDisplaySpec>();

         // Service is *assumed* to have already been updated
         modelSpecs.Add(node.ManagedObject, SpecFor(node.ManagedObject));

         // Only the root and its direct children are refreshed; deeper nodes keep their old specs
         // until something else refreshes them.
         foreach(var child in node.childNodes) {
            // Add throws if the same object turns up twice among the root and its children.
            modelSpecs.Add(child.ManagedObject, SpecFor(child.ManagedObject));
         }
         return modelSpecs;
      }
      #endregion
   }
}
