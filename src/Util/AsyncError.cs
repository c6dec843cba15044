/*
 * Turns the outcome of asynchronous method invocations into user feedback. Handler and
 * SilentHandler raise AsyncOperationCompleted for invocations that finished without error;
 * otherwise they either show an error dialog or only trace the error to the target's service log.
 * Handler builds a dialog caption from a resource looked up by target type and action name, with
 * the target's inventory name filled in. The separate filter-creation callback shows any error
 * except a missing managed object.
 */
using System;
using VirtualInfrastructure;
using VirtualInfrastructure.Xml;
using VmomiSupport;
using VpxClientCommon.Util;

namespace VpxClientCommon.Util
{
   public class AsyncError
   {
      public static event NotifyHandler<MethodInvocation> AsyncOperationCompleted;

      private static void OnAsyncOperationCompleted(MethodInvocation mi)
      {
         if (AsyncOperationCompleted != null) {
            AsyncOperationCompleted(mi);
         }
      }

      public static FilterCreationHandler FilterCreationHandler = 
         new FilterCreationHandler(OnFilterCreated);

      private static void OnFilterCreated(CreateFilterArgs e)
      {
         object error;
         // A ManagedObjectNotFound error is dropped with no dialog; any other non-null error is
         // shown.
         if ((error = e.Error) != null && !(error is Vmomi.Fault.ManagedObjectNotFound))
         {
             Dialogs.ShowException(e.Error);
         }
      }

      private static string ErrorCaption(string entityName, MethodInvocation method)
      {
         // For a target of type VirtualMachine and an ActionName of PowerOn, the key is
         // "Error.VirtualMachine.PowerOn".
         string subKey = string.Format("Error.{0}.{1}", method.Target.GetType().Name, method.ActionName);
         string message = VpxClientCommon.Localization.Resource.GetStringDepricated(subKey);
         // A lookup result wrapped in XXX at both ends is taken as no entry for the key, and the
         // generic text is used instead; either text gets the entity name as its {0} placeholder.
         if (message.StartsWith("XXX") && message.EndsWith("XXX"))
         {
            message = VpxClientCommonStrings.AsyncError;
         }
         return string.Format(message, entityName);
      }

      public static void SilentHandler(MethodInvocation method)
      {
         if (method.Error == null)
         {
            OnAsyncOperationCompleted(method);
         }
         else
         {
             ManagedObject mo = method.Target;
             Service svc = mo.Service;
             svc.Log.Trace(method.Error);
         }
      }

      public static void Handler(MethodInvocation method)
      {
         if (method.Error == null)
         {
             OnAsyncOperationCompleted(method);
             return;
         }

       ManagedObject mo=null;
       Service svc=null;
       string name=null;
 
       mo=method.Target;
       svc = mo.Service;
       // Only ManagedEntity targets get a name; for any other target the error is shown without a
       // caption.
       if (method.Target is Vmomi.ManagedEntity)
       {
           name = svc.Inventory.Topology.NameOf((Vmomi.ManagedEntity) mo);
       }
      
       if (null != name)
       {
           string caption = ErrorCaption(name, method);
           if (method.Error is Vmomi.Fault.NotEnoughLicenses 
               && method.MethodName == MetaTypes.Vmomi.VirtualMachine.PowerOn
               )
           {
                string message = VpxClientCommonStrings.Error_VirtualMachine_PowerOnNotEnoughLicenses;
                Dialogs.ShowError(message, caption);

                VpxDebug.Assert(false, "TODO move this special-casing to ShowException");
           } 
           else
           {
                Dialogs.ShowException(method.Error, caption);
           }
       } 
       else
       {
            Dialogs.ShowException(method.Error);
       }
   }

	}  // class AsyncError
}  // namespace VpxClientCommon.Util
