using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
namespace VpxClientCommon.DatastoreBrowserClient
{
   internal class DatastorePathHelper
   {
      /// <summary>
      /// Collapses any run of two or more slashes, so "a///b" becomes "a/b". A single slash is left
      /// as is.
      /// </summary>
      private Regex mMatchSlashes = new Regex("/{2,}");
      /// <summary>
      /// Matches only letters, digits, underscore and hyphen inside the brackets. A bracketed name
      /// with spaces or dots does not match, and "[]" does match.
      /// </summary>
      private Regex mMatchDatastoreRoot = new Regex(@"\[[\w-]*\]");

      /// <summary>
      /// Gets the "[xxx]" datastore part of the path.
      /// </summary>
      /// <param name="path">Path.</param>
      /// <returns>Datastore part including the brackets, or String Empty</returns>
      public String GetDatastoreFullName(String path)
      {
         if (!String.IsNullOrEmpty(path))
         {
            return mMatchDatastoreRoot.Match(path).Value;
         }
         return String.Empty;
      }

      /// <summary>
      /// Collapses repeated forward slashes into a single one.
      /// </summary>
      /// <param name="path">Path.</param>
      /// <returns>Path without repeated slashes</returns>
      public String StripExtraForwardSlashes(String path)
      {
         if (!String.IsNullOrEmpty(path))
         {
            return mMatchSlashes.Replace(path, "/");
         }
         return String.Empty;
      }

            /// <summary>
      /// Gets the name of the datastore.
      /// </summary>
      /// <param name="path">Path.</param>
      /// <returns>Datastore name. String Empty if the fullPath does not have a datastore in it</returns>
      public static String GetDatastoreName(String path)
      {
         String result = String.Empty;
         if (!String.IsNullOrEmpty(path))
         {
            // Look for the two chars
            int startIndex = path.IndexOf('[', 0);
            if (startIndex >= 0)
            {
               // We got our starting point. Find the end point
               int endIndex = path.IndexOf(']', startIndex);
               // This requires at least one character between the brackets, so "[]" returns
               // String.Empty. For example, "[ds1] vm/a.vmx" gives "ds1".
               if (endIndex > (startIndex + 1))
               {
                  int length = endIndex - startIndex - 1;
                  if (length > 0)
                  {
                     result = path.Substring(startIndex + 1, length);
                  }
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Gets the relative path. This will strip "[xxx]" in the front if path
      /// contains such info.
      /// </summary>
      /// <param name="fullPath">The fullpath.</param>
      /// <returns>Relative path</returns>
      public static String GetRelativePath(String fullPath)
      {
         String result = String.Empty;
         if (!String.IsNullOrEmpty(fullPath))
         {
            // Look for the two chars
            int startIndex = fullPath.IndexOf('[', 0);
            if (startIndex >= 0)
            {
               // We got our starting point. Find the end point
               int endIndex = fullPath.IndexOf(']', startIndex);
               if (endIndex > startIndex)
               {
                  // Everything after the first ']' is kept, including any leading space. For
                  // example, "[ds1] vm/a.vmx" gives " vm/a.vmx".
                  result = fullPath.Substring(endIndex + 1);
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Strip the name from the path
      /// </summary>
      /// <param name="path">Path</param>
      /// <returns>Stripped path</returns>
      public static String StripName(String path)
      {
         return StripName(path, true);
      }

      /// <summary>
      /// Strip the name from the path
      /// </summary>
      /// <param name="path">Path</param>
      /// <param name="preserveSlash">If true, preserve the last / or ]</param>
      /// <returns>Stripped path</returns>
      public static String StripName(String path, bool preserveSlash)
      {
         if (!String.IsNullOrEmpty(path))
         {
            // Treats ']', backslash and '/' as separators, so both datastore and Windows-style
            // paths split.
            String sep = "]\\/";
            int val = path.LastIndexOfAny(sep.ToCharArray());
            // A separator at index 0 (such as "/a") or no separator at all gives String.Empty.
            if (val > 0)
            {
               if (preserveSlash)
               {
                  // For example, "[ds] a/b.vmx" gives "[ds] a/" here, or "[ds] a" when the
                  // separator is dropped.
                  return path.Substring(0, val + 1);
               }
               else
               {
                  return path.Substring(0, val);
               }
            }
         }
         return String.Empty;
      }

      /// <summary>
      /// Strip the "path" from the given path. Only returns the "name"
      /// </summary>
      /// <param name="path">Path</param>
      /// <returns>"name" (the very end after the last / or ])</returns>
      public static String StripPath(String path)
      {
         if (!String.IsNullOrEmpty(path))
         {
            String sep = "]\\/";
            int val = path.LastIndexOfAny(sep.ToCharArray());
            if (val < 0)
            {
               // NO / or ], so the name is itself
               return path;
            }
            else
            {
               // A trailing separator gives String.Empty. For example, "[ds] a/b.vmx" gives
               // "b.vmx".
               return path.Substring(val + 1);
            }
         }
         return String.Empty;
      }

      /// <summary>
      /// The inclusive bounds are 32 (space) and 126 ('~'). Space is accepted, while tab, DEL and
      /// every non-ASCII character are rejected.
      /// </summary>
      private const int PRINTABLE_ASCII_MIN = 32;
      private const int PRINTABLE_ASCII_MAX = 126;

      /// <summary>
      /// 18655 Make sure only ASCII is allowed
      /// </summary>
      /// <param name="fileName">FileName to test</param>
      /// <returns>True if Name is only ASCII</returns>
      public static Boolean IsPrintableASCIIName(String fileName)
      {
         // An empty name is reported as invalid, not as trivially ASCII.
         if (String.IsNullOrEmpty(fileName))
         {
            return false;
         }
         foreach (char chr in fileName)
         {
            if ((chr < PRINTABLE_ASCII_MIN) ||
                (chr > PRINTABLE_ASCII_MAX))
            {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// 18655 Make sure the file name is valid for linux based datastore. Only check
      /// for none empty string. Only prohitbited char is '/'
      /// </summary>
      /// <param name="fileName">FileName to test</param>
      /// <returns>True if Name is not empty and contains no '/'</returns>
      public static bool IsValidLinuxFileName(String fileName)
      {
         if (String.IsNullOrEmpty(fileName))
         {
            return false;
         }

         // Only '/' is rejected, so backslashes, spaces and non-ASCII characters all pass this
         // check.
         return (fileName.IndexOf("/") == -1);
      }
   }
}
