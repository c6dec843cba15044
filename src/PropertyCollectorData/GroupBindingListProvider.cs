using System;
using System.Collections.Generic;
using Vmomi;
using EvteTo.CustomControls.GridViewEx.Data;

namespace VpxClientCommon.PropertyCollectorData {
   // Maintains a single BindingList that is made up of the contents of multiple sub-BindingGroupList's. The BindingGroupList contains multiple
   // BindingGroup's which each have their own BindingList. For example, you might want different sets (BindingGroups) of VM property data. One might
   // be the BindingGroup for cpu by time and another might be the BindingGroup for memory over time. You could then have some IUnified controls that
   // display a view of just the cpu info and others that display a view of just memory info. The GroupBindingListProvider makes sure that all the 
   // property data events are processed and fanned out accordingly. A set whose filter returns true for an item does not receive that item.
   public abstract class GroupBindingListProvider<PresentationObjectType> : PropertyCollectorWrapper<PresentationObjectType> where PresentationObjectType : class {
      /// <summary>
      /// Combined list shown to controls; groups are attached only while populated.
      /// </summary>
      private readonly BindingGroupList<PresentationObjectType> mBindingList = new BindingGroupList<PresentationObjectType>();

      /// <summary>
      /// Holds one set together with its own list and the group built over that list.
      /// </summary>
      private class BindingGroupDescription {
         public readonly GroupBindingListProviderSet<PresentationObjectType> Set;
         public readonly BindingGroup<PresentationObjectType> BindingGroup;
         public readonly SortableBindingList<PresentationObjectType> BindingList;
         public BindingGroupDescription(GroupBindingListProviderSet<PresentationObjectType> set, PresentationObjectType fakeItem) {
            BindingList = new SortableBindingList<PresentationObjectType>();
            this.Set = set;
            this.BindingGroup = new BindingGroup<PresentationObjectType>( BindingList, this.Set.GroupName, fakeItem );
         }
      }

      public BindingGroupList<PresentationObjectType> BindingList {
         get {
            return mBindingList;
         }
      }

      private readonly List<BindingGroupDescription> mBindingGroups = new List<BindingGroupDescription>();

      protected GroupBindingListProvider( VmomiSupport.Service service ) : base( service ) {
      }

      /// <summary>
      /// Sets must be added before populated mode begins; later sets are not attached until it is
      /// entered again.
      /// </summary>
      public void AddSet( GroupBindingListProviderSet<PresentationObjectType> set, PresentationObjectType fakeItem ) {
         BindingGroupDescription bbd = new BindingGroupDescription( set, fakeItem );
         mBindingGroups.Add( bbd );
      }

      /// <summary>
      /// Drops both the descriptions and the groups attached to the combined list.
      /// </summary>
      public void ClearSets() {
         mBindingGroups.Clear();
         mBindingList.ClearAllBindingGroups();
      }

      protected override void ClearCollection() {
         foreach ( BindingGroupDescription bbd in mBindingGroups ) {
            bbd.BindingList.Clear();
         }
      }

      protected override void AddItem( PresentationObjectType item ) {
         // All PO's are added to all BindingGroups's except the ones who's filter says to exclude
         foreach ( BindingGroupDescription bbd in mBindingGroups ) {
            if ( bbd.Set.Filter == null || ! bbd.Set.Filter( item ) ) {
               bbd.BindingList.Add( item );
            }
         }
      }

      protected override void RemoveItem( PresentationObjectType item ) {
         foreach ( BindingGroupDescription bbd in mBindingGroups ) {
            // Removes only the first occurrence.
            if ( bbd.BindingList.Contains( item ) ) {
               bbd.BindingList.Remove( item );
            }
         }
      }

      /// <summary>
      /// Filter is re-run on the new value, so an item can move into or out of a group when it
      /// changes.
      /// </summary>
      protected override void UpdateItem( PresentationObjectType oldValue, PresentationObjectType newValue ) {
         foreach ( BindingGroupDescription bbd in mBindingGroups ) {
            int index = bbd.BindingList.IndexOf( oldValue );
            bool exclude = false;
            if ( bbd.Set.Filter != null ) {
               exclude = bbd.Set.Filter( newValue );
            }

            if ( index >= 0 ) {
               if ( exclude ) {
                  bbd.BindingList.RemoveAt( index );
               } else {
                  bbd.BindingList[ index ] = newValue;
               }
            } else {
               if ( ! exclude ) {
                  bbd.BindingList.Add( newValue );
               }
            }
         }
      }

      protected override void EnterPopulatedMode() {
         foreach ( BindingGroupDescription bbd in mBindingGroups ) {
            // Groups are attached in the order their sets were added.
            this.mBindingList.AddBindingGroup( bbd.BindingGroup );
         }
         base.EnterPopulatedMode();
      }

      protected override void LeavePopulatedMode() {
         this.mBindingList.ClearAllBindingGroups();
         base.LeavePopulatedMode();
      }
   }
}
