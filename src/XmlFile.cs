namespace VpxClientCommon {
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.IO;
   using System.Text;
   using System.Xml;

   /// <summary>
   /// This class is an XML implementation of a FormatedFile. The first numCols fields are the
   /// column names and become the element names; every later row is written as one element
   /// holding one element a column:
   /// &lt;rootName&gt;&lt;tagName&gt;&lt;NAME&gt;...&lt;/NAME&gt;...&lt;/tagName&gt;...&lt;/rootName&gt;.
   /// Fields are plain text; they are escaped when written.
   /// </summary>
   public class XmlFile : FormatedFile {
      private const string ROOT_NAME_KEY = "rootName";
      private const string TAG_NAME_KEY = "tagName";

      private readonly string mRootName;
      private readonly string mTagName;
      private readonly List<string> mColumnTags = new List<string>();
      private readonly List<string[]> mRows = new List<string[]>();
      private string[] mRow;

      /// <summary>
      /// tags names the root element ("rootName") and the element of each row ("tagName").
      /// </summary>
      public XmlFile(string fileName, int numCols, IDictionary tags) : base(fileName, numCols) {
         mRootName = ToElementName(tags != null ? tags[ROOT_NAME_KEY] as string : null, "Items");
         mTagName = ToElementName(tags != null ? tags[TAG_NAME_KEY] as string : null, "Item");
      }

      /// <summary>
      /// XML elements need no padding, so the padding is ignored.
      /// </summary>
      public override void Add(string field, int padding) {
         Add(field);
      }

      /// <summary>
      /// Adds a field: a column name while the first row is being filled, a cell after it.
      /// </summary>
      public override void Add(string field) {
         if (mNumCols <= 0) {
            return;
         }
         int column = mLocation - 1;
         if (mColumnTags.Count < mNumCols) {
            mColumnTags.Add(UniqueTag(ToElementName(field, "Column" + mLocation)));
         } else {
            if (column == 0) {
               mRow = new string[mNumCols];
               mRows.Add(mRow);
            }
            mRow[column] = field ?? String.Empty;
         }

         if (mLocation >= mNumCols) {
            mLocation = 1;
         } else {
            ++mLocation;
         }
      }

      /// <summary>
      /// The whole document, with every row added so far.
      /// </summary>
      public override string Text {
         get {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "   ";
            settings.NewLineChars = "\r\n";
            settings.Encoding = Encoding.UTF8;
            using (StringWriter text = new Utf8StringWriter()) {
               using (XmlWriter writer = XmlWriter.Create(text, settings)) {
                  writer.WriteStartDocument();
                  writer.WriteStartElement(mRootName);
                  foreach (string[] row in mRows) {
                     writer.WriteStartElement(mTagName);
                     for (int i = 0; i < row.Length; ++i) {
                        // A short last row leaves its remaining columns null: they are left out.
                        if (row[i] != null) {
                           writer.WriteElementString(mColumnTags[i], ValidText(row[i]));
                        }
                     }
                     writer.WriteEndElement();
                  }
                  writer.WriteEndElement();
                  writer.WriteEndDocument();
               }
               return text.ToString();
            }
         }
      }

      /// <summary>
      /// Turns a column title into an element name: each run of characters a name cannot hold
      /// becomes one '_' ("FREE SPACE" gives FREE_SPACE), and a name that cannot start as it is
      /// gets a leading '_'.
      /// </summary>
      private static string ToElementName(string name, string fallback) {
         StringBuilder element = new StringBuilder();
         bool replaced = false;
         foreach (char c in name ?? String.Empty) {
            if (XmlConvert.IsNCNameChar(c)) {
               element.Append(c);
               replaced = false;
            } else if (!replaced) {
               element.Append('_');
               replaced = true;
            }
         }
         string tag = element.ToString().Trim('_');
         if (tag.Length == 0) {
            return fallback;
         }
         if (!XmlConvert.IsStartNCNameChar(tag[0])) {
            tag = "_" + tag;
         }
         return tag;
      }

      /// <summary>
      /// Two columns with the same title get "_2", "_3", ... on the later ones.
      /// </summary>
      private string UniqueTag(string tag) {
         string unique = tag;
         for (int n = 2; mColumnTags.Contains(unique); ++n) {
            unique = tag + "_" + n;
         }
         return unique;
      }

      /// <summary>
      /// Drops the characters XML cannot hold (control characters other than tab and line ends).
      /// </summary>
      private static string ValidText(string text) {
         StringBuilder valid = new StringBuilder(text.Length);
         for (int i = 0; i < text.Length; ++i) {
            char c = text[i];
            if (Char.IsSurrogatePair(text, i)) {
               valid.Append(c).Append(text[++i]);
            } else if (XmlConvert.IsXmlChar(c)) {
               valid.Append(c);
            }
         }
         return valid.ToString();
      }

      /// <summary>
      /// Makes the declaration say utf-8, which is how SaveFile writes the text.
      /// </summary>
      private class Utf8StringWriter : StringWriter {
         public override Encoding Encoding {
            get { return Encoding.UTF8; }
         }
      }
   }
}
