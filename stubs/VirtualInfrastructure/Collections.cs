// Stand-in for the client runtime's collection helpers (VirtualInfrastructure.Utils.Collections).
using System.Collections.Generic;

namespace VirtualInfrastructure.Utils.Collections
{
   public static class CollectionUtils
   {
      /// <summary>A new set holding the items of both collections, each once.</summary>
      public static ICollection<T> Combine<T>(IEnumerable<T> first, IEnumerable<T> second)
      {
         Set<T> union = new Set<T>(first);
         foreach (T item in second) {
            union.Add(item);
         }
         return union;
      }

      /// <summary>Adds every item of the source to the target.</summary>
      public static void Copy<T>(IEnumerable<T> source, ICollection<T> target)
      {
         foreach (T item in source) {
            target.Add(item);
         }
      }
   }
}
