namespace VpxClientCommon {
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.IO;
   using System.Net;
   using System.Text;

   /// <summary>
   /// This class is an HTML implementation of a FormatedFile: a page with an optional banner and one
   /// table, the headers in its first row. Fields are written as they are given, so callers encode
   /// plain text (HttpUtility.HtmlEncode) and may pass markup made by FontStyle, CenterJustify,
   /// HtmlMeter and HtmlStatusBar. With page breaks, the table is cut every RowsPerPage rows and the
   /// header row is repeated on each page.
   /// </summary>
   public class HtmlFile : FormatedFile {
      /// <summary>
      /// Data rows on one printed page when the file has page breaks.
      /// </summary>
      private const int RowsPerPage = 40;

      private readonly bool mPageBreak;
      private readonly HtmlBanner mBanner;
      private readonly List<string> mHeaders = new List<string>();
      /// <summary>
      /// The header row once all its cells are in, written again after every page break.
      /// </summary>
      private string mHeaderRow;
      private int mRowsOnPage = 0;

      /// <summary>
      /// numCols is the number of cells in each table row. banner may be null, for a page without
      /// one.
      /// </summary>
      public HtmlFile(string fileName, int numCols, bool pageBreak, HtmlBanner banner)
         : base(fileName, numCols) {
         mPageBreak = pageBreak;
         mBanner = banner;
      }

      /// <summary>
      /// Adds a header cell; the headers fill the table's first row.
      /// </summary>
      public override void AddSequentialHeader(string header) {
         mHeaders.Add(header);
         if (mHeaders.Count == mNumCols) {
            StringBuilder row = new StringBuilder("<tr>");
            foreach (string cell in mHeaders) {
               row.Append("<th>").Append(cell).Append("</th>");
            }
            row.Append("</tr>\r\n");
            mHeaderRow = row.ToString();
            mTextOut.Append(mHeaderRow);
            mHeaders.Clear();
         }
      }

      /// <summary>
      /// HTML cells need no padding, so the padding is ignored.
      /// </summary>
      public override void Add(string field, int padding) {
         Add(field);
      }

      /// <summary>
      /// Adds a cell to the current row; the row ends after numCols cells.
      /// </summary>
      public override void Add(string field) {
         if (mLocation == 1) {
            if (mPageBreak && mRowsOnPage == RowsPerPage) {
               // Closes the page's table and starts the next one on a new page, with the headers.
               mTextOut.Append("</table>\r\n");
               mTextOut.Append("<div style=\"page-break-before: always\"></div>\r\n");
               mTextOut.Append("<table>\r\n");
               if (mHeaderRow != null) {
                  mTextOut.Append(mHeaderRow);
               }
               mRowsOnPage = 0;
            }
            mTextOut.Append("<tr>");
         }
         mTextOut.Append("<td>").Append(String.IsNullOrEmpty(field) ? "&nbsp;" : field).Append("</td>");
         if (mLocation >= mNumCols) {
            mTextOut.Append("</tr>\r\n");
            mLocation = 1;
            ++mRowsOnPage;
         } else {
            ++mLocation;
         }
      }

      /// <summary>
      /// The whole page: head, banner and the table with every row added so far.
      /// </summary>
      public override string Text {
         get {
            StringBuilder page = new StringBuilder();
            page.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">\r\n<html>\r\n");
            page.Append("<head>\r\n");
            page.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\r\n");
            page.AppendFormat("<title>{0}</title>\r\n", Encode(Title));
            page.Append("<style type=\"text/css\">\r\n");
            page.Append("body { font-family: Arial, Helvetica, sans-serif; font-size: 10pt; }\r\n");
            page.Append("table { border-collapse: collapse; }\r\n");
            page.Append("th, td { border: 1px solid #a0a0a0; padding: 2px 6px; font-size: 10pt; vertical-align: middle; }\r\n");
            page.Append("th { background-color: #e0e0e0; text-align: left; }\r\n");
            page.Append("</style>\r\n");
            page.Append("</head>\r\n<body>\r\n");
            if (mBanner != null) {
               page.Append(mBanner.ToString()).Append("\r\n");
            }
            page.Append("<table>\r\n");
            page.Append(mTextOut.ToString());
            if (mLocation != 1) {
               // The last row is short of cells.
               page.Append("</tr>\r\n");
            }
            page.Append("</table>\r\n</body>\r\n</html>\r\n");
            return page.ToString();
         }
      }

      /// <summary>
      /// The page title: the banner's text, else the file's name.
      /// </summary>
      private string Title {
         get {
            if (mBanner != null && !String.IsNullOrEmpty(mBanner.Text)) {
               return mBanner.Text;
            }
            return Path.GetFileNameWithoutExtension(mFileName);
         }
      }

      #region Markup helpers

      /// <summary>
      /// Wraps the text in a font tag with the attributes that are not null or empty.
      /// </summary>
      /// <param name="text">markup to wrap</param>
      /// <param name="color">font colour, e.g. "black" or "#008100"</param>
      /// <param name="size">HTML font size, e.g. "-2" or "+1"</param>
      /// <param name="face">font face, e.g. "Arial"</param>
      public static string FontStyle(string text, string color, string size, string face) {
         StringBuilder font = new StringBuilder("<font");
         AppendAttribute(font, "color", color);
         AppendAttribute(font, "size", size);
         AppendAttribute(font, "face", face);
         font.Append('>').Append(text).Append("</font>");
         return font.ToString();
      }

