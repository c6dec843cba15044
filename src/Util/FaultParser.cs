/*
 * Turns server faults and other exceptions into display text for error dialogs and task views.
 * GetFullText and BuildMuitilineText flatten a fault and its nested faults into lines.
 * BuildTextTree builds one list of strings per fault, and ParseFaultMessage fills each list from
 * the fault's main message, its localizable messages and any no-permission detail. Localized
 * strings come from the owning service's CatalogManager. Invocation details go through
 * GetMethodData and GetMethodName to build a "type, method, object" description. When no
 * fault-specific text is available, HandleClientErrors wraps internal client errors in a prompt.
 */
namespace VpxClientCommon.Util
{
   using System;
   using System.Windows.Forms;
   using System.Text;
   using System.Reflection;

   using VirtualInfrastructure.Utils;
   using VirtualInfrastructure.Exceptions;
   using VirtualInfrastructure;
   using VpxClientCommon;

   using Vmomi;

   using VmomiSupport;
   using System.Collections.Generic;

   /// <summary>
   /// Parse error messages from the server.
   /// </summary>
   public static class FaultParser
   {
      /// <summary>
      /// Return a complete multi-line string representing the full
      /// text for the given exception.
      /// </summary>
      public static string GetFullText(Exception exp)
      {
         // Start from the plain exception message; each later step may replace it with richer
         // text.
         string retVal = exp.Message;

         bool textSet = false;

         // A detailed message from the provider wins over the plain message, but only when it is
         // non-empty.
         DetailedMessageProvider dmp = exp as DetailedMessageProvider;
         if(dmp != null)
         {
            string msg = dmp.DetailedMessage;
            if(!string.IsNullOrEmpty(msg))
            {
               retVal = msg;
               textSet = true;
            }
         }

         // Fault objects are checked after the detailed message, so a non-empty multi-line fault
         // text takes precedence over both earlier texts.
         if(exp is FaultObject)
         {
            string msg = BuildMuitilineText(exp as FaultObject);
            if(!string.IsNullOrEmpty(msg))
            {
               retVal = msg;
               textSet = true;
            }
         }

         // The internal-error prompt is applied only when neither richer text was found, so fault
         // text is never wrapped in it.
         if(!textSet)
         {
            HandleClientErrors(exp, ref retVal);
         }

         return retVal;
        }

      /// <summary>
      /// Returns the message corresponding to the exception.
      /// </summary>
      public static string GetMessage(Exception exp)
      {
         string retVal = exp.Message;
         FaultObject faultObject = exp as FaultObject;

         // A fault with an empty message falls through to HandleClientErrors, the same path as a
         // non-fault exception.
         if (faultObject != null && !string.IsNullOrEmpty(retVal))
         {
            // Only no-permission faults produce extra text here; for them it is appended on its
            // own line after the main message.
            string extraFaultText = GetExtraFaultText(faultObject);
            
            if(!String.IsNullOrEmpty(extraFaultText))
            {
               StringBuilder msg = new StringBuilder();
               msg.AppendLine(exp.Message);
               msg.Append(extraFaultText);
               return msg.ToString();
            }

            return retVal;
         }
         
         HandleClientErrors(exp, ref retVal);

         return retVal;
      }

      public static string GetCustomErrorMessage(Vmomi.TaskInfo taskInfo)
      {
         if (taskInfo == null)
         {
            return null;
         }

         // Only a failed enter-standby task whose error is NotSupported gets a replacement
         // message; every other task returns null so callers keep their default text.
         if (taskInfo.Name == VmomiSupport.MetaTypes.Vmomi.HostSystem.EnterStandbyMode && taskInfo.Error is Vmomi.Fault.NotSupported)
         {
            // RFC 9301-4 - replace the message from the default "operation not supported" to the new "stopped..."
            string msg = VpxClientCommonStrings.VpxClientCommon_Host_EnterStandbyStopped;
            // The entity name is formatted in only when present; otherwise the resource string is
            // returned unformatted.
            if (taskInfo != null && !string.IsNullOrEmpty(taskInfo.EntityName))
            {
               msg = string.Format(msg, taskInfo.EntityName);
            }

            return msg;
         }

         return null;
      }

