// Stand-in for the client's localization helpers (EvteTo.Vim.Client.Common.Localization): the
// user's locale and its date formats, time zones, text conversions between code pages, and the
// lookup of localized files next to the program. Built on the BCL's cultures and encodings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace EvteTo.Vim.Client.Common.Localization
{
   public static class I18N
   {
      private static CultureInfo sLocale;

      /// <summary>The user's locale: the UI culture read on first use (or after ReInit).</summary>
      public static CultureInfo GetLocale()
      {
         if (sLocale == null) {
            sLocale = Thread.CurrentThread.CurrentUICulture;
         }
         return sLocale;
      }

      /// <summary>Forgets the locale, so the next call reads the current UI culture again.</summary>
      public static void ReInit()
      {
         sLocale = null;
      }

      /// <summary>The locale in the server's spelling ("de_DE"); the invariant culture counts as "en".</summary>
      public static string GetServerLocale()
      {
         string name = GetLocale().Name;
         return name.Length == 0 ? "en" : name.Replace('-', '_');
      }

      /// <summary>Reads a string whose characters are the bytes of ANSI text in the locale's code page.</summary>
      public static string ConvertANSIToUCS2(string ansiStr)
      {
         if (ansiStr == null) {
            return null;
         }
         Encoding ansi;
         try {
            ansi = Encoding.GetEncoding(GetLocale().TextInfo.ANSICodePage);
         } catch (Exception) {
            ansi = Encoding.Default;
         }
         return ansi.GetString(ToBytes(ansiStr));
      }

      /// <summary>Reads a string whose characters are the bytes of UTF-8 text.</summary>
      public static string ConvertUTF8ToUCS2(string utf8Str)
      {
         return utf8Str == null ? null : Encoding.UTF8.GetString(ToBytes(utf8Str));
      }

      /// <summary>Gives the UTF-8 bytes of the text, one character per byte.</summary>
      public static string ConvertUCS2ToUTF8(string ucs2Str)
      {
         if (ucs2Str == null) {
            return null;
         }
         StringBuilder sb = new StringBuilder();
         foreach (byte b in Encoding.UTF8.GetBytes(ucs2Str)) {
            sb.Append((char)b);
         }
         return sb.ToString();
      }

      /// <summary>The date and time formats of the locale (of its specific culture when it is neutral).</summary>
      public static DateTimeFormatInfo GetDTFormat()
      {
         CultureInfo locale = GetLocale();
         if (locale.IsNeutralCulture) {
            locale = CultureInfo.CreateSpecificCulture(locale.Name);
         }
         return locale.DateTimeFormat;
      }

      public static string GetDayName(DayOfWeek dayOfWeek)
      {
         return GetDTFormat().GetDayName(dayOfWeek);
      }

      /// <summary>
      /// The system's time zones: key "(GMT-07:00) name", value the zone's id.
      /// </summary>
      public static SortedList GetTimeZones()
      {
         SortedList zones = new SortedList();
         foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones()) {
            // Where the system gives no "(offset) name" text (Mono gives an abbreviation), the key
            // is built from the offset and the zone's id.
            string key = zone.DisplayName;
            if (!key.StartsWith("(")) {
               TimeSpan offset = zone.BaseUtcOffset;
               key = string.Format("(GMT{0}{1:hh\\:mm}) {2}", offset < TimeSpan.Zero ? "-" : "+", offset.Duration(), zone.Id);
            }
            if (!zones.ContainsKey(key)) {
               zones.Add(key, zone.Id);
            }
         }
         return zones;
      }

      /// <summary>
      /// The path of the file (given relative, with '\' or '/') in the locale's folder under
      /// dllPath ("de-DE", then "de"), else in dllPath itself. When it is nowhere, the path in
      /// dllPath. An empty dllPath means the program's folder.
      /// </summary>
      public static string FindLocalizedFilePath(string fileName, string dllPath)
      {
         string relative = (fileName ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar)
            .Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
         string root = string.IsNullOrEmpty(dllPath) ? AppDomain.CurrentDomain.BaseDirectory
            : dllPath.Replace('\\', Path.DirectorySeparatorChar);
         for (CultureInfo culture = GetLocale(); culture.Name.Length > 0; culture = culture.Parent) {
            string path = Path.Combine(Path.Combine(root, culture.Name), relative);
            if (File.Exists(path) || Directory.Exists(path)) {
               return path;
            }
         }
         return Path.Combine(root, relative);
      }

      /// <summary>The folder that holds the localized file (see FindLocalizedFilePath).</summary>
      public static string FindLocalizedDir(string fileName, string dllPath)
      {
         return Path.GetDirectoryName(FindLocalizedFilePath(fileName, dllPath));
      }

      /// <summary>Whether the text is plain ASCII.</summary>
      public static bool IsEnglishText(string strTxt)
      {
         if (strTxt == null) {
            return true;
         }
         foreach (char c in strTxt) {
            if (c > 127) {
               return false;
            }
         }
         return true;
      }

      private static byte[] ToBytes(string text)
      {
         byte[] bytes = new byte[text.Length];
         for (int i = 0; i < text.Length; i++) {
            bytes[i] = (byte)text[i];
         }
         return bytes;
      }
   }
}
