namespace VpxClientCommon {
   /// <summary>
   /// This class is an Excel implementation of a FormatedFile. Excel opens an HTML table saved as
   /// .xls as a worksheet, and the export writes the Excel file like an HTML one (encoded cells,
   /// "&amp;nbsp;" for empty ones, the status as markup), so the file is an HTML table without a
   /// banner: the headers in the first row, then one row a list item.
   /// </summary>
   public class ExcelFile : HtmlFile {
      /// <summary>
      /// numCols is the number of cells in each row; with pageBreak the rows are cut into printed
      /// pages, each with the header row.
      /// </summary>
      public ExcelFile(string fileName, int numCols, bool pageBreak)
         : base(fileName, numCols, pageBreak, null) {
      }
   }
}
