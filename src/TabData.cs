/*
 * Holds a tab's button and view, plus its original and current positions and its state. Both
 * positions start at the given index and the state starts as Shown.
 */
using EvteTo.CustomControls;

namespace VpxClientCommon {
   internal class TabData {
      public ButtonEx Button;
      public ViewEx View;
      public int OriginalIndex;
      public int CurrentIndex;
      public TabState State;
      public TabData(ButtonEx button, ViewEx view, int index) {
         this.Button = button;
         this.View = view;
         this.OriginalIndex = index;
         this.CurrentIndex = index;
         this.State = TabState.Shown;
      }
   }
}
