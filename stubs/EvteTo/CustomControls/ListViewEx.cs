// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): ListViewEx, the
// details list the library's views use. It keeps per-row ItemInfo and per-cell TextObjects (drawn
// owner-drawn with column images and links), a cache of rows so filtered-out rows can come back,
// sorting by column style, inline editing through overridable hooks, the visible-row ("in view")
// tracking of lists that ask the server only for what is on screen, and an in-memory store of
// column widths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using EvteTo.CustomControls.Win32;

namespace EvteTo.CustomControls
{
   public delegate void ListViewLoadingChanged(bool loading);
   public delegate void HScrollBarVisibleChangedEventHandler();
   public delegate void ItemSelectionChangedExEventHandler(ItemSelectionChangedEventArgs e);

   /// <summary>A row's selection changed.</summary>
   public class ItemSelectionChangedEventArgs : EventArgs
   {
      private readonly bool mIsSelected;

      public ItemSelectionChangedEventArgs(bool isSelected)
      {
         mIsSelected = isSelected;
      }

      public bool IsSelected { get { return mIsSelected; } }
   }

   /// <summary>The selection of a list settled.</summary>
   public class ListViewEventArgs : EventArgs { }

   /// <summary>
   /// Rows StartIndexIn..EndIndexIn are now on screen and rows StartIndexOut..EndIndexOut left it
   /// (an empty range has End below Start). ForceChange asks for the whole view to be rebuilt.
   /// </summary>
   public class InViewItemsChangedEventArgs : EventArgs
   {
      private readonly int mStartIndexIn;
      private readonly int mEndIndexIn;
      private readonly int mStartIndexOut;
      private readonly int mEndIndexOut;
      private readonly bool mForceChange;

      public InViewItemsChangedEventArgs(int startIndexIn, int endIndexIn, int startIndexOut, int endIndexOut, bool forceChange)
      {
         mStartIndexIn = startIndexIn;
         mEndIndexIn = endIndexIn;
         mStartIndexOut = startIndexOut;
         mEndIndexOut = endIndexOut;
         mForceChange = forceChange;
      }

      public int StartIndexIn { get { return mStartIndexIn; } }
      public int EndIndexIn { get { return mEndIndexIn; } }
      public int StartIndexOut { get { return mStartIndexOut; } }
      public int EndIndexOut { get { return mEndIndexOut; } }
      public bool ForceChange { get { return mForceChange; } }
   }

   /// <summary>An inline edit of Item is about to start; setting Cancel stops it.</summary>
   public class BeforeInlineEditHintEventArgs : CancelEventArgs
   {
      private readonly ListViewItem mItem;

      public BeforeInlineEditHintEventArgs(ListViewItem item)
      {
         mItem = item;
      }

      public ListViewItem Item { get { return mItem; } }
   }

   public class ListViewEx : ListView
   {
      private const int WM_CONTEXTMENU = 0x7B;

      /// <summary>Column widths saved by lists with SavePropWhen*, for the life of the process.</summary>
      private static readonly Dictionary<string, int[]> sSavedWidths = new Dictionary<string, int[]>();

      /// <summary>Every extended column of the list, including ones not (or no longer) shown.</summary>
      protected EvteTo.CustomControls.ColumnHeaderCollection m_columns = new EvteTo.CustomControls.ColumnHeaderCollection();
      /// <summary>Column of the inline edit in progress or last started.</summary>
      protected int m_textBoxIndex = -1;

      private bool mLoading;
      private Label mLoadingLabel;
      private string mDisplayMessage = "";
      private bool mAntiAliasedText;
      private bool mEnableSetRedraw = true;
      private bool mRedrawSuspended;
      private bool mEnableShowInView;
      private Timer mInViewTimer;
      private int mInViewStart;
      private int mInViewEnd = -1;
      private bool mCacheFilteredItems;
      private readonly OrderedDictionary mItemCache = new OrderedDictionary();
      private readonly List<ListViewItem> mHiddenItems = new List<ListViewItem>();
      private bool mRemovingItems;
      private int mSortColumn = -1;
      private bool mEscapeEdit;
      private Control mEditor;
      private ListViewItem mEditItem;
      private object mEditTag;
      private bool mEndingEdit;
      private int mMaxLengthInlineEditing = 80;
      private int mHeaderControlHeight = 17;
      private int mItemHeight = 17;
      private bool mHScrollVisible;
      private bool mApplyingLayout;
      private ToolTip mCellToolTip;
      private object mToolTipCell;
      private ListViewItem.ListViewSubItem mHoverSubItem;
      private DateTime mLastMenuTime = DateTime.MinValue;
      private EvteTo.CustomControls.ColumnHeaderCollection mDefaultFilterColumns;
      private int mDefaultInlineEditColumnIndex = -1;

      public event ListViewLoadingChanged LoadingChanged;
      public event HScrollBarVisibleChangedEventHandler HScrollBarVisibleChanged;
      public event ItemSelectionChangedExEventHandler ItemSelectionChangedEx;

      public ListViewEx()
      {
         OwnerDraw = true;
      }

      #region Designer settings kept as given

      public bool AlwaysFireBeforeAfterSelectEvent { get; set; }
      public bool ApplyMultiSelectionChanges { get; set; }
      public bool AutoResizeVertical { get; set; }
      public bool AutoSizeColumn { get; set; }
      public bool CanSelectColumn { get; set; }
      public bool CanSelectSubItem { get; set; }
      public bool CanShowHeaderContextMenu { get; set; }
      public Font CategoryFont { get; set; }
      public bool CenterDraw { get; set; }
      public bool ChangeSelectionOnRightClick { get; set; }
      public ColumnHeaderEx CollapseExpandColumn { get; set; }
      public bool ComboBoxAutoSuggest { get; set; }
      public int DefaultImageColumn { get; set; }
      public int DefaultImageColumnIndex { get; set; }
      public bool DefaultShowFiltering { get; set; }
      public bool DesignProp { get; set; }
      public bool EnableDelete { get; set; }
      public bool EnableDrag { get; set; }
      public bool EnableShowInViewColor { get; set; }
      public bool EnableSubitemSelection { get; set; }
      public bool EndDrag { get; set; }
      public bool EndTrack { get; set; }
      public bool HasEmbeddedControls { get; set; }
      public bool HasFilterControl { get; set; }
      public int HeaderControlIntegral { get; set; }
      public HeaderDrawStyle HeaderDrawStyle { get; set; }
      public bool InitialExpandState { get; set; }
      public bool InsertItems { get; set; }
      public bool IntegralHeight { get; set; }
      public bool MatrixView { get; set; }
      public bool PropagateCheckboxStates { get; set; }
      public bool RemoveSelectionOnClick { get; set; }
      public bool ShowLines { get; set; }
      public string SortedColumnProp { get; set; }
      public int SubitemSelectionIndex { get; set; }
      public bool TopLevelContextMenu { get; set; }
      public bool UseDefaultLinkColor { get; set; }
      public bool UseHeaderFont { get; set; }
      public bool UseInitialExpandState { get; set; }
      /// <summary>Right-clicking shows the row (DoContextMenu) or the list (DoDefaultContextMenu) menu.</summary>
      public bool EnableContextMenu { get; set; }
      /// <summary>F2 edits the selected row's DefaultInlineEditColumnIndex cell.</summary>
      public bool EnableRename { get; set; }
      /// <summary>Ctrl+C copies the selected rows as tab-separated text.</summary>
      public bool EnableClipboardCopying { get; set; }
      /// <summary>Key under which GetHeaderProp and the SavePropWhen* settings keep the column widths.</summary>
      public string HeaderColumnsWidthProp { get; set; }
      public bool SavePropWhenDestroyed { get; set; }
      public bool SavePropWhenModified { get; set; }
      /// <summary>The list has been told every row's data has been asked for.</summary>
      public bool PopulatingListComplete { get; set; }
      /// <summary>True while DoFilter runs.</summary>
      public bool Filtering { get; protected set; }

