/*
 * Collects log files for an error report through the AddFiles event. Each handler passes file
 * paths to the callback it is given, and that callback either copies the files into a folder or
 * lists them. CreateZipErrorBundle copies the files, plus a summary of the error, into a temporary
 * folder, zips it into the temp directory and returns the zip path, or returns null on any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VpxClientCommon.Util;
using System.Windows.Forms;
using VirtualInfrastructure.Exceptions;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Localization;

namespace VpxClientCommon.Util
{
   public static class ErrorReportHelper
   {
      #region field
      private const string DATE_FORMAT = "yyyyMMdd-HHmmss";

      public static bool EnableSendToEvteTo = true;
      #endregion

      /// <summary>
      /// The static constructor registers the default log files before any member runs, so AddFiles
      /// has a handler when CopyFilesToFolder or GetFileList raise it.
      /// </summary>
      static ErrorReportHelper()
      {
         AddFiles += new AddFileDelegate(OnAddDefaultLogFiles);
      }

      #region Add File
      private static void OnAddDefaultLogFiles(AddFileArg e)
      {
         Log.OperateOnLogFile(delegate
         {
            var logFiles = Log.ImportantFileNames;
            foreach (var file in logFiles)
            {
               if (!string.IsNullOrEmpty(file))
               {
                  e.Invoke(file);
               }
            }
         });
      }

      public static event AddFileDelegate AddFiles;
      #endregion

      #region Helper

      internal static void CopyFilesToFolder(string folder)
      {
         AddFileArg arg = new AddFileArg((string fileName) =>
         {
            // File.Copy does not overwrite, so two reported files with the same file name make the
            // second copy throw.
            File.Copy(fileName, Path.Combine(folder, Path.GetFileName(fileName)));
         });

         AddFiles(arg);
      }

      internal static string[] GetFileList()
      {
         List<string> files = new List<string>();
         AddFileArg arg = new AddFileArg((fileName) =>
         {
            files.Add(fileName);
         });
         AddFiles(arg);
         return files.ToArray();
      }

      internal static string CreateZipErrorBundle(Exception error, string details)
      {
         string ret = null;
         try
         {
            // GetTempFileName creates a uniquely named empty file; deleting it and creating a
            // directory at the same path yields a fresh folder.
            string folder = Path.GetTempFileName();
            string tempRoot = Path.GetTempPath();
            string dateStr = DateTime.Now.ToString(DATE_FORMAT);
            // The zip is placed in the temp directory and named errorReport_ plus the DATE_FORMAT
            // timestamp, which has a resolution of one second.
            tempRoot = Path.Combine(tempRoot, "errorReport_" + dateStr + ".zip");

            File.Delete(folder);
            Directory.CreateDirectory(folder);
            CopyFilesToFolder(folder);
            using (StreamWriter writer = File.CreateText(Path.Combine(folder, "summary.txt")))
            {
               if (error != null)
               {
                  writer.WriteLine(error.ToString());
                  writer.WriteLine();
               }
               if (!string.IsNullOrEmpty(details))
               {
                  writer.WriteLine("Details:");
                  writer.WriteLine(details);
               }
            }
            ZipHelper.CreateZip(tempRoot, folder);
            Directory.Delete(folder, true);
            // The path is returned only if the zip file actually exists; any exception is logged
            // and gives null.
            if (File.Exists(tempRoot))
            {
               ret = tempRoot;
            }
         }
         catch (Exception e)
         {
            Log.Trace(e);
         }
         return ret;
      }
      #endregion
   }
}
