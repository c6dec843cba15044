/*
 * Builds a tabbed property panel: a row of tab buttons over content views, with an optional header
 * label showing the managed object's name and an optional counter of red and yellow triggered
 * alarms. Every tab button is created through the private AddTabButton and recorded in mTabs, so a
 * removed tab keeps its button, view and state and PutTabBack can later re-insert it near its
 * original position. Views are often built lazily from a ViewConstructorProp kept in the button's
 * Tag the first time the tab is clicked or activated. When a managed object is set,
 * RefreshManagedObjectRelatedData registers a property filter, and OnUpdates passes each change to
 * ProcessChange, which updates the header text and the two alarm key sets. Child components are
 * collected in mChildComponents and only become tabs once buttons exist, so OnFirstVimContext
 * replays AddComponent for them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using EvteTo.CustomControls;
using EvteTo.CustomControls.Util;
using VirtualInfrastructure;
using VirtualInfrastructure.Management;
using EvteTo.Vim.Ui.Framework;
using EvteTo.CustomControls.Win32;
using VpxClientCommon.Util;
using VirtualInfrastructure.Utils;
using Vmomi;
using Vmomi.Alarm;
using EvteTo.Vim.Ui.Controls;
using VpxClientCommon;
using System.Collections.Generic;
using Vmomi.Core;
using EvteTo.Vim.Ui.Framework.Extend2.Util;

namespace VpxClientCommon {
   #region PropertyView Base Class

   /// <summary>
   /// Serves as a ViewData and as a VimPropViewBase; the constructors build the header and the
   /// counter, and the remaining members add, hide, disable and restore tab buttons together with
   /// their content views.
   /// </summary>
   public class PropViewBase : ViewData, VimPropViewBase {

      #region Member Variables

      /// <summary>
      /// Top dock padding reserved for the header row whenever the label or the counter exists;
      /// HideTabButtons(false) puts it back.
      /// </summary>
      private const int TOP_PADDING = 44;

      private LabelEx mHeaderLabel;
      private AlarmCounter mAlarmCounter;

      /// <summary>
      /// The constructor value decides whether InitPropView creates mHeaderLabel at all; HeaderText
      /// and ProcessChange only touch the label while this flag is true.
      /// </summary>
      private bool mHasHeaderLabel = true;
      /// <summary>
      /// When false, the second constructor makes the active-tab colour equal the panel background,
      /// and AddTabButton gives buttons a TAB_COLOR background and a raised border.
      /// </summary>
      private bool mTabStyleButtons = true;
      private bool mAutoUpdateHeaderText = true;
      private bool mHasAlarmCounter = true;
      /// <summary>
      /// These colours are mutable fields because the second constructor overwrites
      /// TAB_ACTIVE_COLOR and TAB_FORE_COLOR before InitPropView and AddTabButton read them.
      /// </summary>
      private Color PROPVIEW_BACK_COLOR = Color.FromArgb(57, 81, 107);
      private Color PROPVIEW_FORE_COLOR = Color.White;
      private Color TAB_COLOR = Color.FromArgb(123, 134, 156);
      private Color TAB_ACTIVE_COLOR = Color.White;
      private Color TAB_FORE_COLOR = Color.White;
      /// <summary>
      /// Holds one TabData for every button AddTabButton has created, removed ones included;
      /// RemoveTab only changes an entry's State to Hidden or Disabled, and its View and
      /// OriginalIndex let PutTabBack restore it.
      /// </summary>
      private TabDataArray mTabs = new TabDataArray();

      /// <summary>
      /// Keys of triggered alarm states counted as red or yellow; AddToAlarmsSets keeps each key in
      /// at most one of the two sets, and their counts feed the alarm counter.
      /// </summary>
      private Set<String> mRedAlarmKeys = new Set<String>();
      private Set<String> mYellowAlarmKeys = new Set<String>();


      /// <summary>
      /// Raised from OnButtonClicked and SetActiveView with the shown view and its ViewID cast to
      /// int.
      /// </summary>
      public delegate void ShowViewDelegate(ViewEx parent, int viewId);
      public event ShowViewDelegate OnShowView;

      /// <summary>
      /// Raised after a name change has set the header text and from
      /// OnSetHeaderLabelToGivenTreeStyle.
      /// </summary>
      public event SimpleDelegate NeedHeaderText;

      /// <summary>
      /// Maps each child component to its customization set, which is read for the "name" (tab
      /// caption) and "viewId" properties; entries outlive RemoveComponent unless the child is an
      /// ExtensionVimComponent with UnloadExtension set.
      /// </summary>
      Dictionary<ManagedVimComponent, DynamicPropertySet> mChildComponents;


      #endregion

      #region Constructors

      /// <summary>
      /// InitializeComponent applies the designer resources first; InitPropView then builds the
      /// header and the counter with the default flags, which are all true.
      /// </summary>
      public PropViewBase() {
         InitializeComponent();
         InitPropView();
         mChildComponents = new Dictionary<ManagedVimComponent, DynamicPropertySet>();
      }

      /// <summary>
      /// The flags must be stored before InitPropView runs, because it reads them to decide which
      /// controls to create and how much top padding to reserve.
      /// </summary>
      public PropViewBase(bool hasHeaderLabel, bool tabStyleButtons, bool hasAlarmCounter) {
         InitializeComponent();
         mHasHeaderLabel = hasHeaderLabel;
         mTabStyleButtons = tabStyleButtons;
         mHasAlarmCounter = hasAlarmCounter;

         if (!mTabStyleButtons) {
            TAB_ACTIVE_COLOR = PROPVIEW_BACK_COLOR;
            TAB_FORE_COLOR = Color.White;
         }

         InitPropView();
         mChildComponents = new Dictionary<ManagedVimComponent, DynamicPropertySet>();
      }

      #endregion

      #region VimComponent Overrides
      public override VimContext VimContext {
         get { return base.VimContext; }
         set {

            // The casts to object force a reference comparison, so children are only re-assigned
            // when the context instance really changes; the base stores the value afterwards in
            // either case.
            if ((object)value != (object)VimContext) {
               foreach (ManagedVimComponent child in mChildComponents.Keys) {
                  child.VimContext = value;
               }
            }

            base.VimContext = value;
         }
      }

      public override void OnFirstVimContext() {
         //
         // Perform default initialization for two-phase initialized PropViewBase
         // derivatives.
         //

         if (!Initialized && !GetType().ToString().Contains("MainView") && !GetType().ToString().Contains("LicenseTabView")) {
            // Derived views not yet initialized get a default Init with no form, except types
            // whose name contains MainView or LicenseTabView.
            Init(null, Parent, 0);
         }

         // With no active view after initialization, the view for GetViewID(0, 0) is activated;
         // SetActiveView builds it from its button's Tag if it does not exist yet.
         if (Initialized && GetActiveView() == null) {
            SetActiveView(GetViewID(0, 0));
         }

         // Add the child components collected so far
         foreach (ManagedVimComponent child in mChildComponents.Keys) {
            // Children recorded before any button existed were skipped by AddComponent; replaying
            // them now creates their tabs. The customization passed back is the stored one, so
            // AddComponent does not write into the dictionary during this enumeration.
            DynamicPropertySet childPropSet = mChildComponents[child];
            AddComponent(child, childPropSet);
         }

         base.OnFirstVimContext();
      }

      #endregion

      #region Header and Alarm Stuff

      /// <summary>
      /// Returns null when the panel was constructed without a header label.
      /// </summary>
      public System.Windows.Forms.Label HeaderLabel {
         get { return mHeaderLabel; }
      }

      public string HeaderText {
         get { return mHasHeaderLabel ? mHeaderLabel.Text : null; }
         set {
            // The text is passed through StringOps.ReformatWebCode; a non-empty name for a
            // VirtualMachine that VmHelper reports as secondary gets the fault-tolerance secondary
            // suffix appended, while an empty value (as set during cleanup) skips that check.
            if (mHasHeaderLabel && !mHeaderLabel.IsDisposed == true) {
               mHeaderLabel.Text = StringOps.ReformatWebCode(value);
               if (mHeaderLabel.Text != String.Empty) {
                  VirtualMachine vm = ManagedObject as VirtualMachine;
                  if ((object)vm != null && VmHelper.IsSecondaryVm(vm)) {
                     mHeaderLabel.Text += VpxClientCommonStrings.FaultTolerance_Inventory_Secondary;
                  }
               }
            }
         }
      }

      public bool HasHeaderLabel {
         get { return mHasHeaderLabel; }
         set { mHasHeaderLabel = value; }
      }

      public bool HasAlarmCounter {
         get { return mHasAlarmCounter; }
         set { mHasAlarmCounter = value; }
      }

      public bool AutoUpdateHeaderText {
         get { return mAutoUpdateHeaderText; }
         set { mAutoUpdateHeaderText = value; }
      }

      #endregion

      #region ManagedObject Related

      /// <summary>
      /// Removes the node-removal handler that RefreshManagedObjectRelatedData attached, checking
      /// Contains first so only an object still in the inventory is looked up, then clears the
      /// header before the base cleanup runs.
      /// </summary>
      protected override void CleanupManagedObjectRelatedData() {
         if (VIService.Inventory != null && VIService.Inventory.Contains(ManagedObject)) {
            VmomiSupport.InventoryTreeNode node = VIService.Inventory.GetNode(ManagedObject);
            if (node != null) {
               node.NodeRemovalListeners -= new VmomiSupport.InventoryNodeChangeHandler(OnAssociatedNodeRemoved);
            }
         }

         HeaderText = "";
         //Stop the listener of the property collector
         base.CleanupManagedObjectRelatedData();
      }

      protected override void RefreshManagedObjectRelatedData() {
         if (VIService.Inventory != null) {
            VmomiSupport.InventoryTreeNode node =
               VIService.Inventory.GetNode(ManagedObject);

            // Without an inventory node the method returns before
            // base.RefreshManagedObjectRelatedData, so no filter is created and no handler
            // attached.
            if (node == null) {
               return;
            }

            // Lets OnAssociatedNodeRemoved clear the object when its node leaves the inventory;
            // CleanupManagedObjectRelatedData detaches it again.
            node.NodeRemovalListeners +=
               new VmomiSupport.InventoryNodeChangeHandler(
               OnAssociatedNodeRemoved);

            PropertyPathArray pArray = new PropertyPathArray();

            // The name is only watched while the header exists and updates itself from the object.
            if (mHasHeaderLabel && mAutoUpdateHeaderText) {
               VirtualInfrastructure.PropertyPath v = (VirtualInfrastructure.PropertyPath)VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.Name;
               pArray.Append(v);
            }


            // Both sets are emptied before the new filter is created, so the first
            // TriggeredAlarmState update rebuilds the counts for this object and no keys of a
            // previous object remain.
            mRedAlarmKeys.Clear();
            mYellowAlarmKeys.Clear();

            if (mHasAlarmCounter) {
               VirtualInfrastructure.PropertyPath v2 = (VirtualInfrastructure.PropertyPath)VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.TriggeredAlarmState;
               pArray.Append(v2);
            }

            // With neither the header update nor the counter wanted, no filter is created at all.
            if (pArray.Count > 0) {
               CreateFilter(mManagedObject, pArray, true);
            }
         }
         base.RefreshManagedObjectRelatedData();
      }


      /// <summary>
      /// Declares that child customizations carry a string "name" property, which AddComponent
      /// reads as the tab caption.
      /// </summary>
      public override DynamicPropertySpec ExpectedChildCustomizations {
         get {
            DynamicPropertySpecImpl props = new DynamicPropertySpecImpl();
            props.AddPropertyId(typeof(string), "name");   
            return props;
         }
      }
       

      // Method to act on the view, when a new child comes
      public override void AddComponent(ManagedVimComponent child, DynamicPropertySet customizations) {
         // Stores the set only when the child is new or its set differs, so an unchanged replay
         // leaves the dictionary untouched.
         if (!mChildComponents.ContainsKey(child) || mChildComponents[child] != customizations) { //update dictionary of children
            mChildComponents[child] = customizations;
         }

         // Without buttons the child is only recorded; OnFirstVimContext calls this method again
         // for every recorded child.
         if (Buttons.Count == 0) { //if the view does not have tabs yet..we run this function again later
            return;
         }

         string btnName = customizations.Properties<string>("name");
         ViewID viewId = customizations.Properties<EvteTo.CustomControls.ViewID>("viewId");

         // A TabData already holding this viewId means the child's tab existed and was removed, so
         // it is put back (a no-op when already shown) instead of creating a second tab.
         TabData tab = mTabs.TabByViewId(viewId);
         if (tab != null) //this child is a previously added plugin tab
         {
            PutTabBack(tab);
            return;
         }

         // Create the view
         ViewData view = new ViewData();
         // A child whose Content is not a Control stays recorded but gets no tab.
         Control childContent = child.Content as Control;
         if (childContent == null) {
            return;
         }

         childContent.Dock = DockStyle.Fill;
         view.Controls.Add(childContent);
         view.Name = childContent.Name;
         if (childContent is ViewEx) {
            ((ViewEx)childContent).Active = true;
         }

         // The extension learns which view hosts it, which OnPluginViewShown uses to find and
         // activate it.
         ExtensionVimComponent extensionComp = child as ExtensionVimComponent;
         if (extensionComp != null) {
            // Make plugin content visible in this view
            extensionComp.View = view;
         }

         // Showing this view later activates the extension through OnPluginViewShown.
         view.ViewShown += new ViewShownEventHandler(OnPluginViewShown);

         // AddTab creates the button and its TabData and adds the view unless the tab is disabled
         // in the registry; the child then receives this panel's current context.
         AddTab(btnName, view, viewId);
         child.VimContext = VimContext;
         ShowView(view, false);

      }

      /// <summary>
      /// A child missing from the dictionary trips the assert, and the indexer's
      /// KeyNotFoundException lands in the catch, which logs it and returns false.
      /// </summary>
      public override bool RemoveComponent(ManagedVimComponent child) {
         try {
            if (!mChildComponents.ContainsKey(child)) {
               VpxDebug.Assert(false, "Does not contain the component");
            }
            DynamicPropertySet customization = mChildComponents[child];
            if (customization == null) {
               return false;
            }

            ViewID viewId = customization.Properties<EvteTo.CustomControls.ViewID>("viewId");
            ButtonEx removedBtn = null;
            // Returns true only when a button for the viewId was found and removed; the TabData
            // remains, so a later AddComponent or OnViewShown can restore the tab, and only
            // unloading extensions are dropped from the dictionary.
            if ((removedBtn = RemoveTabEx(viewId)) != null) {
               ExtensionVimComponent extensionComp = child as ExtensionVimComponent;
               if (extensionComp != null && extensionComp.UnloadExtension) {
                  this.mChildComponents.Remove(child);
               }
               return true;
            } else {
               return false;
            }
         } catch (Exception e) {
            Log.Trace(e);
            return false;
         }
      }

      /// <summary>
      /// For every child whose tab is in the Shown state, makes sure a view with its viewId exists
      /// and holds its content; each child is handled in its own try so one failure does not stop
      /// the rest.
      /// </summary>
      public override void OnViewShown() {
         base.OnViewShown();
         foreach (KeyValuePair<ManagedVimComponent, DynamicPropertySet> pair in mChildComponents) {
            try {
               ManagedVimComponent child = pair.Key;
               DynamicPropertySet customization = pair.Value;
               ViewID viewId = customization.Properties<EvteTo.CustomControls.ViewID>("viewId");

               TabData tab = mTabs.TabByViewId(viewId);
               Control childContent = child.Content as Control;
               if (tab == null ||
                  tab.State != TabState.Shown || childContent == null) {
                  continue;
               }

               ViewEx view = GetViewByViewId(viewId);

               // A shown tab without a matching view gets a fresh ViewData wired to
               // OnPluginViewShown.
               if (view == null) {
                  view = new ViewData();
                  view.ViewShown += new ViewShownEventHandler(OnPluginViewShown);
                  AddView(view, viewId, ViewType.Content);
               }

               // The content is only added when the view does not already contain it, so repeated
               // showing leaves a single copy.
               if (!view.Controls.Contains(childContent)) {
                  view.Controls.Add(childContent);
               }

               // Make plugin content visible in its view
               ExtensionVimComponent extensionComp =
                  child as ExtensionVimComponent;
               if (extensionComp != null && extensionComp.View != view) {
                  extensionComp.View = view as ViewData;
               }
            } catch (Exception ex) {
               VirtualInfrastructure.Utils.Log.Trace(ex);
            }
         }
      }

      //find a view with a viewid
      private ViewEx GetViewByViewId(ViewID viewId) {
         // Linear search by ViewID; returns null when no view matches, in which case OnViewShown
         // creates one.
         foreach (ViewEx view in Views) {
            if (view.ViewID == viewId) {
               return view;
            }
         }
         return null;
      }

      /// <summary>
      /// Compares the shown view by reference with each extension's View and activates only the
      /// first extension that matches.
      /// </summary>
      private void OnPluginViewShown(ViewEx sender) {
         if (sender == null) {
            return;
         }

         //if the view instance matches the one in the map, activiate the extension.
         foreach (KeyValuePair<ManagedVimComponent, DynamicPropertySet> pair in mChildComponents) {
            ExtensionVimComponent extensionComp = pair.Key as ExtensionVimComponent;

            if (extensionComp != null && extensionComp.View == sender) {
               extensionComp.Activate();
               return;
            }
         }
      }

      #endregion

      #region Initialization

      /// <summary>
      /// Re-applies the text options, recomputes the button regions around the selected tab and
      /// re-lays out the buttons; the same sequence runs after tabs are removed or put back.
      /// </summary>
      public void ResetButtons() {
         SetButtonsTextOptions(); 
         ButtonEx btnSel = GetSelectedTabButton();
         ResetButtonsRgn(btnSel); 
         DoAutoArrangeButtons();
      }

      /// <summary>
      /// The handler may fire for a node other than this panel's; only a match with ManagedObject
      /// clears the object through SetObject(null).
      /// </summary>
      void OnAssociatedNodeRemoved(VmomiSupport.InventoryTreeNode node) {
         //if removed node is associated
         if (node.ManagedObject == ManagedObject) { 
            this.SetObject(null);
         }
      }


      /// <summary>
      /// Runs inside both constructors after the designer resources and before mChildComponents is
      /// created, so an override sees that dictionary as null.
      /// </summary>
      protected virtual void InitPropView() {

         BackColor = PROPVIEW_BACK_COLOR;
         this.TabStyleButtons = mTabStyleButtons;

         if (mHasHeaderLabel) {
            DockPadding.Top = TOP_PADDING; 
            mHeaderLabel = new LabelEx();
            mHeaderLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
               | AnchorStyles.Right);
            mHeaderLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Bold,
               GraphicsUnit.Point, ((Byte)(0)));
            mHeaderLabel.ForeColor = PROPVIEW_FORE_COLOR;
            mHeaderLabel.Location = new Point(4, 4);
            mHeaderLabel.Name = "mLabelName";
            mHeaderLabel.Size = new Size(96, 16);
            mHeaderLabel.TabIndex = 0;
            mHeaderLabel.AntiAliasedText = false;
            Controls.Add(mHeaderLabel);
         }

     
         // The counter alone also reserves the header padding, so it has room above the tabs.
         if(mHasAlarmCounter) {
            if (!mHasHeaderLabel) {
               DockPadding.Top = TOP_PADDING;
            }
            mAlarmCounter = new AlarmCounter();
            mAlarmCounter.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            mAlarmCounter.Name = "mAlarmCounter";
            mAlarmCounter.TabIndex = 1;
            Controls.Add(mAlarmCounter);

            if (mHasHeaderLabel) {
               // The label gives up the counter's width and the counter is placed 4 px after the
               // label's right edge. For example, a 96 px label with a 40 px counter becomes 56
               // px, and the counter sits at x = 4 + 56 + 4 = 64 until OnUpdates first shows it.
               int width = mHeaderLabel.Size.Width - mAlarmCounter.Width;
               mHeaderLabel.Size = new Size(width, mHeaderLabel.Size.Height);
               width = mHeaderLabel.Location.X + mHeaderLabel.Size.Width + 4;
               mAlarmCounter.Location = new Point(width, 0);
            }
            
            // Stays hidden until OnUpdates finds at least one red or yellow key while the Alarms
            // feature flag is on.
            mAlarmCounter.Visible = false;
            mAlarmCounter.Click += new EventHandler(OnAlarmCounterClick);
         }
      }

      #endregion

      #region Tab Management


      /// <summary>
      /// Shortcut for a tab whose view is added as ViewType.Content.
      /// </summary>
      protected void AddTab(string tabName, ViewEx view, EvteTo.CustomControls.ViewID viewId) {
         AddTab(tabName, view, viewId, ViewType.Content);
      }

      protected void AddTab(string tabName, ViewEx view, EvteTo.CustomControls.ViewID viewId, EvteTo.CustomControls.ViewType viewType) {

         // AddTabButton already adds the button to Controls and records the TabData; if the
         // registry disables the tab, the button is removed again and the view below is never
         // added.
         ButtonEx btn = AddTabButton(tabName, viewId);

         // Only add the view associated with this tab if we are
         // not disabling it in the registry.
         //
         if (!TabDisabledInRegistry(btn)) {
            this.AddView(view, viewId, viewType);
         }

         if (!btn.TabStyleButton)
            SetDockPadding(); 

         SetButtonsTextOptions();
         DoAutoArrangeButtons();

      }

      protected void InsertTab(string tabName, ViewEx view, EvteTo.CustomControls.ViewID
            viewId, int index, bool selected, EvteTo.CustomControls.ViewType viewType) {
         // InsertControl and ControlIndex make the button and view land at the given index;
         // AddTabButton also uses ControlIndex as the tab's OriginalIndex. An index of -1 appends.
         if(index != -1) {
            InsertControl = true;
            ControlIndex = index;
         }
         ButtonEx btn = AddTabButton(tabName, viewId);
         btn.SetTextOptions();
         DoAutoArrangeButtons();
         AddView(view, viewId, viewType);
         // The insertion flags are cleared again so later additions append normally.
         if (index != -1) {
            InsertControl = false;
            ControlIndex = -1;
         }
         if (selected) {
            SetActiveView(view);
         }
      }

      protected void InsertTab(string tabName, ViewEx view, EvteTo.CustomControls.ViewID
            viewId, int index, bool selected) {
         InsertTab(tabName, view, viewId, index, selected,ViewType.Content);
      }

      /// <summary>
      /// Unlike the other overloads this one builds the view immediately through DoAddView from the
      /// given type; it returns null when addTabButton is false.
      /// </summary>
      protected ButtonEx InsertTab(string tabName,
         EvteTo.CustomControls.ViewID viewId, int index, Type type, bool addTabButton) {
         if (index != -1) {
            InsertControl = true;
            ControlIndex = index;
         }

         ButtonEx btn = null;
         if (addTabButton) {
            btn = AddTabButton(tabName, viewId);
            btn.SetTextOptions();
         }

         DoAddView(viewId, new ViewConstructorProp(type));

         if (index != -1) {
            InsertControl = false;
            ControlIndex = -1;
         }
         return btn;
      }

      /// <summary>
      /// Inserts a tab and keeps the selection: the previously selected button stays down, and only
      /// when nothing was selected does the new button become the selected one.
      /// </summary>
      protected void DoInsertTab(string tabName,
               EvteTo.CustomControls.ViewID viewId, int index, Type type) {
         ButtonEx btnSaved = GetSelectedTabButton();
         ButtonEx btnGS = InsertTab(tabName, viewId, index, type, true);

         ResetButtonsRgn(null);
         if (btnSaved == null) {
            btnGS.State = EvteTo.CustomControls.ButtonState.Down;
            ResetButtonsRgn(btnGS);
         } else {
            ResetButtonsRgn(btnSaved); 
         }
         DoAutoArrangeButtons();
      }

      /// <summary>
      /// Discards the removed button; nothing happens when no button carries the viewId.
      /// </summary>
      public void RemoveTab(EvteTo.CustomControls.ViewID viewID) {

         ButtonEx btn = RemoveTabEx(viewID);

      }

      /// <summary>
      /// Helper.TabButtonIndex yields -1 when no button carries the viewId; then null is returned
      /// and nothing is removed.
      /// </summary>
      ButtonEx RemoveTabEx(EvteTo.CustomControls.ViewID viewID) {

         int index =  Helper.TabButtonIndex(this, viewID);

         ButtonEx btn = null;

         if(index != -1 ) {
            btn = Buttons[index];
            ViewEx viewEx = Helper.LookupAssociatedTabView(btn, Views);
            RemoveTab(btn, viewEx);
         }
         
         return btn;
         
      }

      protected ButtonEx RemoveTab(ViewEx view) {
         ButtonEx btn = Helper.LookupAssociatedTabButton(view, Buttons);
         RemoveTab(btn, view);
         return btn;
      }

      /// <summary>
      /// Returns the view found for the named button; with no such button RemoveTab returns
      /// immediately.
      /// </summary>
      public ViewEx RemoveTab(string btnName) {
         ButtonEx btn = Helper.ButtonWithName(btnName, Buttons);
         ViewEx viewEx = Helper.LookupAssociatedTabView(btn, Views);
         RemoveTab(btn, viewEx);
         return viewEx;
      }

      /// <summary>
      /// Hides a tab rather than destroying it: the button and view leave Controls, but the TabData
      /// keeps both so PutTabBack can re-add them.
      /// </summary>
      private void RemoveTab(ButtonEx tabBtn, ViewEx view) {
         if (tabBtn == null) {
            return;
         }

         if (view != null) {
            // Only select another view if the deleted view was active or visible.
            // The views visibility is set to false after the view has been
            // deactivated. This case will occur when a new list comes in and
            // the all the plugin views are removed.
            if (view.Active || view.Visible) {
               // When the removed view is active or visible, activates the first other tab in
               // mTabs order that is not disabled in the registry and has a view ID; the entry
               // whose CurrentIndex equals that of the tab named by the removed button's ID is
               // skipped, and 0 means nothing is activated.
               ViewID viewToShow = 0;
               foreach (TabData tabData in mTabs) {
                  if (tabData.CurrentIndex != mTabs.TabByName(
                        tabBtn.ID).CurrentIndex &&
                        !TabDisabledInRegistry(tabData.Button) &&
                        tabData.Button.ViewIDs.Count > 0) {
                     viewToShow = tabData.Button.ViewIDs[0].ViewID;
                     break;
                  }
               }

               if (viewToShow != 0) {
                  SetActiveView(viewToShow);
               }
            }
         }

         // The button and view are removed before the regions and layout are recomputed, so the
         // remaining buttons close the gap.
         Controls.Remove(tabBtn);

         if (view != null) {
            Controls.Remove(view);
         }

         ButtonEx btnSel = GetSelectedTabButton();
         ResetButtonsRgn(btnSel);
         DoAutoArrangeButtons();

         // Don't allow the GS tabs to be re-shown if GS is disabled.
         //
         if (tabBtn.ViewIDs.Count > 0) {
            // Storing the view lets PutTabBack restore it; only a Disabled tab comes back through
            // PutBackAllDisabledTabs, while a Hidden one needs an explicit PutTabBack.
            TabData td = mTabs.TabByViewId(tabBtn.ViewIDs[0].ViewID);
            td.View = view;
            if (TabDisabledInRegistry(tabBtn)) {
               td.State = TabState.Disabled;
            } else {
               td.State = TabState.Hidden;
            }
         }
      }

      /// <summary>
      /// CreateSubKey creates the key when missing; the value name is this view's full type name
      /// followed by the button ID, the same name TabDisabledInRegistry reads, and the bool is
      /// stored in a form Boolean.TryParse accepts there.
      /// </summary>
      private void DisableTabInRegistry(ButtonEx tabBtn) { 
         RegistryKey regKey = Registry.CurrentUser.CreateSubKey(
            @"Software\EvteTo\Virtual Infrastructure Client\Preferences\UI\DisabledTabs"); 
         if(regKey != null) {
            regKey.SetValue(this.GetType().ToString() + tabBtn.ID, true);
            regKey.Flush();
            regKey.Close();
         }
      }

      /// <summary>
      ///  Finds the insertion index for putting back the tab.
      ///  The insertion index is determined by walking all shown
      ///  tabs looking for any tab which was created before the
      ///  one being put back.
      /// </summary> 
      private int FindInsertionIndexForTab(TabData tab) {
         // If the user appears to have removed one of the first tabs
         // then don't worry about walking the tabs in search of a match.
         //
         if (tab.OriginalIndex == 0) {
            // Example: with tabs of OriginalIndex 0 to 3, where 0 and 3 are shown and 1 is hidden,
            // putting back tab 2 picks tab 0 as the nearest earlier shown tab and returns its
            // position in Buttons plus one.
            return 0;
         }

         // Note: This loop is O(n2), but we only have about 3-6 tabs, so 
         // it shouldn't matter.  Also we're comparing the original index
         // to this.mTabs's index, not control.Buttons.index.
         TabData insertTab = null;
         // Tracks the shown tab with the highest OriginalIndex still below the restored one's.
         foreach (TabData entry in mTabs) {
            if (entry.State == TabState.Shown &&
                  entry.OriginalIndex < tab.OriginalIndex) {

               // If we don't have an insertTab yet, set it.
               // If we have a tab, make sure that it is the best one to use.
               // I.E. the last shown one.
               if (insertTab == null || entry.OriginalIndex > insertTab.OriginalIndex) {
                  insertTab = entry;
               }
            }
         }


         if (insertTab != null) {
            return Buttons.IndexOf(insertTab.Button) + 1;
         }


         // No earlier shown tab exists, so the caller appends the button at the end.
         return -1;
      }

     
      protected ButtonEx PutTabBack(ViewEx view) {
         
         TabData tab = mTabs.TabByView(view);
         if (tab == null) {
            return null;
         }
         
         PutTabBack(tab);

         return tab.Button;
      }

      protected ViewEx PutTabBack(string btnName) {

         TabData tab = mTabs.TabByName(btnName);

         if (tab == null) {
            return null;
         }
         
         PutTabBack(tab);

         return tab.View;
      }

      /// <summary>
      /// Looks the tab up by the decimal string form of the number.
      /// </summary>
      public void PutTabBack(int btnId) {
         
         TabData tab = mTabs.TabById(btnId.ToString());

         if (tab == null) {
            return;
         }
         
         PutTabBack(tab);
      }

      /// <summary>
      /// Re-adds a hidden or disabled tab's button at the position FindInsertionIndexForTab
      /// computes, then its stored view, and marks the tab Shown; an already shown tab is left
      /// alone, which lets AddComponent call this freely.
      /// </summary>
      private void PutTabBack(TabData tab) {

         if (tab == null) {
            return;
         }

         ButtonEx btn = tab.Button;

         if (tab.State == TabState.Shown) {
            return;
         }

         // A button restored into an empty row becomes the selected one.
         if (Buttons.Count == 0) {
            btn.State = EvteTo.CustomControls.ButtonState.Down;
         } else {
            btn.State = EvteTo.CustomControls.ButtonState.Normal;
         }

         ViewEx view = tab.View;

         int index = FindInsertionIndexForTab(tab);
         if (index != -1) {
            this.InsertControl = true;
            this.ControlIndex = index;
         }

         // Adding the button with the insertion flags set places it at the computed index instead
         // of the end.
         this.Controls.Add(btn);
         ButtonEx btnSel = GetSelectedTabButton();
         ResetButtonsRgn(btnSel);
         DoAutoArrangeButtons();

         if (index != -1) {
            this.InsertControl = false;
            this.ControlIndex = -1;
         } 

         // A restored view receives the panel's current context, since it may have been out of the
         // control tree when the context changed.
         if (view != null) {
            this.Controls.Add(view);
            if(view is ViewData) {
               ((ViewData)view).VimContext = VimContext;
            }
         }

         tab.State = TabState.Shown;
         tab.CurrentIndex = index;
      }

      /// <summary>
      /// Creates, styles and adds one tab button, then records it in mTabs with OriginalIndex set
      /// to ControlIndex when inserting and to mTabs.Count otherwise; example: a third appended tab
      /// gets OriginalIndex 2, one inserted with ControlIndex 1 gets 1.
      /// </summary>
      private ButtonEx AddTabButton(string buttonName, EvteTo.CustomControls.ViewID viewId) {
         ButtonEx btn = new ButtonEx();

         btn.AutoArrange = true;
         if (mTabStyleButtons) {
            btn.BackColor = PROPVIEW_BACK_COLOR;
         } else {
            btn.BackColor = TAB_COLOR;
         } 
         btn.ButtonTextOptions = ButtonTextOptions.ButtonBitmap;
         btn.DownStateColor = TAB_ACTIVE_COLOR;
         btn.DXRgn = 16;
         if (mTabStyleButtons) { 
            btn.ForeColor = TAB_FORE_COLOR;
         }
         btn.GapBorder = 4;
         btn.GapEx = 0;
         btn.GapParent = 0;
         btn.GroupID = 1;
         if (!mTabStyleButtons) { 
            btn.HasBorder = true;
            btn.HasRaisedBorder = true;
         }
         btn.ID = buttonName;
         btn.Name = "tab" + buttonName;
         btn.NormalStateColor = TAB_COLOR;
         btn.RgnStyle = ButtonRgnStyle.Trapezoid;
         // The first button in the row starts selected.
         if (Buttons.Count == 0) {
            btn.State = EvteTo.CustomControls.ButtonState.Down;
         } else {
            btn.State = EvteTo.CustomControls.ButtonState.Normal;
         }
         btn.TabStyleButton = mTabStyleButtons;
         btn.Text = buttonName;

         ViewIDObject viewIdObj = new ViewIDObject();
         viewIdObj.ViewID = viewId;
         btn.ViewIDs.Add(viewIdObj);
         Controls.Add(btn);

         int originalTabIndex =
            this.InsertControl ? this.ControlIndex : mTabs.Count;
         TabData td = new TabData(btn, null, originalTabIndex);

         mTabs.Add(td);
         

         // If the tab is disabled in the registry, remove it from this view.
         //
         if (TabDisabledInRegistry(btn)) {
            RemoveTab(btn, null);
         }
         return btn;
      }

      /// <summary>
      /// The Tag's ViewConstructorProp is what OnButtonClicked and SetActiveView use to build the
      /// view on first use.
      /// </summary>
      public ButtonEx AddTabButton(string buttonName, EvteTo.CustomControls.ViewID viewId, Type type) {
         ButtonEx btn = AddTabButton(buttonName, viewId);
         btn.Tag = new ViewConstructorProp(type);

         return btn;
      }

      public ButtonEx AddTabButton(string buttonName, EvteTo.CustomControls.ViewID viewId, 
         ViewConstructorProp vcp) {
         ButtonEx btn = AddTabButton(buttonName, viewId);
         btn.Tag = vcp;

         return btn;
      }

      public ButtonEx AddTabButton(string buttonName, EvteTo.CustomControls.ViewID viewId, 
         Type type, Bitmap backgroundImage, int imageCount, bool useDefaultProp, bool autoUpdate) {
         ButtonEx btn = AddTabButton(buttonName, viewId, type);
         btn.BackgroundImageEx = backgroundImage;
         btn.ImageCount = 1;
         // When useDefaultProp is set, an empty Buttons collection means system colours; otherwise
         // the look is copied from Buttons[0] so the row stays uniform.
         if (useDefaultProp) {
            if (this.Buttons.Count == 0) {
               btn.BackColor = SystemColors.Control;
               btn.ButtonTextOptions = this.ButtonTextOptions;
               btn.DownStateColor = SystemColors.Control;
               btn.GapBorder = 2;
               btn.HasBorder = true;
               btn.HasRaisedBorder = false;
               btn.NormalStateColor = SystemColors.ControlDark;
            } else {
               ButtonEx refBtn = this.Buttons[0];
               btn.BackColor = refBtn.BackColor;
               btn.ButtonTextOptions = refBtn.ButtonTextOptions;
               btn.DownStateColor = refBtn.DownStateColor;
               btn.GapBorder = refBtn.GapBorder;
               btn.HasBorder = refBtn.HasBorder;
               btn.HasRaisedBorder = refBtn.HasRaisedBorder;
               btn.NormalStateColor = refBtn.NormalStateColor;
            }
         }

         btn.SetTextOptions();
         // Passing false lets a caller add several buttons and arrange them once.
         if (autoUpdate) {
            DoAutoArrangeButtons();
         }

         return btn;
      }


      /// <summary>
      /// The AllGettingStartedTabs value disables every tab at once; when it is not true, the value
      /// named by the type's full name plus the button ID decides, so type "A.B" with button ID "X"
      /// reads value "A.BX". Missing values default to "False", and text TryParse cannot read
      /// counts as not disabled.
      /// </summary>
      public bool TabDisabledInRegistry(string tabBtnID) {
         bool tabDisabled = false;
         RegistryKey regKey = Registry.CurrentUser.OpenSubKey(
            @"Software\EvteTo\Virtual Infrastructure Client\Preferences\UI\DisabledTabs");
         if (regKey != null) {

            Object getStartedTabsDisabled = regKey.GetValue("AllGettingStartedTabs",
               "False");
            Boolean.TryParse((string)getStartedTabsDisabled,
               out tabDisabled);  //all GS tabs should be disabled

            if (tabDisabled == false) {
               Object val = regKey.GetValue(this.GetType().ToString() + tabBtnID,
                  "False");  //this is a less strict GS setting
               Boolean.TryParse((string)val, out tabDisabled);
            }
         }
         return tabDisabled;
      }

      /// <summary>
      /// Only buttons whose ViewIDs include ViewID.GettingStarted can be disabled; for any other
      /// button the registry is not read.
      /// </summary>
      protected bool TabDisabledInRegistry(ButtonEx tabBtn) {
         return ContainsGettingStartedView(tabBtn) && TabDisabledInRegistry(tabBtn.ID);
      }

      /// <summary>
      /// Scans every ViewIDObject on the button, since the GettingStarted ID need not be the first.
      /// </summary>
      private bool ContainsGettingStartedView(ButtonEx tabBtn) {
         foreach (ViewIDObject viewIDObj in tabBtn.ViewIDs) {
            if (viewIDObj.ViewID == ViewID.GettingStarted) {
               return true;
            } 
         }
         return false;
      }
      
      /// <summary>
      /// Only the first view added starts active and visible; later views start hidden until
      /// activated. Its name becomes its type's full name, and its top sits at the header padding.
      /// </summary>
      public ViewEx AddView(ViewEx view, EvteTo.CustomControls.ViewID viewId, EvteTo.CustomControls.ViewType viewType) {
         view.BackColor = Color.White;
         view.Active = Views.Count == 0;
         view.AutoArrangeButtons = false;
         view.Dock = DockStyle.Fill;

         // Views shown as tabs without tab-style buttons get a 4-pixel inner margin on the left,
         // right and bottom.
         if (viewType == ViewType.Tab && !view.TabStyleButtons) {
            view.DockPadding.Left = 4;
            view.DockPadding.Right = 4;
            view.DockPadding.Bottom = 4;
         }
         view.Location = new Point(view.Location.X, DockPadding.Top);
         view.Name = view.GetType().FullName;
         view.ViewID = viewId;
         view.ViewType = viewType;
         view.Visible = Views.Count == 0;
         Controls.Add(view);
         
        
         return view;
      }

      /// <summary>
      ///  Disables the tab of the given button and remembers it in the registry.
      /// </summary>
      /// <param name="tabBtn">button of the tab to disable</param>
      public void DisableTab(ButtonEx tabBtn) {
         if (tabBtn != null) {
            ViewEx view = Helper.LookupAssociatedTabView(tabBtn, Views);
            DisableTabInRegistry(tabBtn);
            RemoveTab(tabBtn, view);
         }
      }

      /// <summary>
      /// Silently does nothing when no button is associated with the view.
      /// </summary>
      public void DisableTab(ViewEx view) {
         ButtonEx btn = Helper.LookupAssociatedTabButton(view, Buttons);
         if (btn != null) {
            DisableTabInRegistry(btn);
            RemoveTab(btn, view);
         }
      }

      /// <summary>
      /// Restores every Disabled tab without deleting the registry values, then calls the
      /// OnNavViewTreeStyleChanged hook.
      /// </summary>
      public void PutBackAllDisabledTabs() {
         foreach (TabData td in mTabs)
            if (td.State == TabState.Disabled)
               PutTabBack(td);

         OnNavViewTreeStyleChanged();
      }
      #endregion
      #region Form Overrides 

      /// <summary>
      /// Loads the panel's accessibility, scrolling, font, location and size settings from the
      /// resources bound to this type.
      /// </summary>
      private void InitializeComponent() {
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropViewBase));
         this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
         this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
         this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
         this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
         this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
         this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
         this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
         this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
         this.ImeMode = ((ImeMode)(resources.GetObject("$this.ImeMode")));
         this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
         this.Name = "PropViewBase";
         this.RightToLeft = ((RightToLeft)(resources.GetObject("$this.RightToLeft")));
         this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      }

      /// <summary>
      /// After the base Init, InitEx is called with this panel as its own parent.
      /// </summary>
      public override void Init(Form main, Control parent, long styleEx) {
         base.Init(main, parent, styleEx);
         InitEx(main, this, styleEx);
      }
      
      /// <summary>
      /// This and the following overrides forward directly to the matching methods with the Ex
      /// suffix.
      /// </summary>
      public override ArrayList GetCurrSelectionObject(bool ignoreFocus) {
         return GetCurrSelectionObjectEx(ignoreFocus);
      }

      public override bool DoRename() {
         return DoRenameEx();
      }
      public override bool DoRemove() {
         return DoRemoveEx();
      }
      public override bool CanRemove() {
         return CanRemoveEx();
      }

      public override Control Selectable(bool ignoreCount) {
         return SelectableEx(ignoreCount);
      }

      public override bool FilteringVisible() {
         return FilteringVisibleEx();
      }
      public override void ShowFiltering() {
         ShowFilteringEx();
      }
      public override bool CanFilter() {
         return CanFilterEx();
      }

      /// <summary>
      /// Forwards the sizing only to the active view, if there is one.
      /// </summary>
      public override void SetHitTestSizing(HitTestSizing hitTest) {
         ViewEx viewEx = GetActiveView();
         if (viewEx != null)
            viewEx.SetHitTestSizing(hitTest);
      }
      #endregion

      #region Control Implementation

      /// <summary>
      /// Hook, empty here, called when an existing view is shown again: with the clicked button
      /// from OnButtonClicked, or with null from SetActiveView.
      /// </summary>
      public virtual void CheckForContent(ViewEx viewEx, ButtonEx b) {
      }

      /// <summary>
      /// Finds the constructor whose parameters match vcp.ArgTypes, invokes it with vcp.Args, and
      /// adds the resulting view with vcp.ViewType.
      /// </summary>
      public virtual ViewEx AddView(EvteTo.CustomControls.ViewID viewId, ViewConstructorProp vcp) {
         System.Reflection.ConstructorInfo ci = vcp.Type.GetConstructor(vcp.ArgTypes);
         return AddView((ViewEx)ci.Invoke(vcp.Args), viewId, vcp.ViewType);
      }

      /// <summary>
      /// Hook that lets a derived view replace or adjust the constructor description before the
      /// view is built; it is empty here.
      /// </summary>
      public virtual void AddingView(ref ViewConstructorProp vcp)
      {
      }
		
      /// <summary>
      /// Order matters: the hook runs first, then the view is built and added, then initialized
      /// with this panel as parent; the buttons are arranged once when this is the first view.
      /// </summary>
      ViewEx DoAddView(EvteTo.CustomControls.ViewID viewId, ViewConstructorProp vcp) {
         AddingView(ref vcp);
         ViewEx view = AddView(viewId, vcp);
         VpxDebug.Assert(!(view == null));
         view.Init(null, this, 0);
         if (Views.Count == 1) {
            DoAutoArrangeButtons();
         }
         return view;
      }

      /// <summary>
      /// The first click on a tab builds its view from the button's Tag; later clicks call
      /// CheckForContent instead. OnShowView and the parent's "viewActivated" notice follow, and
      /// base.OnButtonClicked runs last.
      /// </summary>
      public override void OnButtonClicked(ButtonEx b) {

         if (b.ViewIDs.Count > 0) {

            EvteTo.CustomControls.ViewID viewId = b.ViewIDs[0].ViewID;
            ViewEx view = GetView(viewId);
            if (view == null) {
               view = DoAddView(viewId, b.Tag as ViewConstructorProp);
            } else {
               CheckForContent(view, b);
            }

            if (OnShowView != null) {
               OnShowView(view, (int)viewId);
            }

            // Notify the parent view about the view which was just activiated.
            //
            // This allows the parents of containers to determine which of its
            // content views is being displayed.
            //
            Control parent = ViewA.GetParent(this);
            if(parent != null) {
               ((ViewEx)parent).DoContentChanged(view, "viewActivated");
            }
         }
         base.OnButtonClicked(b);
      }

      /// <summary>
      /// A view that does not exist yet is built from its button's Tag and the click path is run
      /// through OnButtonClicked, which also raises OnShowView; the event is then raised again
      /// below before the base activates the view.
      /// </summary>
      public override ViewEx SetActiveView(EvteTo.CustomControls.ViewID viewId) {
         ViewEx view;
         view = GetView(viewId);
         if (view == null) {
            ButtonEx b = GetButton(viewId);
            if (b != null) {
               view = DoAddView(viewId, b.Tag as ViewConstructorProp);
               OnButtonClicked(b);
            }
         } else {
            CheckForContent(view, null);
         }
         if (OnShowView != null && view != null) OnShowView(view, (int)viewId);
         
         return base.SetActiveView(viewId);
      }

      #endregion

      protected override void OnUpdates(PropertyCollector.FilterUpdateArray fUpdates) {
         //Get the Updates from the ObjectView, 
         PropertyCollector.ObjectUpdateArray objUpts = fUpdates[0].ObjectSet;
         // Only the first filter update is read; objects whose Kind is leave contribute no
         // changes.
         foreach (PropertyCollector.ObjectUpdate obj in objUpts) {
            if (obj.Kind_ != PropertyCollector.ObjectUpdate.Kind.leave) {
               foreach (PropertyCollector.Change change in obj.ChangeSet) {
                  ProcessChange(change);
               }
            }
         }

         // Without a counter only the header needed the updates.
         if (mAlarmCounter == null) {
            return;
         }

         //Naive implementation of initial CFG check : This code will execute on 
         //each update and it will hide the counters if there are no alarms...

         if (FeatureFlags.Alarms) {
            if (mRedAlarmKeys.Count == 0 && mYellowAlarmKeys.Count == 0) {
               mAlarmCounter.Visible = false;
            } else {
               // Mono leaves a hidden anchored control where it was when the panel is resized:
               // the counter is put at the top right each time it is shown.
               mAlarmCounter.Left = ClientSize.Width - mAlarmCounter.Width - 4;
               mAlarmCounter.Visible = true;
            }
            // Example: one red key and two yellow keys give UpdateValues(1, 2); the values are
            // updated on every update, even while the counter is hidden.
            mAlarmCounter.UpdateValues(mRedAlarmKeys.Count, mYellowAlarmKeys.Count);
         } else {
            mAlarmCounter.Visible = false;
         }
      }

      
      #region Property Collector Controls
      /// <summary>
      /// Name changes set the header; any change at or below TriggeredAlarmState adjusts the two
      /// key sets that OnUpdates counts.
      /// </summary>
      private void ProcessChange(PropertyCollector.Change change) {

         if (mHasHeaderLabel && change.Name == VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.Name) { 
           
            HeaderText = change.Val as string;
            
            if (NeedHeaderText != null) {
               NeedHeaderText();
            }

         } else if (mHasAlarmCounter && change.Name.IsSubPropertyOf((VirtualInfrastructure.PropertyPath)VmomiSupport.MetaTypes.Vmomi.ManagedEntity.PropertyPath.TriggeredAlarmState)) {
            
            // A removed element is identified by the array key of the path's top segment; it is
            // removed from the red set, or from the yellow set when it was not red.
            if (change.Op_ == PropertyCollector.Change.Op.Remove || change.Op_ == PropertyCollector.Change.Op.Delete ) {
               
               string key = change.Name.Top.ArrayKey;
               
               if (key == null) {
                  VpxDebug.Assert(false, "Remove update on alarm received and the ArrayKey is NULL");
                  return;
               }

               //Remove from both sets if in both
               if (!mRedAlarmKeys.Remove(key)) {
                  mYellowAlarmKeys.Remove(key);
               }
               
            } else if (change.Op_ == PropertyCollector.Change.Op.Add ||
               change.Op_ == PropertyCollector.Change.Op.Assign) {
               // An assignment of the whole property arrives as an AlarmStateArray, a single
               // element as an AlarmState; either way keys are only added or moved, and the sets
               // are emptied only in RefreshManagedObjectRelatedData.
               if (change.Val is AlarmStateArray) {
                  AddToAlarmsSets((AlarmStateArray)change.Val);
               } else if (change.Val is AlarmState) {
                  AddToAlarmsSets((AlarmState)change.Val);
               }
            } 
         }
      }

      /// <summary>
      /// A null or empty array changes nothing.
      /// </summary>
      private void AddToAlarmsSets(AlarmStateArray alarmStateArr) {
         if (alarmStateArr == null || alarmStateArr.Count == 0) {
            return;
         }

         foreach (AlarmState alarmState in alarmStateArr) {
            AddToAlarmsSets(alarmState);
         }
      }

      /// <summary>
      /// A red state moves its key out of the yellow set and a yellow state out of the red set, so
      /// an alarm that changes severity is counted once; any other status leaves both sets
      /// unchanged.
      /// </summary>
      private void AddToAlarmsSets(AlarmState alarmState) {
         if (alarmState == null) {
            return;
         }
 
         //AlarmState has a ManagedEntity.Status
         if (alarmState.OverallStatus == ManagedEntity.Status.red) {
            mRedAlarmKeys.Add(alarmState.Key);
            //Remove from the yello set
            mYellowAlarmKeys.Remove(alarmState.Key); 
         } else if (alarmState.OverallStatus == ManagedEntity.Status.yellow) {
            mYellowAlarmKeys.Add(alarmState.Key);
            //Remove from the red set
            mRedAlarmKeys.Remove(alarmState.Key);
         }
      }

      /// <summary>
      /// Switches the given view's own active child to the Triggered view when it is not showing it
      /// already.
      /// </summary>
      private void SetTriggeredActiveView(ViewEx v) {
         ViewEx savedViewEx = v.GetActiveView();
         if (savedViewEx.ViewID != ViewID.Triggered) {
            v.SetActiveView(ViewID.Triggered);
         }
      }

      #endregion

      #region Event Handling

      /// <summary>
      /// Only with the Alarms flag on and at least one counted alarm, this panel switches to its
      /// Triggered view and then that view's own active child is switched to Triggered as well.
      /// </summary>
      private void OnAlarmCounterClick(object sender, EventArgs e) {
         if (FeatureFlags.Alarms) {
            if (mAlarmCounter.NumRed > 0 || mAlarmCounter.NumYellow > 0) {

               ViewEx viewEx = GetActiveView();
               if (viewEx.ViewID != ViewID.Triggered) {
                  viewEx = SetActiveView(ViewID.Triggered);
                  SetTriggeredActiveView(viewEx);
               } else {
                  SetTriggeredActiveView(viewEx);
               }
            }
         }
      }

      #endregion
      #region Public methods

      /// <summary>
      /// Hiding sets the top padding to 0 and hides every button; showing restores TOP_PADDING and
      /// shows every button.
      /// </summary>
      public void HideTabButtons(bool hideButtons) {

         if(hideButtons) {
            DockPadding.Top = 0;
         } else {
            DockPadding.Top = TOP_PADDING;
         }

        
         foreach (ButtonEx tempBtn in this.Buttons) {
            if(hideButtons) {
               tempBtn.Hide();
            } else {
               tempBtn.Show();
            }
         }
      }
      #endregion

      #region Tab filtering

      /// <summary>
      /// Hook, empty here, called after PutBackAllDisabledTabs has restored tabs.
      /// </summary>
      public virtual void OnNavViewTreeStyleChanged() {
          
      }

      /// <summary>
      /// Re-raises NeedHeaderText so subscribers can set the header for the current tree style.
      /// </summary>
      public virtual void OnSetHeaderLabelToGivenTreeStyle() {
         if (NeedHeaderText != null) {
            NeedHeaderText();
         }
      }

      /// <summary>
      /// Iterator evaluated when the traverser enumerates it, so it reflects the tab states at that
      /// moment; it yields the first view ID of each Shown tab whose button is Visible, so
      /// HideTabButtons(true) leaves nothing to yield.
      /// </summary>
      private static IEnumerable<ViewID> FilterDisabledTabs(
         PropViewBase owner)
      {
         foreach (TabData td in owner.mTabs) {
            // Only allow buttons that we haven't hidden.
            if (td.State != TabState.Shown) {
               continue;
            }

            if (td.Button.Visible) {
               yield return td.Button.ViewIDs[0].ViewID;
            }
         }
      }

      /// <summary>
      /// The traverser walks only the view IDs FilterDisabledTabs yields, so hidden, disabled and
      /// invisible tabs are skipped.
      /// </summary>
      public override System.Collections.IEnumerator GetTraverser(EvteTo.CustomControls.TraverseSpec spec) {
         // Use a view traverser so that we can disable tabs using a IEnumerator filter.
         // This allows us to read from the disabled registry to determine if it is
         // enabled.
         return new EvteTo.CustomControls.ViewTraverser(
            new EvteTo.CustomControls.ViewEx.ViewExStrategy(this,
               FilterDisabledTabs(this), spec));
      }
      #endregion
   }
   #endregion
}
