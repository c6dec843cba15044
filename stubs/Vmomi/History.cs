// Stand-in for the server's task history (Vmomi.TaskManager and the history collectors): the
// tasks the stand-in server ran (stubs/Server/Operations.History.cs), the recent ones, and the
// collectors that page through those that pass a filter.
using System;
using VirtualInfrastructure;

namespace Vmomi
{
   /// <summary>A server-side list of history items (property "latestPage": the newest page of them).</summary>
   public class HistoryCollector : ManagedObject
   {
      /// <summary>Sets how many items the latest page holds.</summary>
      public MethodInvocation SetLatestPageSize(int maxCount, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "SetLatestPageSize", new object[] { maxCount }, handler, delegate {
            Service.Server.SetLatestPageSize(this, maxCount);
            return null;
         });
      }

      /// <summary>Removes the collector from the server.</summary>
      public MethodInvocation Remove(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "Remove", new object[0], handler, delegate {
            Service.Server.RemoveCollector(this);
            return null;
         });
      }
   }

   public class TaskHistoryCollector : HistoryCollector { }

   /// <summary>Which tasks a collector holds; unset parts do not filter.</summary>
   public class TaskFilterSpec : DataObject
   {
      public enum RecursionOption { self, children, all }

      /// <summary>Tasks on the entity, or with Recursion on its children or on everything below it.</summary>
      public class ByEntity : DataObject
      {
         public ManagedEntity Entity { get; set; }
         public RecursionOption Recursion { get; set; }
      }

      public ByEntity Entity { get; set; }
   }

   /// <summary>The server's tasks (property "recentTask": those running and those ended in the last minutes).</summary>
   public class TaskManager : ManagedObject
   {
      public MethodInvocation CreateCollector(TaskFilterSpec filter, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "CreateCollector", new object[] { filter }, handler,
            () => Service.Server.CreateTaskCollector(this, filter));
      }
   }
}
