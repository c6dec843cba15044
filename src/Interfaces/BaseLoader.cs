using System.Collections.Generic;
using VirtualInfrastructure;
using VmomiSupport;

namespace VpxClientCommon.Interfaces
{
   /// <summary>
   /// This class provides an implementation to have a flag that indicates
   /// whether the data is temporary or has been loaded using the server, and
   /// has the infrastructure to fire an event whenever this flag changes.
   /// By deriving from this class you will also have the ability to fire the DataUpdated
   /// event.
   /// </summary>
   public class BaseLoader : ILoader
   {
      /// <summary>
      /// Occurs whenever the value of LoaderStatus changes.
      /// </summary>
      public event LoaderStatusChangedEventHandler LoaderStatusChanged;

      /// <summary>
      /// Provides an event whenever data has been updated by this
      /// subclass. Consumers of the data can use this event to handle
      /// new data.
      /// </summary>
      public event System.EventHandler DataUpdated;

      /// <summary>
      /// See <see cref="ILoader.LoaderStatus"/>
      /// </summary>
      public LoaderStatus LoaderStatus
      {
         get {
            return mLoaderStatus;
         }
      }
      /// <summary>
      /// Current status, the value reported by LoaderStatus.
      /// </summary>
      private LoaderStatus mLoaderStatus;
      /// <summary>
      /// Last status that was announced, kept so that LoaderStatusChanged fires only on a real
      /// change.
      /// </summary>
      private LoaderStatus mLastLoaderStatus;

      private List<System.Exception> mLastCallErrors = new List<System.Exception>();
      /// <summary>
      /// Hands out the live list itself, so callers see and can change the same instance.
      /// </summary>
      public List<System.Exception> LastCallErrors
      {
         get {
            return mLastCallErrors;
         }
      }

      #region Event triggers

      /// <summary>
      /// Used to fire the <see cref="LoaderStatusChanged"/> and/or the
      /// <see cref="DataUpdated"/> events in a single method and to allow
      /// the affected parameters (<see cref="LoaderStatus"/>) be set at the
      /// same time.
      /// </summary>
      /// <param name="loaderStatus">The value of the <see cref="LoaderStatus"/> or null
      /// if this value has not been changed and only the <see cref="DataUpdated"/>
      /// event should be fired.</param>
      protected virtual void OnStatusChangedOrDataUpdated(LoaderStatus? loaderStatus)
      {
         // A null argument leaves the status alone and raises only DataUpdated.
         if(loaderStatus == null) {
            // just fire the DataUpdated event
            if(DataUpdated != null) {
               DataUpdated(this, System.EventArgs.Empty);
            }
         }
         else {
            // fire the status change event, and ALSO the DataUpdated event but only if
            // the new state is UpToDate
            mLoaderStatus = (LoaderStatus)loaderStatus;
            // DataUpdated fires on every UpToDate report, even when the status was already
            // UpToDate.
            if(mLoaderStatus == LoaderStatus.UpToDate && DataUpdated != null) {
               DataUpdated(this, System.EventArgs.Empty);
            }

            //only fire LoaderStatusChanged when change state
            if (mLastLoaderStatus != mLoaderStatus)
            {
               mLastLoaderStatus = mLoaderStatus;
               if (LoaderStatusChanged != null)
               {
                  LoaderStatusChanged(this, new LoaderStatusChangedEventArgs(mLoaderStatus));
               }
            }
         }
      }

      #endregion
   }

   /// <summary>
   /// Used to provide arguments to an event event relating to the <see cref="ILoader"/>
   /// interface.
   /// </summary>
   public class LoaderStatusChangedEventArgs : System.EventArgs
   {
      /// <summary>
      /// Status that was just set, captured when the event was raised.
      /// </summary>
      public readonly LoaderStatus NewStatus;

      public LoaderStatusChangedEventArgs(LoaderStatus newStatus)
      {
         NewStatus = newStatus;
      }

   }
}
