using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using VpxClientCommon.Util;
using VpxClientCommon.Localization;
using VirtualInfrastructure.Utils;
using EvteTo.Vim.Ui.Framework;

namespace VpxClientCommon.Util
{
   /// <summary>
   /// Help service that finds a localized help file on disk and opens it as a file link in the
   /// default application for its extension.
   /// </summary>
   public class HelpServiceImpl : HelpService
   {
      /// <summary>
      /// Unique string that identifies this version of the help service
      /// </summary>
      public const string ID_STRING = "5.5";

      public string INTERNAL_HELP_FOLDER = "VIC55";
      public string DEFAULT_HELP_FILENAME = "index.html";
      public string DEFAULT_CONTEXT = "vc";

      private string _helpFileDirectory = string.Empty;

      public HelpServiceImpl(string helpFileDirectory)
      {
         _helpFileDirectory = helpFileDirectory;
      }

      public void ShowDefaultHelp()
      {
         ShowHelp(DEFAULT_HELP_FILENAME, string.Empty, string.Empty);
      }

      public void ShowHelp(string filename, string path, string topicID, string context, string clientVersion)
      {

         VpxDebug.Assert(!string.IsNullOrEmpty(filename), "Filename cannot be null or empty");
         if (string.IsNullOrEmpty(filename))
         {
            return;
         }

         // trim white space around all parameters
         string url = BuildHelpURL(filename.Trim(), path.Trim(), topicID.Trim(), context.Trim());

         StringBuilder sb = new StringBuilder("Invoking help for ");
         sb.Append(clientVersion);
         sb.Append(" with url ");
         sb.Append(url);
         Log.Trace(sb.ToString());

         if (url != null)
         {
            // take the file extension from the first '.'
            int i = filename.IndexOf('.');
            // Everything from the first dot on becomes the extension, so "a.b.html" gives
            // ".b.html"; a filename without a dot makes Substring(-1) throw.
            string fileExtension = filename.Substring(i);

            InternalShowHTMLHelp(url, fileExtension);           
         }
      }

      public void ShowHelp(string filename, string path, string topicID, string clientVersion)
      {
         ShowHelp(filename, path, topicID, DEFAULT_CONTEXT, clientVersion);
      }

      public void ShowHelp(string filename, string path, string clientVersion)
      {
         ShowHelp(filename, path, string.Empty, DEFAULT_CONTEXT, clientVersion);
      }

      public void ShowHelp(string topicID, string clientVersion)
      {
         ShowHelp(DEFAULT_HELP_FILENAME, string.Empty, topicID, DEFAULT_CONTEXT, clientVersion);
      }

      public string StandardHelpDirectory
      {
         get
         {
            return _helpFileDirectory;
         }
      }

      /// <summary>
      /// Used to get unique ID string for version. This should be used when inserting/removing the help service manager.
      /// </summary>
      public string ID
      {
         get
         {
            return ID_STRING;
         }
      }

      private string BuildHelpURL(string helpFileName, string helpFileDirectory, string topicID, string context)
      {
         string pPath = string.Empty;
         // With no directory, a bare filename such as "index.html" becomes "VIC55\index.html"
         // before the localized lookup; a name that already holds a folder is looked up unchanged.
         if (String.IsNullOrEmpty(helpFileDirectory))
         {
            string path = string.Empty;
            if (!helpFileName.StartsWith("\\"))
               helpFileName = "\\" + helpFileName;

            // we need to check if there is a path in order to determine how to best
            // build the new path
            if (helpFileName.LastIndexOf('\\') > 0)
            {
               // if there was path, we need to insert the locale
               // inside the path
               path = helpFileName;
            }
            else
            {
               // we don't need to worry about destroying a file
               // because there is an extra path to store it
               path = INTERNAL_HELP_FOLDER + helpFileName;
            }

            pPath = I18N.FindLocalizedFilePath(path, this.StandardHelpDirectory);
         }
         else if (Directory.Exists(helpFileDirectory) && !System.IO.Directory.Exists(Directory.GetCurrentDirectory() + helpFileDirectory))
         {
            // everything checked out, so take the given path
            if (!helpFileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
               helpFileDirectory += Path.DirectorySeparatorChar;

            pPath = helpFileDirectory + helpFileName;
         }
         else
         {
            if (!helpFileName.StartsWith("\\"))
               helpFileName = "\\" + helpFileName;

            string newPath = helpFileDirectory + helpFileName;

            pPath = I18N.FindLocalizedFilePath(newPath, StandardHelpDirectory);
         }


         // A missing file shows an error and returns null, which the caller checks before
         // launching anything.
         if (!System.IO.File.Exists(pPath))
         {
            Dialogs.ShowError("Missing help file");
            return null;
         }

         StringBuilder sb = new StringBuilder("file:///");

         sb.Append(pPath);

         // attach the topic id at the end
         if (!String.IsNullOrEmpty(topicID))
         {
            // The topic is added as a query string only when present; the context is sent only
            // together with a topic.
            string attachment = "?context={0}&topic={1}&single=true";
            sb.Append(String.Format(attachment, context, topicID));
         }

         // need to replace \\ with / in order for path to work properly
         return sb.ToString().Replace('\\', '/');
      }


      private void InternalShowHTMLHelp(string url, string fileExtension)
      {
         // for .pdf files, we cannot use <file>.<file_extension> to open the file.
         // we need to check to see which browser the user uses, and sanitize our url
         // for their particular browser. We will still want to try and use the
         // Process.Start(<file_name>.<file_extension>) method because it will open the
         // default application for the file over activating the sanitized browser.

         // get the default browser
         DefaultApplication.ApplicationCommandTupule defApp = DefaultApplication.DefaultApplicationCommand(fileExtension);

         Process proc = new Process();
         proc.StartInfo.FileName = defApp.ExecutablePath;

         // "%1" in the registered command is replaced by the link; without it the link is appended
         // after a space.
         if (defApp.Arguments.Contains("%1"))
         {
            proc.StartInfo.Arguments = defApp.Arguments.Replace("%1", url);
         }
         else
         {
            proc.StartInfo.Arguments = defApp.Arguments + @" " + url;
         }
         // Shell execute is off because the executable path is launched directly; a failed start
         // is only logged.
         proc.StartInfo.UseShellExecute = false;


         try
         {
            proc.Start();
         }
         catch (Exception ex)
         {
            Log.Trace(ex);
         }
      }
    }
}
