/*
 * Runs a Windows Forms dialog that lets the user browse datastores, folders and files through an
 * IDatastoreBrowserAdapter, then return either an existing item's path or a new file name. A stack
 * of storage items (the root, then a datastore, then nested folders) records where the user is:
 * its top is the current folder, and the "look in" combo box is rebuilt from it after every move.
 * Listing is asynchronous: UpdateFileListView disables the controls and asks the adapter, and the
 * two completion callbacks registered in Initialize refill the list view, or pop the folder again
 * when a listing fails. Callers set the option properties and call Initialize before the form
 * loads, because OnLoad and every handler use the adapter. Closing the form unhooks the callbacks
 * and stops the adapter's running tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Vmomi.Fault;
using static Vmomi.Host.DatastoreBrowser;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using Vmomi.Vm;
using VpxClientCommon.DatastoreBrowserClient.Private;
using VpxClientCommon.Localization;

using Util = VpxClientCommon.Util;
using VpxClientCommon.Util;

using TextObject = EvteTo.CustomControls.TextObject;
using ItemInfo = EvteTo.CustomControls.ItemInfo;
using ItemStyle = EvteTo.CustomControls.ItemStyle;
using Format = EvteTo.CustomControls.Format;

namespace VpxClientCommon.DatastoreBrowserClient {
   /// <summary>
   /// After DialogResult becomes OK, results are read from UserSelectedPath and, for files picked
   /// in open mode, FileInfo.
   /// </summary>
   internal class DatastoreBrowserForm : Form {
      #region Windows Form Designer generated code

      private System.Windows.Forms.Label mLabelSearchProgress;
      /// <summary>
      /// Each tick appends a dot to the progress label while a listing is pending;
      /// ShowLabelSearchProgress and HideLabelSearchProgress start and stop it.
      /// </summary>
      private System.Windows.Forms.Timer mSearchTimer;
      private EvteTo.CustomControls.ListViewEx mListViewFiles;
      private System.Windows.Forms.ComboBox mComboBoxDataStores;
      private System.Windows.Forms.Label staticLabelLookIn;
      private System.Windows.Forms.ComboBox mComboBoxFileType;
      private System.Windows.Forms.Label staticLabelFileTypes;
      private System.Windows.Forms.Label staticLabelFileName;
      private System.Windows.Forms.Button mButtonCancel;
      private System.Windows.Forms.Button mButtonOK;
      private EvteTo.CustomControls.ColumnHeaderEx mColumnHeaderSize;
      private EvteTo.CustomControls.ColumnHeaderEx mColumnHeaderFreeSpace;
      private EvteTo.CustomControls.ColumnHeaderEx mColumnHeaderName;
      private System.Windows.Forms.Button mButtonUpOneLevel;
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.TextBox mTextBoxFileName;

      /// <summary>
      /// Designer layout, with most captions taken from the form's resources. KeyPreview lets
      /// DatastoreBrowserForm_KeyPress see keys before the focused control does, and the
      /// up-one-level button is wired to mPictureBoxArrowUp_Click.
      /// </summary>
      private void InitializeComponent() {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatastoreBrowserForm));
         this.mButtonCancel = new System.Windows.Forms.Button();
         this.mButtonOK = new System.Windows.Forms.Button();
         this.mListViewFiles = new EvteTo.CustomControls.ListViewEx();
         this.mColumnHeaderName = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mColumnHeaderSize = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mColumnHeaderFreeSpace = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mComboBoxDataStores = new System.Windows.Forms.ComboBox();
         this.staticLabelLookIn = new System.Windows.Forms.Label();
         this.mComboBoxFileType = new System.Windows.Forms.ComboBox();
         this.staticLabelFileTypes = new System.Windows.Forms.Label();
         this.staticLabelFileName = new System.Windows.Forms.Label();
         this.mTextBoxFileName = new System.Windows.Forms.TextBox();
         this.mButtonUpOneLevel = new System.Windows.Forms.Button();
         this.mLabelSearchProgress = new System.Windows.Forms.Label();
         this.mSearchTimer = new System.Windows.Forms.Timer(this.components);
         this.SuspendLayout();
         //
         // mButtonCancel
         //
         resources.ApplyResources(this.mButtonCancel, "mButtonCancel");
         this.mButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.mButtonCancel.Name = "mButtonCancel";
         //
         // mButtonOK
         //
         resources.ApplyResources(this.mButtonOK, "mButtonOK");
         this.mButtonOK.Name = "mButtonOK";
         this.mButtonOK.Click += new System.EventHandler(this.mButtonOK_Click);
         //
         // mListViewFiles
         //
         this.mListViewFiles.AllowColumnReorder = true;
         resources.ApplyResources(this.mListViewFiles, "mListViewFiles");
         this.mListViewFiles.AntiAliasedText = false;
         this.mListViewFiles.ApplyMultiSelectionChanges = false;
         this.mListViewFiles.AutoResizeVertical = false;
         this.mListViewFiles.AutoSizeColumn = false;
         this.mListViewFiles.AutoSizeLastCol = false;
         this.mListViewFiles.BackColor = System.Drawing.Color.White;
         this.mListViewFiles.CacheFilteredItems = false;
         this.mListViewFiles.CanShowHeaderContextMenu = true;
         this.mListViewFiles.CategoryFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.mListViewFiles.CenterDraw = true;
         this.mListViewFiles.ChangeSelectionOnRightClick = true;
         this.mListViewFiles.CollapseExpandColumn = null;
         this.mListViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mColumnHeaderName,
            this.mColumnHeaderSize,
            this.mColumnHeaderFreeSpace});
         this.mListViewFiles.ColumnsEx.Add(this.mColumnHeaderName);
         this.mListViewFiles.ColumnsEx.Add(this.mColumnHeaderSize);
         this.mListViewFiles.ColumnsEx.Add(this.mColumnHeaderFreeSpace);
         this.mListViewFiles.ComboBoxAutoSuggest = false;
         this.mListViewFiles.DefaultFilterColumns = null;
         this.mListViewFiles.DefaultImageColumn = 0;
         this.mListViewFiles.DefaultImageColumnIndex = -1;
         this.mListViewFiles.DefaultInlineEditColumnIndex = -1;
         this.mListViewFiles.DefaultShowFiltering = false;
         this.mListViewFiles.DesignProp = true;
         this.mListViewFiles.DisplayMessage = "";
         this.mListViewFiles.DoubleBuffer = true;
         this.mListViewFiles.DrawGrid = false;
         this.mListViewFiles.EnableContextMenu = true;
         this.mListViewFiles.EnableDelete = false;
         this.mListViewFiles.EnableDrag = true;
         this.mListViewFiles.EnableRename = true;
         this.mListViewFiles.EnableSetRedraw = true;
         this.mListViewFiles.EnableShowInView = false;
         this.mListViewFiles.EnableShowInViewColor = false;
         this.mListViewFiles.EnableSubitemSelection = false;
         this.mListViewFiles.EndDrag = false;
         this.mListViewFiles.EndTrack = false;
         this.mListViewFiles.EscapeEdit = false;
         this.mListViewFiles.FullRowSelect = true;
         this.mListViewFiles.HasEmbeddedControls = false;
         this.mListViewFiles.HasFilterControl = false;
         this.mListViewFiles.HeaderColumnsWidthProp = "";
         this.mListViewFiles.HeaderControlHeight = 17;
         this.mListViewFiles.HeaderControlIntegral = 1;
         this.mListViewFiles.HeaderDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Normal;
         this.mListViewFiles.InitialExpandState = true;
         this.mListViewFiles.InsertItems = false;
         this.mListViewFiles.IntegralHeight = false;
         this.mListViewFiles.ItemHeight = 17;
         this.mListViewFiles.Loading = false;
         this.mListViewFiles.MatrixView = false;
         this.mListViewFiles.MaxLengthInlineEditing = 80;
         this.mListViewFiles.MultiSelect = false;
         this.mListViewFiles.Name = "mListViewFiles";
         this.mListViewFiles.PropagateCheckboxStates = true;
         this.mListViewFiles.RemoveSelectionOnClick = true;
         this.mListViewFiles.RemovingItems = false;
         this.mListViewFiles.SavePropWhenDestroyed = false;
         this.mListViewFiles.SavePropWhenModified = true;
         this.mListViewFiles.ShowLines = false;
         this.mListViewFiles.SortedColumnProp = "";
         this.mListViewFiles.SubitemSelectionIndex = -1;
         this.mListViewFiles.TopLevelContextMenu = true;
         this.mListViewFiles.UseCompatibleStateImageBehavior = false;
         this.mListViewFiles.UseHeaderFont = true;
         this.mListViewFiles.UseInitialExpandState = true;
         this.mListViewFiles.View = System.Windows.Forms.View.Details;
         this.mListViewFiles.SelectedIndexChanged += new System.EventHandler(this.mListViewFiles_SelectedIndexChanged);
         this.mListViewFiles.DoubleClick += new System.EventHandler(this.mListViewFiles_DoubleClick);
         //
         // mColumnHeaderName
         //
         this.mColumnHeaderName.AllowDuplicateText = true;
         this.mColumnHeaderName.AntiAliasedText = false;
         this.mColumnHeaderName.CanCollapseExpand = false;
         this.mColumnHeaderName.CanDrag = true;
         this.mColumnHeaderName.CanEdit = false;
         this.mColumnHeaderName.CanEditMultiSelect = false;
         this.mColumnHeaderName.CanResize = true;
         this.mColumnHeaderName.CanShowHide = true;
         this.mColumnHeaderName.CanSort = true;
         this.mColumnHeaderName.CheckBoxImage = null;
         this.mColumnHeaderName.CheckBoxImageCount = 5;
         this.mColumnHeaderName.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mColumnHeaderName.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderName.CollapseExpandImage = null;
         this.mColumnHeaderName.CollapseExpandImageCount = 2;
         this.mColumnHeaderName.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderName.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Normal;
         this.mColumnHeaderName.ColumnImage = null;
         this.mColumnHeaderName.ColumnImageCount = 1;
         this.mColumnHeaderName.ColumnImageCountEx = 1;
         this.mColumnHeaderName.ColumnImageEx = null;
         this.mColumnHeaderName.ColumnStyle = EvteTo.CustomControls.ColumnStyle.TextLeft;
         this.mColumnHeaderName.Custom = false;
         this.mColumnHeaderName.Disabled = false;
         this.mColumnHeaderName.HasCheckBox = false;
         this.mColumnHeaderName.HasMultiLineText = false;
         this.mColumnHeaderName.HasRadioButton = false;
         this.mColumnHeaderName.HdrColumnImageCount = 1;
         this.mColumnHeaderName.HdrImageIndex = 0;
         this.mColumnHeaderName.HeaderImage = null;
         this.mColumnHeaderName.Hidden = false;
         this.mColumnHeaderName.ImageOffset = 4;
         this.mColumnHeaderName.IntegralHeight = false;
         this.mColumnHeaderName.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mColumnHeaderName.LinkColor = System.Drawing.Color.Blue;
         this.mColumnHeaderName.LinkLabel = false;
         this.mColumnHeaderName.RadioButtonImage = null;
         this.mColumnHeaderName.RadioButtonImageCount = 6;
         this.mColumnHeaderName.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderName.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mColumnHeaderName.TagEx = null;
         resources.ApplyResources(this.mColumnHeaderName, "mColumnHeaderName");
         this.mColumnHeaderName.TextBoxType = EvteTo.CustomControls.TextBoxType.Normal;
         this.mColumnHeaderName.TextEx = "";
         this.mColumnHeaderName.TextWrap = false;
         this.mColumnHeaderName.ToolTip = null;
         this.mColumnHeaderName.TransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderName.ValidateValue = false;
         this.mColumnHeaderName.WidthEx = 60;
         //
         // mColumnHeaderSize
         //
         this.mColumnHeaderSize.AllowDuplicateText = true;
         this.mColumnHeaderSize.AntiAliasedText = false;
         this.mColumnHeaderSize.CanCollapseExpand = false;
         this.mColumnHeaderSize.CanDrag = true;
         this.mColumnHeaderSize.CanEdit = false;
         this.mColumnHeaderSize.CanEditMultiSelect = false;
         this.mColumnHeaderSize.CanResize = true;
         this.mColumnHeaderSize.CanShowHide = true;
         this.mColumnHeaderSize.CanSort = true;
         this.mColumnHeaderSize.CheckBoxImage = null;
         this.mColumnHeaderSize.CheckBoxImageCount = 5;
         this.mColumnHeaderSize.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mColumnHeaderSize.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderSize.CollapseExpandImage = null;
         this.mColumnHeaderSize.CollapseExpandImageCount = 2;
         this.mColumnHeaderSize.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderSize.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Normal;
         this.mColumnHeaderSize.ColumnImage = null;
         this.mColumnHeaderSize.ColumnImageCount = 1;
         this.mColumnHeaderSize.ColumnImageCountEx = 1;
         this.mColumnHeaderSize.ColumnImageEx = null;
         this.mColumnHeaderSize.ColumnStyle = EvteTo.CustomControls.ColumnStyle.AlignRight;
         this.mColumnHeaderSize.Custom = false;
         this.mColumnHeaderSize.Disabled = false;
         this.mColumnHeaderSize.HasCheckBox = false;
         this.mColumnHeaderSize.HasMultiLineText = false;
         this.mColumnHeaderSize.HasRadioButton = false;
         this.mColumnHeaderSize.HdrColumnImageCount = 1;
         this.mColumnHeaderSize.HdrImageIndex = 0;
         this.mColumnHeaderSize.HeaderImage = null;
         this.mColumnHeaderSize.Hidden = false;
         this.mColumnHeaderSize.ImageOffset = 4;
         this.mColumnHeaderSize.IntegralHeight = false;
         this.mColumnHeaderSize.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mColumnHeaderSize.LinkColor = System.Drawing.Color.Blue;
         this.mColumnHeaderSize.LinkLabel = false;
         this.mColumnHeaderSize.RadioButtonImage = null;
         this.mColumnHeaderSize.RadioButtonImageCount = 6;
         this.mColumnHeaderSize.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderSize.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mColumnHeaderSize.TagEx = null;
         resources.ApplyResources(this.mColumnHeaderSize, "mColumnHeaderSize");
         this.mColumnHeaderSize.TextBoxType = EvteTo.CustomControls.TextBoxType.Normal;
         this.mColumnHeaderSize.TextEx = "";
         this.mColumnHeaderSize.TextWrap = false;
         this.mColumnHeaderSize.ToolTip = null;
         this.mColumnHeaderSize.TransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderSize.ValidateValue = false;
         this.mColumnHeaderSize.WidthEx = 132;
         //
         // mColumnHeaderFreeSpace
         //
         this.mColumnHeaderFreeSpace.AllowDuplicateText = true;
         this.mColumnHeaderFreeSpace.AntiAliasedText = false;
         this.mColumnHeaderFreeSpace.CanCollapseExpand = false;
         this.mColumnHeaderFreeSpace.CanDrag = true;
         this.mColumnHeaderFreeSpace.CanEdit = false;
         this.mColumnHeaderFreeSpace.CanEditMultiSelect = false;
         this.mColumnHeaderFreeSpace.CanResize = true;
         this.mColumnHeaderFreeSpace.CanShowHide = true;
         this.mColumnHeaderFreeSpace.CanSort = true;
         this.mColumnHeaderFreeSpace.CheckBoxImage = null;
         this.mColumnHeaderFreeSpace.CheckBoxImageCount = 5;
         this.mColumnHeaderFreeSpace.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Unchecked;
         this.mColumnHeaderFreeSpace.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderFreeSpace.CollapseExpandImage = null;
         this.mColumnHeaderFreeSpace.CollapseExpandImageCount = 2;
         this.mColumnHeaderFreeSpace.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderFreeSpace.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Normal;
         this.mColumnHeaderFreeSpace.ColumnImage = null;
         this.mColumnHeaderFreeSpace.ColumnImageCount = 1;
         this.mColumnHeaderFreeSpace.ColumnImageCountEx = 1;
         this.mColumnHeaderFreeSpace.ColumnImageEx = null;
         this.mColumnHeaderFreeSpace.ColumnStyle = EvteTo.CustomControls.ColumnStyle.TextLeft;
         this.mColumnHeaderFreeSpace.Custom = false;
         this.mColumnHeaderFreeSpace.Disabled = false;
         this.mColumnHeaderFreeSpace.HasCheckBox = false;
         this.mColumnHeaderFreeSpace.HasMultiLineText = false;
         this.mColumnHeaderFreeSpace.HasRadioButton = false;
         this.mColumnHeaderFreeSpace.HdrColumnImageCount = 1;
         this.mColumnHeaderFreeSpace.HdrImageIndex = 0;
         this.mColumnHeaderFreeSpace.HeaderImage = null;
         this.mColumnHeaderFreeSpace.Hidden = false;
         this.mColumnHeaderFreeSpace.ImageOffset = 4;
         this.mColumnHeaderFreeSpace.IntegralHeight = false;
         this.mColumnHeaderFreeSpace.LinkBehavior = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
         this.mColumnHeaderFreeSpace.LinkColor = System.Drawing.Color.Blue;
         this.mColumnHeaderFreeSpace.LinkLabel = false;
         this.mColumnHeaderFreeSpace.RadioButtonImage = null;
         this.mColumnHeaderFreeSpace.RadioButtonImageCount = 6;
         this.mColumnHeaderFreeSpace.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderFreeSpace.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mColumnHeaderFreeSpace.TagEx = null;
         resources.ApplyResources(this.mColumnHeaderFreeSpace, "mColumnHeaderFreeSpace");
         this.mColumnHeaderFreeSpace.TextBoxType = EvteTo.CustomControls.TextBoxType.Normal;
         this.mColumnHeaderFreeSpace.TextEx = "";
         this.mColumnHeaderFreeSpace.TextWrap = false;
         this.mColumnHeaderFreeSpace.ToolTip = null;
         this.mColumnHeaderFreeSpace.TransparentColor = System.Drawing.Color.Empty;
         this.mColumnHeaderFreeSpace.ValidateValue = false;
         this.mColumnHeaderFreeSpace.WidthEx = 136;
         //
         // mComboBoxDataStores
         //
         resources.ApplyResources(this.mComboBoxDataStores, "mComboBoxDataStores");
         this.mComboBoxDataStores.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.mComboBoxDataStores.Name = "mComboBoxDataStores";
         this.mComboBoxDataStores.SelectionChangeCommitted += new System.EventHandler(this.mComboBoxDataStores_SelectionChangeCommitted);
         //
         // staticLabelLookIn
         //
         resources.ApplyResources(this.staticLabelLookIn, "staticLabelLookIn");
         this.staticLabelLookIn.Name = "staticLabelLookIn";
         //
         // mComboBoxFileType
         //
         resources.ApplyResources(this.mComboBoxFileType, "mComboBoxFileType");
         this.mComboBoxFileType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.mComboBoxFileType.Name = "mComboBoxFileType";
         this.mComboBoxFileType.SelectedIndexChanged += new System.EventHandler(this.mComboBoxFileType_SelectedIndexChanged);
         //
         // staticLabelFileTypes
         //
         resources.ApplyResources(this.staticLabelFileTypes, "staticLabelFileTypes");
         this.staticLabelFileTypes.Name = "staticLabelFileTypes";
         //
         // staticLabelFileName
         //
         resources.ApplyResources(this.staticLabelFileName, "staticLabelFileName");
         this.staticLabelFileName.Name = "staticLabelFileName";
         //
         // mTextBoxFileName
         //
         resources.ApplyResources(this.mTextBoxFileName, "mTextBoxFileName");
         this.mTextBoxFileName.Name = "mTextBoxFileName";
         this.mTextBoxFileName.TextChanged += new System.EventHandler(this.mTextBoxFileName_TextChanged);
         //
         // mButtonUpOneLevel
         //
         resources.ApplyResources(this.mButtonUpOneLevel, "mButtonUpOneLevel");
         this.mButtonUpOneLevel.Name = "mButtonUpOneLevel";
         this.mButtonUpOneLevel.Click += new System.EventHandler(this.mPictureBoxArrowUp_Click);
         //
         // mLabelSearchProgress
         //
         this.mLabelSearchProgress.BackColor = System.Drawing.SystemColors.Window;
         resources.ApplyResources(this.mLabelSearchProgress, "mLabelSearchProgress");
         this.mLabelSearchProgress.Name = "mLabelSearchProgress";
         //
         // mSearchTimer
         //
         this.mSearchTimer.Tick += new System.EventHandler(this.mSearchTimer_Tick);
         //
         // DatastoreBrowserForm
         //
         this.AcceptButton = this.mButtonOK;
         resources.ApplyResources(this, "$this");
         this.CancelButton = this.mButtonCancel;
         this.Controls.Add(this.mLabelSearchProgress);
         this.Controls.Add(this.mButtonUpOneLevel);
         this.Controls.Add(this.mButtonCancel);
         this.Controls.Add(this.mButtonOK);
         this.Controls.Add(this.mListViewFiles);
         this.Controls.Add(this.mComboBoxDataStores);
         this.Controls.Add(this.staticLabelLookIn);
         this.Controls.Add(this.mComboBoxFileType);
         this.Controls.Add(this.staticLabelFileTypes);
         this.Controls.Add(this.staticLabelFileName);
         this.Controls.Add(this.mTextBoxFileName);
         this.KeyPreview = true;
         this.Name = "DatastoreBrowserForm";
         this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DatastoreBrowserForm_KeyPress);
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DatastoreBrowserForm_FormClosing);
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      #endregion

      #region PROPERTIES AND PRIVATE MEMBERS

      // Properties
      public bool ShowAllFileTypes {
         get { return this.mShowAllFileTypes; }
         set { this.mShowAllFileTypes = value; }
      }

      public bool ShowVmimages {
         get { return mShowVmimages; }
         set { mShowVmimages = value; }
      }

      /// <summary>
      /// The setter shows or hides the file name box and its label immediately, so it can be set
      /// before or after construction.
      /// </summary>
      public bool CreateFileMode {
         get { return mCreateFileMode; }

         set {
            mCreateFileMode = value;
            UpdateCreateFileControls();
         }
      }

      /// <summary>
      /// Stays empty until CloseAndReturn or CloseAndReturnFileName stores a path.
      /// </summary>
      public string UserSelectedPath {
         get { return mUserSelectedPath; }
      }

      /// <summary>
      /// Written only by CloseAndReturn: the chosen file's info, or null when a datastore or folder
      /// was returned.
      /// </summary>
      public Vmomi.Host.DatastoreBrowser.FileInfo FileInfo {
         get { return mFileInfo; }
      }

      /// <summary>
      /// When true, opening a read-only datastore by double-click or OK shows a warning and does
      /// not proceed.
      /// </summary>
      public bool SkipReadOnlyDatastores {
         get { return mSkipReadOnlyDatastores; }
         set { mSkipReadOnlyDatastores = value; }
      }

      /// <summary>
      /// When true, double-clicking any container closes the dialog with it instead of entering it.
      /// </summary>
      public bool ReturnFolderOnDblClick {
         get { return mReturnFolderOnDblClick; }
         set { mReturnFolderOnDblClick = value; }
      }

      // Private members
      QueryArray mFileTypeFilter = new QueryArray();
      /// <summary>
      /// Navigation history holding IStorageItemInfo objects. When non-empty, its bottom is a root
      /// item and its top is the current folder. Enumeration runs from top to bottom, so the
      /// deepest folder comes first.
      /// </summary>
      Stack mFolderStack = new Stack();
      string mUserSelectedPath = string.Empty;
      /// <summary>
      /// Caller's query list; a null entry stands for "all files" in PopulateComboBoxFileType.
      /// </summary>
      QueryArray mFileTypesQueryArray = new QueryArray();
      /// <summary>
      /// Defaults to true, so an "all files" choice is appended when the caller's queries contain
      /// no null entry.
      /// </summary>
      bool mShowAllFileTypes = true;
      bool mShowVmimages;
      DatastorePathHelper mPathHelper = new DatastorePathHelper();

      IDatastoreBrowserAdapter mDatastoreBrowserAdapter;

      /// <summary>
      /// Passed along with every folder listing request in UpdateFileListView.
      /// </summary>
      StringArray mFileExtenstionFilter;

      /// <summary>
      /// Used to draw rows of inaccessible datastores; built once in the constructor from the list
      /// view's font.
      /// </summary>
      Font mItalicFont;

      /// <summary>
      /// Null until a last location is restored or OnLoad pushes a root; PushFolder, PopFolder and
      /// the combo box handler keep it equal to the stack's top.
      /// </summary>
      IStorageItemInfo mCurrentFolder;
      Vmomi.Host.DatastoreBrowser.FileInfo mFileInfo;
      bool mCreateFileMode;
      bool mSkipReadOnlyDatastores;
      bool mReturnFolderOnDblClick;
      #endregion

      #region CONSTRUCTOR

      /// <summary>
      /// The italic font is derived after InitializeComponent because it needs the list view's
      /// font. The icon table must exist before any row is populated.
      /// </summary>
      public DatastoreBrowserForm() {
         InitializeComponent();
         FormDefaults.SetFormDefaults(this);
         mItalicFont = new Font(mListViewFiles.Font, System.Drawing.FontStyle.Italic);
         InitializeImageList();
      }

      #endregion

      #region Utilities

      /// <summary>
      /// Maps an item's runtime Type to an image index in the name column's image list.
      /// </summary>
      Hashtable mIconMappingTable;

      private void InitializeImageList() {
         mIconMappingTable = FileView.InitializeImageListFileIcons(mColumnHeaderName);
      }

      /// <summary>
      /// Looks up the exact runtime type only, not base types or interfaces. It returns -1 when the
      /// type is absent or mapped to something other than an int, which leaves the row without an
      /// icon.
      /// </summary>
      private int GetImageIndex(object obj) {
         Type type = obj.GetType();
         if (mIconMappingTable.ContainsKey(type)) {
            object imagei = mIconMappingTable[type];
            if (imagei is int) {
               int imagef = (int)imagei;
               return imagef;
            } else {
               return -1;
            }
         } else {
            return -1;
         }
      }
      #endregion

      #region PUBLIC METHODS

      /// <summary>
      /// Resets the combo boxes and the folder stack, keeps the caller's queries, and hooks the
      /// adapter's completion events. Setting ExecuteOnObject to this form hands the adapter this
      /// form as the object for its callbacks.
      /// </summary>
      public void Initialize(IDatastoreBrowserAdapter datastoreBrowserAdapter, QueryArray fileTypesQueryArray) {
         // Remove everything
         mComboBoxDataStores.Items.Clear();
         mComboBoxFileType.Items.Clear();
         mFolderStack.Clear();

         // Store the query collection
         if (null != fileTypesQueryArray) {
            // A null argument keeps the current array, which starts as an empty QueryArray.
            mFileTypesQueryArray = (fileTypesQueryArray as ArrayObject).ValueClone() as QueryArray;
         }

         VpxDebug.Assert(null != datastoreBrowserAdapter);
         mDatastoreBrowserAdapter = datastoreBrowserAdapter;

         // Specify 'this' as the execution object for callbacks
         (mDatastoreBrowserAdapter as VpxClientCommon.DatastoreBrowserClient.IDatastoreBrowserAdapterImpl).ExecuteOnObject = this;

         // The only way listing results reach the form. CancelSearch removes these same handlers
         // on closing.
         mDatastoreBrowserAdapter.GetDatastoresAsyncCompletedHandler += new ProcessCollectionDelegate(GetDatastoresAsyncCompleted);
         mDatastoreBrowserAdapter.GetDatastoreViewAsyncCompletedHandler += new ProcessCollectionDelegate(GetDatastoreViewAsyncCompleted);
      }

      /// <summary>
      /// Restoring after the base Initialize matters, because AddDatastoreRoot and CheckIfExists
      /// call the adapter stored there. A successful restore fills the stack so that OnLoad does
      /// not push a fresh root.
      /// </summary>
      public void Initialize(IDatastoreBrowserAdapter datastoreBrowserAdapter, QueryArray fileTypesQueryArray, String lastBrowsedLocation) {

         Initialize(datastoreBrowserAdapter, fileTypesQueryArray);

         RestoreLastBrowsedLocation(lastBrowsedLocation);
      }

      /// <summary>
      /// The stack enumerates from the current folder down toward the root, so this returns the
      /// datastore that the user is inside. It returns null while the user is at the root list.
      /// </summary>
      public DatastoreInfo GetSelectedDatastoreInfo() {
         DatastoreInfo datastoreInfo = null;
         foreach (VpxClientCommon.DatastoreBrowserClient.Private.IStorageItemInfo item in mFolderStack) {
            if (item is IDatastoreInfoItem) {
               datastoreInfo = (item as IDatastoreInfoItem).DatastoreInfo;
               break;
            }
         }
         return datastoreInfo;
      }

      #endregion

      #region Restore last browsed locations

      /// <summary>
      /// Normalizes the stored path, then rebuilds the stack only if its directory part can be
      /// confirmed. Otherwise the stack stays empty and OnLoad starts at the root.
      /// </summary>
      private void RestoreLastBrowsedLocation(String lastBrowsedLocation) {
         EnsureSlashAfterDatastore(ref lastBrowsedLocation);
         lastBrowsedLocation = mPathHelper.StripExtraForwardSlashes(lastBrowsedLocation);
         if (CheckIfExists(lastBrowsedLocation)) {
            BuildDirectoryStack(lastBrowsedLocation);
         }
      }

      /// <summary>
      /// Checks the path after DatastorePathHelper.StripName removes the name. If what remains ends
      /// in "]", it is a bare datastore and counts as existing without asking the adapter.
      /// Invalid-path and inaccessible-datastore faults yield false; other exceptions are not
      /// caught here.
      /// </summary>
      private bool CheckIfExists(String filePath) {
         if (string.IsNullOrEmpty(filePath)) {
            return false;
         }
         bool checkResult = false;
         try{
            QueryArray queryArray = new QueryArray();
            FolderQuery folderQuery = new FolderQuery();
            queryArray.Append(folderQuery);
            String datastorAndDirectory = DatastorePathHelper.StripName(filePath, false);
            // If just datastore, return true immediately
            if (datastorAndDirectory.TrimEnd().EndsWith("]")) {
               checkResult = true;
            } else {
               checkResult = mDatastoreBrowserAdapter.CheckIfFileExists(datastorAndDirectory, queryArray);
            }
         } catch (InvalidDatastorePath) {
            checkResult = false;
         } catch (InaccessibleDatastore) {
            checkResult = false;
         }
         return checkResult;
      }

      /// <summary>
      /// Folders are added only when the datastore root was pushed. The current folder then becomes
      /// the deepest pushed item.
      /// </summary>
      private bool BuildDirectoryStack(String filePath) {
         bool rootExists = AddDatastoreRoot(mPathHelper.GetDatastoreFullName(filePath));
         if (rootExists) {
            AddDirectories(filePath);
            mCurrentFolder = mFolderStack.Peek() as IStorageItemInfo;
         }
         return rootExists;
      }

      /// <summary>
      /// Pushes the root item, then the datastore whose FullPath matches exactly. "[]" selects the
      /// vmimages pseudo-datastore, allowed only with ShowVmimages. A missing datastore, one
      /// without browse permission, or any exception from the adapter clears the whole stack,
      /// including the root just pushed, and returns false.
      /// </summary>
      private bool AddDatastoreRoot(String datastore) {
         if (string.IsNullOrEmpty(datastore)) {
            return false;
         }

         //Always push root
         mFolderStack.Push(new IRootInfoItemImpl());
         if (datastore == "[]") {
            if (!ShowVmimages) {
               ResetState();
               return false;
            }

            mFolderStack.Push(new VmimagesDatastore());
         } else {
            try {
               bool foundDatastore = false;
               ICollection datastores = mDatastoreBrowserAdapter.GetDatastores();
               foreach (IDatastoreInfoItem datastoreFound in datastores) {
                  if (datastoreFound.FullPath == datastore) {
                     if (datastoreFound.CheckBrowsePermission()) {
                        mFolderStack.Push(datastoreFound);
                        foundDatastore = true;
                     } else {
                        // The datastore root is not allowed to be browsed.
                        foundDatastore = false;
                     }
                     break;
                  }
               }

               if (!foundDatastore) {
                  ResetState();
                  return false;
               }
            } catch (Exception e) {
               Log.Trace(e);
               ResetState();
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Pushes one folder for each slash after the datastore part, using the path prefix before
      /// that slash. Example: "[ds] /a/b/f.vmx" first skips past the slash at index 5, pushes "[ds]
      /// /a" at index 7 and "[ds] /a/b" at index 9, then stops; the trailing file name is never
      /// pushed.
      /// </summary>
      private void AddDirectories(String filePath) {
         if (string.IsNullOrEmpty(filePath)) {
            return;
         }
         int seperatorIndex = 0;

         // Get datastore
         seperatorIndex = filePath.IndexOf('/', seperatorIndex) + 1;

         // Skip vmimages folder
         if (mFolderStack.Peek() is VmimagesDatastore && ShowVmimages) {
            // For the vmimages pseudo-datastore, the first segment after the datastore is skipped
            // as well, so no folder is pushed for it.
            seperatorIndex = filePath.IndexOf('/', seperatorIndex) + 1;
         }

         while (true) {

            int currentSeperatorIndex = filePath.IndexOf('/', seperatorIndex);

            // If currentSeperatorIndex is -1 then we are done
            if (-1 == currentSeperatorIndex) {
               return;
            } else {
               seperatorIndex = currentSeperatorIndex + 1;
               String subDirectory = filePath.Substring(0, currentSeperatorIndex);
               // Guards against a slash at index 0, which would give an empty prefix.
               if (subDirectory != string.Empty) {
                  mFolderStack.Push(mDatastoreBrowserAdapter.GetFolder(subDirectory));
               }
            }
         }
      }

      /// <summary>
      /// Every "]" followed by any spaces and slashes becomes "] /". Example: "[ds1]  //vm/x.vmx"
      /// becomes "[ds1] /vm/x.vmx", which gives AddDirectories a slash right after the datastore to
      /// start from.
      /// </summary>
      private void EnsureSlashAfterDatastore(ref string filePath) {
         Regex re = new Regex(@"\]\s*/*");
         filePath = re.Replace(filePath, "] /");
      }

      /// <summary>
      /// Leaves the stack empty, so OnLoad will fall back to a fresh root.
      /// </summary>
      private void ResetState() {
         mCurrentFolder = null;
         mFolderStack.Clear();
      }

      #endregion Restore last browsed locations

      #region OnLoad

      /// <summary>
      /// Sets the OK caption and disables the button until something is selected.
      /// PopulateComboBoxFileType selects the first filter, and WinForms raises
      /// SelectedIndexChanged for that, so the first listing is requested from there. When the
      /// filter combo ends up empty, no listing is started. Any exception is shown in a dialog
      /// instead of escaping the load.
      /// </summary>
      protected override void OnLoad(System.EventArgs e) {
         try {
            base.OnLoad(e);

            mTextBoxFileName.Text = string.Empty;

            if (CreateFileMode) {
               MakeButtonOkTextOK();
            } else {
               MakeButtonOkTextOpen();
            }

            mButtonOK.Enabled = false;

            if (mCurrentFolder == null) {
               mCurrentFolder = new IRootInfoItemImpl();
               mFolderStack.Push(mCurrentFolder);
            }

            UpdateComboBoxDataStores();
            PopulateComboBoxFileType();
            Image upOneLevelImage = Resource.GetImage("buttons/up1lvl");
            mButtonUpOneLevel.Image = upOneLevelImage;

         } catch (Exception ex) {
            Dialogs.ShowException(ex);
         }
      }

      #endregion

      #region PopulateListView

      /// <summary>
      /// Rebuilds all rows from the collection. The second and third columns are relabelled as
      /// capacity and free space at the root level, and as file size and last modified inside a
      /// datastore. The closing call to the selection handler recomputes the OK button, because the
      /// new list has no selection.
      /// </summary>
      private void PopulateListViewFiles(ICollection coll) {
         // The space checking logic in the BEAN was set not to check for free space if the space
         // information is different from before which is why we need to reinitialize the listview
         if (null != mDatastoreBrowserAdapter) {
            mListViewFiles.RemoveItems(true);
            mListViewFiles.BeginUpdate();

            if (mCurrentFolder is IRootInfoItem) {
               mColumnHeaderSize.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_Capacity;
               mColumnHeaderSize.ColumnStyle = EvteTo.CustomControls.ColumnStyle.AlignRight;
               mColumnHeaderFreeSpace.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_FreeSpace;
               mColumnHeaderFreeSpace.ColumnStyle = EvteTo.CustomControls.ColumnStyle.AlignRight;
            } else {
               mColumnHeaderSize.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_FileSize;
               mColumnHeaderSize.ColumnStyle = EvteTo.CustomControls.ColumnStyle.AlignRight;
               mColumnHeaderFreeSpace.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_LastModified;
               mColumnHeaderFreeSpace.ColumnStyle = EvteTo.CustomControls.ColumnStyle.TextLeft | EvteTo.CustomControls.ColumnStyle.ImagesOffset;
            }

            VpxDebug.Assert(null != coll, "PopulateListViewFiles called with null collection");

            if (coll != null) {
               foreach (Object field in coll) {
                  ListViewItem lviFile = new ListViewItem();

                  // The item stored here is what mListViewFiles_GetSelectedItemData reads back
                  // through the row's ItemInfo tag.
                  mListViewFiles.SetItemTag(lviFile, field);
                  PopulateListViewItem(lviFile, field);

                  mListViewFiles.Items.Add(lviFile);
               }
            }
         }
         mListViewFiles.EndUpdate();
         mListViewFiles_SelectedIndexChanged(this, System.EventArgs.Empty);
      }

      #region PopulateListViewItem

      /// <summary>
      /// The name cell is added first, because subitems are appended in column order. The
      /// type-specific overloads then add the size and date cells. Objects matching none of the
      /// three interfaces get only a name.
      /// </summary>
      private void PopulateListViewItem(ListViewItem lvi, Object obj) {
         IStorageItemInfo info = obj as IStorageItemInfo;

         String name = string.Empty;
         if (null != info) {
            name = info.Name;
         }
         TextObject tobj = mListViewFiles.AddTextSubItem(lvi, string.Empty, (int)FileViewAdapter.PredefinedColumns.Name, name);

         if (obj is IDatastoreInfoItem) {
            IDatastoreInfoItem datastoreItem = obj as IDatastoreInfoItem;
            PopulateListViewItem(lvi, datastoreItem, tobj);
         } else if (obj is IFolderInfoItem) {
            IFolderInfoItem folderItem = obj as IFolderInfoItem;
            PopulateListViewItem(lvi, folderItem, tobj);
         } else if (obj is IFileInfoItem) {
            IFileInfoItem fileItem = obj as IFileInfoItem;
            PopulateListViewItem(lvi, fileItem, tobj);
         }
      }

      /// <summary>
      /// Two empty cells keep the size and date columns aligned for folder rows.
      /// </summary>
      private void PopulateListViewItem(ListViewItem lvi, IFolderInfoItem info, TextObject textObject) {
         mListViewFiles.AddSubItem(lvi, string.Empty, 0);
         mListViewFiles.AddSubItem(lvi, string.Empty, 0);
         (textObject as EvteTo.CustomControls.ObjectEx).ImageIndex = GetImageIndex(info);
      }

      /// <summary>
      /// Size uses base 1024 with no decimals. A missing modification time is shown as the current
      /// time.
      /// </summary>
      private void PopulateListViewItem(ListViewItem lvi, IFileInfoItem info, TextObject textObject) {
         String size = Format.Storage(info.FileSize, 0, null, null, "B", 1024L);
         String lastModified = Format.Date(info.Modification ?? DateTime.Now);
         mListViewFiles.AddSubItem(lvi, size, 0);
         mListViewFiles.AddSubItem(lvi, lastModified, 0);
         (textObject as EvteTo.CustomControls.ObjectEx).ImageIndex = GetImageIndex(info.FileInfo);
      }

      /// <summary>
      /// Accessible datastores show capacity and free space with two decimals, and a negative value
      /// shows as blank. Inaccessible ones are drawn grey and italic, show the unknown-size text,
      /// and are marked unselectable.
      /// </summary>
      private void PopulateListViewItem(ListViewItem lvi, IDatastoreInfoItem info, TextObject textObject) {

         if (info.Accessible) {
            String capacity = string.Empty;
            if (info.Capacity < 0) {
               capacity = string.Empty;
            } else {
               capacity = Format.Storage(info.Capacity, 2, null, null, "B", 1024L);
            }

            String freeSpace = string.Empty;
            if (info.Freespace < 0) {
               freeSpace = string.Empty;
            } else {
               freeSpace = Format.Storage(info.Freespace, 2, null, null, "B", 1024L);
            }
            mListViewFiles.AddTextSubItem(lvi, string.Empty, (int)FileViewAdapter.PredefinedColumns.Size, capacity);
            mListViewFiles.AddTextSubItem(lvi, string.Empty, (int)FileViewAdapter.PredefinedColumns.Date, freeSpace);
         } else { // Datastore not accessible
            lvi.ForeColor = SystemColors.GrayText;
            lvi.Font = mItalicFont;

            mListViewFiles.AddTextSubItem(lvi, string.Empty, (int)FileViewAdapter.PredefinedColumns.Size, VpxClientCommonStrings.DatastoreBrowserForm_UnknownSize);
            mListViewFiles.AddTextSubItem(lvi, string.Empty, (int)FileViewAdapter.PredefinedColumns.Date, VpxClientCommonStrings.DatastoreBrowserForm_UnknownSize);

            ItemInfo itemInfo = new ItemInfo();
            itemInfo.Style = ItemStyle.Unselectable;
            lvi.Tag = itemInfo;
         }

         (textObject as EvteTo.CustomControls.ObjectEx).ImageIndex = GetImageIndex(info);
         // Recalc
         (textObject as EvteTo.CustomControls.ObjectEx).Invalidate();
      }

      #endregion // PopulateListViewItem

      #endregion // PopulateListView

      #region ComboBoxFileType

      /// <summary>
      /// Each non-null query becomes a FileTypesQueryItem, and each null becomes an "all files"
      /// string entry. Example: queries [diskQuery, null] give two entries and no extra one;
      /// [diskQuery] with ShowAllFileTypes gives diskQuery plus "all files". The first entry is
      /// selected, and the string entries produce an empty filter in BuildFileTypesFilter.
      /// </summary>
      private void PopulateComboBoxFileType() {
         // We could have a null filter which indicates all file types
         // Start by validating wether we have one of those

         bool anyFilterPresent = false;

         foreach (Vmomi.Host.DatastoreBrowser.Query query in mFileTypesQueryArray as ArrayObject) {
            if (null != query) {
               FileTypesQueryItem comboItem = new FileTypesQueryItem(query);
               this.mComboBoxFileType.Items.Add(comboItem);
            } else {
               mComboBoxFileType.Items.Add(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_AllFiles);
               anyFilterPresent = true;
            }
         }

         // Append anyway
         if (!anyFilterPresent && mShowAllFileTypes) {
            mComboBoxFileType.Items.Add(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_AllFiles);
         }

         if (mComboBoxFileType.Items.Count > 0) {
            mComboBoxFileType.SelectedItem = mComboBoxFileType.Items[0];
         }

         UpdateFileTypeFilter();
      }

      #endregion // ComboBoxFileType

      #region ListView methods

      /// <summary>
      /// Containers are either returned, when ReturnFolderOnDblClick is set, or entered. Read-only
      /// datastores (when skipped) and inaccessible ones block entry. In create mode,
      /// double-clicking a file only copies its name into the text box; in open mode it closes the
      /// dialog with that file.
      /// </summary>
      private void mListViewFiles_DoubleClick(object sender, System.EventArgs e) {
         if (mListViewFiles.SelectedItems.Count > 0) {
            IStorageItemInfo info = mListViewFiles_GetSelectedItemData();
            if (null != info) {
               if (info.IsContainer()) {
                  if (ReturnFolderOnDblClick) {
                     CloseAndReturn(info);
                  } else {
                     if (info is VpxClientCommon.DatastoreBrowserClient.Private.IDatastoreInfoItem) {
                        IDatastoreInfoItem datastoreItem = info as IDatastoreInfoItem;
                        if (SkipReadOnlyDatastores && datastoreItem.ReadOnly) {
                           // Can't select read-only. inform user by showing Warning
                           Dialogs.ShowWarning(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DatastoreReadOnly,
                              string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_Datastore, datastoreItem.Name));
                           return;
                        }

                        if (false == datastoreItem.Accessible) {
                           return;
                        }
                     }

                     PushFolder(info);
                     UpdateFileListView();
                  }
                  // Rechecks the create-mode OK button, because the current folder may have
                  // changed to or from the root.
                  UpdateButtonOkForCreateFile();
               } else if (CreateFileMode) {
                  if (info is IFileInfoItem) {
                     mTextBoxFileName.Text = info.DisplayName;
                  }
               } else {
                  CloseAndReturn(info);
               }
            }
         }
      }

      /// <summary>
      /// A new filter is built before the refresh, because UpdateFileListView sends mFileTypeFilter
      /// with the request.
      /// </summary>
      private void mComboBoxFileType_SelectedIndexChanged(object sender, System.EventArgs e) {
         if (null != mComboBoxFileType.SelectedItem) {
            UpdateFileTypeFilter();
            UpdateFileListView();
         }
      }

      /// <summary>
      /// Enters a selected container or closes with a selected file, without the read-only and
      /// accessibility checks that the other paths make.
      /// </summary>
      private void OnItemCommited() {
         IStorageItemInfo info = mListViewFiles_GetSelectedItemData();

         if (null != info) {
            if (info.IsContainer()) {
               PushFolder(info);
               UpdateFileListView();
            } else { // Not container
               CloseAndReturn(info);
            }
         }
      }

      /// <summary>
      /// Reads only the first selected row; the list is single-select. It expects the row tag to be
      /// an ItemInfo whose Tag holds the item.
      /// </summary>
      private IStorageItemInfo mListViewFiles_GetSelectedItemData() {
         if (mListViewFiles.SelectedItems.Count > 0) {
            ListViewItem lvi = mListViewFiles.SelectedItems[0];
            ItemInfo itemInfo = lvi.Tag as ItemInfo;
            Object tag = itemInfo.Tag;

            return tag as IStorageItemInfo;
         }
         return null;
      }

      #endregion // ListView

      #region Folder Stack

      /// <summary>
      /// Peeks first, so the stack must not be empty. An item with the same FullPath as the current
      /// top is not pushed again, which prevents duplicate levels.
      /// </summary>
      private void PushFolder(IStorageItemInfo info) {
         IStorageItemInfo currentFolder = mFolderStack.Peek() as IStorageItemInfo;
         if (null == currentFolder || currentFolder.FullPath != info.FullPath) {
            mFolderStack.Push(info);
            mCurrentFolder = info;
            UpdateComboBoxDataStores();
            mButtonUpOneLevel.Enabled = true;
         }
      }

      /// <summary>
      /// Never pops the last item, so the root stays. The up button is disabled once only the root
      /// remains.
      /// </summary>
      private void PopFolder() {
         if (mFolderStack.Count > 1) {
            mFolderStack.Pop();
            mCurrentFolder = mFolderStack.Peek() as IStorageItemInfo;
            UpdateComboBoxDataStores();
         }

         if (1 == mFolderStack.Count) {
            mButtonUpOneLevel.Enabled = false;
         }
      }

      /// <summary>
      /// Setting DialogResult closes a dialog shown with ShowDialog. FileInfo is cleared for
      /// containers so that an earlier value is not returned.
      /// </summary>
      private void CloseAndReturn(IStorageItemInfo info) {
         mUserSelectedPath = info.FullPath;
         if (info is IFileInfoItem) {
            mFileInfo = (info as IFileInfoItem).FileInfo;
         } else {
            mFileInfo = null;
         }
         DialogResult = DialogResult.OK;
      }

      #endregion // Folder Stack

      #region UpdateFileList

      /// <summary>
      /// Disabling clears the list and shows the progress label. At the root, the adapter lists
      /// datastores; otherwise it lists the current folder's path with the current filters. The
      /// results arrive in the completion callbacks below.
      /// </summary>
      private void UpdateFileListView() {
         EnableControls(false);

         if (!(mCurrentFolder is IRootInfoItem)) {
            mDatastoreBrowserAdapter.GetDatastoreViewAsync(mCurrentFolder.FullPath, mFileTypeFilter, mFileExtenstionFilter);
         } else {
            mDatastoreBrowserAdapter.GetDatastoresAsync();
         }
      }

      #endregion // UpdateFileListView

      #region UpdateFilter

      private void UpdateFileTypeFilter() {
         mFileTypeFilter = BuildFileTypesFilter();
      }

      private void UpdateFileExtensionFilter() {
         mFileExtenstionFilter = BuildFileExtenstionFilter();
      }

      #endregion // UpdateFilter

      #region BuildFileExtenstionFilter

      /// <summary>
      /// Always returns an empty array.
      /// </summary>
      private StringArray BuildFileExtenstionFilter() {
         return new StringArray();
      }

      /// <summary>
      /// Adds a FolderQuery next to the chosen file query so that subfolders stay visible for
      /// navigation. Example: a disk query gives [diskQuery, FolderQuery]; a folder query gives
      /// just [FolderQuery]; the "all files" string gives an empty array.
      /// </summary>
      private QueryArray BuildFileTypesFilter() {
         QueryArray filter = new QueryArray();
         FileTypesQueryItem selItem = mComboBoxFileType.SelectedItem as FileTypesQueryItem;
         if (null != selItem) {
            filter.Append(selItem.Query);
            if (!(selItem.Query is FolderQuery)) {
               filter.Append(new FolderQuery());
            }
         }
         return filter;
      }

      #endregion // BuildFileExtenstionFilter

      #region Up one level

      private void mPictureBoxArrowUp_Click(object sender, System.EventArgs e) {
         UpOneLevel();
      }

      /// <summary>
      /// Does nothing at the root. Otherwise it pops one level and relists the new current folder.
      /// </summary>
      private void UpOneLevel() {
         if (mFolderStack.Count > 1) {
            PopFolder();
            UpdateFileListView();
         }
      }

      #endregion // Up one level

      #region ComboBoxDataStores

      /// <summary>
      /// Pops until the chosen item, compared by reference, is on top. This works because the combo
      /// holds the same objects as the stack. Relisting comes before the combo rebuild, so the
      /// combo shows the shortened stack.
      /// </summary>
      private void mComboBoxDataStores_SelectionChangeCommitted(object sender, System.EventArgs e) {
         if (null != mComboBoxDataStores.SelectedItem) {
            IStorageItemInfo item = mComboBoxDataStores.SelectedItem as IStorageItemInfo;
            VpxDebug.Assert(null != item);
            VpxDebug.Assert(mFolderStack.Count > 0);
            VpxDebug.Assert(mFolderStack.Contains(item));

            while (item != mFolderStack.Peek()) {
               if (mFolderStack.Count > 1) {
                  mFolderStack.Pop();
               } else {
                  VpxDebug.Assert(false);
               }
               if (1 == mFolderStack.Count) {
                  mButtonUpOneLevel.Enabled = false;
               }
            }

            mCurrentFolder = mFolderStack.Peek() as IStorageItemInfo;

            UpdateFileListView();
            UpdateComboBoxDataStores();
         }
      }

      /// <summary>
      /// The combo lists items in stack order, deepest first and root last, and selects the current
      /// folder.
      /// </summary>
      private void UpdateComboBoxDataStores() {

         mComboBoxDataStores.Items.Clear();

         // Align ComboBox Items with items in the Stack
         foreach (object item in mFolderStack) {
            mComboBoxDataStores.Items.Add(item as IStorageItemInfo);
         }

         // Select the one that corresponds to mCurrentFolder
         mComboBoxDataStores.SelectedItem = mCurrentFolder;
      }

      #endregion // UpdateComboBoxDataStores

      #region ButtonOK

      /// <summary>
      /// In open mode, a selected datastore must pass the read-only and accessibility checks.
      /// Containers are entered; anything else closes the dialog. In create mode, the selection is
      /// ignored and the typed name decides the result.
      /// </summary>
      private void mButtonOK_Click(object sender, System.EventArgs e) {
         IStorageItemInfo info = mListViewFiles_GetSelectedItemData();
         if (false == CreateFileMode) { // Open file mode
            if (null != info) { // Something selected

               if (info is IDatastoreInfoItem) {
                  IDatastoreInfoItem datastoreItem = info as IDatastoreInfoItem;
                  if (SkipReadOnlyDatastores && datastoreItem.ReadOnly) {
                     // Can't select read-only. inform user by showing Warning
                     Dialogs.ShowWarning(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DatastoreReadOnly,
                        string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_Datastore, datastoreItem.Name));
                     return;
                  }

                  if (!CheckDatastoreAccess(info as IDatastoreInfoItem)) {
                     return;
                  }
               }

               if (info.IsContainer()) {
                  PushFolder(info);
                  UpdateFileListView();
               } else {
                  CloseAndReturn(info);
               }
            }
         } else {// CreateFileMode
            CloseAndReturnFileName();
         }
      }

      /// <summary>
      /// Null and inaccessible datastores both fail.
      /// </summary>
      private bool CheckDatastoreAccess(IDatastoreInfoItem info) {
         if (info == null) {
            return false;
         }

         if (!info.Accessible) {
            return false;
         }

         return true;
      }

      #endregion

      #region mListViewFiles

      /// <summary>
      /// With nothing selected, OK is enabled only when a file name is typed and the user is below
      /// the root, which in open mode means disabled since the hidden box is cleared on load. A
      /// selection sets the caption to Open for containers in open mode and to OK otherwise. In
      /// create mode, the enabled state is left to UpdateButtonOkForCreateFile.
      /// </summary>
      private void mListViewFiles_SelectedIndexChanged(object sender, System.EventArgs e) {
         IStorageItemInfo info = mListViewFiles_GetSelectedItemData();
         if (null == info) {
            mButtonOK.Enabled = (("" != mTextBoxFileName.Text.Trim()) && (mFolderStack.Count > 1));
         } else {
            if (info.IsContainer() && !CreateFileMode) {
               MakeButtonOkTextOpen();
            } else {
               MakeButtonOkTextOK();
            }

            if (!CreateFileMode) {
               mButtonOK.Enabled = true;
            }
         }
      }
      #endregion

      #region UpdateCreateFileControls

      private void UpdateCreateFileControls() {
         mTextBoxFileName.Visible = CreateFileMode;
         staticLabelFileName.Visible = CreateFileMode;
      }
      #endregion

      #region mTextBoxFileName

      private void mTextBoxFileName_TextChanged(object sender, System.EventArgs e) {
         UpdateButtonOkForCreateFile();
      }
      #endregion

      #region UpdateButtonOkForCreateFile

      /// <summary>
      /// Applies only in create mode. OK is enabled only for a non-blank name while the current
      /// folder is a real location, not the datastore list.
      /// </summary>
      private void UpdateButtonOkForCreateFile() {
         // For CreateFile mode
         if (CreateFileMode) {
            if (string.Empty != mTextBoxFileName.Text.Trim()) {
               if (null != mCurrentFolder && false == (mCurrentFolder is IRootInfoItem)) {
                  MakeButtonOkTextOK();
                  mButtonOK.Enabled = true;
               } else {
                  mButtonOK.Enabled = false;
               }
            } else {
               mButtonOK.Enabled = false;
            }
         }
      }
      #endregion

      private void MakeButtonOkTextOK() {
         mButtonOK.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_OK;
      }

      private void MakeButtonOkTextOpen() {
         mButtonOK.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_Open;
      }
      #region CloseAndReturnFileName

      /// <summary>
      /// DialogResult.None keeps the dialog open after an error. The name is trimmed and validated,
      /// then appended to the current folder. Example: "[ds] /vms" and " new.vmdk " give "[ds]
      /// /vms/new.vmdk". An existing file with that path is rejected.
      /// </summary>
      private void CloseAndReturnFileName() {
         if (null == mCurrentFolder) {
            DialogResult = DialogResult.None; // Not DialogResult.Cancel since we trigger it here
            return;
         }

         // Concatenate the rest of the things and check that path is valid
         String targetPath = mTextBoxFileName.Text.Trim();

         if (false == DatastorePathHelper.IsValidLinuxFileName(targetPath)) {
            Dialogs.ShowError(VpxClientCommonStrings.VpxClientCommon_DatastoreBrowserForm_PrintableASCIIFileNameNoForwardSlash,
                               VpxClientCommonStrings.VpxClientCommon_DatastoreBrowserForm_IncorrectFileName);
            DialogResult = DialogResult.None; // Not DialogResult.Cancel since we trigger it here
            return;
         }

         String targetFullPath = string.Format("{0}/{1}", mCurrentFolder.FullPath, targetPath);

         // Check if there already exists a file with the same name
         if (mDatastoreBrowserAdapter.CheckIfFileExists(targetFullPath, null)) {
            Dialogs.ShowError(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_FileNamealreadyexists);
            DialogResult = DialogResult.None;
            return;
         }

         mUserSelectedPath = targetFullPath;
         DialogResult = DialogResult.OK;
      }
      #endregion

      #region SearchProgress

      /// <summary>
      /// A null collection means the listing failed. The folder pushed just before the request is
      /// popped, but the list is not requested again.
      /// </summary>
      private void GetDatastoreViewAsyncCompleted(ICollection coll) {
         EnableControls(true);

         if (null != coll) {
            PopulateListViewFiles(coll);
         } else {
            mLabelSearchProgress.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchingDatastoreFailed;
            // At the root level, PopFolder does nothing because only one item remains.
            PopFolder(); //pop it out since the search failed
         }
      }

      /// <summary>
      /// Adds the vmimages pseudo-datastore when enabled, then drops items without browse
      /// permission. Walking backward means each RemoveAt shifts only indices already visited.
      /// </summary>
      private void GetDatastoresAsyncCompleted(ICollection coll) {
         EnableControls(true);

         if (null != coll) {
            //Remove datastores that doesn't have BrowseDatastore Permission
            ArrayList datastores = new ArrayList(coll);
            if (ShowVmimages) {
               datastores.Add(new VmimagesDatastore());
            }
            //backward loop. better for performance and won't mess with index
            for (int i = datastores.Count - 1; i >= 0; i--) {
               IDatastoreInfoItem itemCheck = (IDatastoreInfoItem)datastores[i];
               if (!itemCheck.CheckBrowsePermission()) {
                  datastores.RemoveAt(i);
               }
            }
            PopulateListViewFiles(datastores);
         } else {
            mLabelSearchProgress.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchingDatastoreFailed;
            PopFolder(); //pop it out since the search failed
         }
      }
      /// <summary>
      /// Enabling sets OK to enabled unconditionally; PopulateListViewFiles then recomputes it
      /// through the selection handler. Disabling also empties the list so that stale rows cannot
      /// be chosen while a request runs.
      /// </summary>
      private void EnableControls(bool enabled) {
         if (enabled) {
            HideLabelSearchProgress();
         } else {
            mListViewFiles.RemoveItems(true);
            ShowLabelSearchProgress();
         }

         mComboBoxDataStores.Enabled = enabled;
         mComboBoxFileType.Enabled = enabled;

         mButtonOK.Enabled = enabled;
         mButtonUpOneLevel.Enabled = enabled && mFolderStack.Count > 1;
      }

      /// <summary>
      /// The label text is reset when the label is shown, so dots accumulate only during one
      /// search.
      /// </summary>
      private void mSearchTimer_Tick(object sender, System.EventArgs e) {
         mLabelSearchProgress.Text += ".";
      }

      private void ShowLabelSearchProgress() {
         mLabelSearchProgress.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchingDatastore;
         mLabelSearchProgress.Visible = true;
         mSearchTimer.Enabled = true;
         mSearchTimer.Start();
      }

      private void HideLabelSearchProgress() {
         mLabelSearchProgress.Visible = false;
         mSearchTimer.Enabled = false;
         mSearchTimer.Stop();
      }

      /// <summary>
      /// Removing newly built delegates works because delegates compare equal by target and method.
      /// Unhooking first means completions arriving after this point no longer touch the form.
      /// </summary>
      private void CancelSearch() {
         mDatastoreBrowserAdapter.GetDatastoresAsyncCompletedHandler -= new ProcessCollectionDelegate(GetDatastoresAsyncCompleted);
         mDatastoreBrowserAdapter.GetDatastoreViewAsyncCompletedHandler -= new ProcessCollectionDelegate(GetDatastoreViewAsyncCompleted);

         HideLabelSearchProgress();
         mDatastoreBrowserAdapter.StopRunningTasks();
      }
      #endregion

      private void DatastoreBrowserForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
         CancelSearch();
      }

      /// <summary>
      /// Backspace goes up one level unless the file name box has focus, where it must still delete
      /// characters. Marking the key handled stops it from reaching the focused control.
      /// </summary>
      private void DatastoreBrowserForm_KeyPress(object sender, KeyPressEventArgs e) {
         if (e.KeyChar == '\b' && !mTextBoxFileName.Focused) {
            e.Handled = true;
            if (mButtonUpOneLevel.Enabled) {
               UpOneLevel();
            }
         }
      }
   }
}
