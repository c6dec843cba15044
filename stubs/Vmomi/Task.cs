// Stand-in for the server's object model (Vmomi): tasks and their progress records. The stand-in
// server (stubs/Server) moves a task's info from queued through running to success or error.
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
      public DateTime QueueTime { get; set; }
      public DateTime? StartTime { get; set; }
      public DateTime? CompleteTime { get; set; }
   }

   public class TaskArray : ArrayObject<Task>
   {
      public TaskArray() { }
      public TaskArray(int capacity) : base(capacity) { }
   }
}
