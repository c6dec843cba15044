namespace VpxClientCommon.Util
{
   using System;
   using System.Drawing;
   using System.Threading;
   using System.Windows.Forms;

   /// <summary>
   /// Common functions for control manipulation.
   /// </summary>
   public static class ControlHelper
   {
      /// <summary>
      /// Execute code once when there is nothing else to do in the current
      /// windows message loop.  This uses "lazy" initialization to help ensure
      /// that the maximum useful information is available - for example, content
      /// panels are first mapped from their workflow information only when needed.
      /// Attempting to schedule lazy initialization tasks with Invoke() is not
      /// deterministic because Invoke() may run on demand, such as after WM_PENDINGMESSAGE,
      /// while the window is still being constructed.  This leads to lazy initialization
      /// code often needing sensitivity to when it is run.  Instead you can
      /// use this API to ensure that the current window is not busy rendering
      /// itself, etc.
      /// </summary>
      /// <param name="ts">
      /// An action that will be invoked on the next idle message.
      /// </param>
      public static void RunOnceOnIdle(ThreadStart ts)
      {
         // Null actions are ignored; each call runs its action once, on the first idle after it is
         // scheduled.
         RunOnceOnIdleImpl.Schedule(ts);
      }
        /// <summary>
        /// Disposes and nulls the caller's reference, so calling it twice is harmless.
        /// </summary>
        public static void SafeDispose(ref IDisposable obj)
        {
            if (obj !=null)
            {
                obj.Dispose();
                obj = null;
            }
        }
        public static void ClearControls(Control ctrl)
        {
            if (ctrl==null)
            {
                return;
            }
            //copying the control list to an internal collection
            System.Collections.ArrayList temp = new System.Collections.ArrayList(ctrl.Controls);
            //clearing all controls
            ctrl.Controls.Clear();
            //dispose all those controls
            foreach (Control x in temp)
            {
                if (x!=null)
                    x.Dispose();
            }
        }

      /// <summary>
      /// Maps from a MessageBoxIcon (.NET1 API) to the corresponding
      /// system icon (.NET2 API).  Until we adopt the .NET2 MessageBox API,
      /// we must map to the corresponding icon manually.
      /// </summary>
      public static Icon ToSystemIcon(MessageBoxIcon icon)
      {
         // ugly switch statements because .NET1 is lame:
         // 1. non-constant expressions are illegal in a case statement, so we can't
         //    simply switch(icon) { case MessageBoxIcon.Warning: ... } because
         //    each MessageBoxIcon.* is a CSharpConstant under CIL.
         // 2. switch statements cannot contain duplicate values, so we can't choose
         //    to use the "default" label for all values - we actually need an "else"
         // 3. as a result, we cannot even switch slickly!  we have to nest if-else-ifs,
         //    which do not match semantically and introduce compiler warning 
         //    "unreachable code", FXCop error "switch statements must end with break or throw", etc.
         if (icon == MessageBoxIcon.Asterisk) return SystemIcons.Asterisk;
         else if (icon == MessageBoxIcon.Hand) return SystemIcons.Error;
         else if (icon == MessageBoxIcon.Exclamation) return SystemIcons.Exclamation;
         else if (icon == MessageBoxIcon.Hand) return SystemIcons.Hand;
         else if (icon == MessageBoxIcon.Asterisk) return SystemIcons.Information;
         else if (icon == MessageBoxIcon.Question) return SystemIcons.Question;
         else if (icon == MessageBoxIcon.Hand) return SystemIcons.Hand;
         else if (icon == MessageBoxIcon.Exclamation) return SystemIcons.Warning;
         else { VpxDebug.Assert(false, "Unknown MessageBoxIcon type: " + icon); ; return SystemIcons.Error; }
      }

      /// <summary>
      /// One of a series of Idle callbacks; take the chain of Idle
      /// handlers and set them off, and break the chain.  We keep chain off
      /// to limit interaction to 1 idle event (after which we remove the
      /// delegate or else continue to get Idle events).
      /// </summary>
      private class RunOnceOnIdleImpl
      {
         /// <summary>
         /// The instance holds the action only until its single idle call.
         /// </summary>
         private ThreadStart _ts;

         private RunOnceOnIdleImpl(ThreadStart ts)
         {
            _ts = ts;
         }

         /// <summary>
         /// Initially hook in the event callback.
         /// </summary>
         /// <param name="ts">The callback to run.</param>
         public static void Schedule(ThreadStart ts)
         {
            if (ts != null)
            {
               RunOnceOnIdleImpl instance = new RunOnceOnIdleImpl(ts);

               // Each scheduled action gets its own handler instance, so several scheduled actions
               // all run on the same or later idle events.
               Application.Idle += new EventHandler(instance.Application_Idle);
            }
         }

         /// <summary>
         /// Remove this handler from the chain, save reference
         /// to next handler, then invoke it and break the chain.
         /// </summary>
         private void Application_Idle(object sender, EventArgs e)
         {
            // The handler is removed before the action runs, so the action runs once even if it
            // throws or schedules more work; removal works because delegates to the same instance
            // method compare equal.
            Application.Idle -= new EventHandler(Application_Idle);
            _ts();
         }
      }
   }
}
