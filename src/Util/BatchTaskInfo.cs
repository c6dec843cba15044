namespace VpxClientCommon.Util
{
   using System;
   using VirtualInfrastructure;
   using VirtualInfrastructure.Exceptions;
   using VirtualInfrastructure.Xml;
   using VpxClientCommon.Fault;

   /// <summary>
   /// Provides the result of asynchronous invocation of a single
   /// action on a single target by 
   /// <see cref="TaskCompletionNotifier"/>.
   /// </summary>
   /// <seealso cref="TaskCompletionNotifier"/>
   public class BatchTaskInfo
   {                       
      /// <summary>
      /// Initialize a new instance of the <see cref="BatchTaskInfo"/> class.
      /// </summary>
      /// <param name="batch">The batch that this task info is associated with.</param>
      /// <param name="target">Should be a <see cref="String"/> - used for
      /// cases where not the entire object but just its name is available, or it is not
      /// ManagedEntity.</param>
      /// <param name="task">The task.</param>
      internal BatchTaskInfo(TaskCompletionNotifier batch, object target, Vmomi.Task task)
      {
         // The batch must be set before population, since population may complete at once and
         // notify the batch.
         _batch = batch;
         SetTarget(target);
         PopulateFromTask(task);
      }

        /// <summary>
        /// Initialize a new instance of the <see cref="BatchTaskInfo"/> class
        /// returning an Error.
        /// </summary>
        /// <param name="batch">The batch that this task info is associated with.</param>
        /// <param name="target">Should be a <see cref="String"/> - used for
        /// cases where not the entire object but just its name is available, or it is not
        /// ManagedEntity.</param>
        /// <param name="ex">The Error returned by the method invocation.</param>
        internal BatchTaskInfo(TaskCompletionNotifier batch, object target, Exception ex)
        {
            _batch = batch;
            SetTarget(target);
            PopulateFromError(ex);
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="BatchTaskInfo"/> class
        /// managing state between a BeginInvoke()/EndInvoke() pair; this is used
        /// when EndInvoke does not return a standard Task that we can MonitorTask()
        /// against.
        /// </summary>
        /// <param name="batch">The batch that this task info is associated with.</param>
        /// <param name="target">The target of the method invocation.</param>
        internal BatchTaskInfo(TaskCompletionNotifier batch, object target)
        {
            // No task or error is taken here, so completion is reported only later through
            // InvocationHandler.
            _batch = batch;
            SetTarget(target);
        }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        public int ErrorNumber
        {
            get { return _errorNumber; }
            internal set { _errorNumber = value; }
        }

        /// <summary>
        /// Gets the name of the object on which the task was invoked.
        /// </summary>
        public string TargetName
        {
            get { return _targetName; }
        }

        /// <summary>
        /// Gets the message of the task that was invoked.
        /// </summary>
        public string ErrorMessage
        {
            get { return _message; }
        }

        /// <summary>
        /// Gets the <see cref="TaskInfo"/>.
        /// </summary>
        public Vmomi.TaskInfo TaskInfo
        {
            get { return _taskInfo; }
        }

        /// <summary>
        /// Gets and sets the task error.
        /// </summary>
        public Exception Error
        {
            get { return _error; }
            internal set { SetError(value); }
        }

        /// <summary>
        /// Gets the detailed error info with call stack.
        /// </summary>
        public ErrorStack ErrorStack
        {
            get { return _errorStack; }
        }

        /// <summary>
        /// Gets the StartTime in user's machine's time zone.
        /// </summary>
        public DateTime StartTime
        {
            get 
            {
                // Prefers the server's start time; otherwise falls back to when this object was
                // created on the client.
                return (_taskInfo != null && _taskInfo.StartTime != null) ? _taskInfo.StartTime.Value : _startTime; 
            }
        }

        /// <summary>
        /// Gets the <see cref="ManagedObject"/> that the task was 
        /// invoked on.
        /// </summary>
        public ManagedObject Target
        {
            get 
            {
                if (_target != null)
                    return _target;
                // With no known entity, the target is taken from the invocation info carried by a
                // fault, if any.
                FaultObject fe = Error as FaultObject;
                if (fe != null && fe.InvocationInfo != null && fe.InvocationInfo.Target != null)
                    return fe.InvocationInfo.Target;
                return null;
            }
        }

        #region Private implementation

        private TaskCompletionNotifier _batch;
        
        private int _errorNumber;

        private Vmomi.TaskInfo _taskInfo;
        private Vmomi.ManagedEntity _target;
        private string _targetName;
        private Exception _error;
        private ErrorStack _errorStack;
        private string _message;
        private DateTime _startTime = System.DateTime.Now;

        /// <summary>
        /// Handles an InvocationInfo from an Task MORef returned by a
        /// virtual infrastructure method and populates this class.
        /// </summary>
        /// <param name="mi">The information.</param>
        public void InvocationHandler(MethodInvocation mi)
        {
            PopulateFromMI(mi);
        }

        /// <summary>
        /// A string sets only the name and an entity sets only the entity; any other type leaves
        /// both unset.
        /// </summary>
        private void SetTarget(object target)
        {
            string targetName = target as string;
            if (targetName != null)
            {
                _targetName = targetName;
            }
            Vmomi.ManagedEntity targetEntity = target as Vmomi.ManagedEntity;
            if (targetEntity != null)
            {
                _target = targetEntity;
            }
        }

        private void PopulateFromMI(MethodInvocation mi)
        {
            // A method returning a task completes later through the task monitor rather than here.
            Vmomi.Task task = mi.ReturnValue as Vmomi.Task;
            if (task != null)
            {
                PopulateFromTask(task);
                return;
            }

            // 3rd party methods might not return a task, but might
            // return other data on success.  In those cases, just
            // fire completed
            if (mi.Error != null)
            {
               // A successful non-task call completes with no error and no message.
               SetError(mi.Error);
            }
            OnCompleted();
            return;
        }

        /// <summary>
        /// Watch the specified task for completion.
        /// </summary>
        private void PopulateFromTask(Vmomi.Task task)
        {
            // Completion is asynchronous; the batch is notified when the monitor calls back.
            VpxClientCommon.TaskMonitor.Watch(task, new TaskMonitor.TaskCompletionHandler(PopulateFromMonitor), TaskMonitor.Options.None);
        }

        /// <summary>
        /// Populate output variables from the completed task monitor.
        /// </summary>
        private void PopulateFromMonitor(TaskMonitor monitor)
        {
            PopulateFromTaskInfo(monitor.TaskInfo);
        }

        /// <summary>
        /// Copy output from task info to output parameters.  This function
        /// is called two ways:  check the task initially, and also after
        /// PopulateTask succeeds.  Sometimes Task.Info lags behind our 
        /// interpretation of TaskError and we don't see the target/targetName;
        /// if Task.Info lags there's a decent chance that our property filter
        /// has returned the TaskInfo by the time OnTaskError is called.
        /// </summary>
        /// <param name="ti">The task info</param>
        private void PopulateFromTaskInfo(Vmomi.TaskInfo ti)
        {
            _taskInfo = ti;
            EventHelper.TaskTargetResult? taskTarget = EventHelper.GetTaskTarget(ti);
            // Only a target that has a display name replaces the target given at construction.
            if (taskTarget != null && taskTarget.Value.DisplayName != null)
            {
                _target = taskTarget.Value.Entity;
                _targetName = taskTarget.Value.DisplayName;
            }
            if (ti.State_ == Vmomi.TaskInfo.State.error)
            {
                _error = ti.Error;
                if (_error == null)
                {
                    // A failed task without fault details still gets an error, so Error and
                    // ErrorMessage are never null after a failure.
                    _error = new MethodFault(Strings.TaskFailedMessage);
                }
                _message = Error.Message;
                _errorStack = ErrorStack.ToErrorStack(ti.Task.Service, ti);
            }
            OnCompleted();
        }

        /// <summary>
        /// A null error is replaced with a generic fault, so setting Error to null never clears it.
        /// </summary>
        private void SetError(Exception error)
        {
            _error = error;

            if (_error == null)
            {
                _error = new MethodFault(Strings.TaskFailedMessage);
            }

            // Silent exceptions get a fixed message instead of their own text.
            if (_error is SilentException)
            {
               _message = Strings.BatchTaskInfo_SilentException;
            }
            else
            {
               _message = _error.Message;
            }

            // Only server faults carry enough data to build an error stack; other exceptions leave
            // it null.
            FaultObject fe = _error as FaultObject;
            if (fe != null)
            {
                _errorStack = ErrorStack.ToErrorStack(fe.Service, fe);
            }
        }

        /// <summary>
        /// Populate output from error that was raised.
        /// </summary>
        /// <param name="error">The error</param>
        private void PopulateFromError(Exception error)
        {
            SetError(error);
            OnCompleted();
        }

        /// <summary>
        /// Notify the batch that the task has completed.
        /// </summary>
        private void OnCompleted()
        {
            // The target name is in 3 different places, in order
            // of precedence:
            //   (1) the MI's target name
            //   (2) the task target name  (sanitized from some link variants)
            //   (3) the MI's target entity
            ResolveTargetName();

            // The batch is notified once per call here; several population paths each end in this
            // call.
            _batch.NotifyTaskCompleted(this);
        }

        private void ResolveTargetName()
        {
            // An explicit name, from the constructor or the task, wins; the entity is consulted
            // only when no name is known.
            if (_targetName == null && _target != null)
            {
                // The entity may be swapped for another one better suited to display; a null
                // result keeps the original.
                Vmomi.ManagedEntity remapped = EventHelper.RemapEntityForLinkDisplay(_target);
                if (remapped != null)
                {
                    _target = remapped;
                }
                if (_target != null)
                {
                    _targetName = _target.Service.Inventory.Topology.NameOf(_target);
                }
            }
        }

        #endregion
   }
}
