// Stand-in for the maker's WinForms control library, UI-automation part
// (EvteTo.CustomControls.AutomationAccess). ViewConstructorProp.cs imports the namespace but uses
// nothing from it; a namespace only exists in an assembly through a type, hence this one.
namespace EvteTo.CustomControls.AutomationAccess
{
   /// <summary>Marks the namespace; it has no members because no caller uses any.</summary>
   public static class AutomationAccessNamespace
   {
   }
}
