// Stand-in for the maker's WinForms control library, Win32 part (EvteTo.CustomControls.Win32):
// the sizing hit-test codes and the user32 calls the library wraps. The process runs under Mono
// on Linux, where user32 cannot be called, so the calls do their nearest managed equivalent or
// nothing (see each method).
using System;
using System.Windows.Forms;

namespace EvteTo.CustomControls.Win32
{
   /// <summary>The WM_NCHITTEST codes of the window edges a pane is being sized from.</summary>
   public enum HitTestSizing
   {
      None = 0,
      Left = 10,
      Right = 11,
      Top = 12,
      TopLeft = 13,
      TopRight = 14,
      Bottom = 15,
      BottomLeft = 16,
      BottomRight = 17
   }

   /// <summary>Managed replacements for the user32 calls the library makes.</summary>
   public static class WinUserCall
   {
      private const int WM_SETREDRAW = 11;

      /// <summary>
      /// Only WM_SETREDRAW is understood: it suspends (wParam 0) or resumes (wParam 1) layout of the
      /// control owning hWnd, and a resume repaints it. Other messages are not sent anywhere, since
      /// user32 is not available; the result is then 0.
      /// </summary>
      public static IntPtr SendMessage(IntPtr hWnd, int msg, uint wParam, int lParam)
      {
         Control control = Control.FromHandle(hWnd);
         if (msg != WM_SETREDRAW || control == null)
         {
            return IntPtr.Zero;
         }
         if (wParam == 0)
         {
            control.SuspendLayout();
         }
         else
         {
            control.ResumeLayout(true);
            control.Invalidate(true);
         }
         return IntPtr.Zero;
      }

      /// <summary>
      /// Hands back the window handle itself as the menu handle: there is no native system menu to
      /// reach without user32.
      /// </summary>
      public static IntPtr GetSystemMenu(IntPtr hWnd, bool revert)
      {
         return hWnd;
      }

      /// <summary>
      /// Without user32 the system menu cannot be changed; the call changes nothing and answers -1,
      /// which is what user32 answers for a menu item that does not exist.
      /// </summary>
      public static int EnableMenuItem(IntPtr hMenu, uint idEnableItem, uint enable)
      {
         return -1;
      }
   }
}
