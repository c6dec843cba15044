// Stand-in for the maker's WinForms control library, grid data part
// (EvteTo.CustomControls.GridViewEx.Data): binding lists for grids that show several groups of
// rows. A BindingGroupList shows each group's header row followed by the group's rows, and follows
// changes made to the groups' own lists.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvteTo.CustomControls.GridViewEx.Data
{
   /// <summary>A binding list that grids can sort by any public property of its rows.</summary>
   public class SortableBindingList<T> : BindingList<T>
   {
      private bool mSorted;
      private PropertyDescriptor mSortProperty;
      private ListSortDirection mSortDirection;

      protected override bool SupportsSortingCore
      {
         get { return true; }
      }

      protected override bool IsSortedCore
      {
         get { return mSorted; }
      }

      protected override PropertyDescriptor SortPropertyCore
      {
         get { return mSortProperty; }
      }

      protected override ListSortDirection SortDirectionCore
      {
         get { return mSortDirection; }
      }

      protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
      {
         List<T> rows = new List<T>(Items);
         Comparison<T> compare = delegate(T a, T b)
         {
            int result = Comparer<object>.Default.Compare(property.GetValue(a), property.GetValue(b));
            return direction == ListSortDirection.Ascending ? result : -result;
         };
         rows.Sort(compare);
         Items.Clear();
         foreach (T row in rows)
         {
            Items.Add(row);
         }
         mSorted = true;
         mSortProperty = property;
         mSortDirection = direction;
         OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
      }

      protected override void RemoveSortCore()
      {
         mSorted = false;
         mSortProperty = null;
      }
   }

   /// <summary>One group of rows: its list, its name, and the row that stands for it as its header (may be null).</summary>
   public class BindingGroup<T>
   {
      private readonly SortableBindingList<T> mList;
      private readonly string mName;
      private readonly T mHeaderItem;

      public BindingGroup(SortableBindingList<T> list, string name, T headerItem)
      {
         mList = list;
         mName = name;
         mHeaderItem = headerItem;
      }

      public SortableBindingList<T> List { get { return mList; } }
      public string Name { get { return mName; } }
      public T HeaderItem { get { return mHeaderItem; } }
   }

   /// <summary>
   /// The rows of several groups in one list: for each group in the order added, its header row
   /// (when it has one) and then its rows. Rebuilt whenever a group's list changes.
   /// </summary>
   public class BindingGroupList<T> : BindingList<T>
   {
      private readonly List<BindingGroup<T>> mGroups = new List<BindingGroup<T>>();

      public void AddBindingGroup(BindingGroup<T> group)
      {
         mGroups.Add(group);
         group.List.ListChanged += OnGroupListChanged;
         Rebuild();
      }

      public void ClearAllBindingGroups()
      {
         foreach (BindingGroup<T> group in mGroups)
         {
            group.List.ListChanged -= OnGroupListChanged;
         }
         mGroups.Clear();
         Rebuild();
      }

      private void OnGroupListChanged(object sender, ListChangedEventArgs e)
      {
         Rebuild();
      }

      private void Rebuild()
      {
         bool raise = RaiseListChangedEvents;
         RaiseListChangedEvents = false;
         try
         {
            ClearItems();
            foreach (BindingGroup<T> group in mGroups)
            {
               if (group.HeaderItem != null)
               {
                  Add(group.HeaderItem);
               }
               foreach (T row in group.List)
               {
                  Add(row);
               }
            }
         }
         finally
         {
            RaiseListChangedEvents = raise;
         }
         ResetBindings();
      }
   }
}