      /// <summary>
      /// Returns the method invocation info of the passed exception
      /// or null.
      /// </summary>
      /// <param name="exp">Exception to inspect.</param>
      /// <returns>The method information, or null.</returns>
      public static string GetInvocationInfo(Exception exp)
      {
         // Only fault objects and connection errors carry invocation info; any other exception
         // yields null.
         FaultObject faultObject = exp as FaultObject;
         ConnectionError connectionError = exp as ConnectionError;
         MethodInvocationInfo info = null;

         // get the method invocation info
         if (faultObject != null)
         {
            info = faultObject.InvocationInfo;
         }
         else if (connectionError != null)
         {
            info = connectionError.InvocationInfo;
         }

         if (info != null)
         {
            // Matches the method name against the property collector's update wait call, which is
            // suppressed.
            if (info.MethodName == MetaTypes.Vmomi.Core.PropertyCollector.WaitForUpdates)
            {
               // hide noisy internal method (often present in ESX/VC connection errors)
               return null;
            }
            else
            {
               return GetInvocationInfo(info);
            }
         }

         return null;
      }


      /// <summary>
      /// Builds the multiline text for a standard helpdesk message.
      /// </summary>
      public static string BuildMuitilineText(FaultObject faultObject)
      {
         // A null fault returns an empty string rather than null, so callers can append the result
         // directly.
         if (faultObject == null)
         {
            return string.Empty;
         }

         string retVal = string.Empty;

         StringBuilder sb = new StringBuilder();

         try
         {
            if (faultObject != null)
            {
               // The tree has one list per fault, the outer fault first and then nested faults
               // depth-first; each string becomes one line.
               List<List<string>> textTree = GetTextTree(faultObject);
               if (textTree != null)
               {
                  foreach (List<string> l in textTree)
                  {
                     int count = l.Count;
                     for (int i = 0; i < count; i++)
                     {
                        string msg = l[i];
                        sb.AppendFormat("{0}{1}", i == 0 ? string.Empty : string.Empty, msg);
                        sb.AppendLine();
                     }
                  }
               }

               // If an exception is thrown before this point, retVal stays empty and the method
               // returns an empty string.
               retVal = sb.ToString();
            }
         }
         catch (Exception exp)
         {
            // The failure is logged through the fault's own service log when one is reachable;
            // otherwise it falls back to a debug assertion.
            if(faultObject != null && faultObject.Service != null && faultObject.Service.Log != null)
            {
               faultObject.Service.Log.Trace(exp);
            }
            else
            {
               VpxDebug.Assert(false, exp.Message);
            }
         }

         return retVal;
      }

      public static List<List<string>> GetTextTree(Exception exception)
      {
         List<List<string>> retVal = null;

         // Non-fault exceptions return null, not an empty list, so callers must check before
         // iterating.
         if (exception is FaultObject)
         {
            FaultObject faultObject = (FaultObject)exception;
            retVal = BuildTextTree(faultObject);
         }

         return retVal;
      }

      /// <summary>
      /// Client faults are not localized messages, don't contianed invocation
      /// info etc. Ensure we attach sufficient information.
      /// </summary>
      private static void HandleClientErrors(Exception exp, ref string retVal)
      {
         // Only internal errors are wrapped; any other client error keeps its text unchanged.
         bool iErr = ErrorInfo.IsInternalError(exp);
         if (iErr)
         {
            retVal = string.Format(Fault.Strings.InternalErrorPrompt, retVal);
         }
      }

      /// <summary>
      /// Get the qualified method name from the object, can't we please just
      /// put all this in the underlying exception class and save everyone
      /// the trouble?
      /// </summary>
      private static string GetMethodName(FaultObject faultObject)
      {
         return GetMethodName(faultObject.InvocationInfo);
      }

      private static string GetMethodName(MethodInvocationInfo invocationInfo)
      {
         string retVal = string.Empty;

         ManagedObject target;
         MethodInfo mi;
         GetMethodData(invocationInfo, out target, out mi);
         string moTypeName = string.Empty, methodName = string.Empty, objName = string.Empty;
         // With no target, the type and object names stay empty but the format string is still
         // applied.
         if (target != null)
         {
            ManagedEntity me;
            if (target is ManagedEntity)
            {
               me = target as ManagedEntity;
               // The entity helper sets both name and type, but the type is overwritten just below
               // by the WSDL type name.
               EntityHelper.GetEntityText(me, out objName, out moTypeName);
            }
            else
            {
               // Non-entity managed objects have no display name, so their identifier is used as
               // the object name.
               objName = target.Id;
            }

            // The WSDL name of the runtime type replaces any earlier type text, for entities and
            // plain objects alike.
            moTypeName = target.Service.TypeDomainConverter.ToWsdlTypeName(target.GetType());
         }

         if (mi != null)
         {
            methodName = mi.Name;
         }

         string fmt = Fault.Strings.Format_MyManagedObject_MyMethod;
         retVal = string.Format(fmt, moTypeName, methodName, objName);
         return retVal;
      }

