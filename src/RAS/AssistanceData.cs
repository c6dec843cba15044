/*
 * Collects the messages and named source values of a task, event or fault record, and renders them
 * four ways: XML for a back end, end-user text, an assistance-site text dump and a log line.
 * Callers set Type, then call AddMessage and AddSourceData, which wrap inputs in nested Message
 * and Data objects held in two lists. Read-only array properties expose those lists to one shared
 * XmlSerializer and to the text formatters. Values bound for XML pass through FormatForServer,
 * which writes DateTime values in UTC with a fixed invariant pattern, while text output uses
 * FormatToDisplay with a localized pattern. Properties have setters that throw because
 * XmlSerializer only writes public properties that have a setter, so deserializing into this class
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using Vmomi;
using VirtualInfrastructure;
using VpxClientCommon.Localization;

namespace VpxClientCommon.RAS
{
   /// <summary>
   /// Structure and utilities to manage assistance data we want
   /// to send to our back-end.  This uses a custom XML serialization
   /// method that formats dates in UTC.
   /// </summary>
   [XmlRoot("EventData")]
   public class AssistanceData
   {
      /// <summary>
      /// Unknown is the field's default, so a new instance reports a null Source until Type is set.
      /// </summary>
      public enum AssistanceType
      {
         Unknown = 0,
         Task = 1,
         Event = 2,
         Fault = 3
      }

      #region String Constants
      //Because XML as expected by the backend.
      private const string SOURCE_EVENT = "event";
      private const string SOURCE_TASK = "task";
      private const string SOURCE_FAULT = "fault";
      /// <summary>
      /// Null rather than text, so an Unknown record carries no Source element, since XmlSerializer
      /// omits null strings by default.
      /// </summary>
      private const string SOURCE_UNKNOWN = null;

      /// <summary>
      /// Quoted literals keep the separators fixed whatever the culture: zero-padded fields, a
      /// 24-hour clock, a space between date and time, and no offset or fractional seconds.
      /// </summary>
      private const string FORMAT_TIME = "yyyy'-'MM'-'dd' 'HH':'mm':'ss";
      #endregion

      /// <summary>
      /// Built once in a static initializer because constructing an XmlSerializer is costly, then
      /// shared by every instance's ToXml.
      /// </summary>
      public static XmlSerializer _serializer =
            new XmlSerializer(typeof(AssistanceData));

      private AssistanceType _type;

      public AssistanceData()
      {
      }

      /// <summary>
      /// Computed from _type on each read and serialized as an element, though it has no backing
      /// field of its own.
      /// </summary>
      public string Source
      {
         get
         {
            switch (_type) {
            case AssistanceType.Event:
               return SOURCE_EVENT;
            case AssistanceType.Task:
               return SOURCE_TASK;
            case AssistanceType.Fault:
               return SOURCE_FAULT;
            default:
               return SOURCE_UNKNOWN;
            }
         }
         set
         {
            throw new System.InvalidOperationException();
         }
      }

      /// <summary>
      /// Left out of the XML because Source already carries the same information as the back end's
      /// lowercase word.
      /// </summary>
      [XmlIgnore]
      public AssistanceType Type
      {
         get { return _type; }
         set { _type = value; }
      }

      /// <summary>
      /// Each read returns a new array, so changing the returned array does not alter _messageInfo.
      /// </summary>
      public Message[] MessageInfo
      {
         get { return _messageInfo.ToArray(); }
         set { throw new System.InvalidOperationException(); }
      }

      public Data[] SourceData
      {
         get { return _sourceData.ToArray(); }
         set { throw new System.InvalidOperationException(); }
      }

      /// <summary>
      /// Null values and empty strings are dropped rather than stored, so they never appear as
      /// Value elements.
      /// </summary>
      public void AddSourceData(string name, Object value)
      {
         if (null == value) {
            return;
         }
         // Server checks for empty strings, and will turn them to NULL
         // in the database.
         string s = value as String;
         if (null != s && s.Length == 0) {
            return;
         }

         // The Data constructor expands a list value into one Value element per item.
         _sourceData.Add(new Data(name, value));
      }

      /// <summary>
      /// Null is ignored, and messages keep the order they were added in, which becomes the
      /// error-stack order in every output.
      /// </summary>
      public void AddMessage(LocalizableMessage m)
      {
         if (null == m) {
            return;
         }
         _messageInfo.Add(new Message(m));
      }

      /// <summary>
      /// Produces a string without an XML declaration, indented and using LF newlines, with invalid
      /// characters passed through unchecked.
      /// </summary>
      public string ToXml()
      {
         StringBuilder fileContents = new StringBuilder();
         XmlWriterSettings settings = new XmlWriterSettings();
         settings.CheckCharacters = false; // Allow for invalid XML characters.
         settings.Encoding = Encoding.UTF8;
         settings.OmitXmlDeclaration = true;
         settings.Indent = true;
         settings.NewLineChars = "\n";
         XmlWriter writer = XmlWriter.Create(fileContents, settings);

         // The root element is EventData; Source, MessageInfo and SourceData become its children.
         _serializer.Serialize(writer, this);

         writer.Flush();
         // Close flushes any buffered output into fileContents, so it must come before the builder
         // is read.
         writer.Close();

         return fileContents.ToString();
      }

      /// <summary>
      /// Formats the messages for an end-user.
      /// </summary>
      public string ToDisplayString()
      {
         StringBuilder sb = new StringBuilder();
         // Only the message texts are written, one per line in the order they were added; source
         // data is left out.
         foreach (Message m in MessageInfo) {
            m.ToDisplayString(sb);
         }
         return sb.ToString();
      }

      /// <summary>
      /// This string will be used on the assistance site.
      /// </summary>
      public string ToDisplayDataString()
      {
         StringBuilder sb = new StringBuilder();

         sb.AppendLine("Submit error report - Data");
         sb.AppendLine("Error Stack:");

         foreach (Message m in MessageInfo) {
            m.ToDisplayDataString(sb);
         }

         sb.AppendLine("Source Info:");
         // For the Unknown type Source is null, and AppendFormat inserts it as empty text.
         sb.AppendFormat(RASStrings.AssistanceData_SourceName, Source);
         if (null != SourceData) {
            // AppendFormat adds no newline, so this ends the source-name line before the data
            // rows.
            sb.AppendLine();
            foreach (Data kv in SourceData) {
               kv.ToDisplayDataString(sb);
            }
         }

         return sb.ToString();
      }

      /// <summary>
      /// This string will be added to the client log so that we
      /// know what property names might exist.
      /// </summary>
      public string ToLogString()
      {
         StringBuilder sb = new StringBuilder();

         foreach (Message m in MessageInfo) {
            m.ToLogDataString(sb);
         }

         // Separates the message part from the source name; when the last message had no
         // arguments, this call is what ends its line.
         sb.AppendLine();
         sb.AppendFormat(RASStrings.AssistanceData_SourceName, Source);
         if (null != SourceData) {
            sb.AppendLine();
            foreach (Data kv in SourceData) {
               kv.ToLogDataString(sb);
            }
         }

         return sb.ToString();
      }

      /// <summary>
      /// One named message argument, written as an Argument element with a Key attribute and the
      /// formatted value as its text.
      /// </summary>
      public class KeyValue
      {
         private string _key;
         private object _value;

         // This constructor is needed for the Serializer to work
         public KeyValue()
         {
         }

         public KeyValue(KeyAnyValue obj)
         {
            _key = obj.Key;
            _value = obj.Value;
         }

         [XmlAttribute]
         public string Key
         {
            get { return _key; }
            set { throw new InvalidOperationException(); }
         }

         [XmlText]
         public string Value
         {
            // Formatted on every read, so a DateTime argument goes out in UTC using FORMAT_TIME.
            get { return FormatForServer(_value); }
            set { throw new InvalidOperationException(); }
         }
      }

      /// <summary>
      /// Wraps a LocalizableMessage, and every property reads through _m, so _m must be set; only
      /// the parameterless constructor leaves it null.
      /// </summary>
      public class Message
      {
         private LocalizableMessage _m;

         public Message(LocalizableMessage m)
         {
            _m = m;
         }

         // This constructor is needed for the Serializer to work
         public Message()
         {
         }

         /// <summary>
         /// The message's Key serves as its identifier in both XML and text output.
         /// </summary>
         public string Id
         {
            get { return _m.Key; }
            set { throw new InvalidOperationException(); }
         }

         [XmlArray("ArgumentList")]
         [XmlArrayItem("Argument", typeof(KeyValue))]
         public KeyValue[] Argument
         {
            get
            {
               // The cast to object makes this a pure reference test, whatever == the Arg type
               // defines.
               if (null != (object)_m.Arg) {
                  // Arg is cast to ArrayObject, so any other type throws InvalidCastException
                  // here.
                  List<KeyValue> kvList = new List<KeyValue>(((ArrayObject)_m.Arg).Count);
                  foreach (KeyAnyValue m in (ArrayObject)_m.Arg) {
                     // A null entry becomes an empty KeyValue, so the number of Argument elements
                     // still matches the number of arguments.
                     kvList.Add(null == (object)m ? new KeyValue() : new KeyValue(m));
                  }
                  return kvList.ToArray();
               }
               // Returning null makes XmlSerializer write no ArgumentList element for this
               // message.
               return null;
            }
            set { throw new InvalidOperationException(); }
         }

         public void ToDisplayString(StringBuilder sb)
         {
            sb.AppendLine(_m.Message);
         }

         public void ToDisplayDataString(StringBuilder sb)
         {
            sb.AppendFormat(RASStrings.AssistanceData_MessageId, Id);
            sb.AppendLine();
            sb.AppendFormat(RASStrings.AssistanceData_MessageArguments, Id);
            sb.AppendLine();
            int n = 0;
            // When there are no arguments, only a blank line follows the two header lines.
            if (null == (object)_m.Arg) {
               sb.AppendLine();
               return;
            }
            foreach (KeyAnyValue m in (ArrayObject)_m.Arg) {
               ++n;
               // A null entry counts toward the numbering but shows no row.
               if (null == (object)m) {
                  continue;
               }
               string name = m.Key;
               // An unnamed argument is labeled by its position, so the third entry shows as #3.
               if (String.IsNullOrEmpty(name)) {
                  name = "#" + n.ToString();
               }
               sb.AppendFormat(RASStrings.AssistanceData_MessageItem,
                     name, FormatToDisplay(m.Value));
               sb.AppendLine();
            }
            // A blank line separates this message's block from the next one.
            sb.AppendLine();
         }

         /// <summary>
         /// Writes the Id and its arguments on one line, so arguments a=1 and an unnamed 5 produce
         /// "Id: a = 1, #2 = 5".
         /// </summary>
         public void ToLogDataString(StringBuilder sb)
         {
            sb.AppendFormat("{0}: ", Id);
            int count = 0;
            // Returns before the closing AppendLine, so the Id line is left unterminated.
            if (null == (object)_m.Arg) {
               return;
            }
            foreach (KeyAnyValue m in (ArrayObject)_m.Arg) {
               // A null entry still uses up a number and prints as <NULL>.
               if (null == (object)m) {
                  ++count;
                  sb.AppendFormat("#{0} = <NULL>", count);
                  continue;
               }
               string name = m.Key;
               if (count > 0) {
                  sb.Append(", ");
               }
               ++count;
               if (String.IsNullOrEmpty(name)) {
                  name = "#" + count.ToString();
               }
               sb.AppendFormat("{0} = {1}", name, FormatToDisplay(m.Value));
            }
            sb.AppendLine();
         }
      }

      /// <summary>
      /// One named source value, always stored as an array, so single values and lists both
      /// serialize as repeated Value elements.
      /// </summary>
      public class Data
      {
         private string _name;
         private object[] _value;

         // This constructor is needed for the Serializer to work
         public Data()
         {
         }

         /// <summary>
         /// Null becomes an empty array, and any IList, arrays included, is copied with CopyTo into
         /// a new array taken at construction. Anything else, strings included since a string is
         /// not an IList, becomes a one-item array.
         /// </summary>
         public Data(string name, Object value)
         {
            _name = name;
            if (null == value) {
               _value = new object[0];
               return;
            }
            IList list = value as IList;
            if (null != list) {
               object[] array = new object[list.Count];
               list.CopyTo(array, 0);
               _value = array;
            } else {
               _value = new object[1];
               _value[0] = value;
            }
         }

         public string Name
         {
            get { return _name; }
            set { throw new InvalidOperationException(); }
         }

         /// <summary>
         /// Each item is formatted for the server, so a list of two DateTime values yields two UTC
         /// Value elements.
         /// </summary>
         [XmlElement("Value")]
         public string[] ValueListString
         {
            get {
               List<string> sl = new List<string>(_value.Length);
               foreach (object o in _value) {
                  sl.Add(FormatForServer(o));
               }
               return sl.ToArray();
            }
            set { throw new InvalidOperationException(); }
         }

         public void ToDisplayString(StringBuilder sb)
         {
         }

         /// <summary>
         /// The format depends on the item count: zero uses SourceDataNull, one the plain item
         /// format, and more get numbered from 1, so three items print rows 1, 2 and 3.
         /// </summary>
         public void ToDisplayDataString(StringBuilder sb)
         {
            if (0 == _value.Length) {
               sb.AppendFormat(RASStrings.AssistanceData_SourceDataNull, Name);
               sb.AppendLine();
               return;
            } else if (1 == _value.Length) {
               sb.AppendFormat(RASStrings.AssistanceData_SourceDataItem,
                     Name, FormatToDisplay(_value[0]));
               sb.AppendLine();
            } else {
               int n = 0;
               foreach (object o in _value) {
                  ++n;
                  sb.AppendFormat(RASStrings.AssistanceData_SourceDataArray,
                        Name, n, FormatToDisplay(o));
                  sb.AppendLine();
               }
            }
         }

         /// <summary>
         /// Writes the name and comma-joined values on one line, such as "Hosts: a, b"; an empty
         /// array prints Null.
         /// </summary>
         public void ToLogDataString(StringBuilder sb)
         {
            sb.AppendFormat("{0}: ", Name);
            if (0 == _value.Length) {
               sb.Append("Null");
            } else {
               int n = 0;
               foreach (object o in _value) {
                  if (n > 0) {
                     sb.Append(", ");
                  }
                  sb.Append(FormatToDisplay(o));
                  ++n;
               }
            }
            sb.AppendLine();
         }
      }

      #region Private Members
      /// <summary>
      /// Both lists start empty and grow only through AddSourceData and AddMessage.
      /// </summary>
      private List<Data> _sourceData = new List<Data>();
      private List<Message> _messageInfo = new List<Message>();

      /// <summary>
      /// ToUniversalTime treats a DateTime of Unspecified kind as local time. Other values use
      /// their own ToString, which for numbers follows the current culture.
      /// </summary>
      private static string FormatForServer(object val)
      {
         if (null == val) {
            return null;
         }
         if (val is DateTime) {
            DateTime d = (DateTime)val;
            return d.ToUniversalTime().ToString(FORMAT_TIME, CultureInfo.InvariantCulture);
         }
         return val.ToString();
      }

      /// <summary>
      /// Uses the general "G" pattern, short date plus long time, from the I18N format info, and
      /// keeps the DateTime in its own time zone, unlike the server form.
      /// </summary>
      private static string FormatToDisplay(object val)
      {
         if (null == val) {
            return null;
         }
         if (val is DateTime) {
            DateTimeFormatInfo f = I18N.GetDTFormat();
            return ((DateTime)val).ToString("G", f);
         }
         return val.ToString();
      }
      #endregion

   }
}
