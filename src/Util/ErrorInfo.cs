/*
 * Carries what the error dialog needs, namely owner, title, message, exception and an optional
 * failed task, and fills missing values lazily. Error comes from the task's error, Title from the
 * task description or a VIException's title, and the message from FaultParser. As a struct, each
 * copy keeps its own cached values, so values derived through one copy are not seen by another.
 * IsInternalError sorts exceptions into internal faults and ordinary ones.
 */
using System;
using System.Windows.Forms;
using VpxClientCommon.Localization;

namespace VpxClientCommon.Util
{
   public struct ErrorInfo
   {
      string _title;
      Exception _error;
      /// <summary>Show this window</summary>
      private IWin32Window _owner;
      /// <summary>
      /// When this is set, the getters below derive Error, Title and ErrorMessage from the task.
      /// </summary>
      public Vmomi.TaskInfo TaskInfo;
      /// <summary>For displayYesNoCancel and warning use the operation icon rather than error icon</summary>
      public MessageBoxIcon? Icon;
      /// <summary>Localized message</summary>
      string _errorMessage;
      public string ClientErrorStackMessage;

      /// <summary>Used in error dialog, also used in error report</summary>
      public static EventHandler<AssistanceEventArgs> AssistanceHandler;

      public string ErrorMessage
      {
         get
         {
            // An explicitly set message wins. Otherwise a task's custom message is tried before
            // the exception's generic message, and the result is cached in this copy.
            if( string.IsNullOrEmpty( _errorMessage ) && TaskInfo != null )
            {
               _errorMessage = FaultParser.GetCustomErrorMessage( 
                  TaskInfo );
            }
            if( string.IsNullOrEmpty( _errorMessage ) && Error != null )
            {
               _errorMessage = FaultParser.GetMessage( Error );
            }

            return _errorMessage;
         }
         set
         {
            _errorMessage = value;
         }
      }

      #region Public Helpers
      public static bool IsInternalError(Exception exp)
      {
         if(exp != null)
         {
            // Every SystemException counts as internal except IO and access errors; for example, a
            // NullReferenceException gives true, but a FileNotFoundException, being an IOException
            // subtype, gives false.
            if(exp is System.SystemException)
            {
               if(exp is System.IO.IOException ||
                  exp is UnauthorizedAccessException)
                  return false;
               return true;
            }
            if(exp is VirtualInfrastructure.Exceptions.InternalError)
               return true;
            // Reflection wrappers are judged by their inner exception, recursively. A wrapper with
            // no inner exception counts as internal.
            if(exp is System.Reflection.TargetInvocationException)
               return ((exp.InnerException == null) ? true : IsInternalError(exp.InnerException));
         }
         return false;
      }

      internal bool InternalError
      {
         get
         {
            return IsInternalError(this.Error);
         }
      }
      #endregion

      #region Public Serive Methods

      #region Title
      /// <summary>
      /// Title of the error pane. For example "Operations.CloneVirtualMachine"
      /// </summary>
      public string Title
      {
         get
         {
            // Only null triggers derivation, so an empty title set by a caller stays empty. When
            // nothing can be derived, the title stays null and is recomputed on the next read.
            if (this._title == null)
            {
               if (TaskInfo != null)
               {
                  _title = EventHelper.GetTaskDescription(TaskInfo);
               }
               else if (Error is VirtualInfrastructure.Exceptions.VIException)
               {
                  _title = (Error as VirtualInfrastructure.Exceptions.VIException).Title;
               }
               else
               {
                  _title = null;
               }
            }
            return _title;
         }
         set
         {
            _title = value;
         }
      }
      #endregion

      #region Error
      public Exception Error
      {
         get
         {
            // An explicitly set exception wins over the task's error.
            if (_error == null)
            {
               if (TaskInfo != null)
               {
                  _error = TaskInfo.Error;
               }
            }
            return _error;
         }
         set
         {
            _error = value;
         }
      }
      #endregion

      #region Owner
      /// <summary>
      /// Use the active form window as the parent if this is not set
      /// </summary>
      public IWin32Window Owner
      {
         get
         {
            // Each read resolves a null owner to the active form and stores it in this copy.
            Dialogs.ResolveOwner(ref _owner);
            return _owner;
         }
         set
         {
            _owner = value;
         }
      }
      #endregion

      #endregion
   }


   /// <summary>
   /// Carries one arbitrary object, exposed read-only, to AssistanceHandler subscribers.
   /// </summary>
   public class AssistanceEventArgs : EventArgs
   {
      object _object;
      public AssistanceEventArgs(object obj)
      {
         _object = obj;
      }
      public object Object
      {
         get
         {
            return _object;
         }
      }

   }
}
