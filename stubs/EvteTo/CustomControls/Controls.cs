// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): the small controls
// (label, menus, numeric text box, tool tip), the error-dialog hook and the value formatting.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>Label that can draw its text anti-aliased.</summary>
   public class LabelEx : Label
   {
      private bool mAntiAliasedText;

      public bool AntiAliasedText
      {
         get { return mAntiAliasedText; }
         set
         {
            mAntiAliasedText = value;
            // GDI+ text (compatible rendering) is the one that follows the anti-alias hint.
            UseCompatibleTextRendering = value;
            Invalidate();
         }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         if (mAntiAliasedText)
         {
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
         }
         base.OnPaint(e);
      }
   }

   /// <summary>Context menu of the library's controls.</summary>
   public class ContextMenuStripEx : ContextMenuStrip
   {
   }

   /// <summary>Menu item that carries a numeric id (a column index, a command number).</summary>
   public class ToolStripMenuItemEx : ToolStripMenuItem
   {
      private int mId;

      public ToolStripMenuItemEx()
      {
      }

      public ToolStripMenuItemEx(string text, EventHandler onClick)
         : base(text, null, onClick)
      {
      }

      public ToolStripMenuItemEx(string text, Image image, EventHandler onClick, int id)
         : base(text, image, onClick)
      {
         mId = id;
      }

      public int Id
      {
         get { return mId; }
         set { mId = value; }
      }
   }

   /// <summary>
   /// Text box for whole numbers: only digits (and a leading minus when Min is negative) can be
   /// typed, and on leaving the box the number is clamped to Min..Max. A blank box shows Default
   /// unless DontShowDefaultIfBlankText is set.
   /// </summary>
   public class NumericTextBox : TextBox
   {
      private int mDefault;
      private int mMin = int.MinValue;
      private int mMax = int.MaxValue;
      private bool mDontShowDefaultIfBlankText;

      public int Default
      {
         get { return mDefault; }
         set { mDefault = value; }
      }

      public int Min
      {
         get { return mMin; }
         set { mMin = value; }
      }

      public int Max
      {
         get { return mMax; }
         set { mMax = value; }
      }

      public bool DontShowDefaultIfBlankText
      {
         get { return mDontShowDefaultIfBlankText; }
         set { mDontShowDefaultIfBlankText = value; }
      }

      /// <summary>The number shown; a blank or unreadable box reads as Default.</summary>
      public int Value
      {
         get
         {
            int value;
            return int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value) ? value : mDefault;
         }
         set { Text = value.ToString(CultureInfo.CurrentCulture); }
      }

      protected override void OnKeyPress(KeyPressEventArgs e)
      {
         bool minus = e.KeyChar == '-' && mMin < 0 && SelectionStart == 0 && !Text.Contains("-");
         if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !minus)
         {
            e.Handled = true;
         }
         base.OnKeyPress(e);
      }

      protected override void OnLeave(EventArgs e)
      {
         if (Text.Trim().Length == 0)
         {
            if (!mDontShowDefaultIfBlankText)
            {
               Value = mDefault;
            }
         }
         else
         {
            long value;
            if (long.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
            {
               Value = (int)Math.Max(mMin, Math.Min(mMax, value));
            }
            else
            {
               Value = mDefault;
            }
         }
         base.OnLeave(e);
      }
   }

   /// <summary>Tool tip component of the library's forms.</summary>
   public class ToolTipEx : ToolTip
   {
      public ToolTipEx(IContainer container)
         : base(container)
      {
      }
   }

   /// <summary>
   /// Where the library's controls report errors: the client installs its error dialog with
   /// SetErrorEventHandler (FormDefaults.InitCustomControlHandlers); until then a message box is
   /// shown.
   /// </summary>
   public static class DialogDelegate
   {
      private static Action<string, string, MessageBoxIcon> sErrorHandler;

      public static void SetErrorEventHandler(Action<string, string, MessageBoxIcon> handler)
      {
         sErrorHandler = handler;
      }

      public static void ShowError(string message, string caption, MessageBoxIcon icon)
      {
         if (sErrorHandler != null)
         {
            sErrorHandler(message, caption, icon);
         }
         else
         {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, icon);
         }
      }
   }

   /// <summary>Display formatting of sizes and dates in list cells.</summary>
   public static class Format
   {
      /// <summary>
      /// value is in unitsIn ("k", "m", "g", "t", or null for plain units) and each step is kb
      /// (1024 or 1000). The result uses unitsOut when given, or else the largest unit the value
      /// reaches, followed by unitsBase: Storage(2048, 2, "m", null, "B", 1024) gives "2.00 GB",
      /// Storage(512, 0, null, null, "B", 1024) gives "512 B".
      /// </summary>
      public static string Storage(float value, int precision, string unitsIn, string unitsOut, string unitsBase, long kb)
      {
         double amount = value;
         string[] prefixes = { "", "k", "m", "g", "t" };
         int inIndex = Math.Max(0, Array.IndexOf(prefixes, unitsIn));
         amount *= Math.Pow(kb, inIndex);

         int outIndex = Array.IndexOf(prefixes, unitsOut);
         if (outIndex < 1)
         {
            outIndex = 0;
            while (outIndex < prefixes.Length - 1 && Math.Abs(amount) >= Math.Pow(kb, outIndex + 1))
            {
               outIndex++;
            }
         }
         amount /= Math.Pow(kb, outIndex);
         string unit = prefixes[outIndex].ToUpperInvariant() + (unitsBase ?? "");
         return amount.ToString("F" + precision, CultureInfo.CurrentCulture) + " " + unit;
      }

      /// <summary>A date and time in the user's short format.</summary>
      public static string Date(DateTime value)
      {
         return value.ToString("g", CultureInfo.CurrentCulture);
      }
   }

   /// <summary>Text drawing shared by the owner-drawn controls.</summary>
   internal static class TextDrawing
   {
      public static void Draw(Graphics g, string text, Font font, Rectangle bounds, Color color,
                              TextFormatFlags flags, bool antiAliased)
      {
         if (!antiAliased)
         {
            TextRenderer.DrawText(g, text, font, bounds, color, flags);
            return;
         }
         using (StringFormat format = new StringFormat())
         using (Brush brush = new SolidBrush(color))
         {
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = (flags & TextFormatFlags.Right) != 0 ? StringAlignment.Far : StringAlignment.Near;
            format.Trimming = StringTrimming.EllipsisCharacter;
            if ((flags & TextFormatFlags.WordBreak) == 0)
            {
               format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            TextRenderingHint saved = g.TextRenderingHint;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            g.DrawString(text, font, brush, bounds, format);
            g.TextRenderingHint = saved;
         }
      }
   }
}
