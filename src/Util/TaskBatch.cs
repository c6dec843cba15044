/*
 * Collects server tasks and asynchronous tasks, counts their completions and reports the failures
 * once every task has reported. Callers add tasks and then call DoneAddingTasks. Each
 * BatchTaskInfo reports back through NotifyTaskCompleted. The first time the completed count
 * equals the task count after adding is closed, the failure list is built, and then either the
 * Completed subscribers run or ShowDialog reports the errors. A batch with no tasks completes
 * inside DoneAddingTasks. Static test settings can turn successful tasks into synthetic failures
 * before reporting.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using VirtualInfrastructure;
using VirtualInfrastructure.Exceptions;
using VirtualInfrastructure.Utils;
using V = VirtualInfrastructure;

using Fr=VpxClientCommon.Fault.Strings;
using Res = VpxClientCommon.VpxClientCommonStrings;
using Vim=VirtualInfrastructure;
using VpxClient.Common;
using VpxClientCommon.Forms;


namespace VpxClientCommon.Util
{


   public class TaskBatch : ITaskBatchInfo, TaskCompletionNotifier
   {
      public TaskBatch()
      {
         // Captures the creator's call stack, skipping the constructor's own frame, so the error
         // report can show where the batch was made.
         _stackTrace = new StackTrace(1);
      }

      public event CompletedHandler<TaskBatch> Completed;

      public static int TestFailureCount
      {
         get { return _testFailureCount; }
         set { _testFailureCount = value; }
      }

      public static int TestWrapLen
      {
         get { return _testWrapLen; }
         set { _testWrapLen = value; }
      }

      public IWin32Window Owner
      {
         get
         {
            // Lets Dialogs supply an owner window when none was set; the resolved window is kept
            // in _owner.
            Dialogs.ResolveOwner(ref _owner);
            return _owner;
         }
         set
         {
            _owner = value;
         }
      }

      public string Title
      {
         get { return _title; }
         set { _title = value; }
      }

      string ITaskBatchInfo.Message
      {
         get
         {
            // For example, 2 failures out of 5 tasks fill the prompt with 2 and 5.
            return string.Format(Fr.ErrorForm_MultiError_Prompt, FailedTasks.Count, TaskCount);
         }
      }

      public int TaskCount
      {
         get { return _tasks.Count; }
      }

      public V.Utils.ReadOnlyList<BatchTaskInfo> FailedTasks
      {
         // Returns a read-only list over the failures. It stays empty until all tasks have
         // completed, because only the completion path fills it.
         get { return new ImmutableList<BatchTaskInfo>(_failedTasks); }
      }

      public void AddTask(object target, Vmomi.Task task)
      {
         Add(new BatchTaskInfo(this, target, task));
      }

      public BatchTaskInfo AddAsyncTask(object target)
      {
         BatchTaskInfo info = new BatchTaskInfo(this, target);
         Add(info);
         return info;
      }

      private void Add(BatchTaskInfo task)
      {
         // Adding is closed by DoneAddingTasks, so the completion check cannot fire while tasks
         // are still arriving.
         if (_doneAdding)
            throw new System.InvalidOperationException("You cannot add a task to the task batch after DoneAddingTasks is called.");

         _tasks.Add(task);
      }

      public void DoneAddingTasks()
      {
         _doneAdding = true;
         OnTaskListUpdate();
      }

      void TaskCompletionNotifier.NotifyTaskCompleted(BatchTaskInfo task)
      {
         // Each task is expected to report once, since this count is compared directly with
         // TaskCount.
         _completedTasks++;
         // When no title was set, the first completed task that has server task info supplies it.
         if (_title == null && task.TaskInfo != null)
         {
            _title = EventHelper.GetTaskDescription(task.TaskInfo);
         }
         OnTaskListUpdate();
      }

      private void OnTaskListUpdate()
      {
         // _notified keeps the completion path to a single run. DoneAddingTasks also calls this
         // method, so a batch that is empty or already finished completes there.
         if (_doneAdding == true && _completedTasks == TaskCount && !_notified)
         {
            _notified = true;
            OnAllTasksCompleted();
         }
      }

      private void OnAllTasksCompleted()
      {
         // Named failures are sorted by target name after unnamed ones; failures with the same
         // target name keep the order they were added in.
         List<BatchTaskInfo> namedTasks = new List<BatchTaskInfo>();
         // Failures with no target name get the first numbers, in task order.
         foreach (BatchTaskInfo task in _tasks)
         {
            if (task.Error != null)
            {
               string targetName = task.TargetName;
               if (targetName == null)
                  AddFailedTask(task);
               else
                  namedTasks.Add(task);
            }
         }
         foreach (BatchTaskInfo task in System.Linq.Enumerable.OrderBy(namedTasks, t => t.TargetName, Comparer<string>.Default))
         {
            AddFailedTask(task);
         }
         
         AddTestData();
         OnCompleted();
      }

      private void AddTestData()
      {
         // Injection needs at least two tasks and a TestFailureCount of two or more. With the
         // default of zero, nothing changes.
         bool add = _tasks.Count >= 2 && TestFailureCount >= 2;
         if (add == false)
            return;

         foreach (BatchTaskInfo task in _tasks)
         {
            // Stops once real plus injected failures reach TestFailureCount. For example, 1 real
            // failure and a count of 3 turn at most 2 successful tasks into failures.
            if (_failedTasks.Count >= TestFailureCount)
               break;

            if (task.Error == null)
            {
               task.Error = new Vmomi.Fault.InvalidLogin("Test Error this did not come from the server.  Testing one, two, three." + UnitTestHelper.GenerateLenString(TestWrapLen));
               AddFailedTask(task);
            }
         }
      }

      private void AddFailedTask(BatchTaskInfo task)
      {
         // Numbers are 1-based in the order the failures are added, which is also the report
         // order.
         task.ErrorNumber = _failedTasks.Count + 1;
         _failedTasks.Add(task);
      }

      private void OnCompleted()
      {
         try
         {
            // With no subscriber the batch reports its own errors; a subscriber takes over
            // reporting entirely.
            if (Completed == null)
            {
               ShowDialog();
            }
            else
            {
               Completed(this);
            }
         }
         catch (System.Exception ex)
         {
            Dialogs.ShowException(ex);
         }
      }

      /// <summary>
      /// Reports the failed tasks of the batch, if any, to the user and to the log.
      /// This function should run on the UI thread.
      /// </summary>
      public void ShowDialog()
      {
         try
         {
            ReadOnlyList<BatchTaskInfo> failedTasks = FailedTasks;

            if (failedTasks == null || failedTasks.Count == 0)
               return;

            else if (failedTasks.Count == 1 && _tasks.Count == 1)
            {
               // A batch of one task that failed gets the single-error dialog with that task's
               // info and error instead of the batch form.
               ErrorInfo info = new ErrorInfo();
               info.Owner = Owner;
               info.TaskInfo = failedTasks[0].TaskInfo;
               info.Error = failedTasks[0].Error;
               info.Title = Title;
               Dialogs.ShowException(info);
               return;
            }

            // Failures caused by thread abort, thread interruption or AppDomain unload suppress
            // both the log entry and the form.
            if (IsUnloadError) return;

            if (string.IsNullOrEmpty(Title))
            {
               Title = Res.VpxClientCommon_Util_Error;
            }

            Title = Dialogs.EmbedHostNameInCaption(Title);

            System.Text.StringBuilder details = new System.Text.StringBuilder();
            details.AppendFormat("{0}: {1}", Title, ((ITaskBatchInfo)this).Message);
            details.AppendLine();

            int errorNum = 0;
            // Each failure adds a numbered section: its task info when present, otherwise the
            // exception text.
            foreach (BatchTaskInfo taskInfo in FailedTasks)
            {
               details.AppendFormat("Failed Task #{0}", ++errorNum);
               details.AppendLine();

               if (taskInfo.TaskInfo != null)
               {
                  if (string.IsNullOrEmpty(taskInfo.ErrorMessage) == false)
                  {
                     details.AppendFormat("Message: {0}, ", taskInfo.ErrorMessage);
                     details.AppendLine();
                  }
                  
                  Dialogs.DumpTaskInfo(details, taskInfo.TaskInfo);
               }
               else if (taskInfo.Error != null)
               {
                  details.Append( taskInfo.Error);
               }
            }

            // The StringWriter appends to the same builder, so the creation stack trace lands at
            // the end of the details.
            using (System.IO.StringWriter sw = new System.IO.StringWriter(details))
            {
               Log.WriteStackTrace(sw, _stackTrace, true);
            }

            Log.Trace(details.ToString(), "ShowExcp", Log.TraceType.Dialog | Log.TraceType.Error);

            // Logging happens before this check, so a hidden dialog still leaves a trace.
            if (HideErrorDialog)
               return;

            ErrorForm.ShowDialog(this);
           
         }
         catch (System.Exception ex)
         {
            Log.Trace(ex);
         }
      }


      private bool IsUnloadError
      {
         get
         {
            foreach (BatchTaskInfo task in _failedTasks)
            {
               System.Exception ex = task.Error;

               // One such failure anywhere in the batch is enough.
               if (ex is System.Threading.ThreadAbortException
                   || ex is System.Threading.ThreadInterruptedException
                   || ex is System.AppDomainUnloadedException)
               {
                  return true;
               }
            }
            return false;
         }
      }


      private bool HideErrorDialog
      {
         get
         {
            if (Dialogs.PopupMessagesEnabled == false)
               return true;

            int errorsToSilentlyIgnore = 0;

            foreach (BatchTaskInfo taskInfo in _failedTasks)
            {
               if (taskInfo.Error is SilentException)
               {
                  ++errorsToSilentlyIgnore;
               }
            }

            // The form is hidden when every failure is a SilentException. Zero failures also pass
            // this test, but ShowDialog returns before reaching it.
            if (errorsToSilentlyIgnore == _failedTasks.Count)
               return true;

            return false;
         }
      }

      private readonly System.Collections.Generic.List<BatchTaskInfo> _tasks = new System.Collections.Generic.List<BatchTaskInfo>();
      private readonly System.Collections.Generic.List<BatchTaskInfo> _failedTasks = new System.Collections.Generic.List<BatchTaskInfo>();

      private IWin32Window _owner;
      private string _title;
      private int _completedTasks;
      private bool _doneAdding;
      private bool _notified;
      private StackTrace _stackTrace;

      /// <summary>
      /// These are static, so the test settings apply to every batch in the process.
      /// </summary>
      private static int _testFailureCount;
      private static int _testWrapLen;
   }
}
