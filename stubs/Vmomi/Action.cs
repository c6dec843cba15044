// Stand-in for the server's actions (Vmomi.Action): what a scheduled task does when it comes due,
// a call of one of the server's methods with its arguments.
using System;
using VirtualInfrastructure;

namespace Vmomi.Action
{
   public class Action : DataObject { }

   /// <summary>Calls the named method on the scheduled task's object with the arguments.</summary>
   public class MethodAction : Action
   {
      public MethodName Name { get; set; }
      public MethodActionArgumentArray Argument { get; set; }
   }

   public class MethodActionArgument : DataObject
   {
      public object Value { get; set; }
   }

   public class MethodActionArgumentArray : ArrayObject<MethodActionArgument>
   {
      public MethodActionArgumentArray() { }
      public MethodActionArgumentArray(int capacity) : base(capacity) { }
   }
}
