/*
 * Static front end for the application's message boxes and error dialogs. Each Show* overload
 * funnels into one full overload that fills a default caption, appends the single host name
 * through EmbedHostNameInCaption, writes the text to the log, and only then shows a dialog. The
 * static PopupMessagesEnabled flag is shared by all of them; when it is false, the methods stop
 * after logging and return a fixed answer instead of asking the user. Errors and exceptions are
 * wrapped in an ErrorInfo and handed to ErrorForm, while warnings, information, plain messages and
 * yes/no questions use MessageBox, with the owner falling back to the active form. Task failures
 * are logged with a dump of their TaskInfo.
 */
#region Namespace Imports

using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

using VirtualInfrastructure.Soap;
using VpxClientCommon.Fault;
using static VirtualInfrastructure.Utils.Log;
using VpxClientCommon.Forms;

#endregion


namespace VpxClientCommon.Util
{
   /// <summary>
   /// Provides services to show error message dialogs
   /// </summary>
   /// <threadsafety static="true" instance="false"/>
   /// <remarks>Stikcy warnings should use ErrorForm with MessageBoxButton check
   /// <see cref="uCheckPanel"/></remarks>
   public class Dialogs
   {
      /// <summary>
      /// Fill in the owner in case it is not provided
      /// </summary>
      internal static void ResolveOwner( ref IWin32Window owner)
      {
         // The caller's variable is replaced through ref, so later code sees the resolved window.
         // Form.ActiveForm is null when no form of the application is active, and in that case the
         // owner stays null.
         if( owner == null)
         {
            owner = Form.ActiveForm;
         }
      }

      /// <summary>
      /// Appends Hostname to window caption.
      /// </summary>
      /// <param name="caption">window caption</param>
      /// <returns>modified caption</returns>
      internal static string EmbedHostNameInCaption(string caption)
      {
         // With no host name the caption is returned unchanged. Otherwise the caption and host
         // name are inserted into a localized format string, so a null caption still yields text
         // here.
         return string.IsNullOrEmpty(SingleHostName) ? caption :
          string.Format(VpxClientCommonStrings.VpxClientCommon_Util_SingleHostMessageCaptionFormat, caption, SingleHostName);
      }

      #region ShowError

      /// <summary>
      /// The short overloads only supply a null owner and/or caption and forward to the full
      /// ShowError.
      /// </summary>
      public static void ShowError(string text)
      {
         ShowError(null, text, null);
      }

      public static void ShowError(string text, string caption)
      {
         ShowError(null, text, caption);
      }

      public static void ShowError(IWin32Window owner, string text)
      {
         ShowError(owner, text, null);
      }

      public static void ShowError(IWin32Window owner, string text, string caption)
      {
         // Hmm, adding silly default "Error" here just seems wrong.
         if( string.IsNullOrEmpty( caption ) )
         {
            caption = VpxClientCommonStrings.VpxClientCommon_Util_Error;
         }

         // The host name is added after the default is chosen, so the default caption also carries
         // it.
         caption = EmbedHostNameInCaption(caption);

         // Logging happens before the popup check, so errors are recorded even when no dialog is
         // shown.
         Trace(text, caption, "ShowErr", TraceType.Error);

         if( !PopupMessagesEnabled)
         {
            return;
         }
         // The owner is resolved here, although the ErrorInfo.Owner getter would also fall back to
         // the active form.
         ResolveOwner(ref owner);

         ErrorInfo ei = new ErrorInfo();
         ei.Owner = owner;
         ei.Title = caption;
         ei.ErrorMessage = text;

         ErrorForm.ShowDialog(ei);
      }

      /// <summary>
      /// Shared switch read by the Show methods; setting it to false turns the dialogs into
      /// log-only calls.
      /// </summary>
      public static bool PopupMessagesEnabled = true;
      /// <summary>
      /// When non-empty, this value is appended to dialog captions through EmbedHostNameInCaption.
      /// </summary>
      public static string SingleHostName = null;
      public static bool ForceShowStack = false;
      public static bool ExpandErrorStack = true;
      /// <summary>
      /// Writes "caption: text" to the log, or only the text when the caption is null or empty. The
      /// entry is tagged with the short log caption that names the calling method.
      /// </summary>
      private static void Trace(string text, string caption,
         string logCaption, TraceType tt)
      {
         string traceContent = text;
         if( !string.IsNullOrEmpty( caption ) )
         {
            traceContent = caption + ": " + text;
         }

         VirtualInfrastructure.Utils.Log.Trace(traceContent, logCaption, tt);
      }
      #endregion  // ShowError

