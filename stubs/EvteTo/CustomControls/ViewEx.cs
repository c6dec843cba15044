// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): ViewEx, the pane
// every view of the client derives from. A view registers the ButtonEx and ViewEx children added
// to it (Buttons, Views; InsertControl/ControlIndex place the next one), routes its buttons' clicks
// to OnButtonClicked / OnDropDownButton, shows one child view at a time (SetActiveView, keeping the
// tab buttons in step), lays out its button row, forwards commands to its active view (the *Ex
// methods) and saves its settings through GetProp/SaveProp when Serializable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.Win32;

namespace EvteTo.CustomControls
{
   public delegate void ViewShownEventHandler(ViewEx sender);
   public delegate void ContentChangedEventHandler(object sender, string reason);
   public delegate void ViewChangedEventHandler(ViewEx view);

   /// <summary>One view id a button stands for.</summary>
   public class ViewIDObject
   {
      private ViewID mViewID;

      public ViewID ViewID
      {
         get { return mViewID; }
         set { mViewID = value; }
      }
   }

   /// <summary>How GetTraverser walks a view's tabs.</summary>
   public class TraverseSpec
   {
      private bool mReverse;

      /// <summary>Walk the tabs from the last to the first.</summary>
      public bool Reverse
      {
         get { return mReverse; }
         set { mReverse = value; }
      }
   }

   /// <summary>Walks the child views a ViewExStrategy names, in its order; ids whose view is not built yet are skipped.</summary>
   public class ViewTraverser : IEnumerator
   {
      private readonly ViewEx.ViewExStrategy mStrategy;
      private readonly List<ViewID> mViewIds;
      private int mPosition = -1;
      private ViewEx mCurrent;

      public ViewTraverser(ViewEx.ViewExStrategy strategy)
      {
         mStrategy = strategy;
         mViewIds = new List<ViewID>(strategy.ViewIds);
         if (strategy.Spec != null && strategy.Spec.Reverse)
         {
            mViewIds.Reverse();
         }
      }

      public object Current
      {
         get { return mCurrent; }
      }

      public bool MoveNext()
      {
         while (++mPosition < mViewIds.Count)
         {
            mCurrent = mStrategy.Owner.GetView(mViewIds[mPosition]);
            if (mCurrent != null)
            {
               return true;
            }
         }
         mCurrent = null;
         return false;
      }

      public void Reset()
      {
         mPosition = -1;
         mCurrent = null;
      }
   }

   /// <summary>Finds the view a control belongs to.</summary>
   public static class ViewA
   {
      /// <summary>The nearest ViewEx containing control (not control itself), or null.</summary>
      public static Control GetParent(Control control)
      {
         for (Control parent = control != null ? control.Parent : null; parent != null; parent = parent.Parent)
         {
            if (parent is ViewEx)
            {
               return parent;
            }
         }
         return null;
      }
   }

   /// <summary>An ordered list of views; adding a view already in it does nothing.</summary>
   public class ViewExCollection : IEnumerable<ViewEx>
   {
      private readonly List<ViewEx> mItems = new List<ViewEx>();

      public int Count
      {
         get { return mItems.Count; }
      }

      public ViewEx this[int index]
      {
         get { return mItems[index]; }
      }

      public void Add(ViewEx view)
      {
         Insert(mItems.Count, view);
      }

      public void Insert(int index, ViewEx view)
      {
         if (view != null && !mItems.Contains(view))
         {
            mItems.Insert(Math.Max(0, Math.Min(index, mItems.Count)), view);
         }
      }

      public bool Remove(ViewEx view)
      {
         return mItems.Remove(view);
      }

      public IEnumerator<ViewEx> GetEnumerator()
      {
         return mItems.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }

   public class ViewEx : UserControl
   {
      /// <summary>The tabs a view's traverser walks, and its owner.</summary>
      public class ViewExStrategy
      {
         private readonly ViewEx mOwner;
         private readonly IEnumerable<ViewID> mViewIds;
         private readonly TraverseSpec mSpec;

         public ViewExStrategy(ViewEx owner, IEnumerable<ViewID> viewIds, TraverseSpec spec)
         {
            mOwner = owner;
            mViewIds = viewIds;
            mSpec = spec;
         }

         public ViewEx Owner { get { return mOwner; } }
         public IEnumerable<ViewID> ViewIds { get { return mViewIds; } }
         public TraverseSpec Spec { get { return mSpec; } }
      }

