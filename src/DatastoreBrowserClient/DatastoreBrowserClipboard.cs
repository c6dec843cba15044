/*
 * Keeps one shared clipboard of datastore items and tracks the file tasks that pasting them
 * starts. AddItemToClipboard stores each item under a key built from its copy kind, datacenter
 * Suid and full path, and remembers the service the items belong to. PasteToDatastore first checks
 * folder nesting, then starts a move task for each cut item and a copy task for each other item,
 * and shows one progress bar for them. Tasks given to AddTaskToClipboard are watched until they
 * finish; the completion handler then reports errors and raises the per-task and all-tasks-done
 * events. Items from a different service need a FlushClipboard in between.
 */
namespace VpxClientCommon.DatastoreBrowserClient {
   using System;
   using System.Collections.Generic;
   using System.Collections;
   using System.ComponentModel;
   using System.Runtime.CompilerServices;
   using System.Windows.Forms;

   using VpxClientCommon.Util;
   using VpxClientCommon.DatastoreBrowserClient.Private;


   using VirtualInfrastructure;

   public class DatastoreBrowserClipboard {
      /// <summary>
      /// The single shared instance, created on the first read of Instance and never replaced.
      /// </summary>
      private static DatastoreBrowserClipboard mDBClipboard;

      private DatastoreBrowserClipboard() {
         AllClipboardItems = new Hashtable();
         AllCurrentFileTasks = new Hashtable();
      }

      /// <summary>
      /// Every caller gets the same object, so the item table, the task table and the current
      /// service are shared by all browser windows that use the clipboard.
      /// </summary>
      public static DatastoreBrowserClipboard Instance {
         get {
            if (mDBClipboard == null) {
               mDBClipboard = new DatastoreBrowserClipboard();
            }
            return mDBClipboard;
         }
      }

      #region Delegates && Events
      public delegate void ClipboardContentsHandler();
      public event ClipboardContentsHandler OnClipboardContentsChanged;

      public delegate void AllFileTasksCompleteHandler(FileTaskInfo fileTaskInfo);
      /// <summary>
      /// Raised only when a completed task leaves the task table empty; the argument is the last
      /// task that finished, not a summary of all of them.
      /// </summary>
      public event AllFileTasksCompleteHandler OnAllFileTasksCompletion;

      public delegate void FileTaskCompleteHandler(FileTaskInfo fileTaskInfo);
      public event FileTaskCompleteHandler OnAnyFileTaskCompletion;
      #endregion

      /// <summary>
      /// A snapshot of one clipped item, taken when it was added; nothing here follows later
      /// changes to the item on the datastore.
      /// </summary>
      public class ClippedFileInfo {
         private Vmomi.Datacenter mDatacenter;
         private string mDisplayName;
         private string mPath;
         private string mName;
         private string mFullPath;
         private ItemType mFileType;
         private CopyType mCType;
         private OperationType mOpType;
         private ArrayList mChildItems;

         public Vmomi.Datacenter Datacenter {
            get { return mDatacenter; }
         }

         public string DisplayName {
            get { return mDisplayName; }
         }

         public string Path {
            get { return mPath; }
         }

         public string Name {
            get { return mName; }
         }

         public string FullPath {
            get { return mFullPath; }
         }

         public ItemType FileType {
            get { return mFileType; }
            set { mFileType = value; }
         }

         public CopyType CType {
            get { return mCType; }
         }

         public OperationType OpType
         {
            get { return mOpType; }
            set { mOpType = value; }
         }

         public ArrayList ChildItems {
            get { return mChildItems; }
         }

         public ClippedFileInfo(Vmomi.Datacenter dc, string dName, string path, string name, string fullPath, DatastoreBrowserClipboard.ItemType fileType, CopyType cType, OperationType opT) {
            mDatacenter = dc;
            mDisplayName = dName;
            mPath = path;
            mName = name;
            mFullPath = fullPath;
            mFileType = fileType;
            mCType = cType;
            mOpType = opT;

            // ChildItems exists only for items built as folders and stays null otherwise; changing
            // FileType later through its setter neither creates nor drops the list.
            if (FileType == ItemType.Folder) {
               mChildItems = new ArrayList();
            }
         }
      }

