/*
 * Enumerates three states a tab can be in: shown, hidden or disabled.
 */
namespace VpxClientCommon
{
   public enum TabState
   {
      Shown,
      Hidden,
      Disabled
   }
}