      private static void GetMethodData(MethodInvocationInfo info, out ManagedObject managedObject, out MethodInfo methodInfo)
      {
         // Both outputs start as null, so a null info or a missing method name leaves them null
         // for the caller to test.
         managedObject = null;
         methodInfo = null;

         if (info != null)
         {
            managedObject = info.Target;
            MethodName mName = info.MethodName;
            if(mName != null) // Need this for client faults that don't set this info.
            {
               methodInfo = mName.MethodInfo;
            }
         }
      }

      /// <summary>
      /// We may have multiple lines in the text.  ToString on the fault
      /// should perhaps return more info but without wanting to change
      /// too many things right now, we'll add here.
      /// </summary>
      private static List<string> ParseFaultMessage(FaultObject faultObject)
      {
         // Returns an empty list rather than null on a null fault, so BuildTextTree can still add
         // it as a level.
         List<string> errors = new List<string>();
         if (faultObject == null)
         {
            Log.Trace("ParseFaultMessage called with null faultObject", Log.TraceType.Error);
            return errors;
         }

         // The order of entries is the main message, then each localized message, then the
         // no-permission detail.
         MaybePutMainMessage(faultObject, errors);

         // get the localized messages first
         if (faultObject.FaultMessage != null)
         {
            LocalizableMessageArray msgs = faultObject.FaultMessage;
            // Each localizable message adds one entry, even when localization yields an empty
            // string.
            foreach (LocalizableMessage lm in msgs)
            {
               string locstring = GetLocalizedText(faultObject.Service, lm);
               errors.Add(locstring);
            }
         }

         string extraFaultText = GetExtraFaultText(faultObject);
         if (!string.IsNullOrEmpty(extraFaultText))
         {
            errors.Add(extraFaultText);
         }

         return errors;
      }

      /// <summary>
      /// Attempts to put a sane message into the list of errors.
      /// </summary>
      /// <param name="fault"></param>
      /// <param name="list"></param>
      private static void MaybePutMainMessage(FaultObject fault, List<string> list)
      {
         // License-expired faults contribute no main message; only their localized messages are
         // used.
         if(!(fault is Vmomi.Fault.LicenseExpired))
         {
            string msg = fault.Message;
            
            // License errors from the server don't contain <unset> in the server logs, but do if we try and use the message directly...
            if (msg == null) 
            {
               // A null message becomes an empty entry, so the list still gets one line for the
               // main message.
               msg = string.Empty;
            }

            msg = msg.Trim();
            list.Add(msg);
         }
      }

      private static string GetInvocationInfo(MethodInvocationInfo info)
      {
         string retVal = string.Empty;

         string fmtMethod = GetMethodName(info);
         string serverVersion = string.Empty;
         string serverName = string.Empty;
         // Server type and name are filled in only when the target and its service are both
         // present; otherwise they format as empty text.
         if (info.Target != null && info.Target.Service != null)
         {
            serverVersion = Helper.GetServerTypeName(info.Target.Service);
            serverName = Helper.GetRootDisplayableName(info.Target.Service);
         }

         if (!string.IsNullOrEmpty(fmtMethod))
         {
            string fmt = Fault.Strings.Format_MethodFault;
            retVal = string.Format(fmt, serverVersion, serverName, fmtMethod);
         }

         return retVal;
      }

      private static void AppendInvocationInfo(FaultObject fault, List<string> list)
      {
         string retVal = string.Empty;

         string fmtMethod = GetMethodName(fault);
         string serverName = string.Empty;
         if (fault.Service != null)
         {
            serverName = Helper.GetRootDisplayableName(fault.Service);
         }

         if (!string.IsNullOrEmpty(fmtMethod))
         {
            string fmt = Fault.Strings.Format_MethodFault;
            retVal = string.Format(fmt, serverName, fmtMethod);
         }

         // An entry is added on every call, even an empty one when no method text was built.
         list.Add(retVal);
      }