      private readonly ButtonExCollection mButtons;
      private readonly ViewExCollection mViews = new ViewExCollection();
      private readonly List<Control> mHookedSplitters = new List<Control>();
      private bool mInsertControl;
      private int mControlIndex = -1;
      private bool mActive = true;
      private ViewID mViewID = ViewID.None;
      private ViewType mViewType = ViewType.None;
      private bool mAutoArrangeButtons = true;
      private Point mButtonsStartPosition = new Point(4, 6);
      private int mGapBetweenButtons = 4;
      private bool mTabStyleButtons;
      private ButtonTextOptions mButtonTextOptions = ButtonTextOptions.None;
      private bool mBottomSeparator;
      private bool mTopSeparator;
      private bool mLeftSeparator;
      private bool mRightSeparator;
      private bool mHasBorder;
      private Color mBorderColor = SystemColors.ControlDark;
      private bool mSerializable;
      private bool mPropsLoaded;
      private bool mInitialized;

      /// <summary>Raised by OnViewShown when the view is shown as its parent's active view.</summary>
      public event ViewShownEventHandler ViewShown;
      /// <summary>Raised by DoContentChanged (for this view and the views inside it).</summary>
      public event ContentChangedEventHandler ContentChanged;
      /// <summary>Raised by DoViewChanged (for this view and the views inside it).</summary>
      public event ViewChangedEventHandler ViewChanged;

      public ViewEx()
      {
         mButtons = new ButtonExCollection(this);
      }

      #region Designer settings kept as given

      public bool CanHideToolbar { get; set; }
      /// <summary>SetButtonsTextOptions gives every button the view's ButtonTextOptions.</summary>
      public bool CanShowButtonsTextOptions { get; set; }
      /// <summary>Space SetDockPadding leaves below the button row.</summary>
      public int DockPaddingExtend { get; set; }
      public string SlidingBtnText { get; set; }
      public long StyleEx { get; set; }
      public string ToolbarProp { get; set; }

      #endregion

      #region Identity and state

      public ViewID ViewID
      {
         get { return mViewID; }
         set { mViewID = value; }
      }

      public ViewType ViewType
      {
         get { return mViewType; }
         set { mViewType = value; }
      }

      /// <summary>Whether the view is its parent's active (shown) view.</summary>
      public bool Active
      {
         get { return mActive; }
         set { mActive = value; }
      }

      /// <summary>Set by Init.</summary>
      public bool Initialized
      {
         get { return mInitialized; }
      }

      /// <summary>Second-phase set-up: the base view records that it is initialized.</summary>
      public virtual void Init(Form main, Control parent, long styleEx)
      {
         StyleEx = styleEx;
         mInitialized = true;
      }

      /// <summary>Initializes the child views that are not initialized yet.</summary>
      public void InitEx(Form main, Control parent, long styleEx)
      {
         foreach (ViewEx view in new List<ViewEx>(mViews))
         {
            if (!view.Initialized)
            {
               view.Init(main, parent, styleEx);
            }
         }
      }

      #endregion

      #region Children

      public ButtonExCollection Buttons
      {
         get { return mButtons; }
      }

      public ViewExCollection Views
      {
         get { return mViews; }
      }

      /// <summary>While true, the next ButtonEx or ViewEx added is placed at ControlIndex in Buttons or Views.</summary>
      public bool InsertControl
      {
         get { return mInsertControl; }
         set { mInsertControl = value; }
      }

      public int ControlIndex
      {
         get { return mControlIndex; }
         set { mControlIndex = value; }
      }

      protected override void OnControlAdded(ControlEventArgs e)
      {
         int index = mInsertControl && mControlIndex >= 0 ? mControlIndex : int.MaxValue;
         ButtonEx button = e.Control as ButtonEx;
         if (button != null && !mButtons.Contains(button))
         {
            mButtons.Insert(index, button);
            if (mAutoArrangeButtons)
            {
               DoAutoArrangeButtons();
            }
         }
         ViewEx view = e.Control as ViewEx;
         if (view != null)
         {
            mViews.Insert(index, view);
         }
         HookSplitter(e.Control);
         base.OnControlAdded(e);
      }

