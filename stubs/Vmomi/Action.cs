// Stand-in for the server's actions (Vmomi.Action): what a scheduled task does when it comes due,
// a call of one of the server's methods.
using System;
using VirtualInfrastructure;

namespace Vmomi.Action
{
   public class Action : DataObject { }

   /// <summary>Calls the named method on the scheduled task's object.</summary>
   public class MethodAction : Action
   {
      public MethodName Name { get; set; }
   }
}
