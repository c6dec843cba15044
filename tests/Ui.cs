using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
   /// <summary>Drives the message loop and the modal windows a call opens.</summary>
   internal static class Ui
   {
      /// <summary>Pumps messages until the condition holds; false when the time ran out.</summary>
      public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
      {
         DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
         while (!condition()) {
            if (DateTime.Now > end) {
               return false;
            }
            Application.DoEvents();
            Thread.Sleep(10);
         }
         return true;
      }

      /// <summary>
      /// Runs show, which opens a modal window, and hands each window of type T that opens to
      /// answer, which reads it and closes it. Returns how many windows were answered.
      /// </summary>
      public static int Answer<T>(Action show, Action<T> answer) where T : Form
      {
         int answered = 0;
         Exception failed = null;
         using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 }) {
            timer.Tick += delegate {
               T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
               if (form != null) {
                  answered++;
                  try {
                     answer(form);
                  } catch (Exception e) {
                     // The message loop would swallow it: the test sees it once the window is gone.
                     failed = failed ?? e;
                  }
                  if (form.Visible) {
                     form.Close();
                  }
               }
            };
            timer.Start();
            show();
         }
         if (failed != null) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed).Throw();
         }
         return answered;
      }

      /// <summary>The control of type T with the name, anywhere under parent.</summary>
      public static T Find<T>(Control parent, string name) where T : Control
      {
         return parent.Controls.Find(name, true).OfType<T>().First();
      }
   }
}