      protected override void OnControlRemoved(ControlEventArgs e)
      {
         ButtonEx button = e.Control as ButtonEx;
         if (button != null)
         {
            mButtons.Remove(button);
         }
         ViewEx view = e.Control as ViewEx;
         if (view != null)
         {
            mViews.Remove(view);
         }
         if (mHookedSplitters.Remove(e.Control))
         {
            e.Control.MouseDown -= OnSplitterMouseDown;
         }
         base.OnControlRemoved(e);
      }

      internal void OnButtonRegistered(ButtonEx button)
      {
         button.Click -= OnChildButtonClick;
         button.Click += OnChildButtonClick;
      }

      internal void OnButtonUnregistered(ButtonEx button)
      {
         button.Click -= OnChildButtonClick;
      }

      private void OnChildButtonClick(object sender, EventArgs e)
      {
         ButtonEx button = (ButtonEx)sender;
         if (button.IsDropDownHit)
         {
            OnDropDownButton(button);
         }
         else
         {
            OnButtonClicked(button);
         }
      }

      /// <summary>
      /// A click on one of the view's buttons: a tab button activates its view, and a button of a
      /// group becomes the group's Down button.
      /// </summary>
      public virtual void OnButtonClicked(ButtonEx button)
      {
         if (button.ViewIDs.Count > 0)
         {
            ActivateView(GetView(button.ViewIDs[0].ViewID));
         }
         if (button.GroupID != 0)
         {
            foreach (ButtonEx other in mButtons)
            {
               if (other.GroupID == button.GroupID)
               {
                  other.State = other == button ? ButtonState.Down : ButtonState.Normal;
               }
            }
         }
      }

      /// <summary>A click on a button's drop-down arrow: shows the button's menu, if it has one, below it.</summary>
      public virtual void OnDropDownButton(ButtonEx button)
      {
         if (button.ContextMenuStrip != null)
         {
            button.ContextMenuStrip.Show(button, new Point(0, button.Height));
         }
      }

      /// <summary>Right-click in the view at screen point p; the view has no menu of its own.</summary>
      public virtual void DoContextMenu(Point p)
      {
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
         base.OnMouseUp(e);
         if (e.Button == MouseButtons.Right)
         {
            DoContextMenu(PointToScreen(e.Location));
         }
      }

      #endregion

      #region Active view

      /// <summary>The child view (with a view id) that is active, or null.</summary>
      public ViewEx GetActiveView()
      {
         foreach (ViewEx view in mViews)
         {
            if (view.ViewID != ViewID.None && view.Active)
            {
               return view;
            }
         }
         return null;
      }

      public ViewEx GetView(ViewID viewId)
      {
         foreach (ViewEx view in mViews)
         {
            if (view.ViewID == viewId)
            {
               return view;
            }
         }
         return null;
      }

      /// <summary>The button standing for viewId, or null.</summary>
      public ButtonEx GetButton(ViewID viewId)
      {
         foreach (ButtonEx button in mButtons)
         {
            foreach (ViewIDObject id in button.ViewIDs)
            {
               if (id.ViewID == viewId)
               {
                  return button;
               }
            }
         }
         return null;
      }

      /// <summary>View id viewIndex of button buttonIndex, or ViewID.None.</summary>
      public ViewID GetViewID(int buttonIndex, int viewIndex)
      {
         if (buttonIndex < 0 || buttonIndex >= mButtons.Count)
         {
            return ViewID.None;
         }
         List<ViewIDObject> ids = mButtons[buttonIndex].ViewIDs;
         return viewIndex >= 0 && viewIndex < ids.Count ? ids[viewIndex].ViewID : ViewID.None;
      }

      /// <summary>Shows the child view viewId and hides the others; null when there is no such view.</summary>
      public virtual ViewEx SetActiveView(ViewID viewId)
      {
         return ActivateView(GetView(viewId));
      }

      public ViewEx SetActiveView(ViewEx view)
      {
         return ActivateView(view);
      }

      private ViewEx ActivateView(ViewEx view)
      {
         if (view == null)
         {
            return null;
         }
         view.ViewActivating();
         foreach (ViewEx other in new List<ViewEx>(mViews))
         {
            if (other != view && other.ViewID != ViewID.None && (other.Active || other.Visible))
            {
               other.Active = false;
               ShowView(other, false);
            }
         }
         view.Active = true;
         ShowView(view, true);
         view.ViewActivated();
         view.AfterViewActivated();
         ButtonEx button = GetButton(view.ViewID);
         if (button != null && (button.GroupID != 0 || button.TabStyleButton))
         {
            ResetButtonsRgn(button);
         }
         return view;
      }

