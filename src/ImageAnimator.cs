using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace VpxClientCommon
{
   /// <summary>
   /// Plays frames laid side by side in one bitmap; frame i is read from x = i * FrameWidth. With
   /// FrameWidth 16 and NumFrames 8 the image is at least 128 px wide, and frame 2 starts at x =
   /// 32.
   /// </summary>
   public class ImageAnimator : UserControl
   {
      // Class that aims to play a sequence of images that are embedded in a single
      // bitmap.
      //
      // The components all come from the image. We just supply the sizes needed and
      // control the speed.

      private System.ComponentModel.IContainer components;
      private System.Drawing.Image mImage;
      private System.Drawing.Bitmap mBitmap;
      private int mWidth;
      private int mDitherOffset;
      private System.Windows.Forms.Timer mTimer;
      private int mIteration;            // Iteration counter.
      private int mNumFrames;            // Number of frames in the image.

      public ImageAnimator()
      {
         // This call is required by the Windows Form Designer.
         SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
         InitializeComponent();

         mBitmap = null;
         mWidth = 0;

         // Setup our timer which will move the bitmap around.
         // The default is 1 frame every 200 msec.

         mIteration = 0;

         mTimer.Interval = 200;
         mNumFrames = 0;

         mTimer.Tick += new System.EventHandler(mTimer_Tick);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      }

      // The Image to be used.
      public System.Drawing.Image Image
      {
         get
         {
            return mImage;
         }
         set
         {
            mImage = value;
            // Any new image plays from the first frame, and the cached flattened bitmap is rebuilt
            // on the next paint.
            mIteration = 0;            // Restart at zero.
            mBitmap = null;         // Clear as it is dirty.
         }
      }

      // This routine finds the back color from its parents.
      private Color FindBackColor()
      {
         Control p;
         // Walks up the parent chain to the first non-transparent BackColor, so a transparent GIF
         // blends with what is actually behind it. If every ancestor is transparent,
         // SystemColors.Control is used.
         for (p = this; p != null; p = p.Parent)
         {
            if (p.BackColor != Color.Transparent)
            {
               return p.BackColor;
            }
         }
         return SystemColors.Control;
      }

      // If this is the first time, we make sure that the dithering
      // is correct and that we merge in the back color to fix up a
      // transparent back colored GIF.
      private Bitmap SolidBitmap
      {
         get
         {
            // Built lazily and cached; every setter that affects drawing clears mBitmap so the
            // next paint rebuilds it. The image is shifted right by DitherOffset pixels.
            if (mBitmap == null && Image != null)
            {
               mBitmap = new Bitmap(Image.Width, Image.Height);
               Graphics g = Graphics.FromImage(mBitmap);
               g.Clear(FindBackColor());
               g.DrawImage(Image, mDitherOffset, 0);
               g.Dispose();
            }
            return mBitmap;
         }
      }

      // Starts and Stops the animation.
      public void Start()
      {
         // Calling Start while the timer already runs leaves it as it is.
         if (mTimer.Enabled == false)
         {
            mTimer.Start();
         }
      }
      public void Stop()
      {
         mTimer.Stop();
      }

      // We override the control functions as well.
      protected override void OnLoad(System.EventArgs e)
      {
         base.OnLoad(e);
      }
      protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
      {
         base.OnPaint(e);

         // In the designer only a placeholder pie is drawn; the image is never read.
         if (DesignMode == true)
         {
            // Must be running inside the Designer, so we can't reference the Image
            // at all.
            Rectangle bounds = ClientRectangle;
            if (bounds.Width > 0 && ClientRectangle.Height > 0)
            {
               e.Graphics.FillPie(Brushes.Brown, ClientRectangle, (float)(35), (float)(280));
            
            }
         }
         else
         {
            Bitmap bitmap = SolidBitmap;
            if (bitmap == null)
               return;

            // Frames are drawn only while the timer runs, so a stopped animator shows just its
            // background.
            if (mTimer.Enabled == true)
            {
               // Draw just a slice at the correct location.
               Graphics g = e.Graphics;

               // Copies one FrameWidth-wide slice of the flattened bitmap to the control's
               // top-left corner. With FrameWidth 0 nothing is drawn.
               g.DrawImage(bitmap, new Rectangle(0, 0, mWidth, bitmap.Height),
                  new Rectangle(mIteration * mWidth, 0, mWidth, bitmap.Height),
                  GraphicsUnit.Pixel);
            }
         }
      }

      // Within our class we add properties and stuff to calc the positions.
      public int TimerInterval
      {
         get
         {
            return mTimer.Interval;
         }
         set
         {
            mTimer.Interval = value;
            mBitmap = null;
         }
      }

      // Total number of frames in the image.
      public int NumFrames
      {
         get
         {
            return mNumFrames;
         }
         set
         {
            mNumFrames = value;
            mBitmap = null;
         }
      }

      // Frame Width in pixels.
      public int FrameWidth
      {
         get
         {
            return mWidth;
         }
         set
         {
            mWidth = value;
            mBitmap = null;
         }
      }
      public int DitherOffset
      {
         get
         {
            return mDitherOffset;
         }
         set
         {
            mDitherOffset = value;
            mBitmap = null;
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (mTimer != null)
            {
               // Stopping here means no further Tick reaches this control. The timer belongs to
               // the components container, which disposes it.
               mTimer.Stop();
               mTimer = null;
            }


            if (components != null)
               components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImageAnimator));
         this.mTimer = new System.Windows.Forms.Timer(this.components);
         //
         // $this
         //
         this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
         this.AccessibleName = resources.GetString("$this.AccessibleName");
         this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
         this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
         this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
         this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
         this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
         this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
         this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
         this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
         this.Name = "ImageAnimator";
         this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
         this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      }
      #endregion

      private void mTimer_Tick(object sender, System.EventArgs e)
      {
         // When NumFrames is at least 1, frames cycle 0 .. NumFrames - 1 and then wrap to 0. Each
         // tick repaints the whole control.
         if (mIteration == mNumFrames - 1)
            mIteration = 0;   // Restart.
         else
            mIteration += 1;   // Inc iteration.
         Invalidate();
      }
   }
}
