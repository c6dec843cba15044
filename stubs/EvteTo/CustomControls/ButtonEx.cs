// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): ButtonEx, the flat
// image-and-text button of toolbars, filter bars and tab rows, and ButtonExCollection. A button
// draws itself from its state (image frame, colours, border, drop-down arrow, tab outline), sizes
// itself to its content (SetTextOptions), and tells its view whether a click hit the drop-down
// part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   public class ButtonEx : Button
   {
      private ButtonState mState = ButtonState.Normal;
      private ButtonStyle mStyle = ButtonStyle.Normal;
      private ButtonRgnStyle mRgnStyle = ButtonRgnStyle.None;
      private ButtonTextOptions mButtonTextOptions = ButtonTextOptions.None;
      private Bitmap mBackgroundImageEx;
      private Bitmap mDownArrowImage;
      private int mImageCount = 1;
      private Color mTransparentColor = Color.Empty;
      private Image[] mFrames;
      private Color mBorderColor = SystemColors.ControlDark;
      private Color mDownStateColor = SystemColors.Control;
      private Color mNormalStateColor = SystemColors.ControlDark;
      private Color mTextDisableStateColor = SystemColors.GrayText;
      private Color mTextDownStateColor = SystemColors.ControlText;
      private Color mTextOverStateColor = SystemColors.ControlText;
      private bool mHasBorder;
      private bool mHasRaisedBorder;
      private bool mHasSeparator;
      private bool mHasText = true;
      private bool mTabStyleButton;
      private int mGapBorder = 4;
      private int mDXRgn;
      private string mTooltip;
      private ToolTip mToolTip;
      private bool mMouseOver;
      private bool mMouseDownSeen;
      private bool mDropDownHit;
      private readonly List<ViewIDObject> mViewIDs = new List<ViewIDObject>();

      public ButtonEx()
      {
         SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                  ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
      }

      #region Settings kept as given

      /// <summary>Default-button look for dialogs; kept for the designer.</summary>
      public bool AcceptButton { get; set; }
      public bool AntiAliasedText { get; set; }
      /// <summary>The view lays the button out with its other buttons (ViewEx.DoAutoArrangeButtons).</summary>
      public bool AutoArrange { get; set; }
      /// <summary>Extra gap after the button when the view arranges its buttons.</summary>
      public int GapEx { get; set; }
      public int GapParent { get; set; }
      /// <summary>Buttons of one non-zero group are exclusive: the view keeps one of them Down.</summary>
      public int GroupID { get; set; }
      /// <summary>Command or tab name of the button.</summary>
      public string ID { get; set; }
      /// <summary>Resource name the button's image came from, so toolbars can reuse the button.</summary>
      public string ImageResid { get; set; }
      public long StyleEx { get; set; }
      public bool TextOnRight { get; set; }
      public bool UseAlphaOnMouseOver { get; set; }
      /// <summary>With a drop-down, a click anywhere on the button (not only on the arrow) opens it.</summary>
      public bool DropDownHitTestAll { get; set; }

      #endregion

      /// <summary>The views the button shows; a tab button has one.</summary>
      public List<ViewIDObject> ViewIDs
      {
         get { return mViewIDs; }
      }

      /// <summary>The button's look; the disabled states also disable the control.</summary>
      public ButtonState State
      {
         get { return mState; }
         set
         {
            mState = value;
            Enabled = value != ButtonState.Disabled && value != ButtonState.NoFocusDisabled;
            Invalidate();
         }
      }

      public ButtonStyle Style
      {
         get { return mStyle; }
         set
         {
            mStyle = value;
            Invalidate();
         }
      }

      public ButtonRgnStyle RgnStyle
      {
         get { return mRgnStyle; }
         set
         {
            mRgnStyle = value;
            UpdateRegion();
         }
      }

      /// <summary>Width in pixels of each slanted side of a Trapezoid outline.</summary>
      public int DXRgn
      {
         get { return mDXRgn; }
         set
         {
            mDXRgn = value;
            UpdateRegion();
         }
      }

      public ButtonTextOptions ButtonTextOptions
      {
         get { return mButtonTextOptions; }
         set { mButtonTextOptions = value; }
      }

      /// <summary>A strip of ImageCount frames side by side: normal, hot, pressed, disabled.</summary>
      public Bitmap BackgroundImageEx
      {
         get { return mBackgroundImageEx; }
         set
         {
            mBackgroundImageEx = value;
            mFrames = null;
            Invalidate();
         }
      }

      public int ImageCount
      {
         get { return mImageCount; }
         set
         {
            mImageCount = value;
            mFrames = null;
            Invalidate();
         }
      }

      /// <summary>Colour of the image strip drawn as transparent.</summary>
      public Color TransparentColor
      {
         get { return mTransparentColor; }
         set
         {
            mTransparentColor = value;
            mFrames = null;
            Invalidate();
         }
      }

      /// <summary>Arrow drawn on the right; clicking it raises the view's OnDropDownButton.</summary>
      public Bitmap DownArrowImage
      {
         get { return mDownArrowImage; }
         set
         {
            mDownArrowImage = value;
            Invalidate();
         }
      }

      public Color BorderColor { get { return mBorderColor; } set { mBorderColor = value; Invalidate(); } }
      /// <summary>Fill of the button while Down.</summary>
      public Color DownStateColor { get { return mDownStateColor; } set { mDownStateColor = value; Invalidate(); } }
      /// <summary>Fill of a tab button while not Down.</summary>
      public Color NormalStateColor { get { return mNormalStateColor; } set { mNormalStateColor = value; Invalidate(); } }
      public Color TextDisableStateColor { get { return mTextDisableStateColor; } set { mTextDisableStateColor = value; Invalidate(); } }
      public Color TextDownStateColor { get { return mTextDownStateColor; } set { mTextDownStateColor = value; Invalidate(); } }
      public Color TextOverStateColor { get { return mTextOverStateColor; } set { mTextOverStateColor = value; Invalidate(); } }
      public bool HasBorder { get { return mHasBorder; } set { mHasBorder = value; Invalidate(); } }
      public bool HasRaisedBorder { get { return mHasRaisedBorder; } set { mHasRaisedBorder = value; Invalidate(); } }
      /// <summary>A vertical line after the button, separating it from the next one.</summary>
      public bool HasSeparator { get { return mHasSeparator; } set { mHasSeparator = value; Invalidate(); } }
      /// <summary>Whether the text is drawn (and counted by SetTextOptions).</summary>
      public bool HasText { get { return mHasText; } set { mHasText = value; Invalidate(); } }
      /// <summary>Drawn as a tab: NormalStateColor fill, DownStateColor when selected.</summary>
      public bool TabStyleButton { get { return mTabStyleButton; } set { mTabStyleButton = value; Invalidate(); } }
      /// <summary>Space between the border and the content, and between image and text.</summary>
      public int GapBorder { get { return mGapBorder; } set { mGapBorder = value; Invalidate(); } }

      public string Tooltip
      {
         get { return mTooltip; }
         set
         {
            mTooltip = value;
            if (mToolTip == null)
            {
               mToolTip = new ToolTip();
            }
            mToolTip.SetToolTip(this, value);
         }
      }

      /// <summary>Whether the click being raised hit the drop-down part of the button.</summary>
      internal bool IsDropDownHit
      {
         get { return mDropDownHit; }
      }

      private bool HasDropDown
      {
         get { return mDownArrowImage != null || mStyle == ButtonStyle.DownArrow; }
      }

      private int ArrowWidth
      {
         get { return mDownArrowImage != null ? mDownArrowImage.Width : (mStyle == ButtonStyle.DownArrow ? 8 : 0); }
      }

      /// <summary>Sizes the button to its image frame, text and arrow, with GapBorder around and between them.</summary>
      public void SetTextOptions()
      {
         Image frame = Frame(0);
         Size text = mHasText && !string.IsNullOrEmpty(Text) ? TextRenderer.MeasureText(Text, Font) : Size.Empty;
         int width = mGapBorder;
         if (frame != null)
         {
            width += frame.Width + (text.Width > 0 ? mGapBorder : 0);
         }
         width += text.Width + mGapBorder;
         if (HasDropDown)
         {
            width += ArrowWidth + mGapBorder;
         }
         if (mRgnStyle == ButtonRgnStyle.Trapezoid)
         {
            width += 2 * mDXRgn;
         }
         if (mHasSeparator)
         {
            width += 2;
         }
         int height = Math.Max(frame != null ? frame.Height : 0, text.Height) + 2 * mGapBorder;
         Size = new Size(width, Math.Max(height, 2 * mGapBorder + 8));
      }

      private Image Frame(int index)
      {
         if (mBackgroundImageEx == null)
         {
            return null;
         }
         if (mFrames == null)
         {
            int count = Math.Max(1, mImageCount);
            int width = Math.Max(1, mBackgroundImageEx.Width / count);
            mFrames = new Image[count];
            for (int i = 0; i < count; ++i)
            {
               Bitmap frame = mBackgroundImageEx.Clone(new Rectangle(i * width, 0, width, mBackgroundImageEx.Height), mBackgroundImageEx.PixelFormat);
               if (!mTransparentColor.IsEmpty)
               {
                  frame.MakeTransparent(mTransparentColor);
               }
               mFrames[i] = frame;
            }
         }
         return mFrames[Math.Min(index, mFrames.Length - 1)];
      }

      private void UpdateRegion()
      {
         if (mRgnStyle != ButtonRgnStyle.Trapezoid || Width <= 2 * mDXRgn)
         {
            Region = null;
            return;
         }
         using (GraphicsPath path = new GraphicsPath())
         {
            path.AddPolygon(new[] {
               new Point(0, Height), new Point(mDXRgn, 0), new Point(Width - mDXRgn, 0), new Point(Width, Height) });
            Region = new Region(path);
         }
      }

      protected override void OnSizeChanged(EventArgs e)
      {
         base.OnSizeChanged(e);
         UpdateRegion();
      }

      protected override void OnMouseEnter(EventArgs e)
      {
         mMouseOver = true;
         Invalidate();
         base.OnMouseEnter(e);
      }

      protected override void OnMouseLeave(EventArgs e)
      {
         mMouseOver = false;
         Invalidate();
         base.OnMouseLeave(e);
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
         mMouseDownSeen = true;
         mDropDownHit = HasDropDown && (DropDownHitTestAll || e.X >= Width - ArrowWidth - 2 * mGapBorder);
         base.OnMouseDown(e);
      }

      protected override void OnClick(EventArgs e)
      {
         // A click from the keyboard (or PerformClick) has no position: it opens the drop-down
         // only when the whole button is the drop-down.
         if (!mMouseDownSeen)
         {
            mDropDownHit = HasDropDown && DropDownHitTestAll;
         }
         try
         {
            base.OnClick(e);
         }
         finally
         {
            mMouseDownSeen = false;
            mDropDownHit = false;
         }
      }

      protected override void OnEnabledChanged(EventArgs e)
      {
         base.OnEnabledChanged(e);
         Invalidate();
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         Graphics g = e.Graphics;
         Rectangle bounds = ClientRectangle;
         bool down = mState == ButtonState.Down;
         bool over = (mMouseOver || mState == ButtonState.Over) && Enabled;
         g.Clear(BackColor);

         Color fill = down ? mDownStateColor : (mTabStyleButton ? mNormalStateColor : BackColor);
         if (over && !down && !mTabStyleButton)
         {
            fill = ControlPaint.Light(fill);
         }
         using (Brush brush = new SolidBrush(fill))
         {
            g.FillRectangle(brush, bounds);
         }
         Rectangle frame = new Rectangle(0, 0, Width - 1, Height - 1);
         if (mHasBorder && mHasRaisedBorder && !down)
         {
            ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.Raised);
         }
         else if (mHasBorder || ((over || down) && !mTabStyleButton))
         {
            using (Pen pen = new Pen(mBorderColor.IsEmpty ? SystemColors.ControlDark : mBorderColor))
            {
               g.DrawRectangle(pen, frame);
            }
         }

         int x = mGapBorder + (mRgnStyle == ButtonRgnStyle.Trapezoid ? mDXRgn : 0);
         int frameIndex = !Enabled ? 3 : (down ? 2 : (over ? 1 : 0));
         Image image = Frame(frameIndex);
         if (image != null)
         {
            g.DrawImage(image, x, (Height - image.Height) / 2, image.Width, image.Height);
            x += image.Width + mGapBorder;
         }
         int right = Width - mGapBorder - (mHasSeparator ? 2 : 0) - (mRgnStyle == ButtonRgnStyle.Trapezoid ? mDXRgn : 0);
         if (HasDropDown)
         {
            int arrowLeft = right - ArrowWidth;
            if (mDownArrowImage != null)
            {
               g.DrawImage(mDownArrowImage, arrowLeft, (Height - mDownArrowImage.Height) / 2, mDownArrowImage.Width, mDownArrowImage.Height);
            }
            else
            {
               int middle = Height / 2;
               g.FillPolygon(SystemBrushes.ControlText, new[] {
                  new Point(arrowLeft, middle - 2), new Point(arrowLeft + 7, middle - 2), new Point(arrowLeft + 3, middle + 2) });
            }
            right = arrowLeft - mGapBorder;
         }
         if (mHasText && !string.IsNullOrEmpty(Text))
         {
            Color textColor = !Enabled ? mTextDisableStateColor : (down ? mTextDownStateColor : (over ? mTextOverStateColor : ForeColor));
            if (textColor.IsEmpty)
            {
               textColor = ForeColor;
            }
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
            flags |= image == null && (mButtonTextOptions & ButtonTextOptions.Left) == 0 ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left;
            TextDrawing.Draw(g, Text, Font, new Rectangle(x, 0, Math.Max(0, right - x), Height), textColor, flags, AntiAliasedText);
         }
         if (mHasSeparator)
         {
            g.DrawLine(SystemPens.ControlDark, Width - 1, 2, Width - 1, Height - 3);
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && mToolTip != null)
         {
            mToolTip.Dispose();
            mToolTip = null;
         }
         base.Dispose(disposing);
      }
   }

   /// <summary>
   /// An ordered list of buttons. A view's Buttons list hooks the buttons added to it, so their
   /// clicks reach the view; adding a button that is already in the list does nothing.
   /// </summary>
   public class ButtonExCollection : IEnumerable<ButtonEx>
   {
      private readonly List<ButtonEx> mItems = new List<ButtonEx>();
      private readonly ViewEx mOwner;

      public ButtonExCollection()
      {
      }

      internal ButtonExCollection(ViewEx owner)
      {
         mOwner = owner;
      }

      public int Count
      {
         get { return mItems.Count; }
      }

      public ButtonEx this[int index]
      {
         get { return mItems[index]; }
      }

      public void Add(ButtonEx button)
      {
         Insert(mItems.Count, button);
      }

      public void Insert(int index, ButtonEx button)
      {
         if (button == null || mItems.Contains(button))
         {
            return;
         }
         mItems.Insert(Math.Max(0, Math.Min(index, mItems.Count)), button);
         if (mOwner != null)
         {
            mOwner.OnButtonRegistered(button);
         }
      }

      public bool Remove(ButtonEx button)
      {
         bool removed = mItems.Remove(button);
         if (removed && mOwner != null)
         {
            mOwner.OnButtonUnregistered(button);
         }
         return removed;
      }

      public void RemoveAt(int index)
      {
         Remove(mItems[index]);
      }

      public bool Contains(ButtonEx button)
      {
         return mItems.Contains(button);
      }

      public int IndexOf(ButtonEx button)
      {
         return mItems.IndexOf(button);
      }

      public IEnumerator<ButtonEx> GetEnumerator()
      {
         return mItems.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
