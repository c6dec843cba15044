namespace VpxClientCommon.Util
{
   using System;
   using System.Drawing;
   using VirtualInfrastructure.Xml;
   using VirtualInfrastructure.Utils;

   /// <summary>
   /// Provides a dictionary that can map from <see cref="System.String"/> to 
   /// <see cref="System.Drawing.Image"/>.
   /// </summary>
   /// <seealso cref="Map"/>
   public class String2Image : Map
   {
      /// <summary>
      /// <para>Initializes a new instance of the 
      /// <see cref="String2Image"/> class.</para>
      /// </summary>
      public String2Image() { }

      /// <summary>
      /// <para>Initializes a new instance of the 
      /// <see cref="String2Image"/> class.</para>
      /// </summary>
      /// <param name="capacity">
      /// The initial dictionary capacity; if not specified defaults to 16.
      /// </param>
      public String2Image(int capacity) : base(capacity) { }

      /// <summary>
      /// <para>Gets or sets the <see cref="Image"/> at the given index.</para>
      /// </summary>
      /// <param name="key">
      /// The string key.
      /// </param>
      /// <exception cref="ArgumentException">
      /// <para>The <paramref name="key"/> is of the wrong type or
      /// is otherwise illegal.</para>
      /// </exception>
      /// <seealso cref="MapKeyException"/>
      new public Image this[string key]
      {
         // The cast throws InvalidCastException if the entry under this key was stored through the
         // base map as something other than an Image; a missing key yields whatever the base
         // indexer returns for it.
         get { return (Image)base[key]; }
         // Storing null is passed straight to the base map, so whether it is kept or rejected is
         // decided there.
         set { base[key] = value; }
      }

      /// <summary>
      /// <para>Determines if the map contains an entry with the
      /// given <paramref name="key"/>.</para>
      /// </summary>
      /// <param name="key">
      /// The string key.
      /// </param>
      /// <exception cref="ArgumentException">
      /// <para>The <paramref name="key"/> is of the wrong type or
      /// is otherwise illegal.</para>
      /// </exception>
      /// <seealso cref="MapKeyException"/>
      public bool Contains(string key)
      {
         // Delegates to the base map, which validates the key and may throw ArgumentException for
         // an illegal key.
         return base.Contains(key);
      }
         
      /// <summary>
      /// <para>Removes the entry at the specified
      /// <paramref name="key"/>.</para>
      /// </summary>
      /// <param name="key">
      /// The string key.
      /// </param>
      /// <exception cref="ArgumentException">
      /// <para>The <paramref name="key"/> is illegal.</para>
      /// </exception>
      /// <exception cref="KeyNotFoundException">
      /// <para>The <paramref name="key"/> is not contained in
      /// the map.</para>
      /// </exception>
      /// <seealso cref="MapKeyException"/>
      public void Remove(string key)
      {
         // The base map raises KeyNotFoundException when the key is absent, so callers that only
         // want it gone should check Contains first.
         base.Remove(key);
      }
   }
}
