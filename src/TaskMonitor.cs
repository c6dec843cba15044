using System;
using System.Windows.Forms;
using System.Threading;

using Vim = VirtualInfrastructure;
using Vmodl = Vmomi;

namespace VpxClientCommon
{
   /// <summary>
   /// Provides methods and events to monitor a task on VC.
   /// </summary>
   public class TaskMonitor
   {
      /// <summary>
      /// These are the options that control TaskMonitor's behaviour.
      /// </summary>
      [Flags]
      public enum Options
      {
         None               = 0,
         ShowResult         = 1,
         WaitForCompletion  = 2,
      }

      public delegate void TaskCompletionHandler(TaskMonitor taskMonitor);
      private static TaskCompletionHandler sAnyTaskCompletion;
      private TaskCompletionHandler mTaskCompletion;

      public delegate void TaskProgressHandler(TaskMonitor taskMonitor);
      private TaskProgressHandler mTaskProgress;

      /// <summary>
      /// Enable or disable the taskMonitor
      /// </summary>
      public bool Enabled
      {
         get { return mEnabled; }
         // Disabling runs Cleanup at once and ends any blocking wait in the Task setter. Enabling
         // again does not recreate the filter or restore removed handlers.
         set
         {
            mEnabled = value;
            if (!this.Enabled)
            {
               this.Cleanup();
            }
         }
      }

      private static readonly int SLEEP_INTERVAL = 50;  // in milliseconds.

      /// <summary>
      /// By default errors are shown and the caller is not blocked.
      /// </summary>
      private Options mOptions = Options.ShowResult;

      //indicate if the taskMonitor is enabled
      private bool mEnabled = true;

      private Vim.UpdatesManager mUpdatesManager;

