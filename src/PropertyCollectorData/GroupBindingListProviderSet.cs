/*
 * Names one group of a grouped binding list and holds an optional filter. In
 * GroupBindingListProvider, a true result keeps an item out of this set's list, and a null filter
 * admits every item.
 */
using VpxClientCommon.Localization;
using EvteTo.CustomControls.GridViewEx.Data;

namespace VpxClientCommon.PropertyCollectorData {
   public class GroupBindingListProviderSet<PresentationObjectType> {
      public delegate bool FilterDelegate( PresentationObjectType presentationObject );

      string mGroupName;
      public string GroupName {
         set { mGroupName = value; }
         get { return mGroupName; }
      }

      FilterDelegate mFilter;
      public FilterDelegate Filter {
         get { return mFilter; }
         set { mFilter = value; }
      }

      public GroupBindingListProviderSet(string groupName, FilterDelegate filter) {
         mGroupName = groupName;
         mFilter = filter;
      }
   }
}
