namespace VpxClientCommon.Util
{
   using System;
   using System.Windows.Forms;
   using System.Drawing;
   using System.Reflection;
   using System.IO;

   using VirtualInfrastructure.Utils;
   using EvteTo.CustomControls;

   /// <summary>
   /// Setup default properties for the forms.
   /// </summary>
   public class FormDefaults
   {
      /// <summary>
      /// Loaded once from an embedded resource and shared by every form that receives defaults.
      /// </summary>
      private static Icon VpxClientIcon;

      //
      // Force a static constructor
      //
      static FormDefaults()
      {
         Assembly assembly = Assembly.GetExecutingAssembly();
         // The resource name must match the embedded resource exactly, or the static constructor
         // fails and the type becomes unusable.
         using (Stream s = assembly.GetManifestResourceStream("VpxClientCommon.vpxClient.ico"))
         {
            VpxClientIcon = new Icon(s);
         }
      }

      //
      // Force big icon to have a static variable perisist
      //
      internal static void SetFormDefaults(Form form)
      {
         form.Icon = VpxClientIcon;
         form.StartPosition = FormStartPosition.CenterParent;

         // The handler detaches itself and clears the shared icon when the form is disposed.
         form.Disposed += OnFormDisposed;
      }

      /// <summary>
      /// Handle that only ever needs to be called once.
      /// </summary>
      public static void InitCustomControlHandlers()
      {
         //
         // Handle errors from the evteto custom control library.
         //
         DialogDelegate.SetErrorEventHandler(OnShowErrorEvent);
      }

      private static void OnShowErrorEvent(string message, string caption, MessageBoxIcon icon)
      {
         Util.Dialogs.ShowException(new ErrorInfo() { ErrorMessage = message, Title = caption, Icon = icon});
      }

      public static void OnFormDisposed(object sender, EventArgs e)
      {
         try
         {
            if (sender is Form)
            {
               Form f = sender as Form;
               f.Disposed -= OnFormDisposed;
               f.Icon = null;
            }
         }
         catch (Exception exp)
         {
            Log.Trace(exp);
         }
         finally
         {
            // Runs even when clearing the icon fails, forcing a collection after every form
            // disposal.
            GC.Collect();
         }
      }
   }
}
