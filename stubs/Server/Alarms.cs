// The stand-in server's triggered alarms: an alarm that fires on an entity is listed, with its
// status, in the entity's "triggeredAlarmState" until it is cleared.
using System.Collections.Generic;
using System.Linq;
using Vmomi;
using Vmomi.Alarm;

namespace StandInServer
{
   public partial class Server
   {
      /// <summary>Fires the alarm on the entity with the status (red or yellow), or changes its status.</summary>
      public void TriggerAlarm(ManagedEntity e, string alarm, ManagedEntity.Status status)
      {
         string key = alarm + "." + e.Id;
         SetAlarmStates(e, AlarmStatesOf(e).Where(s => s.Key != key)
            .Concat(new[] { new AlarmState { Key = key, OverallStatus = status } }));
      }

      /// <summary>Takes the alarm off the entity.</summary>
      public void ClearAlarm(ManagedEntity e, string alarm)
      {
         SetAlarmStates(e, AlarmStatesOf(e).Where(s => s.Key != alarm + "." + e.Id));
      }

      private IEnumerable<AlarmState> AlarmStatesOf(ManagedEntity e)
      {
         AlarmStateArray states = Read(e, "triggeredAlarmState") as AlarmStateArray;
         return states == null ? new AlarmState[0] : states.ToArray();
      }

      private void SetAlarmStates(ManagedEntity e, IEnumerable<AlarmState> states)
      {
         AlarmStateArray array = new AlarmStateArray();
         foreach (AlarmState state in states) {
            array.Append(state);
         }
         Set(e, "triggeredAlarmState", array);
      }
   }
}