      /// <summary>Shows or hides a child view, telling it through OnViewShown / OnViewHidden.</summary>
      public void ShowView(ViewEx view, bool show)
      {
         view.Visible = show;
         if (show)
         {
            view.OnViewShown();
         }
         else
         {
            view.OnViewHidden();
         }
      }

      /// <summary>The view is about to become active; passed on to its own active view.</summary>
      public virtual void ViewActivating()
      {
         ViewEx active = GetActiveView();
         if (active != null)
         {
            active.ViewActivating();
         }
      }

      /// <summary>The view became active; passed on to its own active view.</summary>
      public virtual void ViewActivated()
      {
         ViewEx active = GetActiveView();
         if (active != null)
         {
            active.ViewActivated();
         }
      }

      /// <summary>Called after ViewActivated; passed on to its own active view.</summary>
      public virtual void AfterViewActivated()
      {
         ViewEx active = GetActiveView();
         if (active != null)
         {
            active.AfterViewActivated();
         }
      }

      /// <summary>The view was shown: raises ViewShown and tells its own active view.</summary>
      public virtual void OnViewShown()
      {
         if (ViewShown != null)
         {
            ViewShown(this);
         }
         ViewEx active = GetActiveView();
         if (active != null && active.Visible)
         {
            active.OnViewShown();
         }
      }

      /// <summary>The view was hidden: tells its own active view.</summary>
      public virtual void OnViewHidden()
      {
         ViewEx active = GetActiveView();
         if (active != null)
         {
            active.OnViewHidden();
         }
      }

      /// <summary>Something in the view changed (reason names what): raises ContentChanged here and in the enclosing views.</summary>
      public void DoContentChanged(object sender, string reason)
      {
         if (ContentChanged != null)
         {
            ContentChanged(sender, reason);
         }
         ViewEx parent = ViewA.GetParent(this) as ViewEx;
         if (parent != null)
         {
            parent.DoContentChanged(sender, reason);
         }
      }

      /// <summary>view became the one shown: raises ViewChanged here and in the enclosing views.</summary>
      public void DoViewChanged(ViewEx view)
      {
         if (ViewChanged != null)
         {
            ViewChanged(view);
         }
         ViewEx parent = ViewA.GetParent(this) as ViewEx;
         if (parent != null)
         {
            parent.DoViewChanged(view);
         }
      }

      /// <summary>The tabs of the view, in button order, for walking its views.</summary>
      public virtual IEnumerator GetTraverser(TraverseSpec spec)
      {
         List<ViewID> ids = new List<ViewID>();
         foreach (ButtonEx button in mButtons)
         {
            if (button.ViewIDs.Count > 0)
            {
               ids.Add(button.ViewIDs[0].ViewID);
            }
         }
         return new ViewTraverser(new ViewExStrategy(this, ids, spec));
      }

      #endregion

      #region Commands (the *Ex forms forward to the active view)

      /// <summary>Objects selected in the view; the base view has none.</summary>
      public virtual ArrayList GetCurrSelectionObject(bool ignoreFocus)
      {
         return null;
      }

      public ArrayList GetCurrSelectionObjectEx(bool ignoreFocus)
      {
         ViewEx active = GetActiveView();
         return active != null ? active.GetCurrSelectionObject(ignoreFocus) : null;
      }

      /// <summary>Renames the selection; false when the view cannot.</summary>
      public virtual bool DoRename()
      {
         return false;
      }

      public bool DoRenameEx()
      {
         ViewEx active = GetActiveView();
         return active != null && active.DoRename();
      }

      /// <summary>Removes the selection; false when the view cannot.</summary>
      public virtual bool DoRemove()
      {
         return false;
      }

      public bool DoRemoveEx()
      {
         ViewEx active = GetActiveView();
         return active != null && active.DoRemove();
      }

      public virtual bool CanRemove()
      {
         return false;
      }

      public bool CanRemoveEx()
      {
         ViewEx active = GetActiveView();
         return active != null && active.CanRemove();
      }

      /// <summary>The control to focus in the view, or null.</summary>
      public virtual Control Selectable(bool ignoreCount)
      {
         return null;
      }

