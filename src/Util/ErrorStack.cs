/*
 * Builds a chain of localized error messages from a fault object. ToErrorStack reflects over the
 * fault's properties to find its message array and a nested data object that yields a stack,
 * recursing into that object as the cause. The messages are looked up in the service's catalog
 * manager and written back into each message. GetFullText flattens the chain into lines, indenting
 * each cause level by one more space.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VirtualInfrastructure;
using VpxClientCommon.Fault;
using System.Windows.Forms;
using VirtualInfrastructure.Exceptions;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Localization;

namespace VpxClientCommon.Util
{
   public class ErrorStack
   {
      private string _message;
      private Vmomi.LocalizableMessageArray _stack;
      private ErrorStack _cause;
      private object _parent;

      /// <summary>
      /// Stores the messages in reverse order; for example, [a, b, c] becomes [c, b, a]. A null
      /// array leaves Messages null.
      /// </summary>
      public ErrorStack(object parent, Vmomi.LocalizableMessageArray lma)
      {
         _parent = parent;

         if (lma != null)
         {
            Vmomi.LocalizableMessageArray temp = new Vmomi.LocalizableMessageArray(lma.Count);
            for (int i = lma.Count - 1; i >= 0; i--)
            {
               temp.Append(lma[i]);
            }
            _stack = temp;
         }
      }

      public Vmomi.LocalizableMessageArray Messages
      {
         get
         {
            return _stack;
         }
      }

      public object Owner
      {
         get
         {
            return _parent;
         }
      }
      public ErrorStack Cause
      {
         get
         {
            return _cause;
         }
      }


      public string Message
      {
         get
         {
            return _message;
         }
      }
      /// <summary>
      /// if this throwable object has detailed messages or has parent throwable
      /// </summary>
      public bool HasMessages
      {
         // True when there is a message array, even an empty one, or a cause; a stack holding only
         // Message returns false.
         get
         {
            if( this.Messages != null )
            {
               return true;
            }

            if( this.Cause != null )
            {
               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// If inputData is null, or invalid format, it create a EMPTY_LOCALIZABLE_MESSAGE
      /// </summary>
      /// <param name="src"></param>
      /// <returns></returns>
      public static Vmomi.LocalizableMessageArray ToLocalizableMessageArray(Vmomi.Vm.MessageArray src)
      {
         return I18N.VMMessageToLocalizableMessage(src);
      }

      /// <summary>
      /// obj must not be null, since its type is read. s is needed whenever messages are localized.
      /// </summary>
      public static ErrorStack ToErrorStack(VmomiSupport.Service s, object obj)
      {
         VirtualInfrastructure.FaultObject fault = obj as VirtualInfrastructure.FaultObject;
         ErrorStack result = null;
         ErrorStack cause = null;

         // First : parse fault message array
         // for example VpxdFault as exception, message array is the most user-friendly error message
         //    
         if (fault != null && fault.FaultMessage != null && fault.FaultMessage.Count > 0)
         {
            result = new ErrorStack(obj, fault.FaultMessage);
         }

         // Second : Find all properties, try to find all possible error stacks
         // Find the first error stack as the most like cause
         // Take vmfaults as example, vmfaults[0]["fault"] itself is VmFileFault, and vmfaults[0]["fault"]["MessageArray"] contains the error messages
         // Basically, Messages has to do with more user-friendly message bar about the correct reason of VmFileFault
         Type type = obj.GetType();
         // Every public property is read, so the fault's getters run here. The scan continues
         // after a result is found because a cause may still be missing.
         PropertyInfo[] pis = type.GetProperties();

         foreach (PropertyInfo pi in pis)
         {
            object msg = pi.GetValue(obj, null);

            // Only the first property holding a non-empty VM message array is used, and only when
            // FaultMessage gave nothing.
            if (result == null)
            {

               Vmomi.Vm.MessageArray vmMessage = msg as Vmomi.Vm.MessageArray;
               if (vmMessage != null && vmMessage.Count > 0)
               {
                  result = new ErrorStack(obj, ToLocalizableMessageArray(vmMessage));
               }
            }

            if (cause == null)
            {
               // Trace cause,
               ArrayObject nestedExceptions = msg as VirtualInfrastructure.ArrayObject;
               // A nested data object is searched recursively; its own stack, or its cause,
               // becomes this cause.
               if (msg is VirtualInfrastructure.IDataObject)
               {
                  ErrorStack tmpCause = ToErrorStack(s, msg);
                  if (tmpCause != null)
                  {
                     cause = tmpCause;
                  }
               }
               else if (nestedExceptions != null && typeof(VirtualInfrastructure.IDataObject).IsAssignableFrom(nestedExceptions.ElementType))
               {
                  // For arrays of data objects every item is searched, and the last one that
                  // yields a stack is kept.
                  foreach (object item in nestedExceptions)
                  {
                     ErrorStack tmpCause = ToErrorStack(s, item);
                     if (tmpCause != null)
                     {
                        cause = tmpCause;
                     }
                  }
               }
            }
         }

         // any exception
         if (fault != null && result == null)
         {
            // A fault with no message array still gets a stack, with its exception message in
            // Message and no Messages.
            result = new ErrorStack(fault, null);
            result._message = fault.Message;
         }

         if (result != null)
         {
            result._cause = cause;
            // Localize the messages
            if (result.Messages != null)
            {
               LocalizeMessages(s, result.Messages);
            }
         }
         else
         {
            // When obj is not a fault and has no messages, its nested cause is passed up, so
            // non-fault wrappers drop out of the chain.
            return cause;
         }

         return result;
      }

      public static void LocalizeMessages(VmomiSupport.Service s, Vmomi.LocalizableMessageArray messages)
      {
         if (messages == null)
         {
            return;
         }
         foreach (Vmomi.LocalizableMessage lm in messages)
         {
            // The localized text replaces Message in each message object.
            lm.Message = ToString(s, lm);
         }
      }

      private static string ToString(VmomiSupport.Service s, Vmomi.LocalizableMessage lm)
      {
         var catalogManager = s.CatalogManager as VirtualInfrastructure.CatalogManager2;
         // A missing catalog manager or an unknown key gives the generic unknown-error text
         // instead of the raw key.
         if (catalogManager == null || !catalogManager.HasKey(lm.Key))
         {
            return VpxClientCommonStrings.Common_UnknownError;
         }
         return catalogManager.LocalizedMessageFor(lm.Key, lm.Arg);
      }

      public string[] GetFullText(bool includeMessage)
      {
         List<string> ret = new List<string>();
         GetFullTextImpl(string.Empty, ret, includeMessage);
         return ret.ToArray();
      }

      /// <summary>
      /// includeMessage applies only at the top level; causes always add their Message. For
      /// example, messages [m1] plus a cause whose Message is x give ["m1", " x"] when
      /// includeMessage is false.
      /// </summary>
      private void GetFullTextImpl(string prefix, List<string> ret, bool includeMessage)
      {
         if (includeMessage && !string.IsNullOrEmpty(this.Message))
         {
            ret.Add(prefix + this.Message);
         }
         if (this.Messages != null)
         {
            foreach (Vmomi.LocalizableMessage msg in this.Messages)
            {
               // Messages with empty text are skipped.
               if( !String.IsNullOrEmpty( msg.Message ) )
               {
                  ret.Add(prefix + msg.Message);
               }
            }
         }
         if (Cause != null)
         {
            Cause.GetFullTextImpl( prefix + " ", ret, true);
         }
      }


   }
}
