using System.Windows.Forms;

using EvteTo.CustomControls;

namespace VpxClientCommon
{
   //
   // a listview data state has essentially three operations
   // Filter: ala SearchFilterControl in VpxClientAdmin
   // Sort: such as MonitorTabPage
   // Clear: reset to default
   //
   // Filter contains filter on the combobox (such as name: falcon) 
   // Sort contains data sorting according to the filter
   // Clear clears both
   //
   // filter state is stored in the data, not ui
   // sort state is stored in the ui, not the data
   //
   public interface ListViewDataState
   {
      /// <summary>
      /// Filter state is kept in the data, so a call here changes which items are shown and not how
      /// the columns look.
      /// </summary>
      void Filter(ColumnHeaderCollection columns);
      /// <summary>
      /// Sort state is kept in the UI, so sorting by a column does not change the filter applied to
      /// the data.
      /// </summary>
      void Sort(ColumnHeaderEx column);
      /// <summary>
      /// Clears only the filter; to reset both filter and sort, go by the comment above.
      /// </summary>
      void ClearFilter();
      void Refresh();
   }
}
