/*
 * Lists tabs with linear lookups that return the first match, or null when none matches. TabByName
 * and TabById both compare the button ID.
 */
using System.Collections.Generic;
using EvteTo.CustomControls;

namespace VpxClientCommon
{
   internal class TabDataArray : List<TabData> {
      public TabDataArray() : base() {}
      public TabDataArray( int capacity ) : base(capacity) {}

      public TabData TabByName(string tabName) {
         foreach(TabData td in this) {
            if (td.Button.ID == tabName) {
               return td;
            }
         }
         return null;
      }

      public TabData TabByViewId(ViewID viewId)  {
         foreach(TabData td in this) {
            // Only a button's first ViewID is compared; buttons without any ViewIDs are skipped.
            if (td.Button.ViewIDs.Count > 0 && td.Button.ViewIDs[0].ViewID == viewId) {
               return td;
            }
         }
         return null;
      }

      public TabData TabByView(ViewEx view) {
         foreach(TabData td in this) {
            if (td.View == view) {
               return td;
            }
         }
         return null;
      }

      public TabData TabById(string btnId) {
         foreach (TabData td in this) {
            if (td.Button.ID == btnId) {
               return td;
            }
         }
         return null;
      }
   }
}