      public Control SelectableEx(bool ignoreCount)
      {
         ViewEx active = GetActiveView();
         return active != null ? active.Selectable(ignoreCount) : null;
      }

      public virtual bool FilteringVisible()
      {
         return false;
      }

      public bool FilteringVisibleEx()
      {
         ViewEx active = GetActiveView();
         return active != null && active.FilteringVisible();
      }

      /// <summary>Shows or hides the view's filter bar; the base view has none.</summary>
      public virtual void ShowFiltering()
      {
      }

      public void ShowFilteringEx()
      {
         ViewEx active = GetActiveView();
         if (active != null)
         {
            active.ShowFiltering();
         }
      }

      public virtual bool CanFilter()
      {
         return false;
      }

      public bool CanFilterEx()
      {
         ViewEx active = GetActiveView();
         return active != null && active.CanFilter();
      }

      /// <summary>The edge the view is being sized from; the base view lays itself out by docking and needs nothing.</summary>
      public virtual void SetHitTestSizing(HitTestSizing hitTest)
      {
      }

      /// <summary>A splitter next to (or in) the view was pressed; the base view has nothing to finish first.</summary>
      protected virtual void OnSplitterMouseDown(object sender, MouseEventArgs e)
      {
      }

      private void HookSplitter(Control control)
      {
         if ((control is Splitter || control is SplitContainer) && !mHookedSplitters.Contains(control))
         {
            mHookedSplitters.Add(control);
            control.MouseDown += OnSplitterMouseDown;
         }
      }

      protected override void OnParentChanged(EventArgs e)
      {
         base.OnParentChanged(e);
         foreach (Control splitter in mHookedSplitters)
         {
            splitter.MouseDown -= OnSplitterMouseDown;
         }
         mHookedSplitters.Clear();
         foreach (Control child in Controls)
         {
            HookSplitter(child);
         }
         if (Parent != null)
         {
            foreach (Control sibling in Parent.Controls)
            {
               HookSplitter(sibling);
            }
         }
      }

      #endregion

      #region Button row

      /// <summary>When true every button is laid out in a row, also as buttons are added.</summary>
      public bool AutoArrangeButtons
      {
         get { return mAutoArrangeButtons; }
         set { mAutoArrangeButtons = value; }
      }

      public Point ButtonsStartPosition
      {
         get { return mButtonsStartPosition; }
         set { mButtonsStartPosition = value; }
      }

      public int GapBetweenButtons
      {
         get { return mGapBetweenButtons; }
         set { mGapBetweenButtons = value; }
      }

      /// <summary>Tab buttons sit on the top padding's lower edge, above the views.</summary>
      public bool TabStyleButtons
      {
         get { return mTabStyleButtons; }
         set { mTabStyleButtons = value; }
      }

      public ButtonTextOptions ButtonTextOptions
      {
         get { return mButtonTextOptions; }
         set { mButtonTextOptions = value; }
      }

      /// <summary>
      /// Lays the buttons out left to right from ButtonsStartPosition, GapBetweenButtons (plus each
      /// button's GapEx) apart: all of them with AutoArrangeButtons, else those with AutoArrange.
      /// </summary>
      public void DoAutoArrangeButtons()
      {
         int x = mButtonsStartPosition.X;
         foreach (ButtonEx button in mButtons)
         {
            if (!mAutoArrangeButtons && !button.AutoArrange)
            {
               continue;
            }
            int y = mButtonsStartPosition.Y;
            if (mTabStyleButtons && button.TabStyleButton && DockPadding.Top >= button.Height)
            {
               y = DockPadding.Top - button.Height;
            }
            button.Location = new Point(x + button.GapParent, y);
            x += button.GapParent + button.Width + mGapBetweenButtons + button.GapEx;
         }
      }

      /// <summary>Re-sizes every button to its content, first giving it the view's text options if CanShowButtonsTextOptions.</summary>
      public void SetButtonsTextOptions()
      {
         foreach (ButtonEx button in mButtons)
         {
            if (CanShowButtonsTextOptions)
            {
               button.ButtonTextOptions = mButtonTextOptions;
            }
            button.SetTextOptions();
         }
      }

      /// <summary>Gives every button (and the view) the text options, re-sizes and re-arranges them.</summary>
      public void SetToolbarsButtonTextOptions(ButtonTextOptions options)
      {
         mButtonTextOptions = options;
         foreach (ButtonEx button in mButtons)
         {
            button.ButtonTextOptions = options;
            button.SetTextOptions();
         }
         DoAutoArrangeButtons();
      }