      #endregion

      #region Appearance

      public bool AntiAliasedText
      {
         get { return mAntiAliasedText; }
         set
         {
            mAntiAliasedText = value;
            Invalidate();
         }
      }

      public bool DoubleBuffer
      {
         get { return DoubleBuffered; }
         set { DoubleBuffered = value; }
      }

      public bool DrawGrid
      {
         get { return GridLines; }
         set { GridLines = value; }
      }

      /// <summary>Only one row can be selected at a time.</summary>
      public bool SingleSelect
      {
         get { return !MultiSelect; }
         set { MultiSelect = !value; }
      }

      /// <summary>Height of the column header; 0 hides the header.</summary>
      public int HeaderControlHeight
      {
         get { return HeaderStyle == ColumnHeaderStyle.None ? 0 : mHeaderControlHeight; }
         set
         {
            mHeaderControlHeight = value;
            if (value == 0)
            {
               HeaderStyle = ColumnHeaderStyle.None;
            }
            else if (HeaderStyle == ColumnHeaderStyle.None)
            {
               HeaderStyle = ColumnHeaderStyle.Clickable;
            }
         }
      }

      /// <summary>Height of a row: measured once rows exist, otherwise the value given.</summary>
      public int ItemHeight
      {
         get
         {
            if (IsHandleCreated && Items.Count > 0 && View == View.Details)
            {
               int height = GetItemRect(0).Height;
               if (height > 0)
               {
                  return height;
               }
            }
            return mItemHeight;
         }
         set { mItemHeight = value; }
      }

      /// <summary>Height taken by the horizontal scroll bar, 0 while the columns fit.</summary>
      public int HScrollBarHeight
      {
         get { return IsHScrollBarNeeded() ? SystemInformation.HorizontalScrollBarHeight : 0; }
      }

      /// <summary>While true a "Loading..." note is shown over the list and LoadingChanged is raised on change.</summary>
      public bool Loading
      {
         get { return mLoading; }
         set
         {
            if (mLoading == value)
            {
               return;
            }
            mLoading = value;
            if (mLoading && mLoadingLabel == null)
            {
               mLoadingLabel = new Label();
               mLoadingLabel.Text = "Loading...";
               mLoadingLabel.AutoSize = true;
               mLoadingLabel.BackColor = BackColor;
               mLoadingLabel.ForeColor = SystemColors.GrayText;
               mLoadingLabel.Location = new Point(4, HeaderControlHeight + 4);
               Controls.Add(mLoadingLabel);
            }
            if (mLoadingLabel != null)
            {
               mLoadingLabel.Visible = mLoading;
            }
            if (LoadingChanged != null)
            {
               LoadingChanged(mLoading);
            }
         }
      }

      #endregion

      #region Messages

      /// <summary>The last message given to DoDisplayMessage.</summary>
      public string DisplayMessage
      {
         get { return mDisplayMessage; }
         set { mDisplayMessage = value ?? ""; }
      }

      public void DoDisplayMessage(string message)
      {
         DisplayMessage = message;
         OnDisplayMessage();
      }

      /// <summary>Shows DisplayMessage through the library's error dialog.</summary>
      public virtual void OnDisplayMessage()
      {
         Form form = FindForm();
         DialogDelegate.ShowError(DisplayMessage, form != null ? form.Text : "", MessageBoxIcon.Error);
      }

      #endregion

      #region Painting control

      public bool EnableSetRedraw
      {
         get { return mEnableSetRedraw; }
         set { mEnableSetRedraw = value; }
      }

      /// <summary>0 stops repainting, any other value resumes it; ignored while EnableSetRedraw is false.</summary>
      public void SetRedraw(int redraw)
      {
         if (!mEnableSetRedraw)
         {
            return;
         }
         if (redraw == 0)
         {
            if (!mRedrawSuspended)
            {
               mRedrawSuspended = true;
               BeginUpdate();
            }
         }
         else if (mRedrawSuspended)
         {
            mRedrawSuspended = false;
            EndUpdate();
         }
      }

      /// <summary>Repaints the list; lists holding server data reload it in their override.</summary>
      public virtual void DoRefresh()
      {
         Refresh();
      }

      /// <summary>The edge the enclosing pane is sized from; the list lays itself out by docking and needs nothing.</summary>
      public void SetHitTestSizing(HitTestSizing hitTest)
      {
      }

      #endregion

      #region Rows on screen (show-in-view lists)

      /// <summary>
      /// Turns on tracking of the rows on screen: whenever the visible range changes
      /// OnInViewItemsChanged is called. The range is checked on scrolling, sizing and keys, and
      /// polled every 250 ms (scroll bars do not always report to the list).
      /// </summary>
      public bool EnableShowInView
      {
         get { return mEnableShowInView; }
         set
         {
            mEnableShowInView = value;
            if (value && mInViewTimer == null)
            {
               mInViewTimer = new Timer();
               mInViewTimer.Interval = 250;
               mInViewTimer.Tick += delegate { CheckInViewItems(); };
               mInViewTimer.Start();
            }
            else if (!value && mInViewTimer != null)
            {
               mInViewTimer.Dispose();
               mInViewTimer = null;
            }
         }
      }

      public int InViewItemsStartIndex
      {
         get { return mInViewStart; }
      }

      public int InViewItemsEndIndex
      {
         get { return mInViewEnd; }
      }

      /// <summary>Number of whole rows the list area can show.</summary>
      public int CountVisibleRows
      {
         get { return Math.Max(0, (ClientSize.Height - HeaderControlHeight) / Math.Max(1, ItemHeight)); }
      }

      /// <summary>Records the rows now on screen without reporting them.</summary>
      public void SetInitialInViewItemsIndices()
      {
         ComputeVisibleRange(out mInViewStart, out mInViewEnd);
      }

      /// <summary>Records the rows now on screen and reports all of them as coming into view.</summary>
      public void InitInViewItemsIndices()
      {
         ComputeVisibleRange(out mInViewStart, out mInViewEnd);
         if (mInViewEnd >= mInViewStart)
         {
            OnInViewItemsChanged(new InViewItemsChangedEventArgs(mInViewStart, mInViewEnd, 0, -1, false));
         }
      }

      public bool InViewableArea(int index)
      {
         return index >= mInViewStart && index <= mInViewEnd;
      }

      /// <summary>True for a row that carries no ItemInfo, i.e. is not one of the list's data rows.</summary>
      public bool IsIntegralItem(ListViewItem item)
      {
         return item == null || !(item.Tag is ItemInfo);
      }

      /// <summary>Called when rows come into or leave the screen; the base list has nothing to fetch.</summary>
      protected virtual void OnInViewItemsChanged(InViewItemsChangedEventArgs e)
      {
      }

      private void ComputeVisibleRange(out int start, out int end)
      {
         if (Items.Count == 0)
         {
            start = 0;
            end = -1;
            return;
         }
         ListViewItem top = IsHandleCreated ? TopItem : null;
         start = top != null ? top.Index : 0;
         end = Math.Min(Items.Count - 1, start + Math.Max(1, CountVisibleRows) - 1);
      }

