using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using static Vmomi.Core.PropertyCollector;
using VmomiSupport;
using VmomiSupport.Inventory;
using EvteTo.CustomControls;
using EvteTo.Vim.Ui.Framework;
using VpxClientCommon.Util;

namespace VpxClientCommon
{
   /// <summary>
   /// Base view that follows the current VimContext, refreshes its data lists lazily only when
   /// shown, and passes the context on to child views and controls.
   /// </summary>
   [ComVisible(true)]
   public class ViewData : ViewEx, VimViewData
   {
      // The delegate that allows subclasses to be notified
      // of an MO change, especially in cases where it may be
      // the enclosing container's data that is deemed as the
      // true data context, as opposed to the MO kept there.
      public delegate void OnManagedObjectChange(ViewData sender, ManagedObject newMO);

      // List of all related data context list views extending from this view
      private List<ListViewData> mDataLists = new List<ListViewData>(1);
      // Whether all related data context list views need to be refreshed.
      private bool mDataNeedsRefresh = true;
      // flag to see if vimContext value has ever been set.
      private bool mFirstVimContext = true;

      public ViewData()
      {
      }

      protected bool DataNeedsRefresh
      {
         get
         {
            return mDataNeedsRefresh;
         }
         set
         {
            mDataNeedsRefresh = value;
         }
      }

      // Common logger for this view.
      public Logger Log
      {
         get
         {
            return (VIService == null) ? Logger.Unknown : VIService.Log;
         }
      }

      public Diagnostics VIDebug
      {
         get
         {
            return (VIService == null) ? Diagnostics.Unknown : VIService.VIDebug; 
         }
      }
      #region VimComponent Interface Implementation.
      public object Content
      {
         get
         {
            return this;
         }
         set
         {
            // never used.
         }
      }

      public void BeforeAdded (ManagedVimComponent parent)
      {
         // Never used, just here to fulfill the interface assuredly.
      }

      public virtual VimContext VimContext
      {
         get
         {
            return mVimContext;
         }
         set
         {
            // Computed before anything changes. It also consumes the disconnected flag, so a
            // reconnect to an equal context still counts as a change.
            bool equivalent = AreVimContextsEquivalent(mVimContext, value);
            // Handlers tied to the old managed object are removed only when the context really
            // changes.
            if (mVimContext != null && !equivalent)
               CleanupManagedObjectRelatedData();
            // The service listener is moved to the new context's service, so only one subscription
            // exists at any time.
            if (mVimContext != null && mVimContext.Service != null)
               mVimContext.Service.EventListeners -= OnVimContextServiceEvent;

            mVimContext = value;

            if (mVimContext != null && mVimContext.Service != null)
               mVimContext.Service.EventListeners += OnVimContextServiceEvent;

            // The first-context hook runs once, and only for a non-null context.
            if (mFirstVimContext && mVimContext != null)
            {
               mFirstVimContext = false;
               OnFirstVimContext();
            }

            // Children always get the context, even when it is equivalent, but a data refresh is
            // marked only for a real change. When hidden, the refresh waits until the view is
            // activated or made visible.
            if (!equivalent)
            {
               ManagedObject mo = LookupPropertyProvider(mVimContext);
               SetObject(mo);
            }
            SetContextOnChildren();
            if (equivalent)
               return;
            DataNeedsRefresh = true;
            if (Visible)
               RefreshDataIfNeeded();
         }
      }

      protected bool mServiceDisconnected;

      protected bool AreVimContextsEquivalent(VimContext oldContext, VimContext newContext)
      {
         // A one-shot flag: the first comparison after a disconnect reports the contexts as
         // different, then resets it.
         if (mServiceDisconnected)
         {
            mServiceDisconnected = false;
            return false;
         }
         return Helper.AreEquivalent(oldContext, newContext);
      }

      protected virtual void OnVimContextServiceEvent(ServiceEventArgs args)
      {
         if (args.EventType == ServiceEventType.Error || args.EventType == ServiceEventType.EOF
         || args.EventType == ServiceEventType.Exception || args.EventType == ServiceEventType.Logout)
            mServiceDisconnected = args.Service.Connected == false;
      }

