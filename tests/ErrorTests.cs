/*
 * Exercises the client's error reporting: the task error window, the exception, error, warning,
 * info and question dialogs, the hint box that can remember an answer, fault-to-text conversion,
 * the asynchronous call handler and the error report bundle. Tests that need a server load a new
 * copy of the sample inventory and provoke a failure on it: either a rename onto a sibling's name
 * or a destroy the server refuses. The resulting TaskInfo or fault goes to the code under test.
 * Modal windows are driven through Ui.Answer, whose callback reads the named controls and closes
 * the window. Its returned count shows how many windows opened, so 0 proves a call stayed silent.
 * Shared settings are put back in finally blocks so later tests see the defaults:
 * PopupMessagesEnabled, Log.FileName, the AsyncOperationCompleted event and the saved registry
 * answer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using StandInServer;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Forms;
using VpxClientCommon.Util;
using Xunit;

namespace Tests
{
   public class ErrorTests
   {
      /// <summary>Renames the machine to a sibling's name: the server's task ends in a DuplicateName fault.</summary>
      private static Vmomi.TaskInfo FailedRename(Server server, string vm, string name)
      {
         // Rename returns a task at once, and its outcome appears only in the task's "info"
         // property, so the caller must pump messages until that changes.
         Vmomi.Task task = server.Find<Vmomi.VirtualMachine>(vm).Rename(name);
         Vmomi.TaskInfo info = null;
         // The lambda reassigns info on every poll, so once PumpUntil returns true, info holds the
         // error-state TaskInfo; if the state never reaches error, PumpUntil gives up after its
         // default 5000 ms and the Assert fails.
         Assert.True(Ui.PumpUntil(() => (info = (Vmomi.TaskInfo)task.GetPropertyValue("info")).State_ == Vmomi.TaskInfo.State.error));
         return info;
      }

      /// <summary>The fault the server raises when asked to remove build-01, whose delete privilege it withholds.</summary>
      private static FaultObject Refused(Server server)
      {
         // Record.Exception catches what Destroy throws instead of letting it escape.
         // IsAssignableFrom fails the test if nothing was thrown or the exception is not a
         // FaultObject; otherwise it returns the exception typed as a FaultObject.
         return Assert.IsAssignableFrom<FaultObject>(Record.Exception(() => server.Find<Vmomi.VirtualMachine>("build-01").Destroy()));
      }

      /// <summary>Raises a protected event method of the control, as a click or a key press does.</summary>
      private static void Raise(Control control, string method, EventArgs args)
      {
         // Only non-public instance methods are searched, so a wrong name makes GetMethod return
         // null and the Invoke call throw instead of raising anything.
         control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
      }

      /// <summary>
      /// Ui.Find searches all nested controls and throws if none has the name, so a renamed control
      /// fails the test here.
      /// </summary>
      private static string Text(Form form, string name)
      {
         return Ui.Find<Control>(form, name).Text;
      }

      /// <summary>Answers the message box the call opens by pressing the button; its caption and the call's result.</summary>
      private static Tuple<string, DialogResult> Press(Func<DialogResult> show, string button)
      {
         // Answer returns only a count, so the caption and the dialog result come out through
         // these captured variables.
         string caption = null;
         DialogResult result = DialogResult.None;
         // The callback runs from a timer tick while show() is still blocked in the box's modal
         // loop, so the caption is read before the click closes the box; result is assigned only
         // after show returns.
         Assert.Equal(1, Ui.Answer<Form>(() => result = show(), box => {
            caption = box.Text;
            Click(box, button);
         }));
         return Tuple.Create(caption, result);
      }

      /// <summary>Presses the window's button with the text (its access key mark left out).</summary>
      private static void Click(Form form, string text)
      {
         // Only the form's direct children are searched, and First throws when no button matches.
         form.Controls.Cast<Control>().OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
      }

      /// <summary>
      /// A failed rename of web-02 to web-01 supplies the TaskInfo, so the window should show the
      /// task's name as its caption and the duplicate-name fault as its message and stack.
      /// </summary>
      [Fact]
      public void ShowTaskErrorShowsTheFaultTheTaskSummaryTheErrorStackAndCopiesThem()
      {
         Server server = Sample.Load();
         Vmomi.TaskInfo info = FailedRename(server, "web-02", "web-01");
         string copied = null;
         // Assertion failures inside the callback are held by Ui.Answer and rethrown once the
         // window is gone, so they still fail the test.
         Assert.Equal(1, Ui.Answer<ErrorForm>(() => Dialogs.ShowTaskError(info), form => {
            Assert.Equal("Rename", form.Text);
            Assert.Equal("The name 'web-01' already exists. See the error stack for details.", Text(form, "mMessage"));
            Assert.Equal("web-02", Text(form, "valTarget"));
            Assert.Equal("mgmt-server", Text(form, "valServer"));
            // The stack is open at first; its link folds it away and opens it again.
            TextBox details = Ui.Find<TextBox>(form, "mDetails");
            Assert.True(details.Visible);
            Assert.Equal("Duplicate name: The name 'web-01' already exists.", details.Text);
            Control expander = Ui.Find<Control>(form, "mErrorStackExpander");
            // Each OnClick toggles the stack's visibility: the first click hides it and the second
            // shows it again.
            Raise(expander, "OnClick", EventArgs.Empty);
            Assert.False(details.Visible);
            Raise(expander, "OnClick", EventArgs.Empty);
            Assert.True(details.Visible);

            // Ctrl+C reaches the form through OnKeyDown, and the clipboard is read while the form
            // is still open.
            Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));
            copied = Clipboard.GetText();
         }));
         Assert.Contains("The name 'web-01' already exists. See the error stack for details.", copied);
         Assert.Contains("Target: web-02", copied);
         // The copied text puts the stack on the line after an "Error Stack" heading, not on the
         // heading's own line.
         Assert.Contains("Error Stack" + Environment.NewLine + "Duplicate name: The name 'web-01' already exists.", copied);

         // A task that did not fail shows nothing.
         Vmomi.Task renamed = server.Find<Vmomi.VirtualMachine>("web-02").Rename("web-03");
         // Renaming to a free name succeeds; passing that task's info to ShowTaskError and
         // counting 0 windows shows a successful task produces no window.
         Assert.True(Ui.PumpUntil(() => ((Vmomi.TaskInfo)renamed.GetPropertyValue("info")).State_ == Vmomi.TaskInfo.State.success));
         Assert.Equal(0, Ui.Answer<ErrorForm>(() => Dialogs.ShowTaskError((Vmomi.TaskInfo)renamed.GetPropertyValue("info")), form => { }));
      }

      [Fact]
      public void ErrorsWarningsInfoAndQuestionsShowTheirWindowsUnlessPopupsAreOff()
      {
         Server server = Sample.Load();
         // One refused fault serves both the visible ShowException call and the quiet one further
         // down.
         FaultObject refused = Refused(server);
         Assert.Equal(1, Ui.Answer<ErrorForm>(() => Dialogs.ShowException(refused, "Remove"), form => {
            Assert.Equal("Remove", form.Text);
            Assert.Contains("Required privilege \"Virtual machine > Inventory > Delete\" on Virtual Machine \"build-01\".", Text(form, "mMessage"));
            Assert.StartsWith("Call \"VirtualMachine.Destroy\" for object \"build-01\" on Management Server \"mgmt-server\" failed.",
               Text(form, "mDetails"));
         }));
         // With null as the second argument the caption falls back to "Error", and with no stack
         // the stack's label panel is hidden.
         Assert.Equal(1, Ui.Answer<ErrorForm>(() => Dialogs.ShowError("Disk full", null), form => {
            Assert.Equal("Error", form.Text);
            Assert.Equal("Disk full", Text(form, "mMessage"));
            Assert.False(Ui.Find<Control>(form, "mErrorStackLblPnl").Visible);
         }));
         Assert.Equal(1, Ui.Answer<ErrorForm>(() => Dialogs.ShowWarning(null, "Low space", "2 MB left", "Space"), form => {
            Assert.Equal("Space", form.Text);
            Assert.Equal("Low space", Text(form, "mMessage"));
            Assert.Equal("2 MB left", Text(form, "mDetails"));
            // The details lie between the message and OK, all inside the form.
            Control details = Ui.Find<Control>(form, "mDetails"), ok = Ui.Find<Control>(form, "mOk");
            // Both points are mapped through screen coordinates into the form's client area, so
            // nesting the controls inside panels does not change the comparison.
            int detailsEnd = form.PointToClient(details.PointToScreen(new Point(0, details.Height))).Y;
            int okTop = form.PointToClient(ok.PointToScreen(Point.Empty)).Y;
            // The details must have height, end at or above OK's top, and OK's bottom must lie
            // inside the client area.
            Assert.True(details.Height > 0 && detailsEnd <= okTop && okTop + ok.Height <= form.ClientSize.Height);
         }));
         // Press returns the box's caption and the call's result; for example, pressing No on the
         // yes/no question yields ("Remove", No).
         Assert.Equal(Tuple.Create("Saved", DialogResult.OK), Press(() => Dialogs.ShowInfo("Settings saved", "Saved"), "OK"));
         Assert.Equal(Tuple.Create("Remove", DialogResult.No), Press(() => Dialogs.ShowYesNoQs("Remove web-02?", "Remove"), "No"));
         Assert.Equal(Tuple.Create("Retry", DialogResult.Retry),
            Press(() => Dialogs.ShowWarning("Host busy", "Retry", MessageBoxButtons.RetryCancel, MessageBoxDefaultButton.Button1), "Retry"));

         // With popups off, each call only logs, and a warning answers for the user.
         string log = File.Exists(Log.FileName) ? File.ReadAllText(Log.FileName) : "";
         // The flag is global, so it is reset in finally even if an assertion fails; otherwise
         // later tests would open no windows.
         Dialogs.PopupMessagesEnabled = false;
         try {
            // A count of 0 proves none of the six calls opened any Form.
            Assert.Equal(0, Ui.Answer<Form>(() => {
               Dialogs.ShowError("Quiet error", "Q");
               Dialogs.ShowException(refused);
               Assert.Equal(DialogResult.None, Dialogs.ShowInfo("Quiet info", "Q"));
               // With popups off a yes/no warning returns Yes and a retry/cancel one returns
               // Retry, even though Button2 is the default.
               Assert.Equal(DialogResult.Yes, Dialogs.ShowWarning("Quiet warning", "Q", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2));
               Assert.Equal(DialogResult.Retry, Dialogs.ShowWarning("Quiet retry", "Q", MessageBoxButtons.RetryCancel, MessageBoxDefaultButton.Button2));
               Dialogs.ShowWarning(null, "Quiet details", "none", "Q");
            }, form => { }));
         } finally {
            Dialogs.PopupMessagesEnabled = true;
         }
         // Substring relies on the log only having grown since it was read at the start.
         string logged = File.ReadAllText(Log.FileName).Substring(log.Length);
         Assert.Contains("Q: Quiet error", logged);
         Assert.Contains("Q: Quiet info", logged);
         Assert.Contains("Q: Quiet warning", logged);
         Assert.Contains("Q: Quiet details", logged);
         // The refused fault is logged by its privilege id and entity, not by the wording shown in
         // the window.
         Assert.Contains("VirtualMachine.Inventory.Delete on 'build-01'", logged);
      }

      [Fact]
      public void HintDialogRemembersTheAnswerWhenToldNotToAskAgain()
      {
         // The plain dialog has no saved answer, so it returns the button pressed and shows the
         // given caption.
         Assert.Equal(Tuple.Create("Power", DialogResult.No), Press(() => DialogBox.ShowDialog(
            MessageBoxIcon.Question, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1, "Power off web-01?", "Power"), "No"));

         // A unique value name keeps the saved answer apart from other runs and lets finally
         // delete exactly it.
         string name = "ErrorTests-" + Guid.NewGuid().ToString("N");
         DialogResult result = DialogResult.None;
         // ask sets the "don't ask again" box, presses a button and returns how many boxes opened;
         // result is reassigned on every call, shown or not.
         Func<bool, string, int> ask = (dontAskAgain, button) => Ui.Answer<DialogBox>(() => result = DialogBox.ShowHintDialog(
            MessageBoxIcon.Information, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1,
            "Snapshots take space.", "Hint", name, DialogResult.Yes), box => {
               // The check box is set before the click, so its state is already in place when the
               // button closes the box.
               Ui.Find<CheckBox>(box, "mChbSaveResponse").Checked = dontAskAgain;
               Click(box, button);
            });
         try {
            Assert.Equal(1, ask(false, "No"));
            Assert.Equal(DialogResult.No, result);
            // Told not to ask again, the box keeps its default answer under its name and stays away.
            Assert.Equal(1, ask(true, "Yes"));
            Assert.Equal(DialogResult.Yes, result);
            object kept = null;
            RegKey.GetProp(RegKey.ClientKeys.PREFERENCES_UI_SAVEDRESPONSES, name, ref kept);
            Assert.Equal("Yes", Convert.ToString(kept));
            // No box opens, and ShowHintDialog itself returns the saved Yes although this answer
            // would have pressed No.
            Assert.Equal(0, ask(true, "No"));
            Assert.Equal(DialogResult.Yes, result);
         } finally {
            // DeleteValue with false does not throw when the value is absent, and key is null if
            // the subkey was never created.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKey.ClientKeys.PREFERENCES_UI_SAVEDRESPONSES, true)) {
               if (key != null) {
                  key.DeleteValue(name, false);
               }
            }
         }
      }

      [Fact]
      public void FaultParserTurnsFaultsAndClientErrorsIntoText()
      {
         Server server = Sample.Load();
         // The fault is the Error of the failed rename's TaskInfo, the same fault the task window
         // displays.
         FaultObject duplicate = FailedRename(server, "web-02", "web-01").Error;
         Assert.Equal("The name 'web-01' already exists.", FaultParser.GetMessage(duplicate));
         // BuildTextTree yields one entry here: the message followed by the stack line, as an
         // array of strings.
         Assert.Equal(new[] { "The name 'web-01' already exists.", "Duplicate name: The name 'web-01' already exists." },
            Assert.Single(FaultParser.BuildTextTree(duplicate)));
         // GetFullText ends every line, including the last, with a newline.
         Assert.Equal("The name 'web-01' already exists." + Environment.NewLine + "Duplicate name: The name 'web-01' already exists." + Environment.NewLine,
            FaultParser.GetFullText(duplicate));

         // The client's own failures: internal ones are marked as such, the environment's are not.
         Assert.Equal("An internal error occurred: boom", FaultParser.GetMessage(new InvalidOperationException("boom")));
         Assert.Equal("An internal error occurred: boom", FaultParser.GetFullText(new InvalidOperationException("boom")));
         Assert.Equal("no disk", FaultParser.GetMessage(new IOException("no disk")));
         Assert.False(ErrorInfo.IsInternalError(duplicate));
         Assert.True(ErrorInfo.IsInternalError(new VirtualInfrastructure.Exceptions.InternalError("x")));
         // A TargetInvocationException is judged by its inner exception: a NullReferenceException
         // counts as internal, an UnauthorizedAccessException does not.
         Assert.True(ErrorInfo.IsInternalError(new TargetInvocationException(new NullReferenceException())));
         Assert.False(ErrorInfo.IsInternalError(new TargetInvocationException(new UnauthorizedAccessException())));
         // A null argument yields false rather than throwing.
         Assert.False(ErrorInfo.IsInternalError(null));
      }

      [Fact]
      public void AsyncErrorShowsAFailedCallUnderItsCaptionAndReportsOneThatWorked()
      {
         Server server = Sample.Load();
         MethodInvocation done = null;
         // The handler records the MethodInvocation passed when an asynchronous call completes.
         NotifyHandler<MethodInvocation> completed = mi => done = mi;
         AsyncError.AsyncOperationCompleted += completed;
         try {
            bool shown = false;
            Assert.Equal(1, Ui.Answer<ErrorForm>(() => {
               // Destroy returns at once; pumping until the callback sets shown keeps show()
               // running until the error window has opened and been answered.
               server.Find<Vmomi.VirtualMachine>("build-01").Destroy(AsyncError.Handler);
               Ui.PumpUntil(() => shown);
            }, form => {
               shown = true;
               Assert.Contains("build-01", form.Text);
               Assert.Contains("VirtualMachine.Inventory.Delete", Text(form, "mMessage"));
            }));
            // done stays null, so a failed call does not raise AsyncOperationCompleted.
            Assert.Null(done);

            // The silent handler only logs the failure.
            long logged = new FileInfo(Log.FileName).Length;
            Assert.Equal(0, Ui.Answer<Form>(() => {
               server.Find<Vmomi.VirtualMachine>("build-01").Destroy(AsyncError.SilentHandler);
               // The silent handler's only visible effect is the log growing, so the test pumps
               // until the file length passes the saved size.
               Ui.PumpUntil(() => new FileInfo(Log.FileName).Length > logged);
            }, form => { }));
            Assert.Contains("mgmt-server: Vmomi.Fault.NoPermission", File.ReadAllText(Log.FileName).Substring((int)logged));
            Assert.Null(done);

            Vmomi.VirtualMachine off = server.Find<Vmomi.VirtualMachine>("web-02");
            off.Destroy(AsyncError.Handler);
            // Destroying web-02 succeeds; the event then reports that same object as Target and a
            // null Error.
            Assert.True(Ui.PumpUntil(() => done != null));
            Assert.Same(off, done.Target);
            Assert.Null(done.Error);
         } finally {
            // The event is static, so unsubscribing in finally keeps this handler from outliving
            // the test.
            AsyncError.AsyncOperationCompleted -= completed;
         }
      }

      [Fact]
      public void ErrorFormLinkBundlesTheLogAndTheSummaryIntoAnErrorReport()
      {
         string oldLog = Log.FileName;
         // A fresh log file lets the test assert the report contains exactly this file; the old
         // name is restored in finally.
         Log.FileName = Path.Combine(Path.GetTempPath(), "ErrorTests-" + Guid.NewGuid().ToString("N") + ".log");
         string zip = null;
         try {
            // An internal exception shows the error form with a visible link for sending a report.
            Assert.Equal(1, Ui.Answer<ErrorForm>(() => Dialogs.ShowException(new InvalidOperationException("List index out of range")), form => {
               Assert.Equal("An internal error occurred: List index out of range", Text(form, "mMessage"));
               LinkLabel send = Ui.Find<LinkLabel>(form, "mSend");
               Assert.True(send.Visible);
               // This inner Answer runs inside the outer callback: the report window opens a
               // nested modal loop while the error form is still open.
               Assert.Equal(1, Ui.Answer<ReportErrorForm>(
                  () => Raise(send, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(send.Links[0])), report => {
                     // The report lists only the current log file.
                     Assert.Equal(new object[] { Log.FileName }, Ui.Find<ListBox>(report, "mFiles").Items.Cast<object>());
                     Ui.Find<Button>(report, "mCreate").PerformClick();
                     // After Create the bundle's path is read from the report window; the test
                     // unpacks it after both windows close.
                     zip = Text(report, "mBundlePath");
                  }));
            }));
            string dir = Path.Combine(Path.GetTempPath(), "ErrorTests-" + Guid.NewGuid().ToString("N"));
            ZipHelper.Unzip(zip, dir);
            Assert.Contains("List index out of range", File.ReadAllText(Path.Combine(dir, Path.GetFileName(Log.FileName))));
            string summary = File.ReadAllText(Path.Combine(dir, "summary.txt"));
            // summary.txt starts with the exception's type and message and carries the shown text
            // under a "Details:" heading.
            Assert.StartsWith("System.InvalidOperationException: List index out of range", summary);
            Assert.Contains("Details:" + Environment.NewLine + "An internal error occurred: List index out of range", summary);
         } finally {
            // zip stays null if the report never produced a bundle, so only a bundle that exists
            // is deleted.
            if (zip != null) {
               File.Delete(zip);
            }
            File.Delete(Log.FileName);
            Log.FileName = oldLog;
         }
      }
   }
}