      private void CheckInViewItems()
      {
         if (!mEnableShowInView || !IsHandleCreated || Items.Count == 0)
         {
            return;
         }
         int start, end;
         ComputeVisibleRange(out start, out end);
         if (start == mInViewStart && end == mInViewEnd)
         {
            return;
         }
         int oldStart = mInViewStart;
         int oldEnd = Math.Min(mInViewEnd, Items.Count - 1);
         int outStart = 0, outEnd = -1;
         if (oldEnd >= oldStart)
         {
            if (oldStart < start)
            {
               outStart = oldStart;
               outEnd = Math.Min(oldEnd, start - 1);
            }
            else if (oldEnd > end)
            {
               outStart = Math.Max(oldStart, end + 1);
               outEnd = oldEnd;
            }
         }
         mInViewStart = start;
         mInViewEnd = end;
         OnInViewItemsChanged(new InViewItemsChangedEventArgs(start, end, outStart, outEnd, false));
      }

      #endregion

      #region Rows, tags and cells

      /// <summary>The row data a new row gets in its Tag.</summary>
      protected virtual ItemInfo CreateItemInfo(object tag)
      {
         return new ItemInfo(tag);
      }

      /// <summary>The caller's tag of a row (kept in its ItemInfo).</summary>
      public object GetItemTag(ListViewItem item)
      {
         if (item == null)
         {
            return null;
         }
         ItemInfo info = item.Tag as ItemInfo;
         return info != null ? info.Tag : item.Tag;
      }

      public void SetItemTag(ListViewItem item, object tag)
      {
         ItemInfo info = item.Tag as ItemInfo;
         if (info != null)
         {
            info.Tag = tag;
         }
         else
         {
            item.Tag = CreateItemInfo(tag);
         }
      }

      /// <summary>The identity rows are cached under; by default the tag itself.</summary>
      public virtual object GetItemID(object itemTag)
      {
         return itemTag;
      }

      /// <summary>The cell data (TextObject) of a subitem, or null.</summary>
      public object GetObject(ListViewItem.ListViewSubItem subItem)
      {
         return subItem != null ? subItem.Tag : null;
      }

      /// <summary>A new row (not yet added to Items) whose first cell shows text and image imageIndex.</summary>
      public ListViewItem AddItem(string text, int imageIndex)
      {
         ListViewItem item = new ListViewItem();
         item.Tag = CreateItemInfo(null);
         AddTextSubItem(item, null, 0, text).ImageIndex = imageIndex;
         return item;
      }

      /// <summary>
      /// Sets cell index of the row to text, with tag as the cell's tag. Index 0 is the row's own
      /// text; a higher index fills or appends that subitem, padding with empty ones.
      /// </summary>
      public TextObject AddTextSubItem(ListViewItem item, object tag, int index, string text)
      {
         TextObject cell = CellAt(item, index);
         cell.Tag = tag;
         cell.TextList.Clear();
         cell.TextList.Add(text ?? "");
         cell.MultiLineIndex = 0;
         cell.SubItem.Text = cell.Text;
         return cell;
      }

      /// <summary>A cell with several lines; lines[multiLineIndex] is shown and the cell is edited with a drop-down.</summary>
      public TextObject AddTextSubItem(ListViewItem item, StringCollection lines, int multiLineIndex, string tag, int index)
      {
         TextObject cell = CellAt(item, index);
         cell.Tag = tag;
         cell.TextList.Clear();
         if (lines != null)
         {
            foreach (string line in lines)
            {
               cell.TextList.Add(line);
            }
         }
         cell.MultiLineIndex = multiLineIndex;
         cell.SubItem.Text = cell.Text;
         return cell;
      }

      /// <summary>A text cell that sorts by its numeric value.</summary>
      public TextObject AddNumericSubItem(ListViewItem item, object tag, int index, string text)
      {
         TextObject cell = AddTextSubItem(item, tag, index, text);
         cell.Numeric = true;
         return cell;
      }

      /// <summary>Appends a cell showing text and image imageIndex of its column.</summary>
      public TextObject AddSubItem(ListViewItem item, string text, int imageIndex)
      {
         TextObject cell = AddTextSubItem(item, null, item.SubItems.Count, text);
         cell.ImageIndex = imageIndex;
         return cell;
      }

      /// <summary>Replaces the lines of cell index with the single line text.</summary>
      public TextObject UpdateTextSubitem(ListViewItem item, int index, string text)
      {
         TextObject cell = CellAt(item, index);
         cell.TextList.Clear();
         cell.TextList.Add(text ?? "");
         cell.MultiLineIndex = 0;
         cell.SubItem.Text = cell.Text;
         return cell;
      }

      private static TextObject CellAt(ListViewItem item, int index)
      {
         ListViewItem.ListViewSubItem subItem;
         if (index <= 0)
         {
            subItem = item.SubItems[0];
         }
         else
         {
            while (item.SubItems.Count < index)
            {
               item.SubItems.Add("");
            }
            subItem = item.SubItems.Count == index ? item.SubItems.Add("") : item.SubItems[index];
         }
         TextObject cell = subItem.Tag as TextObject;
         if (cell == null)
         {
            cell = new TextObject();
            cell.Bind(item, subItem);
         }
         return cell;
      }

      private static string CellText(ListViewItem item, int index)
      {
         if (index < 0 || index >= item.SubItems.Count)
         {
            return "";
         }
         ListViewItem.ListViewSubItem subItem = item.SubItems[index];
         ObjectEx cell = subItem.Tag as ObjectEx;
         return cell != null ? cell.Text : subItem.Text;
      }

      /// <summary>
      /// Hides or shows a row. A hidden row leaves Items but is kept, so showing it adds it back
      /// (at the end, or in sort order).
      /// </summary>
      public void ShowItem(ListViewItem item, bool show)
      {
         if (show)
         {
            if (mHiddenItems.Remove(item) && item.ListView == null)
            {
               Items.Add(item);
            }
         }
         else if (item.ListView == this)
         {
            Items.Remove(item);
            mHiddenItems.Add(item);
         }
      }

      /// <summary>Selects the row tagged tag (and only it) and scrolls it into view.</summary>
      public void SelectItem(object tag)
      {
         foreach (ListViewItem item in Items)
         {
            bool match = object.Equals(GetItemTag(item), tag);
            item.Selected = match;
            if (match)
            {
               item.Focused = true;
               item.EnsureVisible();
            }
         }
      }

      /// <summary>The tags of the selected rows.</summary>
      public ArrayList GetSelection()
      {
         ArrayList selection = new ArrayList();
         foreach (ListViewItem item in SelectedItems)
         {
            object tag = GetItemTag(item);
            if (tag != null)
            {
               selection.Add(tag);
            }
         }
         return selection;
      }

      /// <summary>baseName, or "baseName (n)" with the lowest n not yet used in column index.</summary>
      public string GetNewName(string baseName, int index)
      {
         HashSet<string> used = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
         foreach (ListViewItem item in Items)
         {
            used.Add(CellText(item, index));
         }
         if (!used.Contains(baseName))
         {
            return baseName;
         }
         for (int n = 1; ; ++n)
         {
            string name = string.Format("{0} ({1})", baseName, n);
            if (!used.Contains(name))
            {
               return name;
            }
         }
      }

      /// <summary>True while RemoveItems runs, or while the caller says rows are being removed.</summary>
      public bool RemovingItems
      {
         get { return mRemovingItems; }
         set { mRemovingItems = value; }
      }

