/*
 * Declares the base members that the datastore, folder and file item interfaces here all extend:
 * naming, paths, parent and container test.
 */
using VmomiSupport;

namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   public interface IStorageItemInfo
   {
      bool IsContainer();

      IStorageItemInfo GetParent();

      string DisplayName
      {
         get;
      }

      string Path
      {
         get;
      }

      string Name
      {
         get;
      }

      string FullPath
      {
         get;
      }

      string GetTypeName();
   }
}
