namespace VpxClientCommon {
   using System;

   /// <summary>
   /// This class is a CSV implementation of a FormatedFile.
   /// </summary>
   public class CsvFile : FormatedFile {
      /// <summary>
      /// numCols is the number of fields written on each output line.
      /// </summary>
      public CsvFile(string fileName, 
                     int numCols) : base(fileName, numCols) {
      }
     /// <summary>
     /// We aren't padding the end of the field, as CSV columns are delimited ',', so just call the 
     /// other Add method.
     /// </summary>
     /// <param name="field">text to be written to file</param>
     /// <param name="padding">padding value to be ignored</param>
     public override void Add ( string field, int padding )
     {
        // field must not be null, because the other overload calls Replace on it directly.
        Add(field);
     }

     /// <summary>
     /// Adding the text to be written to the buffer.
     /// </summary>
     /// <param name="field">text to be written to file</param>      
     public override void Add(string field) 
     {
         //replace line feeds in the field with spaces, since that would upset our column delimiting, multi-line cells are not supported 
         var text = field.Replace('\r',' ').Replace('\n',' ');

         //if there are commas in the line, we must wrap them in quotes
         if (text.Contains(",") || text.Contains("\""))
            text = string.Format("\"{0}\"", text.Replace("\"", "\"\""));

         
        // mLocation is the 1-based position of this field in the row. With 3 columns, fields 1 and
        // 2 get a trailing comma, field 3 is followed by CRLF, and the count restarts at 1.
        if (mLocation == mNumCols) {
            // Last column in a row
            mTextOut.Append(text);
            mTextOut.Append ("\r\n");
            mLocation = 1;
        }
        else {
                mTextOut.Append(text + ",");
            ++mLocation;
        }
     }
  }
  
}
