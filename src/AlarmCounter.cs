using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using VpxClientCommon.Localization;

namespace VpxClientCommon
{
   public class AlarmCounter : System.Windows.Forms.UserControl
   {
      private const int DEFAULT_RIGHT_OFFSET = 8;
      private const int BETWEEN_OFFSET = 4;

      Color DEFAULT_BACKGROUND_COLOR = Color.FromArgb(57, 81, 107);

      private System.Drawing.Image mSingleRedAlarm;
      private System.Drawing.Image mSingleYellowAlarm;

      private int mNumRed;
      public int NumRed { get { return mNumRed; } }

      private int mNumYellow;
      public int NumYellow { get { return mNumYellow; } }

      private Font mFont;

      private System.ComponentModel.Container components = null;

      public AlarmCounter()
      {
         InitializeComponent();
         mSingleRedAlarm = Resource.GetImage("icons/status-red");
         mSingleYellowAlarm = Resource.GetImage("icons/status-yellow");
         mFont = new Font("Tahoma", 8.0f);
      }

      public void UpdateValues(int red, int yellow)
      {
         mNumRed = red;
         mNumYellow = yellow;
         Invalidate();
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if(components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlarmCounter));
         this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
         this.AccessibleName = resources.GetString("$this.AccessibleName");
         this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
         this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
         this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
         this.BackColor = System.Drawing.Color.FromArgb(57, 81, 107);
         this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
         this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
         this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
         this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
         this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
         this.Name = "AlarmCounter";
         this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
         this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      }
      #endregion

      protected override void OnPaint(PaintEventArgs pe)
      {
         // With no alarms of either colour, the control paints nothing.
         if (mNumRed == 0 && mNumYellow == 0)
         {
            return;
         }

         // Yellow is drawn first at the right edge. The width of its bounding box plus
         // BETWEEN_OFFSET becomes red's right offset, so red sits to its left. For example, with
         // Width 60 and yellow's box starting at 40, red's offset is 20 + 4 = 24.
         if (mNumRed > 0 && mNumYellow > 0)
         {
            // red one halfway, yellow second
            Rectangle txtBounds = DrawOneAlarmCounter(pe, mSingleYellowAlarm, mNumYellow, DEFAULT_RIGHT_OFFSET);            
            DrawOneAlarmCounter(pe, mSingleRedAlarm, mNumRed, (txtBounds.Width + BETWEEN_OFFSET));
            return;
         }
      
         // One or the other

         if (mNumRed > 0)
         {
            DrawOneAlarmCounter(pe, mSingleRedAlarm, mNumRed, DEFAULT_RIGHT_OFFSET);
         } else {
            DrawOneAlarmCounter(pe, mSingleYellowAlarm, mNumYellow, DEFAULT_RIGHT_OFFSET);
         }
      }
      
      /// <summary>
      /// Draws the icon near the right edge with the count centred below it. The returned rectangle
      /// runs from the leftmost drawn x to the control's right edge and spans icon height plus text
      /// height.
      /// </summary>
      private Rectangle DrawOneAlarmCounter(PaintEventArgs pe, Image coloredCircle, int numAlarms, int rightHandOffset)
      {
         Color color = Color.White;
         string txt = Convert.ToString(numAlarms);


         StringFormat fmt = new StringFormat();
         fmt.Alignment = StringAlignment.Center;
         fmt.FormatFlags = StringFormatFlags.NoWrap;
      
         // Get the size of the text format. First create a string format object (fmt).
         // Then create a Point and Measure the text size of the Graphics object.
         PointF zero = new PointF (0, 0);
         SizeF txtSize = pe.Graphics.MeasureString(txt, mFont, zero, fmt);

         int cRightX;
         int halfCircle = (int)(coloredCircle.Width / 2.0);      
         int halfText = (int)(txtSize.Width / 2.0);

         // A count wider than the icon is anchored on the text's half-width, so the text is not
         // pushed past the right edge.
         if (txtSize.Width > coloredCircle.Width)
         {
            // text overlaps the circle
            cRightX = this.Width - halfText;
         } else {
            cRightX = this.Width - halfCircle;
         }      
         
         // Example: Width 60, a 16-pixel icon and narrow text give cRightX 52. With offset 8,
         // cLeftX is 52 - 8 - 8 = 36.
         int cLeftX = cRightX - halfCircle - rightHandOffset;      
         Rectangle rect = new Rectangle(cLeftX, 0, coloredCircle.Width, coloredCircle.Height);
         pe.Graphics.DrawImage(coloredCircle, rect);

   
         // By default, the DrawString command will start at the upper left
         // corner of the passed-in Rectangle object. What we now want to do is
         // position that Rectangle object so that its center is in the middle of
         // the circle. Then, we can center the text in the text StringFormat and
         // center the text in that Rectangle. This should place the text so that it's
         // centered on the colored circle.


         // Figure out where to put Text Rectangle
         int tCenterX = cRightX - halfText - rightHandOffset;
      
         // The text starts directly below the icon.
         int tLocationFromTop = coloredCircle.Height;
      
         using( Brush txtBrush = new SolidBrush(color))
         {      
            // The +1 makes up for truncating the float size, so the last glyph is not clipped.
            rect = new Rectangle (tCenterX, tLocationFromTop, (int)txtSize.Width + 1, ((int)txtSize.Height) + 1);
            pe.Graphics.DrawString(txt, mFont, txtBrush, rect, fmt);
         }
      
         int finalLeftX;
         if (tCenterX < cLeftX)
         {
            finalLeftX = tCenterX;
         } else {
            finalLeftX = cLeftX;
         }

         // The width extends to the control's edge, so it also includes the right-hand offset.
         Rectangle boundingRect = new Rectangle (finalLeftX, 0, this.Width - finalLeftX, (int)(coloredCircle.Height + txtSize.Height));
         return boundingRect;
      }
   }
}
