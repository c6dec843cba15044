/*
 * Hosts a single DatastoreList with thirteen columns, all built in InitializeComponent, and then
 * adds the column images and the default filter columns. The clipboard and the three
 * DatastoreExplorerControl callbacks are stored and returned by their properties, and nothing else
 * in this class uses them. Turning AutoResizeVertical on hooks list events so the view sets its
 * own height from the header, the scroll bar and the row count. A batch of additions framed by
 * BeforeAddItems and AfterAddItems triggers one resize at the end instead of one per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using EvteTo.CustomControls;
using EvteTo.Vim.Ui.Framework;
using VpxClientCommon.Localization;
using VpxClientCommon.DatastoreBrowserClient;

namespace VpxClientCommon
{
   public class DatastoreView : ViewData
   {
      /// <summary>
      /// The one list this view wraps. It is exposed through List, and every query in this class is
      /// delegated to it.
      /// </summary>
      protected DatastoreList mDatastoreList;
      private IContainer components;
      private ColumnHeaderEx mIDColumnHeader;
      private ColumnHeaderEx mDeviceColumnID;
      private ColumnHeaderEx mCapacityColumnHeader;
      private ColumnHeaderEx mFreeColumnHeader;
      private ColumnHeaderEx mTypeColumnHeader;
      private ColumnHeaderEx mLastUpdateColumnHeader;
      private ColumnHeaderEx mAlarmActionsColumnHeader;
      private ColumnHeaderEx mHardwareAccelerationColumnHeader;

      /// <summary>
      /// Gates the SetHeight calls made from OnItemAdded and OnItemRemoved.
      /// </summary>
      private bool mResizeVertical = false;
      /// <summary>
      /// True between the list's BeforeAddItems and AfterAddItems events, so SetHeight does nothing
      /// while a batch is being added.
      /// </summary>
      private bool mDelayResizing = false;

      private DatastoreExplorerControl.RegisterSelectedVMHandler _regVMCallback;
      private DatastoreExplorerControl.ExportMediaToLibraryHandler _exportMediaCallback;
      private DatastoreExplorerControl.ImportMediaFromLibraryHandler _importMediaCallback;
      private ColumnHeaderEx mStatusColumnHeader;
      private ColumnHeaderEx mCongestionThresholdColumnHeader;
      private ColumnHeaderEx mStorageIOControlColumnHeader;
      private ColumnHeaderEx mDriveTypeColumnHeader;
      private ColumnHeaderEx mHostConStatusColumnHeader;

      private DatastoreBrowserClipboard _clipBoard;

      public DatastoreView()
      {
         // Must run first because it creates mDatastoreList and the column headers that the next
         // two calls use.
         InitializeComponent();
         mDatastoreList.EnableSorting((int)DatastoreList.ColumnIndex.ID);
         InitImages();
      }

      public override DynamicPropertySpec VimContextSpec
      {
         get
         {
            // A new spec is built on every read, keyed on the ManagedEntity type.
            DynamicPropertySpecImpl spec = new EvteTo.Vim.Ui.Framework.DynamicPropertySpecImpl();
            spec.AddPropertyId(typeof(Vmomi.ManagedEntity));
            return spec;
         }
      }

      public DatastoreBrowserClipboard Clipboard
      {
         get
         {
            return _clipBoard;
         }
         set
         {
            _clipBoard = value;
         }
      }

      public DatastoreExplorerControl.RegisterSelectedVMHandler RegisterVMCallback
      {
         get
         {
            return _regVMCallback;
         }
         set
         {
            _regVMCallback = value;
         }
      }
      public DatastoreExplorerControl.ExportMediaToLibraryHandler ExportMediaCallback
      {
         get
         {
            return _exportMediaCallback;
         }
         set
         {
            _exportMediaCallback = value;
         }
      }
      public DatastoreExplorerControl.ImportMediaFromLibraryHandler ImportMediaCallback
      {
         get
         {
            return _importMediaCallback;
         }
         set
         {
            _importMediaCallback = value;
         }
      }

      public DatastoreList List
      {
         get
         {
            return mDatastoreList;
         }
      }

      public bool CanEditStorageIOControl
      {
         get
         {
            return mDatastoreList.CanEditStorageIOControl;
         }
         set
         {
            // The list's flag is set first, and then the storage I/O column's inline editor
            // becomes a numeric text box when editing is allowed and no text box otherwise.
            mDatastoreList.CanEditStorageIOControl = value;
            if (mStorageIOControlColumnHeader == null)
               return;

            if (mDatastoreList.CanEditStorageIOControl)
            {
               mStorageIOControlColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.Numeric;
            }
            else
            {
               mStorageIOControlColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
            }
         }
      }
      public bool AutoResizeVertical
      {
         get
         {
            return mResizeVertical;
         }

         set
         {
            // Setting false only clears the field, so the item hooks stop resizing, but the list's
            // AutoResizeVertical and any event handlers already attached stay as they are.
            mResizeVertical = value;
            if (mResizeVertical)
            {
               mDatastoreList.AutoResizeVertical = true;
               mDatastoreList.HScrollBarVisibleChanged += new HScrollBarVisibleChangedEventHandler(OnListHScrollBarVisibleChanged);
               mDatastoreList.BeforeAddItems += new BeforeAddItemsDelegate(OnBeforeAddItems);
               mDatastoreList.AfterAddItems += new AfterAddItemsDelegate(OnAfterAddItems);
            }
         }
      }

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatastoreView));
         this.mDatastoreList = new DatastoreList();
         this.mIDColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mStatusColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mHostConStatusColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mDeviceColumnID = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mDriveTypeColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mCapacityColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mFreeColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mTypeColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mLastUpdateColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mAlarmActionsColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mStorageIOControlColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mCongestionThresholdColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mHardwareAccelerationColumnHeader = new EvteTo.CustomControls.ColumnHeaderEx();
         this.SuspendLayout();
         // 
         // mDatastoreList
         // 
         this.mDatastoreList.AllowColumnReorder = true;
         this.mDatastoreList.AlwaysFireBeforeAfterSelectEvent = false;
         this.mDatastoreList.AntiAliasedText = false;
         this.mDatastoreList.ApplyMultiSelectionChanges = false;
         this.mDatastoreList.AutoResizeVertical = false;
         this.mDatastoreList.AutoSizeColumn = false;
         this.mDatastoreList.AutoSizeLastCol = false;
         this.mDatastoreList.BackColor = System.Drawing.Color.White;
         this.mDatastoreList.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.mDatastoreList.CacheFilteredItems = false;
         this.mDatastoreList.CanEditStorageIOControl = false;
         this.mDatastoreList.CanSelectColumn = true;
         this.mDatastoreList.CanSelectSubItem = true;
         this.mDatastoreList.CanShowHeaderContextMenu = true;
         this.mDatastoreList.CategoryFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.mDatastoreList.CenterDraw = true;
         this.mDatastoreList.ChangeSelectionOnRightClick = true;
         this.mDatastoreList.CollapseExpandColumn = null;
         this.mDatastoreList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mIDColumnHeader,
            this.mStatusColumnHeader,
            this.mHostConStatusColumnHeader,
            this.mDeviceColumnID,
            this.mDriveTypeColumnHeader,
            this.mCapacityColumnHeader,
            this.mFreeColumnHeader,
            this.mTypeColumnHeader,
            this.mLastUpdateColumnHeader,
            this.mAlarmActionsColumnHeader,
            this.mStorageIOControlColumnHeader,
            this.mCongestionThresholdColumnHeader,
            this.mHardwareAccelerationColumnHeader});
         this.mDatastoreList.ColumnsEx.Add(this.mIDColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mStatusColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mHostConStatusColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mDeviceColumnID);
         this.mDatastoreList.ColumnsEx.Add(this.mDriveTypeColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mCapacityColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mFreeColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mTypeColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mLastUpdateColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mAlarmActionsColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mStorageIOControlColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mCongestionThresholdColumnHeader);
         this.mDatastoreList.ColumnsEx.Add(this.mHardwareAccelerationColumnHeader);
         this.mDatastoreList.ComboBoxAutoSuggest = false;
         this.mDatastoreList.Content = this.mDatastoreList;
         this.mDatastoreList.DefaultFilterColumns = null;
         this.mDatastoreList.DefaultImageColumn = 0;
         this.mDatastoreList.DefaultImageColumnIndex = -1;
         this.mDatastoreList.DefaultInlineEditColumnIndex = -1;
         this.mDatastoreList.DefaultShowFiltering = false;
         this.mDatastoreList.DesignProp = true;
         this.mDatastoreList.DisplayMessage = "";
         resources.ApplyResources(this.mDatastoreList, "mDatastoreList");
         this.mDatastoreList.DoubleBuffer = true;
         this.mDatastoreList.DrawGrid = false;
         this.mDatastoreList.EnableClipboardCopying = true;
         this.mDatastoreList.EnableContextMenu = true;
         this.mDatastoreList.EnableDelete = false;
         this.mDatastoreList.EnableDrag = true;
         this.mDatastoreList.EnableRename = true;
         this.mDatastoreList.EnableSetRedraw = true;
         this.mDatastoreList.EnableShowInView = false;
         this.mDatastoreList.EnableShowInViewColor = false;
         this.mDatastoreList.EnableSubitemSelection = false;
         this.mDatastoreList.EndDrag = false;
         this.mDatastoreList.EndTrack = false;
         this.mDatastoreList.EscapeEdit = false;
         this.mDatastoreList.Filtered = false;
         this.mDatastoreList.FullRowSelect = true;
         this.mDatastoreList.HasEmbeddedControls = false;
         this.mDatastoreList.HasFilterControl = false;
         this.mDatastoreList.HeaderColumnsWidthProp = "";
         this.mDatastoreList.HeaderControlHeight = 17;
         this.mDatastoreList.HeaderControlIntegral = 1;
         this.mDatastoreList.HeaderDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mDatastoreList.InitialExpandState = true;
         this.mDatastoreList.InsertItems = false;
         this.mDatastoreList.IntegralHeight = false;
         this.mDatastoreList.ItemHeight = 17;
         this.mDatastoreList.Loading = false;
         this.mDatastoreList.MatrixView = false;
         this.mDatastoreList.MaxLengthInlineEditing = 80;
         this.mDatastoreList.MultiServerEnabled = false;
         this.mDatastoreList.Name = "mDatastoreList";
         this.mDatastoreList.Owner = null;
         this.mDatastoreList.Path = "";
         this.mDatastoreList.PropagateCheckboxStates = true;
         this.mDatastoreList.RawUpdatesListeners = null;
         this.mDatastoreList.RemoveSelectionOnClick = true;
         this.mDatastoreList.RemovingItems = false;
         this.mDatastoreList.SavePropWhenDestroyed = false;
         this.mDatastoreList.SavePropWhenModified = true;
         this.mDatastoreList.ShowLines = false;
         this.mDatastoreList.SortedColumnProp = "";
         this.mDatastoreList.SubitemSelectionIndex = -1;
         this.mDatastoreList.TopLevelContextMenu = true;
         this.mDatastoreList.UseCompatibleStateImageBehavior = false;
         this.mDatastoreList.UseDefaultLinkColor = true;
         this.mDatastoreList.UseHeaderFont = true;
         this.mDatastoreList.UseInitialExpandState = true;
         this.mDatastoreList.View = System.Windows.Forms.View.Details;
         this.mDatastoreList.VimContext = null;
         // 
         // mIDColumnHeader
         // 
         this.mIDColumnHeader.AllowDuplicateText = false;
         this.mIDColumnHeader.AntiAliasedText = false;
         this.mIDColumnHeader.CanCollapseExpand = false;
         this.mIDColumnHeader.CanDisposeFont = true;
         this.mIDColumnHeader.CanDrag = true;
         this.mIDColumnHeader.CanEdit = true;
         this.mIDColumnHeader.CanEditMultiSelect = false;
         this.mIDColumnHeader.CanResize = true;
         this.mIDColumnHeader.CanShowHide = true;
         this.mIDColumnHeader.CanSort = true;
         this.mIDColumnHeader.CheckBoxImage = null;
         this.mIDColumnHeader.CheckBoxImageCount = 5;
         this.mIDColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mIDColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mIDColumnHeader.CollapseExpandImage = null;
         this.mIDColumnHeader.CollapseExpandImageCount = 2;
         this.mIDColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mIDColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mIDColumnHeader.ColumnImage = null;
         this.mIDColumnHeader.ColumnImageCount = 1;
         this.mIDColumnHeader.ColumnImageCountEx = 1;
         this.mIDColumnHeader.ColumnImageEx = null;
         this.mIDColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mIDColumnHeader.Custom = false;
         this.mIDColumnHeader.Disabled = false;
         this.mIDColumnHeader.HasCheckBox = false;
         this.mIDColumnHeader.HasMultiLineText = false;
         this.mIDColumnHeader.HasRadioButton = false;
         this.mIDColumnHeader.HdrColumnImageCount = 1;
         this.mIDColumnHeader.HdrImageIndex = 0;
         this.mIDColumnHeader.HeaderImage = null;
         this.mIDColumnHeader.Hidden = false;
         this.mIDColumnHeader.ImageOffset = 4;
         this.mIDColumnHeader.IntegralHeight = false;
         this.mIDColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mIDColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mIDColumnHeader.LinkLabel = false;
         this.mIDColumnHeader.RadioButtonImage = null;
         this.mIDColumnHeader.RadioButtonImageCount = 6;
         this.mIDColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mIDColumnHeader.Selected = false;
         this.mIDColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mIDColumnHeader.TagEx = null;
         resources.ApplyResources(this.mIDColumnHeader, "mIDColumnHeader");
         this.mIDColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mIDColumnHeader.TextEx = "";
         this.mIDColumnHeader.TextWrap = false;
         this.mIDColumnHeader.ToolTip = null;
         this.mIDColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mIDColumnHeader.ValidateValue = false;
         this.mIDColumnHeader.WidthEx = 136;
         // 
         // mStatusColumnHeader
         // 
         this.mStatusColumnHeader.AllowDuplicateText = true;
         this.mStatusColumnHeader.AntiAliasedText = false;
         this.mStatusColumnHeader.CanCollapseExpand = false;
         this.mStatusColumnHeader.CanDisposeFont = true;
         this.mStatusColumnHeader.CanDrag = true;
         this.mStatusColumnHeader.CanEdit = false;
         this.mStatusColumnHeader.CanEditMultiSelect = false;
         this.mStatusColumnHeader.CanResize = true;
         this.mStatusColumnHeader.CanShowHide = true;
         this.mStatusColumnHeader.CanSort = true;
         this.mStatusColumnHeader.CheckBoxImage = null;
         this.mStatusColumnHeader.CheckBoxImageCount = 5;
         this.mStatusColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mStatusColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mStatusColumnHeader.CollapseExpandImage = null;
         this.mStatusColumnHeader.CollapseExpandImageCount = 2;
         this.mStatusColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mStatusColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mStatusColumnHeader.ColumnImage = null;
         this.mStatusColumnHeader.ColumnImageCount = 1;
         this.mStatusColumnHeader.ColumnImageCountEx = 1;
         this.mStatusColumnHeader.ColumnImageEx = null;
         this.mStatusColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mStatusColumnHeader.Custom = false;
         this.mStatusColumnHeader.Disabled = false;
         this.mStatusColumnHeader.HasCheckBox = false;
         this.mStatusColumnHeader.HasMultiLineText = false;
         this.mStatusColumnHeader.HasRadioButton = false;
         this.mStatusColumnHeader.HdrColumnImageCount = 1;
         this.mStatusColumnHeader.HdrImageIndex = 0;
         this.mStatusColumnHeader.HeaderImage = null;
         this.mStatusColumnHeader.Hidden = false;
         this.mStatusColumnHeader.ImageOffset = 4;
         this.mStatusColumnHeader.IntegralHeight = false;
         this.mStatusColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mStatusColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mStatusColumnHeader.LinkLabel = false;
         this.mStatusColumnHeader.RadioButtonImage = null;
         this.mStatusColumnHeader.RadioButtonImageCount = 6;
         this.mStatusColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mStatusColumnHeader.Selected = false;
         this.mStatusColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mStatusColumnHeader.TagEx = null;
         resources.ApplyResources(this.mStatusColumnHeader, "mStatusColumnHeader");
         this.mStatusColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mStatusColumnHeader.TextEx = "";
         this.mStatusColumnHeader.TextWrap = false;
         this.mStatusColumnHeader.ToolTip = null;
         this.mStatusColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mStatusColumnHeader.ValidateValue = false;
         this.mStatusColumnHeader.WidthEx = 90;
         // 
         // mHostConStatusColumnHeader
         // 
         this.mHostConStatusColumnHeader.AllowDuplicateText = true;
         this.mHostConStatusColumnHeader.AntiAliasedText = false;
         this.mHostConStatusColumnHeader.CanCollapseExpand = false;
         this.mHostConStatusColumnHeader.CanDisposeFont = true;
         this.mHostConStatusColumnHeader.CanDrag = true;
         this.mHostConStatusColumnHeader.CanEdit = false;
         this.mHostConStatusColumnHeader.CanEditMultiSelect = false;
         this.mHostConStatusColumnHeader.CanResize = true;
         this.mHostConStatusColumnHeader.CanShowHide = true;
         this.mHostConStatusColumnHeader.CanSort = true;
         this.mHostConStatusColumnHeader.CheckBoxImage = null;
         this.mHostConStatusColumnHeader.CheckBoxImageCount = 5;
         this.mHostConStatusColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mHostConStatusColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mHostConStatusColumnHeader.CollapseExpandImage = null;
         this.mHostConStatusColumnHeader.CollapseExpandImageCount = 2;
         this.mHostConStatusColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mHostConStatusColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mHostConStatusColumnHeader.ColumnImage = null;
         this.mHostConStatusColumnHeader.ColumnImageCount = 1;
         this.mHostConStatusColumnHeader.ColumnImageCountEx = 1;
         this.mHostConStatusColumnHeader.ColumnImageEx = null;
         this.mHostConStatusColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mHostConStatusColumnHeader.Custom = false;
         this.mHostConStatusColumnHeader.Disabled = false;
         this.mHostConStatusColumnHeader.HasCheckBox = false;
         this.mHostConStatusColumnHeader.HasMultiLineText = false;
         this.mHostConStatusColumnHeader.HasRadioButton = false;
         this.mHostConStatusColumnHeader.HdrColumnImageCount = 1;
         this.mHostConStatusColumnHeader.HdrImageIndex = 0;
         this.mHostConStatusColumnHeader.HeaderImage = null;
         this.mHostConStatusColumnHeader.Hidden = false;
         this.mHostConStatusColumnHeader.ImageOffset = 4;
         this.mHostConStatusColumnHeader.IntegralHeight = false;
         this.mHostConStatusColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mHostConStatusColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mHostConStatusColumnHeader.LinkLabel = false;
         this.mHostConStatusColumnHeader.RadioButtonImage = null;
         this.mHostConStatusColumnHeader.RadioButtonImageCount = 6;
         this.mHostConStatusColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mHostConStatusColumnHeader.Selected = false;
         this.mHostConStatusColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mHostConStatusColumnHeader.TagEx = null;
         resources.ApplyResources(this.mHostConStatusColumnHeader, "mHostConStatusColumnHeader");
         this.mHostConStatusColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mHostConStatusColumnHeader.TextEx = "";
         this.mHostConStatusColumnHeader.TextWrap = false;
         this.mHostConStatusColumnHeader.ToolTip = null;
         this.mHostConStatusColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mHostConStatusColumnHeader.ValidateValue = false;
         this.mHostConStatusColumnHeader.WidthEx = 180;
         // 
         // mDeviceColumnID
         // 
         this.mDeviceColumnID.AllowDuplicateText = true;
         this.mDeviceColumnID.AntiAliasedText = false;
         this.mDeviceColumnID.CanCollapseExpand = false;
         this.mDeviceColumnID.CanDisposeFont = true;
         this.mDeviceColumnID.CanDrag = true;
         this.mDeviceColumnID.CanEdit = false;
         this.mDeviceColumnID.CanEditMultiSelect = false;
         this.mDeviceColumnID.CanResize = true;
         this.mDeviceColumnID.CanShowHide = true;
         this.mDeviceColumnID.CanSort = true;
         this.mDeviceColumnID.CheckBoxImage = null;
         this.mDeviceColumnID.CheckBoxImageCount = 5;
         this.mDeviceColumnID.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mDeviceColumnID.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mDeviceColumnID.CollapseExpandImage = null;
         this.mDeviceColumnID.CollapseExpandImageCount = 2;
         this.mDeviceColumnID.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mDeviceColumnID.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mDeviceColumnID.ColumnImage = null;
         this.mDeviceColumnID.ColumnImageCount = 1;
         this.mDeviceColumnID.ColumnImageCountEx = 1;
         this.mDeviceColumnID.ColumnImageEx = null;
         this.mDeviceColumnID.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mDeviceColumnID.Custom = false;
         this.mDeviceColumnID.Disabled = false;
         this.mDeviceColumnID.HasCheckBox = false;
         this.mDeviceColumnID.HasMultiLineText = false;
         this.mDeviceColumnID.HasRadioButton = false;
         this.mDeviceColumnID.HdrColumnImageCount = 1;
         this.mDeviceColumnID.HdrImageIndex = 0;
         this.mDeviceColumnID.HeaderImage = null;
         this.mDeviceColumnID.Hidden = false;
         this.mDeviceColumnID.ImageOffset = 4;
         this.mDeviceColumnID.IntegralHeight = false;
         this.mDeviceColumnID.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mDeviceColumnID.LinkColor = System.Drawing.Color.Blue;
         this.mDeviceColumnID.LinkLabel = false;
         this.mDeviceColumnID.RadioButtonImage = null;
         this.mDeviceColumnID.RadioButtonImageCount = 6;
         this.mDeviceColumnID.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mDeviceColumnID.Selected = false;
         this.mDeviceColumnID.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mDeviceColumnID.TagEx = null;
         resources.ApplyResources(this.mDeviceColumnID, "mDeviceColumnID");
         this.mDeviceColumnID.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mDeviceColumnID.TextEx = "";
         this.mDeviceColumnID.TextWrap = false;
         this.mDeviceColumnID.ToolTip = null;
         this.mDeviceColumnID.TransparentColor = System.Drawing.Color.Empty;
         this.mDeviceColumnID.ValidateValue = false;
         this.mDeviceColumnID.WidthEx = 106;
         // 
         // mDriveTypeColumnHeader
         // 
         this.mDriveTypeColumnHeader.AllowDuplicateText = true;
         this.mDriveTypeColumnHeader.AntiAliasedText = false;
         this.mDriveTypeColumnHeader.CanCollapseExpand = false;
         this.mDriveTypeColumnHeader.CanDisposeFont = true;
         this.mDriveTypeColumnHeader.CanDrag = true;
         this.mDriveTypeColumnHeader.CanEdit = false;
         this.mDriveTypeColumnHeader.CanEditMultiSelect = false;
         this.mDriveTypeColumnHeader.CanResize = true;
         this.mDriveTypeColumnHeader.CanShowHide = true;
         this.mDriveTypeColumnHeader.CanSort = true;
         this.mDriveTypeColumnHeader.CheckBoxImage = null;
         this.mDriveTypeColumnHeader.CheckBoxImageCount = 5;
         this.mDriveTypeColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mDriveTypeColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mDriveTypeColumnHeader.CollapseExpandImage = null;
         this.mDriveTypeColumnHeader.CollapseExpandImageCount = 2;
         this.mDriveTypeColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mDriveTypeColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mDriveTypeColumnHeader.ColumnImage = null;
         this.mDriveTypeColumnHeader.ColumnImageCount = 1;
         this.mDriveTypeColumnHeader.ColumnImageCountEx = 1;
         this.mDriveTypeColumnHeader.ColumnImageEx = null;
         this.mDriveTypeColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mDriveTypeColumnHeader.Custom = false;
         this.mDriveTypeColumnHeader.Disabled = false;
         this.mDriveTypeColumnHeader.HasCheckBox = false;
         this.mDriveTypeColumnHeader.HasMultiLineText = false;
         this.mDriveTypeColumnHeader.HasRadioButton = false;
         this.mDriveTypeColumnHeader.HdrColumnImageCount = 1;
         this.mDriveTypeColumnHeader.HdrImageIndex = 0;
         this.mDriveTypeColumnHeader.HeaderImage = null;
         this.mDriveTypeColumnHeader.Hidden = false;
         this.mDriveTypeColumnHeader.ImageOffset = 4;
         this.mDriveTypeColumnHeader.IntegralHeight = false;
         this.mDriveTypeColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mDriveTypeColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mDriveTypeColumnHeader.LinkLabel = false;
         this.mDriveTypeColumnHeader.RadioButtonImage = null;
         this.mDriveTypeColumnHeader.RadioButtonImageCount = 6;
         this.mDriveTypeColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mDriveTypeColumnHeader.Selected = false;
         this.mDriveTypeColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mDriveTypeColumnHeader.TagEx = null;
         resources.ApplyResources(this.mDriveTypeColumnHeader, "mDriveTypeColumnHeader");
         this.mDriveTypeColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mDriveTypeColumnHeader.TextEx = "";
         this.mDriveTypeColumnHeader.TextWrap = false;
         this.mDriveTypeColumnHeader.ToolTip = null;
         this.mDriveTypeColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mDriveTypeColumnHeader.ValidateValue = false;
         this.mDriveTypeColumnHeader.WidthEx = 60;
         // 
         // mCapacityColumnHeader
         // 
         this.mCapacityColumnHeader.AllowDuplicateText = true;
         this.mCapacityColumnHeader.AntiAliasedText = false;
         this.mCapacityColumnHeader.CanCollapseExpand = false;
         this.mCapacityColumnHeader.CanDisposeFont = true;
         this.mCapacityColumnHeader.CanDrag = true;
         this.mCapacityColumnHeader.CanEdit = false;
         this.mCapacityColumnHeader.CanEditMultiSelect = false;
         this.mCapacityColumnHeader.CanResize = true;
         this.mCapacityColumnHeader.CanShowHide = true;
         this.mCapacityColumnHeader.CanSort = true;
         this.mCapacityColumnHeader.CheckBoxImage = null;
         this.mCapacityColumnHeader.CheckBoxImageCount = 5;
         this.mCapacityColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mCapacityColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mCapacityColumnHeader.CollapseExpandImage = null;
         this.mCapacityColumnHeader.CollapseExpandImageCount = 2;
         this.mCapacityColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mCapacityColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mCapacityColumnHeader.ColumnImage = null;
         this.mCapacityColumnHeader.ColumnImageCount = 1;
         this.mCapacityColumnHeader.ColumnImageCountEx = 1;
         this.mCapacityColumnHeader.ColumnImageEx = null;
         this.mCapacityColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.RightText;
         this.mCapacityColumnHeader.Custom = false;
         this.mCapacityColumnHeader.Disabled = false;
         this.mCapacityColumnHeader.HasCheckBox = false;
         this.mCapacityColumnHeader.HasMultiLineText = false;
         this.mCapacityColumnHeader.HasRadioButton = false;
         this.mCapacityColumnHeader.HdrColumnImageCount = 1;
         this.mCapacityColumnHeader.HdrImageIndex = 0;
         this.mCapacityColumnHeader.HeaderImage = null;
         this.mCapacityColumnHeader.Hidden = false;
         this.mCapacityColumnHeader.ImageOffset = 4;
         this.mCapacityColumnHeader.IntegralHeight = false;
         this.mCapacityColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mCapacityColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mCapacityColumnHeader.LinkLabel = false;
         this.mCapacityColumnHeader.RadioButtonImage = null;
         this.mCapacityColumnHeader.RadioButtonImageCount = 6;
         this.mCapacityColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mCapacityColumnHeader.Selected = false;
         this.mCapacityColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mCapacityColumnHeader.TagEx = null;
         resources.ApplyResources(this.mCapacityColumnHeader, "mCapacityColumnHeader");
         this.mCapacityColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mCapacityColumnHeader.TextEx = "";
         this.mCapacityColumnHeader.TextWrap = false;
         this.mCapacityColumnHeader.ToolTip = null;
         this.mCapacityColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mCapacityColumnHeader.ValidateValue = false;
         this.mCapacityColumnHeader.WidthEx = 70;
         // 
         // mFreeColumnHeader
         // 
         this.mFreeColumnHeader.AllowDuplicateText = true;
         this.mFreeColumnHeader.AntiAliasedText = false;
         this.mFreeColumnHeader.CanCollapseExpand = false;
         this.mFreeColumnHeader.CanDisposeFont = true;
         this.mFreeColumnHeader.CanDrag = true;
         this.mFreeColumnHeader.CanEdit = false;
         this.mFreeColumnHeader.CanEditMultiSelect = false;
         this.mFreeColumnHeader.CanResize = true;
         this.mFreeColumnHeader.CanShowHide = true;
         this.mFreeColumnHeader.CanSort = true;
         this.mFreeColumnHeader.CheckBoxImage = null;
         this.mFreeColumnHeader.CheckBoxImageCount = 5;
         this.mFreeColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mFreeColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mFreeColumnHeader.CollapseExpandImage = null;
         this.mFreeColumnHeader.CollapseExpandImageCount = 2;
         this.mFreeColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mFreeColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mFreeColumnHeader.ColumnImage = null;
         this.mFreeColumnHeader.ColumnImageCount = 1;
         this.mFreeColumnHeader.ColumnImageCountEx = 1;
         this.mFreeColumnHeader.ColumnImageEx = null;
         this.mFreeColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.RightText;
         this.mFreeColumnHeader.Custom = false;
         this.mFreeColumnHeader.Disabled = false;
         this.mFreeColumnHeader.HasCheckBox = false;
         this.mFreeColumnHeader.HasMultiLineText = false;
         this.mFreeColumnHeader.HasRadioButton = false;
         this.mFreeColumnHeader.HdrColumnImageCount = 1;
         this.mFreeColumnHeader.HdrImageIndex = 0;
         this.mFreeColumnHeader.HeaderImage = null;
         this.mFreeColumnHeader.Hidden = false;
         this.mFreeColumnHeader.ImageOffset = 4;
         this.mFreeColumnHeader.IntegralHeight = false;
         this.mFreeColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mFreeColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mFreeColumnHeader.LinkLabel = false;
         this.mFreeColumnHeader.RadioButtonImage = null;
         this.mFreeColumnHeader.RadioButtonImageCount = 6;
         this.mFreeColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mFreeColumnHeader.Selected = false;
         this.mFreeColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mFreeColumnHeader.TagEx = null;
         resources.ApplyResources(this.mFreeColumnHeader, "mFreeColumnHeader");
         this.mFreeColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mFreeColumnHeader.TextEx = "";
         this.mFreeColumnHeader.TextWrap = false;
         this.mFreeColumnHeader.ToolTip = null;
         this.mFreeColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mFreeColumnHeader.ValidateValue = false;
         this.mFreeColumnHeader.WidthEx = 70;
         // 
         // mTypeColumnHeader
         // 
         this.mTypeColumnHeader.AllowDuplicateText = true;
         this.mTypeColumnHeader.AntiAliasedText = false;
         this.mTypeColumnHeader.CanCollapseExpand = false;
         this.mTypeColumnHeader.CanDisposeFont = true;
         this.mTypeColumnHeader.CanDrag = true;
         this.mTypeColumnHeader.CanEdit = false;
         this.mTypeColumnHeader.CanEditMultiSelect = false;
         this.mTypeColumnHeader.CanResize = true;
         this.mTypeColumnHeader.CanShowHide = true;
         this.mTypeColumnHeader.CanSort = true;
         this.mTypeColumnHeader.CheckBoxImage = null;
         this.mTypeColumnHeader.CheckBoxImageCount = 5;
         this.mTypeColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mTypeColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mTypeColumnHeader.CollapseExpandImage = null;
         this.mTypeColumnHeader.CollapseExpandImageCount = 2;
         this.mTypeColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mTypeColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mTypeColumnHeader.ColumnImage = null;
         this.mTypeColumnHeader.ColumnImageCount = 1;
         this.mTypeColumnHeader.ColumnImageCountEx = 1;
         this.mTypeColumnHeader.ColumnImageEx = null;
         this.mTypeColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mTypeColumnHeader.Custom = false;
         this.mTypeColumnHeader.Disabled = false;
         this.mTypeColumnHeader.HasCheckBox = false;
         this.mTypeColumnHeader.HasMultiLineText = false;
         this.mTypeColumnHeader.HasRadioButton = false;
         this.mTypeColumnHeader.HdrColumnImageCount = 1;
         this.mTypeColumnHeader.HdrImageIndex = 0;
         this.mTypeColumnHeader.HeaderImage = null;
         this.mTypeColumnHeader.Hidden = false;
         this.mTypeColumnHeader.ImageOffset = 4;
         this.mTypeColumnHeader.IntegralHeight = false;
         this.mTypeColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mTypeColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mTypeColumnHeader.LinkLabel = false;
         this.mTypeColumnHeader.RadioButtonImage = null;
         this.mTypeColumnHeader.RadioButtonImageCount = 6;
         this.mTypeColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mTypeColumnHeader.Selected = false;
         this.mTypeColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mTypeColumnHeader.TagEx = null;
         resources.ApplyResources(this.mTypeColumnHeader, "mTypeColumnHeader");
         this.mTypeColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mTypeColumnHeader.TextEx = "";
         this.mTypeColumnHeader.TextWrap = false;
         this.mTypeColumnHeader.ToolTip = null;
         this.mTypeColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mTypeColumnHeader.ValidateValue = false;
         this.mTypeColumnHeader.WidthEx = 60;
         // 
         // mLastUpdateColumnHeader
         // 
         this.mLastUpdateColumnHeader.AllowDuplicateText = true;
         this.mLastUpdateColumnHeader.AntiAliasedText = false;
         this.mLastUpdateColumnHeader.CanCollapseExpand = false;
         this.mLastUpdateColumnHeader.CanDisposeFont = true;
         this.mLastUpdateColumnHeader.CanDrag = true;
         this.mLastUpdateColumnHeader.CanEdit = false;
         this.mLastUpdateColumnHeader.CanEditMultiSelect = false;
         this.mLastUpdateColumnHeader.CanResize = true;
         this.mLastUpdateColumnHeader.CanShowHide = true;
         this.mLastUpdateColumnHeader.CanSort = true;
         this.mLastUpdateColumnHeader.CheckBoxImage = null;
         this.mLastUpdateColumnHeader.CheckBoxImageCount = 5;
         this.mLastUpdateColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mLastUpdateColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mLastUpdateColumnHeader.CollapseExpandImage = null;
         this.mLastUpdateColumnHeader.CollapseExpandImageCount = 2;
         this.mLastUpdateColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mLastUpdateColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mLastUpdateColumnHeader.ColumnImage = null;
         this.mLastUpdateColumnHeader.ColumnImageCount = 1;
         this.mLastUpdateColumnHeader.ColumnImageCountEx = 1;
         this.mLastUpdateColumnHeader.ColumnImageEx = null;
         this.mLastUpdateColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.DateTime;
         this.mLastUpdateColumnHeader.Custom = false;
         this.mLastUpdateColumnHeader.Disabled = false;
         this.mLastUpdateColumnHeader.HasCheckBox = false;
         this.mLastUpdateColumnHeader.HasMultiLineText = false;
         this.mLastUpdateColumnHeader.HasRadioButton = false;
         this.mLastUpdateColumnHeader.HdrColumnImageCount = 1;
         this.mLastUpdateColumnHeader.HdrImageIndex = 0;
         this.mLastUpdateColumnHeader.HeaderImage = null;
         this.mLastUpdateColumnHeader.Hidden = false;
         this.mLastUpdateColumnHeader.ImageOffset = 4;
         this.mLastUpdateColumnHeader.IntegralHeight = false;
         this.mLastUpdateColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mLastUpdateColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mLastUpdateColumnHeader.LinkLabel = false;
         this.mLastUpdateColumnHeader.RadioButtonImage = null;
         this.mLastUpdateColumnHeader.RadioButtonImageCount = 6;
         this.mLastUpdateColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mLastUpdateColumnHeader.Selected = false;
         this.mLastUpdateColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mLastUpdateColumnHeader.TagEx = null;
         resources.ApplyResources(this.mLastUpdateColumnHeader, "mLastUpdateColumnHeader");
         this.mLastUpdateColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mLastUpdateColumnHeader.TextEx = "";
         this.mLastUpdateColumnHeader.TextWrap = false;
         this.mLastUpdateColumnHeader.ToolTip = null;
         this.mLastUpdateColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mLastUpdateColumnHeader.ValidateValue = false;
         this.mLastUpdateColumnHeader.WidthEx = 136;
         // 
         // mAlarmActionsColumnHeader
         // 
         this.mAlarmActionsColumnHeader.AllowDuplicateText = true;
         this.mAlarmActionsColumnHeader.AntiAliasedText = false;
         this.mAlarmActionsColumnHeader.CanCollapseExpand = false;
         this.mAlarmActionsColumnHeader.CanDisposeFont = true;
         this.mAlarmActionsColumnHeader.CanDrag = true;
         this.mAlarmActionsColumnHeader.CanEdit = false;
         this.mAlarmActionsColumnHeader.CanEditMultiSelect = false;
         this.mAlarmActionsColumnHeader.CanResize = true;
         this.mAlarmActionsColumnHeader.CanShowHide = true;
         this.mAlarmActionsColumnHeader.CanSort = true;
         this.mAlarmActionsColumnHeader.CheckBoxImage = null;
         this.mAlarmActionsColumnHeader.CheckBoxImageCount = 5;
         this.mAlarmActionsColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mAlarmActionsColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mAlarmActionsColumnHeader.CollapseExpandImage = null;
         this.mAlarmActionsColumnHeader.CollapseExpandImageCount = 2;
         this.mAlarmActionsColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mAlarmActionsColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mAlarmActionsColumnHeader.ColumnImage = null;
         this.mAlarmActionsColumnHeader.ColumnImageCount = 1;
         this.mAlarmActionsColumnHeader.ColumnImageCountEx = 1;
         this.mAlarmActionsColumnHeader.ColumnImageEx = null;
         this.mAlarmActionsColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mAlarmActionsColumnHeader.Custom = false;
         this.mAlarmActionsColumnHeader.Disabled = false;
         this.mAlarmActionsColumnHeader.HasCheckBox = false;
         this.mAlarmActionsColumnHeader.HasMultiLineText = false;
         this.mAlarmActionsColumnHeader.HasRadioButton = false;
         this.mAlarmActionsColumnHeader.HdrColumnImageCount = 1;
         this.mAlarmActionsColumnHeader.HdrImageIndex = 0;
         this.mAlarmActionsColumnHeader.HeaderImage = null;
         this.mAlarmActionsColumnHeader.Hidden = false;
         this.mAlarmActionsColumnHeader.ImageOffset = 4;
         this.mAlarmActionsColumnHeader.IntegralHeight = false;
         this.mAlarmActionsColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mAlarmActionsColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mAlarmActionsColumnHeader.LinkLabel = false;
         this.mAlarmActionsColumnHeader.RadioButtonImage = null;
         this.mAlarmActionsColumnHeader.RadioButtonImageCount = 4;
         this.mAlarmActionsColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mAlarmActionsColumnHeader.Selected = false;
         this.mAlarmActionsColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mAlarmActionsColumnHeader.TagEx = null;
         resources.ApplyResources(this.mAlarmActionsColumnHeader, "mAlarmActionsColumnHeader");
         this.mAlarmActionsColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mAlarmActionsColumnHeader.TextEx = "";
         this.mAlarmActionsColumnHeader.TextWrap = false;
         this.mAlarmActionsColumnHeader.ToolTip = null;
         this.mAlarmActionsColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mAlarmActionsColumnHeader.ValidateValue = false;
         this.mAlarmActionsColumnHeader.WidthEx = 110;
         // 
         // mStorageIOControlColumnHeader
         // 
         this.mStorageIOControlColumnHeader.AllowDuplicateText = true;
         this.mStorageIOControlColumnHeader.AntiAliasedText = false;
         this.mStorageIOControlColumnHeader.CanCollapseExpand = false;
         this.mStorageIOControlColumnHeader.CanDisposeFont = true;
         this.mStorageIOControlColumnHeader.CanDrag = true;
         this.mStorageIOControlColumnHeader.CanEdit = true;
         this.mStorageIOControlColumnHeader.CanEditMultiSelect = false;
         this.mStorageIOControlColumnHeader.CanResize = true;
         this.mStorageIOControlColumnHeader.CanShowHide = true;
         this.mStorageIOControlColumnHeader.CanSort = true;
         this.mStorageIOControlColumnHeader.CheckBoxImage = null;
         this.mStorageIOControlColumnHeader.CheckBoxImageCount = 5;
         this.mStorageIOControlColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mStorageIOControlColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mStorageIOControlColumnHeader.CollapseExpandImage = null;
         this.mStorageIOControlColumnHeader.CollapseExpandImageCount = 2;
         this.mStorageIOControlColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mStorageIOControlColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mStorageIOControlColumnHeader.ColumnImage = null;
         this.mStorageIOControlColumnHeader.ColumnImageCount = 1;
         this.mStorageIOControlColumnHeader.ColumnImageCountEx = 1;
         this.mStorageIOControlColumnHeader.ColumnImageEx = null;
         this.mStorageIOControlColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mStorageIOControlColumnHeader.Custom = false;
         this.mStorageIOControlColumnHeader.Disabled = false;
         this.mStorageIOControlColumnHeader.HasCheckBox = false;
         this.mStorageIOControlColumnHeader.HasMultiLineText = false;
         this.mStorageIOControlColumnHeader.HasRadioButton = false;
         this.mStorageIOControlColumnHeader.HdrColumnImageCount = 1;
         this.mStorageIOControlColumnHeader.HdrImageIndex = 0;
         this.mStorageIOControlColumnHeader.HeaderImage = null;
         this.mStorageIOControlColumnHeader.Hidden = false;
         this.mStorageIOControlColumnHeader.ImageOffset = 4;
         this.mStorageIOControlColumnHeader.IntegralHeight = false;
         this.mStorageIOControlColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mStorageIOControlColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mStorageIOControlColumnHeader.LinkLabel = false;
         this.mStorageIOControlColumnHeader.RadioButtonImage = null;
         this.mStorageIOControlColumnHeader.RadioButtonImageCount = 4;
         this.mStorageIOControlColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mStorageIOControlColumnHeader.Selected = false;
         this.mStorageIOControlColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mStorageIOControlColumnHeader.TagEx = null;
         resources.ApplyResources(this.mStorageIOControlColumnHeader, "mStorageIOControlColumnHeader");
         this.mStorageIOControlColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mStorageIOControlColumnHeader.TextEx = "";
         this.mStorageIOControlColumnHeader.TextWrap = false;
         this.mStorageIOControlColumnHeader.ToolTip = null;
         this.mStorageIOControlColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mStorageIOControlColumnHeader.ValidateValue = false;
         this.mStorageIOControlColumnHeader.WidthEx = 136;
         // 
         // mCongestionThresholdColumnHeader
         // 
         this.mCongestionThresholdColumnHeader.AllowDuplicateText = true;
         this.mCongestionThresholdColumnHeader.AntiAliasedText = false;
         this.mCongestionThresholdColumnHeader.CanCollapseExpand = false;
         this.mCongestionThresholdColumnHeader.CanDisposeFont = true;
         this.mCongestionThresholdColumnHeader.CanDrag = true;
         this.mCongestionThresholdColumnHeader.CanEdit = false;
         this.mCongestionThresholdColumnHeader.CanEditMultiSelect = false;
         this.mCongestionThresholdColumnHeader.CanResize = true;
         this.mCongestionThresholdColumnHeader.CanShowHide = true;
         this.mCongestionThresholdColumnHeader.CanSort = true;
         this.mCongestionThresholdColumnHeader.CheckBoxImage = null;
         this.mCongestionThresholdColumnHeader.CheckBoxImageCount = 5;
         this.mCongestionThresholdColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mCongestionThresholdColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mCongestionThresholdColumnHeader.CollapseExpandImage = null;
         this.mCongestionThresholdColumnHeader.CollapseExpandImageCount = 2;
         this.mCongestionThresholdColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mCongestionThresholdColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mCongestionThresholdColumnHeader.ColumnImage = null;
         this.mCongestionThresholdColumnHeader.ColumnImageCount = 1;
         this.mCongestionThresholdColumnHeader.ColumnImageCountEx = 1;
         this.mCongestionThresholdColumnHeader.ColumnImageEx = null;
         this.mCongestionThresholdColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mCongestionThresholdColumnHeader.Custom = false;
         this.mCongestionThresholdColumnHeader.Disabled = false;
         this.mCongestionThresholdColumnHeader.HasCheckBox = false;
         this.mCongestionThresholdColumnHeader.HasMultiLineText = false;
         this.mCongestionThresholdColumnHeader.HasRadioButton = false;
         this.mCongestionThresholdColumnHeader.HdrColumnImageCount = 1;
         this.mCongestionThresholdColumnHeader.HdrImageIndex = 0;
         this.mCongestionThresholdColumnHeader.HeaderImage = null;
         this.mCongestionThresholdColumnHeader.Hidden = false;
         this.mCongestionThresholdColumnHeader.ImageOffset = 4;
         this.mCongestionThresholdColumnHeader.IntegralHeight = false;
         this.mCongestionThresholdColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mCongestionThresholdColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mCongestionThresholdColumnHeader.LinkLabel = false;
         this.mCongestionThresholdColumnHeader.RadioButtonImage = null;
         this.mCongestionThresholdColumnHeader.RadioButtonImageCount = 6;
         this.mCongestionThresholdColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mCongestionThresholdColumnHeader.Selected = false;
         this.mCongestionThresholdColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mCongestionThresholdColumnHeader.TagEx = null;
         resources.ApplyResources(this.mCongestionThresholdColumnHeader, "mCongestionThresholdColumnHeader");
         this.mCongestionThresholdColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mCongestionThresholdColumnHeader.TextEx = "";
         this.mCongestionThresholdColumnHeader.TextWrap = false;
         this.mCongestionThresholdColumnHeader.ToolTip = null;
         this.mCongestionThresholdColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mCongestionThresholdColumnHeader.ValidateValue = false;
         this.mCongestionThresholdColumnHeader.WidthEx = 120;
         // 
         // mHardwareAccelerationColumnHeader
         // 
         this.mHardwareAccelerationColumnHeader.AllowDuplicateText = true;
         this.mHardwareAccelerationColumnHeader.AntiAliasedText = false;
         this.mHardwareAccelerationColumnHeader.CanCollapseExpand = false;
         this.mHardwareAccelerationColumnHeader.CanDisposeFont = true;
         this.mHardwareAccelerationColumnHeader.CanDrag = true;
         this.mHardwareAccelerationColumnHeader.CanEdit = false;
         this.mHardwareAccelerationColumnHeader.CanEditMultiSelect = false;
         this.mHardwareAccelerationColumnHeader.CanResize = true;
         this.mHardwareAccelerationColumnHeader.CanShowHide = true;
         this.mHardwareAccelerationColumnHeader.CanSort = true;
         this.mHardwareAccelerationColumnHeader.CheckBoxImage = null;
         this.mHardwareAccelerationColumnHeader.CheckBoxImageCount = 5;
         this.mHardwareAccelerationColumnHeader.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mHardwareAccelerationColumnHeader.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mHardwareAccelerationColumnHeader.CollapseExpandImage = null;
         this.mHardwareAccelerationColumnHeader.CollapseExpandImageCount = 2;
         this.mHardwareAccelerationColumnHeader.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mHardwareAccelerationColumnHeader.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Standard;
         this.mHardwareAccelerationColumnHeader.ColumnImage = null;
         this.mHardwareAccelerationColumnHeader.ColumnImageCount = 1;
         this.mHardwareAccelerationColumnHeader.ColumnImageCountEx = 1;
         this.mHardwareAccelerationColumnHeader.ColumnImageEx = null;
         this.mHardwareAccelerationColumnHeader.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Text;
         this.mHardwareAccelerationColumnHeader.Custom = false;
         this.mHardwareAccelerationColumnHeader.Disabled = false;
         this.mHardwareAccelerationColumnHeader.HasCheckBox = false;
         this.mHardwareAccelerationColumnHeader.HasMultiLineText = false;
         this.mHardwareAccelerationColumnHeader.HasRadioButton = false;
         this.mHardwareAccelerationColumnHeader.HdrColumnImageCount = 1;
         this.mHardwareAccelerationColumnHeader.HdrImageIndex = 0;
         this.mHardwareAccelerationColumnHeader.HeaderImage = null;
         this.mHardwareAccelerationColumnHeader.Hidden = false;
         this.mHardwareAccelerationColumnHeader.ImageOffset = 4;
         this.mHardwareAccelerationColumnHeader.IntegralHeight = false;
         this.mHardwareAccelerationColumnHeader.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mHardwareAccelerationColumnHeader.LinkColor = System.Drawing.Color.Blue;
         this.mHardwareAccelerationColumnHeader.LinkLabel = false;
         this.mHardwareAccelerationColumnHeader.RadioButtonImage = null;
         this.mHardwareAccelerationColumnHeader.RadioButtonImageCount = 4;
         this.mHardwareAccelerationColumnHeader.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mHardwareAccelerationColumnHeader.Selected = false;
         this.mHardwareAccelerationColumnHeader.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mHardwareAccelerationColumnHeader.TagEx = null;
         resources.ApplyResources(this.mHardwareAccelerationColumnHeader, "mHardwareAccelerationColumnHeader");
         this.mHardwareAccelerationColumnHeader.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.mHardwareAccelerationColumnHeader.TextEx = "";
         this.mHardwareAccelerationColumnHeader.TextWrap = false;
         this.mHardwareAccelerationColumnHeader.ToolTip = null;
         this.mHardwareAccelerationColumnHeader.TransparentColor = System.Drawing.Color.Empty;
         this.mHardwareAccelerationColumnHeader.ValidateValue = false;
         this.mHardwareAccelerationColumnHeader.WidthEx = 130;
         // 
         // DatastoreView
         // 
         this.BackColor = System.Drawing.Color.White;
         this.Controls.Add(this.mDatastoreList);
         this.Name = "DatastoreView";
         resources.ApplyResources(this, "$this");
         this.ResumeLayout(false);
      }

      /// <summary>
      /// The ID column gets four images in a fixed order, so image indexes 0 to 3 follow the order
      /// of the AddColumnImage calls. The two status columns share one overall-status bitmap that
      /// is declared as holding four images.
      /// </summary>
      void InitImages()
      {
         mIDColumnHeader.AddColumnImage(Resource.GetImage("icons/datastore"));
         mIDColumnHeader.AddColumnImage(Resource.GetImage("inventory/DatastoreSVA"));
         mIDColumnHeader.AddColumnImage(Resource.GetImage("icons/datastore-pod"));
         mIDColumnHeader.AddColumnImage(Resource.GetImage("icons/datastore-maintenance-mode"));
         mIDColumnHeader.ColumnImageCount = 4;

         mHostConStatusColumnHeader.ColumnImage = (System.Drawing.Bitmap)Resource.GetImage("icons/overall-status");
         mHostConStatusColumnHeader.ColumnImageCount = 4;

         mStatusColumnHeader.ColumnImage = (System.Drawing.Bitmap)Resource.GetImage("icons/overall-status");
         mStatusColumnHeader.ColumnImageCount = 4;
      }

      public override void Init(Form main, Control parent, long styleEx)
      {
         // The base class is initialized before any filter setup.
         base.Init(main, parent, styleEx);

         // Six columns act as the default filter columns: ID, Status, Device, Capacity, Free and
         // Type.
         ColumnHeaderCollection nameColumns = new ColumnHeaderCollection();
         nameColumns.Add(mIDColumnHeader);
         nameColumns.Add(mStatusColumnHeader);
         nameColumns.Add(mDeviceColumnID);
         nameColumns.Add(mCapacityColumnHeader);
         nameColumns.Add(mFreeColumnHeader);
         nameColumns.Add(mTypeColumnHeader);

         mDatastoreList.DefaultFilterColumns = nameColumns;
         mDatastoreList.DefaultShowFiltering = true;
         mDatastoreList.CacheFilteredItems = true;
         // The filter control is created only if none exists yet.
         if (FilterControl == null)
         {
            CreateFilterControl(mDatastoreList);
         }
      }

      public DatastoreList.DatastoreItemInfo GetDSItemInfo(ListViewItem item)
      {
         return mDatastoreList.GetDatastoreItemInfo(item);
      }
      public ArrayList GetSelection()
      {
         return mDatastoreList.GetSelection();
      }
      public override void SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing hitTest)
      {
         mDatastoreList.SetHitTestSizing(hitTest);
      }

      public override Control Selectable(bool ignoreCount)
      {
         // Returns null when the list is empty, unless ignoreCount forces the list to be returned.
         if (ignoreCount || mDatastoreList.Items.Count > 0)
            return mDatastoreList;
         return null;
      }

      private void SetHeight()
      {
         if (!mDelayResizing)
         {
            // Height is the header plus the horizontal scroll bar plus one row height per item
            // plus 10. For example, with the designer values of 17 for header and item height,
            // three items and a scroll bar height of 0: 17 + 0 + 51 + 10 = 78.
            this.Height = List.HeaderControlHeight + List.HScrollBarHeight + List.ItemHeight * List.Items.Count + 10;
         }
      }

      private void OnBeforeAddItems()
      {
         mDelayResizing = true;
      }
      private void OnAfterAddItems()
      {
         // The flag is cleared before SetHeight is called, otherwise SetHeight would skip the
         // resize.
         mDelayResizing = false;
         SetHeight();
      }

      public void OnItemAdded() 
      {
         // Does nothing unless AutoResizeVertical was set to true.
         if (mResizeVertical)
         {
            SetHeight();
         }
      }

      public void OnItemRemoved() 
      {
         if (mResizeVertical)
         {
            SetHeight();
         }
      }

      /// <summary>
      /// Looks only at the first selected item. Returns null if there is no list, nothing is
      /// selected, or the item has no datastore info.
      /// </summary>
      private DatastoreList.DatastoreItemInfo GetSelectedDatastore()
      {
         if (mDatastoreList != null && mDatastoreList.SelectedItems.Count != 0)
         {
            DatastoreList.DatastoreItemInfo dInfo = mDatastoreList.GetDatastoreItemInfo(mDatastoreList.SelectedItems[0]);
            if (dInfo != null)
               return dInfo;
         }
         return null;
      }

      /// <summary>
      /// Starts from the pool's parent rather than the pool itself and walks up until it finds a
      /// ComputeResourceNode or reaches the root. If the node's managed object is not a
      /// ComputeResource, the result is still null.
      /// </summary>
      private Vmomi.ComputeResource FindParentComputeResource(VmomiSupport.ResourcePoolNode rNode)
      {
         if (rNode == null)
         {
            return null;
         }
         VmomiSupport.InventoryTreeNode parentNode = rNode;
         do
         {
            parentNode = parentNode.ParentNode;
         }
         while (parentNode != null && !(parentNode as VmomiSupport.ComputeResourceNode != null));

         if (parentNode as VmomiSupport.ComputeResourceNode != null)
         {
            return parentNode.ManagedObject as Vmomi.ComputeResource;
         }
         return null;
      }

      private void OnListHScrollBarVisibleChanged()
      {
         // Showing or hiding the scroll bar changes one term of the height, so the height is
         // computed again.
         SetHeight();
      }

      public override ArrayList GetCurrSelectionObject(bool ignoreFocus)
      {
         // The selection is returned only when the list has focus, unless ignoreFocus is set.
         if (ignoreFocus || mDatastoreList.Focused)
         {
            return mDatastoreList.GetSelection();
         }
         return null;
      }

      public override void OnFirstVimContext()
      {
         base.OnFirstVimContext();
         // For a single-host inventory the Status column is hidden and the user can no longer show
         // or hide it.
         if (mVimContext.Service.Inventory.IsSingleHost)
         {
            mStatusColumnHeader.CanShowHide = false;
            mDatastoreList.HideColumn((int)DatastoreList.ColumnIndex.Status, true);
         }
         // Counting from zero in the order InitializeComponent adds the columns, index 11 is
         // mCongestionThresholdColumnHeader.
         mDatastoreList.HideColumn(11, true);
      }
   }
}