      /// <summary>Removes every row; updateCache also forgets the cached (filtered-out) rows.</summary>
      public virtual void RemoveItems(bool updateCache)
      {
         bool wasRemoving = mRemovingItems;
         mRemovingItems = true;
         try
         {
            EndEdit(false);
            Items.Clear();
            mHiddenItems.Clear();
            if (updateCache)
            {
               mItemCache.Clear();
            }
            mInViewStart = 0;
            mInViewEnd = -1;
         }
         finally
         {
            mRemovingItems = wasRemoving;
         }
      }

      /// <summary>
      /// Removes a row from the list. updateCache removes it for good; otherwise it is only taken
      /// off the screen (filtered out) and stays in the cache of lists with CacheFilteredItems.
      /// </summary>
      public virtual void RemoveItem(ListViewItem item, bool updateCache)
      {
         if (item == mEditItem)
         {
            EndEdit(false);
         }
         if (item.ListView == this)
         {
            Items.Remove(item);
         }
         mHiddenItems.Remove(item);
         if (updateCache)
         {
            RemoveCachedItem(item);
         }
         else
         {
            UpdateCachedItem(item);
         }
      }

      #endregion

      #region Row cache (filtering)

      /// <summary>
      /// Keeps every row in a cache keyed by GetItemID of its tag, so rows a filter removed can be
      /// found (GetCachedItem) and brought back (AddAllItemsFromCache, DoFilter).
      /// </summary>
      public bool CacheFilteredItems
      {
         get { return mCacheFilteredItems; }
         set { mCacheFilteredItems = value; }
      }

      /// <summary>Stores the row under its id, replacing an older row with the same id.</summary>
      public void UpdateCachedItem(ListViewItem item)
      {
         if (!mCacheFilteredItems || item == null)
         {
            return;
         }
         object id = GetItemID(GetItemTag(item));
         if (id != null)
         {
            mItemCache[id] = item;
         }
      }

      public ListViewItem GetCachedItem(object id)
      {
         return id != null ? mItemCache[id] as ListViewItem : null;
      }

      public void RemoveCachedItem(ListViewItem item)
      {
         object id = GetItemID(GetItemTag(item));
         if (id != null && mItemCache[id] == item)
         {
            mItemCache.Remove(id);
         }
      }

      public void RemoveCachedItems()
      {
         mItemCache.Clear();
      }

      /// <summary>Adds back every cached row that is not in the list, calling ItemAddedFromCache for each.</summary>
      public void AddAllItemsFromCache()
      {
         HashSet<ListViewItem> shown = new HashSet<ListViewItem>();
         foreach (ListViewItem item in Items)
         {
            shown.Add(item);
         }
         BeginUpdate();
         try
         {
            foreach (DictionaryEntry entry in mItemCache)
            {
               ListViewItem item = (ListViewItem)entry.Value;
               if (!shown.Contains(item) && !mHiddenItems.Contains(item) && item.ListView == null)
               {
                  Items.Add(item);
                  ItemAddedFromCache(item);
               }
            }
         }
         finally
         {
            EndUpdate();
         }
      }

      /// <summary>Called for each row a cache brings back into the list.</summary>
      protected virtual void ItemAddedFromCache(ListViewItem item)
      {
      }

      /// <summary>
      /// Keeps only the rows with text in one of columns: the others are taken off the list with
      /// RemoveItem(row, false). With CacheFilteredItems, rows an earlier filter removed are
      /// checked again, so a wider filter brings them back.
      /// </summary>
      public virtual void DoFilter(EvteTo.CustomControls.ColumnHeaderCollection columns, string text)
      {
         Filtering = true;
         BeginUpdate();
         try
         {
            HashSet<ListViewItem> shown = new HashSet<ListViewItem>();
            List<ListViewItem> rows = new List<ListViewItem>();
            foreach (ListViewItem item in Items)
            {
               shown.Add(item);
               rows.Add(item);
               UpdateCachedItem(item);
            }
            if (mCacheFilteredItems)
            {
               rows.Clear();
               foreach (DictionaryEntry entry in mItemCache)
               {
                  rows.Add((ListViewItem)entry.Value);
               }
            }
            foreach (ListViewItem row in rows)
            {
               if (mHiddenItems.Contains(row))
               {
                  continue;
               }
               bool match = DoFilter(row, columns, text);
               if (match && !shown.Contains(row) && row.ListView == null)
               {
                  Items.Add(row);
                  ItemAddedFromCache(row);
               }
               else if (!match && shown.Contains(row))
               {
                  RemoveItem(row, false);
               }
            }
         }
         finally
         {
            EndUpdate();
            Filtering = false;
         }
      }

      /// <summary>True when text is empty or found (ignoring case) in the row's cell of one of columns (all cells when columns is empty).</summary>
      public bool DoFilter(ListViewItem item, EvteTo.CustomControls.ColumnHeaderCollection columns, string text)
      {
         if (string.IsNullOrEmpty(text))
         {
            return true;
         }
         if (columns == null || columns.Count == 0)
         {
            for (int i = 0; i < item.SubItems.Count; ++i)
            {
               if (CellText(item, i).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
               {
                  return true;
               }
            }
            return false;
         }
         foreach (ColumnHeaderEx column in columns)
         {
            if (CellText(item, column.Index).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>The columns a filter bar searches when none are chosen (null means all columns).</summary>
      public EvteTo.CustomControls.ColumnHeaderCollection DefaultFilterColumns
      {
         get { return mDefaultFilterColumns; }
         set { mDefaultFilterColumns = value; }
      }

      #endregion

      #region Columns

      /// <summary>Every extended column, as registered by the designer or by AddColumn.</summary>
      public EvteTo.CustomControls.ColumnHeaderCollection ColumnsEx
      {
         get { return m_columns; }
      }

      /// <summary>The shown column at index, or null.</summary>
      public ColumnHeaderEx GetColumnHeader(int index)
      {
         return index >= 0 && index < Columns.Count ? Columns[index] as ColumnHeaderEx : null;
      }

      public ColumnHeaderEx AddColumn(object tag, string text)
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         column.Text = text;
         column.Tag = tag;
         column.Width = 100;
         column.WidthEx = 100;
         Columns.Add(column);
         m_columns.Add(column);
         CheckHScrollBar();
         return column;
      }

      /// <summary>Removes a column and its cell from every row, so rows keep one cell per column.</summary>
      public void RemoveColumn(ColumnHeaderEx column)
      {
         int index = column.Index;
         if (index >= 0)
         {
            List<ListViewItem> rows = new List<ListViewItem>();
            foreach (ListViewItem item in Items)
            {
               rows.Add(item);
            }
            foreach (DictionaryEntry entry in mItemCache)
            {
               ListViewItem item = (ListViewItem)entry.Value;
               if (item.ListView == null)
               {
                  rows.Add(item);
               }
            }
            rows.AddRange(mHiddenItems);
            foreach (ListViewItem item in rows)
            {
               if (index > 0 && index < item.SubItems.Count)
               {
                  item.SubItems.RemoveAt(index);
               }
            }
            Columns.Remove(column);
            if (mSortColumn == index)
            {
               mSortColumn = -1;
            }
            else if (mSortColumn > index)
            {
               --mSortColumn;
            }
         }
         m_columns.Remove(column);
         CheckHScrollBar();
      }

      public void RenameColumn(ColumnHeaderEx column, string text)
      {
         column.Text = text;
      }

      /// <summary>Whether the column at index is a custom-field column.</summary>
      public bool CustomColumn(int index)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         return column != null && column.Custom;
      }

      public void HideColumn(int index, bool hide)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         if (column != null)
         {
            column.Hidden = hide;
            CheckHScrollBar();
         }
      }

      public bool ColumnHidden(int index)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         return column != null && column.Hidden;
      }