      /// <summary>
      /// Describes one running file task, stored under the task's Suid until TaskMonitor reports
      /// that it finished.
      /// </summary>
      public class FileTaskInfo {
         private string mSourcePath;
         private Vmomi.Datacenter mSourceDatacenter;
         private string mDestinationPath;
         private Vmomi.Datacenter mDestinationDatacenter;
         private ItemType mFileType;
         private OperationType mOpType;

         public string SourcePath {
            get { return mSourcePath; }
         }

         public Vmomi.Datacenter SourceDatacenter {
            get { return mSourceDatacenter; }
         }

         public string DestinationPath {
            get { return mDestinationPath; }
         }

         public Vmomi.Datacenter DestinationDatacenter {
            get { return mDestinationDatacenter; }
         }

         public ItemType FileType {
            get { return mFileType; }
            set { mFileType = value; }
         }

         public OperationType OpType {
            get { return mOpType; }
            set { mOpType = value; }
         }

         public FileTaskInfo(string sp, Vmomi.Datacenter sdc, string dp, Vmomi.Datacenter ddc, ItemType fType, OperationType opT) {
            mSourcePath = sp;
            mSourceDatacenter = sdc;
            mDestinationPath = dp;
            mDestinationDatacenter = ddc;
            mFileType = fType;
            mOpType = opT;
         }
      }

      /// <summary>
      /// HeadItem and Subitem become the "H" and "S" key prefixes, so the same path can sit on the
      /// clipboard once under each kind.
      /// </summary>
      public enum CopyType {
         HeadItem,
         Subitem
      };
      public enum ItemType {
         Folder,
         File,
         Disk,
         Unknown
      }
      public enum OperationType {
         Upload,
         Download,
         Copy,
         Cut,
         Move,
         Rename,
         Delete,
         NewFolder,
         Inflate
      };

      #region Local vars
      /// <summary>
      /// Task Suid to FileTaskInfo; entries are removed when their completion is handled.
      /// </summary>
      private Hashtable AllCurrentFileTasks;
      /// <summary>
      /// Key from ConstructKey to ClippedFileInfo.
      /// </summary>
      private Hashtable AllClipboardItems;
      #endregion

      /// <summary>
      /// The service the clipped items come from; null after a flush, and paste is refused for any
      /// other service.
      /// </summary>
      private VmomiSupport.Service mCurrentService;

      /// <summary>
      /// Empties the children of every folder item before clearing the table. No
      /// OnClipboardContentsChanged event is raised here.
      /// </summary>
      public void FlushClipboard() {
         foreach (ClippedFileInfo info in AllClipboardItems.Values)
         {
            if (info.ChildItems != null)
            {
               info.ChildItems.Clear();
            }
         }
         AllClipboardItems.Clear();
         mCurrentService = null;
      }

      /// <summary>
      /// True only when the service matches the one the items came from (compared with ==) and at
      /// least one item is held.
      /// </summary>
      public bool ClipboardCanPaste(VmomiSupport.Service service) {
         return (service == mCurrentService && AllClipboardItems.Count > 0);
      }

      /// <summary>
      /// Returns null when item or datacenter is null; the asserts only stop debug builds.
      /// Hashtable.Add throws on a duplicate key, so clipping the same path with the same CopyType
      /// twice without a flush throws before the event is raised.
      /// </summary>
      public ClippedFileInfo AddItemToClipboard(CopyType cType, IStorageItemInfo item, Vmomi.Datacenter datacenter, OperationType opType) {
         VpxDebug.Assert(item != null);
         VpxDebug.Assert(datacenter != null);
         VpxDebug.Assert(mCurrentService == null || mCurrentService == datacenter.Service, "Clipboard should be flushed between item batches.");

         if (item != null && datacenter != null)
         {
            string key = ConstructKey(cType, item, datacenter);
            ClippedFileInfo info = CreateClipFileInfo(cType, item, datacenter, opType);
            AllClipboardItems.Add(key, info);
            // Set after the item is stored, so the first item of a batch decides which service
            // later pastes must use.
            mCurrentService = datacenter.Service;
            if (OnClipboardContentsChanged != null)
            {
               OnClipboardContentsChanged();
            }

            return info;
         }
         return null;
      }

