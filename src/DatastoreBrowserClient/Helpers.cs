using System;
using System.Diagnostics;
namespace VpxClientCommon.DatastoreBrowserClient
{
   internal class Helpers
   {
      ///<summary>
      /// Called the the destructor of some of the basic GUI objects.. to have visibility 
      /// into how disposing is doing.
      ///</summary>
      [Conditional("DEBUG")]
      public static void DebugDestructor(object obj)
      {
         // Writes a debug line naming the type of the object being finalized.
         Debug.WriteLine("Finalizing " + obj.GetType().FullName);
      }

      /// <summary>
      /// Calls to this method are compiled in only where TraceGuiDisposing is defined. The body is
      /// empty, so it has no effect either way.
      /// </summary>
      [Conditional("TraceGuiDisposing")]
      public static void TraceGuiDisposing(string line)
      {
      }
   }
}
