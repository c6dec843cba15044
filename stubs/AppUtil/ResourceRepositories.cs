// Stand-in for the client's resource helpers (AppUtil): strings and images looked up by name in
// an assembly's embedded resources through System.Resources.ResourceManager, with each answer
// cached.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace AppUtil
{
   /// <summary>The strings of one embedded resource file.</summary>
   public class StringResourceRepository
   {
      private readonly ResourceManager mManager;
      private readonly Dictionary<string, string> mCache = new Dictionary<string, string>();

      public StringResourceRepository(string baseName, Assembly assembly)
      {
         mManager = new ResourceManager(baseName, assembly);
      }

      /// <summary>
      /// The string in the current UI culture; for a missing name, "XXX name XXX", so a caller can
      /// tell that it was missing.
      /// </summary>
      public string GetString(string name)
      {
         CultureInfo culture = CultureInfo.CurrentUICulture;
         string key = culture.Name + "/" + name;
         string value;
         lock (mCache) {
            if (!mCache.TryGetValue(key, out value)) {
               value = mManager.GetString(name, culture) ?? "XXX " + name + " XXX";
               mCache[key] = value;
            }
         }
         return value;
      }
   }

   /// <summary>The images of one embedded resource file, stored there as bitmaps under their names.</summary>
   public class ImageResourceRepository
   {
      private readonly ResourceManager mManager;
      private readonly Dictionary<string, Image> mImages = new Dictionary<string, Image>();
      private readonly Dictionary<string, Icon> mIcons = new Dictionary<string, Icon>();

      public ImageResourceRepository(string baseName, Assembly assembly)
      {
         mManager = new ResourceManager(baseName, assembly);
      }

      /// <summary>The image stored under the name ("icons/datastore"), or null when there is none.</summary>
      public Image GetImage(string name)
      {
         Image image;
         lock (mImages) {
            if (!mImages.TryGetValue(name, out image)) {
               image = mManager.GetObject(name) as Image;
               mImages[name] = image;
            }
         }
         return image;
      }

      /// <summary>The image stored under the name, as an icon, or null when there is none.</summary>
      public Icon GetIcon(string name)
      {
         Icon icon;
         lock (mIcons) {
            if (!mIcons.TryGetValue(name, out icon)) {
               Bitmap bitmap = GetImage(name) as Bitmap;
               icon = bitmap == null ? null : Icon.FromHandle(bitmap.GetHicon());
               mIcons[name] = icon;
            }
         }
         return icon;
      }
   }
}
