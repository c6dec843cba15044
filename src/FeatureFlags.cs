/*
 * Holds one static, writable switch, Alarms, that starts out enabled.
 */
namespace VpxClientCommon {
   public static class FeatureFlags {
      public static bool Alarms = true;
   }
}
