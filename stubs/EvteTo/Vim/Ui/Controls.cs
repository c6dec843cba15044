// Stand-in for the client's view-control namespace (EvteTo.Vim.Ui.Controls). The library imports
// it (PropViewBase) but uses nothing from it that the control library does not already give
// (ViewA is EvteTo.CustomControls.ViewA); the one type below only makes the namespace exist in the
// stand-in assembly.
namespace EvteTo.Vim.Ui.Controls
{
   public static class UiControlsNamespace
   {
      public const string Name = "EvteTo.Vim.Ui.Controls";
   }
}
