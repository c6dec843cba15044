/*
 * Checks how the client looks up the program registered for a file extension and how the help
 * service opens pages with it. The test builds a help tree with one index page and a shell script
 * that writes its first argument to opened.txt. It registers that script under a randomly named
 * file type as the open command for .html. Each launch can then be observed as that file's
 * contents.
 */
using System;
using System.IO;
using Microsoft.Win32;
using VpxClientCommon.Util;
using Xunit;

namespace Tests
{
   public class HelpTests
   {
      [Fact]
      public void HelpServiceOpensATopicWithTheProgramRegisteredForHtml()
      {
         string dir = Path.Combine(Path.GetTempPath(), "vpxhelp-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(Path.Combine(dir, "VIC55"));
         File.WriteAllText(Path.Combine(dir, "VIC55", "index.html"), "<html/>");
         string opened = Path.Combine(dir, "opened.txt");
         string opener = Path.Combine(dir, "open.sh");
         File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
         // The script must be executable before the registered command can run it.
         System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();

         string fileType = "vpxtest" + Guid.NewGuid().ToString("N");
         using (RegistryKey ext = Registry.ClassesRoot.CreateSubKey(".html")) {
            ext.SetValue(null, fileType);
         }
         using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(fileType + @"\shell\open\command")) {
            command.SetValue(null, opener + " %1");
         }

         // ExecutablePath holds the command without its " %1" argument.
         Assert.Equal(opener, DefaultApplication.DefaultApplicationCommand(".html").ExecutablePath);
         Assert.Null(DefaultApplication.DefaultApplicationCommand(".none" + fileType));
         // A class or a command key without its default value gives no application, or an empty command.
         Registry.ClassesRoot.CreateSubKey(".nodefault" + fileType).Close();
         Assert.Null(DefaultApplication.DefaultApplicationCommand(".nodefault" + fileType));
         using (RegistryKey ext = Registry.ClassesRoot.CreateSubKey(".nocommand" + fileType)) {
            ext.SetValue(null, fileType + "-nocommand");
         }
         Registry.ClassesRoot.CreateSubKey(fileType + @"-nocommand\shell\open\command").Close();
         // An empty command key yields an empty path, not null.
         Assert.Equal("", DefaultApplication.DefaultApplicationCommand(".nocommand" + fileType).ExecutablePath);

         HelpServiceImpl help = new HelpServiceImpl(dir);
         help.ShowHelp("vm_create", "5.5");
         Assert.True(Ui.PumpUntil(() => File.Exists(opened) && new FileInfo(opened).Length > 0));
         // Version 5.5 picks the VIC55 folder, and the topic travels in the query string after the
         // page's file URL.
         Assert.Equal("file:///" + Path.Combine(dir, "VIC55", "index.html") + "?context=vc&topic=vm_create&single=true",
                      File.ReadAllText(opened).Trim());

         File.Delete(opened);
         Dialogs.PopupMessagesEnabled = false;
         try {
            help.ShowHelp("index.html", Path.Combine(dir, "VIC55"), "5.5");
            Assert.True(Ui.PumpUntil(() => File.Exists(opened) && new FileInfo(opened).Length > 0));
            Assert.Equal("file:///" + Path.Combine(dir, "VIC55", "index.html"), File.ReadAllText(opened).Trim());
            File.Delete(opened);
            help.ShowHelp("missing.html", "", "5.5");
         } finally {
            Dialogs.PopupMessagesEnabled = true;
         }
         // The pause gives a wrongly started launch for the missing page time to write the file
         // before its absence is checked.
         System.Threading.Thread.Sleep(300);
         Assert.False(File.Exists(opened));
         Registry.ClassesRoot.DeleteSubKeyTree(fileType);
         Registry.ClassesRoot.DeleteSubKeyTree(fileType + "-nocommand");
         Registry.ClassesRoot.DeleteSubKeyTree(".nodefault" + fileType);
         Registry.ClassesRoot.DeleteSubKeyTree(".nocommand" + fileType);
         Registry.ClassesRoot.DeleteSubKeyTree(".html");
      }
   }
}
