/*
 * Defines a loader contract exposing its status, errors from its last call, and events for status
 * changes and data updates.
 */
using System;
using System.Collections.Generic;

namespace VpxClientCommon.Interfaces
{
   public enum LoaderStatus
   {
      //Transitions : Initial -> [Loading->(UpToDate|Failed])
      Initial,
      Loading,
      Failed,
      UpToDate
   }

   public interface ILoader
   {
      LoaderStatus LoaderStatus
      {
         get;
      }

      List<Exception> LastCallErrors
      {
         get;
      }

      event LoaderStatusChangedEventHandler LoaderStatusChanged;

      event EventHandler DataUpdated;
   }

   /// <summary>
   /// The sender is typed as ILoader rather than object, so handlers get the loader directly.
   /// </summary>
   public delegate void LoaderStatusChangedEventHandler(ILoader sender, LoaderStatusChangedEventArgs eventArgs);
}
