using System;
using System.Diagnostics;
using EvteTo.VIClient.Plugins2;
using VpxClient.Common;
using VirtualInfrastructure.Utils;
using VmomiSupport;
using VirtualInfrastructure;
using Vmomi;
using EvteTo.CustomControls;

namespace VpxClientCommon.Util {

   /// <summary>
   /// The base class for all objects exposed to the vSphere Web Client RC.
   /// </summary>
   public class WebScriptingObject {
      /// <summary>
      /// Base for objects exposed to embedded web pages; navigation calls are queued to the UI
      /// thread's idle time.
      /// </summary>
      public WebScriptingObject() {
      }

      /// <summary>
      /// Set for all exported scripting objects in the main app thread
      /// </summary>
      /// 
      public Service Service {
         get { return _service; }
         set { _service = value; }
      } Service _service = null;

      /// <summary>
      /// Set for all exported scripting objects in the main app thread
      /// </summary>
      /// 
      public virtual VIApp VIApp {
         get { return _viApp; }
         set { _viApp = value; }
      } VIApp _viApp = null;

      /// <summary>
      /// Navigates to the specified node, no error is returned.
      /// </summary>
      /// <param name="moref">The node reference to navigate to.</param>		
      /// <returns>True on success.</returns>
      public bool NavigateTo(string moref)
      {
         var obj = NavHelper.ToManagedObject(moref);
         if (obj == null)
             return false;

         // Navigation runs on idle so the page's script call returns first; true only means the
         // reference parsed.
         ControlHelper.RunOnceOnIdle(delegate { Globals.TheApp.NavigateTo(obj); });
         return true;
      }

      /// <summary>
      /// Navigates to the specified node, no error is returned.
      /// </summary>
      /// <param name="moref">The node reference to navigate to.</param>
      /// <param name="viewName">view name</param>		
      /// <returns>True on success.</returns>
      public bool Navigate(string moref, string viewName)
      {
         // Always returns true; an empty moref or a failed lookup is dropped silently later.
         ControlHelper.RunOnceOnIdle(delegate { NavigateImpl(moref, viewName); });
         return true;
      }

      void NavigateImpl(string moref, string viewName)
      {
         if (string.IsNullOrEmpty(moref))
            return;

         ViewID? viewId = NavHelper.GetViClientViewId(viewName);

         // Without a plugin app, or when the view name maps to a client view, navigation goes
         // straight through the client; otherwise it is passed to the plugin inventory.
         if (VIApp == null || viewId != null)
         {
            ManagedObject obj = NavHelper.ToManagedObject(moref);
            if (obj == null)
               return;

            if (viewId != null)
            {
               Globals.TheApp.NavigateTo(obj, viewId.Value);
               return;
            }
            else if (!string.IsNullOrEmpty(viewName))
            {
               // An unknown non-empty view name is logged and the default view is used.
               LogToViClient(string.Format("Did not find view ({0}) navigating to default view.", viewName));
            }

            Globals.TheApp.NavigateTo(obj);
         }
         else
         {
             var node = NavHelper.ToManagedObjectReference(moref);
             PluginNavigateTo(node, viewName);
         }
      }


      protected virtual void PluginNavigateTo(ManagedObjectReference entity, string viewName)
      {
          if (VIApp == null)
              return;

          VIApp.Inventory.NavigateTo(entity, viewName);
      }

      public void LogToViClient(string message)
      {
         Log.Trace("[Web Error]:" + message); ;
      }


      /// <summary>
      /// JSON text with the assembly version and the concrete type's full name; doubled braces
      /// produce literal braces in the format string.
      /// </summary>
      public virtual string hostInfo {
         get {
            Type type = this.GetType();
            return string.Format( "{{ \"version\" : \"{0}\", \"type\" : \"{1}\" }}",
               type.Assembly.GetName().Version.ToString(),
               type.FullName
               );
         }
      }
   }
}
