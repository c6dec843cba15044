/*
 * Wraps a datastore browser FileInfo as a non-container storage item. The constructor splits the
 * name into a base name and an extension once, and the properties then derive the display name,
 * sizes, modification time and a localized type name from the wrapped info. The parent lookup
 * relies on the base class's browser and datastore path.
 */
using System;
using VpxClientCommon;

namespace VpxClientCommon.DatastoreBrowserClient.Private {
   internal class IFileInfoItemImpl : IStorageInfoItemImpl, IFileInfoItem {
      protected Vmomi.Host.DatastoreBrowser.FileInfo mFileInfo;

      private string mObjectName;
      private string mFileExtension;
      private bool mTreatAsObject;

      public IFileInfoItemImpl(string name, string path, Vmomi.Host.DatastoreBrowser.FileInfo fileInfo)
         : base(name, path) {

         mFileInfo = fileInfo;


         // Splits at the last dot and keeps the dot in the extension: "disk.vmdk" gives "disk" and
         // ".vmdk", "README" gives "README" and "", and ".hidden" gives "" and ".hidden".
         int dotIdx = name.LastIndexOf('.');
         if (dotIdx < 0) {
            mObjectName = name;
            mFileExtension = string.Empty;
         } else {
            mObjectName = name.Substring(0, dotIdx);
            mFileExtension = name.Substring(dotIdx);
         }
      }
      public bool TreatAsObject {
         set { mTreatAsObject = value; }
         get { return mTreatAsObject; }
      }

      #region IStorageItem Members

      public override bool IsContainer() { return false; }

      #endregion

      #region IStorageItemInfo Members

      /// <summary>
      /// With TreatAsObject set, the name is shown without its extension, e.g. "disk" rather than
      /// "disk.vmdk".
      /// </summary>
      public override string DisplayName {
         get {
            if (TreatAsObject)
               return mObjectName;
            return base.DisplayName;
         }
      }

      public string Folder {
         get { return base.mDatastorePath; }
      }

      /// <summary>
      /// The parent is looked up through the browser by this item's datastore path.
      /// </summary>
      public override IStorageItemInfo GetParent() {
         return mBrowser.GetFolder(mDatastorePath);
      }

      public long FileSize {
         get {
            // Reports 0 when the server returned no size.
            return mFileInfo.FileSize ?? 0L;
         }
      }

      /// <summary>
      /// Converts the disk capacity from KB to bytes, e.g. 1048576 KB gives 1073741824. It returns
      /// 0 for non-disk files and for disks whose capacity was not requested in the query.
      /// </summary>
      public long ProvisionedSize {
         get {
            long capacity = 0L;
            if (mFileInfo is Vmomi.Host.DatastoreBrowser.VmDiskInfo) {
               Vmomi.Host.DatastoreBrowser.VmDiskInfo diskInfo = (Vmomi.Host.DatastoreBrowser.VmDiskInfo)mFileInfo;
               if (diskInfo.CapacityKb != null) {
                  capacity = diskInfo.CapacityKb.Value * 1024L;
               }
            }
            return capacity;
         }
      }

      public DateTime? Modification {
         get {
            return mFileInfo.Modification;
         }
      }

      public Vmomi.Host.DatastoreBrowser.FileInfo FileInfo {
         get { return mFileInfo; }
      }

      /// <summary>
      /// Matches exact runtime types, so a subclass of any listed type falls through to the generic
      /// folder or file name. A null FileInfo gives an empty string.
      /// </summary>
      public override string GetTypeName() {
         if (mFileInfo != null) {
            Type type = mFileInfo.GetType();

            if (type == typeof(Vmomi.Host.DatastoreBrowser.FloppyImageInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_FlpImage;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.IsoImageInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_ISOImage;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.VmDiskInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_VirtualDisk;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.TemplateVmConfigInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_TemplateVM;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.VmConfigInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_VirtMach;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.VmLogInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_VMLogFile;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.VmNvramInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_NonVolMem;
            } else if (type == typeof(Vmomi.Host.DatastoreBrowser.VmSnapshotInfo)) {
               return VpxClientCommonStrings.Private_IFileInfoItemImpl_SnapShotFile;
            } else {
               if (mFileInfo is IFolderInfoItem) {
                  return VpxClientCommonStrings.Private_IFileInfoItemImpl_Folder;
               } else {
                  return VpxClientCommonStrings.Private_IFileInfoItemImpl_File;
               }
            }
         }
         return string.Empty;
      }

      #endregion

   } // IFileInfoItemImpl

} // namespace
