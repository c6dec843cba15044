/*
 * Gives access to this assembly's localized strings, images and icons through two static
 * repositories built from embedded resources in the executing assembly.
 */
using System;
using System.Drawing;
using System.Reflection;
using VirtualInfrastructure.Utils;
using AppUtil;
using EvteTo.Vim.Client.Common.Logging;

namespace VpxClientCommon.Localization
{
   public class Resource
   {
      /// <summary>
      /// Both repositories are created when the class is first used and are shared by every caller;
      /// the base names select which embedded resource sets are read.
      /// </summary>
      private static StringResourceRepository sStringResources = new StringResourceRepository("VpxClientCommon.VpxClientCommonStrings",
                                                                   Assembly.GetExecutingAssembly());
      private static ImageResourceRepository sImageResources = new ImageResourceRepository("VpxClientCommon.images",
                                                                         Assembly.GetExecutingAssembly());

      /// <summary>
      /// Don't call this method from new code. Use EvteTo.Vim.Client.Common.Localization.I18N instead
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      internal static String GetStringDepricated(String name)
      {
         return sStringResources.GetString(name);
      }

      /// <summary>
      /// Image and icon lookups both go to the same image repository.
      /// </summary>
      public static Image GetImage(String name)
      {
         return sImageResources.GetImage(name);
      }
      public static Icon GetIcon(String name)
      {
         return sImageResources.GetIcon(name);
      }

   }
}
