// Stand-in for the server's object model (Vmomi): tasks, their progress records and why they ran.
// The stand-in server (stubs/Server) moves a task's info from queued through running to success
// or error, and its history (stubs/Server/Operations.History.cs) gives it its event chain and reason.
using System;
using VirtualInfrastructure;

namespace Vmomi
{
   public class Task : ManagedObject
   {

      public TaskInfo GetInfo() { return Get<TaskInfo>("info"); }

      /// <summary>Asks the server to cancel the task; it ends in error with RequestCanceled unless it already ended.</summary>
      public void CancelTask() { Service.Server.CancelTask(this); }
   }

   public class TaskInfo : DataObject
   {
      public enum State { queued, running, success, error }

      public string Key { get; set; }
      public Task Task { get; set; }
      /// <summary>The method that started the task.</summary>
      public MethodName Name { get; set; }
      public string DescriptionId { get; set; }
      public ManagedEntity Entity { get; set; }
      public string EntityName { get; set; }
      public State State_ { get; set; }
      public bool Cancelled { get; set; }
      public bool Cancelable { get; set; }
      public MethodFault Error { get; set; }
      public object Result { get; set; }
      public int? Progress { get; set; }
      public TaskReason Reason { get; set; }
      public DateTime QueueTime { get; set; }
      public DateTime? StartTime { get; set; }
      public DateTime? CompleteTime { get; set; }
      /// <summary>The chain of the events the task logged; its first is the task's TaskEvent.</summary>
      public int EventChainId { get; set; }
      public string ChangeTag { get; set; }
   }

   public class TaskInfoArray : ArrayObject<TaskInfo>
   {
      public TaskInfoArray() { }
      public TaskInfoArray(System.Collections.Generic.IEnumerable<TaskInfo> items) : base(items) { }
   }

   public class TaskArray : ArrayObject<Task>
   {
      public TaskArray() { }
      public TaskArray(System.Collections.Generic.IEnumerable<Task> items) : base(items) { }
   }

   /// <summary>Why a task ran: a user asked, an alarm fired, or a scheduled task came due.</summary>
   public class TaskReason : DataObject { }

   public class TaskReasonUser : TaskReason
   {
      public string UserName { get; set; }
   }

   public class TaskReasonAlarm : TaskReason
   {
      public string AlarmName { get; set; }
      public Vmomi.Alarm.Alarm Alarm { get; set; }
      public string EntityName { get; set; }
      public ManagedEntity Entity { get; set; }
   }

   public class TaskReasonSchedule : TaskReason
   {
      public string Name { get; set; }
      public Vmomi.Scheduler.ScheduledTask ScheduledTask { get; set; }
   }
}
