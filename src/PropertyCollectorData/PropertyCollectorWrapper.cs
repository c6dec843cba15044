using System;
using System.Collections.Generic;
using VirtualInfrastructure;
using PropertyCollector = Vmomi.Core.PropertyCollector;

namespace VpxClientCommon.PropertyCollectorData {
   /// <summary>
   /// Watches server objects through a property-collector filter and keeps one presentation object
   /// per watched object. The subclass says what to watch (FilterSpec) and how an object's current
   /// properties make a presentation object (CreatePresentationObject); the wrapper turns the
   /// enter, modify and leave updates into AddItem, UpdateItem (old object, new object) and
   /// RemoveItem calls. Populated mode is entered once the filter stands and left on Stop.
   /// </summary>
   public abstract class PropertyCollectorWrapper<PresentationObjectType> where PresentationObjectType : class {
      /// <summary>
      /// What is known of one watched object: its properties by path and its presentation object.
      /// </summary>
      private class Entry {
         public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
         public PresentationObjectType Item;
      }

      private readonly VmomiSupport.Service mService;
      private readonly Dictionary<ManagedObject, Entry> mEntries = new Dictionary<ManagedObject, Entry>();
      private bool mStarted = false;
      private bool mPopulated = false;

      protected PropertyCollectorWrapper( VmomiSupport.Service service ) {
         mService = service;
      }

      public VmomiSupport.Service Service {
         get { return mService; }
      }

      /// <summary>
      /// True from the moment the filter stands until Stop.
      /// </summary>
      public bool Populated {
         get { return mPopulated; }
      }

      /// <summary>
      /// The objects to watch and the properties to read from them.
      /// </summary>
      protected abstract PropertyCollector.FilterSpec FilterSpec { get; }

      /// <summary>
      /// Makes the presentation object of an object from its current properties (by property path);
      /// null leaves the object out.
      /// </summary>
      protected abstract PresentationObjectType CreatePresentationObject( ManagedObject obj, IDictionary<string, object> properties );

      protected abstract void ClearCollection();

      protected abstract void AddItem( PresentationObjectType item );

      protected abstract void RemoveItem( PresentationObjectType item );

      protected abstract void UpdateItem( PresentationObjectType oldValue, PresentationObjectType newValue );

      protected virtual void EnterPopulatedMode() {
         mPopulated = true;
      }

      protected virtual void LeavePopulatedMode() {
         mPopulated = false;
      }

      /// <summary>
      /// Creates the filter; the items come with its updates, on the service's thread.
      /// </summary>
      public void Start() {
         if ( mStarted ) {
            return;
         }
         mStarted = true;
         mEntries.Clear();
         ClearCollection();
         mService.UpdatesManager.CreateFilter( OnFilterCreated, FilterSpec, false, OnUpdates );
      }

      /// <summary>
      /// Drops the filter and every item.
      /// </summary>
      public void Stop() {
         if ( !mStarted ) {
            return;
         }
         mStarted = false;
         mService.UpdatesManager.RemoveAssociatedFilters( OnUpdates );
         if ( mPopulated ) {
            LeavePopulatedMode();
         }
         mEntries.Clear();
         ClearCollection();
      }

      private void OnFilterCreated( CreateFilterArgs args ) {
         if ( args.Error != null ) {
            mService.Log.Trace( args.Error );
            mStarted = false;
            return;
         }
         if ( mStarted && !mPopulated ) {
            EnterPopulatedMode();
         }
      }

      private void OnUpdates( PropertyCollector.FilterUpdateArray updates ) {
         if ( !mStarted ) {
            return;
         }
         foreach ( PropertyCollector.FilterUpdate update in updates ) {
            foreach ( PropertyCollector.ObjectUpdate objUpdate in update.ObjectSet ) {
               ProcessUpdate( objUpdate );
            }
         }
      }

      private void ProcessUpdate( PropertyCollector.ObjectUpdate update ) {
         Entry entry;
         mEntries.TryGetValue( update.Obj, out entry );
         if ( update.Kind_ == PropertyCollector.ObjectUpdate.Kind.leave ) {
            if ( entry != null ) {
               mEntries.Remove( update.Obj );
               if ( entry.Item != null ) {
                  RemoveItem( entry.Item );
               }
            }
            return;
         }
         if ( entry == null ) {
            entry = new Entry();
            mEntries[update.Obj] = entry;
         }
         foreach ( PropertyCollector.Change change in update.ChangeSet ) {
            if ( change.Op_ == PropertyCollector.Change.Op.remove || change.Op_ == PropertyCollector.Change.Op.indirectRemove ) {
               entry.Properties.Remove( change.Name.Path );
            } else {
               entry.Properties[change.Name.Path] = change.Val;
            }
         }
         PresentationObjectType oldItem = entry.Item;
         entry.Item = CreatePresentationObject( update.Obj, entry.Properties );
         if ( oldItem == null ) {
            if ( entry.Item != null ) {
               AddItem( entry.Item );
            }
         } else if ( entry.Item == null ) {
            RemoveItem( oldItem );
         } else {
            UpdateItem( oldItem, entry.Item );
         }
      }
   }
}
