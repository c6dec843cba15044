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
         // Asks the runtime to call obj's finalizer again. When this is called from inside a
         // finalizer, that finalizer runs once more on a later collection.
         GC.ReRegisterForFinalize(obj);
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