      /// <summary>Makes selected the Down tab button and every other tab button Normal (null: all Normal).</summary>
      public void ResetButtonsRgn(ButtonEx selected)
      {
         foreach (ButtonEx button in mButtons)
         {
            if (button.GroupID != 0 || button.TabStyleButton)
            {
               button.State = button == selected ? ButtonState.Down : ButtonState.Normal;
            }
         }
      }

      /// <summary>The tab button that is Down, or null.</summary>
      public ButtonEx GetSelectedTabButton()
      {
         foreach (ButtonEx button in mButtons)
         {
            if ((button.GroupID != 0 || button.TabStyleButton) && button.State == ButtonState.Down)
            {
               return button;
            }
         }
         return null;
      }

      /// <summary>Moves the docked content below the button row (plus DockPaddingExtend).</summary>
      public void SetDockPadding()
      {
         int bottom = 0;
         foreach (ButtonEx button in mButtons)
         {
            bottom = Math.Max(bottom, button.Bottom);
         }
         if (bottom > 0)
         {
            DockPadding.Top = bottom + DockPaddingExtend;
         }
      }

      /// <summary>Makes the view exactly as wide as its button row.</summary>
      public void SizeToFitWidth()
      {
         int right = 0;
         foreach (ButtonEx button in mButtons)
         {
            right = Math.Max(right, button.Right);
         }
         if (right > 0)
         {
            Width = right + mButtonsStartPosition.X;
         }
      }

      #endregion

      #region Frame

      public bool HasBorder { get { return mHasBorder; } set { mHasBorder = value; Invalidate(); } }
      public Color BorderColor { get { return mBorderColor; } set { mBorderColor = value; Invalidate(); } }
      public bool BottomSeparator { get { return mBottomSeparator; } set { mBottomSeparator = value; Invalidate(); } }
      public bool TopSeparator { get { return mTopSeparator; } set { mTopSeparator = value; Invalidate(); } }
      public bool LeftSeparator { get { return mLeftSeparator; } set { mLeftSeparator = value; Invalidate(); } }
      public bool RightSeparator { get { return mRightSeparator; } set { mRightSeparator = value; Invalidate(); } }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         Rectangle r = ClientRectangle;
         if (mHasBorder)
         {
            using (Pen pen = new Pen(mBorderColor))
            {
               e.Graphics.DrawRectangle(pen, 0, 0, r.Width - 1, r.Height - 1);
            }
         }
         Pen line = SystemPens.ControlDark;
         if (mTopSeparator)
         {
            e.Graphics.DrawLine(line, 0, 0, r.Width, 0);
         }
         if (mBottomSeparator)
         {
            e.Graphics.DrawLine(line, 0, r.Height - 1, r.Width, r.Height - 1);
         }
         if (mLeftSeparator)
         {
            e.Graphics.DrawLine(line, 0, 0, 0, r.Height);
         }
         if (mRightSeparator)
         {
            e.Graphics.DrawLine(line, r.Width - 1, 0, r.Width - 1, r.Height);
         }
      }

      #endregion

      #region Saved settings

      /// <summary>When true the view loads its settings (GetProp) once it has a window and saves them (SaveProp) when the window goes.</summary>
      public virtual bool Serializable
      {
         get { return mSerializable; }
         set
         {
            mSerializable = value;
            if (value && IsHandleCreated && !mPropsLoaded)
            {
               mPropsLoaded = true;
               GetProp();
            }
         }
      }

      /// <summary>Loads the view's saved settings; the base view keeps none.</summary>
      protected virtual void GetProp()
      {
      }

      /// <summary>Saves the view's settings; the base view keeps none.</summary>
      protected virtual void SaveProp()
      {
      }

      protected override void OnHandleCreated(EventArgs e)
      {
         base.OnHandleCreated(e);
         if (mSerializable && !mPropsLoaded)
         {
            mPropsLoaded = true;
            GetProp();
         }
      }

      protected override void OnHandleDestroyed(EventArgs e)
      {
         if (mSerializable && mPropsLoaded)
         {
            SaveProp();
         }
         base.OnHandleDestroyed(e);
      }

      #endregion
   }
}