      public void SetCanShowHide(int index, bool canShowHide)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         if (column != null)
         {
            column.CanShowHide = canShowHide;
         }
      }

      /// <summary>Sizes column index to its widest cell (and header text, with includeHeader).</summary>
      public void StretchColumnEx(int index, bool includeHeader)
      {
         if (index < 0 || index >= Columns.Count)
         {
            return;
         }
         ColumnHeader column = Columns[index];
         ColumnHeaderEx columnEx = column as ColumnHeaderEx;
         int headerWidth = TextRenderer.MeasureText(column.Text ?? "", Font).Width + 12;
         int width = includeHeader ? headerWidth : 0;
         foreach (ListViewItem item in Items)
         {
            int cellWidth = TextRenderer.MeasureText(CellText(item, index), Font).Width + 8;
            ObjectEx cell = index < item.SubItems.Count ? item.SubItems[index].Tag as ObjectEx : null;
            Image image = columnEx != null && cell != null ? columnEx.GetColumnImage(cell.ImageIndex) : null;
            if (image != null)
            {
               cellWidth += image.Width + columnEx.ImageOffset;
            }
            width = Math.Max(width, cellWidth);
         }
         if (width == 0)
         {
            width = headerWidth;
         }
         column.Width = width;
         if (columnEx != null)
         {
            columnEx.WidthEx = width;
         }
      }

      /// <summary>Widens the last shown column to fill the rest of the list's width.</summary>
      public void DoAutoSizeLastCol()
      {
         ColumnHeader last = null;
         int others = 0;
         foreach (ColumnHeader column in Columns)
         {
            if (column.Width <= 0)
            {
               continue;
            }
            if (last == null || column.DisplayIndex > last.DisplayIndex)
            {
               if (last != null)
               {
                  others += last.Width;
               }
               last = column;
            }
            else
            {
               others += column.Width;
            }
         }
         if (last != null && ClientSize.Width - others > 20)
         {
            last.Width = ClientSize.Width - others;
         }
      }

      /// <summary>Restores the column widths saved under HeaderColumnsWidthProp (or the list's name).</summary>
      public void GetHeaderProp()
      {
         string key = LayoutKey;
         int[] widths;
         if (key == null || !sSavedWidths.TryGetValue(key, out widths) || widths.Length != Columns.Count)
         {
            return;
         }
         mApplyingLayout = true;
         try
         {
            for (int i = 0; i < widths.Length; ++i)
            {
               ColumnHeaderEx column = GetColumnHeader(i);
               if (column == null || !column.Hidden)
               {
                  Columns[i].Width = widths[i];
               }
            }
         }
         finally
         {
            mApplyingLayout = false;
         }
      }

      private string LayoutKey
      {
         get
         {
            if (!string.IsNullOrEmpty(HeaderColumnsWidthProp))
            {
               return HeaderColumnsWidthProp;
            }
            return string.IsNullOrEmpty(Name) ? null : GetType().FullName + "." + Name;
         }
      }

      private void SaveHeaderProp()
      {
         string key = LayoutKey;
         if (key == null || Columns.Count == 0)
         {
            return;
         }
         int[] widths = new int[Columns.Count];
         for (int i = 0; i < widths.Length; ++i)
         {
            widths[i] = Columns[i].Width;
         }
         sSavedWidths[key] = widths;
      }

      private bool IsHScrollBarNeeded()
      {
         int total = 0;
         foreach (ColumnHeader column in Columns)
         {
            total += column.Width;
         }
         return View == View.Details && total > ClientSize.Width;
      }

      private void CheckHScrollBar()
      {
         bool visible = IsHScrollBarNeeded();
         if (visible != mHScrollVisible)
         {
            mHScrollVisible = visible;
            if (HScrollBarVisibleChanged != null)
            {
               HScrollBarVisibleChanged();
            }
         }
      }

      protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
      {
         ColumnHeaderEx column = GetColumnHeader(e.ColumnIndex);
         bool userDrag = Control.MouseButtons == MouseButtons.Left;
         if (column != null && ((column.Hidden && e.NewWidth != 0) || (userDrag && !column.CanResize)))
         {
            e.Cancel = true;
            e.NewWidth = Columns[e.ColumnIndex].Width;
         }
         base.OnColumnWidthChanging(e);
      }

      protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
      {
         base.OnColumnWidthChanged(e);
         if (SavePropWhenModified && !mApplyingLayout)
         {
            SaveHeaderProp();
         }
         CheckHScrollBar();
      }

      protected override void OnHandleDestroyed(EventArgs e)
      {
         if (SavePropWhenDestroyed)
         {
            SaveHeaderProp();
         }
         base.OnHandleDestroyed(e);
      }

      #endregion

      #region Sorting

      /// <summary>Sorts by column index, ascending.</summary>
      public void EnableSorting(int index)
      {
         SetSortOrder(index, SortOrder.Ascending);
      }

      /// <summary>Stops keeping the rows sorted (new rows are appended); the sorted column stays marked.</summary>
      public void DisableSorting()
      {
         ListViewItemSorter = null;
      }

      /// <summary>The column the rows are sorted by, or -1.</summary>
      public int GetSortedColumnIndex()
      {
         ColumnHeaderEx column = GetColumnHeader(mSortColumn);
         return column != null && column.SortOrder != SortOrder.None ? mSortColumn : -1;
      }

