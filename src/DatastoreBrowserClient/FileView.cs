/*
 * A WinForms user control that lists datastore browser entries (folders and files) in a FileReport
 * list view with six fixed columns, and re-raises the list's selection, double-click, Delete and
 * Enter events as its own events with itself as sender. Populate, Clear and Remove run their work
 * on the list's UI thread through Invoke, and they do nothing until the list's window handle
 * exists. Each row is tagged with its source info object, so the selection methods and Remove look
 * rows up through that tag. Icon indices come from a type-to-index table that is built at
 * construction by loading images into the name column. The provisioned-size column is shown only
 * when the collection holds a thin-provisioned virtual disk.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using EvteTo.CustomControls;
using Vim = Vmomi;
using HostVim = Vmomi.Host;

using VpxClientCommon.Localization;

using VpxClientCommon.DatastoreBrowserClient.Private;
using VpxClientCommon.Util;

namespace VpxClientCommon.DatastoreBrowserClient
{
   /// <summary>
   /// Displays Info.
   /// </summary>
   public class FileView : System.Windows.Forms.UserControl
   {
      /// <summary>
      /// These indices must match the order in which InitializeComponent adds the headers to
      /// Columns and ColumnsEx, because row building, HideColumn and SelectItem address columns by
      /// them.
      /// </summary>
      private const int COLUMN_INDEX_NAME = 0;
      private const int COLUMN_INDEX_SIZE = 1;
      private const int COLUMN_INDEX_PROVISIONED = 2;
      private const int COLUMN_INDEX_TYPE = 3;
      private const int COLUMN_INDEX_PATH = 4;
      private const int COLUMN_INDEX_MODIFIED = 5;

      public event EventHandler SelectionChanged;
      public event EventHandler MouseDblClick;
      public event EventHandler KeyEnter;
      public event EventHandler KeyDelete;

      private EvteTo.CustomControls.ColumnHeaderEx columnHeaderExName;
      private EvteTo.CustomControls.ColumnHeaderEx columnHeaderExSize;
      private EvteTo.CustomControls.ColumnHeaderEx columnHeaderExProvisionedSize;
      private EvteTo.CustomControls.ColumnHeaderEx columnHeaderExType;
      private EvteTo.CustomControls.ColumnHeaderEx columnHeaderExPath;
      private EvteTo.CustomControls.ColumnHeaderEx columnHeaderExModified;
      private System.ComponentModel.IContainer components;

      /// <summary>
      /// The list view is in Controls, so base.Dispose releases it with the other child controls;
      /// only the designer container is disposed here.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if (components != null) 
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      ~FileView()
      {
      }

      /// <summary>
      /// Designer setup that creates the list and the six headers in the order the COLUMN_INDEX
      /// constants assume and registers each header in both Columns and ColumnsEx; reordering
      /// headers here means updating those constants too.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileView));
         this.mListViewEx = new VpxClientCommon.DatastoreBrowserClient.FileReport();
         this.columnHeaderExName = new EvteTo.CustomControls.ColumnHeaderEx();
         this.columnHeaderExSize = new EvteTo.CustomControls.ColumnHeaderEx();
         this.columnHeaderExProvisionedSize = new EvteTo.CustomControls.ColumnHeaderEx();
         this.columnHeaderExType = new EvteTo.CustomControls.ColumnHeaderEx();
         this.columnHeaderExPath = new EvteTo.CustomControls.ColumnHeaderEx();
         this.columnHeaderExModified = new EvteTo.CustomControls.ColumnHeaderEx();
         this.SuspendLayout();
         // 
         // mListViewEx
         // 
         this.mListViewEx.AllowColumnReorder = true;
         this.mListViewEx.AlwaysFireBeforeAfterSelectEvent = false;
         this.mListViewEx.AntiAliasedText = false;
         this.mListViewEx.ApplyMultiSelectionChanges = false;
         this.mListViewEx.AutoResizeVertical = false;
         this.mListViewEx.AutoSizeColumn = false;
         this.mListViewEx.AutoSizeLastCol = false;
         this.mListViewEx.BackColor = System.Drawing.Color.White;
         this.mListViewEx.CacheFilteredItems = false;
         this.mListViewEx.CanSelectColumn = true;
         this.mListViewEx.CanSelectSubItem = true;
         this.mListViewEx.CanShowHeaderContextMenu = true;
         this.mListViewEx.CategoryFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
         this.mListViewEx.CenterDraw = true;
         this.mListViewEx.ChangeSelectionOnRightClick = true;
         this.mListViewEx.CollapseExpandColumn = null;
         this.mListViewEx.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                       this.columnHeaderExName,
                                                                                       this.columnHeaderExSize,
                                                                                       this.columnHeaderExProvisionedSize,
                                                                                       this.columnHeaderExType,
                                                                                       this.columnHeaderExPath,
                                                                                       this.columnHeaderExModified});
         this.mListViewEx.ColumnsEx.Add(this.columnHeaderExName);
         this.mListViewEx.ColumnsEx.Add(this.columnHeaderExSize);
         this.mListViewEx.ColumnsEx.Add(this.columnHeaderExProvisionedSize);
         this.mListViewEx.ColumnsEx.Add(this.columnHeaderExType);
         this.mListViewEx.ColumnsEx.Add(this.columnHeaderExPath);
         this.mListViewEx.ColumnsEx.Add(this.columnHeaderExModified);
         this.mListViewEx.ComboBoxAutoSuggest = false;
         this.mListViewEx.Datacenter = null;
         this.mListViewEx.Datastore = null;
         this.mListViewEx.DefaultFilterColumns = null;
         this.mListViewEx.DefaultImageColumn = 0;
         this.mListViewEx.DefaultImageColumnIndex = -1;
         this.mListViewEx.DefaultInlineEditColumnIndex = 0;
         this.mListViewEx.DefaultShowFiltering = false;
         this.mListViewEx.DesignProp = true;
         this.mListViewEx.DisplayMessage = "";
         resources.ApplyResources(this.mListViewEx, "mListViewEx");
         this.mListViewEx.DoubleBuffer = true;
         this.mListViewEx.DrawGrid = false;
         this.mListViewEx.EnableClipboardCopying = true;
         this.mListViewEx.EnableContextMenu = true;
         this.mListViewEx.EnableDelete = false;
         this.mListViewEx.EnableDrag = true;
         this.mListViewEx.EnableRename = true;
         this.mListViewEx.EnableSetRedraw = true;
         this.mListViewEx.EnableShowInView = false;
         this.mListViewEx.EnableShowInViewColor = false;
         this.mListViewEx.EnableSubitemSelection = false;
         this.mListViewEx.EndDrag = false;
         this.mListViewEx.EndTrack = false;
         this.mListViewEx.EscapeEdit = false;
         this.mListViewEx.FullRowSelect = true;
         this.mListViewEx.HasEmbeddedControls = false;
         this.mListViewEx.HasFilterControl = false;
         this.mListViewEx.HeaderColumnsWidthProp = "";
         this.mListViewEx.HeaderControlHeight = 17;
         this.mListViewEx.HeaderControlIntegral = 1;
         this.mListViewEx.HeaderDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.mListViewEx.InitialExpandState = true;
         this.mListViewEx.InsertItems = false;
         this.mListViewEx.IntegralHeight = false;
         this.mListViewEx.ItemHeight = 17;
         this.mListViewEx.Loading = false;
         this.mListViewEx.MatrixView = false;
         this.mListViewEx.MaxLengthInlineEditing = 80;
         this.mListViewEx.Name = "mListViewEx";
         this.mListViewEx.PropagateCheckboxStates = true;
         this.mListViewEx.RemoveSelectionOnClick = true;
         this.mListViewEx.RemovingItems = false;
         this.mListViewEx.SavePropWhenDestroyed = false;
         this.mListViewEx.SavePropWhenModified = true;
         this.mListViewEx.Service = null;
         this.mListViewEx.ShowLines = false;
         this.mListViewEx.SortedColumnProp = "";
         this.mListViewEx.SubitemSelectionIndex = -1;
         this.mListViewEx.TopLevelContextMenu = true;
         this.mListViewEx.UseCompatibleStateImageBehavior = false;
         this.mListViewEx.UseDefaultLinkColor = true;
         this.mListViewEx.UseHeaderFont = true;
         this.mListViewEx.UseInitialExpandState = true;
         this.mListViewEx.View = System.Windows.Forms.View.Details;
         this.mListViewEx.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mListViewEx_KeyDown);
         this.mListViewEx.SelectedIndexChanged += new System.EventHandler(this.mListViewEx_SelectedIndexChanged);
         this.mListViewEx.DoubleClick += new System.EventHandler(this.mListViewEx_DoubleClick);
         // 
         // columnHeaderExName
         // 
         this.columnHeaderExName.AllowDuplicateText = true;
         this.columnHeaderExName.AntiAliasedText = false;
         this.columnHeaderExName.CanCollapseExpand = false;
         this.columnHeaderExName.CanDisposeFont = true;
         this.columnHeaderExName.CanDrag = true;
         this.columnHeaderExName.CanEdit = true;
         this.columnHeaderExName.CanEditMultiSelect = false;
         this.columnHeaderExName.CanResize = true;
         this.columnHeaderExName.CanShowHide = true;
         this.columnHeaderExName.CanSort = true;
         this.columnHeaderExName.CheckBoxImage = null;
         this.columnHeaderExName.CheckBoxImageCount = 5;
         this.columnHeaderExName.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Uninitialized;
         this.columnHeaderExName.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExName.CollapseExpandImage = null;
         this.columnHeaderExName.CollapseExpandImageCount = 2;
         this.columnHeaderExName.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExName.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.columnHeaderExName.ColumnImage = null;
         this.columnHeaderExName.ColumnImageCount = 1;
         this.columnHeaderExName.ColumnImageCountEx = 1;
         this.columnHeaderExName.ColumnImageEx = null;
         this.columnHeaderExName.ColumnStyle = EvteTo.CustomControls.ColumnStyle.SingleLine;
         this.columnHeaderExName.Custom = false;
         this.columnHeaderExName.Disabled = false;
         this.columnHeaderExName.HasCheckBox = false;
         this.columnHeaderExName.HasMultiLineText = false;
         this.columnHeaderExName.HasRadioButton = false;
         this.columnHeaderExName.HdrColumnImageCount = 1;
         this.columnHeaderExName.HdrImageIndex = 0;
         this.columnHeaderExName.HeaderImage = null;
         this.columnHeaderExName.Hidden = false;
         this.columnHeaderExName.ImageOffset = 4;
         this.columnHeaderExName.IntegralHeight = false;
         this.columnHeaderExName.LinkBehavior = EvteTo.CustomControls.LinkBehavior.AlwaysUnderline;
         this.columnHeaderExName.LinkColor = System.Drawing.Color.Blue;
         this.columnHeaderExName.LinkLabel = false;
         this.columnHeaderExName.RadioButtonImage = null;
         this.columnHeaderExName.RadioButtonImageCount = 4;
         this.columnHeaderExName.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExName.Selected = false;
         this.columnHeaderExName.SortOrder = System.Windows.Forms.SortOrder.None;
         this.columnHeaderExName.TagEx = null;
         resources.ApplyResources(this.columnHeaderExName, "columnHeaderExName");
         this.columnHeaderExName.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.columnHeaderExName.TextEx = "";
         this.columnHeaderExName.TextWrap = false;
         this.columnHeaderExName.ToolTip = null;
         this.columnHeaderExName.TransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExName.ValidateValue = false;
         this.columnHeaderExName.WidthEx = 200;
         // 
         // columnHeaderExSize
         // 
         this.columnHeaderExSize.AllowDuplicateText = true;
         this.columnHeaderExSize.AntiAliasedText = false;
         this.columnHeaderExSize.CanCollapseExpand = false;
         this.columnHeaderExSize.CanDisposeFont = true;
         this.columnHeaderExSize.CanDrag = true;
         this.columnHeaderExSize.CanEdit = false;
         this.columnHeaderExSize.CanEditMultiSelect = false;
         this.columnHeaderExSize.CanResize = true;
         this.columnHeaderExSize.CanShowHide = true;
         this.columnHeaderExSize.CanSort = true;
         this.columnHeaderExSize.CheckBoxImage = null;
         this.columnHeaderExSize.CheckBoxImageCount = 5;
         this.columnHeaderExSize.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Uninitialized;
         this.columnHeaderExSize.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExSize.CollapseExpandImage = null;
         this.columnHeaderExSize.CollapseExpandImageCount = 2;
         this.columnHeaderExSize.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExSize.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.columnHeaderExSize.ColumnImage = null;
         this.columnHeaderExSize.ColumnImageCount = 1;
         this.columnHeaderExSize.ColumnImageCountEx = 1;
         this.columnHeaderExSize.ColumnImageEx = null;
         this.columnHeaderExSize.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Storage;
         this.columnHeaderExSize.Custom = false;
         this.columnHeaderExSize.Disabled = false;
         this.columnHeaderExSize.HasCheckBox = false;
         this.columnHeaderExSize.HasMultiLineText = false;
         this.columnHeaderExSize.HasRadioButton = false;
         this.columnHeaderExSize.HdrColumnImageCount = 1;
         this.columnHeaderExSize.HdrImageIndex = 0;
         this.columnHeaderExSize.HeaderImage = null;
         this.columnHeaderExSize.Hidden = false;
         this.columnHeaderExSize.ImageOffset = 4;
         this.columnHeaderExSize.IntegralHeight = false;
         this.columnHeaderExSize.LinkBehavior = EvteTo.CustomControls.LinkBehavior.AlwaysUnderline;
         this.columnHeaderExSize.LinkColor = System.Drawing.Color.Blue;
         this.columnHeaderExSize.LinkLabel = false;
         this.columnHeaderExSize.RadioButtonImage = null;
         this.columnHeaderExSize.RadioButtonImageCount = 4;
         this.columnHeaderExSize.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExSize.Selected = false;
         this.columnHeaderExSize.SortOrder = System.Windows.Forms.SortOrder.None;
         this.columnHeaderExSize.TagEx = null;
         resources.ApplyResources(this.columnHeaderExSize, "columnHeaderExSize");
         this.columnHeaderExSize.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.columnHeaderExSize.TextEx = "";
         this.columnHeaderExSize.TextWrap = false;
         this.columnHeaderExSize.ToolTip = null;
         this.columnHeaderExSize.TransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExSize.ValidateValue = false;
         this.columnHeaderExSize.WidthEx = 100;
         // 
         // columnHeaderExProvisionedSize
         // 
         this.columnHeaderExProvisionedSize.AllowDuplicateText = true;
         this.columnHeaderExProvisionedSize.AntiAliasedText = false;
         this.columnHeaderExProvisionedSize.CanCollapseExpand = false;
         this.columnHeaderExProvisionedSize.CanDisposeFont = true;
         this.columnHeaderExProvisionedSize.CanDrag = true;
         this.columnHeaderExProvisionedSize.CanEdit = false;
         this.columnHeaderExProvisionedSize.CanEditMultiSelect = false;
         this.columnHeaderExProvisionedSize.CanResize = true;
         this.columnHeaderExProvisionedSize.CanShowHide = true;
         this.columnHeaderExProvisionedSize.CanSort = true;
         this.columnHeaderExProvisionedSize.CheckBoxImage = null;
         this.columnHeaderExProvisionedSize.CheckBoxImageCount = 5;
         this.columnHeaderExProvisionedSize.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Uninitialized;
         this.columnHeaderExProvisionedSize.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExProvisionedSize.CollapseExpandImage = null;
         this.columnHeaderExProvisionedSize.CollapseExpandImageCount = 2;
         this.columnHeaderExProvisionedSize.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExProvisionedSize.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.columnHeaderExProvisionedSize.ColumnImage = null;
         this.columnHeaderExProvisionedSize.ColumnImageCount = 1;
         this.columnHeaderExProvisionedSize.ColumnImageCountEx = 1;
         this.columnHeaderExProvisionedSize.ColumnImageEx = null;
         this.columnHeaderExProvisionedSize.ColumnStyle = EvteTo.CustomControls.ColumnStyle.SingleLine;
         this.columnHeaderExProvisionedSize.Custom = false;
         this.columnHeaderExProvisionedSize.Disabled = false;
         this.columnHeaderExProvisionedSize.HasCheckBox = false;
         this.columnHeaderExProvisionedSize.HasMultiLineText = false;
         this.columnHeaderExProvisionedSize.HasRadioButton = false;
         this.columnHeaderExProvisionedSize.HdrColumnImageCount = 1;
         this.columnHeaderExProvisionedSize.HdrImageIndex = 0;
         this.columnHeaderExProvisionedSize.HeaderImage = null;
         this.columnHeaderExProvisionedSize.Hidden = false;
         this.columnHeaderExProvisionedSize.ImageOffset = 4;
         this.columnHeaderExProvisionedSize.IntegralHeight = false;
         this.columnHeaderExProvisionedSize.LinkBehavior = EvteTo.CustomControls.LinkBehavior.AlwaysUnderline;
         this.columnHeaderExProvisionedSize.LinkColor = System.Drawing.Color.Blue;
         this.columnHeaderExProvisionedSize.LinkLabel = false;
         this.columnHeaderExProvisionedSize.RadioButtonImage = null;
         this.columnHeaderExProvisionedSize.RadioButtonImageCount = 6;
         this.columnHeaderExProvisionedSize.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExProvisionedSize.Selected = false;
         this.columnHeaderExProvisionedSize.SortOrder = System.Windows.Forms.SortOrder.None;
         this.columnHeaderExProvisionedSize.TagEx = null;
         resources.ApplyResources(this.columnHeaderExProvisionedSize, "columnHeaderExProvisionedSize");
         this.columnHeaderExProvisionedSize.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.columnHeaderExProvisionedSize.TextEx = "";
         this.columnHeaderExProvisionedSize.TextWrap = false;
         this.columnHeaderExProvisionedSize.ToolTip = null;
         this.columnHeaderExProvisionedSize.TransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExProvisionedSize.ValidateValue = false;
         this.columnHeaderExProvisionedSize.WidthEx = 120;
         // 
         // columnHeaderExType
         // 
         this.columnHeaderExType.AllowDuplicateText = true;
         this.columnHeaderExType.AntiAliasedText = false;
         this.columnHeaderExType.CanCollapseExpand = false;
         this.columnHeaderExType.CanDisposeFont = true;
         this.columnHeaderExType.CanDrag = true;
         this.columnHeaderExType.CanEdit = false;
         this.columnHeaderExType.CanEditMultiSelect = false;
         this.columnHeaderExType.CanResize = true;
         this.columnHeaderExType.CanShowHide = true;
         this.columnHeaderExType.CanSort = true;
         this.columnHeaderExType.CheckBoxImage = null;
         this.columnHeaderExType.CheckBoxImageCount = 5;
         this.columnHeaderExType.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Uninitialized;
         this.columnHeaderExType.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExType.CollapseExpandImage = null;
         this.columnHeaderExType.CollapseExpandImageCount = 2;
         this.columnHeaderExType.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExType.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.columnHeaderExType.ColumnImage = null;
         this.columnHeaderExType.ColumnImageCount = 1;
         this.columnHeaderExType.ColumnImageCountEx = 1;
         this.columnHeaderExType.ColumnImageEx = null;
         this.columnHeaderExType.ColumnStyle = EvteTo.CustomControls.ColumnStyle.SingleLine;
         this.columnHeaderExType.Custom = false;
         this.columnHeaderExType.Disabled = false;
         this.columnHeaderExType.HasCheckBox = false;
         this.columnHeaderExType.HasMultiLineText = false;
         this.columnHeaderExType.HasRadioButton = false;
         this.columnHeaderExType.HdrColumnImageCount = 1;
         this.columnHeaderExType.HdrImageIndex = 0;
         this.columnHeaderExType.HeaderImage = null;
         this.columnHeaderExType.Hidden = false;
         this.columnHeaderExType.ImageOffset = 4;
         this.columnHeaderExType.IntegralHeight = false;
         this.columnHeaderExType.LinkBehavior = EvteTo.CustomControls.LinkBehavior.AlwaysUnderline;
         this.columnHeaderExType.LinkColor = System.Drawing.Color.Blue;
         this.columnHeaderExType.LinkLabel = false;
         this.columnHeaderExType.RadioButtonImage = null;
         this.columnHeaderExType.RadioButtonImageCount = 4;
         this.columnHeaderExType.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExType.Selected = false;
         this.columnHeaderExType.SortOrder = System.Windows.Forms.SortOrder.None;
         this.columnHeaderExType.TagEx = null;
         resources.ApplyResources(this.columnHeaderExType, "columnHeaderExType");
         this.columnHeaderExType.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.columnHeaderExType.TextEx = "";
         this.columnHeaderExType.TextWrap = false;
         this.columnHeaderExType.ToolTip = null;
         this.columnHeaderExType.TransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExType.ValidateValue = false;
         this.columnHeaderExType.WidthEx = 100;
         // 
         // columnHeaderExPath
         // 
         this.columnHeaderExPath.AllowDuplicateText = true;
         this.columnHeaderExPath.AntiAliasedText = false;
         this.columnHeaderExPath.CanCollapseExpand = false;
         this.columnHeaderExPath.CanDisposeFont = true;
         this.columnHeaderExPath.CanDrag = true;
         this.columnHeaderExPath.CanEdit = false;
         this.columnHeaderExPath.CanEditMultiSelect = false;
         this.columnHeaderExPath.CanResize = true;
         this.columnHeaderExPath.CanShowHide = true;
         this.columnHeaderExPath.CanSort = true;
         this.columnHeaderExPath.CheckBoxImage = null;
         this.columnHeaderExPath.CheckBoxImageCount = 5;
         this.columnHeaderExPath.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Uninitialized;
         this.columnHeaderExPath.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExPath.CollapseExpandImage = null;
         this.columnHeaderExPath.CollapseExpandImageCount = 2;
         this.columnHeaderExPath.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExPath.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.columnHeaderExPath.ColumnImage = null;
         this.columnHeaderExPath.ColumnImageCount = 1;
         this.columnHeaderExPath.ColumnImageCountEx = 1;
         this.columnHeaderExPath.ColumnImageEx = null;
         this.columnHeaderExPath.ColumnStyle = EvteTo.CustomControls.ColumnStyle.SingleLine;
         this.columnHeaderExPath.Custom = false;
         this.columnHeaderExPath.Disabled = false;
         this.columnHeaderExPath.HasCheckBox = false;
         this.columnHeaderExPath.HasMultiLineText = false;
         this.columnHeaderExPath.HasRadioButton = false;
         this.columnHeaderExPath.HdrColumnImageCount = 1;
         this.columnHeaderExPath.HdrImageIndex = 0;
         this.columnHeaderExPath.HeaderImage = null;
         this.columnHeaderExPath.Hidden = false;
         this.columnHeaderExPath.ImageOffset = 4;
         this.columnHeaderExPath.IntegralHeight = false;
         this.columnHeaderExPath.LinkBehavior = EvteTo.CustomControls.LinkBehavior.AlwaysUnderline;
         this.columnHeaderExPath.LinkColor = System.Drawing.Color.Blue;
         this.columnHeaderExPath.LinkLabel = false;
         this.columnHeaderExPath.RadioButtonImage = null;
         this.columnHeaderExPath.RadioButtonImageCount = 4;
         this.columnHeaderExPath.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExPath.Selected = false;
         this.columnHeaderExPath.SortOrder = System.Windows.Forms.SortOrder.None;
         this.columnHeaderExPath.TagEx = null;
         resources.ApplyResources(this.columnHeaderExPath, "columnHeaderExPath");
         this.columnHeaderExPath.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.columnHeaderExPath.TextEx = "";
         this.columnHeaderExPath.TextWrap = false;
         this.columnHeaderExPath.ToolTip = null;
         this.columnHeaderExPath.TransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExPath.ValidateValue = false;
         this.columnHeaderExPath.WidthEx = 200;
         // 
         // columnHeaderExModified
         // 
         this.columnHeaderExModified.AllowDuplicateText = true;
         this.columnHeaderExModified.AntiAliasedText = false;
         this.columnHeaderExModified.CanCollapseExpand = false;
         this.columnHeaderExModified.CanDisposeFont = true;
         this.columnHeaderExModified.CanDrag = true;
         this.columnHeaderExModified.CanEdit = false;
         this.columnHeaderExModified.CanEditMultiSelect = false;
         this.columnHeaderExModified.CanResize = true;
         this.columnHeaderExModified.CanShowHide = true;
         this.columnHeaderExModified.CanSort = true;
         this.columnHeaderExModified.CheckBoxImage = null;
         this.columnHeaderExModified.CheckBoxImageCount = 5;
         this.columnHeaderExModified.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Uninitialized;
         this.columnHeaderExModified.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExModified.CollapseExpandImage = null;
         this.columnHeaderExModified.CollapseExpandImageCount = 2;
         this.columnHeaderExModified.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExModified.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.XPSilver;
         this.columnHeaderExModified.ColumnImage = null;
         this.columnHeaderExModified.ColumnImageCount = 1;
         this.columnHeaderExModified.ColumnImageCountEx = 1;
         this.columnHeaderExModified.ColumnImageEx = null;
         this.columnHeaderExModified.ColumnStyle = EvteTo.CustomControls.ColumnStyle.DateTime;
         this.columnHeaderExModified.Custom = false;
         this.columnHeaderExModified.Disabled = false;
         this.columnHeaderExModified.HasCheckBox = false;
         this.columnHeaderExModified.HasMultiLineText = false;
         this.columnHeaderExModified.HasRadioButton = false;
         this.columnHeaderExModified.HdrColumnImageCount = 1;
         this.columnHeaderExModified.HdrImageIndex = 0;
         this.columnHeaderExModified.HeaderImage = null;
         this.columnHeaderExModified.Hidden = false;
         this.columnHeaderExModified.ImageOffset = 4;
         this.columnHeaderExModified.IntegralHeight = false;
         this.columnHeaderExModified.LinkBehavior = EvteTo.CustomControls.LinkBehavior.AlwaysUnderline;
         this.columnHeaderExModified.LinkColor = System.Drawing.Color.Blue;
         this.columnHeaderExModified.LinkLabel = false;
         this.columnHeaderExModified.RadioButtonImage = null;
         this.columnHeaderExModified.RadioButtonImageCount = 4;
         this.columnHeaderExModified.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExModified.Selected = false;
         this.columnHeaderExModified.SortOrder = System.Windows.Forms.SortOrder.None;
         this.columnHeaderExModified.TagEx = null;
         resources.ApplyResources(this.columnHeaderExModified, "columnHeaderExModified");
         this.columnHeaderExModified.TextBoxType = EvteTo.CustomControls.TextBoxType.None;
         this.columnHeaderExModified.TextEx = "";
         this.columnHeaderExModified.TextWrap = false;
         this.columnHeaderExModified.ToolTip = null;
         this.columnHeaderExModified.TransparentColor = System.Drawing.Color.Empty;
         this.columnHeaderExModified.ValidateValue = false;
         this.columnHeaderExModified.WidthEx = 140;
         // 
         // FileView
         // 
         this.Controls.Add(this.mListViewEx);
         resources.ApplyResources(this, "$this");
         this.Name = "FileView";
         this.ResumeLayout(false);
      }

      /// <summary>
      /// After construction this maps an exact runtime Type to an int image index in the name
      /// column's images, or to -1 when that type's image failed to load.
      /// </summary>
      Hashtable mIconMappingTable = new Hashtable();
      FileReport mListViewEx;

      /// <summary>
      /// InitializeComponent must run first so that columnHeaderExName exists before icons are
      /// added to it; AllowDuplicateText is then set to false, overriding the designer's true.
      /// </summary>
      public FileView()
      {
         InitializeComponent();
         InitializeImageListFileIcons();

         columnHeaderExName.AllowDuplicateText = false;
         mListViewEx.NameColumn = this.columnHeaderExName;
      }
      
      public FileReport List {
         get { return mListViewEx; }
      }

      public void Clear()
      {
         // Invoke blocks the caller until the UI thread has run the delegate; SelectionChanged is
         // raised because any previous selection is now gone.
         if (mListViewEx.IsHandleCreated) {
            mListViewEx.Invoke(
               (MethodInvoker) delegate {
                  mListViewEx.Items.Clear();
                  FireSelectionChanged();
               }
            );
         }
      }

      /// <summary>
      /// Rebuilds the whole list from files, replacing any earlier rows.
      /// </summary>
      public void Populate(ICollection files)
      {
         if (mListViewEx.IsHandleCreated) {
            mListViewEx.Invoke(
               (MethodInvoker) delegate {
                  // Any exception is swallowed, so a failure can leave the list only partly
                  // filled; the finally block still runs EndUpdate so redrawing resumes.
                  try {
                     //Disable ListView control
                     mListViewEx.BeginUpdate();
                     mListViewEx.Items.Clear();

                     // For example, a disk with CapacityKb 4 and FileSize 1024 gives 4096 > 1024,
                     // so the column is shown and the user can toggle it; with no such disk it is
                     // hidden and locked.
                     bool hasThinProvisionedVirtualDisk = ContainsThinProvisionedVirtualDisk(files);
                     mListViewEx.HideColumn(COLUMN_INDEX_PROVISIONED, !hasThinProvisionedVirtualDisk);
                     mListViewEx.SetCanShowHide(COLUMN_INDEX_PROVISIONED, hasThinProvisionedVirtualDisk);

                     AddItems(files);

                     // The designer gives the size column the Storage style and the provisioned
                     // column SingleLine; both are switched to Numeric once the rows are in.
                     mListViewEx.ColumnsEx[COLUMN_INDEX_SIZE].ColumnStyle = EvteTo.CustomControls.ColumnStyle.Numeric;
                     mListViewEx.ColumnsEx[COLUMN_INDEX_PROVISIONED].ColumnStyle = EvteTo.CustomControls.ColumnStyle.Numeric;
                  }
                  catch (Exception) {
                  }
                  finally {
                     //Enable ListView control
                     mListViewEx.EndUpdate();
                  }
               }
            );
         }
      }

      /// <summary>
      /// Rows keep the collection's order; entries that are not IStorageItemInfo, or are neither
      /// folder nor file, are skipped without error.
      /// </summary>
      private void AddItems(ICollection files)
      {
         IStorageItemInfo info;
         ListViewItem item;

         foreach (object file in files) {
            info = file as IStorageItemInfo;
            if (info != null) {
               item = mListViewEx_CreateItem(info);
               if (item != null) {
                  mListViewEx.Items.Add(item);
               }
            }
         }
      }

      /// <summary>Remove the ListViewItem tagged with the specified object.</summary>
      public void Remove(object item)
      {
         // Matches by reference identity on the row tag, not by equality, and removes only the
         // first match; an item that is not listed is ignored.
         if (mListViewEx.IsHandleCreated) {
            mListViewEx.Invoke(
               (MethodInvoker) delegate {
                  foreach (ListViewItem li in mListViewEx.Items) {
                     object obj = mListViewEx.GetItemTag(li);
                     if (object.ReferenceEquals(obj, item)) {
                        mListViewEx.Items.Remove(li);
                        break;
                     }
                  }
               }
            );
         }
      }

      public void SetContextMenu(ContextMenuStrip menu)
      {
         mListViewEx.ContextMenuStrip = menu;
      }

      public object GetSelection()
      {
         object selection = null;
         // Returns the tag of the first selected row, or null when nothing is selected; unlike
         // GetSelections it does not filter by type.
         if (mListViewEx.SelectedItems.Count > 0) {
            ListViewItem item = mListViewEx.SelectedItems[0];
            selection = mListViewEx.GetItemTag(item);
         }
         return selection;
      }

      public ICollection GetSelections()
      {
         // Returns a new list holding only tags that are IStorageItemInfo; it is empty when
         // nothing is selected.
         ICollection selection = mListViewEx.SelectedItems;
         System.Collections.ArrayList selectionList = new ArrayList();
         if (selection != null) {
            foreach (ListViewItem item in selection) {
               IStorageItemInfo info = mListViewEx.GetItemTag(item) as IStorageItemInfo;
               if (info != null) {
                  selectionList.Add(info);
               }
            }
         }
         return selectionList;
      }

      public void RenameSelectedItem()
      {
            mListViewEx.RenameSelectedItem();
      }

      /// <summary>
      /// Compares the Path column text exactly, so case must match; folders show GetFullPath there
      /// and files show info.Path. If no row matches, the selection is left unchanged.
      /// </summary>
      public void SelectItem(string fullpath)
      {
         foreach (ListViewItem item in mListViewEx.Items) {
            if (item.SubItems[COLUMN_INDEX_PATH].Text == fullpath) {
               mListViewEx.SelectItem(mListViewEx.GetItemTag(item));
               // Index 0 is the name column.
               mListViewEx.SubitemSelectionIndex = 0;
               break;
            }
         }
      }

      public string GetUniqueFolderName()
      {
         string ret = mListViewEx.GetNewName(VpxClientCommonStrings.DatastoreBrowserClient_AddFolder, 0);
         return ret;
      }

      private void InitializeImageListFileIcons()
      {
         mIconMappingTable = InitializeImageListFileIcons(columnHeaderExName);
      }

      /// <summary>
      /// Each image with height 1 or less counts as missing: that triggers the assert and maps its
      /// type to -1. Found images are appended to the header and get consecutive indices in key
      /// enumeration order, so if the first two load and the third does not, they map to 0, 1 and
      /// -1, and the next found image gets 2. The keys are copied into an ArrayList because writing
      /// values back into a Hashtable while enumerating its Keys would throw.
      /// </summary>
      public static Hashtable InitializeImageListFileIcons(ColumnHeaderEx columnHeaderEx)
      {
         Hashtable iconMappingTable = new Hashtable();

         iconMappingTable[typeof(HostVim.DatastoreBrowser.TemplateVmConfigInfo)] = "icons/virtualMachine-template";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.VmConfigInfo)] = "datastoreBrowser/vmconfig";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.VmDiskInfo)] = "datastoreBrowser/vmdisk";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.FolderInfo)] = "datastoreBrowser/folder";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.VmSnapshotInfo)] = "datastoreBrowser/vmsnapshot";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.IsoImageInfo)] = "datastoreBrowser/isoimage";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.FloppyImageInfo)] = "datastoreBrowser/floppyimage";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.VmNvramInfo)] = "datastoreBrowser/vmnvram";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.VmLogInfo)] = "datastoreBrowser/vmlog";
         iconMappingTable[typeof(HostVim.DatastoreBrowser.FileInfo)] = "datastoreBrowser/file";

         iconMappingTable[typeof(IDatastoreInfoItemImpl)] = "icons/datastore";
         iconMappingTable[typeof(VmimagesDatastore)] = "datastoreBrowser/folder";
         iconMappingTable[typeof(IFolderInfoItemImpl)] = "datastoreBrowser/folder";

         int imageIndex = 0;
         
         foreach (object type in new ArrayList(iconMappingTable.Keys)) {
            string resourceName = (string) iconMappingTable[type];
            Image image = Localization.Resource.GetImage(resourceName);
            bool found = (image.Height > 1);
            VpxDebug.Assert(found, "Image not found", resourceName);
            if (found) {
               columnHeaderEx.AddColumnImage(image);
               iconMappingTable[type] = imageIndex ++;
            }
            else {
               iconMappingTable[type] = -1;
            }
         }

         return iconMappingTable;
      }

      /// <summary>
      /// Only an exact runtime type matches, so an unlisted subclass of a mapped type gets -1, as
      /// does any type missing from the table.
      /// </summary>
      private int GetImageIndex(object obj)
      {
         Type type = obj.GetType();
         if (mIconMappingTable.ContainsKey(type)) {
            object rawResult = mIconMappingTable[type];
            if (rawResult is int) {
               return (int) rawResult;
            }
         }

         return -1;
      }
      
      /// <summary>Create ListViewItem based on IStorageItemInfo.</summary>
      /// <param name="info">An object implementing IStorageItemInfo, such as IFolderInfoItem or IFileInfoItem.</param>
      /// <returns>New ListViewItem reflecting object attributes.</returns>
      private ListViewItem mListViewEx_CreateItem(IStorageItemInfo info)
      {
         // Folder is tested first, so an object implementing both interfaces is shown as a folder;
         // anything else yields null and is skipped by AddItems.
         if (info is IFolderInfoItem) {
            return mListViewEx_CreateFolderItem(info as IFolderInfoItem);
         }
         if (info is IFileInfoItem) {
            return mListViewEx_CreateFileItem(info as IFileInfoItem);
         }
         return null;
      }

      /// <summary>Create ListViewItem for folder.</summary>
      /// <param name="info">Information describing the folder.</param>
      /// <returns>New ListViewItem reflecting folder attributes.</returns>
      private ListViewItem mListViewEx_CreateFolderItem(IFolderInfoItem info)
      {
         // Folder rows leave size, provisioned and modified blank.
         ListViewItem item = new ListViewItem();
         // The cast picks the IStorageItemInfo overload of GetImageIndex, which maps every folder
         // to the FolderInfo icon.
         int imageIndex = GetImageIndex((IStorageItemInfo) info);

         this.mListViewEx.SetItemTag(item, info);
         TextObject to = this.mListViewEx.AddTextSubItem(item, string.Empty, COLUMN_INDEX_NAME, info.DisplayName);
         to.ImageIndex = imageIndex;
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_SIZE, string.Empty);
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_PROVISIONED, string.Empty);
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_TYPE, info.GetTypeName());
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_PATH, info.GetFullPath());
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_MODIFIED, string.Empty);

         return item;
      }

      /// <summary>Create ListViewItem for file.</summary>
      /// <param name="info">Information describing the file.</param>
      /// <returns>New ListViewItem reflecting file attributes.</returns>
      private ListViewItem mListViewEx_CreateFileItem(IFileInfoItem info)
      {
         ListViewItem item = new ListViewItem();
         int imageIndex = GetImageIndex((IStorageItemInfo) info);

         this.mListViewEx.SetItemTag(item, info);
         TextObject to = this.mListViewEx.AddTextSubItem(item, string.Empty, COLUMN_INDEX_NAME, info.Name);
         to.ImageIndex = imageIndex;

         // Sizes are formatted in 1024-based units with two decimal places.
         string size = EvteTo.CustomControls.Format.Storage(info.FileSize, 2, null, "k", "B", 1024);
         // The provisioned cell is blank unless this particular file is a thin disk, even when the
         // column is visible for other rows.
         string provisionedSize = IsThinProvisionedVirtualDisk(info.FileInfo) ? EvteTo.CustomControls.Format.Storage(info.ProvisionedSize, 2, null, "k", "B", 1024) : string.Empty;
         string modified = string.Empty;
         // With no modification time the cell stays blank; otherwise DateTime.ToString formats it
         // in the current culture.
         if (info.Modification.HasValue) {
            modified = info.Modification.Value.ToString();
         }

         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_SIZE, size);
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_PROVISIONED, provisionedSize);
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_TYPE, info.GetTypeName());
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_PATH, info.Path);
         this.mListViewEx.AddTextSubItem(item, info, COLUMN_INDEX_MODIFIED, modified);

         return item;
      }

      /// <summary>
      /// Stops at the first thin disk found; folders and other non-file entries are ignored.
      /// </summary>
      private bool ContainsThinProvisionedVirtualDisk(ICollection files)
      {
         bool containsThinProvisionedVirtualDisk = false;
         foreach (object file in files) {
            IFileInfoItem fileInfoItem = file as IFileInfoItem;
            if (fileInfoItem != null && IsThinProvisionedVirtualDisk(fileInfoItem.FileInfo)) {
               containsThinProvisionedVirtualDisk = true;
               break;
            }
         }
         return containsThinProvisionedVirtualDisk;
      }

      /// <summary>
      /// A disk counts as thin when its capacity in bytes exceeds its file size: CapacityKb 1048576
      /// gives 1073741824, which beats a FileSize of 300000000. Equal values, a missing value or a
      /// non-disk entry give false.
      /// </summary>
      private bool IsThinProvisionedVirtualDisk(HostVim.DatastoreBrowser.FileInfo fileInfo)
      {
         bool isThinProvisionedVirtualDisk = false;
         if (fileInfo is HostVim.DatastoreBrowser.VmDiskInfo) {
            HostVim.DatastoreBrowser.VmDiskInfo vmDiskInfo = (HostVim.DatastoreBrowser.VmDiskInfo)fileInfo;
            if (vmDiskInfo.FileSize != null && vmDiskInfo.CapacityKb != null) {
               isThinProvisionedVirtualDisk = ((vmDiskInfo.CapacityKb * 1024) > vmDiskInfo.FileSize);
            }
         }

         return isThinProvisionedVirtualDisk;
      }

      /// <summary>Retrieve the icon image index associated with a particular object.</summary>
      /// <param name="info">Object whose image to retrieve.</param>
      /// <returns>Index of image, or -1 if not found.</returns>
      private int GetImageIndex(IStorageItemInfo info)
      {
         int imageIndex = -1;
         if (info is IFileInfoItem) {
            // The icon for a file comes from the runtime type of its FileInfo, for example
            // VmDiskInfo or IsoImageInfo.
            imageIndex = GetImageIndex((object) (info as IFileInfoItem).FileInfo);
         }
         else if (info is IFolderInfoItem) {
            // After construction the table always holds this key with an int, which is -1 if the
            // folder image was missing, so the unboxing cast does not fail.
            imageIndex = (int) mIconMappingTable[typeof(Vmomi.Host.DatastoreBrowser.FolderInfo)];
         }
         return imageIndex;
      }

      /// <summary>
      /// Gives the list the datastore, datacenter and service context; the designer sets all three
      /// to null.
      /// </summary>
      public void SetListItems(Vim.Datastore datastore, Vim.Datacenter datacenter, VmomiSupport.Service service)
      {
         mListViewEx.Datastore = datastore;
         mListViewEx.Datacenter = datacenter;
         mListViewEx.Service = service;
      }

      private void mListViewEx_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         this.FireSelectionChanged();
      }

      private void mListViewEx_DoubleClick(object sender, System.EventArgs e)
      {
         if (MouseDblClick != null) {
            MouseDblClick(this, EventArgs.Empty);
         }
      }

      private void FireSelectionChanged()
      {
         // Unlike the key events, exceptions from SelectionChanged handlers are not caught here.
         if (SelectionChanged != null) {
            SelectionChanged(this, EventArgs.Empty);
         }
      }

      private void FireKeyDelete()
      {
         // Exceptions from KeyDelete handlers are shown in an error dialog instead of escaping the
         // KeyDown handler.
         try {
            if (KeyDelete != null) {
               KeyDelete(this, EventArgs.Empty);
            }
         }
         catch (System.Exception e) {
            Dialogs.ShowException(e);
         }
      }

      private void FireKeyEnter()
      {
         try {
            if (KeyEnter != null) {
               KeyEnter(this, EventArgs.Empty);
            }
         }
         catch (System.Exception e) {
            Dialogs.ShowException(e);
         }
      }
      
      private void mListViewEx_KeyDown(object sender, KeyEventArgs e)
      {
         // Only Delete and Return are forwarded; other keys get the list's default handling.
         if (e.KeyCode == Keys.Delete) {
            // Handle the delete keystroke.
            FireKeyDelete();
         }
         else if (e.KeyCode == Keys.Return) {
            // Handle the enter keystroke.
            FireKeyEnter();
         }
      }
   }
}
