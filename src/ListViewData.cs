/*
 * Shows managed objects, or elements of a data-object array, as rows of a Windows Forms list and
 * keeps them current from property-collector updates. Containers arrive through VimContext or
 * SetManagedObject and AddRemoveContainer, which hook each service and call AddItems;
 * AddItemsHelper builds one filter spec per service with FilterSpecs and registers OnUpdate.
 * ProcessUpdate then routes enter, leave and modify updates to AddItem, RemoveItem and UpdateItem,
 * which find rows in m_dictionary (or mLVItemsByDaoKey in array mode). With EnableShowInView, only
 * rows in the visible range are tracked through the server list view in mListView, which
 * OnInViewItemsChanged resizes, and sorting or filtering first fetches data through
 * mFilterOrderRetriever, finishing in AfterRetrieveContents. Task and event lists instead create a
 * history collector by an async call chain checked against mOutstandingRPC.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Web;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using EvteTo.CustomControls;
using EvteTo.VimServices.Search;

using VirtualInfrastructure;
using VmomiSupport.Providers;

using Utils = VirtualInfrastructure.Utils;
using PropertyOps = VirtualInfrastructure.Utils.PropertyCollectorOps;

using VpxClientCommon.Util;
using EvteTo.Vim.Ui.Framework;

namespace VpxClientCommon {
   public class ListViewData : ListViewEx, RawUpdatesProvider, ManagedVimComponent {
      /// <summary>
      /// Passed as the refresh interval to the filter-order retriever in
      /// CreateFilterOrderRetriever; 60 * 1000 evaluates to 60000.
      /// </summary>
      private const int FILTER_ORDER_RETRIEVE_INTERVAL = 60 * 1000; // 60 sec

#region Filter/Clear Filter events

      /// <summary>
      /// Row predicate read by IsFilteredOut; when the list is filtered and this handler returns
      /// false for a row, that row is removed.
      /// </summary>
      private ListViewExFilterItem mFilterItem;

      /// <summary>
      /// The Synchronized attribute makes each add and remove accessor lock on this control
      /// instance, so subscriptions from different threads do not interleave; the same pattern is
      /// used for the other three events below.
      /// </summary>
      public event ListViewExFilterItem FilterItem {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add {
            this.mFilterItem += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove {
            this.mFilterItem -= value;
         }
      }

      /// <summary>
      /// Raised by ResetListView and DoRefresh so that a subscriber can clear its own filter input
      /// when the list resets.
      /// </summary>
      private ListViewExClearFilter mClearFilter;
      public event ListViewExClearFilter ClearFilter {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add {
            this.mClearFilter += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove {
            this.mClearFilter -= value;
         }
      }

      /// <summary>
      /// Raised from ProcessUpdate at most once per FilterUpdate, just before the first entering
      /// managed object of that batch is added.
      /// </summary>
      private BeforeAddItemsDelegate mBeforeAddItems;
      public event BeforeAddItemsDelegate BeforeAddItems {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add {
            this.mBeforeAddItems += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove {
            this.mBeforeAddItems -= value;
         }
      }

      /// <summary>
      /// Raised from OnUpdate after a FilterUpdate has been processed, only if BeforeAddItems was
      /// raised for that batch.
      /// </summary>
      private AfterAddItemsDelegate mAfterAddItems;
      public event AfterAddItemsDelegate AfterAddItems {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add {
            this.mAfterAddItems += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove {
            this.mAfterAddItems -= value;
         }
      }
#endregion

#region Member variables
      protected bool m_getUpdates = true;
      /// <summary>
      /// When this is not -1, OnAsyncRPCReturn sets the latest page size on a new history collector
      /// before loading items; -1 skips that call and loads at once.
      /// </summary>
      protected int m_pageSize = Util.Helper.GetTasksEventsPageSize();
      /// <summary>
      /// Backing field for Filtered; DoFilterHelper and ResetItems write it directly so the
      /// Filtered setter does not drop cached rows.
      /// </summary>
      protected bool m_filtered = false;
      protected string m_view = String.Empty;
      protected string m_path = String.Empty;
      protected string m_registeredPath = String.Empty;
      /// <summary>
      /// Set from the container in SetManagedObject; GetSelfListHierarchyInfo picks its menu and
      /// status texts from it.
      /// </summary>
      private Inventory.Types mManagedOwnerType = Inventory.Types.Folder;
      /// <summary>
      /// When true, each row stands for one element of a data-object array property rather than a
      /// managed object, and rows are found by key in mLVItemsByDaoKey.
      /// </summary>
      private bool m_dataObjectArray = false;
      /// <summary>
      /// Passed to UpdatesManager.CreateFilter and read by ProcessUpdate to choose between
      /// whole-array replacement and per-change handling of modify updates.
      /// </summary>
      private bool m_partialUpdates = false;
      /// <summary>
      /// Containers whose contents are listed; the first one is what the ManagedObject property
      /// returns.
      /// </summary>
      private List<ManagedObject> _managedObjects = new List<ManagedObject>(1);
      /// <summary>
      /// Maps each container to the object whose properties are collected for it; it starts as the
      /// container itself and OnAsyncRPCReturn swaps in the history collector. ObjectSpecs reads
      /// the values.
      /// </summary>
      private Dictionary<ManagedObject, ManagedObject> _propertyOwners = new Dictionary<ManagedObject, ManagedObject>(1);
      /// <summary>
      /// Distinct services of the containers plus the VimContext service; the first entry supplies
      /// Log, VpxDebug and VIService.
      /// </summary>
      private List<VmomiSupport.Service> _services = new List<VmomiSupport.Service>(1);

      /// <summary>
      /// Makes OnFirstVimContext run only on the first non-null VimContext assignment.
      /// </summary>
      private bool mFirstVimContext = true;
      /// <summary>
      /// True while AddItem builds a new row, so UpdateItem skips UpdateCachedItem for each change
      /// and AddItem updates the cache once at the end.
      /// </summary>
      private bool mAddingItem = false;
      /// <summary>
      /// True only while SetCurrListHierarchy runs DoRefresh, so code reached from that refresh can
      /// tell a hierarchy switch from an ordinary refresh.
      /// </summary>
      protected bool m_hierarchyChanged = false;
      /// <summary>
      /// Set when the container set changes; RefreshDataIfNeeded consumes it and reloads only once
      /// the control is visible.
      /// </summary>
      protected bool m_dataRefreshNeeded;

      /*****
       * key: Vmomi.ManagedEntity Suid (or other Vmomi key value) or an Event key type
       * value: CListViewItem
       *****/
      protected HybridDictionary m_dictionary = null;

      /*****
       * key: Vmomi.ManagedEntity Suid (or other Vmomi key value) where this list has DataObject array elements
       * value: the corresponding list view item
       *****/
      protected HybridDictionary mLVItemsByDaoKey = null;

      /// <summary>
      /// Selects the strings, show-type text and task or event recursion options below.
      /// </summary>
      protected ListHierarchy m_currListHierarchy = ListHierarchy.All;

      private bool _multiServerEnabled = false;

      /// <summary>
      /// Collector created by CreateHistoryCollector; it replaces the container in _propertyOwners
      /// so its properties are collected.
      /// </summary>
      protected Vmomi.HistoryCollector mHistoryCollector;
      /// <summary>
      /// The only async call whose reply is acted on; OnAsyncRPCReturn treats any other reply as
      /// stale.
      /// </summary>
      private MethodInvocation mOutstandingRPC = null;

      /// <summary>
      /// Types of objects shown in the list. A null value makes ListsEntitiesOfType false, and
      /// CreateFilterOrderRetriever uses the first element.
      /// </summary>
      private Type[] mListedTypes;

      /// <summary>
      /// Column waiting to be sorted after a retrieval; -1 means no sort is pending. DoSort sets it
      /// and AfterRetrieveContents consumes it.
      /// </summary>
      private int mSortIndex = -1;

      /// <summary>
      /// Pending filter columns and text stored by DoFilter in show-in-view mode and applied by
      /// AfterRetrieveContents after the retrieval returns.
      /// </summary>
      private EvteTo.CustomControls.ColumnHeaderCollection mFilterColumns;
      private string mFilterText = "";

      /// <summary>
      /// Per-FilterUpdate flag telling OnUpdate whether BeforeAddItems was raised, so AfterAddItems
      /// is raised to match.
      /// </summary>
      private bool mAddingItems = false;

      /// <summary>
      /// Server-side view holding the managed objects of the rows currently in view;
      /// ListViewObjectSpec traverses into it so only those rows get property updates.
      /// </summary>
      private Vmomi.View.ListView mListView;
      private bool mCanHaveCustomColumns;
      /// <summary>
      /// Handlers given every FilterUpdateArray after OnUpdate has applied it to the rows.
      /// </summary>
      private UpdatesHandler mRawUpdatesListeners;
      protected VimContext mVimContext;
      private VimComponent mOwner;
      private IList<CustomDisplaySpecPublisher> _customDisplaySpecPublishers;
      /// <summary>
      /// Live provider whose first delta fills the rows and whose later deltas add or remove
      /// entities in the server view.
      /// </summary>
      private PartialUpdatesObjectSetProvider<Vmomi.ManagedEntity> mLiveObjectSetProvider;
      /// <summary>
      /// Extra property specs that FilterSpecs merges into PropertySpecs on the next reload.
      /// </summary>
      private List<Vmomi.Core.PropertyCollector.PropertySpec> mExtraPropertiesRequested;

      /// <summary>
      /// Created lazily by ConfigureFiltering, ConfigureSorting or RetrieveContents; its results
      /// arrive in OnFilteredSortedDataRetrived.
      /// </summary>
      private LiveFilterOrderObjectSetProvider<Vmomi.ManagedEntity> mFilterOrderRetriever = null;
      /// <summary>
      /// Distinguishes the first live delta, which builds all rows, from later incremental deltas;
      /// reset when the live provider is destroyed.
      /// </summary>
      private bool mIsFirstUpdateFromLiveProvider = true;
      /// <summary>
      /// Source flag passed to the retriever factory; ReconfigureFilterOrderRetriever rebuilds the
      /// retriever when it changes.
      /// </summary>
      private bool mCurrentRetrieverUseQsvcAsSource = false;
      /// <summary>
      /// Current and previous list states; SetState shifts current into previous, and a failed
      /// retrieval restores the previous one.
      /// </summary>
      private ListViewDataState _currentState = null;
      private ListViewDataState _previousState = null;

      /// <summary>
      /// Keeps track off all removed entities before the first element from the
      /// live update process arrives.
      /// Should never arrive because live filtering will be activated when the query service
      /// initializes.
      /// </summary>
      private Utils.Set<Vmomi.ManagedEntity> mRemovedItemsCache = new Utils.Set<Vmomi.ManagedEntity>();

      #endregion

      // additional properties that affect the Sort, Filter or Visible columns in the list
      private Utils.Set<PropertyPath> _filterCalculatedProps = new Utils.Set<PropertyPath>();
      /// <summary>
      /// Properties of the calculated column being sorted on; they are fetched rather than sorted
      /// by the server, and are combined with WholeViewPropertySet and the filter properties into
      /// the retriever's property set. Being readonly, it is cleared in place.
      /// </summary>
      private readonly Utils.Set<PropertyPath> _orderCalculatedProps = new Utils.Set<PropertyPath>();

      /// <summary>
      /// Running count of rows whose in-view ranges were requested; once it reaches Items.Count,
      /// OnInViewItemsChanged sets PopulatingListComplete.
      /// </summary>
      private int mInitializedItemsTotal = 0;

      /// <summary>
      /// Column index to whether a full retrieval for sorting or filtering on that column has
      /// already run; a missing entry counts as false.
      /// </summary>
      private readonly Dictionary<int, Boolean> mFullyRetrievedColumns = new Dictionary<int, bool>();

      /// <summary>
      /// True while the initial set of rows is being placed in view; OnInViewItemsChanged then
      /// resets the server view instead of modifying it, and AddItem leaves InView marking to that
      /// path.
      /// </summary>
      private Boolean mPopulatingList = false;
      /// <summary>
      /// True while ProcessFirstLiveProviderUpdate calls AddItemsHelper, so DestroyContentFilters
      /// keeps the live provider and retriever alive.
      /// </summary>
      private Boolean mProcessingLiveUpdateAdd = false;
      /// <summary>
      /// True while a filter-order retrieval or an in-view change is running; OnUpdate leaves
      /// Loading on while it is set.
      /// </summary>
      private Boolean mModifyingList = false;
      /// <summary>
      /// True only while ProcessLiveProviderUpdate removes an entity, which is the one case where
      /// RemoveItem(object) acts in show-in-view mode.
      /// </summary>
      private Boolean mProcessingLiveUpdateRemove = false;

      public ListViewData() {
         // Starts the tag-to-row map with room for 20 entries and case-sensitive string keys.
         this.m_dictionary = new HybridDictionary(20, false);
      }

      #region Properties
      /// <summary>
      /// Falls back to the Unknown logger while no service is hooked, so logging works before a
      /// container is set.
      /// </summary>
      protected VirtualInfrastructure.Utils.Logger Log {
         get {
            if (_services.Count == 0) {
               return Utils.Logger.Unknown;
            }
            return _services[0].Log;
         }
      }

      /// <summary>
      /// Same fallback as Log, for the diagnostics object used by the asserts in this class.
      /// </summary>
      protected VirtualInfrastructure.Utils.Diagnostics VpxDebug {
         get {
            if (_services.Count == 0) {
               return Utils.Diagnostics.Unknown;
            }
            return _services[0].VIDebug;
         }
      }

      [Browsable(false)]
      public Type[] ListedTypes {
         get {
            return mListedTypes;
         }
         protected set {
            mListedTypes = value;
         }
      }

      [Browsable(false)]
      protected virtual Vmomi.Core.PropertyCollector.PropertySpecArray PropertySpecs {
         get {
            return null;
         }
      }

      [Browsable(false)]
      protected virtual Vmomi.Core.PropertyCollector.SelectionSpecArray TraversalSpecs {
         get {
            return new Vmomi.Core.PropertyCollector.SelectionSpecArray();
         }
      }

      [Browsable(false)]
      public VmomiSupport.Service VIService {
         get {
            if (_services.Count == 0) {
               return null;
            }
            return _services[0];
         }
      }

      [Browsable(false)]
      public bool MultiServerEnabled {
         get {
            return _multiServerEnabled;
         }
         set {
            _multiServerEnabled = value;
         }
      }
      #endregion

      #region Container Handling

      /// <summary>
      /// Returns at once for a null container, or when its presence already matches the request:
      /// adding a listed container or removing an absent one does nothing. Adding records the
      /// container as its own property owner, hooks its service if new, rebuilds an existing
      /// retriever and resets the state. Removing the last container first clears all data through
      /// RemoveManagedObjectsData; the service is unhooked only if no remaining container, nor the
      /// VimContext, uses it.
      /// </summary>
      public void AddRemoveContainer(ManagedObject container, bool add) {
         if(container == null || _managedObjects.Contains(container) == add) {
            return;
         }

         m_dataRefreshNeeded = true;
         if(add) {
            _managedObjects.Add(container);
            _propertyOwners[container] = container;
            HookupService(container.Service);
            RecreateFilterOrderRetriever();
            SetState(new NormalState(this));
         } else {
            DestroyFilterOrderRetriever();
            if (_managedObjects.Count == 1) {
               RemoveManagedObjectsData();
            }
            _managedObjects.Remove(container);
            _propertyOwners.Remove(container);
            RecomputeServiceSet();
            if(!_services.Contains(container.Service)) {
               UnhookService(container.Service);
            }
         }
         // The reload is deferred by RefreshDataIfNeeded until the control is visible, and skipped
         // when no container remains.
         if(_managedObjects.Count != 0) {
            RefreshDataIfNeeded();
         }
      }

      /// <summary>
      /// Rebuilds the service list from the containers, then keeps the VimContext service even if
      /// no container belongs to it.
      /// </summary>
      private void RecomputeServiceSet() {
         _services = ToServiceSet(_managedObjects);
         if(mVimContext != null && !_services.Contains(mVimContext.Service)) {
            _services.Add(mVimContext.Service);
         }
      }

      /// <summary>
      /// Hook called from OnServiceTopologyConstructed once a service's inventory topology has been
      /// built; empty by default.
      /// </summary>
      protected virtual void TopologyConstructed(VmomiSupport.Service service) {
      }

      private void RefreshDataIfNeeded() {
         // The flag is cleared before AddItems so that a single change produces one reload, even
         // if this is called again during it.
         if (m_dataRefreshNeeded && Visible) {
            m_dataRefreshNeeded = false;
            AddItems();
         }
      }

      public void RefreshData() {
         this.RefreshDataIfNeeded();
      }

      /// <summary>
      /// Runs a reload deferred while the control was hidden.
      /// </summary>
      protected override void OnVisibleChanged(EventArgs e) {
         base.OnVisibleChanged(e);
         this.RefreshDataIfNeeded();
      }

      /// <summary>
      /// Reduces the containers to their distinct services; two containers on one service yield a
      /// single entry.
      /// </summary>
      private static List<VmomiSupport.Service> ToServiceSet(List<ManagedObject> managedObjects) {
         Utils.Set<VmomiSupport.Service> serviceSet = new Utils.Set<VmomiSupport.Service>(1);
         foreach (ManagedObject mo in managedObjects) {
            if (!serviceSet.Contains(mo.Service)) {
               serviceSet.Add(mo.Service);
            }
         }
         return new List<VmomiSupport.Service>(serviceSet);
      }

      /// <summary>
      /// True when a listed type equals entityType or derives from it; for example, a list of a
      /// type deriving from Vmomi.ManagedEntity answers true for Vmomi.ManagedEntity. With no
      /// listed types the answer is false.
      /// </summary>
      private bool ListsEntitiesOfType(Type entityType) {
         if (this.ListedTypes == null) {
            return false;
         }
         foreach (Type listedType in this.ListedTypes) {
            if (listedType == entityType || listedType.IsSubclassOf(entityType)) {
               return true;
            }
         }
         return false;
      }

      #endregion

      #region Filters and cl

      /// <summary>
      /// Drops the content filters that feed OnUpdate on every service. In show-in-view mode the
      /// live provider and retriever go too, except while the first live delta is being handled,
      /// because that path calls AddItemsHelper, which calls here, and the live provider must keep
      /// running.
      /// </summary>
      private void DestroyContentFilters() {
         foreach (VmomiSupport.Service service in _services) {
            service.UpdatesManager.RemoveAssociatedFilters(this.OnUpdate);
         }

         if (EnableShowInView && !mProcessingLiveUpdateAdd) {
            DestroyLiveObjectSetProvider();
            DestroyFilterOrderRetriever();
         }
      }

      /// <summary>
      /// Also drops the custom-fields filters, which DestroyContentFilters keeps so that column
      /// definitions survive a content reload.
      /// </summary>
      private void DestroyFilters() {
         DestroyContentFilters();
         foreach (VmomiSupport.Service service in _services) {
            service.UpdatesManager.RemoveAssociatedFilters(this.OnCustomFieldsUpdate);
         }
      }

      #endregion

      /// <summary>
      /// True while the outstanding call is a collector creation or the page-size call that follows
      /// it; CreateHistoryCollector refuses to start another while this holds.
      /// </summary>
      private bool IsCollectorCreationInProgress {
         get {
            if (mOutstandingRPC != null) {
               MethodName mn = mOutstandingRPC.MethodName;
               if (mn == VmomiSupport.MetaTypes.Vmomi.Event.EventManager.CreateCollector ||
                  mn == VmomiSupport.MetaTypes.Vmomi.TaskManager.CreateCollector ||
                  mn == VmomiSupport.MetaTypes.Vmomi.HistoryCollector.SetLatestPageSize) {
                  return true;
               }
            }
            return false;
         }
      }

      /// <summary>
      /// Applies only in show-in-view mode: stops content updates, then destroys the server list
      /// view with errors silenced and forgets it.
      /// </summary>
      private void RemoveViews() {
         if (EnableShowInView) {
            DestroyContentFilters();
            if (mListView != null) {
               mListView.Destroy(AsyncError.SilentHandler);
               mListView = null;
            }
         }
      }

      protected void DestroyHistoryCollector() {
         // Dropping the outstanding reference makes the pending creation reply stale, so
         // OnAsyncRPCReturn removes whatever collector it returns instead of using it.
         if (IsCollectorCreationInProgress) {
            mOutstandingRPC = null;
         }
         if (mHistoryCollector != null) {
            // The removal call becomes the new outstanding call; its reply matches, is neither a
            // collector nor the page-size call, and so only clears the reference.
            mOutstandingRPC = mHistoryCollector.Remove(OnAsyncRPCReturn);
            mHistoryCollector = null;
            this._propertyOwners[ManagedObject] = null;
         }
      }

      /// <summary>
      /// Ignored while a creation is pending. Otherwise clears all rows, shows loading, and starts
      /// an async creation whose kind is chosen by pairing the manager type with the spec type: a
      /// task manager needs a task filter spec, an event manager an event filter spec. Any other
      /// pairing only asserts and sends no request.
      /// </summary>
      protected void CreateHistoryCollector(ManagedObject mgr, VirtualInfrastructure.DataObject spec) {
          if (IsCollectorCreationInProgress) {
            return;
         }
         RemoveItems(true);
         Loading = true;
          Vmomi.TaskManager tm = mgr as Vmomi.TaskManager;
          if (tm != null && spec is Vmomi.TaskFilterSpec) {
            mOutstandingRPC = tm.CreateCollector((Vmomi.TaskFilterSpec)spec, OnAsyncRPCReturn);
            return;
         }
          Vmomi.Event.EventManager em = mgr as Vmomi.Event.EventManager;
          if (em != null && spec is Vmomi.Event.EventFilterSpec) {
            mOutstandingRPC = em.CreateCollector((Vmomi.Event.EventFilterSpec)spec, OnAsyncRPCReturn);
            return;
         }
         VpxDebug.Assert(false, "Incorrect input arguments");
      }

      /************
       * NOTE
       * All asynchronous operations should have a separate handler
       * that checks the reference to the bg operation with the outstanding operation. 
       * If they are different, log the miss and return.
       * Because the response came too late.
       */
      private void OnAsyncRPCReturn(MethodInvocation mi) {
         // A stale reply: a collector it carries is removed so it is not left on the server, and
         // an error is only traced.
         if (mi != mOutstandingRPC) {
            if (mi.ReturnValue is Vmomi.HistoryCollector) {
               ((Vmomi.HistoryCollector)mi.ReturnValue).Remove(this.OnAsyncRPCReturn);
            }
            if (mi.Error != null) {
               Log.Trace(mi.Error, "Ignoring");
            }
            return;
         }
         // Cleared before dispatch so that the next call in the chain can be stored as
         // outstanding.
         mOutstandingRPC = null;
         MethodName mn = mi.MethodName;
         // A permission fault is only traced; Loading is left as it is.
         if (mi.Error is Vmomi.Fault.NoPermission) {
            Log.Trace("Got Exception: " + mi.Error + " when invoking " + mn);
            return;
         }
         // Other errors end the loading state; a missing-object fault is dropped silently,
         // anything else is shown in a dialog.
         if (mi.Error != null) {
            if (Loading) {
               Loading = false;
            }
            if (! (mi.Error is Vmomi.Fault.ManagedObjectNotFound)) {
                Dialogs.ShowException(mi.Error);
            }
            return;
         }
         // The creation chain is create collector, then optionally set page size, then
         // AddItemsHelper; making the collector the property owner is what makes ObjectSpecs
         // collect its pages.
         if (mi.ReturnValue is Vmomi.HistoryCollector) {
            this.mHistoryCollector = (Vmomi.HistoryCollector) mi.ReturnValue;
            this._propertyOwners[ManagedObject] = this.mHistoryCollector;
            if (m_pageSize != -1) {
               this.mOutstandingRPC = this.mHistoryCollector.SetLatestPageSize(m_pageSize, this.OnAsyncRPCReturn);
            } else {
               this.AddItemsHelper();
            }
         } else if (mn == VmomiSupport.MetaTypes.Vmomi.HistoryCollector.SetLatestPageSize) {
            this.AddItemsHelper();
         }
      }

      #region Dispose

      /// <summary>
      /// Unhooks every container service, drops all filters, the history collector, the server
      /// views and the display-spec publishers, and unsubscribes from service events, choosing the
      /// single or multi-server set as OnFirstVimContext did. Any exception is shown in a dialog
      /// and base disposal still runs.
      /// </summary>
      protected override void Dispose(bool disposing) {
         if (disposing) {
            try {
               List<VmomiSupport.Service> services = ToServiceSet(_managedObjects);
               foreach(VmomiSupport.Service s in services) {
                  UnhookService(s);
               }
               DestroyFilters();
               DestroyHistoryCollector();
               if (this.EnableShowInView) {
                  RemoveViews();
               }
               if (_customDisplaySpecPublishers != null) {
                  foreach (CustomDisplaySpecPublisher publisher in _customDisplaySpecPublishers) {
                     publisher.Listeners -= OnCustomDisplaySpecsChanged;
                     publisher.Dispose();
                  }
                  _customDisplaySpecPublishers = null;
               }

               if (mVimContext != null) {
                  if (MultiServerEnabled) {
                     VmomiSupport.MultiServiceGroup group = VmomiSupport.ServiceManager.MultiServiceGroupFor(mVimContext.Service);
                     group.ServiceAddRemoveListeners -= OnServicesAddedOrRemoved;
                     foreach (VmomiSupport.Service service in group.ParticipatingServices) {
                        UnsubscribeFromServiceEvents(service);
                     }
                  } else {
                     UnsubscribeFromServiceEvents(mVimContext.Service);
                  }
               }
            } catch (Exception e) {
               Dialogs.ShowException(e);
            }
         }
         base.Dispose(disposing);
      }

      #endregion

      #region Data / Lower Layout

      /// <summary>
      /// Maps a status name to an image index, for example "Yellow" to 1; any unknown name returns
      /// 3, the same as "Gray".
      /// </summary>
      public int GetStatusImageIndex(string status) {
         switch (status) {
            case "Red":
               return 0;
            case "Yellow":
               return 1;
            case "Green":
               return 2;
            case "Gray":
               return 3;
            default:
               VpxDebug.Assert(true, "Bad status passed to GetStatusImageIndex: " + status);
               return 3;
         }
      }

      /// <summary>
      /// Repaints the first selected row before showing the message, so the row reflects any change
      /// the message concerns.
      /// </summary>
      public override void OnDisplayMessage() {
         if (SelectedItems.Count > 0) {
            Invalidate(SelectedItems[0].Bounds);
         }
         Dialogs.ShowError(DisplayMessage);
      }

      /// <summary>
      /// Clamps the text into the range 0 to max: empty becomes "0", a parsed value below zero
      /// becomes "0", and above max becomes max. For example, with max 100, "150" becomes "100" and
      /// "-5" becomes "0"; in-range text is left unchanged.
      /// </summary>
      public void ValidateSharesValue(ref string text, int max) {
         if (text == "") {
            text = "0";
         }
         int newVal = Helper.ConvertToInt32(text, 0);
         if (newVal < 0) {
            text = "0";
         }
         if (newVal > max) {
            text = max.ToString();
         }
      }

      /// <summary>
      /// Shows a wait cursor and stops redrawing; EnableSetRedraw false keeps redraw off until
      /// EnablePaint turns it back on, so the two must be called in pairs.
      /// </summary>
      protected void DisablePaint() {
         Cursor.Current = Cursors.WaitCursor;
         SetRedraw(0);
         EnableSetRedraw = false;
      }

      protected void EnablePaint() {
         EnableSetRedraw = true;
         SetRedraw(1);
         Cursor.Current = Cursors.Arrow;
      }

      #endregion

      #region Upper Layout

      /// <summary>
      /// In show-in-view mode, clears the state's filter and, if filtered, rebuilds the rows from
      /// the filter cache, marking the in-view indices; m_filtered is cleared directly so the cache
      /// is not dropped by the setter. Otherwise the Filtered setter drops the cache and all data
      /// is reloaded.
      /// </summary>
      public virtual void ResetItems() {
         if (this.EnableShowInView) {
            this._currentState.ClearFilter();
         }
         DisablePaint();
         if (this.EnableShowInView) {
            if (Filtered) {
               this.m_dictionary.Clear();
               this.Items.Clear();
               this.AddAllItemsFromCache();
               m_filtered = false;
               this.InitInViewItemsIndices();
            }
         } else {
            Filtered = false;
            AddItems();
         }
         EnablePaint();
      }

      /// <summary>
      /// reset/refresh column headers. could also trigger a new request for info
      /// called from the overview class OnRefresh.
      /// </summary>
      public void ResetListView() {
         // Clears rows and filter, lets ClearFilter subscribers reset their input, turns off
         // sorting and the sort marker on the sorted column, and in show-in-view mode refreshes
         // the current state.
         m_dictionary.Clear();
         Items.Clear();
         Filtered = false;

         if (mClearFilter != null) {
            mClearFilter();
         }

         this.DisableSorting();
         int sortIndex = this.GetSortedColumnIndex();
         if (sortIndex != -1) {
            SetSortOrder(sortIndex, SortOrder.None);
         }
         if (this.EnableShowInView) {
            this._currentState.Refresh();
         }
      }

      /// <summary>
      /// A full refresh: drops the filter, reloads every row through AddItems, then refreshes
      /// header properties.
      /// </summary>
      public override void DoRefresh() {
         base.DoRefresh();
         Filtered = false;
         if (mClearFilter != null) {
            mClearFilter();
         }
         this.AddItems();
         GetHeaderProp();
      }

      [Browsable(false)]
      protected int InitializedItemsTotal {
         get {
            return mInitializedItemsTotal;
         }
         set {
            mInitializedItemsTotal = value;
         }
      }

      public virtual string Path {
         get {
            return m_path;
         }
         set {
            m_path = value;
         }
      }

      /// <summary>
      /// Turning filtering off (outside the designer) drops the cached rows that the filter had
      /// hidden, so they can no longer be restored.
      /// </summary>
      public bool Filtered {
         get {
            return m_filtered;
         }
         set {
            m_filtered = value;
            if (!m_filtered && !DesignMode) {
               RemoveCachedItems();
            }
         }
      }

      [Browsable(false)]
      protected bool RequestsPartialUpdates {
         // Must be set before AddItemsHelper runs, since it is copied into each new filter.
         get {
            return m_partialUpdates;
         }
         set {
            m_partialUpdates = value;
         }
      }

      [Browsable(false)]
      protected Boolean PopulatingList {
         // Flag read by AddItem and OnInViewItemsChanged to tell initial population from later
         // changes; FilterSpecs sets it when it creates the server view.
         get {
            return mPopulatingList;
         }
         set {
            mPopulatingList = value;
         }
      }

      [Browsable(false)]
      protected Boolean ModifyingList {
         get {
            return mModifyingList;
         }
         set {
            mModifyingList = value;
         }
      }

      [Browsable(false)]
      protected bool ListsDataObjectArray {
         // Turning array mode on creates the key map; turning it off clears and drops it. Setting
         // true while already true keeps the existing map.
         get {
            return m_dataObjectArray;
         }
         set {
            if (value != m_dataObjectArray) {
               if (value) {
                  this.mLVItemsByDaoKey = new HybridDictionary(20, false);
               }
            }
            if (!value && this.mLVItemsByDaoKey != null) {
               this.mLVItemsByDaoKey.Clear();
               this.mLVItemsByDaoKey = null;
            }
            m_dataObjectArray = value;
         }
      }

      /// <summary>
      /// Picks one of twelve strings from the owner type, whether a menu text is wanted, and
      /// whether the text is the "show" action or the "showing" status. Standalone hosts and
      /// cluster compute resources share the host texts; any other owner type yields an empty
      /// string.
      /// </summary>
      private string GetSelfListHierarchyInfo(bool bShow, bool menuText) {
         string desc = string.Empty;

         if( (this.mManagedOwnerType == Inventory.Types.StandaloneHost) ||
             (this.mManagedOwnerType == Inventory.Types.ClusterComputeResource) ) {
            if (menuText) {
               if (bShow) {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowHostEntries;
               } else {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowingHostEntries;
               }
            } else {
               if (bShow) {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowHostEntries;
               } else {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowingHostEntries;
               }
            }
         } else if (this.mManagedOwnerType == Inventory.Types.ComputeResource) {
            if (menuText) {
               if (bShow) {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowClusterEntries;
               } else {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowingClusterEntries;
               }
            } else {
               if (bShow) {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowClusterEntries;
               } else {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowingClusterEntries;
               }
            }
         } else if (this.mManagedOwnerType == Inventory.Types.DataCenter) {
            if (menuText) {
               if (bShow) {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowDatacenterEntries;
               } else {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowingDatacenterEntries;
               }
            } else {
               if (bShow) {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowDatacenterEntries;
               } else {
                  desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowingDatacenterEntries;
               }
            }
         }

         return desc;
      }

      /// <summary>
      /// Offers exactly two choices, All and Self; Children is not listed here even though the
      /// other methods handle it.
      /// </summary>
      public ArrayList GetListHierarchyInfo() {
         ArrayList arrlist = new ArrayList();
         ListHierarchyInfo listhierarchyinfo;

         listhierarchyinfo = new ListHierarchyInfo(VpxClientCommonStrings.VpxClientCommon_ListViewData_Menu_ShowAllEntries,
                                                   ListHierarchy.All);
         arrlist.Add(listhierarchyinfo);

         listhierarchyinfo = new ListHierarchyInfo(GetSelfListHierarchyInfo(true, true),
                                                   ListHierarchy.Self);
         arrlist.Add(listhierarchyinfo);

         return arrlist;
      }

      /// <summary>
      /// Texts for the current choice; Children and any other value give an empty string.
      /// </summary>
      public string GetCurrListHierarchyInfo() {
         string desc = string.Empty;

         if (this.m_currListHierarchy == ListHierarchy.All) {
            desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowAllEntries;
         } else if (this.m_currListHierarchy == ListHierarchy.Self) {
            desc = GetSelfListHierarchyInfo(true, false);
         } else {
            desc = "";
         }

         return desc;
      }

      public string GetListHierarchyStatusInfo() {
         string desc = string.Empty;

         if (this.m_currListHierarchy == ListHierarchy.All) {
            desc = VpxClientCommonStrings.VpxClientCommon_ListViewData_ShowingAllEntries;
         } else if (this.m_currListHierarchy == ListHierarchy.Self) {
            desc = GetSelfListHierarchyInfo(false, false);
         } else {
            desc = "";
         }

         return desc;
      }

      /// <summary>
      /// The hierarchy flag is true only while the refresh runs and is reset afterwards.
      /// </summary>
      public void SetCurrListHierarchy(ListHierarchy listHierarchy) {
         this.m_currListHierarchy = listHierarchy;
         this.m_hierarchyChanged = true;
         this.DoRefresh();
         this.m_hierarchyChanged = false;
      }

      public ListHierarchy GetCurrListHierarchy() {
         return this.m_currListHierarchy;
      }

      /// <summary>
      /// Converts the hierarchy choice to a show-type string; an unknown value gives an empty
      /// string.
      /// </summary>
      protected string GetShowType() {
         if(m_currListHierarchy == ListHierarchy.All) {
            return "all";
         } else if(m_currListHierarchy == ListHierarchy.Self) {
            return "selfOnly";
         } else if(m_currListHierarchy == ListHierarchy.Children) {
            return "childrenOnly";
         }
         return "";
      }

      /// <summary>
      /// Self and Children map to their recursion options; All or any other value falls back to
      /// full recursion, and TaskRecursionOption does the same for tasks.
      /// </summary>
      protected Vmomi.Event.EventFilterSpec.RecursionOption EventRecursionOption {
         get {
            if(m_currListHierarchy == ListHierarchy.Self) {
               return Vmomi.Event.EventFilterSpec.RecursionOption.self;
            } else if(m_currListHierarchy == ListHierarchy.Children) {
               return Vmomi.Event.EventFilterSpec.RecursionOption.children;
            } else {
               return Vmomi.Event.EventFilterSpec.RecursionOption.all;
            }
         }
      }

      protected Vmomi.TaskFilterSpec.RecursionOption TaskRecursionOption {
         get {
            if(m_currListHierarchy == ListHierarchy.Self) {
               return Vmomi.TaskFilterSpec.RecursionOption.self;
            } else if(m_currListHierarchy == ListHierarchy.Children) {
               return Vmomi.TaskFilterSpec.RecursionOption.children;
            } else {
               return Vmomi.TaskFilterSpec.RecursionOption.all;
            }
         }
      }

      /// <summary>
      /// Acts only when the subitem holds a TextObject whose image differs from the new status,
      /// then updates the image, the stored text and the shown text together.
      /// </summary>
      protected void UpdateStatusSubitem(ListViewItem item, int subitemIndex, Vmomi.ManagedEntity.Status status) {
         TextObject statusText = GetObject(item.SubItems[subitemIndex]) as TextObject;
         int imageIndex = GetStatusImageIndex(status.ToString());
         if (statusText != null && statusText.ImageIndex != imageIndex) {
            statusText.ImageIndex = imageIndex;
            statusText.TextList[0] = GetStatusImageText(status.ToString());
            item.SubItems[subitemIndex].Text = statusText.TextList[0];
         }
      }

      public virtual bool CanFilterHierarchy {
         get {
            return false;
         }
      }

      /// <summary>
      /// When filtered rows are not cached, every row is reloaded first so the base filter sees the
      /// full set. m_filtered is set directly, after painting resumes, so the setter's cache drop
      /// does not run.
      /// </summary>
      private void DoFilterHelper(EvteTo.CustomControls.ColumnHeaderCollection columns, string text) {
         DisablePaint();
         if (!this.CacheFilteredItems) {
            AddItems();
         }
         base.DoFilter(columns, text);
         EnablePaint();
         m_filtered = true;
      }

      /// <summary>
      /// When initializing item, should also add
      /// the calls to setting item values because we now support
      /// show item meta info
      /// </summary>
      private void DoFilter_(EvteTo.CustomControls.ColumnHeaderCollection cols, string text) {
         // Marks the old in-view rows as out of view before filtering. If rows remain, the in-view
         // indices are marked under the populating flag and the list scrolls to the top; if none
         // remain, the server view is reset with no objects.
         ResetInViewItems(false, false);
         this.DoFilterHelper(cols, text);
         if (this.Items.Count > 0) {
            this.mPopulatingList = true;
            this.InitInViewItemsIndices();
            this.mPopulatingList = false;
            this.EnsureVisible(0);
         } else {
            mListView.Reset(null);
         }
      }

      /// <summary>
      /// Outside show-in-view mode the list filters locally at once. Otherwise the request is
      /// stored, the retriever is configured, and the filter is applied by AfterRetrieveContents
      /// when the retrieved data returns.
      /// </summary>
      public override void DoFilter(EvteTo.CustomControls.ColumnHeaderCollection columns, string text) {
         if (EnableShowInView == false) {
            DoFilterHelper(columns, text);
            return;
         }
         mFilterColumns = columns;
         mFilterText = text;
         this.ConfigureFiltering(columns, text);
         this.RetrieveContents(true);
      }

      /// <summary>
      /// A criterion matching values that contain the typed text.
      /// </summary>
      private static FilterCriterion CreateFilterCriterion(PropertyPath prop, string text) {
         return new FilterCriterion { Property = prop, ComparisonOperator = ComparisonOperator.Contains, Value = text };
      }

      /// <summary>
      /// Targets the custom-value property indexed by a value whose key is the attribute key, so
      /// only that custom attribute is matched.
      /// </summary>
      private static FilterCriterion CreateCustomAttrFilterCriterion(int attrKey, string text) {
         FilterCriterion filterCrit = new FilterCriterion();
         Vmomi.CustomFieldsManager.Value val = new Vmomi.CustomFieldsManager.Value();
         val.Key = attrKey;
         filterCrit.Property = VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue[val];
         filterCrit.ComparisonOperator = ComparisonOperator.Contains;
         filterCrit.Value = text;

         return filterCrit;
      }

      /// <summary>
      /// Translates the typed text to the enum keys whose display text matches and joins them with
      /// spaces; for example, two matching keys give a criterion value made of both keys separated
      /// by one space.
      /// </summary>
      private static FilterCriterion CreateEnumFilterCriterion(Type enumType, PropertyPath prop, string text) {
          string[] keys = VpxClient.Common.Globals.TheEnumTranslator.GetKeysMatchingTranslatedText(enumType, text);
          return CreateFilterCriterion(prop, string.Join(" ", keys));
      }

      /// <summary>
      /// If any column is calculated, no server criteria are built and the empty set clears server
      /// filtering; only the calculated columns' properties are collected for local matching.
      /// Otherwise each column gets criteria. The properties to retrieve become the union of the
      /// sort properties, WholeViewPropertySet and the filter properties.
      /// </summary>
      private void ConfigureFiltering(EvteTo.CustomControls.ColumnHeaderCollection columns, string text) {
         if (mFilterOrderRetriever == null) {
            mFilterOrderRetriever = this.CreateFilterOrderRetriever();
         }

         Utils.Set<FilterCriterion> crit = new Utils.Set<FilterCriterion>();
         _filterCalculatedProps.Clear();
         bool hasCalculatedColumns = HaveCalculatedColumns(columns);
         if (hasCalculatedColumns) {
             _filterCalculatedProps = CreateFilterCriteriaForCalculatedColumns(columns);
         } else {
             crit = CreateFilterCriteriaForNonCalculatedColumns(columns, text);
         }

         ICollection<PropertyPath> allProps = Utils.Collections.CollectionUtils.Combine(
                                             Utils.Collections.CollectionUtils.Combine(_orderCalculatedProps, WholeViewPropertySet), _filterCalculatedProps);
         this._currentState.Filter(columns);
         mFilterOrderRetriever.PropertiesToRetrieve = new Utils.ImmutableSet<PropertyPath>(allProps);
         this.mFilterOrderRetriever.FilteringCriteria = new Utils.ImmutableSet<FilterCriterion>(crit);
      }

      /// <summary>
      ///  In the live update mode, we don't have to filter calculated columns because we will be 
      ///  matching calculated columns based on the items in the view and not the whole collection. 
      ///  Here we need to keep track of all properties associated with calculated columns so 
      ///  that they can sent it to the service in the root object set.
      /// </summary>
      /// <param name="columns"></param>
      /// <returns></returns>
      private static Utils.Set<PropertyPath> CreateFilterCriteriaForCalculatedColumns(EvteTo.CustomControls.ColumnHeaderCollection columns) {
          // Collects every property behind every column with metadata; columns without metadata
          // add nothing.
          Utils.Set<PropertyPath> properties = new Utils.Set<PropertyPath>();
          foreach (ColumnHeader header in columns) {
             ColumnInfo info = Helper.GetColumnMetaData(header);
             if (info != null) {
                foreach (PropertyPath path in info.AssociatedProperties) {
                   properties.Add(path);
                }
             }
          }
          return properties;
      }

      /// <summary>
      /// A custom column backed only by the custom-value property gets one attribute criterion
      /// keyed by its column index; any other column gets one criterion per associated property,
      /// translated through the enum table when the column is an enum. Columns without metadata are
      /// skipped.
      /// </summary>
      private static Utils.Set<FilterCriterion> CreateFilterCriteriaForNonCalculatedColumns(EvteTo.CustomControls.ColumnHeaderCollection columns, string text) {
          Utils.Set<FilterCriterion> crit = new Utils.Set<FilterCriterion>();
          foreach (ColumnHeader header in columns) {
             ColumnInfo info = Helper.GetColumnMetaData(header);
             if (info != null) {
                if (info is CustomColumnInfo &&
                   info.AssociatedProperties != null &&
                   info.AssociatedProperties.Length == 1 &&
                   info.AssociatedProperties[0] == VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue) {
                   crit.Add(CreateCustomAttrFilterCriterion(((CustomColumnInfo)info).ColumnIndex, text));
                } else {
                   foreach (PropertyPath path in info.AssociatedProperties) {
                      if (info.IsEnum) {
                         FilterCriterion enumCrit = CreateEnumFilterCriterion(info.EnumType, path, text);
                         crit.Add(enumCrit);
                      } else {
                         FilterCriterion critK = CreateFilterCriterion(path, text);
                         crit.Add(critK);
                      }
                   }
                }
             }
          }
          return crit;
      }

      // Check if we at least have one calculated column in the set
      private static bool HaveCalculatedColumns(EvteTo.CustomControls.ColumnHeaderCollection columns) {
          foreach (ColumnHeader header in columns) {
              ColumnInfo info = Helper.GetColumnMetaData(header);
              if (info != null && info.IsCalculated) {
                  return true;
              }
          }
          return false;
      }

      /// <summary>
      /// Splits the column's properties: non-calculated ones are handed to the server for ordering,
      /// calculated ones are only fetched and sorted locally. When a calculated column is chosen,
      /// the server ordering set is therefore empty.
      /// </summary>
      private void ConfigureSorting(ColumnHeaderEx column) {
         if (mFilterOrderRetriever == null) {
            mFilterOrderRetriever = this.CreateFilterOrderRetriever();
         }

         Utils.Set<PropertyPath> nonCalculatedOrderProps = new Utils.Set<PropertyPath>();
         _orderCalculatedProps.Clear();
         ColumnInfo info = Helper.GetColumnMetaData(column);
         if (info != null) {
            foreach (PropertyPath path in info.AssociatedProperties) {
               if (!info.IsCalculated) {
                  nonCalculatedOrderProps.Add(path);
               } else {
                  _orderCalculatedProps.Add(path);
               }
            }
         }

         ICollection<PropertyPath> allProps = Utils.Collections.CollectionUtils.Combine(
                                             Utils.Collections.CollectionUtils.Combine(_orderCalculatedProps, WholeViewPropertySet), _filterCalculatedProps);
         this._currentState.Sort(column);
         mFilterOrderRetriever.PropertiesToRetrieve = new Utils.ImmutableSet<PropertyPath>(allProps);
         mFilterOrderRetriever.OrderingCriteria.ApplicableProperties = new Utils.ImmutableSet<PropertyPath>(nonCalculatedOrderProps);
      }

      /// <summary>
      /// When initializing item, should also add
      /// the calls to setting item values because we now support
      /// show item meta info
      /// </summary>
      /// <param name="index">ColummnHeaderEx index</param>
      private void DoSort_(int index) {
         // Marks the old in-view rows out, sorts, then marks the new in-view rows in and resets
         // the server view to exactly those objects.
         ResetInViewItems(false, false);
         base.DoSort(index);
         ManagedObjectArray vec = ResetInViewItems(true, true);
         if (vec != null && vec.Count > 0) {
            mListView.Reset(vec);
         }
      }

      /// <summary>
      /// This is called only in the live update mode. In non live update modes we sort
      /// at the Query Service itself.
      /// These notes "force" partial sorting refresh every time a column header is clicked.
      /// In the partial refresh process, we wait for the async call to the QSvc to come back
      /// and then repopulate the list. This approach makes sure that we dont repopulate 
      /// an already populated list.
      /// </summary>
      /// <param name="columnIndex"></param>
      /// <returns></returns>
      private Boolean ColumnWasFullyRetrieved(int columnIndex) {
         // An index seen for the first time is recorded as not yet retrieved.
         if (!mFullyRetrievedColumns.ContainsKey(columnIndex)) {
            mFullyRetrievedColumns.Add(columnIndex, false);
         }
         return mFullyRetrievedColumns[columnIndex];
      }

      private void ReinitializeFullyRetrievedColumns() {
         mFullyRetrievedColumns.Clear();
      }

      /// <summary>
      /// Outside show-in-view mode the base sort runs directly.
      /// </summary>
      protected override void DoSort(int index) {
         if (!EnableShowInView) {
            base.DoSort(index);
            return;
         }

         ColumnHeaderEx columnHeader = GetColumnHeader(index);
         ConfigureSorting(columnHeader);
         Boolean columnFullyRetrieved = ColumnWasFullyRetrieved(index);
         // Sorts locally at once when every row fits on screen or the column was already fetched.
         // For example, with 500 rows and 30 visible, the first click on a column starts a
         // retrieval and AfterRetrieveContents sorts, while a second click sorts locally.
         if (Items.Count <= CountVisibleRows || columnFullyRetrieved) {
            DoSort_(index);
         } else {
            mSortIndex = index;
            RetrieveContents(true);
         }
      }

      #endregion

      /// <summary>
      /// A whole custom-value array fills every custom column of the row; a single custom value
      /// updates only its column.
      /// </summary>
      private void UpdateCutomValues(ListViewItem item, Vmomi.Core.PropertyCollector.Change change) {
         if (!CanHaveCustomColumns || change == null) {
            return;
         }

         if (change.Name == VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue) {
            VpxDebug.Assert(change.Val is Vmomi.CustomFieldsManager.ValueArray);
            AddCustomSubitemContents(change.Val as Vmomi.CustomFieldsManager.ValueArray, item);
         } else if (change.Val is Vmomi.CustomFieldsManager.Value) {
            UpdateCustomValue(item, (Vmomi.CustomFieldsManager.Value) change.Val);
         }
      }

      /// <summary>
      /// Looks in the live rows first; when filtered, it falls back to the filter cache by
      /// GetItemID, and itemFromCache is true only when the row came from that cache.
      /// </summary>
      protected System.Windows.Forms.ListViewItem GetItem(object tag, out bool itemFromCache) {
         itemFromCache = false;
         System.Windows.Forms.ListViewItem item = null;
         if (!m_dictionary.Contains(tag)) {
            if (this.Filtered) {

               object id = GetItemID(tag);
               item = GetCachedItem(id);
               itemFromCache = item != null;
            }
         } else {
            item = m_dictionary[tag] as System.Windows.Forms.ListViewItem;
         }

         return item;
      }

      /// <summary>
      /// In array mode the row is found by data-object key, then in the filter cache; otherwise
      /// only managed-object tags are looked up.
      /// </summary>
      private System.Windows.Forms.ListViewItem GetItem(object tag) {
         System.Windows.Forms.ListViewItem item = null;
         if (m_dataObjectArray) {
            string daoKey = GetKey(tag);
            item = this.mLVItemsByDaoKey[daoKey] as System.Windows.Forms.ListViewItem;
            if (item == null && this.Filtered) {
               item = GetCachedItem(daoKey);
            }
         } else {
            ManagedObject mo = tag as ManagedObject;
            if (mo != null) {
               bool inCache = false;
               item = GetItem(mo, out inCache);
            }
         }
         return item;
      }

      /// <summary>
      /// In array mode the row is found by the array key at the top of the changed property path,
      /// so one update can address a single array element.
      /// </summary>
      private System.Windows.Forms.ListViewItem GetItem(ManagedObject updatedMO, Vmomi.Core.PropertyCollector.Change change, out bool itemFromCache) {
         itemFromCache = false;
         System.Windows.Forms.ListViewItem item = null;
         if (m_dataObjectArray) {
            item = this.mLVItemsByDaoKey[change.Name.Top.ArrayKey] as System.Windows.Forms.ListViewItem;
            if (item == null && this.Filtered) {
               item = GetCachedItem(change.Name.Top.ArrayKey);
               itemFromCache = item != null;
            }
         } else {
            item = this.GetItem(updatedMO, out itemFromCache);
         }
         return item;
      }

      /// <summary>
      /// The base class applies only custom-value changes; subclasses override this for their own
      /// columns. The cache copy is refreshed except during AddItem, which refreshes it once at the
      /// end.
      /// </summary>
      protected virtual void UpdateItem(System.Windows.Forms.ListViewItem item, Vmomi.Core.PropertyCollector.Change change) {
         if (item != null) {
            if (change.Name.IsSubPropertyOf(VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue)) {
               UpdateCutomValues(item, change);
            }
            if (!mAddingItem) {
               UpdateCachedItem(item);
            }
         }
      }

      protected virtual void UpdateItem(object tag, Vmomi.Core.PropertyCollector.ChangeArray changeSet) {
         bool itemFromCache = false;
         System.Windows.Forms.ListViewItem item = GetItem(tag, out itemFromCache);
         if (item != null) {
            // A live row that no longer passes the filter is removed after its update; a row from
            // the cache is left there.
            UpdateItem(item, changeSet);
            if (!itemFromCache && this.IsFilteredOut(item)) {
               RemoveItem(item, false);
            }
         }
      }

      private void UpdateItem(ManagedObject updatedMO, Vmomi.Core.PropertyCollector.Change change) {
         bool itemFromCache = false;
         System.Windows.Forms.ListViewItem item = GetItem(updatedMO, change, out itemFromCache);
         UpdateItem(item, change);
         if (!itemFromCache && item != null && IsFilteredOut(item)) {
            RemoveItem(item, false);
         }
      }

      /// <summary>
      /// Each change is guarded, so one failing change is traced and the rest still apply.
      /// </summary>
      protected virtual void UpdateItem(System.Windows.Forms.ListViewItem item, Vmomi.Core.PropertyCollector.ChangeArray changeSet) {
         foreach (Vmomi.Core.PropertyCollector.Change change in changeSet) {
            try {
               UpdateItem(item, change);
            } catch (Exception e) {
               Log.Trace(e, "listerror");
            }
         }
      }

      /// <summary>
      /// In show-in-view mode a row that is not in view is kept unless a bulk removal is running.
      /// </summary>
      protected virtual bool CanRemoveItem(System.Windows.Forms.ListViewItem item) {
         if (this.EnableShowInView) {
            ItemInfo info = item.Tag as ItemInfo;
            if (info != null && !info.InView && !this.RemovingItems) {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Managed objects are identified by Guid; any other tag returns String.Empty, so all such
      /// tags share one ID.
      /// </summary>
      public override object GetItemID(object itemTag) {
         if (itemTag is ManagedObject) {
            ManagedObject mo = (ManagedObject)itemTag;
            return mo.Guid;
         }
         return String.Empty;
      }

      /// <summary>
      /// Re-registers a row restored from the filter cache so later updates find it by tag.
      /// </summary>
      protected override void ItemAddedFromCache(System.Windows.Forms.ListViewItem item) {
         ItemInfo info = item.Tag as ItemInfo;
         if (info != null && !m_dictionary.Contains(info.Tag)) {
            m_dictionary.Add(info.Tag, item);
         }
      }

      public virtual System.Windows.Forms.ListViewItem AddItem(object tag) {
         return null;
      }

      /// <summary>
      /// Any publisher whose spec marks the object invisible hides it; with no publishers every
      /// object is shown.
      /// </summary>
      private bool CanShowItem(Object taggedMO) {
         if (_customDisplaySpecPublishers == null) {
            return true;
         }

         foreach (CustomDisplaySpecPublisher publisher in _customDisplaySpecPublishers) {
            CustomDisplaySpec spec = publisher.SpecFor(taggedMO);
            if (spec != null && !spec.Visible) {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// When initializing item, should also add
      /// the calls to setting item values because we now support
      /// show item meta info
      /// </summary>
      /// <param name="tag">guid is used as the tag</param>
      /// <param name="obj">Vmomi.PropertyValueArray. All of specified paths and their values.
      /// If null (undefined state) the AddItem will initialize to default values.
      /// </param>
      /// <returns></returns>
      public virtual System.Windows.Forms.ListViewItem AddItem(object tag, object obj) {
         // A null tag adds nothing and returns null.
         if (tag == null) {
            return null;
         }
         // An existing tag is treated as an update: in show-in-view mode the row is marked in view
         // if on screen, updated and removed if now filtered out; otherwise the duplicate is only
         // traced. Both paths return null.
         if (m_dictionary.Contains(tag)) {
            if (this.EnableShowInView) {
               System.Windows.Forms.ListViewItem liItem = (System.Windows.Forms.ListViewItem)m_dictionary[tag];
               ItemInfo info = liItem.Tag as ItemInfo;
               if (info != null && info.Tag != null && InViewableArea(liItem.Index)) {
                  info.InView = true;
               }
               this.UpdateItem(liItem, obj as Vmomi.Core.PropertyCollector.ChangeArray);
               if (IsFilteredOut(liItem)) {
                  RemoveItem(liItem, false);
               }
            } else {
               Log.Trace("Unable to add item." + tag.ToString() + " already added.");
            }
            return null;
         }

         System.Windows.Forms.ListViewItem item = null;
         try {
            // Reuses a row found by key or in the cache; otherwise builds a new one, registering
            // it under the tag before AddSubItems so lookups during filling find it.
            item = GetItem(tag);
            if (item == null) {
               item = new ListViewItem();
               item.Tag = CreateItemInfo(tag);
               m_dictionary.Add(tag, item);
               this.mAddingItem = true;
               if (CanHaveCustomColumns) {
                  AddEmptyCustomSubitems(item);
               }
               // A failed fill or a subitem count that differs from the column count rolls back
               // the registration and returns null; for example, 5 columns but 4 subitems rejects
               // the row.
               if (!this.AddSubItems(item, obj)) { // so column widths can be added
                  m_dictionary.Remove(tag);
                  this.mAddingItem = false;
                  Log.Trace("Unable to add subitems. tag: " + tag, Utils.Log.TraceType.Warning);
                  return null;
               }
               if (this.m_dataObjectArray) {
                  this.AddToDaoKeyDictionary(item);
               }
               if (item.SubItems.Count != this.Columns.Count) {
                  m_dictionary.Remove(tag);
                  RemoveDaoKey(item);
                  this.mAddingItem = false;
                  Log.Trace("subitems/columns count mismatch. tag: " + tag, Utils.Log.TraceType.Warning);
                  return null;
               }
               // In virtual mode the row is not placed in Items.
               if (!VirtualMode) {
                  item = Items.Add(item);
               }
            }
            UpdateCachedItem(item);
         } finally {
            this.mAddingItem = false;
         }

         // A row that fails the active filter is removed at once and null is returned.
         if (IsFilteredOut(item)) {
            RemoveItem(item, false);
            return null;
         } 

         // While the list is being populated, InView marking is left to OnInViewItemsChanged.
         if (EnableShowInView && !mPopulatingList) {
            ItemInfo info = item.Tag as ItemInfo;
            if (info != null && info.Tag != null) {
               info.InView = true;
            }
         }

         // Rows hidden by a display spec stay in the list but are not shown.
         if (!CanShowItem(tag)) {
            this.ShowItem(item, false);
         }
         return item;
      }

      /// <summary>
      /// Default fillers report success and add nothing; subclasses build the row's subitems.
      /// </summary>
      public virtual bool AddSubItems(System.Windows.Forms.ListViewItem item) {
         return true;
      }

      public virtual bool AddSubItems(System.Windows.Forms.ListViewItem item, object obj) {
         return true;
      }

      /// <summary>
      /// Clears both lookup maps along with the rows. The server views are kept while filtered or
      /// filtering, because filtering removes and re-adds rows that the views must still track.
      /// </summary>
      public override void RemoveItems(bool updateCache) {
         base.RemoveItems(updateCache);
         m_dictionary.Clear();
         if (mLVItemsByDaoKey != null) {
            mLVItemsByDaoKey.Clear();
         }
         if (this.EnableShowInView && this.Filtered == false && this.Filtering == false) {
            RemoveViews();
         }
      }

      /// <summary>
      /// With one server, rows are cleared unless the list shows data-object arrays without partial
      /// updates. With several servers, only rows that DoesItemBelongToService assigns to this
      /// service are removed, walking backwards so removals do not shift indices still to be
      /// visited.
      /// </summary>
      private void RemoveServiceItems(VmomiSupport.Service service, bool updateCache) {
         if (!MultiServerEnabled) {
            if (!this.ListsDataObjectArray || RequestsPartialUpdates) {
               this.RemoveItems(updateCache);
            }
         } else {
            for (int i = Items.Count - 1; i >= 0; --i) {
               ListViewItem item = Items[i];
               object tag = GetItemTag(item);
               if (DoesItemBelongToService(tag, service)) {
                  DoRemoveItem(tag);
               }
            }
            this.OnServiceItemsRemoved(service);
         }
      }

      /// <summary>
      /// Assigning the current container does nothing. Otherwise pending inline edits are finished,
      /// the old container is removed, and a non-null new one is added after its owner type is
      /// recorded; null leaves the list empty.
      /// </summary>
      protected virtual void SetManagedObject(ManagedObject mo) {
         if (this.ManagedObject == mo) {
            return;
         }
         this.FinishPendingInlineEditing();
         this.AddRemoveContainer(this.ManagedObject, false);
         if (mo == null) {
            return;
         }
         this.mManagedOwnerType = Inventory.GetType(mo);
         this.AddRemoveContainer(mo, true);
      }

      #region Service Hookup

      /// <summary>
      /// Hooking a service already present does nothing. Registering with the permissions and tags
      /// managers makes contents reload when those change; virtual-machine lists also register for
      /// fault-tolerance data, and custom columns get a custom-fields filter.
      /// </summary>
      private void HookupService(VmomiSupport.Service service) {
         if (_services.Contains(service)) {
            return;
         }
         _services.Add(service);

         // make sure that contents are reloaded when user permissions change
         if (ListsEntitiesOfType(typeof(Vmomi.ManagedEntity))) {
            service.PermissionsManager.AddDataSource(this);

            // the ListView might list tags directly, e.g. DatastoreList
            service.ManagedEntityTagsManager.AddDataSource(this);
         }

         if (ListsEntitiesOfType(typeof(Vmomi.VirtualMachine))) {
            service.VMFTConfigDataManager.AddDataSource(this);
         }

         if (CanHaveCustomColumns) {
            Vmomi.Core.PropertyCollector.FilterSpec customFieldsFilterSpec = GetCustomFieldsFilterSpec(service);
            UpdatesManager um = service.UpdatesManager;
            FilterCreationHandler nullHandler = null;
            um.CreateFilter(nullHandler,
                                    customFieldsFilterSpec, true, this.OnCustomFieldsUpdate);
         }

         if (_customDisplaySpecPublishers != null) {
            foreach (CustomDisplaySpecPublisher publisher in _customDisplaySpecPublishers) {
               publisher.AddService(service);
            }
         }
      }

      /// <summary>
      /// Reverses HookupService; permission registration is removed only when the manager is the
      /// PermissionsManager2 kind.
      /// </summary>
      private void UnhookService(VmomiSupport.Service service) {
         if (ListsEntitiesOfType(typeof(Vmomi.ManagedEntity))) {
            VmomiSupport.PermissionsManager2 permManager = service.PermissionsManager as VmomiSupport.PermissionsManager2;
            if (permManager != null) {
               permManager.RemoveDataSource(this);
            }
            service.ManagedEntityTagsManager.RemoveDataSource(this);
         }
         if (ListsEntitiesOfType(typeof(Vmomi.VirtualMachine))) {
            service.VMFTConfigDataManager.RemoveDataSource(this);
         }
         if (CanHaveCustomColumns) {
            UpdatesManager um = service.UpdatesManager;
            um.RemoveAssociatedFilters(this.OnCustomFieldsUpdate);
         }
      }

      #endregion

      /// <summary>
      /// Ends loading, clears rows, content filters and the history collector, then forgets all
      /// containers, owners and services; with no containers it does nothing.
      /// </summary>
      private void RemoveManagedObjectsData() {
         if (_managedObjects.Count == 0) {
            return;
         }

         if (Loading) {
            Loading = false;
         }
         this.RemoveItems(true);
         this.DestroyContentFilters();
         this.DestroyHistoryCollector();
         _managedObjects.Clear();
         _propertyOwners.Clear();
         _services.Clear();
      }

      #region Request

      [Browsable(false)]
      public ManagedObject ManagedObject {
         get {
            // With several containers outside multi-server mode this asserts, then still returns
            // the first container, or null when there are none.
            if (_managedObjects.Count > 1 && !MultiServerEnabled) {
               _managedObjects[0].Service.VIDebug.Assert(false, "Singular ManagedObject get should be called only if the list is supposed to belong to only one entity.");
            }
            if (_managedObjects.Count <= 0) {
               return null;
            }
            return _managedObjects[0];
         }
      }

      [Browsable(false)]
      public Inventory.Types ManagedOwnerType {
         get {
            return this.mManagedOwnerType;
         }
      }

      /// <summary>
      /// Traverses only into the server view; ListViewObjectSpec below also attaches
      /// SecondaryTraversalSpec under that traversal.
      /// </summary>
      protected Vmomi.Core.PropertyCollector.ObjectSpec ListViewOnlyObjectSpec {
         get {
            return GetViewOnlyObjectSpec(mListView, ((VmomiSupport.MetaTypes.Vmomi.View.ManagedObjectView)VmomiSupport.MetaTypes.Vmomi.View.ListView.PropertyPath).View);
         }
      }

      private Vmomi.Core.PropertyCollector.ObjectSpec ListViewObjectSpec {
         get {
            return GetViewObjectSpec(mListView, ((VmomiSupport.MetaTypes.Vmomi.View.ManagedObjectView)VmomiSupport.MetaTypes.Vmomi.View.ListView.PropertyPath).View);
         }
      }

      /// <summary>
      /// Starts at the view object and traverses its view property, so the filter covers exactly
      /// the objects currently in the view; returns null when there is no view.
      /// </summary>
      private Vmomi.Core.PropertyCollector.ObjectSpec GetViewObjectSpec(ManagedObject viewMO, PropertyPath traversalPath) {
         if (viewMO == null) {
            return null;
         }
         Vmomi.Core.PropertyCollector.ObjectSpec objectSpec = Vmomi.Core.PropertyCollector.ObjectSpec.NewInstance();
         objectSpec.Obj = viewMO;
         Vmomi.Core.PropertyCollector.TraversalSpec viewTravSpec = Vmomi.Core.PropertyCollector.TraversalSpec.NewInstance();
         viewTravSpec.Type = viewMO.GetType();
         viewTravSpec.Path = traversalPath;
         objectSpec.SelectSet.Append(viewTravSpec);
         Vmomi.Core.PropertyCollector.TraversalSpec secondaryTraversalSpec = this.SecondaryTraversalSpec;
         if (secondaryTraversalSpec != null) {
            viewTravSpec.SelectSet.Append(secondaryTraversalSpec);
         }
         return objectSpec;
      }

      private Vmomi.Core.PropertyCollector.ObjectSpec GetViewOnlyObjectSpec(ManagedObject viewMO, PropertyPath traversalPath) {
         if (viewMO == null) {
            return null;
         }
         Vmomi.Core.PropertyCollector.ObjectSpec objectSpec = Vmomi.Core.PropertyCollector.ObjectSpec.NewInstance();
         objectSpec.Obj = viewMO;
         Vmomi.Core.PropertyCollector.TraversalSpec viewOnlyTravSpec = Vmomi.Core.PropertyCollector.TraversalSpec.NewInstance();
         viewOnlyTravSpec.Type = viewMO.GetType();
         viewOnlyTravSpec.Path = traversalPath;
         objectSpec.SelectSet.Append(viewOnlyTravSpec);
         return objectSpec;
      }

      /// <summary>
      /// Marks the list as being modified and subscribes for the retriever's results;
      /// mModifyingList stays set until OnFilteredSortedDataRetrived finishes. A failure here ends
      /// loading, clears the flag and shows the exception.
      /// </summary>
      protected void RetrieveContents(bool showLoading) {
         try {
            mModifyingList = true;
            if (showLoading) {
               Loading = true;
            }
            if (mFilterOrderRetriever == null) {
               mFilterOrderRetriever = this.CreateFilterOrderRetriever();
            }
            mFilterOrderRetriever.SubscribeForUpdates(OnFilteredSortedDataRetrived);
         } catch(Exception e) {
            if (Loading) {
               Loading = false;
            }
            mModifyingList = false;
            Dialogs.ShowException(e);
         }
      }

      /// <summary>
      /// On error the message is shown, the subscription dropped and the previous state restored;
      /// the finally block clears Loading and mModifyingList on both paths.
      /// </summary>
      private void OnFilteredSortedDataRetrived(ObjectSetEventArgs<ObjectView<Vmomi.ManagedEntity>> args) {
         try {
            if (args.Error != null) {
               Log.Trace(args.Error);
               string errorMessage = FormatErrorMessage(args.Error);
               this.DoDisplayMessage(errorMessage);
               if (mFilterOrderRetriever != null) {
                  mFilterOrderRetriever.UnsubscribeFromUpdates(OnFilteredSortedDataRetrived);
               }
               this._currentState = _previousState;
               return;
            }

            this.BeginUpdate();
            this.BeforeRetrieveContents();
            // Each returned entity is matched to its live row, else its cached row by ID; entities
            // without a row are skipped.
            foreach(ObjectView<Vmomi.ManagedEntity> entityView in args.Entities) {
               ListViewItem item;
               if(m_dictionary.Contains(entityView.Entity)) {
                  item = m_dictionary[entityView.Entity] as ListViewItem;
               } else {
                  item = GetCachedItem(GetItemID(entityView.Entity));
               }

               if(item != null) {
                  UpdateItem(item, entityView);
               }
            }
            this.AfterRetrieveContents();
         } catch(Exception e) {
            Log.Trace(e.Message);
         } finally {
            if (Loading) {
               Loading = false;
            }
            mModifyingList = false;
            this.EndUpdate();
         }
      }

      /// <summary>
      /// Joins the messages of the exception and each inner exception, one per line; an outer "A"
      /// wrapping "B" gives "A" then "B" on separate lines.
      /// </summary>
      private static string FormatErrorMessage(Exception e) {
         Exception excep = e;
         StringBuilder buff = new StringBuilder();
         while (excep != null) {
            buff.AppendLine(excep.Message);
            excep = excep.InnerException;
         }
         return buff.ToString();
      }

      /// <summary>
      /// The default only refreshes the cached copy of the row; subclasses read the entity view
      /// into the subitems.
      /// </summary>
      protected virtual void UpdateItem(ListViewItem item, ObjectView<Vmomi.ManagedEntity> entityView) {
         this.UpdateCachedItem(item);
      }

      protected virtual void BeforeRetrieveContents() {
      }

      /// <summary>
      /// Applies, in priority order, a pending sort, a pending filter, or else a re-run of the
      /// parent's current filter followed by a re-sort of the sorted column. Columns handled here
      /// are marked fully retrieved, so repeat requests sort or filter locally.
      /// </summary>
      protected virtual void AfterRetrieveContents() {
         if (mSortIndex != -1) {
            DoSort_(mSortIndex);
            mFullyRetrievedColumns[mSortIndex] = true;
            mSortIndex = -1;
         } else if (mFilterColumns != null) {
            DoFilter_(mFilterColumns, mFilterText);
            foreach (ColumnHeader header in mFilterColumns) {
               mFullyRetrievedColumns[header.Index] = true;
            }
            mFilterColumns = null;
            mFilterText = "";
         } else {
            if (Filtered) {
               ViewData viewData = Parent as ViewData;
               if (viewData != null) {
                  DoFilter_(viewData.FilterControl.FilterColumns, viewData.FilterControl.FilterText);
               }
            }
            int sortedColumnIndex = this.GetSortedColumnIndex();
            if (sortedColumnIndex != -1) {
               this.ReverseSortOrder(sortedColumnIndex);
               DoSort_(sortedColumnIndex);
            }
         }
      }

      /// <summary>
      /// Default says every row is initialized; subclasses that load rows lazily override it.
      /// </summary>
      protected virtual bool ItemInitialized(int index) {
         return true;
      }

      /// <summary>
      /// Collects rows entering view that are not yet marked or, under ForceChange, all of them,
      /// skipping entities removed by the live provider. During population or ForceChange the
      /// server view is reset to exactly that set; otherwise rows leaving view are unmarked and
      /// both lists go to Modify.
      /// </summary>
      protected override void OnInViewItemsChanged(InViewItemsChangedEventArgs e) {

         base.OnInViewItemsChanged(e);
         // mModifyingList is set and cleared here only if no caller already holds it.
         bool subscribed = this.mModifyingList;
         try {
            if (!subscribed) {
               this.mModifyingList = true;
            }
            ManagedObjectArray vecAddToView = new ManagedObjectArray();
            int index;
            for (index = e.StartIndexIn; index <= e.EndIndexIn; ++index) {
               ListViewItem item = (ListViewItem)this.Items[index];

               if (this.IsIntegralItem(item)) {
                  continue;
               }
               ItemInfo info = item.Tag as ItemInfo;
               if (info != null && info.Tag != null) {
                  if (info.InView == false || e.ForceChange) {
                     if (e.ForceChange) {
                        info.InView = false;
                     } else {
                        info.InView = true;
                     }
                     if (!mRemovedItemsCache.Contains(info.Tag as Vmomi.ManagedEntity)) {
                        vecAddToView.Append(info.Tag as ManagedObject);
                     }
                  }
               }
            }

            if (vecAddToView.Count > 0 && (mPopulatingList || e.ForceChange)) {
               if (e.ForceChange) {
                  mListView.Reset(null);
               }
               mListView.Reset(vecAddToView);
            } else {
               ManagedObjectArray vecRemoveFromView = new ManagedObjectArray();

               for (int outIndex = e.StartIndexOut; outIndex <= e.EndIndexOut; ++outIndex) {
                  ListViewItem item = (ListViewItem)this.Items[outIndex];

                  if (this.IsIntegralItem(item)) {
                     continue;
                  }
                  ItemInfo info = item.Tag as ItemInfo;
                  if (info != null && info.Tag != null) {
                     if (info.InView) {
                        info.InView = false;
                        vecRemoveFromView.Append(info.Tag as ManagedObject);
                     }
                  }
               }

               if (vecAddToView.Count > 0 || vecRemoveFromView.Count > 0) {
                  // Shows loading when either edge of the entering range is not initialized, and
                  // advances the initialized total by the range size; for example, indices 40 to
                  // 59 add 20, and with 100 rows population is complete once the total reaches
                  // 100.
                  if (!ItemInitialized(e.StartIndexIn) || !ItemInitialized(e.EndIndexIn)) {
                     this.Loading = true;
                     if (this.PopulatingListComplete == false) {
                        this.mInitializedItemsTotal += (e.EndIndexIn - e.StartIndexIn + 1);
                        if (this.mInitializedItemsTotal >= this.Items.Count) {
                           this.PopulatingListComplete = true;
                        }
                     }
                  }
                  mListView.Modify(vecAddToView, vecRemoveFromView);
               }
            }
         } finally {
            if (!subscribed) {
               mModifyingList = false;
            }
         }
      }

      /// <summary>
      /// In show-in-view mode one spec traverses the server view. Otherwise each property owner
      /// gets a spec that skips the owner itself when listing managed objects, collecting only the
      /// traversed objects, and keeps it when listing data-object arrays, whose data lives on the
      /// owner.
      /// </summary>
      protected virtual Vmomi.Core.PropertyCollector.ObjectSpecArray ObjectSpecs {
         get {
            Vmomi.Core.PropertyCollector.ObjectSpecArray objectSpecs = new Vmomi.Core.PropertyCollector.ObjectSpecArray();
            if (EnableShowInView) {
               Vmomi.Core.PropertyCollector.ObjectSpec objectSpec = ListViewObjectSpec;
               if (objectSpec != null) {
                  objectSpecs.Append(objectSpec);
               }
            } else {
               foreach (ManagedObject managedOwner in _propertyOwners.Values) {
                  Vmomi.Core.PropertyCollector.ObjectSpec objectSpec = Vmomi.Core.PropertyCollector.ObjectSpec.NewInstance();
                  objectSpec.Obj = managedOwner;
                  objectSpec.Skip = !this.m_dataObjectArray;
                  objectSpec.SelectSet = this.TraversalSpecs;

                  Vmomi.Core.PropertyCollector.TraversalSpec sts = this.SecondaryTraversalSpec;
                  if(sts != null) {
                     AppendTraversalSpec(objectSpec.SelectSet, sts);
                  }

                  objectSpecs.Append(objectSpec);
               }
            }
            return objectSpecs;
         }
      }

      /// <summary>
      /// Recurses into nested traversal specs before appending, so travSpec ends up under every
      /// traversal level; with traversal A containing B, B gets it first, then A.
      /// </summary>
      private void AppendTraversalSpec(Vmomi.Core.PropertyCollector.SelectionSpecArray selSpecs, Vmomi.Core.PropertyCollector.TraversalSpec travSpec) {
         foreach (Vmomi.Core.PropertyCollector.SelectionSpec selSpec in selSpecs) {
            if (!(selSpec is Vmomi.Core.PropertyCollector.TraversalSpec)) {
               continue;
            }
            Vmomi.Core.PropertyCollector.TraversalSpec folderTravSpec = (Vmomi.Core.PropertyCollector.TraversalSpec)selSpec;
            AppendTraversalSpec(folderTravSpec.SelectSet, travSpec);
            folderTravSpec.SelectSet.Append(travSpec);
         }
      }

      /// <summary>
      /// Returns an empty map, and so no filters, when there are no property specs. In show-in-view
      /// mode it also creates the server list view seeded with the in-view rows, using the first
      /// container's service, and returns an empty map if that object is gone. Object specs are
      /// then grouped into one filter spec per service, all sharing the same property specs array.
      /// </summary>
      private VirtualInfrastructure.Utils.ReadOnlyMap<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec> FilterSpecs {
         get {
            Dictionary<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec> serviceToFilterSpec = new Dictionary<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec>(1);
            Vmomi.Core.PropertyCollector.PropertySpecArray propSpecs = this.PropertySpecs;
            if (propSpecs == null) {
               return new Utils.ImmutableMap<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec>(serviceToFilterSpec);
            }
            if (this.mExtraPropertiesRequested != null && this.mExtraPropertiesRequested.Count > 0) {
               foreach (Vmomi.Core.PropertyCollector.PropertySpec extraPropSpec in this.mExtraPropertiesRequested) {
                  AddPropertySpecIfNeeded(propSpecs, extraPropSpec);
               }
            }
            if (EnableShowInView) {
               try {
                  ManagedObject srv = ManagedObject;
                  ManagedObjectArray vecRetrieveAttrObj = new ManagedObjectArray();

                  if (Items.Count > 0) {

                     SetInitialInViewItemsIndices();
                     // If the in-view range already reaches the last row, nothing remains to
                     // populate.
                     if (this.InViewItemsEndIndex == this.Items.Count - 1) {
                        this.PopulatingListComplete = true;
                     }
                     for (int i = this.InViewItemsStartIndex; i <= this.InViewItemsEndIndex; ++i) {
                        this.VpxDebug.Assert(i >= 0 && i < this.Items.Count);
                        if (i >= 0 && i < this.Items.Count) {
                           ListViewItem item = this.Items[i];
                           ItemInfo info = item.Tag as ItemInfo;
                           if (info != null && info.Tag != null) {
                              vecRetrieveAttrObj.Append(info.Tag as ManagedObject);
                           }
                        }
                     }
                  }

                  mListView = srv.Service.ServiceInstanceContent.ViewManager.CreateListView(vecRetrieveAttrObj);

               } catch (Vmomi.Fault.ManagedObjectNotFound e) {
                  Log.Trace(e);
                  return new Utils.ImmutableMap<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec>(serviceToFilterSpec);
               }
               PopulatingList = true;
            }
            Vmomi.Core.PropertyCollector.ObjectSpecArray objectSpecs = this.ObjectSpecs;
            foreach (Vmomi.Core.PropertyCollector.ObjectSpec objectSpec in objectSpecs) {
               VmomiSupport.Service service = objectSpec.Obj.Service;
               Vmomi.Core.PropertyCollector.FilterSpec filterSpec;
               if (!serviceToFilterSpec.ContainsKey(service)) {
                  filterSpec = Vmomi.Core.PropertyCollector.FilterSpec.NewInstance();
                  filterSpec.PropSet = propSpecs;
                  serviceToFilterSpec[service] = filterSpec;
               } else {
                  filterSpec = serviceToFilterSpec[service];
               }
               filterSpec.ObjectSet.Append(objectSpec);
            }
            return new Utils.ImmutableMap<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec>(serviceToFilterSpec);
         }
      }

      #endregion

      #region Data / Results

      [Browsable(false)]
      protected bool CanHaveCustomColumns {
         get {
            return this.mCanHaveCustomColumns;
         }
         set {
            this.mCanHaveCustomColumns = value;
         }
      }

      /// <summary>
      /// Watches only the custom-fields manager's field definitions, which drive AddColumns,
      /// AddCustomColumn and the rename handlers.
      /// </summary>
      private static Vmomi.Core.PropertyCollector.FilterSpec GetCustomFieldsFilterSpec(VmomiSupport.Service service) {
         Vmomi.Core.PropertyCollector.FilterSpec customFieldsFilter = Vmomi.Core.PropertyCollector.FilterSpec.NewInstance();
         customFieldsFilter.PropSet = PropertyOps.ToPropSpecs(new PropertyPath[] {
				   VmomiSupport.MetaTypes.Vmomi.CustomFieldsManager.PropertyPath.Field
			   });
         Vmomi.Core.PropertyCollector.ObjectSpec objectSpec = Vmomi.Core.PropertyCollector.ObjectSpec.NewInstance();
         objectSpec.Obj = service.ServiceInstanceContent.CustomFieldsManager;
         customFieldsFilter.ObjectSet.Append(objectSpec);
         return customFieldsFilter;
      }

      /// <summary>
      /// Adds a column per field definition; an exception is traced and the remaining definitions
      /// are skipped.
      /// </summary>
      private void AddColumns(Vmomi.Core.PropertyCollector.Change change) {
         try {
            Vmomi.CustomFieldsManager.FieldDefArray tags = change.Val as Vmomi.CustomFieldsManager.FieldDefArray;
            foreach (Vmomi.CustomFieldsManager.FieldDef f in tags) {
               AddCustomColumn(f);
            }
         } catch (Exception e) {
            Log.Trace(e.Message);
         }
      }

      /// <summary>
      /// Add the column that is defined in the custom type
      /// for accepting custom value.
      /// set the column header name as the field name and
      /// set the column tag as the field key.
      /// </summary>
      /// <param name="tag">FieldDef</param>
      /// <returns></returns>
      protected virtual ColumnHeaderEx AddCustomColumn(object tag) {
         // Fields that do not apply to a listed type add no column. The column's info carries the
         // field key as its column index, which FindColumnKey and UpdateCustomValue match on; each
         // existing row gets an empty subitem so subitem counts stay equal to column counts.
         VpxDebug.Assert(tag is Vmomi.CustomFieldsManager.FieldDef, "incorrect input type");
         VpxDebug.Assert((_managedObjects.Count > 0), "no ManagedObject selected");
         try {
            Vmomi.CustomFieldsManager.FieldDef f = (Vmomi.CustomFieldsManager.FieldDef) tag;
            if (!CustomFieldAppliesToAListedType(f)) {
               return null;
            }
            CustomColumnInfo info = new CustomColumnInfo(false, VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue, f.Key);
            ColumnHeaderEx ch = AddColumn(info, f.Name);
            ch.Custom = true;
            ch.CanEdit = true;
            ch.CanDrag = true;
            ch.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
            for (int i = 0; i < this.Items.Count; ++i) {
               System.Windows.Forms.ListViewItem item = this.Items[i];
               item.SubItems.Add("");
            }
            return ch;
         } catch (Exception ex) {
            Log.Trace(ex.Message);
            return null;
         }
      }

      /// <summary>
      /// Fields whose lowercased name contains the reserved marker are excluded. A field bound to a
      /// type applies when any listed type is assignable to it; a field without a type, or a list
      /// without listed types, accepts the field.
      /// </summary>
      private bool CustomFieldAppliesToAListedType(Vmomi.CustomFieldsManager.FieldDef field) {
         if (!CanHaveCustomColumns) {
            return false;
         }
         if (field.Name.ToLower().Contains(Helper.LAB_MANAGER_CUSTOM_FIELDS_SPACE)) {
            return false;
         }
         if (field.ManagedObjectType != null && ListedTypes != null) {
            foreach (Type t in ListedTypes) {
               if (field.ManagedObjectType.IsAssignableFrom(t)) {
                  return true;
               }
            }
            return false;
         }
         return true;
      }

      private void RemoveCustomColumn(object tag) {
         // The array key arrives as a string and is parsed into the integer field key.
         int key = Convert.ToInt32((string)tag);
         ColumnHeaderEx column = FindColumnKey(key);
         if (column != null) {
            RemoveColumn(column);
            DisableSubitemSelection();
         }
      }

      protected virtual void DisableSubitemSelection() {
      }

      private void RenameCustomColumnFromFieldDef(object tag, string text) {
         VpxDebug.Assert(tag is Vmomi.CustomFieldsManager.FieldDef);
         ColumnHeaderEx column = FindColumnKey(((Vmomi.CustomFieldsManager.FieldDef)tag).Key);
         if (column != null) {
            RenameColumn(column, text);
         }
      }

      private void RenameCustomColumn(object tag, string text) {
         ColumnHeaderEx column = FindColumnKey(tag);
         if (column != null) {
            this.RenameColumn(column, text);
         }
      }

      /// <summary>
      /// Finds a custom column whose key matches and whose index is not -1, so a column not
      /// currently placed in the list is not returned.
      /// </summary>
      private ColumnHeaderEx FindColumnKey(object tag) {
         VpxDebug.Assert(tag is int);
         for (int i = 0; i < m_columns.Count; ++i) {
            ColumnHeaderEx column = m_columns[i];
            if (column.Tag is CustomColumnInfo && column.Custom == true) {
               int key = ((CustomColumnInfo)column.Tag).ColumnIndex;
               int iKey = (int)tag;
               if (key == iKey && column.Index != -1) {
                  return column;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Pads the row with blanks, then fills custom values into the row registered under tag in
      /// m_dictionary.
      /// </summary>
      private void AddCustomFields(ListViewItem item, object tag, object obj) {
         AddEmptyCustomSubitems(item);
         Vmomi.Core.PropertyCollector.ChangeArray vecObj = obj as Vmomi.Core.PropertyCollector.ChangeArray;
         if (vecObj == null) {
            return;
         }
         foreach (Vmomi.Core.PropertyCollector.Change change in vecObj) {
            if (change.Name == VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue) {
               Vmomi.CustomFieldsManager.ValueArray vecTags = (Vmomi.CustomFieldsManager.ValueArray)change.Val;
               this.AddCustomSubitemContents(vecTags, (ListViewItem)m_dictionary[tag]);
            }
         }
      }

      /// <summary>
      /// Adds a blank for each custom column beyond the current subitem count; a row with 3
      /// subitems and custom columns at indices 3 and 4 gets two blanks.
      /// </summary>
      private void AddEmptyCustomSubitems(ListViewItem item) {
         foreach (ColumnHeaderEx column in this.ColumnsEx) {
            if (column.Custom && column.Index != -1 && column.Index >= item.SubItems.Count) {
               item.SubItems.Add("");
            }
         }
      }

      private void AddCustomSubitemContents(Vmomi.CustomFieldsManager.ValueArray customVals, ListViewItem item) {
         if (customVals == null) {
            return;
         }
         foreach (Vmomi.CustomFieldsManager.Value val in customVals) {
            UpdateCustomValue(item, val);
         }
      }

      /// <summary>
      /// Same dispatch as UpdateCutomValues, for properties read as dynamic properties; a null
      /// value is ignored.
      /// </summary>
      protected void UpdateCustomSubitems(ListViewItem item, Vmomi.DynamicProperty prop) {
         if (!CanHaveCustomColumns || prop == null || prop.Val == null) {
            return;
         }
         if (prop.Name==VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue) {
            this.VpxDebug.Assert(prop.Val is Vmomi.CustomFieldsManager.ValueArray);
            this.AddCustomSubitemContents(prop.Val as Vmomi.CustomFieldsManager.ValueArray, item);
         } else if (prop.Val is Vmomi.CustomFieldsManager.Value) {
            UpdateCustomValue(item, (Vmomi.CustomFieldsManager.Value) prop.Val);
         }
      }

      /// <summary>
      /// Only string values are shown; each placed custom column with the value's key gets the
      /// text.
      /// </summary>
      private void UpdateCustomValue(System.Windows.Forms.ListViewItem item, Vmomi.CustomFieldsManager.Value val) {
         if (val is Vmomi.CustomFieldsManager.StringValue) {
            string value = ((Vmomi.CustomFieldsManager.StringValue)val).Value;
            foreach (ColumnHeaderEx column in this.ColumnsEx) {
               if (column.Custom && column.Tag is CustomColumnInfo && ((CustomColumnInfo) column.Tag).ColumnIndex == val.Key && column.Index != -1) {
                  item.SubItems[column.Index].Text = value;
               }
            }
         }
      }

      /// <summary>
      /// A custom column can be edited only on an initialized row and only with the
      /// set-custom-field privilege on the row's entity; other columns are editable.
      /// </summary>
      private bool CanEditCustomField(ListViewItem item, int index) {
         if (this.CustomColumn(index)) {
            if (EnableShowInView && !this.ItemInitialized(item.Index)) {
               return false;
            }
            Vmomi.ManagedEntity mo = (Vmomi.ManagedEntity)GetItemTag(item);
            return Util.Helper.CheckPrivilegeOnEntity(mo, VmomiSupport.PrivilegeIds.Global.SetCustomField);
         }
         return true;
      }

      /// <summary>
      /// In show-in-view mode the edit hint is cancelled for rows whose data has not been loaded
      /// yet.
      /// </summary>
      protected override void OnBeforeInlineEditHint(object sender, BeforeInlineEditHintEventArgs e) {
         if (EnableShowInView == true) {
            e.Cancel = !this.ItemInitialized(e.Item.Index);
         }
      }

      public override bool OnBeginEdit(System.Windows.Forms.ListViewItem item,
                                       System.Windows.Forms.ListViewItem.ListViewSubItem subItem,
                                       object tag) {
         return CanEditCustomField(item, m_textBoxIndex);
      }

      /// <summary>
      /// Writes the edited text to the server as the custom field value; an error is shown and the
      /// edit escaped, and the method still returns true.
      /// </summary>
      public override bool OnEndEdit(System.Windows.Forms.ListViewItem item, string text, object tag) {
         bool ret = true;

         Cursor.Current = Cursors.WaitCursor;
         try {
            if (CustomColumn(this.m_textBoxIndex)) {
               Vmomi.ManagedEntity mo = this.GetItemTag(item) as Vmomi.ManagedEntity;
               if (mo != null && tag is CustomColumnInfo) {
                  mo.Service.ServiceInstanceContent.CustomFieldsManager.SetField(mo, ((CustomColumnInfo)tag).ColumnIndex, text);
               }
            }
         } catch (Exception ex) {
            this.DoDisplayMessage(ex.Message);
            this.EscapeEdit = true;
         }

         Cursor.Current = Cursors.Arrow;
         return ret;
      }

      /// <summary>
      /// Drops the old content filters, then creates one new filter per service feeding OnUpdate;
      /// with custom columns the custom-value property is added for every listed type first.
      /// </summary>
      private void AddItemsHelper() {
         if (m_dataObjectArray) {
            Loading = true;
         }

         DestroyContentFilters();
         Utils.ReadOnlyMap<VmomiSupport.Service, Vmomi.Core.PropertyCollector.FilterSpec> serviceToFilterSpec = this.FilterSpecs;
         foreach(VmomiSupport.Service service in serviceToFilterSpec.Keys) {
            Vmomi.Core.PropertyCollector.FilterSpec spec = serviceToFilterSpec[service];
            if(CanHaveCustomColumns) {
               Vmomi.Core.PropertyCollector.PropertySpec customFieldsSpec = PropertyOps.ToPropertySpec(VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue);
               this.AddPropertySpecIfNeeded(spec.PropSet, customFieldsSpec);
            }

            UpdatesManager um = service.UpdatesManager;
            um.CreateFilter(null, spec, m_partialUpdates, this.OnUpdate);
         }
      }

      /// <summary>
      /// Add property spec if current list type is a subclass of the spec. For
      /// example, host list can use this type to property specs.
      /// </summary>
      /// <param name="propSet"></param>
      /// <param name="spec"></param>
      private void AddPropertySpecIfNeeded(Vmomi.Core.PropertyCollector.PropertySpecArray propSet, Vmomi.Core.PropertyCollector.PropertySpec spec) {
         // For each listed type strictly deriving from the spec's type, a copy of the path set
         // under that listed type is merged into the set; a listed type equal to the spec type
         // adds nothing.
         foreach (Type t in mListedTypes) {
            if (t.IsSubclassOf(spec.Type)) {
               Vmomi.Core.PropertyCollector.PropertySpec hostCustomFieldsSpec = Vmomi.Core.PropertyCollector.PropertySpec.NewInstance();
               hostCustomFieldsSpec.Type = t;
               hostCustomFieldsSpec.PathSet = spec.PathSet;
               PropertyOps.Merge2ndInto1st(propSet, hostCustomFieldsSpec);
            }
         }
      }

      /// <summary>
      /// A full reload: every row is removed before the filters are rebuilt.
      /// </summary>
      public virtual void AddItems() {
         this.RemoveItems(true);
         AddItemsHelper();
      }

      #endregion

      #region Implementation

      /// <summary>
      /// Remove the internal dictionary reference
      /// to _item
      /// </summary>
      /// <returns></returns>
      private void RemoveDaoKey(ListViewItem item) {
         // Applies only in array mode and when the key map exists.
         if (this.m_dataObjectArray && this.mLVItemsByDaoKey != null) {
            string key = this.GetKey(item);
            if (this.mLVItemsByDaoKey.Contains(key)) {
               this.mLVItemsByDaoKey.Remove(key);
            }
         }
      }

      /// <summary>
      /// Remove the internal dictionary reference
      /// to _item
      /// </summary>
      /// <returns></returns>
      public override void RemoveItem(ListViewItem item, bool updateCache) {
         // Removes the row from the tag map and the key map before the base removal, so neither
         // keeps a dead row.
         ItemInfo info = item.Tag as ItemInfo;
         if (info != null && info.Tag != null) {
            this.m_dictionary.Remove(info.Tag);
         }
         RemoveDaoKey(item);
         base.RemoveItem(item, updateCache);
      }

      /// <summary>
      /// A row from the filter cache is removed from the cache only; a live row is removed if
      /// CanRemoveItem allows.
      /// </summary>
      private void DoRemoveItem(object tag) {
         bool itemFromCache = false;
         ListViewItem item = GetItem(tag, out itemFromCache);
         if (item != null) {
            if (itemFromCache) {
               RemoveCachedItem(item);
            } else if (CanRemoveItem(item)) {
               RemoveItem(item, true);
            }
         }
      }

      /// <summary>
      /// Same as the tag version, but the row is located from the change's array key in array mode.
      /// </summary>
      private void DoRemoveItem(ManagedObject updatedMO, Vmomi.Core.PropertyCollector.Change change) {
         bool itemFromCache = false;
         ListViewItem item = GetItem(updatedMO, change, out itemFromCache);
         if (item != null) {
            if (itemFromCache) {
               RemoveCachedItem(item);
            } else if (CanRemoveItem(item)) {
               RemoveItem(item, true);
            }
         }
      }

      /// <summary>
      /// In show-in-view mode a leave update acts only during live-provider removal, where the row
      /// is marked in view first so CanRemoveItem lets it go; other leave updates are ignored in
      /// that mode.
      /// </summary>
      protected virtual void RemoveItem(object tag) {
         if (this.EnableShowInView == true) {
            if (mProcessingLiveUpdateRemove) {
               if (this.m_dictionary.Contains(tag)) {
                  System.Windows.Forms.ListViewItem item = this.m_dictionary[tag] as System.Windows.Forms.ListViewItem;
                  ItemInfo info = item.Tag as ItemInfo;
                  if (info != null) {
                     info.InView = true;
                  }
               }
               DoRemoveItem(tag);
            }
         } else {
            DoRemoveItem(tag);
         }
      }

      /// <summary>
      /// Reset items those are current InView
      /// param inView: the item's new InView status
      /// param needRetV: if need return value
      /// </summary>
      private ManagedObjectArray ResetInViewItems(bool needRetV, bool inView) {
         // Sets InView on every tagged, non-integral row in the current in-view range and, if
         // asked, returns their objects; with no rows it returns null.
         if (this.Items.Count == 0) {
            return null;
         }

         ManagedObjectArray vec = null;
         if (needRetV) {
            vec = new ManagedObjectArray();
         }

         int index;
         for (index = this.InViewItemsStartIndex; index <= this.InViewItemsEndIndex; ++index) {
            ListViewItem item = (ListViewItem)this.Items[index];

            if (this.IsIntegralItem(item)) {
               continue;
            }
            ItemInfo info = item.Tag as ItemInfo;

            if (info != null && info.Tag != null) {
               info.InView = inView;
               if (needRetV) {
                  vec.Append(info.Tag as ManagedObject);
               }
            }
         }
         return vec;
      }

      /// <summary>
      /// Keeps the text after the last colon; for example, "a:b:7" gives "7", and text without a
      /// colon is returned unchanged.
      /// </summary>
      private string GetKey(string suid) {
         int last = suid.LastIndexOf(':');
         if (last != -1) {
            suid = suid.Substring(last + 1, suid.Length - last - 1);
         }
         return suid;
      }

      private string GetKey(System.Windows.Forms.ListViewItem item) {
         object tag = GetItemTag(item);
         return this.GetKey(tag);
      }

      /// <summary>
      /// Managed objects give their Guid; other objects give their Key property by reflection.
      /// Without a usable key, the current row count is used, which only works when rows are not
      /// later updated by key, hence the assert against partial updates.
      /// </summary>
      private string GetKey(object tag) {
         if (tag == null) {
            return String.Empty;
         }
         ManagedObject mo = tag as ManagedObject;
         if (mo != null) {
            return mo.Guid;
         }
         PropertyInfo pinfo = tag.GetType().GetProperty("Key");
         if (pinfo != null) {
            object oKey = pinfo.GetValue(tag, null);
            if (oKey is String) {
               return (String)oKey;
            }
            if (oKey != null) {
               return oKey.ToString();
            }
         }
         this.VpxDebug.Assert(!m_partialUpdates, "Cannot request for partial updates if there is no Key property on the data objects");

         return this.Items.Count.ToString();
      }

      /// <summary>
      /// The first row registered under a key is kept; a later row with the same key is not mapped.
      /// </summary>
      private void AddToDaoKeyDictionary(ListViewItem item) {
         if (item == null) {
            return;
         }
         string key = this.GetKey(item);
         if (!this.mLVItemsByDaoKey.Contains(key)) {
            this.mLVItemsByDaoKey.Add(key, item);
         }
      }

      /// <summary>
      /// Replaces the service's rows with the array's elements. When a column is sorted and there
      /// are more than 10 elements, the sorter is detached so inserts do not re-sort each time,
      /// then restored and applied once; for example, 11 elements trigger one final sort.
      /// </summary>
      private void AddItemsFromArray(Vmomi.Core.PropertyCollector.Change change, VmomiSupport.Service service) {
         RemoveServiceItems(service, true);
         this.EnableSetRedraw = false;
         ArrayObject vec = (ArrayObject)change.Val;
         IComparer savedSorter = this.ListViewItemSorter;

         bool sortingDisabled = false;
         if (this.GetSortedColumnIndex() != -1 && vec.Count > 10) {
            this.ListViewItemSorter = null;
            sortingDisabled = true;
         }

         foreach (object o in vec) {
            this.AddItem(o, null);
         }

         if (sortingDisabled) {
            this.ListViewItemSorter = savedSorter;
            this.Sort();
         }

         this.EnableSetRedraw = true;
      }

      #endregion

      #region Export
      /// <summary>
      /// Collects column headers and cells with the list's export helper and writes them with an
      /// empty header banner.
      /// </summary>
      public override void OnExportList() {
         int iExport = 0;
         ArrayList exportList = GetExportList(ref iExport);
         ExportList(exportList, iExport, this.ExportListHeader);
      }

      private string ExportListHeader {
         get {
            return "";
         }
      }
      #endregion

      /// <summary>
      /// Applies only while filtered and only if a predicate is subscribed; without one nothing
      /// counts as filtered out.
      /// </summary>
      protected bool IsFilteredOut(ListViewItem item) {
         if (this.m_filtered && this.mFilterItem != null && this.mFilterItem(item) == false) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Tells a parent view that the selection changed so it can update dependent content.
      /// </summary>
      protected override void OnAfterSelectionChanged(object sender, ListViewEventArgs e) {
         base.OnAfterSelectionChanged(sender, e);

         if (this.Parent != null && this.Parent is ViewEx) {
            ((ViewEx)this.Parent).DoContentChanged(this, "selectionChanged");
         }
      }

      #region Updates

      /// <summary>
      /// Null by default; subclasses can add a traversal appended under every traversal spec of the
      /// object specs.
      /// </summary>
      public virtual Vmomi.Core.PropertyCollector.TraversalSpec SecondaryTraversalSpec {
         get {
            return null;
         }
      }

      /// <summary>
      /// Leaves Loading on while a retrieval or in-view change is running. Each FilterUpdate resets
      /// mAddingItems so the before and after events pair per batch; raw listeners see the updates
      /// only after the rows are updated.
      /// </summary>
      protected virtual void OnUpdate(Vmomi.Core.PropertyCollector.FilterUpdateArray fUpdates) {
         if (Loading && !mModifyingList) {
            Loading = false;
         }
         try {
            this.BeginUpdate();
            foreach(Vmomi.Core.PropertyCollector.FilterUpdate fUpdate in fUpdates) {
               mAddingItems = false;
               foreach(Vmomi.Core.PropertyCollector.ObjectUpdate updt in fUpdate.ObjectSet) {
                  ProcessUpdate(updt);
               }
               if (mAddingItems && mAfterAddItems != null) {
                  mAfterAddItems();
               }
            }
         } finally {
            this.EndUpdate();
         }
         if (this.mRawUpdatesListeners != null) {
            this.mRawUpdatesListeners(fUpdates);
         }
      }

      /// <summary>
      /// A leave update removes the row; an update with no changes is ignored.
      /// </summary>
      private void ProcessUpdate(Vmomi.Core.PropertyCollector.ObjectUpdate update) {
         if (update.Kind_ == Vmomi.Core.PropertyCollector.ObjectUpdate.Kind.leave) {
            RemoveItem(update.Obj);
         } else if (update.ChangeSet.Count == 0) {
            return;
         } else if (update.Kind_ == Vmomi.Core.PropertyCollector.ObjectUpdate.Kind.enter) {
            // In array mode only the first change is read, and only an assignment replaces the
            // rows; otherwise BeforeAddItems is raised once per batch before the object is added.
            if (this.m_dataObjectArray) {
               Vmomi.Core.PropertyCollector.Change changes = update.ChangeSet[0];
               if (changes.Op_ == Vmomi.Core.PropertyCollector.Change.Op.assign) {
                  this.AddItemsFromArray(changes, update.Obj.Service);
               }
            } else {
               if (!mAddingItems && mBeforeAddItems != null) {
                  mAddingItems = true;
                  mBeforeAddItems();
               }
               this.AddItem(update.Obj, update.ChangeSet);
            }
         } else if (update.Kind_ == Vmomi.Core.PropertyCollector.ObjectUpdate.Kind.modify &&
                     RequestsPartialUpdates == false) {
            // Without partial updates a modify replaces the whole array in array mode, or updates
            // the row otherwise.
            if(m_dataObjectArray) {
               this.AddItemsFromArray(update.ChangeSet[0], update.Obj.Service);
            } else {
               UpdateItem(update.Obj, update.ChangeSet);
            }
         } else if (update.Kind_ == Vmomi.Core.PropertyCollector.ObjectUpdate.Kind.modify &&
                     RequestsPartialUpdates == true) {
            foreach (Vmomi.Core.PropertyCollector.Change change in update.ChangeSet) {
               ProcessPartialModification(update.Obj, change);
            }
         }
      }

      /// <summary>
      /// Handles one change of a modify update when partial updates were requested.
      /// </summary>
      private void ProcessPartialModification(ManagedObject updatedObj, Vmomi.Core.PropertyCollector.Change change) {
         // Server bug: sends Modify instead of Assign messages.
         if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.assign
            && this.ListsDataObjectArray
            && change.Name.NestedProperty == change.Name
            && change.Name.Top.ArrayKey == null
            && change.Val != null) {
            Log.Trace("ListViewData: partial updates requested but server sent Modify.Assign on " + change.Name);
            AddItemsFromArray(change, updatedObj.Service);
            return;
         }

         // In array mode assignments and custom-value changes update one element's row, additions
         // add an element, and removals delete its row; an addition with a null value is asserted
         // and ignored.
         if (ListsDataObjectArray) {
            if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.assign ||
                change.Name.IsSubPropertyOf(VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.CustomValue)) {
               UpdateItem(updatedObj, change);
            } else if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.add) {
               VpxDebug.Assert(change.Val != null, "server bug: sent an Add with null value; property = " + change.Name);
               if (change.Val == null) {
                  return;
               }
               AddItem(change.Val, null);
            } else if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.remove ||
                       change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.indirectRemove) {
               DoRemoveItem(updatedObj, change);
            }
         } else {
            UpdateItem(updatedObj, change);
         }
      }

      /// <summary>
      /// Ignored while no container is set, since columns only matter for a listed container.
      /// </summary>
      private void OnCustomFieldsUpdate(Vmomi.Core.PropertyCollector.FilterUpdateArray _ovc) {
         if (_managedObjects.Count == 0) {
            return;
         }
         try {
            this.BeginUpdate();
            DoCustomFieldsUpdate(_ovc);
         } finally {
            this.EndUpdate();
         }
      }

      /// <summary>
      /// Reads only the first FilterUpdate. On enter, each assignment builds columns from the first
      /// change of the set; on modify, additions add a column, removals drop one by array key, a
      /// name change renames by the top array key, and any field definition or array of them
      /// renames matching columns.
      /// </summary>
      private void DoCustomFieldsUpdate(Vmomi.Core.PropertyCollector.FilterUpdateArray _ovc) {
         Vmomi.Core.PropertyCollector.ObjectUpdateArray objs = _ovc[0].ObjectSet;
         foreach (Vmomi.Core.PropertyCollector.ObjectUpdate ou in objs) {
            foreach (Vmomi.Core.PropertyCollector.Change change in ou.ChangeSet) {
               if (ou.Kind_ == Vmomi.Core.PropertyCollector.ObjectUpdate.Kind.enter) {
                  if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.assign) {
                     AddColumns(ou.ChangeSet[0]);
                  }
               } else if (ou.Kind_ == Vmomi.Core.PropertyCollector.ObjectUpdate.Kind.modify) {
                  if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.add) {
                     AddCustomColumn(change.Val);
                  } else if (change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.remove ||
                             change.Op_ == Vmomi.Core.PropertyCollector.Change.Op.indirectRemove) {
                     RemoveCustomColumn(change.Name.ArrayKey);
                  } else if (change.Name.NestedProperty == VmomiSupport.MetaTypes.Vmomi.CustomFieldsManager.FieldDef.PropertyPath.Name) {
                     int key = Convert.ToInt16(change.Name.Top.ArrayKey);
                     string name = (string)change.Val;
                     RenameCustomColumn(key, name);
                  } else {
                     Vmomi.CustomFieldsManager.FieldDef fieldDef = change.Val as Vmomi.CustomFieldsManager.FieldDef;
                     if (fieldDef != null) {
                        RenameCustomColumnFromFieldDef(fieldDef, fieldDef.Name);
                     }

                     Vmomi.CustomFieldsManager.FieldDefArray fieldDefArray = change.Val as Vmomi.CustomFieldsManager.FieldDefArray;
                     if (fieldDefArray != null) {
                        foreach (Vmomi.CustomFieldsManager.FieldDef fDef in fieldDefArray) {
                           RenameCustomColumnFromFieldDef(fDef, fDef.Name);
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Created on first access; changes take effect at the next reload, when FilterSpecs merges
      /// them.
      /// </summary>
      public IList<Vmomi.Core.PropertyCollector.PropertySpec> ExtraPropertiesRequested {
         get {
            if (this.mExtraPropertiesRequested == null) {
               this.mExtraPropertiesRequested = new List<Vmomi.Core.PropertyCollector.PropertySpec>(1);
            }
            return this.mExtraPropertiesRequested;
         }
      }

      #endregion

      #region RawUpdatesProvider Members

      /// <summary>
      /// Getter and setter replace the whole delegate chain rather than adding to it.
      /// </summary>
      public UpdatesHandler RawUpdatesListeners {
         get {
            return this.mRawUpdatesListeners;
         }
         set {
            this.mRawUpdatesListeners = value;
         }
      }

      #endregion

      #region ManagedVimComponent Members

      public object Content {
         // The control is its own content; assignments are ignored.
         get {
            return this;
         }
         set {
         }
      }

      public void BeforeAdded(ManagedVimComponent parent) {
      }

      /// <summary>
      /// Assigning null stores null and stops. The first non-null context runs OnFirstVimContext;
      /// then the first managed object among the context values becomes the container, and values
      /// without one remove the current container. A context with no data leaves the container
      /// unchanged.
      /// </summary>
      public virtual VimContext VimContext {
         get {
            return mVimContext;
         }
         set {
            mVimContext = value;
            if (mVimContext == null) {
               return;
            }
            if (mFirstVimContext) {
               OnFirstVimContext();
            }

            if(mVimContext.Data != null) {
               Object[] vals = mVimContext.Data.Values;
               foreach(Object val in vals) {
                  if (val is ManagedObject) {
                     ManagedObject mo = val as ManagedObject;
                     SetManagedObject(mo);
                     return;
                  }
               }
               SetManagedObject(null);
            }
         }
      }

      public void AddComponent(ManagedVimComponent child, DynamicPropertySet customizations) {
         throw new Exception("The method or operation is not implemented.");
      }

      public VimComponent Owner
      {
         get { return mOwner; }
         set { mOwner = value; }
      }

      public virtual void AddComponent(ManagedVimComponent child) {
         throw new Exception("The method or operation is not implemented.");
      }

      public virtual bool RemoveComponent(ManagedVimComponent child) {
         throw new Exception("The method or operation is not implemented.");
      }

      public virtual DynamicPropertySpec ExpectedChildCustomizations {
         get {
            // A new empty set on each read.
            return new DynamicPropertySetImpl();
         }
      }

      public virtual DynamicPropertySpec VimContextSpec {
         get { return null; }
      }

      public bool AdmitsSubComponents {
         get { throw new Exception("The method or operation is not implemented."); }
      }

      public String Id {
         get { throw new Exception("The method or operation is not implemented."); }
      }

      public List<VimComponent> SubComponents {
         get { throw new Exception("The method or operation is not implemented."); }
      }

      #endregion

     
      /// <summary>
      /// Runs once. Lists of managed entities get a tags-based display-spec publisher; then service
      /// events are subscribed on every participating service in multi-server mode, or on the
      /// context service otherwise.
      /// </summary>
      public virtual void OnFirstVimContext() {
         mFirstVimContext = false;

         if (ListsEntitiesOfType(typeof(Vmomi.ManagedEntity))) {
            Setup(new TagsBasedCustomDisplaySpecPublisher());
         }

         if (MultiServerEnabled) {
            VmomiSupport.MultiServiceGroup group = VmomiSupport.ServiceManager.MultiServiceGroupFor(mVimContext.Service);
            group.ServiceAddRemoveListeners += OnServicesAddedOrRemoved;
            foreach (VmomiSupport.Service service in group.ParticipatingServices) {
               SubscribeForServiceEvents(service);
            }
         } else {
            SubscribeForServiceEvents(mVimContext.Service);
         }
      }

      /// <summary>
      /// The publisher is given every currently hooked service; services hooked later are added to
      /// it by HookupService.
      /// </summary>
      private void Setup(CustomDisplaySpecPublisher preferencesPublisher) {
         if (_customDisplaySpecPublishers == null) {
            _customDisplaySpecPublishers = new List<CustomDisplaySpecPublisher>();
         }
         foreach (VmomiSupport.Service service in _services) {
            preferencesPublisher.AddService(service);
         }
         preferencesPublisher.Listeners += OnCustomDisplaySpecsChanged;
         _customDisplaySpecPublishers.Add(preferencesPublisher);
      }

      /// <summary>
      /// For each changed managed entity with a row, visibility is recomputed from all publishers
      /// through CanShowItem rather than from the single changed spec, and shown rows get the
      /// tag-based display hook.
      /// </summary>
      private void OnCustomDisplaySpecsChanged(Utils.ReadOnlyMap<Object, CustomDisplaySpec> specs) {
         foreach (KeyValuePair<object, CustomDisplaySpec> pair in specs) {
            if (pair.Key is Vmomi.ManagedEntity) {
               Vmomi.ManagedEntity entity = pair.Key as Vmomi.ManagedEntity;
               CustomDisplaySpec spec = pair.Value;
               bool _unused = false;
               bool showEntities = CanShowItem(entity);
               ListViewItem item = GetItem(entity, out _unused);
               if (item != null) {
                  this.ShowItem(item, showEntities);
                  if (showEntities) {
                     DoCustomDisplayItemBasedOnTags(item);
                  }
               }
            }
         }
      }

      protected virtual void DoCustomDisplayItemBasedOnTags(ListViewItem item) {
      }

      /// <summary>
      /// Keeps event subscriptions in step with the services joining or leaving the group.
      /// </summary>
      protected virtual void OnServicesAddedOrRemoved(VmomiSupport.ServiceAddRemoveEventArgs args) {
         foreach (VmomiSupport.Service service in args.Services) {
            if (args.AreServicesAdded) {
               SubscribeForServiceEvents(service);
            } else {
               UnsubscribeFromServiceEvents(service);
            }
         }
      }

      /// <summary>
      /// Default claims every row for every service, so a multi-server removal clears all rows
      /// unless overridden.
      /// </summary>
      protected virtual bool DoesItemBelongToService(object tag, VmomiSupport.Service service) {
         return true;
      }

      protected virtual void OnServiceItemsRemoved(VmomiSupport.Service service) {
      }

      #region Helpers

      protected static String GetStatusImageText(string status) {
         // Translated display text for a status name, as used in status subitems.
         return VpxClient.Common.Globals.TheEnumTranslator.GetValue(typeof(Vmomi.ManagedEntity.Status), status);
      }

      /// <summary>
      /// Uses dialog file type 2 as the default choice.
      /// </summary>
      public static void ExportList(ArrayList exportList, int countColumn, string exportListHeader) {
         ExportList(exportList, countColumn, exportListHeader, 2);
      }

      /// <summary>
      /// Filter index 2 writes HTML, 3 HTML with page breaks, 4 CSV, 1 Excel, 5 XML, and any other
      /// index plain HTML. The first countColumn entries become headers, the rest cells. HTML and
      /// Excel output is sequential, so empty cells become a non-breaking space. Text is
      /// HTML-encoded for HTML files, percentages in meter columns render as meters in HTML, and
      /// image entries render as status bars.
      /// </summary>
      public static void ExportList(ArrayList exportList, int countColumn, string exportListHeader, int defaultFileType) {
         using (SaveFileDialog sfdlDialog = new SaveFileDialog()) {
            sfdlDialog.InitialDirectory = Util.Helper.GetFileStartupPath();
            sfdlDialog.Filter = VpxClientCommonStrings.VpxClientCommon_ListViewData_FileTypes;
            sfdlDialog.RestoreDirectory = true;
            sfdlDialog.OverwritePrompt = false;
            sfdlDialog.FilterIndex = defaultFileType;
            sfdlDialog.FileOk += new System.ComponentModel.CancelEventHandler(Helper.OnDlgFileOk);
            if (sfdlDialog.ShowDialog() == DialogResult.OK) {
               bool bSequence = false;
               bool bPageBreak = false;
               FormatedFile file;

               switch (sfdlDialog.FilterIndex) {
                  case 2:
                  case 3:
                     if (sfdlDialog.FilterIndex == 3) {
                        bPageBreak = true;
                     }
                     HtmlFile.HtmlBanner banner = new HtmlFile.HtmlBanner(exportListHeader, "black", "+1", "right");
                     file = new HtmlFile(sfdlDialog.FileName, countColumn, bPageBreak, banner);
                     bSequence = true;
                     break;
                  case 4:
                     file = new CsvFile(sfdlDialog.FileName, countColumn);
                     break;
                  case 1:
                     file = new ExcelFile(sfdlDialog.FileName, countColumn, false);
                     bSequence = true;
                     break;
                  case 5:
                     IDictionary tags = new ListDictionary();
                     // Root and item element names used by the XML writer.
                     tags.Add("rootName", "VirtualCenter");
                     tags.Add("tagName", "Item");
                     file = new XmlFile(sfdlDialog.FileName, countColumn, tags);
                     break;
                  default:
                     bSequence = true;
                     file = new HtmlFile(sfdlDialog.FileName, countColumn, false, null);
                     break;
               }

               Cursor.Current = Cursors.WaitCursor;

               int i;

               for (i = 0; i < countColumn; ++i) {
                  ExportObject col = (ExportObject)exportList[i];
                  if (file is HtmlFile) {
                     col.m_text = HttpUtility.HtmlEncode(col.m_text);
                  }
                  if (bSequence) {
                     file.AddSequentialHeader(col.m_text);
                  } else {
                     file.Add(col.m_text.ToUpper());
                  }
               }

               for (; i < exportList.Count; ++i) {
                  ExportObject o = (ExportObject)exportList[i];

                  if (file is HtmlFile) {
                     o.m_text = HttpUtility.HtmlEncode(o.m_text);
                  }
                  if ((o.m_text.Length >= 0) && (o.m_imageIndex == -1)) {
                     if (o.m_text.Length == 0) {
                        if (bSequence) {
                           file.Add("&nbsp;");
                        } else {
                           file.Add("");
                        }
                     } else if (o.m_text.IndexOf('%') != -1) {
                        if (sfdlDialog.FilterIndex == 2 || sfdlDialog.FilterIndex == 3) {
                           if (o.m_columnStyle == EvteTo.CustomControls.ColumnStyle.Meter || o.m_columnStyle == EvteTo.CustomControls.ColumnStyle.StorageMeter) {
                              file.Add(HtmlFile.FontStyle(HtmlFile.CenterJustify(new HtmlFile.HtmlMeter(o.m_text, "#008100", true, false).ToString()), null, "-2", "Arial"));
                              continue;
                           }
                        }
                        file.Add(o.m_text);
                     } else {
                        file.Add(o.m_text);
                     }
                  } else if (o.m_imageIndex >= 0) {
                     if (bSequence) {
                        file.Add(HtmlFile.CenterJustify(new HtmlFile.HtmlStatusBar(o.m_imageIndex).ToString()));
                     } else {
                        file.Add(new HtmlFile.HtmlStatusBar(o.m_imageIndex).ToPlainText());
                     }
                  }
               }
               file.SaveFile();
               Cursor.Current = Cursors.Arrow;
            }
         }
      }

      #endregion

      /// <summary>
      /// The topology listener is attached only while the service's topology is still unbuilt;
      /// OnServiceTopologyConstructed detaches it once built.
      /// </summary>
      private void SubscribeForServiceEvents(VmomiSupport.Service service) {
         service.EventListeners += OnServiceEvent;
         if(!Helper.IsServiceTopologyConstructed(service)) {
            ((VmomiSupport.Inventory.Topology2) service.Inventory.Topology).TopologyEvent += OnServiceTopologyConstructed;
         }
      }

      /// <summary>
      /// Guards against a missing inventory or another topology kind before detaching.
      /// </summary>
      private void UnsubscribeFromServiceEvents(VmomiSupport.Service service) {
         service.EventListeners -= OnServiceEvent;
         if(service.Inventory != null && service.Inventory.Topology is VmomiSupport.Inventory.Topology2) {
            ((VmomiSupport.Inventory.Topology2) service.Inventory.Topology).TopologyEvent
               -= OnServiceTopologyConstructed;
         }
      }

      /// <summary>
      /// This lets us refresh based on service events.
      /// </summary>
      /// <param name="args"></param>
      /// <returns></returns>
      private void OnServiceEvent(VmomiSupport.ServiceEventArgs args) {
         // Create, remove and move events refresh only in multi-server mode, as the trailing note
         // gives; migration and relocation refresh whenever a container is set.
         switch (args.EventType) {
            case VmomiSupport.ServiceEventType.ManagedObjectCreatedEvent:
            case VmomiSupport.ServiceEventType.ManagedObjectRemovedEvent:
            case VmomiSupport.ServiceEventType.ManagedObjectMovedEvent:
               if (MultiServerEnabled) { // no multiplex at the QSvc level, so need to do in the UI
                  DoRefresh();
               }
               break;
            case VmomiSupport.ServiceEventType.VmMigratedEvent:
            case VmomiSupport.ServiceEventType.VmRelocatedEvent:
               if (_managedObjects.Count > 0) {
                  DoRefresh();
               }
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// One-shot: the listener detaches itself on the constructed event before calling the hook.
      /// </summary>
      private void OnServiceTopologyConstructed(VmomiSupport.Inventory.Topology topology, VmomiSupport.Inventory.TopologyEventArgs e) {
         if (e.EventType == VmomiSupport.Inventory.TopologyEventType.Constructed) {
            ((VmomiSupport.Inventory.Topology2) topology).TopologyEvent -= OnServiceTopologyConstructed;
            TopologyConstructed(topology.Service);
         }
      }

      /// <summary>
      /// A running provider is replaced, with its server views removed first. Creation is async,
      /// and Loading stays on until OnLiveOSPCreated or the first delta ends it.
      /// </summary>
      protected void CreateLiveObjectSetProvider() {
         if (mLiveObjectSetProvider != null) {
            this.DestroyLiveObjectSetProvider();
            this.RemoveViews();
         }

         Loading = true;
         ObjectSetProvider.Factory.NewLiveDeltaObjectSetProviderAsync<Vmomi.ManagedEntity>(ManagedObject as Vmomi.ManagedEntity, ListedTypes,
                                                                                           this.OnLiveOSPCreated);
      }

      /// <summary>
      /// Errors or a missing provider end loading and leave no provider; otherwise deltas start
      /// arriving in OnLiveUpdate.
      /// </summary>
      private void OnLiveOSPCreated(ObjectSetProvider.LiveObjecSetProviderReturnHandlerArgs<Vmomi.ManagedEntity> args) {
         if (args.Error != null) {
            VpxDebug.Log.Trace(args.Error);
            Loading = false;
            return;
         }

         if (args.Provider != null) {
            mLiveObjectSetProvider = args.Provider;
            mLiveObjectSetProvider.SubscribeForUpdates(this.OnLiveUpdate);
         } else {
            VpxDebug.Log.Trace("Failed to create Live OSP for " + ManagedObject.Suid);
            Loading = false;
            return;
         }
      }

      /// <summary>
      /// Resets the first-update flag so a new provider's first delta is again treated as the
      /// initial fill.
      /// </summary>
      private void DestroyLiveObjectSetProvider() {
         if (mLiveObjectSetProvider == null) {
            return;
         }
         mLiveObjectSetProvider.UnsubscribeFromUpdates(this.OnLiveUpdate);
         mLiveObjectSetProvider = null;
         mIsFirstUpdateFromLiveProvider = true;
      }

      private void OnLiveUpdate(DeltaObjectSetChangeEventArgs<Vmomi.ManagedEntity> args) {
         if (mIsFirstUpdateFromLiveProvider) {
            mIsFirstUpdateFromLiveProvider = false;
            ProcessFirstLiveProviderUpdate(args.EntitiesAdded);
         } else {
            ProcessLiveProviderUpdate(args.EntitiesAdded, args.EntitiesRemoved);
         }
      }

      /// <summary>
      /// Removed entities are cached before their rows go, so in-view changes caused by those
      /// removals do not add them back to the server view. Each removal runs under the live-remove
      /// flag, the server view is adjusted once, and the cache is emptied afterwards.
      /// </summary>
      private void ProcessLiveProviderUpdate(IEnumerable<Vmomi.ManagedEntity> addedEntities, IEnumerable<Vmomi.ManagedEntity> removedEntities) {
         ManagedObjectArray objectsToAdd = new ManagedObjectArray();
         ManagedObjectArray objectsToRemove = new ManagedObjectArray();

         foreach (Vmomi.ManagedEntity entity in addedEntities) {
            objectsToAdd.Append(entity);
         }
         foreach (Vmomi.ManagedEntity entity in removedEntities) {
            mRemovedItemsCache.Add(entity);
         }
         foreach (Vmomi.ManagedEntity entity in removedEntities) {
            objectsToRemove.Append(entity);
            mProcessingLiveUpdateRemove = true;
            RemoveItem(entity);
            mProcessingLiveUpdateRemove = false;
         }

         VpxDebug.Assert(objectsToAdd.Count > 0 || objectsToRemove.Count > 0, "Update with an empty diff should not be recieved.");
         if (objectsToAdd.Count > 0 || objectsToRemove.Count > 0) {
            ModifyListView(objectsToAdd, objectsToRemove);
         }
         mRemovedItemsCache.Clear();
      }

      /// <summary>
      /// Builds a blank row per new entity with redraw off, skipping entities already listed; the
      /// rows are filled later by property updates. An empty result ends loading. AddItemsHelper
      /// then runs under the live-add flag so it does not destroy the provider that is calling it.
      /// </summary>
      private void ProcessFirstLiveProviderUpdate(IEnumerable<Vmomi.ManagedEntity> addedEntities) {
         try {
            SetRedraw(0);
            foreach (Vmomi.ManagedEntity entity in addedEntities) {
               if (!m_dictionary.Contains(entity)) {
                  ListViewItem item = new ListViewItem();
                  item.Tag = CreateItemInfo(entity);
                  m_dictionary.Add(entity, item);
                  AddSubItems(item);
                  if (CanHaveCustomColumns) {
                     AddEmptyCustomSubitems(item);
                  }
                  Items.Add(item);
               }
            }
         } finally {
            SetRedraw(1);
         }

         if (Items.Count == 0) {
            Loading = false;
         }
         mProcessingLiveUpdateAdd = true;
         AddItemsHelper();
         mProcessingLiveUpdateAdd = false;
      }

      /// <summary>
      /// Without a server view there is nothing to adjust.
      /// </summary>
      private void ModifyListView(ManagedObjectArray moaAdd, ManagedObjectArray moaRemove) {
         if (mListView != null) {
            mListView.Modify(moaAdd, moaRemove);
         }
      }

      /// <summary>
      /// Uses the service, first container and first listed type, and starts with the whole-view
      /// properties; sorting and filtering narrow it later.
      /// </summary>
      private LiveFilterOrderObjectSetProvider<Vmomi.ManagedEntity> CreateFilterOrderRetriever() {
         LiveFilterOrderObjectSetProvider<Vmomi.ManagedEntity> retVal = ObjectSetProvider.Factory.NewLiveFilterOrderObjectSetProvider<Vmomi.ManagedEntity>(VIService, mCurrentRetrieverUseQsvcAsSource, (Vmomi.ManagedEntity)this.ManagedObject, ListedTypes[0], FILTER_ORDER_RETRIEVE_INTERVAL);
         retVal.PropertiesToRetrieve = WholeViewPropertySet;
         return retVal;
      }

      /// <summary>
      /// Unsubscribes, disposes when possible and forgets which columns were fully retrieved, since
      /// those results belonged to this retriever.
      /// </summary>
      private void DestroyFilterOrderRetriever() {
         if (mFilterOrderRetriever != null) {
            mFilterOrderRetriever.UnsubscribeFromUpdates(this.OnFilteredSortedDataRetrived);
            if (mFilterOrderRetriever is IDisposable) {
               ((IDisposable)mFilterOrderRetriever).Dispose();
            }
            mFilterOrderRetriever = null;
            this.ReinitializeFullyRetrievedColumns();
         }
      }

      /// <summary>
      /// Rebuilds only an existing retriever; with none, nothing is created.
      /// </summary>
      internal void RecreateFilterOrderRetriever() {
         if (this.mFilterOrderRetriever != null) {
            DestroyFilterOrderRetriever();
            this.mFilterOrderRetriever = CreateFilterOrderRetriever();
         }
      }

      /// <summary>
      /// Marks the parent's filter columns as not retrieved so the next sort or filter on them
      /// fetches again, then empties the criteria; a retriever must already exist.
      /// </summary>
      internal void ClearFilterConfiguration() {
         ViewData tmp = this.Parent as ViewData;
         if (tmp != null && tmp.FilterControl != null) {
            foreach (ColumnHeader header in tmp.FilterControl.FilterColumns) {
               mFullyRetrievedColumns[header.Index] = false;
            }
         }
         mFilterOrderRetriever.FilteringCriteria = new Utils.ImmutableSet<FilterCriterion>(new List<FilterCriterion>(0));
      }

      /// <summary>
      /// When the source flag changes, properties, criteria and ordering are copied out, the
      /// retriever is rebuilt with the new flag, and the copies are applied to it. A retriever must
      /// already exist, since its settings are read first.
      /// </summary>
      internal void ReconfigureFilterOrderRetriever(Boolean useQsvcAsSource) {
         if (mCurrentRetrieverUseQsvcAsSource != useQsvcAsSource) {
            mCurrentRetrieverUseQsvcAsSource = useQsvcAsSource;
            Utils.Set<PropertyPath> propsToRetrieve = new Utils.Set<PropertyPath>(mFilterOrderRetriever.PropertiesToRetrieve.Count);
            Utils.Set<FilterCriterion> crit = new Utils.Set<FilterCriterion>(mFilterOrderRetriever.FilteringCriteria.Count);
            VirtualInfrastructure.Utils.Collections.CollectionUtils.Copy(mFilterOrderRetriever.PropertiesToRetrieve, propsToRetrieve);
            VirtualInfrastructure.Utils.Collections.CollectionUtils.Copy(mFilterOrderRetriever.FilteringCriteria, crit);

            OrderingCriteria sortingCriteria = mFilterOrderRetriever.OrderingCriteria;

            this.RecreateFilterOrderRetriever();

            mFilterOrderRetriever.PropertiesToRetrieve = new Utils.ImmutableSet<PropertyPath>(propsToRetrieve);
            mFilterOrderRetriever.FilteringCriteria = new Utils.ImmutableSet<FilterCriterion>(crit);
            mFilterOrderRetriever.OrderingCriteria.ApplicableProperties = sortingCriteria.ApplicableProperties;
            mFilterOrderRetriever.OrderingCriteria.Type = sortingCriteria.Type;
         }
      }

      /// <summary>
      /// Keeps the previous state so a failed retrieval can restore it.
      /// </summary>
      internal void SetState(ListViewDataState state) {
          _previousState = _currentState;
          _currentState = state; 
      }

      /// <summary>
      /// Empty by default; subclasses name the properties every row needs, which are always part of
      /// the retriever's property set.
      /// </summary>
      protected virtual Utils.ReadOnlySet<PropertyPath> WholeViewPropertySet {
          get {
              return new Utils.ImmutableSet<PropertyPath>(new List<PropertyPath>(0));
          }
      }
   }
}
