namespace VpxClientCommon {
   using System.IO;
   using System.Text;

   /// <summary>
   /// A file of rows and columns that is built field by field in memory and written at once. Each
   /// format (CSV, HTML, Excel, XML) decides how a field is written.
   /// </summary>
   public abstract class FormatedFile {
      protected readonly string mFileName;
      protected readonly int mNumCols;
      protected readonly StringBuilder mTextOut = new StringBuilder();
      /// <summary>
      /// The 1-based column the next field goes to.
      /// </summary>
      protected int mLocation = 1;

      protected FormatedFile(string fileName, int numCols) {
         mFileName = fileName;
         mNumCols = numCols;
      }

      public abstract void Add(string field);

      public abstract void Add(string field, int padding);

      /// <summary>
      /// Adds a column header; formats with no header row of their own write it as a field.
      /// </summary>
      public virtual void AddSequentialHeader(string header) {
         Add(header);
      }

      /// <summary>
      /// The whole text of the file as it is written.
      /// </summary>
      public virtual string Text {
         get { return mTextOut.ToString(); }
      }

      public void SaveFile() {
         File.WriteAllText(mFileName, Text, Encoding.UTF8);
      }
   }
}