      #region ShowWarning
      public static DialogResult ShowWarning(string text,
         string caption)
      {
         return ShowWarning(null, text, caption);
      }

      public static DialogResult ShowWarning(IWin32Window owner,
         string text, string caption)
      {
         return ShowWarning(owner, text, caption,
            MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
      }

      public static DialogResult ShowWarning(string text, string caption,
         MessageBoxButtons btns, MessageBoxDefaultButton defaultBtn)
      {
         return ShowWarning(null, text, caption, btns, defaultBtn);
      }

      public static DialogResult ShowWarning(IWin32Window owner,
         string text, string caption, MessageBoxButtons btns,
         MessageBoxDefaultButton defaultBtn)
      {
         // Unlike ShowError, the warning is logged under the caller's caption before any default
         // or host name is applied.
         Trace(text, caption, "ShowWarn", TraceType.Information);

         if( !PopupMessagesEnabled )
         {
            // only returns no cancel because it's line the lowest impact.
            if( btns == MessageBoxButtons.OK || 
                  btns == MessageBoxButtons.OKCancel )
            {
               return DialogResult.OK;
            }
            else if( btns == MessageBoxButtons.YesNo || 
                          btns == MessageBoxButtons.YesNoCancel )
            {
               return DialogResult.Yes;
            }
            else if( btns == MessageBoxButtons.AbortRetryIgnore )
            {
               return DialogResult.Ignore;
            }
            else if( btns == MessageBoxButtons.RetryCancel )
            {
               return DialogResult.Retry;
            }
            else
            {
               return DialogResult.None;
            }
         }

         // if caption is empty then fill in with default caption
         caption = EmbedHostNameInCaption(caption);
         // Only a null caption gets the default warning caption, and only when no host name is
         // set; an empty caption stays empty.
         if (caption == null)
         {
            caption = VpxClientCommonStrings.Common_Util_Warning;
         }

         ResolveOwner(ref owner);

         // MessageBox.Show returns the button the user pressed, and that becomes this method's
         // result.
         return MessageBox.Show(owner, text, caption,
            btns, MessageBoxIcon.Warning,
            defaultBtn);
      }

      /// <summary>
      /// With popups disabled, the warning is only logged.
      /// </summary>
      public static void ShowWarning(IWin32Window owner,
          string message, string details, string title)
      {
         // Message and details are joined into one logged text; for example, message "Disk full"
         // and details "x" give two lines ending in "Details: x".
         StringBuilder b = new StringBuilder();
         b.AppendLine(message);
         b.AppendFormat("Details: {0}", details);

         Trace(b.ToString(), title, "ShowWarn", TraceType.Information);
         if( !PopupMessagesEnabled )
         {
            return;
         }
         // Unlike the other overloads, the owner is passed on without ResolveOwner and the title
         // is passed without a host name.
         ErrorForm.ShowWarning(owner, message, details, title);
      }

      #endregion  // ShowWarning

      #region ShowException

      /// <summary> Shows the error of a task.
      ///   Wraps the task on a simple ErrorInfo Class. </summary>
      ///
      /// <param name="ti"> Information describing the task. </param>
      public static void ShowTaskError(Vmomi.TaskInfo ti)
      {
         // A task without an error has nothing to show, so it is skipped. The ErrorInfo derives
         // Error, Title and message from the task lazily.
         if( ti == null || ti.Error == null )
         {
            return;
         }
         ShowException( new ErrorInfo { TaskInfo = ti} );
      }

      /// <summary>
      /// Takes a prepared ErrorInfo as is; its Error, Title and message may be set or left to be
      /// derived from TaskInfo.
      /// </summary>
      public static void ShowException(ErrorInfo error)
      {
         ShowExceptionImpl( error );
      }

      public static void ShowException(Exception e)
      {
         ShowException(null, e, null);
      }

      public static void ShowException(Exception e, string caption)
      {
         ShowException(null, e, caption);
      }

      public static void ShowException(IWin32Window owner, Exception e)
      {
         ShowException(owner, e, null);
      }

      /// <summary>
      /// A null caption lets the ErrorInfo.Title getter fall back to a VIException's own title
      /// before the default error caption is used.
      /// </summary>
      public static void ShowException(IWin32Window owner, Exception e,  string caption)
      {
         ErrorInfo ei = new ErrorInfo();
         ei.Owner = owner;
         ei.Error = e;
         ei.Title = caption;

         ShowExceptionImpl(ei);
      }

      /// <summary>
      /// ErrorInfo is a struct, so the title and the lazily computed message set here live in this
      /// copy, which is then handed to ErrorForm. The caller's own value is not changed.
      /// </summary>
      public static void ShowExceptionImpl(ErrorInfo info)
      {
         // Error is read through the ErrorInfo getter, so for a task it is the task's error.
         Exception e = info.Error;

         // Ignore these exceptions
         if (e is System.Threading.ThreadAbortException ||
            (e is System.Threading.ThreadInterruptedException) ||
            (e is AppDomainUnloadedException))
         {
            // These exceptions return before logging, so they leave neither a log entry nor a
            // dialog.
            return;
         }

         // Reading Title first lets the getter derive it from TaskInfo or a VIException; the
         // default applies only if the result is still empty.
         if (string.IsNullOrEmpty(info.Title))
         {
            //Hmm, adding sill default "Error" here just seems wrong?
            info.Title = VpxClientCommonStrings.VpxClientCommon_Util_Error;
         }

         // The host name is appended after the default, so both paths carry it.
         info.Title = EmbedHostNameInCaption(info.Title);

         StringBuilder sb = new StringBuilder();
         // Reading ErrorMessage fills it from the task's custom message or from the exception, so
         // the log shows the same text the dialog will.
         sb.AppendFormat("{0}: {1}", info.Title, info.ErrorMessage);
         sb.AppendLine();

         if( info.TaskInfo != null )
         {
            Vmomi.TaskInfo ti = info.TaskInfo;
            // When the shown message came from the task rather than the exception, the exception's
            // own message is logged as well, so neither is lost.
            if( info.ErrorMessage != info.Error.Message )
            {
               sb.AppendFormat("Original Message: {0}, ", info.Error.Message);
               sb.AppendLine();
            }
            DumpTaskInfo( sb, ti );
         }
         // The log entry is written with the exception itself, before the popup and silent checks,
         // so suppressed errors still reach the log.
         VirtualInfrastructure.Utils.Log.Trace(sb.ToString(), info.Error, "ShowExcp");

         if( !PopupMessagesEnabled)
         {
            return;
         }

         // A SilentException is logged but never shown to the user.
         if (e is VirtualInfrastructure.Exceptions.SilentException)
         {
            return;
         }

         ErrorForm.ShowDialog(info);
      }

      /// <summary>
      /// Appends one line with the task's description id, start time, target name and target Guid.
      /// It then appends the whole TaskInfo as XML through a StringWriter that writes straight into
      /// the same builder.
      /// </summary>
      internal static void DumpTaskInfo( StringBuilder sb, Vmomi.TaskInfo taskInfo )
      {
         sb.AppendFormat("DescId: {0}, ", taskInfo.DescriptionId);
         sb.AppendFormat("Time: {0}, ", taskInfo.StartTime);
         // The target is optional: a missing result, an empty display name or a null entity just
         // leaves that part out.
         EventHelper.TaskTargetResult? ttResult = EventHelper.GetTaskTarget(taskInfo);
         if( ttResult != null )
         {
            EventHelper.TaskTargetResult tt = ttResult.Value;
            if( !String.IsNullOrEmpty( tt.DisplayName ) )
            {
               sb.AppendFormat( "Target: {0}, ", tt.DisplayName );
            }

            if ( tt.Entity != null)
            {
                sb.AppendFormat("Target Guid: ({0})", tt.Entity.Guid);
            }
         }
         sb.AppendLine();
 
         // Disposing the StringWriter does not dispose the StringBuilder, so sb stays usable by
         // the caller after the block.
         using( var stringWriter = new StringWriter(sb) )
         {
            SoapLogger.WriteXml(stringWriter, "TaskInfo", taskInfo );
         }         
      }

      #endregion ShowException

      #region ShowInfo
      public static DialogResult ShowInfo(string text)
      {
         // A fixed caption literal is used when the caller gives none.
         return ShowInfo(null, text, "vSphere Client");
      }

      public static DialogResult ShowInfo(string text, string caption)
      {
         return ShowInfo(null, text, caption);
      }

      /// <summary>
      /// Unlike ShowWarning, a null caption gets no default here. With popups disabled the result
      /// is None rather than OK.
      /// </summary>
      public static DialogResult ShowInfo(IWin32Window owner, string text, string caption)
      {
         caption = EmbedHostNameInCaption(caption);
         
         Trace(text, caption, "ShowInfo", TraceType.Information);

         if( !PopupMessagesEnabled )
         {
            return DialogResult.None;
         }

         ResolveOwner(ref owner);

         return MessageBox.Show( 
            owner, text, caption,
            MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      #endregion ShowInfo

      #region ShowMessage
      public static DialogResult ShowMessage(string text, string caption)
      {
         return ShowMessage(null, text, caption);
      }

      public static DialogResult ShowMessage(IWin32Window owner,
         string text, string caption)
      {
         caption = EmbedHostNameInCaption(caption);

         // Logged at Trace level, which is lower than the Information level used for info boxes.
         Trace(text, caption, "ShowMsg", TraceType.Trace);

         if( !PopupMessagesEnabled )
         {
            return DialogResult.None;
         }

         ResolveOwner(ref owner);

         return MessageBox.Show( 
            owner, text, caption,
            MessageBoxButtons.OK,  MessageBoxIcon.None );
      }

      #endregion ShowMessage

      #region ShowYesNoQs
      public static DialogResult ShowYesNoQs(string text, string caption)
      {
         return ShowYesNoQs(null, text, caption);
      }

      public static DialogResult ShowYesNoQs(IWin32Window owner,
         string text, string caption)
      {
         caption = EmbedHostNameInCaption(caption);
         
         Trace(text, caption, "ShowYNQ", TraceType.Information);

         // With popups disabled, no dialog is shown and the default answer No is returned.
         if( !PopupMessagesEnabled )
         {
            return DialogResult.No;
         }

         // The dialog is shown with the caller's owner as given, before ResolveOwner runs.
         // Button2 makes No the default answer.
         DialogResult result =  MessageBox.Show( 
            owner, text, caption,
            MessageBoxButtons.YesNo,  MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button2);
         ResolveOwner(ref owner);
         // The chosen answer is logged in a second entry, so the log records both the question and
         // the response.
         Trace(text + " - selected: " + result, caption, "ShowYNQ", TraceType.Information);

         return result;
      }

      #endregion ShowYesNoQs

      #region ShowWebPage

      /// <summary>
      /// Opens the url in the system's default handler for its protocol via rundll32 and url.dll's
      /// FileProtocolHandler. Null or empty input does nothing.
      /// </summary>
      public static void ShowWebPage(string url)
      {
         if (string.IsNullOrEmpty(url))
         {
            return;
         }

         // The url is appended to a command line, where a quote could end the argument early. It
         // is rejected with an exception rather than escaped.
         if (url.Contains("\""))
         {
            throw new ArgumentException("The url should not contain quotes", "url");
         }
         // Spaces are percent-encoded before the url is placed on the command line; for example,
         // "a b.html" becomes "a%20b.html".
         url = url.Replace(" ", "%20");
         Process process = new Process();
         process.StartInfo.FileName = @"rundll32.exe";
         process.StartInfo.Arguments = @"url.dll, FileProtocolHandler " + url;
         // UseShellExecute false starts rundll32.exe directly as a process rather than through the
         // shell.
         process.StartInfo.UseShellExecute = false;
         try
         {
            process.Start();
         }
         catch (Exception e)
         {
            // A failure to start is logged as a silent error and then reported to the user through
            // ShowException, which logs it again together with the exception.
            VirtualInfrastructure.Utils.Log.Trace(
               string.Format("Error openning Url: {0}", url), VirtualInfrastructure.Utils.Log.TraceType.Error | VirtualInfrastructure.Utils.Log.TraceType.Silent);
            ShowException(e);
         }
      }

      #endregion
   }
}
