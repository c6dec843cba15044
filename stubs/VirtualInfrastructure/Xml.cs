// Stand-in for the client runtime's untyped map (VirtualInfrastructure.Xml.Map).
using System;
using System.Collections;
using System.Collections.Generic;

namespace VirtualInfrastructure.Xml
{
   /// <summary>A map from keys to values: a missing key reads as null, removing one throws.</summary>
   public class Map : IEnumerable
   {
      private readonly Hashtable mItems;

      public Map() { mItems = new Hashtable(); }
      public Map(int capacity) { mItems = new Hashtable(capacity); }

      public object this[object key]
      {
         get { return mItems[key]; }
         set { mItems[key] = value; }
      }

      public bool Contains(object key) { return mItems.ContainsKey(key); }

      public void Remove(object key)
      {
         if (!mItems.ContainsKey(key)) {
            throw new KeyNotFoundException(Convert.ToString(key));
         }
         mItems.Remove(key);
      }

      public IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }
   }
}
