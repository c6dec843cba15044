// Stand-in for the client runtime's SOAP logging (VirtualInfrastructure.Soap.SoapLogger): writes a
// data object as XML, the way the client logs what went over the wire.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace VirtualInfrastructure.Soap
{
   public static class SoapLogger
   {
      /// <summary>
      /// Writes the value as an element of the given name. A data object or fault becomes an element
      /// with its type and one child per public property (lowerCamel, a trailing '_' dropped); an array
      /// repeats the element for each item; a managed object is written as its type and id; a plain
      /// value (text, number, enum, date, path, method name, type) as its text. Null properties, and
      /// properties holding client objects (the service, invocation details), are left out.
      /// </summary>
      public static void WriteXml(TextWriter writer, string name, object value)
      {
         XmlWriterSettings settings = new XmlWriterSettings {
            Indent = true, OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment, CloseOutput = false
         };
         using (XmlWriter xml = XmlWriter.Create(writer, settings)) {
            WriteValue(xml, name, value, new List<object>());
         }
         writer.WriteLine();
      }

      private static void WriteValue(XmlWriter xml, string name, object value, List<object> open)
      {
         if (value == null) {
            xml.WriteStartElement(name);
            xml.WriteAttributeString("unset", "true");
            xml.WriteEndElement();
            return;
         }
         ManagedObject mo = value as ManagedObject;
         if (mo != null) {
            xml.WriteStartElement(name);
            xml.WriteAttributeString("type", mo.WsdlTypeName);
            xml.WriteString(mo.Id ?? "");
            xml.WriteEndElement();
            return;
         }
         if (value is IEnumerable && !(value is string)) {
            foreach (object item in (IEnumerable)value) {
               WriteValue(xml, name, item, open);
            }
            return;
         }
         if (IsPlain(value)) {
            xml.WriteElementString(name, Text(value));
            return;
         }
         if (!(value is IDataObject) || open.Contains(value)) {
            return;
         }
         open.Add(value);
         xml.WriteStartElement(name);
         xml.WriteAttributeString("type", value.GetType().Name);
         if (value is Exception) {
            xml.WriteElementString("message", ((Exception)value).Message);
         }
         foreach (PropertyInfo p in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
            if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.DeclaringType == typeof(Exception)) {
               continue;
            }
            object property = p.GetValue(value, null);
            if (property != null) {
               WriteValue(xml, WireName(p.Name), property, open);
            }
         }
         xml.WriteEndElement();
         open.Remove(value);
      }

      private static bool IsPlain(object value)
      {
         Type t = value.GetType();
         return t.IsPrimitive || t.IsEnum || value is string || value is DateTime || value is decimal ||
                value is Guid || value is TimeSpan || value is Uri || value is PropertyPath ||
                value is MethodName || value is Type;
      }

      private static string WireName(string name)
      {
         name = name.TrimEnd('_');
         return name.Length == 0 ? "value" : char.ToLowerInvariant(name[0]) + name.Substring(1);
      }

      private static string Text(object value)
      {
         if (value is DateTime) {
            return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
         }
         if (value is bool) {
            return (bool)value ? "true" : "false";
         }
         IFormattable f = value as IFormattable;
         return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
      }
   }
}
