/*
 * Wraps the service's file manager for the datastore browser: creating folders, moving, copying
 * and deleting datastore items. Move, copy and delete start asynchronous tasks and record each one
 * in the clipboard with its source, destination, item type and operation. A folder is created
 * synchronously, and any failure is shown in a dialog and reported as false. When an errored task
 * is handed to the error handler, it picks a response by fault type. For an "already exists" fault
 * it asks the user, then reissues the same move or copy with force set and usually opens a
 * progress window for it.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

using EvteTo.CustomControls;
using VmomiSupport;
using VpxClientCommon.Util;
using Vmomi;

using Path = System.IO.Path;
using Vmomi.Fault;

namespace VpxClientCommon.DatastoreBrowserClient
{
    internal class DangerousMoveException : Exception
    {
        public DangerousMoveException()
        {
        }
    }

    /// <summary>
    /// Stateless static helpers. Each one maps the browser's item type to a file manager file type
    /// and passes the call straight through to the service's FileManager.
    /// </summary>
    public class FileManagerCommands
    {
        // Create a folder named (path) within given datastore
        public static bool CreateFolder(Service service, Datacenter destDatacenter, string destPath, bool createParentDir)
        {
            // This replaces whatever datacenter the caller passed, so a single-host connection
            // always sends null even when a datacenter is supplied.
            if (service.Inventory.IsSingleHost)
            {
                destDatacenter = null; // Single host connection: no datacenter
            }
            try
            {
                // This is the only synchronous call here. createParentDir is passed through
                // unchanged, so whether missing parent folders get created is left to the file
                // manager.
                service.ServiceInstanceContent.FileManager.MakeDirectory(destPath, destDatacenter, createParentDir);
            }
            catch (Exception ex)
            {
                Dialogs.ShowException(ex);
                // The exception is not rethrown. Callers learn of the failure only through this
                // false result, after the user has already seen the dialog.
                return false;
            }
            return true;
        }

        // Move (rename) file/directory from (sourcePath) to (destinationPath) on the same datastore
        public static Task MoveItem(Service service, Datacenter sourceDatacenter, string sourcePath, Datacenter destDatacenter, string destinationPath, bool force, DatastoreBrowserClipboard.ItemType iType, DatastoreBrowserClipboard.OperationType opType, DatastoreBrowserClipboard clipboard)
        {
            // Only ItemType.Disk changes the file type. Folder, File and any other value are all
            // sent as FileType.File, and ToString then gives the member name, e.g. "VirtualDisk"
            // for a disk and "File" for a folder.
            FileManager.FileType fType = FileManager.FileType.File;
            if (iType == DatastoreBrowserClipboard.ItemType.Disk)
            {
                fType = FileManager.FileType.VirtualDisk;
            }
            // Only the destination datacenter is cleared for a single host. The source datacenter
            // is passed through as given.
            if (service.Inventory.IsSingleHost)
            {
                destDatacenter = null; // Single host connection: no datacenter
            }

            // Use async file manager calls which return a task handle
            Task taskHandle = service.ServiceInstanceContent.FileManager.Move(sourceDatacenter, sourcePath, destDatacenter, destinationPath, force, fType.ToString());
            // The task is recorded only after Move returns. If Move throws, nothing is recorded
            // and the exception reaches the caller. The stored fields mirror the FileTaskInfo
            // members that FileExistsError reads back when it retries.
            clipboard.AddTaskToClipboard(taskHandle, sourcePath, sourceDatacenter, destinationPath, destDatacenter, iType, opType);
            return taskHandle;
        }

        // Copy file/directory from (sourcePath) to (destinationPath)
        public static Task CopyItem(Service service, Datacenter sourceDatacenter, string sourcePath, Datacenter destDatacenter, string destinationPath, bool force, DatastoreBrowserClipboard.ItemType iType, DatastoreBrowserClipboard.OperationType opType, DatastoreBrowserClipboard clipboard)
        {
            FileManager.FileType fType = FileManager.FileType.File;
            if (iType == DatastoreBrowserClipboard.ItemType.Disk)
            {
                fType = FileManager.FileType.VirtualDisk;
            }
            // Same single-host rule as MoveItem: only the destination datacenter becomes null.
            if (service.Inventory.IsSingleHost)
            {
                destDatacenter = null; // Single host connection: no datacenter
            }

            // Use async file manager calls which return a task handle
            Task taskHandle = service.ServiceInstanceContent.FileManager.Copy(sourceDatacenter, sourcePath, destDatacenter, destinationPath, force, fType.ToString());
            // Copy and move record the same details, so the error handler can retry either
            // operation from the stored entry alone.
            clipboard.AddTaskToClipboard(taskHandle, sourcePath, sourceDatacenter, destinationPath, destDatacenter, iType, opType);
            return taskHandle;
        }
        #region Complex File Operations
        // Delete file or directory
        public static Task DeleteItem(Service service, Datacenter sourceDatacenter, string sourcePath, DatastoreBrowserClipboard.ItemType iType, DatastoreBrowserClipboard.OperationType opType, DatastoreBrowserClipboard clipboard)
        {
            FileManager.FileType fType = FileManager.FileType.File;
            if (iType == DatastoreBrowserClipboard.ItemType.Disk)
            {
                fType = FileManager.FileType.VirtualDisk;
            }
            // Unlike move and copy, delete does not clear any datacenter for a single host. The
            // source datacenter goes to the file manager as given.
            string fTypeStr = fType.ToString();
            // Use async file manager calls which return a task handle
            Task taskHandle = service.ServiceInstanceContent.FileManager.Delete(sourceDatacenter, sourcePath, fTypeStr);
            // A delete has no destination, so both destination slots are recorded as null.
            clipboard.AddTaskToClipboard(taskHandle, sourcePath, sourceDatacenter, null, null/*destination*/, iType, opType);
            return taskHandle;
        }

        #endregion
    }

    #region File Error Handler
    /// <summary>
    /// Turns a finished task's fault into user feedback and, for name clashes, into a forced retry.
    /// </summary>
    internal class FileOperationErrorHandler
    {
        // This error handler handles all task types that we've seen so far
        public static void HandleError(Service service, DatastoreBrowserClipboard.FileTaskInfo taskTypeInfo, TaskInfo info, DatastoreBrowserClipboard clipb)
        {
            // Only tasks in the error state are handled. Success or any other state does nothing.
            if (info.State_ == TaskInfo.State.error)
            {
                // FileAlreadyExists is tested first, then FileNotFound and RequestCanceled. Any
                // other fault falls through to the generic exception dialog with the browser
                // caption.
                if ((info.Error as FileAlreadyExists) != null)
                {
                    FileExistsError(service, taskTypeInfo, info, clipb);
                }
                else if ((info.Error as FileNotFound) != null)
                {
                    FileDoesNotExistError(taskTypeInfo, info);
                }
                else if ((info.Error as RequestCanceled) != null)
                {
                    // A cancelled request ends quietly, with no message.
                    return;
                }
                else
                {
                    ShowFileException(info.Error);
                }
            }
        }
        public static void ShowFileException(Exception ex)
        {
            Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_DSBrowser);
        }

        // Error message for a file that does not exist
        private static void FileDoesNotExistError(DatastoreBrowserClipboard.FileTaskInfo taskTypeInfo, TaskInfo info)
        {
            // The not-found message shows the fault's File value. Nothing is retried in this case.
            FileFault fileFault = info.Error as FileFault;
            VpxDebug.Assert(fileFault != null, "The fault is not actually a file fault!");
            Dialogs.ShowMessage(string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_FileNotFound, fileFault.File), VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_DSBrowser);
        }

        private static string GetOptypeAsStr(DatastoreBrowserClipboard.OperationType opType)
        {
            // Cut and Move share the move wording. A value not listed here trips the debug assert
            // and then falls back to the move wording.
            switch (opType)
            {
                case DatastoreBrowserClipboard.OperationType.Copy:
                    return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_CopyTxt;

                case DatastoreBrowserClipboard.OperationType.Cut:
                case DatastoreBrowserClipboard.OperationType.Move:
                    return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveTxt;

                case DatastoreBrowserClipboard.OperationType.Rename:
                    return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_RenameTxt;

                default:
                    VpxDebug.Assert(false, "Unknown file operation");
                    return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveTxt;

            }
        }

        // Error message for move (rename, cut/paste, drag/drop) and copy and paste
        // This will display a message box asking user if they want to force the operation
        private static void FileExistsError(Service service, DatastoreBrowserClipboard.FileTaskInfo taskTypeInfo, TaskInfo info, DatastoreBrowserClipboard clipb)
        {
            VpxDebug.Assert(info.Error is FileAlreadyExists, "Error is not of the correct type.");
            Datacenter sourceDatacenter = taskTypeInfo.SourceDatacenter;
            string sourcePath = taskTypeInfo.SourcePath;
            Datacenter destDatacenter = taskTypeInfo.DestinationDatacenter;
            string destPath = taskTypeInfo.DestinationPath;
            // The folder is computed only for the progress window's destination label.
            string destFolder = string.Empty;
            
            DatastoreBrowserClipboard.ItemType fType = taskTypeInfo.FileType;
            DatastoreBrowserClipboard.OperationType opType = taskTypeInfo.OpType;

            // With a slash, everything up to and including the last slash is kept, e.g. "[ds1]
            // vm/a.vmdk" becomes "[ds1] vm/". With no slash, the text up to and including ']' is
            // kept, e.g. "[ds1] a.vmdk" becomes "[ds1]".
            if (destPath.Contains("/"))
            { // Full path, drop filename to get folder
                destFolder = destPath.Substring(0, destPath.LastIndexOf("/") + 1);
            }
            else
            { // Just filename, get substring up to and including ']'
                destFolder = destPath.Substring(0, destPath.LastIndexOf("]") + 1);
            }
            // The retry is offered only when the stored entry has a source datacenter, both paths
            // and a known item type. Otherwise the fault ends here with no dialog at all.
            if (sourceDatacenter != null && sourcePath != null && destPath != null && fType != DatastoreBrowserClipboard.ItemType.Unknown)
            {
                string opTypeStr = GetOptypeAsStr(opType);
                // The prompt is filled with the operation text, the source path and the
                // destination path, which is given twice.
                DialogResult boxResult = Dialogs.ShowYesNoQs(string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ForceFileTransferRename, opTypeStr, sourcePath, destPath, destPath), VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ForceFileCaption);
                if (boxResult == System.Windows.Forms.DialogResult.Yes)
                {
                    Task handle2;
                    ArrayList handles2;

                    // Input type is a cut/move/rename
                    if (opType == DatastoreBrowserClipboard.OperationType.Move || opType == DatastoreBrowserClipboard.OperationType.Cut || opType == DatastoreBrowserClipboard.OperationType.Rename)
                    { // Force the move
                        // The retry passes force = true with the original operation type and
                        // clipboard, so the new task is recorded in the clipboard just like the
                        // first one.
                        handle2 = FileManagerCommands.MoveItem(service, sourceDatacenter, sourcePath, destDatacenter, destPath, true, fType, opType, clipb);
                        handles2 = new ArrayList();
                        handles2.Add(handle2);
                        // A rename gets no progress window. Only cut and move retries show one.
                        if (opType != DatastoreBrowserClipboard.OperationType.Rename)
                        {
                            // The progress window gets a one-element list holding the retried
                            // task, with the derived destination folder in its destination label.
                            FileTransferProgressBar f = new FileTransferProgressBar(service.UpdatesManager, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarTitle, sourcePath, string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarDest, destFolder), handles2, clipb);
                            f.Show();
                        }
                    }
                    else // Copy
                    {
                        handle2 = FileManagerCommands.CopyItem(service, sourceDatacenter, sourcePath, destDatacenter, destPath, true, fType, opType, clipb);
                        handles2 = new ArrayList();
                        handles2.Add(handle2);
                        // The copy window uses the copy title but the same destination label text
                        // as a move.
                        FileTransferProgressBar f = new FileTransferProgressBar(service.UpdatesManager, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_CopyProgressBarTitle, sourcePath, string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarDest, destFolder), handles2, clipb);
                        f.Show();
                    }
                }
            }
        }
    }
    #endregion
}