      /// <summary>
      ///
      /// Invoked when the state of the task monitored changes to success or error.
      /// This is a static event which means that it will be sent for the completion of any task.
      /// <p/>
      /// The instance events such as <see cref="OnTaskCompletion"/>, will be sent only for
      /// the tasks monitored for the specific instance.
      /// </summary>
      public static event TaskCompletionHandler OnAnyTaskCompletion
      {
         // These accessors are synchronized so that subscriptions from several threads do not lose
         // each other's delegates. The invocation points, however, read the field without a lock.
         [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add { sAnyTaskCompletion += value; }
         [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove { sAnyTaskCompletion -= value; }
      }

      /// <summary>
      ///
      /// Invoked when the state of the monitored task changes to success or error.
      /// </summary>
      /// <seealso cref="OnAnyTaskCompletion"/>
      public event TaskCompletionHandler OnTaskCompletion
      {
         [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add { mTaskCompletion += value; }
         [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove { mTaskCompletion -= value; }
      }

      /// <summary>
      ///
      /// Invoked when the progress of the monitored task changes on VC. If the task
      /// is updating its progress information, its not applicable.
      /// </summary>
      /// <seealso cref="OnAnyTaskCompletion"/>
      public event TaskProgressHandler OnTaskProgress
      {
         [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add { mTaskProgress += value; }
         [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove { mTaskProgress -= value; }
      }

      /// <summary>
      /// Function that determines TaskMonitor's behaviour such as whether to show error.
      /// </summary>
      public Options Settings
      {
         get { return mOptions; }
         set { mOptions = value; }
      }

      private bool mTaskCompleted = false;

      private Vmodl.TaskInfo mTaskInfo;
      /// <summary>
      /// The task info structure. Can be used to retreive information about the task.
      /// </summary>
      public Vmodl.TaskInfo TaskInfo
      {
         get { return mTaskInfo; }
      }

      /// <summary>
      /// The task monitored by TaskMonitor
      /// </summary>
      /// <remarks>
      /// <para>The task can be watched in either synchronous or asynchronous mode.
      /// <p/>
      /// In synchronous mode the thread will block until the task is completed. Pending
      /// events will be processed on the thread while the thread is blocked.
      /// <p/>
      /// In asynchronuous mode the thread will not be blocked. The task completion
      /// states (success or error) of the task are handled through events.
      /// </para>
      /// </remarks>
      public Vmodl.Task Task
      {
         // Changing to a different task first drops the update filter of the previous one, so a
         // monitor follows at most one task. Assigning the same task again does nothing, and
         // assigning null only stops monitoring without clearing the stored task.
         set
         {
            if (value == _task)
               return;

            if (mUpdatesManager != null)
            {
               mUpdatesManager.RemoveAssociatedFilters(OnUpdates);
            }

            if(value == null)
               return;

            this._task = value;
            mUpdatesManager = this._task.Service.UpdatesManager;
            this.CreateFilter(this._task);

            // With WaitForCompletion the setter blocks the caller but keeps pumping the message
            // loop, so update callbacks and UI events still run and can re-enter this object. The
            // loop also ends if the monitor is disabled or the updates manager is disabled, so
            // returning does not prove the task finished.
            if ((mOptions & Options.WaitForCompletion) != 0)
            {
               while (!mTaskCompleted && mEnabled && mUpdatesManager.Enabled)
               {
                  Application.DoEvents();
                  // Each turn of the wait handles pending window messages and then sleeps 50 ms. A
                  // task that completes within a few hundred milliseconds ends the loop in a
                  // handful of turns.
                  Thread.Sleep(SLEEP_INTERVAL);
               }
            }
         }
      }

      private Vmodl.Task _task;

      private Vim.MethodInvocation mMI;
      /// <summary>
      /// The invocation structure that produced this task.
      /// </summary>
      public Vim.MethodInvocation MethodInvocation
      {
         get { return mMI; }
         set { mMI = value; }
      }

      private void CreateFilter(Vim.ManagedObject task)
      {
         Vim.UpdatesManager mgr = mUpdatesManager;

         Vmodl.Core.PropertyCollector.FilterSpec filterSpec =
            Vmodl.Core.PropertyCollector.FilterSpec.NewInstance();

         Vmodl.Core.PropertyCollector.ObjectSpec objSpec =
            Vmodl.Core.PropertyCollector.ObjectSpec.NewInstance();

         objSpec.Obj = task;
         filterSpec.ObjectSet.Append(objSpec);

         filterSpec.PropSet = Vim.Utils.PropertyCollectorOps.ToPropSpecs(
                                 VmomiSupport.MetaTypes.Vmomi.Task.PropertyPath.Info);

         mgr.CreateFilter(OnFilterCreated, filterSpec, false, OnUpdates);
      }

      /// <summary>
      /// Filter creation is asynchronous. If it fails, the error is shown to the user and the
      /// monitor will never receive updates.
      /// </summary>
      private static void OnFilterCreated(Vim.CreateFilterArgs creatFilterInfo)
      {
         if(creatFilterInfo.Error != null)
         {
            Util.Dialogs.ShowException(creatFilterInfo.Error);
         }
      }

      /// <summary>
      /// A failure in one filter update is written to the trace log and swallowed, so one bad
      /// update neither stops the rest nor reaches the updates manager.
      /// </summary>
      private void OnUpdates(Vmodl.Core.PropertyCollector.FilterUpdateArray fUpdates)
      {
         foreach (Vmodl.Core.PropertyCollector.FilterUpdate filterUpdate in fUpdates)
         {
            try
            {
               this.ProcessFilterUpdates(filterUpdate);
            }
            catch(Exception e)
            {
               Vim.Utils.Log.Trace(e.Message, "TaskMonitor");
            }
         }
      }

      private void ProcessFilterUpdates(Vmodl.Core.PropertyCollector.FilterUpdate filterUpdate)
      {
         // Only the first object update is read, because the filter built in CreateFilter contains
         // exactly one object, the task.
         Vmodl.Core.PropertyCollector.ObjectUpdate objectUpdate = filterUpdate.ObjectSet[0];
         foreach (Vmodl.Core.PropertyCollector.Change change in objectUpdate.ChangeSet)
         {
            VpxDebug.Assert(change.Name ==
                            VmomiSupport.MetaTypes.Vmomi.Task.PropertyPath.Info);

            // Only the Info property is requested in the filter, so every change is read as a
            // TaskInfo. The latest value replaces the stored one even before completion is known.
            mTaskInfo = (Vmodl.TaskInfo) change.Val;
            // If the task has completed, stop the monitoring
            if (mTaskInfo.State_ == Vmodl.TaskInfo.State.success ||
               mTaskInfo.State_ == Vmodl.TaskInfo.State.error)
            {
               mTaskCompleted = true;
            }
            // The filter is removed as soon as a terminal state is seen, so no further updates
            // arrive after success or error. The remaining changes in this batch are still
            // processed.
            if(mTaskCompleted)
            {
               mUpdatesManager.RemoveAssociatedFilters(OnUpdates);
            }

            // Errors appear in a dialog only when ShowResult is set. The FT multi-fault check and
            // the two fault types listed here never produce a dialog from this monitor.
            if (mTaskInfo.Error != null && (mOptions & TaskMonitor.Options.ShowResult) != 0
                                        && !Util.VmHelper.IsFtMutiFault(mTaskInfo.Error)
                                        && !(mTaskInfo.Error is Vmodl.Fault.OvfConsumerPowerOnFault)
                                        && !(mTaskInfo.Error is Vmodl.Fault.MissingNetworkIpConfig))
            {
               Util.Dialogs.ShowTaskError(mTaskInfo);
            }

            // Progress listeners are notified before completion listeners, and on every change,
            // including the final one.
            if(mTaskProgress != null)
               mTaskProgress(this);

            // The instance handlers run before the static ones. Cleanup comes after both, so
            // handlers attached to this monitor are dropped only once they have been called.
            if(mTaskCompleted)
            {
               if(mTaskCompletion != null)
                  mTaskCompletion(this);
               if(sAnyTaskCompletion != null)
                  sAnyTaskCompletion(this);
            }

            if (mTaskCompleted)
            {
               Cleanup();
            }
         }
      }

      /// <summary>
      /// Cleanup removes this monitor's filter and clears its own listeners. The static
      /// OnAnyTaskCompletion subscribers are left untouched.
      /// </summary>
      private void Cleanup()
      {
         if (mUpdatesManager != null)
            mUpdatesManager.RemoveAssociatedFilters(OnUpdates);
         mTaskCompletion = null;
         mTaskProgress = null;
      }

      #region Static helpers

      /// Static helpers for watching tasks.

      /// <summary>
      /// Starts an asynchronous monitoring of the progress of a task.
      /// </summary>
      /// <remarks>
      /// This method returns immediately without block the thread. Use
      /// the static <see cref="OnAnyTaskCompletion" /> event to detect
      /// when the task completes.
      /// </remarks>
      /// <param name="t">the task to monitor</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t)
      {
        return new TaskMonitor() {Task = t};
      }

      /// <summary>
      /// Starts monitoring of the progress of a task, and controls with option
      /// to block until the task completes.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="opts">how the monitor is configured.</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, Options opts)
      {
         // The object initializer sets mOptions before Task, because the Task setter reads the
         // options to decide whether to block. Swapping the order would ignore WaitForCompletion.
         return new TaskMonitor() {mOptions = opts, Task = t};
      }

      /// <summary>
      /// Starts an asynchronous monitoring of the progress of a task and invoke
      /// the provided handler when the task eventally completes.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="h">the TaskCompletion handler</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, TaskCompletionHandler h)
      {
         // The handler must be attached before Task is assigned. A blocking watch, or a fast
         // completion, could otherwise finish before anyone subscribes.
         TaskMonitor monitor = new TaskMonitor();
         monitor.OnTaskCompletion += h;
         monitor.Task = t;

         return monitor;
      }

      /// <summary>
      /// Starts monitoring of the progress of a task, and controls with option
      /// to block until the task completes, and invoke the provided handler when
      /// the task eventally completes.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="h">the TaskCompletion handler</param>
      /// <param name="opts">how the monitor is configured.</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, TaskCompletionHandler h, Options opts)
      {
         TaskMonitor monitor = new TaskMonitor();
         monitor.OnTaskCompletion += h;
         monitor.mOptions = opts;
         monitor.Task = t;

         return monitor;
      }

      /// <summary>
      /// Starts an asynchronous monitoring of the progress of a task and invoke
      /// the provided handler periodically when the progress of the task updates.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="h">the TaskProgress handler</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, TaskProgressHandler h)
      {
         TaskMonitor monitor = new TaskMonitor();
         monitor.OnTaskProgress += h;
         monitor.Task = t;

         return monitor;
      }

      /// <summary>
      /// Starts monitoring of the progress of a task, and controls with option
      /// to block until the task completes, and invoke the provided handler periodically
      /// when the progress of the task updates.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="h">the TaskProgress handler</param>
      /// <param name="opts">how the monitor is configured.</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, TaskProgressHandler h,Options opts)
      {
         TaskMonitor monitor = new TaskMonitor();
         monitor.OnTaskProgress += h;
         monitor.mOptions = opts;
         monitor.Task = t;

         return monitor;
      }

      /// <summary>
      /// Starts an asynchronous monitoring of the progress of a task.
      /// </summary>
      /// <remarks>
      /// This method returns immediately without block the thread. Use
      /// the static <see cref="OnAnyTaskCompletion" /> event to detect
      /// when the task completes.
      /// </remarks>
      /// <param name="t">the task to monitor.</param>
      /// <param name="mi">the invocation that produced the task.</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, Vim.MethodInvocation mi)
      {
        return new TaskMonitor() {MethodInvocation = mi, Task = t};
      }

      /// <summary>
      /// Starts monitoring of the progress of a task, and control with option
      /// to block until the task completes.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="mi">the invocation that produced the task.</param>
      /// <param name="opts">how the monitor is configured.</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, Vim.MethodInvocation mi, Options opts)
      {
         return new TaskMonitor() {mOptions = opts, MethodInvocation = mi, Task = t};
      }

      /// <summary>
      /// Starts an asynchronous monitoring of the progress of a task and invoke
      /// the provided handler when the task eventally completes.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="opts">how the monitor is configured.</param>
      /// <param name="mi">the invocation that produced the task.</param>
      /// <param name="h">the TaskCompletion handler</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, Vim.MethodInvocation mi, Options opts, TaskCompletionHandler h)
      {
         // Options, invocation and handler are all set before Task, since assigning Task starts
         // monitoring and may block.
         TaskMonitor monitor = new TaskMonitor();
         monitor.mOptions = opts;
         monitor.MethodInvocation = mi;
         monitor.OnTaskCompletion += h;
         monitor.Task = t;

         return monitor;
      }

      /// <summary>
      /// Starts an asynchronous monitoring of the progress of a task and invoke
      /// the provided handler when the task eventally completes.
      /// </summary>
      /// <param name="t">the task to monitor.</param>
      /// <param name="mi">the invocation that produced the task.</param>
      /// <param name="h">the TaskCompletion handler</param>
      /// <returns>a <see cref="TaskMonitor"/> object</returns>
      static public TaskMonitor Watch(Vmodl.Task t, Vim.MethodInvocation mi, TaskCompletionHandler h)
      {
         TaskMonitor monitor = new TaskMonitor();
         monitor.MethodInvocation = mi;
         monitor.OnTaskCompletion += h;
         monitor.Task = t;

         return monitor;
      }

      #endregion Static helpers
   }
}
