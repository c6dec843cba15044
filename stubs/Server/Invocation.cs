// The stand-in server's calls and tasks: an asynchronous call does its work against the model and
// hands its result or fault to the caller's handler on the service's thread; a task method
// returns a task at once and runs its work after the current call, moving the task's info from
// queued through running to success or error.
using System;
using System.Diagnostics;
using VirtualInfrastructure;
using Vmomi;

namespace StandInServer
{
   public class Invocation : MethodInvocation, VirtualInfrastructure.Invocation
   {
      public ManagedObject Target { get; set; }
      public MethodName MethodName { get; set; }
      public string ActionName { get { return MethodName == null ? "" : MethodName.Name; } }
      public object[] Args { get; set; }
      public object ReturnValue { get; set; }
      public Type ReturnType { get; set; }
      public Exception Error { get; set; }
      public bool ReturnNotificationEnabled { get; set; }
      public bool IsCanceled { get; private set; }
      public StackTrace StackTrace { get; set; }
      public void Cancel() { IsCanceled = true; }
   }

   public partial class Server
   {
      /// <summary>Calls work at once and posts its result, or the fault it raised, to the handler.</summary>
      public MethodInvocation Invoke(ManagedObject target, string method, object[] args,
                                     MethodInvocationReturnHandler handler, Func<object> work)
      {
         Invocation mi = new Invocation {
            Target = target, MethodName = new MethodName(target.GetType(), method), Args = args,
            ReturnNotificationEnabled = handler != null, StackTrace = new StackTrace()
         };
         try {
            mi.ReturnValue = work();
         } catch (Exception e) {
            mi.Error = Raised(e, mi);
         }
         if (handler != null) {
            Service.Post(delegate {
               if (!mi.IsCanceled) {
                  handler(mi);
               }
            });
         }
         return mi;
      }

      /// <summary>Fills in where a fault was raised.</summary>
      private Exception Raised(Exception e, Invocation mi)
      {
         FaultObject fault = e as FaultObject;
         if (fault != null) {
            fault.Service = Service;
            fault.InvocationInfo = new MethodInvocationInfo { Target = mi.Target, MethodName = mi.MethodName, Args = mi.Args };
            Described(fault);
         }
         return e;
      }

      /// <summary>
      /// Gives the fault its localizable message as the server's catalog words it: the key
      /// "fault.TYPE.summary", whose text names the kind of fault and holds the fault's own text.
      /// </summary>
      internal FaultObject Described(FaultObject fault)
      {
         if (fault.FaultMessage == null) {
            string key = "fault." + fault.GetType().Name + ".summary";
            if (!Catalog.HasKey(key)) {
               Catalog.Add(key, Words(fault.GetType().Name) + ": {$message}");
            }
            KeyAnyValueArray args = new KeyAnyValueArray();
            args.Append(new KeyAnyValue { Key = "message", Value = fault.Message });
            fault.FaultMessage = new LocalizableMessageArray();
            fault.FaultMessage.Append(new LocalizableMessage { Key = key, Arg = args, Message = fault.Message });
         }
         return fault;
      }

      /// <summary>A name in words: "DuplicateName" is "Duplicate name".</summary>
      internal static string Words(string name)
      {
         System.Text.StringBuilder words = new System.Text.StringBuilder();
         foreach (char c in name) {
            if (char.IsUpper(c) && words.Length > 0) {
               words.Append(' ').Append(char.ToLowerInvariant(c));
            } else {
               words.Append(c);
            }
         }
         return words.ToString();
      }

      /// <summary>Starts a task of entity that runs work after the current call; work's result is the task's result.</summary>
      public Task RunTask(ManagedObject target, string method, ManagedEntity entity, Func<object> work)
      {
         Task task = Create<Task>();
         MethodName name = new MethodName(target.GetType(), method);
         TaskInfo info = new TaskInfo {
            Key = task.Id, Task = task, Name = name, DescriptionId = target.GetType().Name + "." + method,
            Entity = entity, EntityName = entity == null ? null : Read(entity, "name") as string,
            State_ = TaskInfo.State.queued, Cancelable = true, QueueTime = DateTime.Now
         };
         Set(task, "info", info);
         Service.Post(delegate {
            TaskInfo running = Update(task, i => { i.State_ = TaskInfo.State.running; i.StartTime = DateTime.Now; });
            if (running.State_ != TaskInfo.State.running) {
               return;
            }
            object result = null;
            MethodFault fault = null;
            try {
               result = work();
            } catch (Exception e) {
               fault = Raised(e, new Invocation { Target = target, MethodName = name }) as MethodFault
                       ?? new MethodFault(e.Message);
               fault.Service = Service;
            }
            Update(task, i => {
               i.State_ = fault == null ? TaskInfo.State.success : TaskInfo.State.error;
               i.Result = result;
               i.Error = fault;
               i.Progress = 100;
               i.CompleteTime = DateTime.Now;
            });
         });
         return task;
      }

      public void CancelTask(Task task)
      {
         TaskInfo info = (TaskInfo)Read(task, "info");
         if (info.State_ == TaskInfo.State.queued || info.State_ == TaskInfo.State.running) {
            Update(task, i => {
               i.Cancelled = true;
               i.State_ = TaskInfo.State.error;
               i.Error = new Vmomi.Fault.RequestCanceled("The task was canceled by a user.") { Service = Service };
               i.CompleteTime = DateTime.Now;
            });
         }
      }

      /// <summary>Sets a changed copy of the task's info, so that the values already sent stay as they were.</summary>
      private TaskInfo Update(Task task, Action<TaskInfo> change)
      {
         TaskInfo info = (TaskInfo)((TaskInfo)Read(task, "info")).ValueClone();
         if (info.State_ == TaskInfo.State.queued || info.State_ == TaskInfo.State.running) {
            change(info);
            Set(task, "info", info);
         }
         return info;
      }
   }
}
