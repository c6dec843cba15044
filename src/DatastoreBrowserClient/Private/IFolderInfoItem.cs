/*
 * Describes a folder in the storage item tree, giving its subfolders, files, parent and full path.
 * It declares BeginFetchFiles together with FetchingFiles and FilesFetched flags and a
 * FetchCompleted event, plus RefreshCache.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

using VmomiSupport;

using Vmomi.Host;

using FileInfo = Vmomi.Host.DatastoreBrowser.FileInfo;

namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   /// <summary>
   /// This interface retrives info for folder items
   /// </summary>
   internal interface IFolderInfoItem : IStorageItemInfo
   {
      ICollection GetSubfolders();

      ICollection GetFiles();

      IFolderInfoItem GetParentFolder();

      string GetFullPath();

      void RefreshCache();

      bool FetchingFiles { get; }

      bool FilesFetched { get; }

      void BeginFetchFiles();

      FileInfo FileInfo { get;  }

      event EventHandler FetchCompleted;
   }
}