      private ClippedFileInfo CreateClipFileInfo(CopyType cType, IStorageItemInfo item, Vmomi.Datacenter datacenter, OperationType opType) {
         // Folder items become Folder and file items whose info is a VmDiskInfo become Disk;
         // everything else stays File, and Unknown is never chosen here.
         ItemType iType = ItemType.File;

         if (item is IFolderInfoItem) {
            iType = ItemType.Folder;
         }

         else if (item is IFileInfoItem && ((IFileInfoItem)item).FileInfo is Vmomi.Host.DatastoreBrowser.VmDiskInfo) {
            iType = ItemType.Disk;
         }

         ClippedFileInfo clipInfo = new ClippedFileInfo(datacenter, item.DisplayName, item.Path, item.Name, item.FullPath, iType, cType, opType);

         return clipInfo;
      }

      /// <summary>
      /// Example: HeadItem, a datacenter Suid of 42 and the path "[ds1] vm/a.vmdk" give the key
      /// "H42[ds1] vm/a.vmdk".
      /// </summary>
      private string ConstructKey(CopyType cType, IStorageItemInfo item, Vmomi.Datacenter datacenter) {
         string dbType;

         if (cType == CopyType.HeadItem) {
            dbType = "H";
         } else {
            dbType = "S";
         }

         string suid = datacenter.Suid.ToString();
         string path = item.FullPath;

         return (dbType + suid + path);
      }

