/*
 * Represents a datastore folder whose children are loaded through the browser on first request and
 * cached. Loading runs synchronously on the calling thread. It splits the children into subfolder
 * and file lists, and FetchCompleted fires after each successful load. RefreshCache only marks the
 * cache stale, so the next request loads again. The getters return shallow copies, so callers
 * cannot change the cached lists.
 */
using System;
using System.Collections;


namespace VpxClientCommon.DatastoreBrowserClient.Private {


   internal class IFolderInfoItemImpl : IStorageInfoItemImpl, IFolderInfoItem {
      protected Vmomi.Host.DatastoreBrowser.FileInfo mFileInfo;

      private ArrayList mSubfolders = new ArrayList();
      private ArrayList mFiles = new ArrayList();
      /// <summary>
      /// mFilesFetched is set after a successful load; mFetchingFiles blocks a reentrant load while
      /// one is running.
      /// </summary>
      private bool mFilesFetched;
      private bool mFetchingFiles;


      public IFolderInfoItemImpl(string name, string path, Vmomi.Host.DatastoreBrowser.FileInfo fileInfo)
        : base(name, path) {
         mFileInfo = fileInfo;
      }

      public IFolderInfoItemImpl(string name, string path)
         : base(name, path) {
         mFileInfo = null;
      }

      /// <summary>
      /// Runs the same synchronous, cached load that the getters trigger.
      /// </summary>
      public void BeginFetchFiles() {
         AsyncFetchFiles();
      }

      public bool FilesFetched {
         get { return this.mFilesFetched; }
      }

      public override bool IsContainer() { return true; }

      #region IStorageItemInfo Members

      public override string DisplayName {
         get { return base.DisplayName; }
      }

      #endregion

      #region IFolderItemInfo Members

      /// <summary>
      /// Returns an empty copy when the load is skipped because another load is already running. A
      /// load failure propagates to the caller.
      /// </summary>
      public ICollection GetSubfolders() {
         AsyncFetchFiles();
         return mSubfolders.Clone() as ICollection;
      }

      public ICollection GetFiles() {
         AsyncFetchFiles();
         return mFiles.Clone() as ICollection;
      }

      /// <summary>
      /// A call made while a fetch is running returns at once, for example from a FetchCompleted
      /// handler, since the busy flag stays set until the event has fired. The finally clears it
      /// even when the fetch throws, so the next call can retry. The event fires only when the
      /// fetch did not throw.
      /// </summary>
      private void AsyncFetchFiles() {
         if (mFilesFetched)
            return;

         if (mFetchingFiles) {
            return;
         }

         try {
            mFetchingFiles = true;
            FetchFiles();

            FireFetchCompleted();
         } finally {
            mFetchingFiles = false;
         }
      }



      private void FetchFiles() {
         // With no browser nothing loads and the flag stays false, though AsyncFetchFiles still
         // raises FetchCompleted afterwards.
         if (!mFilesFetched && mBrowser != null) {
            try {
               string path = GetAbsolutePath();
               ICollection coll = mBrowser.GetFiles(path);
               SeparateFilesAndFolders(coll);
               mFilesFetched = true;
            } catch (Exception e) {
               mFilesFetched = false;
               throw e;
            }
         }
      }

      /// <summary>
      /// Items that are neither files nor folders are dropped. The cached lists are replaced only
      /// after the whole collection has been sorted.
      /// </summary>
      private void SeparateFilesAndFolders(ICollection coll) {
         ArrayList files = new ArrayList();
         ArrayList folders = new ArrayList();

         // go over the list
         foreach (IStorageItemInfo item in coll) {
            if (item is IFileInfoItem) {
               files.Add(item);
            } else if (item is IFolderInfoItem) {
               folders.Add(item);
            }
         }

         mFiles.Clear();
         mFiles.AddRange(files);
         mSubfolders.Clear();
         mSubfolders.AddRange(folders);
      }


      /// <summary>
      /// The parent is looked up through the browser by this folder's datastore path.
      /// </summary>
      public IFolderInfoItem GetParentFolder() {
         return mBrowser.GetFolder(mDatastorePath);
      }

      public string GetFullPath() {
         return GetAbsolutePath();
      }

      #endregion

      public override string GetTypeName() {
         return VpxClientCommonStrings.Private_IFolderInfoItemImpl_Folder;
      }

      /// <summary>
      /// Clears only the flag; the old lists remain in place until the next load replaces them.
      /// </summary>
      public void RefreshCache() {
         mFilesFetched = false;
      }

      public bool FetchingFiles {
         get { return this.mFetchingFiles; }
      }

      public event EventHandler FetchCompleted;
      private void FireFetchCompleted() {
         if (FetchCompleted != null)
            FetchCompleted(this, System.EventArgs.Empty);
      }

      public Vmomi.Host.DatastoreBrowser.FileInfo FileInfo {
         get { return mFileInfo; }
      }
   }

} // namespace
