/*
 * Static entry points for showing help, which forward to the help service registered under the
 * "5.5" ID in the global help service manager. The shorter overloads fill in the default index
 * file, an empty path, no topic and the default context, and all of them end in the four-argument
 * overload. When no such service is registered, the help directory is empty and help requests do
 * nothing.
 */
using System;
using VpxClientCommon.Localization;
using VpxClientCommon.Util;
using VirtualInfrastructure.Utils;
using System.Windows.Forms;

namespace VpxClientCommon.Util
{
    public class VmHelp
    {

        private const string DEFAULT_HELP_FILENAME = "index.html";

      public static string INTERNAL_HELP_FOLDER = "VIC55";
		   public static string DEFAULT_CONTEXT = "vc";

      public static string StandardHelpDirectory
      {
         get
         {
            EvteTo.Vim.Ui.Framework.HelpService helpService = VpxClient.Common.Globals.HelpServiceManager.Get("5.5");

            if (helpService != null)
            {
               return helpService.StandardHelpDirectory;
            }

            return string.Empty;
         }
      }

        public static void ShowHTMLHelp()
        {
            // The three-string call binds to the overload that takes a topic, which adds the
            // default context.
            ShowHTMLHelp(DEFAULT_HELP_FILENAME, string.Empty, string.Empty);
        }

        public static void ShowHTMLHelp(string topicID)
        {
			ShowHTMLHelp(DEFAULT_HELP_FILENAME, string.Empty, topicID, DEFAULT_CONTEXT);
        }

        public static void ShowHTMLHelp(string filename, string path)
        {
			ShowHTMLHelp(filename, path, string.Empty, DEFAULT_CONTEXT);
        }

        public static void ShowHTMLHelp(string filename, string path, string topicID)
        {
			ShowHTMLHelp(filename, path, topicID, DEFAULT_CONTEXT);
        }

        public static void ShowHTMLHelp(string filename, string path, string topicID, string context)
        {

            // An empty filename triggers a debug assert and is then ignored.
            VpxDebug.Assert(!String.IsNullOrEmpty(filename), "Filename cannot be null or empty");
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }

            EvteTo.Vim.Ui.Framework.HelpService helpService = VpxClient.Common.Globals.HelpServiceManager.Get("5.5");
            if (helpService != null)
            {
               helpService.ShowHelp(filename, path, topicID, context, "5.5");
            }
        }
    }
}
