using System.Diagnostics;

using VirtualInfrastructure.Utils;

namespace VpxClientCommon
{
   /// <summary>
   /// The library's assertions: a failed one is written to the trace log with where it failed,
   /// and the program goes on.
   /// </summary>
   public static class VpxDebug
   {
      public static void Assert(bool condition)
      {
         Assert(condition, string.Empty, string.Empty);
      }

      public static void Assert(bool condition, string message)
      {
         Assert(condition, message, string.Empty);
      }

      public static void Assert(bool condition, string message, string detail)
      {
         if (!condition)
         {
            Log.Trace("Assertion failed: " + message + " " + detail + "\n" + new StackTrace(1, true),
                      Log.TraceType.Error);
         }
      }
   }
}
