// Stand-in for the server's scheduled tasks (Vmomi.Scheduler): the spec a scheduled task is made
// from (name, description, action, e-mail notification) and its schedulers. Hours and minutes
// are UTC; each scheduler kind derives from the one whose fields it extends.
using System;
using VirtualInfrastructure;

namespace Vmomi.Scheduler
{
   /// <summary>A scheduled task kept by the server.</summary>
   public class ScheduledTask : ManagedObject { }

   public class ScheduledTaskSpec : DataObject
   {
      public string Name { get; set; }
      public string Description { get; set; }
      public bool Enabled { get; set; }
      public TaskScheduler Scheduler { get; set; }
      public Vmomi.Action.Action Action { get; set; }
      /// <summary>The e-mail addresses told when the task ran, separated by semicolons; empty for none.</summary>
      public string Notification { get; set; }

      public static ScheduledTaskSpec NewInstance() { return new ScheduledTaskSpec(); }
   }

   /// <summary>A scheduled task as the server reports it: the spec with the entity it runs on.</summary>
   public class ScheduledTaskInfo : ScheduledTaskSpec
   {
      public ManagedEntity Entity { get; set; }
      /// <summary>The object the action's method is called on, when it is not the entity.</summary>
      public ManagedObject TaskObject { get; set; }
   }

   public class TaskScheduler : DataObject { }

   /// <summary>Runs once at RunAt; no RunAt means at once.</summary>
   public class OnceTaskScheduler : TaskScheduler
   {
      public DateTime? RunAt { get; set; }
      public static OnceTaskScheduler NewInstance() { return new OnceTaskScheduler(); }
   }

   /// <summary>Runs Minute minutes after the server starts.</summary>
   public class AfterStartupTaskScheduler : TaskScheduler
   {
      public int Minute { get; set; }
      public static AfterStartupTaskScheduler NewInstance() { return new AfterStartupTaskScheduler(); }
   }

   /// <summary>Repeats every Interval periods.</summary>
   public class RecurrentTaskScheduler : TaskScheduler
   {
      public int Interval { get; set; }
   }

   public class HourlyTaskScheduler : RecurrentTaskScheduler
   {
      public int Minute { get; set; }
      public static HourlyTaskScheduler NewInstance() { return new HourlyTaskScheduler { Interval = 1 }; }
   }

   public class DailyTaskScheduler : HourlyTaskScheduler
   {
      public int Hour { get; set; }
      public static new DailyTaskScheduler NewInstance() { return new DailyTaskScheduler { Interval = 1 }; }
   }

   public class WeeklyTaskScheduler : DailyTaskScheduler
   {
      public bool Sunday { get; set; }
      public bool Monday { get; set; }
      public bool Tuesday { get; set; }
      public bool Wednesday { get; set; }
      public bool Thursday { get; set; }
      public bool Friday { get; set; }
      public bool Saturday { get; set; }
      public static new WeeklyTaskScheduler NewInstance() { return new WeeklyTaskScheduler { Interval = 1 }; }
   }

   public class MonthlyTaskScheduler : DailyTaskScheduler { }

   /// <summary>Runs on day Day (1 to 31) of every Interval months.</summary>
   public class MonthlyByDayTaskScheduler : MonthlyTaskScheduler
   {
      public int Day { get; set; }
      public static new MonthlyByDayTaskScheduler NewInstance() { return new MonthlyByDayTaskScheduler { Interval = 1, Day = 1 }; }
   }

   /// <summary>Runs on the Offset-th Weekday of every Interval months.</summary>
   public class MonthlyByWeekdayTaskScheduler : MonthlyTaskScheduler
   {
      public enum WeekOfMonth { First, Second, Third, Fourth, Last }
      public enum DayOfWeek { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }

      public WeekOfMonth Offset { get; set; }
      public DayOfWeek Weekday { get; set; }
      public static new MonthlyByWeekdayTaskScheduler NewInstance() { return new MonthlyByWeekdayTaskScheduler { Interval = 1 }; }
   }
}
