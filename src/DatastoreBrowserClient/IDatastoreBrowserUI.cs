/*
 * Declares the public contract for datastore file-picking dialogs and file existence checks,
 * exposed together with a VcService. Each Browse method returns a bool and reports a path through
 * an out parameter. The overloads taking existingPath also receive a starting path. The VmDisk
 * overloads also take a TypeArray of disk types, and two of them can return disk and datastore
 * info.
 */
using System;
using System.Windows.Forms;

using VirtualInfrastructure;
using VpxClientCommon.DatastoreBrowserClient.Private;
using Vmomi.Host;
using VmomiSupport;

using FileInfo = Vmomi.Host.DatastoreBrowser.FileInfo;
using QueryArray = Vmomi.Host.DatastoreBrowser.QueryArray;
using VmDiskInfo = Vmomi.Host.DatastoreBrowser.VmDiskInfo;

namespace VpxClientCommon.DatastoreBrowserClient
{
   public interface IDatastoreBrowserUI
   {
      VcService VIService { get; }

      bool BrowseForIsoImage(out string filePath);

      bool BrowseForFloppyImage(out string filePath);

      bool BrowseNewFloppyImage(out string filePath);

      bool BrowseForFolders(out string filePath);

      bool BrowseForFiles(out string filePath);

      bool BrowseForExistingOrNewFile(out string filePath);

      bool BrowseForVmDisk(out String filePath, TypeArray diskType);

      bool BrowseForVmDisk(out String filePath, TypeArray diskType,
         out VmDiskInfo vmDiskInfo, out Vmomi.Vm.DatastoreInfo datastoreInfo);

      bool BrowseForIsoImage(String existingPath, out String filePath);

      bool BrowseForFloppyImage(String existingPath, out String filePath);

      bool BrowseNewFloppyImage(String existingPath, out String filePath);

      bool BrowseForFolders(String existingPath, out String filePath);

      bool BrowseForFiles(String existingPath, out String filePath);

      bool BrowseForExistingOrNewFile(String existingPath, out String filePath);

      bool BrowseForVmDisk(String existingPath, out String filePath, TypeArray diskType);

      bool BrowseForVmDisk(String existingPath, out String filePath,
              TypeArray diskType, out VmDiskInfo vmDiskInfo, out Vmomi.Vm.DatastoreInfo datastoreInfo);

      /// <summary>
      /// SearchFileTypes is a flags enum, so floppy and ISO image types can be OR-ed together and
      /// checked in one call.
      /// </summary>
      bool CheckIfFileExists(
         string filePath,
         SearchFileTypes searchFileTypes
      );

      bool CheckFileExists(String filePath);

      /// <summary>
      /// The out FileInfo is the datastore browser type aliased above, not System.IO.FileInfo.
      /// </summary>
      bool CheckFileExists(String filePath, out FileInfo fileInfo, QueryArray queryArray);

      /// <summary>
      /// allowFolders is the only addition over the previous overload.
      /// </summary>
      bool CheckFileExists(String filePath, out FileInfo fileInfo, QueryArray queryArray, 
                                 bool allowFolders);
      bool BrowsePrivilege { get; }

      /// <summary>
      /// Write-only: there is no getter, so callers can set this but cannot read it back through
      /// this interface.
      /// </summary>
      bool BrowsingDRSVM { set; }
   }
}