      public static ManagedObject LookupPropertyProvider(VimContext context)
      {
         // Null context, null data or an empty data array all give no managed object.
         if (context == null || context.Data == null || context.Data.Values.Length == 0)
            return null;
         ManagedObject mo = null;
         // Find the first ManagedObject in the VimContext's data array.
         // VimContext best practices dictate to have only ONE object in
         // the data array; in which case, the first will be the only one.
         object[] viContext = context.Data.Values;
         foreach (object value in viContext)
         {
            if (value is ManagedObject)
            {
               mo = value as ManagedObject;
               break;
            }
         }
         return mo;
      }

      protected VimContext mVimContext;

      public virtual VimComponent Owner
      {
         get
         {
            return mOwner;
         }
         set
         {
            mOwner = value;
         }
      }

      public virtual void AddComponent(
      ManagedVimComponent child,
      DynamicPropertySet customizations)
      {
         throw new Exception("The method or operation is not implemented.");
      }

      public virtual bool RemoveComponent(
      ManagedVimComponent child)
      {
         throw new Exception("The method or operation is not implemented.");
      }

      public virtual DynamicPropertySpec VimContextSpec
      {
         get
         {
            return null;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool AdmitsSubComponents
      {
         get
         {
            throw new Exception("The method or operation is not implemented.");
         }
      }

      public virtual String Id
      {
         get
         {
            return Name;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public List<VimComponent> SubComponents
      {
         get
         {
            throw new Exception("The method or operation is not implemented.");
         }
      }

      public virtual DynamicPropertySpec ExpectedChildCustomizations
      {
         get
         {
            return new DynamicPropertySetImpl();
         }
      }

      // Virtual method called when ViewData is first given a vimContext.
      // To be overridden if needed, with a call to this method at some point in the child method.
      public virtual void OnFirstVimContext()
      {
         mFirstVimContext = false;
      }

      protected virtual void OnTopologyConstructed()
      {

      }

      private VimComponent mOwner;
      #endregion // VimComponenet Interface
      #region Internal helper methods
      // Called once a valid VimContext is established
      // to transmit the new vimContext to this data's
      // data lists and associated controls, for them
      // to save up on the .VimContext's lookups.
      public void SetContextOnChildren()
      {
         // All regular data lists
         foreach (ListViewData dataList in mDataLists)
            dataList.VimContext = mVimContext;
         // All ViewData tab controls on Views/TabControl
         foreach (ViewEx view in Views)
         {
            if (view is ViewData)
               ((ViewData)view).VimContext = mVimContext;
         }
         // All immediate controls in Controls
         foreach (Control control in Controls)
         {
            if (control is ViewData)
               continue;
            // Data lists and nested views were already handled above, so they are skipped here to
            // avoid setting their context twice.
            if (control is ListViewData)
               continue;
            if (control is ManagedVimComponent)
               ((ManagedVimComponent)control).VimContext = mVimContext;
          }
         // All indirectly nested component views.
         if (mIndirectlyNestedViews != null)
            foreach (ViewData nested in mIndirectlyNestedViews)
               nested.VimContext = mVimContext;
      }

      /// <summary>
      /// This method allows explicitly setting the overwrite of VimContext of child controls
      /// that is attempted in OnControlAdded. If this method is not called, the latter would
      /// always try to overwrite the VimContext with the parent's. This would cause problems
      /// if the control added were a common control that is shared in different contexts within
      /// the same view, and that wants to have specific VimContext in each context.
      /// NOTE: this should ONLY be called in the constructor, most likely, through the designer.
      /// </summary>
      protected void AllowContextChildOverwrite(bool allow)
      {
         _allowContextChildOverwrite = allow;
      }
      #endregion // Internal helper methods
      #region protected methods
      [Browsable(false)]
      public Service VIService
      {
         get
         {
            if (mVimContext == null)
               return null;
            return mVimContext.Service;
         }
      }

      protected virtual void SetObject(ManagedObject obj)
      {
         mManagedObject = obj;
      }

      [Browsable(false)]
      public ManagedObject ManagedObject
      {
         get
         {
            return mManagedObject;
         }

         protected set
         {
            mManagedObject = value;
         }
      }

      [Browsable(false)]
      protected List<ListViewData> DataLists
      {
         get
         {
            return mDataLists;
         }
      }

      [Browsable(false)]
      protected List<ViewData> IndirectlyNestedViews
      {
         get
         {
            if( mIndirectlyNestedViews == null )
               mIndirectlyNestedViews = new List<ViewData>(2);
               // two is an arbitrary number, but typically, each tabbed view has fixed
               // and known number of subviews, so this list will have a low number of indexes.

            return mIndirectlyNestedViews;
         }
      }

      // Cleanup resources that depend on MO.
      protected virtual void CleanupManagedObjectRelatedData()
      {
         if (mManagedObject == null)
            return;
         UndoManagedObjectRelatedHandlers();
         // Reached only when a managed object exists. The cleanup flag is cleared so Dispose does
         // not repeat the work.
         mManagedObjectNeedsCleanup = false;
      }

      // Refresh the data lists in this view.
      // Override this method to refresh any data that
      // is a dependent of the ManagedObject property.
      protected virtual void RefreshManagedObjectRelatedData()
      {
         // Refresh all the different data lists by default.
         foreach (ListViewData dataList in mDataLists)
            dataList.RefreshData();
         // Add inventory watch for topology event
         // that will signal that a refresh may be
         // needed when update topology is complete.
         if (!ServiceTopologyConstructed())
            ((Topology2)mVimContext.Service.Inventory.Topology).TopologyEvent +=
            OnTopologyEvent;
         // Lets Dispose know that filters and topology handlers may need removing.
         mManagedObjectNeedsCleanup = true;
      }

      #endregion

      #region IVimView implementation
      /// <summary>
      /// ViewActivating and ViewActivated are also subsequently called in this order on
      /// a the "host" IVimView for its parent IVimViews if indirectly nested within
      /// the host view, following the management of the activation of the IViews such as
      /// of ViewBase; In this case, these should disregard the Host's visible and active
      /// current state, since the IViews just mimic the reality of the true IVimView.
      /// </summary>
      public override void ViewActivating()
      {

         // Column headers are prepared before the base activation runs.
         foreach (ListViewData epListView in mDataLists)
         {
            // initialize the header
            epListView.GetHeaderProp();
         }

         base.ViewActivating();
      }

      // On both activating and left click on the tab -- more like prep item to display
      // Not called by anyone else in Views, there are no dependencies.
      public override void ViewActivated()
      {
         RefreshDataIfNeeded();
         // Activate indirectly nested views so that they have the chance
         // to lazily evaluate their data only when needed and "visible".
         if (mIndirectlyNestedViews != null)
            foreach (ViewData vd in mIndirectlyNestedViews)
               vd.ViewActivated();
         base.ViewActivated();
      }
      #endregion // IVimView Implementation

      // If the data needs to be refreshed and there is an MO
      // to refresh, then refresh it, and mark that data has
      // been refreshed, even in the face of a potential exception.
      protected void RefreshDataIfNeeded()
      {
         if (!mDataNeedsRefresh)
            return;
         // The flag is cleared even with no managed object or after an exception, so a failed
         // refresh is not retried until the context changes or something sets DataNeedsRefresh.
         if (mManagedObject != null)
         {
            try
            {
               RefreshManagedObjectRelatedData();
            }
            catch (Exception ex)
            {
               Dialogs.ShowException(ex);
            }
         }
         mDataNeedsRefresh = false;
      }

      // If view is not visible and is subsequently made visible,
      // and the view is an active current view, then its data
      // should be refreshed on the spot.
      override protected void OnVisibleChanged(EventArgs e)
      {
         try
         {
            // Refreshes only views that are both visible and active. Exceptions are logged, not
            // rethrown, so a failure never breaks visibility changes.
            if (Visible && Active)
               RefreshDataIfNeeded();
            base.OnVisibleChanged(e);
         }
         catch (Exception ex)
         {
            Log.Trace(ex);
         }
      }

      #region Overridden Control methods
      // When a control is added to this view,
      // set its vimContext only if it's a ManagedVimComponent and not a ListViewData,
      // since those are handled specifically by controlling their data refresh.
      override protected void OnControlAdded(ControlEventArgs e)
      {
         if (e.Control is ListViewData)
            DataLists.Add((ListViewData)e.Control);
         // Children get the parent's context unless a subclass turned this off with
         // AllowContextChildOverwrite.
         if (e.Control is ManagedVimComponent && _allowContextChildOverwrite)
            ((ManagedVimComponent)e.Control).VimContext = mVimContext;
         base.OnControlAdded(e);
      }

      override protected void OnControlRemoved(ControlEventArgs e)
      {
         if (e.Control is ListViewData)
            DataLists.Remove((ListViewData)e.Control);
         base.OnControlRemoved(e);
      }
      #endregion Overridden Control Methods

      #region VIPropertyCollector helpers
      // This method attempts to build a filter spec for the ManagedObject property.
      protected void CreateFilter(PropertyPath property)
      {
         CreateFilter(property, false);
      }
      protected void CreateFilter(PropertyPath property, bool partialUpdates)
      {
         PropertyPathArray properties = new PropertyPathArray();
         properties.Append(property);
         CreateFilter(mManagedObject, properties, partialUpdates);
      }

      // This method attempts to build a filter spec for a property of a ManagedObject.
      protected void CreateFilter(ManagedObject managedObject, PropertyPath property)
      {
         CreateFilter(managedObject, property, false);
      }
      protected void CreateFilter(ManagedObject managedObject, PropertyPath property, bool partialUpdates)
      {
         PropertyPathArray properties = new PropertyPathArray();
         properties.Append(property);
         CreateFilter(managedObject, properties, partialUpdates);
      }

      // This method attempts to build a filter spec for a set of proeprties of a ManagedObject
      protected void CreateFilter(ManagedObject managedObject, PropertyPathArray properties)
      {
         CreateFilter(managedObject, properties, false);
      }
      protected void CreateFilter(ManagedObject managedObject,
         PropertyPathArray properties, bool partialUpdates)
      {
         // With no managed object, no filter is created.
         if (managedObject == null)
            return;
         FilterSpec spec = FilterSpec.NewInstance();
         ObjectSpec objSpec = ObjectSpec.NewInstance();
         objSpec.Obj = managedObject;
         spec.ObjectSet.Append(objSpec);

         PropertySpec propSpec = PropertySpec.NewInstance();
         propSpec.Type = managedObject.GetType();
         foreach (PropertyPath property in properties)
         {
            propSpec.PathSet.Append(property);
         }
         spec.PropSet.Append(propSpec);
         CreateFilter(spec, partialUpdates);
      }

      protected void CreateFilter(FilterSpec filterSpec, bool partialUpdates)
      {
         // Every filter uses OnUpdates as its callback, so RemoveAssociatedFilters(OnUpdates)
         // removes all filters this view created.
         mVimContext.Service.UpdatesManager.CreateFilter(Util.AsyncError.FilterCreationHandler, filterSpec, partialUpdates, OnUpdates);
      }

      protected void CreateFilter(FilterSpec filterSpec)
      {
         CreateFilter(filterSpec, false);
      }

      protected virtual void OnUpdates(FilterUpdateArray fUpdates)
      {
         return;
      }

      /// <summary>
      /// Undoes the Filter and Topology handlers. If another inherited class
      /// does not call Dispose on ViewData.Dispose, it must take care of undoing
      /// the associated handlers that deal with UpdatesManager objects, and should
      /// not let ViewData attempt to remove them further, as there might not be
      /// a way to identify the same handler to be removed at that level.
      /// </summary>
      private void UndoManagedObjectRelatedHandlers()
      {
         if (mManagedObject == null || mVimContext == null || mVimContext.Service == null)
            return;
         // Each service member is checked, since this also runs from Dispose when the context may
         // be partly torn down.
         if (mVimContext.Service.UpdatesManager != null)
            mVimContext.Service.UpdatesManager.RemoveAssociatedFilters(OnUpdates);
         if (mVimContext.Service.Inventory != null && mVimContext.Service.Inventory.Topology is Topology2)
            ((Topology2)mVimContext.Service.Inventory.Topology).TopologyEvent -=
            OnTopologyEvent;
      }

      private void OnTopologyEvent(Topology topology, TopologyEventArgs e)
      {
         if (e.EventType == TopologyEventType.Updated)
         {
            ((Topology2)mVimContext.Service.Inventory.Topology).TopologyEvent -=
            OnTopologyEvent;

            OnTopologyConstructed();
         }

      }

      /// <summary>
      /// Helper method that determines if the current model's topology has been constructed
      /// on all inventory objects.
      /// </summary>
      protected bool ServiceTopologyConstructed()
      {
         if (mVimContext == null || mVimContext.Service == null)
            return false;
         return Helper.IsServiceTopologyConstructed(mVimContext.Service);
      }
      #endregion

      public FilterControl FilterControl
      {
         get
         {
            return m_filterControl;
         }
         set
         {
            m_filterControl = value;
         }
      }

      private FilterControl m_filterControl;

      public ListViewData FilterableDataList
      {
         get
         {
            return mFilterableDataList;
         }
         set
         {
            mFilterableDataList = value;
         }
      }

      private ListViewData mFilterableDataList;

      // Subclasses that have multiple renderings in fact end up with multiple
      // instances. This means that they are indirectly nested views of nested
      // views and should be treated as nested for refresh and activation purposes.
      private List<ViewData> mIndirectlyNestedViews;

      private bool _allowContextChildOverwrite = true;

      protected VirtualInfrastructure.ManagedObject mManagedObject;
      private bool mManagedObjectNeedsCleanup = false;

      protected void CreateFilterControl(ListViewData listData)
      {
         // Any earlier filter bar is removed from Controls first, so repeated calls leave one bar
         // in that list. The older bar is not removed from Views.
         if (m_filterControl != null)
         {
            // Remove the filter control from the properties
            this.Controls.Remove(this.m_filterControl);
         }
         
         // create the filter control
         m_filterControl = new FilterControl();
         m_filterControl.AutoArrangeButtons = false;
         m_filterControl.ButtonsStartPosition = new Point(4, 6);
         m_filterControl.Dock = System.Windows.Forms.DockStyle.Top;
         m_filterControl.Location = new System.Drawing.Point(4, 4);
         m_filterControl.Name = "m_filterControl";
         m_filterControl.ViewID = EvteTo.CustomControls.ViewID.None;
         m_filterControl.ViewType = EvteTo.CustomControls.ViewType.None;
         m_filterControl.BackColor = this.BackColor;
         this.Controls.Add(this.m_filterControl);
         this.Views.Add(this.m_filterControl);
         
         mFilterableDataList = listData;

         m_filterControl.ListData = mFilterableDataList;
         // Without default filter columns, every column of the list can be filtered.
         if (mFilterableDataList.DefaultFilterColumns == null)
         {
            ColumnHeaderCollection cols = new ColumnHeaderCollection();
            foreach (ColumnHeaderEx col in mFilterableDataList.Columns)
            {
               cols.Add(col);
            }
            // send the available list view columns to the filter control
            m_filterControl.SetFilterLabelText(cols);
         }
         else
         {
            // send the default filter columns to the filter control
            m_filterControl.SetFilterLabelText(mFilterableDataList.DefaultFilterColumns);
         }

         m_filterControl.HideControl += OnHideFilterControl;
         // ShowFiltering toggles visibility, so when the list does not show filtering by default
         // the new bar starts hidden.
         if (!mFilterableDataList.DefaultShowFiltering)
         {
            ShowFiltering();
         }
      }

      private void OnHideFilterControl()
      {
         // Hiding the bar is done through the same toggle used by ShowFiltering.
         ShowFiltering();
      }

      public override bool FilteringVisible()
      {
         if (m_filterControl != null)
            return m_filterControl.Visible;
         else
            return base.FilteringVisible();
      }

      public override void ShowFiltering()
      {
         if (m_filterControl != null)
         {
            m_filterControl.Visible = !m_filterControl.Visible;
         }
      }

      public override bool CanFilter()
      {
         return !(m_filterControl == null);
      }

      public override void AfterViewActivated()
      {
         base.AfterViewActivated();
         DoViewChanged(this);
      }

      protected void ShowFilteringSeparator(ViewData viewData)
      {
         if (viewData.FilterControl != null)
         {
            if (viewData.FilterControl.Visible)
            {
               BottomSeparator = true;
            }
            else
            {
               BottomSeparator = false;
            }
            Invalidate();
         }
      }

      private void InitializeComponent()
      {
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ViewData));
         this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
         this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
         this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
         this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
         this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
         this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
         this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
         this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
         this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
         this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
         this.Name = "ViewData";
         this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
         this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Cleanup the MO if it means to be cleaned up
            if (mManagedObjectNeedsCleanup)
               CleanupManagedObjectRelatedData();
            // otherwise, we just need to ensure we undo our Topology and UpdatesManager handlers
            else
               UndoManagedObjectRelatedHandlers();

            if (mVimContext != null && mVimContext.Service != null)
               mVimContext.Service.EventListeners -= OnVimContextServiceEvent;
         }
         base.Dispose(disposing);
      }
   }
}
