using VirtualInfrastructure;
using System.Windows.Forms;

using EvteTo.CustomControls;

namespace VpxClientCommon
{
   /// <summary>
   /// Raised to reset a list view filter; it carries no arguments.
   /// </summary>
   public delegate void ListViewExClearFilter();

   //
   // a boolean delegate used by filter on each list item
   // returns true if the filter accepts
   // returns false to ignore the item
   //
   public delegate bool ListViewExFilterItem(ListViewItem item);
}
