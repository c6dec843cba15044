// Stand-in for the client's general utility library (EvteTo.Utils). The library imports this
// namespace but uses nothing from it; the one type below only makes the namespace exist in the
// stand-in assembly.
namespace EvteTo.Utils
{
   public static class UtilsNamespace
   {
      public const string Name = "EvteTo.Utils";
   }
}