      private static String GetExtraFaultText(FaultObject fault)
      {
         Vmomi.Fault.NoPermission noPermission = fault as Vmomi.Fault.NoPermission;

         if (noPermission != null)
         {
            // No-permission is the only fault type that yields extra text; all others return null.
            return HandleNoPermissionFault(noPermission);
         }

         return null;
      }

      private static string HandleNoPermissionFault(Vmomi.Fault.NoPermission npf)
      {
         ManagedObject mo = npf.Object;
         string privilegeId = npf.PrivilegeId;

         string privilegeMessage = GetPrivilegeText(npf.Service, privilegeId);

         string objectName = String.Empty;
         string objectType = String.Empty;
         // Entities are described through the entity helper; any other object uses its identifier
         // and its CLR type name.
         if (mo is ManagedEntity)
         {
            EntityHelper.GetEntityText(mo as ManagedEntity, out objectName, out objectType);
         }
         else
         {
            objectName = mo.Id;
            objectType = mo.GetType().Name;
         }

         string fmt = Fault.Strings.Format_NoPermission_Fault;
         string retVal = String.Format(fmt, privilegeMessage, objectType, objectName);
         return retVal;
      }

      private static string GetPrivilegeText(Service s, string pid)
      {
         // Without a catalog manager the raw privilege identifier is returned unlocalized.
         if (s.CatalogManager == null)
         {
            return pid;
         }

         string dot = ".";
         char[] ch = dot.ToCharArray();

         // Each dotted prefix of the privilege id is looked up separately, so id "X.Y" produces
         // the keys "privilege.X.label" and "privilege.X.Y.label", joined as "labelX > labelXY".
         string[] toks = pid.Split(ch);

         string[] localized = new string[toks.Length];

         // An empty argument array is shared by every lookup, because privilege labels take no
         // arguments.
         KeyAnyValueArray kvs = new KeyAnyValueArray();

         for (int i = 0; i < toks.Length; ++i)
         {
            string cp = string.Join(dot, toks, 0, i + 1);
            string key = String.Format("privilege.{0}.label", cp);

            localized[i] = s.CatalogManager.LocalizedMessageFor(key, kvs);
         }


         return string.Join(" > ", localized);
      }

      public static List<List<string>> BuildTextTree(FaultObject fault)
      {
         // Flattens the fault tree depth-first: this fault's list comes first, then all lists from
         // each nested fault in order.
         List<List<string>> listOfLists = new List<List<string>>();
         List<string> list = ParseFaultMessage(fault);
         listOfLists.Add(list);

         // now do the nested fault objects
         List<FaultObject> nested = fault.GetNestedFaultList();

         foreach (FaultObject f in nested)
         {
            // The recursion ends on faults with no nested faults.
            List<List<string>> lists = BuildTextTree(f);
            listOfLists.AddRange(lists);
         }

         return listOfLists;
      }

      public static void AppendLocalizedErrorMessages(FaultObject fault, List<string> localizedErrors)
      {
         // The assertions only flag misuse in debug builds; execution still continues with a null
         // fault.
         VpxDebug.Assert(fault != null, "fault cannot be null");
         VpxDebug.Assert(fault.Service != null, "fault is not correctly initialized");
         VpxDebug.Assert(localizedErrors != null, "localizedErrors cannot be null");

         if (fault.FaultMessage == null)
         {
            VpxDebug.Assert(false, "Localizable message expected");
            // When there are no localizable messages, the plain message is used as a fallback, and
            // only if it is non-empty.
            if (!string.IsNullOrEmpty(fault.Message))
            {
               localizedErrors.Add(fault.Message);
            }
         }
         else
         {
            foreach (LocalizableMessage lm in fault.FaultMessage)
            {
               string locstring = GetLocalizedText(fault.Service, lm);
               localizedErrors.Add(locstring);
            }
         }
      }

      public static string GetLocalizedText(Service s, LocalizableMessage msg)
      {
         // A null message yields an empty string rather than null.
         string retVal = string.Empty;

         if(msg != null)
         {
            KeyAnyValueArray args = msg.Arg;
            string key = msg.Key;
            string defaultValue = msg.Message;
            try
            {
               retVal = s.CatalogManager.LocalizedMessageFor(key, args);
            }
            catch(Exception exp)
            {
               // If catalog lookup throws, the error is logged and the message's own default text
               // is returned, so a line is still produced.
               s.Log.Trace(exp);
               retVal = msg.Message;
            }
         }

         return retVal;
      }
   }
}