      /// <summary>Sorts the rows by column index in order; None stops sorting.</summary>
      public void SetSortOrder(int index, SortOrder order)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         if (column == null)
         {
            return;
         }
         ColumnHeaderEx previous = GetColumnHeader(mSortColumn);
         if (previous != null && previous != column)
         {
            previous.SortOrder = SortOrder.None;
         }
         column.SortOrder = order;
         if (order == SortOrder.None)
         {
            mSortColumn = -1;
            ListViewItemSorter = null;
            return;
         }
         mSortColumn = index;
         ListViewItemSorter = new ItemComparer(index, order == SortOrder.Descending, column.ColumnStyle);
         Sort();
      }

      /// <summary>Flips the recorded direction of column index without sorting.</summary>
      public void ReverseSortOrder(int index)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         if (column == null)
         {
            return;
         }
         if (column.SortOrder == SortOrder.Ascending)
         {
            column.SortOrder = SortOrder.Descending;
         }
         else if (column.SortOrder == SortOrder.Descending)
         {
            column.SortOrder = SortOrder.Ascending;
         }
      }

      /// <summary>Sorts by column index: ascending, or the other way round if it is already sorted ascending.</summary>
      protected virtual void DoSort(int index)
      {
         ColumnHeaderEx column = GetColumnHeader(index);
         if (column == null)
         {
            return;
         }
         bool ascending = index == mSortColumn && column.SortOrder == SortOrder.Ascending;
         SetSortOrder(index, ascending ? SortOrder.Descending : SortOrder.Ascending);
      }

      protected override void OnColumnClick(ColumnClickEventArgs e)
      {
         base.OnColumnClick(e);
         ColumnHeaderEx column = GetColumnHeader(e.Column);
         if (column != null && column.CanSort)
         {
            DoSort(e.Column);
         }
      }

      /// <summary>Compares rows by one column: dates as dates, numbers and sizes by value, other text ignoring case.</summary>
      private class ItemComparer : IComparer
      {
         private readonly int mColumn;
         private readonly bool mDescending;
         private readonly ColumnStyle mStyle;

         public ItemComparer(int column, bool descending, ColumnStyle style)
         {
            mColumn = column;
            mDescending = descending;
            mStyle = style;
         }

         public int Compare(object x, object y)
         {
            ListViewItem a = (ListViewItem)x;
            ListViewItem b = (ListViewItem)y;
            string textA = CellText(a, mColumn);
            string textB = CellText(b, mColumn);
            int result;
            DateTime dateA, dateB;
            double valueA, valueB;
            if ((mStyle & ColumnStyle.DateTime) != 0 &&
                DateTime.TryParse(textA, out dateA) && DateTime.TryParse(textB, out dateB))
            {
               result = dateA.CompareTo(dateB);
            }
            else if (IsNumeric(a) && ParseValue(textA, out valueA) && ParseValue(textB, out valueB))
            {
               result = valueA.CompareTo(valueB);
            }
            else
            {
               result = string.Compare(textA, textB, StringComparison.CurrentCultureIgnoreCase);
            }
            return mDescending ? -result : result;
         }

         private bool IsNumeric(ListViewItem item)
         {
            const ColumnStyle numeric = ColumnStyle.Numeric | ColumnStyle.Storage | ColumnStyle.StorageMeter |
                                        ColumnStyle.Meter | ColumnStyle.RightText | ColumnStyle.AlignRight;
            TextObject cell = mColumn < item.SubItems.Count ? item.SubItems[mColumn].Tag as TextObject : null;
            return (mStyle & numeric) != 0 || (cell != null && cell.Numeric);
         }

         /// <summary>"12", "1.5 GB", "30 %": the number, scaled by a K/M/G/T unit.</summary>
         private static bool ParseValue(string text, out double value)
         {
            string[] parts = text.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            value = 0;
            if (parts.Length == 0 || !double.TryParse(parts[0].TrimEnd('%'), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
               return false;
            }
            if (parts.Length > 1 && parts[1].Length > 0)
            {
               int power = "KMGT".IndexOf(char.ToUpperInvariant(parts[1][0]));
               value *= Math.Pow(1024, power + 1);
            }
            return true;
         }
      }

      #endregion

      #region Selection

      protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
      {
         ItemInfo info = e.Item != null ? e.Item.Tag as ItemInfo : null;
         if (e.IsSelected && info != null && (info.Style & ItemStyle.Unselectable) != 0)
         {
            e.Item.Selected = false;
            return;
         }
         base.OnItemSelectionChanged(e);
         if (ItemSelectionChangedEx != null)
         {
            ItemSelectionChangedEx(new ItemSelectionChangedEventArgs(e.IsSelected));
         }
      }

      protected override void OnSelectedIndexChanged(EventArgs e)
      {
         base.OnSelectedIndexChanged(e);
         OnAfterSelectionChanged(this, new ListViewEventArgs());
      }

      /// <summary>Called once the selection has changed; the base list has nothing more to do.</summary>
      protected virtual void OnAfterSelectionChanged(object sender, ListViewEventArgs e)
      {
      }

      #endregion

      #region Context menu, keys and mouse

      /// <summary>
      /// Menu for a right-click on item at screen point pt (Point.Empty from the keyboard): the
      /// list's ContextMenuStrip if it has one, else the default menu.
      /// </summary>
      public virtual void DoContextMenu(ListViewItem item, Point pt)
      {
         Point client = PointToClient(pt.IsEmpty ? Cursor.Position : pt);
         if (ContextMenuStrip != null)
         {
            ContextMenuStrip.Show(this, client);
         }
         else
         {
            DoDefaultContextMenu(client);
         }
      }

      /// <summary>Menu for a right-click off the rows, at client point pt.</summary>
      public virtual void DoDefaultContextMenu(Point pt)
      {
         ContextMenuStrip menu = new ContextMenuStripEx();
         AddDefaultContextMenu(menu);
         menu.Show(this, pt);
      }

      /// <summary>Adds the list's own commands: refresh, export, and showing or hiding columns.</summary>
      public void AddDefaultContextMenu(ContextMenuStrip menu)
      {
         menu.Items.Add(new ToolStripMenuItemEx("Refresh", delegate { DoRefresh(); }));
         menu.Items.Add(new ToolStripMenuItemEx("Export List...", delegate { OnExportList(); }));
         ToolStripMenuItemEx columnsItem = new ToolStripMenuItemEx();
         columnsItem.Text = "View Column";
         foreach (ColumnHeaderEx column in m_columns)
         {
            if (!column.CanShowHide || column.Index < 0)
            {
               continue;
            }
            ColumnHeaderEx target = column;
            ToolStripMenuItemEx columnItem = new ToolStripMenuItemEx(column.Text, delegate
            {
               target.Hidden = !target.Hidden;
               CheckHScrollBar();
            });
            columnItem.Checked = !column.Hidden;
            columnsItem.DropDownItems.Add(columnItem);
         }
         if (columnsItem.DropDownItems.Count > 0)
         {
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(columnsItem);
         }
      }

      protected override void WndProc(ref Message m)
      {
         // The menus come from DoContextMenu / DoDefaultContextMenu, not from the native handling.
         if (m.Msg == WM_CONTEXTMENU && EnableContextMenu)
         {
            long position = m.LParam.ToInt64();
            bool keyboard = (int)position == -1;
            ShowContextMenu(keyboard ? Point.Empty : new Point((short)(position & 0xFFFF), (short)((position >> 16) & 0xFFFF)));
            return;
         }
         base.WndProc(ref m);
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
         base.OnMouseUp(e);
         if (e.Button == MouseButtons.Right && EnableContextMenu)
         {
            ShowContextMenu(PointToScreen(e.Location));
         }
      }

      /// <summary>
      /// Shows the row or list menu for a right-click at screen point (Point.Empty from the
      /// keyboard). A right-click can arrive both as a mouse-up and as a context-menu message, so a
      /// second request within 300 ms is ignored.
      /// </summary>
      private void ShowContextMenu(Point screen)
      {
         DateTime now = DateTime.UtcNow;
         if ((now - mLastMenuTime).TotalMilliseconds < 300)
         {
            return;
         }
         mLastMenuTime = now;
         ListViewItem item;
         if (screen.IsEmpty)
         {
            item = FocusedItem != null && FocusedItem.Selected ? FocusedItem : null;
         }
         else
         {
            Point client = PointToClient(screen);
            item = GetItemAt(client.X, client.Y);
         }
         if (item != null)
         {
            DoContextMenu(item, screen);
         }
         else
         {
            DoDefaultContextMenu(screen.IsEmpty ? Point.Empty : PointToClient(screen));
         }
      }

      protected override void OnMouseClick(MouseEventArgs e)
      {
         base.OnMouseClick(e);
         if (e.Button != MouseButtons.Left)
         {
            return;
         }
         // HitTest refuses a point left of or above the items' area, where Mono's events can be.
         ListViewItem.ListViewSubItem subItem = e.X < 0 || e.Y < 0 ? null : HitTest(e.Location).SubItem;
         LinkObject link = subItem != null ? subItem.Tag as LinkObject : null;
         if (link != null && link.IsLink)
         {
            link.OnLinkLabelClicked(this);
         }
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);
         ListViewItem.ListViewSubItem subItem = e.X < 0 || e.Y < 0 ? null : HitTest(e.Location).SubItem;
         if (subItem != mHoverSubItem)
         {
            InvalidateRowOf(mHoverSubItem);
            mHoverSubItem = subItem;
            InvalidateRowOf(subItem);
         }
         TextObject cell = subItem != null ? subItem.Tag as TextObject : null;
         if (cell != mToolTipCell)
         {
            mToolTipCell = cell;
            if (mCellToolTip == null)
            {
               mCellToolTip = new ToolTip();
            }
            mCellToolTip.SetToolTip(this, cell != null ? cell.CustomToolTipText : null);
         }
      }

      private void InvalidateRowOf(ListViewItem.ListViewSubItem subItem)
      {
         LinkObject link = subItem != null ? subItem.Tag as LinkObject : null;
         if (link != null && link.IsLink)
         {
            link.Invalidate();
         }
      }

      protected override void OnKeyDown(KeyEventArgs e)
      {
         base.OnKeyDown(e);
         if (e.KeyCode == Keys.F2 && EnableRename && SelectedItems.Count == 1)
         {
            CreateTextBox(SelectedItems[0], Math.Max(0, DefaultInlineEditColumnIndex));
         }
         else if (e.KeyCode == Keys.C && e.Control && EnableClipboardCopying && SelectedItems.Count > 0)
         {
            StringBuilder text = new StringBuilder();
            foreach (ListViewItem item in SelectedItems)
            {
               for (int i = 0; i < item.SubItems.Count; ++i)
               {
                  text.Append(i == 0 ? "" : "\t").Append(CellText(item, i));
               }
               text.AppendLine();
            }
            Clipboard.SetText(text.ToString());
         }
         else if ((e.KeyCode == Keys.Apps || (e.KeyCode == Keys.F10 && e.Shift)) && EnableContextMenu)
         {
            ShowContextMenu(Point.Empty);
         }
      }

      protected override void OnKeyUp(KeyEventArgs e)
      {
         base.OnKeyUp(e);
         CheckInViewItems();
      }

      protected override void OnMouseWheel(MouseEventArgs e)
      {
         base.OnMouseWheel(e);
         CheckInViewItems();
      }

      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         if (AutoSizeLastCol)
         {
            DoAutoSizeLastCol();
         }
         CheckHScrollBar();
         CheckInViewItems();
      }

      /// <summary>After each resize the last shown column fills the rest of the width.</summary>
      public bool AutoSizeLastCol { get; set; }

      #endregion

      #region Inline editing

      /// <summary>Column edited by F2 (-1: the first).</summary>
      public int DefaultInlineEditColumnIndex
      {
         get { return mDefaultInlineEditColumnIndex; }
         set { mDefaultInlineEditColumnIndex = value; }
      }

      public int MaxLengthInlineEditing
      {
         get { return mMaxLengthInlineEditing; }
         set { mMaxLengthInlineEditing = value; }
      }

      /// <summary>Set by an OnEndEdit override to drop the edit: the cell keeps its old text.</summary>
      public bool EscapeEdit
      {
         get { return mEscapeEdit; }
         set { mEscapeEdit = value; }
      }

      /// <summary>
      /// Starts an inline edit of cell index of item: a text box, or a drop-down for cells with
      /// several lines. OnBeforeInlineEditHint and OnBeginEdit may refuse it; Enter or leaving the
      /// box ends it through DuplicateText and OnEndEdit, Escape drops it.
      /// </summary>
      public void CreateTextBox(ListViewItem item, int index)
      {
         FinishPendingInlineEditing();
         if (item == null || item.ListView != this || index < 0 || index >= Columns.Count)
         {
            return;
         }
         BeforeInlineEditHintEventArgs hint = new BeforeInlineEditHintEventArgs(item);
         OnBeforeInlineEditHint(this, hint);
         if (hint.Cancel)
         {
            return;
         }
         ColumnHeaderEx column = GetColumnHeader(index);
         if (column != null && column.TextBoxType == TextBoxType.NoTextbox)
         {
            return;
         }
         while (item.SubItems.Count <= index)
         {
            item.SubItems.Add("");
         }
         ListViewItem.ListViewSubItem subItem = item.SubItems[index];
         TextObject cell = subItem.Tag as TextObject;
         object tag = cell != null && cell.Tag != null ? cell.Tag : (column != null ? column.Tag : null);
         m_textBoxIndex = index;
         if (!OnBeginEdit(item, subItem, tag))
         {
            return;
         }
         string text = cell != null ? cell.Text : subItem.Text;
         GetEditDisplayText(tag, ref text);

         Control editor;
         if (cell != null && cell.TextList.Count > 1)
         {
            ComboBox combo = new ComboBox();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string line in cell.TextList)
            {
               combo.Items.Add(line);
            }
            combo.SelectedIndex = Math.Max(0, Math.Min(cell.MultiLineIndex, combo.Items.Count - 1));
            combo.SelectionChangeCommitted += delegate { EndEdit(true); };
            editor = combo;
         }
         else
         {
            TextBox box = column != null && column.TextBoxType == TextBoxType.Numeric ? new NumericTextBox() : new TextBox();
            box.MaxLength = Math.Max(0, GetEditTextMaxLength(tag));
            box.Text = text;
            box.SelectAll();
            editor = box;
         }
         editor.Font = Font;
         editor.Bounds = CellBounds(item, index);
         editor.KeyDown += OnEditorKeyDown;
         editor.LostFocus += OnEditorLostFocus;
         mEditor = editor;
         mEditItem = item;
         mEditTag = tag;
         Controls.Add(editor);
         editor.Focus();
      }

      /// <summary>Ends an inline edit still open, keeping what was typed.</summary>
      public void FinishPendingInlineEditing()
      {
         EndEdit(true);
      }

      /// <summary>Called before an edit starts; rows styled Disabled cannot be edited.</summary>
      protected virtual void OnBeforeInlineEditHint(object sender, BeforeInlineEditHintEventArgs e)
      {
         ItemInfo info = e.Item.Tag as ItemInfo;
         if (info != null && (info.Style & ItemStyle.Disabled) != 0)
         {
            e.Cancel = true;
         }
      }

      /// <summary>Whether the cell may be edited; by default when its column allows editing.</summary>
      public virtual bool OnBeginEdit(ListViewItem item, ListViewItem.ListViewSubItem subItem, object tag)
      {
         ColumnHeaderEx column = GetColumnHeader(m_textBoxIndex);
         return column == null || column.CanEdit;
      }

      /// <summary>
      /// Called with the typed text; false (or EscapeEdit set) keeps the old text. The base list
      /// accepts every edit.
      /// </summary>
      public virtual bool OnEndEdit(ListViewItem item, string text, object tag)
      {
         return true;
      }

      /// <summary>Whether another row already has name in column index; such an edit is refused in columns that do not AllowDuplicateText.</summary>
      public virtual bool DuplicateText(string name, int index)
      {
         foreach (ListViewItem item in Items)
         {
            if (item != mEditItem && string.Equals(CellText(item, index).Trim(), name, StringComparison.CurrentCultureIgnoreCase))
            {
               return true;
            }
         }
         return false;
      }

      public virtual int GetEditTextMaxLength(object tag)
      {
         return mMaxLengthInlineEditing;
      }

      /// <summary>Turns a cell's shown text into the text to edit; the base list edits it as shown.</summary>
      public virtual void GetEditDisplayText(object tag, ref string text)
      {
      }

      private void OnEditorKeyDown(object sender, KeyEventArgs e)
      {
         if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
         {
            e.Handled = true;
            e.SuppressKeyPress = true;
            EndEdit(e.KeyCode == Keys.Enter);
         }
      }

      private void OnEditorLostFocus(object sender, EventArgs e)
      {
         EndEdit(true);
      }

      private void EndEdit(bool commit)
      {
         if (mEditor == null || mEndingEdit)
         {
            return;
         }
         mEndingEdit = true;
         Control editor = mEditor;
         ListViewItem item = mEditItem;
         int index = m_textBoxIndex;
         mEditor = null;
         try
         {
            string text = editor.Text;
            editor.KeyDown -= OnEditorKeyDown;
            editor.LostFocus -= OnEditorLostFocus;
            Controls.Remove(editor);
            editor.Dispose();
            if (!commit || item.ListView != this || index >= item.SubItems.Count)
            {
               return;
            }
            ColumnHeaderEx column = GetColumnHeader(index);
            if (column != null && !column.AllowDuplicateText && DuplicateText(text, index))
            {
               return;
            }
            mEscapeEdit = false;
            if (OnEndEdit(item, text, mEditTag) && !mEscapeEdit)
            {
               ListViewItem.ListViewSubItem subItem = item.SubItems[index];
               TextObject cell = subItem.Tag as TextObject;
               if (cell != null)
               {
                  int line = cell.TextList.IndexOf(text);
                  if (cell.TextList.Count > 1 && line >= 0)
                  {
                     cell.MultiLineIndex = line;
                  }
                  else
                  {
                     cell.TextList.Clear();
                     cell.TextList.Add(text);
                     cell.MultiLineIndex = 0;
                  }
               }
               subItem.Text = text;
            }
         }
         finally
         {
            mEditItem = null;
            mEditTag = null;
            mEndingEdit = false;
            if (IsHandleCreated && !IsDisposed)
            {
               Focus();
            }
         }
      }

      private Rectangle CellBounds(ListViewItem item, int index)
      {
         Rectangle bounds;
         try
         {
            bounds = index == 0 ? item.GetBounds(ItemBoundsPortion.Label) : item.SubItems[index].Bounds;
         }
         catch (Exception)
         {
            bounds = item.Bounds;
         }
         bounds.Width = Math.Max(bounds.Width, 60);
         return bounds;
      }

      #endregion

      #region Export

      /// <summary>The base list copies its rows, tab-separated, to the clipboard.</summary>
      public virtual void OnExportList()
      {
         int columnCount = 0;
         ArrayList cells = GetExportList(ref columnCount);
         StringBuilder text = new StringBuilder();
         for (int i = 0; i < cells.Count; ++i)
         {
            text.Append(((ExportObject)cells[i]).m_text);
            text.Append((i + 1) % Math.Max(1, columnCount) == 0 ? Environment.NewLine : "\t");
         }
         if (text.Length > 0)
         {
            Clipboard.SetText(text.ToString());
         }
      }

      /// <summary>
      /// The shown columns' headers (columnCount of them, in display order) followed by every row's
      /// cells in the same order. A cell with only an image has empty text and its image index.
      /// </summary>
      public ArrayList GetExportList(ref int columnCount)
      {
         List<ColumnHeader> shown = new List<ColumnHeader>();
         foreach (ColumnHeader column in Columns)
         {
            ColumnHeaderEx columnEx = column as ColumnHeaderEx;
            if (column.Width > 0 && (columnEx == null || !columnEx.Hidden))
            {
               shown.Add(column);
            }
         }
         shown.Sort(delegate(ColumnHeader a, ColumnHeader b) { return a.DisplayIndex.CompareTo(b.DisplayIndex); });

         ArrayList cells = new ArrayList();
         foreach (ColumnHeader column in shown)
         {
            cells.Add(new ExportObject(column.Text, -1, StyleOf(column)));
         }
         columnCount = shown.Count;
         foreach (ListViewItem item in Items)
         {
            foreach (ColumnHeader column in shown)
            {
               string text = CellText(item, column.Index);
               ObjectEx cell = column.Index < item.SubItems.Count ? item.SubItems[column.Index].Tag as ObjectEx : null;
               int image = text.Length == 0 && cell != null ? cell.ImageIndex : -1;
               cells.Add(new ExportObject(text, image, StyleOf(column)));
            }
         }
         return cells;
      }

      private static ColumnStyle StyleOf(ColumnHeader column)
      {
         ColumnHeaderEx columnEx = column as ColumnHeaderEx;
         return columnEx != null ? columnEx.ColumnStyle : ColumnStyle.Text;
      }

      #endregion

      #region Drawing

      protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
      {
         e.DrawDefault = true;
         base.OnDrawColumnHeader(e);
      }

      protected override void OnDrawItem(DrawListViewItemEventArgs e)
      {
         // In details view the cells are drawn one by one in OnDrawSubItem.
         e.DrawDefault = View != View.Details;
         base.OnDrawItem(e);
      }

      /// <summary>Draws a cell: the column image its TextObject names, then its text or link.</summary>
      protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
      {
         base.OnDrawSubItem(e);
         if (e.Item == null || e.SubItem == null)
         {
            return;
         }
         ItemInfo info = e.Item.Tag as ItemInfo;
         bool selected = e.Item.Selected && (Focused || !HideSelection);
         bool disabled = info != null && (info.Style & ItemStyle.Disabled) != 0;
         ColumnHeaderEx column = e.Header as ColumnHeaderEx;
         ObjectEx cell = e.SubItem.Tag as ObjectEx;

         Color back = selected ? SystemColors.Highlight : (e.ColumnIndex == 0 ? e.Item.BackColor : e.SubItem.BackColor);
         using (Brush brush = new SolidBrush(back))
         {
            e.Graphics.FillRectangle(brush, e.Bounds);
         }

         Rectangle bounds = e.Bounds;
         bounds.X += 2;
         bounds.Width -= 2;
         Image image = column != null && cell != null ? column.GetColumnImage(cell.ImageIndex) : null;
         if (image != null)
         {
            int top = bounds.Top + Math.Max(0, (bounds.Height - image.Height) / 2);
            e.Graphics.DrawImage(image, bounds.Left, top, image.Width, Math.Min(image.Height, bounds.Height));
            bounds.X += image.Width + column.ImageOffset;
            bounds.Width -= image.Width + column.ImageOffset;
         }

         Font font = e.ColumnIndex == 0 ? e.Item.Font : e.SubItem.Font;
         Color fore = e.ColumnIndex == 0 ? e.Item.ForeColor : e.SubItem.ForeColor;
         string text = cell != null ? cell.Text : e.SubItem.Text;
         LinkObject link = cell as LinkObject;
         bool underline = false;
         if (link != null && link.IsLink)
         {
            text = link.LinkLabelText;
            fore = link.Disabled ? SystemColors.GrayText : (column != null && !UseDefaultLinkColor ? column.LinkColor : Color.Blue);
            underline = column == null || column.LinkBehavior != LinkBehavior.HoverUnderline || e.SubItem == mHoverSubItem;
         }
         if (disabled)
         {
            fore = SystemColors.GrayText;
         }
         if (selected)
         {
            fore = SystemColors.HighlightText;
         }

         TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix;
         flags |= column != null && column.TextWrap ? TextFormatFlags.WordBreak : TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
         if (column != null && column.IsRightAligned)
         {
            flags |= TextFormatFlags.Right;
         }
         if (underline)
         {
            using (Font linkFont = new Font(font, font.Style | FontStyle.Underline))
            {
               TextDrawing.Draw(e.Graphics, text, linkFont, bounds, fore, flags, mAntiAliasedText);
            }
         }
         else
         {
            TextDrawing.Draw(e.Graphics, text, font, bounds, fore, flags, mAntiAliasedText);
         }
      }

      #endregion

      protected override void OnHandleCreated(EventArgs e)
      {
         base.OnHandleCreated(e);
         CheckHScrollBar();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (mInViewTimer != null)
            {
               mInViewTimer.Dispose();
               mInViewTimer = null;
            }
            if (mCellToolTip != null)
            {
               mCellToolTip.Dispose();
               mCellToolTip = null;
            }
         }
         base.Dispose(disposing);
      }
   }
}
