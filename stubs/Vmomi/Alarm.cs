// Stand-in for the server's alarms (Vmomi.Alarm): an alarm, and the state of one that fired on an
// entity, as entities list them in their triggered alarm states.
using System;
using VirtualInfrastructure;

namespace Vmomi.Alarm
{
   public class Alarm : ManagedObject { }

   public class AlarmState : DataObject
   {
      public string Key { get; set; }
      public ManagedEntity.Status OverallStatus { get; set; }
   }

   public class AlarmStateArray : ArrayObject<AlarmState>
   {
      public AlarmStateArray() { }
   }
}