      /// <summary>
      /// Centers the markup in its cell.
      /// </summary>
      public static string CenterJustify(string text) {
         return "<div align=\"center\">" + text + "</div>";
      }

      private static void AppendAttribute(StringBuilder tag, string name, string value) {
         if (!String.IsNullOrEmpty(value)) {
            tag.AppendFormat(" {0}=\"{1}\"", name, Encode(value));
         }
      }

      private static string Encode(string text) {
         return WebUtility.HtmlEncode(text ?? String.Empty);
      }

      #endregion

      #region Nested types

      /// <summary>
      /// A line of text above the table, such as the name of the exported list.
      /// </summary>
      public class HtmlBanner {
         private readonly string mText;
         private readonly string mColor;
         private readonly string mSize;
         private readonly string mAlign;

         /// <summary>
         /// text is plain text; it is encoded when written.
         /// </summary>
         /// <param name="text">banner text</param>
         /// <param name="color">font colour</param>
         /// <param name="size">HTML font size, e.g. "+1"</param>
         /// <param name="align">"left", "center" or "right"</param>
         public HtmlBanner(string text, string color, string size, string align) {
            mText = text;
            mColor = color;
            mSize = size;
            mAlign = align;
         }

         internal string Text {
            get { return mText; }
         }

         public override string ToString() {
            StringBuilder div = new StringBuilder("<div");
            AppendAttribute(div, "align", mAlign);
            div.Append('>');
            div.Append(FontStyle("<b>" + Encode(mText) + "</b>", mColor, mSize, null));
            div.Append("</div>");
            return div.ToString();
         }
      }

      /// <summary>
      /// A horizontal bar filled to the percentage found in its text ("45 %", "12.5 GB (40%)"),
      /// followed by the text.
      /// </summary>
      public class HtmlMeter {
         /// <summary>
         /// Width of the whole bar, in pixels.
         /// </summary>
         private const int BarWidth = 100;
         private readonly string mText;
         private readonly string mColor;
         private readonly bool mShowText;
         private readonly bool mInverse;

         /// <param name="text">the cell's text, already HTML-encoded; its number before the first
         /// '%' gives the fill</param>
         /// <param name="color">colour of the filled part</param>
         /// <param name="showText">writes the text after the bar</param>
         /// <param name="inverse">fills the rest of the bar (100 - the percentage) instead</param>
         public HtmlMeter(string text, string color, bool showText, bool inverse) {
            mText = text ?? String.Empty;
            mColor = color;
            mShowText = showText;
            mInverse = inverse;
         }

         /// <summary>
         /// The percentage in the text, from 0 to 100; 0 if the text holds none.
         /// </summary>
         private double Percent {
            get {
               double percent = ParsePercent(mText);
               return mInverse ? 100.0 - percent : percent;
            }
         }

         public override string ToString() {
            int filled = (int)Math.Round(Percent * BarWidth / 100.0);
            StringBuilder meter = new StringBuilder();
            meter.AppendFormat("<span style=\"display: inline-block; width: {0}px; height: 8px; border: 1px solid #808080; "
                               + "background-color: #ffffff; vertical-align: middle\">", BarWidth);
            if (filled > 0) {
               meter.AppendFormat("<span style=\"display: block; width: {0}px; height: 8px; background-color: {1}\"></span>",
                                  filled, Encode(String.IsNullOrEmpty(mColor) ? "#008100" : mColor));
            }
            meter.Append("</span>");
            if (mShowText) {
               meter.Append("&nbsp;").Append(mText);
            }
            return meter.ToString();
         }

         private static double ParsePercent(string text) {
            int end = text.IndexOf('%');
            if (end < 0) {
               return 0;
            }
            // Steps back over spaces, then over the number written before the sign.
            int stop = end;
            while (stop > 0 && Char.IsWhiteSpace(text[stop - 1])) {
               --stop;
            }
            int start = stop;
            while (start > 0 && (Char.IsDigit(text[start - 1]) || text[start - 1] == '.' || text[start - 1] == ',')) {
               --start;
            }
            double percent;
            string number = text.Substring(start, stop - start).Replace(',', '.');
            if (!Double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out percent)) {
               return 0;
            }
            return Math.Max(0, Math.Min(100, percent));
         }
      }

      /// <summary>
      /// A status shown as a coloured bar and its name. The image index is the one
      /// ListViewData.GetStatusImageIndex gives: 0 red, 1 yellow, 2 green, 3 gray.
      /// </summary>
      public class HtmlStatusBar {
         private static readonly string[] Names = { "Red", "Yellow", "Green", "Gray" };
         private static readonly string[] Colors = { "#cc0000", "#e6b800", "#008100", "#a0a0a0" };
         private readonly int mImageIndex;

         public HtmlStatusBar(int imageIndex) {
            mImageIndex = imageIndex;
         }

         private bool Known {
            get { return mImageIndex >= 0 && mImageIndex < Names.Length; }
         }

         public override string ToString() {
            string color = Known ? Colors[mImageIndex] : Colors[3];
            return String.Format("<span style=\"display: inline-block; width: 40px; height: 8px; border: 1px solid #808080; "
                                 + "background-color: {0}; vertical-align: middle\"></span>&nbsp;{1}",
                                 color, Encode(ToPlainText()));
         }

         /// <summary>
         /// The status name alone, for formats without markup.
         /// </summary>
         public string ToPlainText() {
            return Known ? Names[mImageIndex] : "Unknown";
         }
      }

      #endregion
   }
}
