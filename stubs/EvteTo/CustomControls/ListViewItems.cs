// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): what ListViewEx keeps
// per row, per cell and per column - the row's ItemInfo, the cell's TextObject (image, lines,
// link, tool tip), the extended column header and the column list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   public delegate void LinkLabelClickedEventHandler(object sender, LinkLabelClickedEventArgs e);

   /// <summary>The link cell that was clicked.</summary>
   public class LinkLabelClickedEventArgs : EventArgs
   {
      private readonly LinkObject mLinkObject;

      public LinkLabelClickedEventArgs(LinkObject linkObject)
      {
         mLinkObject = linkObject;
      }

      public LinkObject LinkObject
      {
         get { return mLinkObject; }
      }
   }

   /// <summary>
   /// Data of one list cell, kept in the cell's ListViewSubItem.Tag. ImageIndex picks an image of
   /// the cell's column (ColumnHeaderEx.ColumnImage frames, then AddColumnImage images); -1 draws
   /// none.
   /// </summary>
   public class ObjectEx
   {
      private int mImageIndex = -1;
      private object mTag;
      private ListViewItem mItem;
      private ListViewItem.ListViewSubItem mSubItem;

      public int ImageIndex
      {
         get { return mImageIndex; }
         set { mImageIndex = value; }
      }

      /// <summary>The caller's tag given when the cell was added; it is passed to the edit hooks.</summary>
      public object Tag
      {
         get { return mTag; }
         set { mTag = value; }
      }

      internal ListViewItem.ListViewSubItem SubItem
      {
         get { return mSubItem; }
      }

      internal void Bind(ListViewItem item, ListViewItem.ListViewSubItem subItem)
      {
         mItem = item;
         mSubItem = subItem;
         subItem.Tag = this;
      }

      /// <summary>Text the cell shows; the base cell shows its subitem's text.</summary>
      public virtual string Text
      {
         get { return mSubItem != null ? mSubItem.Text : ""; }
      }

      /// <summary>Brings the subitem text in step with this object and repaints the cell's row.</summary>
      public virtual void Invalidate()
      {
         if (mSubItem != null && mSubItem.Text != Text)
         {
            mSubItem.Text = Text;
         }
         if (mItem != null && mItem.ListView != null && mItem.Index >= 0 && mItem.ListView.IsHandleCreated)
         {
            mItem.ListView.Invalidate(mItem.Bounds);
         }
      }
   }

   /// <summary>A cell that can be drawn and clicked as a link.</summary>
   public class LinkObject : ObjectEx
   {
      private object mLinkData;
      private bool mDisabled;
      private string mLinkLabelText;
      private string mLinkLabelTextEx;

      /// <summary>Raised when the cell's link text is clicked while the link is enabled.</summary>
      public event LinkLabelClickedEventHandler LinkLabelClicked;

      public object LinkData
      {
         get { return mLinkData; }
         set { mLinkData = value; }
      }

      /// <summary>A disabled link is drawn grey and no longer raises LinkLabelClicked.</summary>
      public bool Disabled
      {
         get { return mDisabled; }
         set
         {
            mDisabled = value;
            Invalidate();
         }
      }

      /// <summary>Text drawn as the link; the cell is a link only while this is not empty.</summary>
      public string LinkLabelText
      {
         get { return mLinkLabelText; }
         set { mLinkLabelText = value; }
      }

      /// <summary>Extra text the link carries for its handler.</summary>
      public string LinkLabelTextEx
      {
         get { return mLinkLabelTextEx; }
         set { mLinkLabelTextEx = value; }
      }

      internal bool IsLink
      {
         get { return !string.IsNullOrEmpty(mLinkLabelText); }
      }

      internal void OnLinkLabelClicked(object sender)
      {
         if (!mDisabled && LinkLabelClicked != null)
         {
            LinkLabelClicked(sender, new LinkLabelClickedEventArgs(this));
         }
      }
   }

   /// <summary>
   /// Text cell. TextList holds the cell's lines; MultiLineIndex picks the one shown (a cell with
   /// several lines is edited with a drop-down of them). CustomToolTipText is shown when the mouse
   /// rests on the cell.
   /// </summary>
   public class TextObject : LinkObject
   {
      private readonly List<string> mTextList = new List<string>();
      private int mMultiLineIndex;
      private string mCustomToolTipText;
      private bool mNumeric;

      public List<string> TextList
      {
         get { return mTextList; }
      }

      public int MultiLineIndex
      {
         get { return mMultiLineIndex; }
         set { mMultiLineIndex = value; }
      }

      public string CustomToolTipText
      {
         get { return mCustomToolTipText; }
         set { mCustomToolTipText = value; }
      }

      /// <summary>Numeric cells sort by value rather than by text.</summary>
      internal bool Numeric
      {
         get { return mNumeric; }
         set { mNumeric = value; }
      }

      public override string Text
      {
         get
         {
            if (mMultiLineIndex >= 0 && mMultiLineIndex < mTextList.Count)
            {
               return mTextList[mMultiLineIndex] ?? "";
            }
            return base.Text;
         }
      }
   }

   /// <summary>Row data kept in ListViewItem.Tag: the caller's tag, the row style and whether the row is in view.</summary>
   public class ItemInfo
   {
      private object mTag;
      private bool mInView;
      private ItemStyle mStyle = ItemStyle.Normal;

      public ItemInfo()
      {
      }

      public ItemInfo(object tag)
      {
         mTag = tag;
      }

      public object Tag
      {
         get { return mTag; }
         set { mTag = value; }
      }

      /// <summary>Whether the row has been reported as being in the visible area (show-in-view lists).</summary>
      public bool InView
      {
         get { return mInView; }
         set { mInView = value; }
      }

      public ItemStyle Style
      {
         get { return mStyle; }
         set { mStyle = value; }
      }
   }

   /// <summary>
   /// One exported cell (ListViewEx.GetExportList): its text, or for an image-only cell the
   /// image index (else -1), and its column's style.
   /// </summary>
   public class ExportObject
   {
      public string m_text;
      public int m_imageIndex;
      public ColumnStyle m_columnStyle;

      public ExportObject(string text, int imageIndex, ColumnStyle columnStyle)
      {
         m_text = text;
         m_imageIndex = imageIndex;
         m_columnStyle = columnStyle;
      }
   }

   /// <summary>
   /// Column header with the library's per-column settings. Hidden columns stay in the list with
   /// width 0, so subitem indexes keep matching column indexes.
   /// </summary>
   public class ColumnHeaderEx : ColumnHeader
   {
      private bool mHidden;
      private int mSavedWidth;
      private int mWidthEx;
      private ColumnStyle mColumnStyle = ColumnStyle.Text;
      private Bitmap mColumnImage;
      private int mColumnImageCount = 1;
      private readonly List<Image> mAddedImages = new List<Image>();
      private Image[] mFrames;
      private bool mCanShowHide = true;
      private bool mCanSort = true;
      private bool mCanResize = true;
      private bool mAllowDuplicateText = true;
      private int mImageOffset = 4;
      private Color mLinkColor = Color.Blue;

      public bool AllowDuplicateText { get { return mAllowDuplicateText; } set { mAllowDuplicateText = value; } }
      public bool AntiAliasedText { get; set; }
      public bool CanCollapseExpand { get; set; }
      public bool CanDisposeFont { get; set; }
      public bool CanDrag { get; set; }
      public bool CanEdit { get; set; }
      public bool CanEditMultiSelect { get; set; }
      /// <summary>When false the user cannot drag the column's width.</summary>
      public bool CanResize { get { return mCanResize; } set { mCanResize = value; } }
      /// <summary>Whether the column is offered in the show/hide and filter menus.</summary>
      public bool CanShowHide { get { return mCanShowHide; } set { mCanShowHide = value; } }
      /// <summary>Whether clicking the header sorts by the column.</summary>
      public bool CanSort { get { return mCanSort; } set { mCanSort = value; } }
      public Bitmap CheckBoxImage { get; set; }
      public int CheckBoxImageCount { get; set; }
      public CheckBoxState CheckBoxState { get; set; }
      public Color CheckBoxTransparentColor { get; set; }
      public Bitmap CollapseExpandImage { get; set; }
      public int CollapseExpandImageCount { get; set; }
      public Color CollapseExpandTransparentColor { get; set; }
      public HeaderDrawStyle ColumnDrawStyle { get; set; }
      public int ColumnImageCountEx { get; set; }
      public Bitmap ColumnImageEx { get; set; }
      /// <summary>A column added for a custom field of the server.</summary>
      public bool Custom { get; set; }
      public bool Disabled { get; set; }
      public bool HasCheckBox { get; set; }
      public bool HasMultiLineText { get; set; }
      public bool HasRadioButton { get; set; }
      public int HdrColumnImageCount { get; set; }
      public int HdrImageIndex { get; set; }
      public Bitmap HeaderImage { get; set; }
      /// <summary>Gap in pixels between a cell's image and its text.</summary>
      public int ImageOffset { get { return mImageOffset; } set { mImageOffset = value; } }
      public bool IntegralHeight { get; set; }
      public LinkBehavior LinkBehavior { get; set; }
      public Color LinkColor { get { return mLinkColor; } set { mLinkColor = value; } }
      /// <summary>Whether the column's cells are drawn as links.</summary>
      public bool LinkLabel { get; set; }
      public Bitmap RadioButtonImage { get; set; }
      public int RadioButtonImageCount { get; set; }
      public Color RadioButtonTransparentColor { get; set; }
      public bool Selected { get; set; }
      /// <summary>Sort direction of the column; ListViewEx keeps it for the sorted column.</summary>
      public SortOrder SortOrder { get; set; }
      public object TagEx { get; set; }
      /// <summary>Inline editor of the column; NoTextbox makes it read-only.</summary>
      public TextBoxType TextBoxType { get; set; }
      public string TextEx { get; set; }
      /// <summary>Cells of the column wrap their text onto several lines.</summary>
      public bool TextWrap { get; set; }
      public string ToolTip { get; set; }
      public Color TransparentColor { get; set; }
      public bool ValidateValue { get; set; }

      /// <summary>The column's preferred width, kept apart from its current Width.</summary>
      public int WidthEx
      {
         get { return mWidthEx; }
         set { mWidthEx = value; }
      }

      /// <summary>Hiding keeps the column with width 0 and remembers the width to show it again.</summary>
      public bool Hidden
      {
         get { return mHidden; }
         set
         {
            if (value == mHidden)
            {
               return;
            }
            mHidden = value;
            if (value)
            {
               mSavedWidth = Width;
               Width = 0;
            }
            else
            {
               Width = mSavedWidth > 0 ? mSavedWidth : (mWidthEx > 0 ? mWidthEx : 80);
            }
         }
      }

      /// <summary>Content of the column: sets the alignment, the sort comparison and the export style.</summary>
      public ColumnStyle ColumnStyle
      {
         get { return mColumnStyle; }
         set
         {
            mColumnStyle = value;
            TextAlign = IsRightAligned ? HorizontalAlignment.Right : HorizontalAlignment.Left;
         }
      }

      internal bool IsRightAligned
      {
         get
         {
            const ColumnStyle right = ColumnStyle.RightText | ColumnStyle.AlignRight | ColumnStyle.Numeric | ColumnStyle.Storage;
            return (mColumnStyle & right) != 0 && (mColumnStyle & ColumnStyle.TextLeft) == 0;
         }
      }

      /// <summary>A strip of ColumnImageCount equal frames, side by side, that cells pick by ImageIndex.</summary>
      public Bitmap ColumnImage
      {
         get { return mColumnImage; }
         set
         {
            mColumnImage = value;
            mFrames = null;
         }
      }

      public int ColumnImageCount
      {
         get { return mColumnImageCount; }
         set
         {
            mColumnImageCount = value;
            mFrames = null;
         }
      }

      /// <summary>Adds an image after the ColumnImage frames; its index is the next free one.</summary>
      public void AddColumnImage(Image image)
      {
         mAddedImages.Add(image);
      }

      /// <summary>The image a cell of this column shows for imageIndex, or null.</summary>
      internal Image GetColumnImage(int imageIndex)
      {
         if (imageIndex < 0)
         {
            return null;
         }
         if (mFrames == null)
         {
            mFrames = SplitFrames(mColumnImage, mColumnImageCount);
         }
         if (imageIndex < mFrames.Length)
         {
            return mFrames[imageIndex];
         }
         imageIndex -= mFrames.Length;
         return imageIndex < mAddedImages.Count ? mAddedImages[imageIndex] : null;
      }

      private static Image[] SplitFrames(Bitmap strip, int count)
      {
         if (strip == null || count < 1)
         {
            return new Image[0];
         }
         int width = strip.Width / count;
         Image[] frames = new Image[count];
         for (int i = 0; i < count; ++i)
         {
            frames[i] = strip.Clone(new Rectangle(i * width, 0, Math.Max(1, width), strip.Height), strip.PixelFormat);
         }
         return frames;
      }
   }

   /// <summary>An ordered list of extended column headers (a list's ColumnsEx, a filter's columns).</summary>
   public class ColumnHeaderCollection : IEnumerable<ColumnHeaderEx>
   {
      private readonly List<ColumnHeaderEx> mItems = new List<ColumnHeaderEx>();

      public int Count
      {
         get { return mItems.Count; }
      }

      public ColumnHeaderEx this[int index]
      {
         get { return mItems[index]; }
      }

      public int Add(ColumnHeaderEx column)
      {
         mItems.Add(column);
         return mItems.Count - 1;
      }

      public bool Remove(ColumnHeaderEx column)
      {
         return mItems.Remove(column);
      }

      public void RemoveAt(int index)
      {
         mItems.RemoveAt(index);
      }

      public void Clear()
      {
         mItems.Clear();
      }

      public IEnumerator<ColumnHeaderEx> GetEnumerator()
      {
         return mItems.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
