/*
 * Tracks how a list view's data is filtered and sorted as a small state machine. NormalState,
 * FilteredState, SortedState and FilteredSortedState each remember the filter columns or sort
 * column in force. On Filter, Sort or ClearFilter, a state either updates itself or hands a new
 * state to the owning ListViewData through ChangeState. Before each change, the combined filter
 * and sort columns are checked against each column's ColumnInfo metadata, and the result goes to
 * the owner's ReconfigureFilterOrderRetriever. Refresh on any state recreates the owner's
 * retriever and returns to NormalState.
 */
using System;
using EvteTo.Vim.Client.Common.Util;
using EvteTo.CustomControls;
using VpxClientCommon.Util;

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
   /// <summary>
   /// State machine for a list view's filter and sort: Normal, Filtered, Sorted and FilteredSorted.
   /// A call may swap the owner's state through ChangeState.
   /// </summary>
   interface ListViewDataState
   {
      void Filter(ColumnHeaderCollection columns);
      void Sort(ColumnHeaderEx column);
      void ClearFilter();
      void Refresh();
   }

   /// <summary>
   /// Immutable per-column metadata: whether the value is calculated, which property paths it is
   /// built from, an optional enum type, and the UseQsvcAsSource flag. All constructors chain down
   /// to the three-argument one, and only the four-argument form changes the flag from its default
   /// of true.
   /// </summary>
   public class ColumnInfo
   {
      private readonly VirtualInfrastructure.PropertyPath[] _associatedProperties;

      public bool IsCalculated
      {
         get
         {
            return _isCalculated;
         }
      }
      public VirtualInfrastructure.PropertyPath[] AssociatedProperties
      {
         get
         {
            return _associatedProperties;
         }
      }
      public bool IsEnum
      {
         get
         {
            // A column counts as an enum only when a non-null enum type was passed in;
            // constructors without one leave it null, so IsEnum is false.
            return _enumType != null;
         }
      }
      public bool UseQsvcAsSource
      {
         get
         {
            return _useQsvcAsSource;
         }
      }
      public Type EnumType
      {
         get
         {
            return _enumType;
         }
      }

      /// <summary>
      /// Wraps a single path in a one-element array so ContainsProperty and AssociatedProperties
      /// treat single- and multi-property columns alike.
      /// </summary>
      public ColumnInfo(bool isCalculated, VirtualInfrastructure.PropertyPath propertyToRetrieve)
         : this(isCalculated, new VirtualInfrastructure.PropertyPath[] { propertyToRetrieve })
      {
      }
      public ColumnInfo(bool isCalculated, VirtualInfrastructure.PropertyPath[] propertiesToRetrieve)
         : this(isCalculated, null, propertiesToRetrieve)
      {
      }

      private readonly bool _isCalculated;
      private readonly Type _enumType;
      /// <summary>
      /// Defaults to true, and the field initializer runs before any constructor body. Only the
      /// four-argument constructor, and the two overloads that chain to it, can turn it off.
      /// </summary>
      private readonly bool _useQsvcAsSource = true;

      public ColumnInfo(bool isCalculated, Type enumType, VirtualInfrastructure.PropertyPath[] propertiesToRetrieve)
      {
         _isCalculated = isCalculated;
         _associatedProperties = propertiesToRetrieve;
         _enumType = enumType;
      }
      public ColumnInfo(bool isCalculated, Type enumType, VirtualInfrastructure.PropertyPath propertyToRetrieve)
         : this(isCalculated, enumType, new VirtualInfrastructure.PropertyPath[] { propertyToRetrieve })
      {
      }
      /// <summary>
      /// Chains to the three-argument constructor first, then overrides the default source flag.
      /// </summary>
      public ColumnInfo(bool isCalculated, Type enumType, VirtualInfrastructure.PropertyPath[] propertiesToRetrieve,
         bool useQsvcAsSource) : this(isCalculated, enumType, propertiesToRetrieve)
      {
         _useQsvcAsSource = useQsvcAsSource;
      }
      public ColumnInfo(bool isCalculated, VirtualInfrastructure.PropertyPath propertyToRetrieve, bool useQsvcAsSource)
         : this(isCalculated, null, new VirtualInfrastructure.PropertyPath[] { propertyToRetrieve }, useQsvcAsSource)
      {
      }
      public ColumnInfo(bool isCalculated, VirtualInfrastructure.PropertyPath[] propertiesToRetrieve,
         bool useQsvcAsSource)
         : this(isCalculated, null, propertiesToRetrieve, useQsvcAsSource)
      {
      }

      /// <summary>
      /// Scans the paths in order with == and stops at the first match. For example, a column built
      /// from paths A and B returns true for B and false for C.
      /// </summary>
      public bool ContainsProperty(VirtualInfrastructure.PropertyPath property)
      {
         foreach (VirtualInfrastructure.PropertyPath p in _associatedProperties)
         {
            if (p == property)
            {
               return true;
            }
         }
         return false;
      }
   }

   /// <summary>
   /// Adds a fixed column index to ColumnInfo. It always uses the base constructor without an enum
   /// type, so IsEnum is false and UseQsvcAsSource stays true.
   /// </summary>
   public class CustomColumnInfo : ColumnInfo
   {
      private readonly int _columnIndex;

      public int ColumnIndex
      {
         get
         {
            return _columnIndex;
         }
      }

      public CustomColumnInfo(bool isCalculated, VirtualInfrastructure.PropertyPath propertyToRetrieve, int columnIndex)
         : this(isCalculated, new VirtualInfrastructure.PropertyPath[] { propertyToRetrieve }, columnIndex)
      {
      }

      public CustomColumnInfo(bool isCalculated, VirtualInfrastructure.PropertyPath[] propertiesToRetrieve, int columnIndex)
         : base(isCalculated, propertiesToRetrieve)
      {
         _columnIndex = columnIndex;
      }
   }

   /// <summary>
   /// Shared plumbing for the concrete states: it holds the owner, lets subclasses swap the owner's
   /// state, and supplies the column check and the default ClearFilter and Refresh.
   /// </summary>
   abstract class ListViewDataStateBase : ListViewDataState
   {
      private readonly ListViewData _owner;

      public abstract void Filter(ColumnHeaderCollection columns);
      public abstract void Sort(ColumnHeaderEx column);

      protected ListViewData Owner
      {
         get
         {
            return _owner;
         }
      }

      protected ListViewDataStateBase(ListViewData owner)
      {
         _owner = owner;
      }

      /// <summary>
      /// Passes the replacement state to the owner's SetState; every transition in the subclasses
      /// goes through here.
      /// </summary>
      protected void ChangeState(ListViewDataState state)
      {
         _owner.SetState(state);
      }

      /// <summary>
      /// Returns false as soon as any column has metadata whose UseQsvcAsSource is false. Columns
      /// with no metadata do not block, and an empty collection gives true. For example, columns A
      /// (flag true), B (no metadata) and C (flag false) give false at C, and later columns are not
      /// examined.
      /// </summary>
      protected static bool CanUseQsvcAsSource(ColumnHeaderCollection columns)
      {
         bool allowed = true;
         foreach (System.Windows.Forms.ColumnHeader col in columns)
         {
            ColumnInfo cInfo = Helper.GetColumnMetaData(col);
            if (cInfo != null && !cInfo.UseQsvcAsSource)
            {
               allowed = false;
               break;
            }
         }
         return allowed;
      }

      /// <summary>
      /// By default, clearing the filter goes through Refresh, so a Filtered or Sorted state
      /// returns to NormalState and any sort is dropped. FilteredSortedState overrides this to keep
      /// its sort.
      /// </summary>
      public virtual void ClearFilter()
      {
         Refresh();
      }

      /// <summary>
      /// Recreates the owner's retriever before switching to a fresh NormalState, so any filter or
      /// sort held by the current state is dropped.
      /// </summary>
      public void Refresh()
      {
         _owner.RecreateFilterOrderRetriever();
         ChangeState(new NormalState(Owner));
      }
   }

   class NormalState : ListViewDataStateBase
   {
      public NormalState(ListViewData owner)
         : base(owner)
      {
      }

      /// <summary>
      /// From Normal, filtering checks only the filter columns and then moves to FilteredState
      /// holding them.
      /// </summary>
      public override void Filter(ColumnHeaderCollection columns)
      {
         bool allowUseQsvc = CanUseQsvcAsSource(columns);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);
         ChangeState(new FilteredState(Owner, columns));
      }

      /// <summary>
      /// Wraps the single sort column in a new collection so CanUseQsvcAsSource can check it, then
      /// moves to SortedState.
      /// </summary>
      public override void Sort(ColumnHeaderEx column)
      {
         ColumnHeaderCollection columns = new ColumnHeaderCollection();
         columns.Add(column);
         bool allowUseQsvc = CanUseQsvcAsSource(columns);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);
         ChangeState(new SortedState(Owner, column));
      }
   }

   class FilteredState : ListViewDataStateBase
   {
      public FilteredState(ListViewData owner, ColumnHeaderCollection columns)
         : base(owner)
      {
         _columns = columns;
      }

      /// <summary>
      /// Stays in FilteredState and replaces the stored filter columns; no transition is made.
      /// </summary>
      public override void Filter(ColumnHeaderCollection columns)
      {
         bool allowUseQsvc = CanUseQsvcAsSource(columns);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);
         _columns = columns;
      }

      public override void Sort(ColumnHeaderEx column)
      {
         // Builds a fresh collection of the filter columns plus the sort column so both are
         // checked together without adding the sort column to _columns. Each element must be a
         // ColumnHeaderEx for the foreach cast.
         ColumnHeaderCollection cols = new ColumnHeaderCollection();
         foreach (ColumnHeaderEx c in _columns)
         {
            cols.Add(c);
         }
         cols.Add(column);
         bool allowUseQsvc = CanUseQsvcAsSource(cols);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);

         // Moves to FilteredSortedState, keeping the current filter columns and the new sort
         // column.
         ChangeState(new FilteredSortedState(Owner, _columns, column)); 
      }

      private ColumnHeaderCollection _columns;
   }

   class SortedState : ListViewDataStateBase
   {
      public SortedState(ListViewData owner, ColumnHeaderEx column)
         : base(owner)
      {
         _column = column;
      }

      public override void Filter(ColumnHeaderCollection columns)
      {
         // Combines the new filter columns with the current sort column for the check. The new
         // state receives the filter columns alone, because the sort column is held separately.
         ColumnHeaderCollection cols = new ColumnHeaderCollection();
         foreach (ColumnHeaderEx c in columns)
         {
            cols.Add(c);
         }
         cols.Add(_column);
         bool allowUseQsvc = CanUseQsvcAsSource(cols);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);

         ChangeState(new FilteredSortedState(Owner, columns, _column));
      }

      /// <summary>
      /// Stays in SortedState: only the new sort column is checked, and it replaces the old one.
      /// </summary>
      public override void Sort(ColumnHeaderEx column)
      {
         ColumnHeaderCollection columns = new ColumnHeaderCollection();
         columns.Add(column);
         bool allowUseQsvc = CanUseQsvcAsSource(columns);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);
         _column = column;
      }

      private ColumnHeaderEx _column;
   }

   /// <summary>
   /// Holds both a filter and a sort. Filter and Sort each replace only their own part, and the
   /// check always covers the filter columns plus the sort column.
   /// </summary>
   class FilteredSortedState : ListViewDataStateBase
   {
      public FilteredSortedState(ListViewData owner, ColumnHeaderCollection filteredColumns, ColumnHeaderEx sortedColumn)
         : base(owner)
      {
         _filteredColumns = filteredColumns;
         _sortedColumn = sortedColumn;
      }

      public override void Filter(ColumnHeaderCollection columns)
      {
         // For example, filtering on Name and Status while sorted by Size checks Name, Status and
         // Size, then stores only Name and Status as filter columns.
         ColumnHeaderCollection cols = new ColumnHeaderCollection();
         foreach (ColumnHeaderEx c in columns)
         {
            cols.Add(c);
         }
         cols.Add(_sortedColumn);
         bool allowUseQsvc = CanUseQsvcAsSource(cols);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);

         _filteredColumns = columns;
      }

      public override void Sort(ColumnHeaderEx column)
      {
         // Mirrors Filter: the existing filter columns plus the new sort column are checked, and
         // then only the sort column is replaced.
         ColumnHeaderCollection cols = new ColumnHeaderCollection();
         foreach (ColumnHeaderEx c in _filteredColumns)
         {
            cols.Add(c);
         }
         cols.Add(column);
         bool allowUseQsvc = CanUseQsvcAsSource(cols);
         Owner.ReconfigureFilterOrderRetriever(allowUseQsvc);

         _sortedColumn = column;
      }

      /// <summary>
      /// Clearing the filter here keeps the sort. The owner's filter configuration is cleared and
      /// the state drops to SortedState with the current sort column, rather than going through the
      /// base Refresh to NormalState.
      /// </summary>
      public override void ClearFilter()
      {
         Owner.ClearFilterConfiguration();
         ChangeState(new SortedState(Owner, _sortedColumn));
      }

      private ColumnHeaderCollection _filteredColumns;
      private ColumnHeaderEx _sortedColumn;
   }
}