      /// <summary>
      /// targetPath is joined to each item's Name with no separator added, so it has to end with
      /// "/" or "]" already. If any folder fails the nesting check, nothing at all is started.
      /// </summary>
      public void PasteToDatastore(string targetPath, Vmomi.Datacenter destDatacenter) {
         Vmomi.Datacenter tempDatacenter;
         string tempItem;
         string tempDestPath = String.Empty;
         string tempTargetPath = String.Empty;
         ItemType tempIType;
         OperationType tempOpType = OperationType.Cut;

         VpxDebug.Assert(destDatacenter.Service == mCurrentService, "Cannot perform file operations across services.");

         // check that we are not over-nesting folders
         foreach (ClippedFileInfo info in AllClipboardItems.Values)
         {
            if ((info.FileType == ItemType.Folder) &&
                (!DatastoreExplorerControl.ValidateFolderNesting(targetPath, info.FullPath)))
            {
               return;
            }
         }

         // Collects the started tasks; a failure on one item is shown in a dialog and the loop
         // goes on with the rest.
         ArrayList moveTasks = new ArrayList();
         foreach (ClippedFileInfo info in AllClipboardItems.Values) {
            Vmomi.Task fileTask;
            string targetFullPath;

            try {
               targetFullPath = targetPath + info.Name;
               tempDatacenter = info.Datacenter;
               tempItem = info.FullPath;
               tempDestPath = targetFullPath;
               tempIType = info.FileType;
               tempOpType = info.OpType;

               // Builds the destination folder shown on the progress bar: "[ds1] vms/a.vmx" gives
               // "[ds1] vms/", and "[ds1] a.vmx" gives "[ds1]".
               if (tempDestPath.Contains("/")) {
                  tempTargetPath = tempDestPath.Substring(0, tempDestPath.LastIndexOf("/") + 1);
               } else {
                  tempTargetPath = tempDestPath.Substring(0, tempDestPath.LastIndexOf("]") + 1);
               }

               if (info.OpType == OperationType.Cut) {
                  fileTask = FileManagerCommands.MoveItem(mCurrentService, tempDatacenter, tempItem, destDatacenter, tempDestPath, false, tempIType, tempOpType, this);
                  moveTasks.Add(fileTask);
               }
               else
               {
                  // Any OpType other than Cut reaches CopyItem; the assert only checks this in
                  // debug builds.
                  VpxDebug.Assert(info.OpType == OperationType.Copy, "The operation was not copy.");
                  fileTask = FileManagerCommands.CopyItem(mCurrentService, tempDatacenter, tempItem, destDatacenter, tempDestPath, false, tempIType, tempOpType, this);
                  moveTasks.Add(fileTask);
               }
            } catch (Exception ex) {
               Dialogs.ShowException(ex);
            }
         }

         // The progress bar follows the OpType of the last item processed. Nothing is shown or
         // flushed if no task started.
         if (moveTasks.Count > 0) {
            if (tempOpType == OperationType.Cut) {
               FileTransferProgressBar fb = new FileTransferProgressBar(mCurrentService.UpdatesManager, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarTitle,
                                            String.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarOperation, moveTasks.Count), String.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarDest, tempTargetPath),
                                            moveTasks, this);
               fb.Show();
               // A cut clipboard is emptied so the moved items can't be moved again; after a copy
               // the items stay and can be pasted again.
               FlushClipboard();
               return;
            } else if (tempOpType == OperationType.Copy) {
               FileTransferProgressBar fb = new FileTransferProgressBar(mCurrentService.UpdatesManager, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_CopyProgressBarTitle,
                                            String.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_CopyProgressBarOperation, moveTasks.Count), String.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarDest, tempTargetPath),
                                            moveTasks, this);
               fb.Show();
            }
         }
      }

      /// <summary>
      /// Hashtable.Add throws if a task with the same Suid is already tracked.
      /// </summary>
      public void AddTaskToClipboard(Vmomi.Task task, string sourcePath, Vmomi.Datacenter sDC, string destPath, Vmomi.Datacenter dDC, ItemType iType, OperationType opType) {
         TaskMonitor.Watch(task, new TaskMonitor.TaskCompletionHandler(RaiseFileTaskCompletionEvent), TaskMonitor.Options.None);
         AllCurrentFileTasks.Add(task.Suid, new FileTaskInfo(sourcePath, sDC, destPath, dDC, iType, opType));
      }

      /// <summary>
      /// Looks up and removes the finished task under a lock on the task table; tasks that were
      /// never added are ignored. All events are raised while the lock is held.
      /// </summary>
      public void RaiseFileTaskCompletionEvent(TaskMonitor tm) {
         Vmomi.TaskInfo info = tm.TaskInfo;
         lock (AllCurrentFileTasks) {
            VmomiSupport.Service service;
            FileTaskInfo fileInfo = AllCurrentFileTasks[info.Task.Suid] as FileTaskInfo;
            AllCurrentFileTasks.Remove(info.Task.Suid);

            if (fileInfo != null) {
               if (info.State_ == Vmomi.TaskInfo.State.error) {
                  // Errors are reported against the service of the destination datacenter, or of
                  // the source datacenter for a delete, which has no destination.
                  service = (fileInfo.DestinationDatacenter ?? fileInfo.SourceDatacenter).Service;
                  FileOperationErrorHandler.HandleError(service, fileInfo, info, this);
               }

               if (OnAnyFileTaskCompletion != null) {
                  OnAnyFileTaskCompletion(fileInfo);
               }

               if (OnAllFileTasksCompletion != null) {
                  // The table is checked after this task's entry was removed, so the all-done
                  // event fires once per time the table becomes empty.
                  if (AllCurrentFileTasks.Count == 0) {
                     OnAllFileTasksCompletion(fileInfo);
                  }
               }
            }
         }
      }

      /// <summary>
      /// This raises the event for use with any plugin ux that defines its own tasks.
      /// </summary>
      public void RaiseFileTaskCompletionEvent(FileTaskInfo info)
      {
         // Unlike the TaskMonitor overload, this leaves the task table alone and never raises
         // OnAllFileTasksCompletion or the error handling.
         if (info != null && OnAnyFileTaskCompletion != null)
         {
            OnAnyFileTaskCompletion(info);
         }
      }
   }
}
