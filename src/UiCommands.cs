/*
 * Confirms and starts inventory operations from the UI for virtual machines, datastore files and
 * folders. ReturnHandler builds completion delegates: any Vmomi.Task result goes to TaskMonitor,
 * and every invocation then goes through AsyncError.Handler. VirtualMachine.RemoveMulti runs in a
 * fixed order: it stops if any VM is powered on, drops VMs that lack the needed privilege, asks
 * the user to confirm, then calls the cleanup delegate and issues Destroy or Unregister for each
 * remaining VM in one TaskBatch. ImageLibrary collects a download entry for a datastore file, plus
 * one for each disk extent when the file is a VMDK, and hands the list to a transfer progress bar.
 * Folder.Remove checks that removal is enabled and then defers to Helper.RemoveFolderMulti.
 */
using System;
using System.Collections.Generic;
using C = VpxClientCommon;
using U = VpxClientCommon.Util;

using VC = VmomiSupport;
using Vim = Vmomi;

using Collections = System.Collections;
using Threading = System.Threading;
using ManagedObject = VirtualInfrastructure.ManagedObject;

namespace VpxClientCommon
{
   /// <summary>
   /// Provide support functions to the UI operations
   /// </summary>   
   public class UiCommands
   {
      /// <summary>
      /// Each property getter below returns a new anonymous delegate, so callers can pass it as the
      /// completion handler of a method invocation.
      /// </summary>
      public class ReturnHandler {
         /// <summary>
         /// Used for methods that may return a task: the task is handed to TaskMonitor together
         /// with its invocation, and error handling runs afterwards.
         /// </summary>
         public static VirtualInfrastructure.MethodInvocationReturnHandler TaskDelegate {
            get {
               return delegate(VirtualInfrastructure.MethodInvocation mi) {
                  // A null or non-task return value fails the `is` test, so only error handling
                  // runs for it.
                  if (mi.ReturnValue is Vmomi.Task) {
                     Vmomi.Task task = (Vmomi.Task)mi.ReturnValue;
                     TaskMonitor.Watch(task, mi);
                  }

                  // Runs for every invocation, whether or not a task was returned.
                  U.AsyncError.Handler(mi);
               };
            }
         }

         /// <summary>
         /// Used for calls with no task to watch; it does error handling only.
         /// </summary>
         public static VirtualInfrastructure.MethodInvocationReturnHandler AsyncMethodDelegate {
            get {
               return delegate(VirtualInfrastructure.MethodInvocation mi) {
                  U.AsyncError.Handler(mi);
               };
            }
         }
      }

      /// <summary>
      /// UiCommands related to virtual machines.
      /// </summary>
      public class VirtualMachine
      {
         /// <summary>
         /// Cleans up the active client resources owned by the VM. Things like statistics and active selection.
         /// </summary>
         public delegate void CleanUpVmResourcesDelegate( Vim.VirtualMachine vm );

         /// <summary>
         /// Removes a VM from the inventory.
         /// </summary>
         public static bool Remove(Vim.VirtualMachine vm, bool delete, CleanUpVmResourcesDelegate cleanUp)
         {
            // Wraps the single VM in a one-element list. It returns true even when the user
            // declines or an error dialog is shown, because RemoveMulti returns nothing and
            // catches its own exceptions.
            VpxClientCommon.UiCommands.VirtualMachine.RemoveMulti( new System.Collections.ArrayList( 1 ) { vm }, delete, cleanUp );
            return true;
         }

         /// <summary>
         /// Removes a VM from the inventory.  All selected VMs should be from the same server.
         /// </summary>
         /// <param name="vms">List of selected VMs to be removed</param>
         public static void RemoveMulti(Collections.ArrayList vms, bool delete, CleanUpVmResourcesDelegate cleanUp)
         {
            // Any exception raised anywhere in the flow, including bad casts, is shown in a dialog
            // and not rethrown to the caller.
            try {
               // A null or empty selection returns quietly without showing a dialog.
               if (vms == null || vms.Count == 0) {
                  return;
               }

               /// 1. Check the current state of the VM.
               VC.Service service = (vms[0] as ManagedObject).Service;

               // GetNodes takes an array of managed objects. ArrayList.CopyTo throws if an element
               // cannot be stored as a ManagedObject, and the outer catch handles that.
               ManagedObject[] mos = new ManagedObject[ vms.Count ];
               vms.CopyTo( mos );

               VC.InventoryTreeNode[] selectedNodes = service.Inventory.GetNodes( mos );

               // A single powered-on VM aborts the whole request and nothing is removed. Only the
               // poweredOn state blocks removal; every other state passes.
               foreach( VC.InventoryTreeNode node in selectedNodes ) {
                  VC.VirtualMachineNode vmNode = (VC.VirtualMachineNode)node;
                  if( vmNode.PowerState == Vim.VirtualMachine.PowerState.poweredOn ) {
                     U.Dialogs.ShowError( string.Format( VpxClientCommonStrings.UICommand_VmNotPoweredOff, service.Inventory.Topology.NameOf( (Vim.ManagedEntity)vmNode.ManagedObject ) ) );
                     return;
                  }
               }

               // EntitiesToDelete holds the nodes the user is allowed to act on.
               // AllPrivilegesExist turns false once any node is dropped, and that later adds a
               // warning to the confirmation text.
               List<VC.VirtualMachineNode> EntitiesToDelete = new List<VC.VirtualMachineNode>();
               bool AllPrivilegesExist = true;

               VirtualInfrastructure.MethodName destroyOrUnregisterMethodName;
               VC.PrivilegeId destroyOrUnregisterPrivilegeId;
               // The delete flag chooses both the method and the privilege checked, Destroy with
               // Inventory.Delete or Unregister with Inventory.Unregister, and the same flag later
               // chooses the call that is made.
               if (delete) {
                  destroyOrUnregisterMethodName = VC.MetaTypes.Vmomi.VirtualMachine.Destroy;
                  destroyOrUnregisterPrivilegeId = VC.PrivilegeIds.VirtualMachine.Inventory.Delete;
               } else {
                  destroyOrUnregisterMethodName = VC.MetaTypes.Vmomi.VirtualMachine.Unregister;
                  destroyOrUnregisterPrivilegeId = VC.PrivilegeIds.VirtualMachine.Inventory.Unregister;
               }

               foreach (VC.InventoryTreeNode node in selectedNodes) {
                  VC.VirtualMachineNode node1 = (VC.VirtualMachineNode)node;

                  Vim.ManagedEntity mo1 = node.ManagedObject as Vim.ManagedEntity;

                  // Disabled methods are read from each entity's own service permissions manager.
                  VC.PermissionsManager permAssgnMgr = mo1.Service.PermissionsManager;
                  VirtualInfrastructure.Utils.ReadOnlySet<VirtualInfrastructure.MethodName> DisabledMethods
                          = permAssgnMgr.MethodsDisabledOnEntity(mo1);

                  // A VM without the privilege is left out silently here; the user learns of it
                  // only through the appended warning text.
                  if (!U.Helper.HasPrivilege(mo1, DisabledMethods, destroyOrUnregisterMethodName, destroyOrUnregisterPrivilegeId)) {
                     AllPrivilegesExist = false;
                  } else {
                     // Entity has privileges to end up in the list of entities to be destroyed/Unregistered.
                     //
                     EntitiesToDelete.Add(node1);
                  }
               }

               // Stops only when no VM is left. If some VMs were dropped, the command goes on with
               // the permitted subset.
               if (EntitiesToDelete.Count == 0) {
                  U.Dialogs.ShowError( VpxClientCommonStrings.UICommand_DestroyManagedEntity_AllListPrivilegesMissing );
                  return;
               }

               // Classifies the permitted VMs so the message can say VMs, templates or both. The
               // loop stops early once both kinds are seen.
               bool containsVM = false;
               bool containsTmpl = false;

               foreach (VC.VirtualMachineNode vmNode in EntitiesToDelete) {
                  if (vmNode.IsTemplate) {
                     containsTmpl = true;
                  } else {
                     containsVM = true;
                  }

                  if (containsTmpl && containsVM)
                     break;
               }

               /// 3. Confirmation dialog: Yes will mean delete from disk.
               string msg;
               if (delete) {
                  // The single-name wording depends on how many VMs were selected, and the name is
                  // taken from the first selected VM.
                  bool deleteSingle = vms.Count == 1;
                  string vmName = null;
                  if ( deleteSingle ) {
                     Vim.VirtualMachine vmmo = vms[0] as Vim.VirtualMachine;
                     vmName = vmmo.Service.Inventory.Topology.NameOf( vmmo );
                  }

                  if (containsTmpl && containsVM) {
                     msg = VpxClientCommonStrings.UiCommands_DeleteVMAndTemplateFiles;
                  } else if (containsVM) {
                     // Picks the host-client or VC-client wording by whether the inventory is a
                     // single host. For example, deleting one VM named "web" on a single host
                     // formats "web" into the host-client message.
                     if( ((Vim.VirtualMachine)vms[0]).Service.Inventory.IsSingleHost ) {
                        msg = deleteSingle ? string.Format( VpxClientCommonStrings.UiCommands_DeleteVMFilesHostClient, vmName ) : VpxClientCommonStrings.UiCommands_DeleteVMFilesHostClientMulti;
                     } else {
                        msg = deleteSingle ? string.Format( VpxClientCommonStrings.UiCommands_DeleteVMFilesVCClient, vmName ) : VpxClientCommonStrings.UiCommands_DeleteVMFilesVCClientMulti;
                     }
                  } else {
                     msg = deleteSingle ? string.Format( VpxClientCommonStrings.UiCommands_DeleteTemplateFiles, vmName ) : VpxClientCommonStrings.UiCommands_DeleteTemplateFilesMulti;
                  }

                  // The note about VMs left out is appended to whichever message was chosen.
                  if (!AllPrivilegesExist) {
                     string msgAppend = VpxClientCommonStrings.UiCommands_DestroyManagedEntity_SomeListPrivilegeMissing;
                     msg += msgAppend;
                  }

                  // The default button is No, so pressing Enter does not delete. Any answer other
                  // than Yes leaves every VM untouched.
                  if (U.Dialogs.ShowWarning( msg, VpxClientCommonStrings.UiCommands_ConfirmDelete, System.Windows.Forms.MessageBoxButtons.YesNo,
                              System.Windows.Forms.MessageBoxDefaultButton.Button2 ) ==
                              System.Windows.Forms.DialogResult.Yes ) {
                     /// 4. Execute Destroy tasks
                     /// Associate tasks in one batch.
                     U.TaskBatch destroyVmTasks = new U.TaskBatch();
                     // The batch title is used for errors reported from the delete tasks.
                     destroyVmTasks.Title = VpxClientCommonStrings.TaskErrorTitle_Delete;
                     foreach( VC.VirtualMachineNode node in EntitiesToDelete ) {
                        Vim.VirtualMachine VmToBeDeleted = node.ManagedObject as Vim.VirtualMachine;
                        // Client-side resources for each VM are released before its Destroy call
                        // is issued. A null cleanUp is allowed and skipped.
                        if (cleanUp != null)
                           cleanUp(VmToBeDeleted);
                        // AddAsyncTask creates the batch entry, and its InvocationHandler is
                        // passed to Destroy so the batch can track that call's result.
                        U.BatchTaskInfo task = destroyVmTasks.AddAsyncTask( VmToBeDeleted );
                        VmToBeDeleted.Destroy(task.InvocationHandler);
                     }
                     // Called after all calls are issued, which tells the batch that no more tasks
                     // will be added.
                     destroyVmTasks.DoneAddingTasks();
                  }
               } else {
                  /// 3. Confirmation dialog: Yes will mean delete association from inventory.
                  string msg1;
                  // Removal messages have no single-VM variant, so no name is formatted in.
                  if ( containsTmpl && containsVM ) {
                     msg1 = VpxClientCommonStrings.UiCommands_RemoveVMAndTemplate;
                  } else if ( containsVM ) {
                     msg1 = VpxClientCommonStrings.UiCommands_RemoveVM;
                  } else {
                     msg1 = VpxClientCommonStrings.UiCommands_RemoveTemplate;
                  }

                  if( !AllPrivilegesExist ) {
                     string msg1_append = VpxClientCommonStrings.UiCommands_DestroyManagedEntity_SomeListPrivilegeMissing;
                     msg1 += msg1_append;
                  }

                  if ( U.Dialogs.ShowWarning( msg1, VpxClientCommonStrings.UiCommands_ConfirmRemove,
                                              System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxDefaultButton.Button2 ) ==
                                              System.Windows.Forms.DialogResult.Yes ) {

                     /// 4. Execute Unregister tasks
                     U.TaskBatch destroyVmTasks = new U.TaskBatch();
                     // The same batch pattern as the delete path, with the remove error title and
                     // Unregister in place of Destroy.
                     destroyVmTasks.Title = VpxClientCommonStrings.TaskErrorTitle_Remove;
                     foreach( VC.VirtualMachineNode node in EntitiesToDelete ) {
                        Vim.VirtualMachine VmToBeDeleted = node.ManagedObject as Vim.VirtualMachine;
                        if (cleanUp != null)
                           cleanUp(VmToBeDeleted);
                        // Each Unregister is tied to its batch entry through the entry's
                        // InvocationHandler, in the same way as Destroy above.
                        U.BatchTaskInfo task = destroyVmTasks.AddAsyncTask( VmToBeDeleted );
                        VmToBeDeleted.Unregister(task.InvocationHandler);
                     }
                     // Closes the batch once every Unregister call has been issued.
                     destroyVmTasks.DoneAddingTasks();
                  }
               }
            } 	catch (Exception ex) {
               // Shows the error to the user; the method itself returns normally.
               U.Dialogs.ShowException( ex );
            }
         }
      }

      /// <summary>
      /// Helpers for downloading one datastore file to a local folder.
      /// </summary>
      public static class ImageLibrary {
         /// <summary>
         /// Builds a FileTaskInfo list, starting with the requested file followed by any disk
         /// extents, and passes it to a FileTransferProgressBar that it shows.
         /// </summary>
         public static void DownloadDatastoreFile(Vim.Datastore datastore, string dsPath, string selectedPath,
            bool isVMDK, VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard clipb) {
            System.Collections.ArrayList DownloadFiles = new System.Collections.ArrayList();

            VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.ItemType itemType =
               VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.ItemType.File;

            // For a VMDK, the main file and every extent entry are typed as Disk instead of File.
            if (isVMDK) {
               itemType = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.ItemType.Disk;
            }

            // The adapter is attached to the datastore's browser. The extent search and the
            // browser handed to the progress bar both go through it.
            Vim.Host.DatastoreBrowser dsBrowser = datastore.GetBrowser();
            VpxClientCommon.DatastoreBrowserClient.IDatastoreBrowserAdapterInit transferMgrBase =
               new VpxClientCommon.DatastoreBrowserClient.IDatastoreBrowserAdapterImpl(datastore.Service);
            transferMgrBase.Attach(dsBrowser, null);
            VpxClientCommon.DatastoreBrowserClient.IDatastoreBrowserAdapter transferMgr =
               transferMgrBase as VpxClientCommon.DatastoreBrowserClient.IDatastoreBrowserAdapter;

            // For "[ds1] vm/disk.vmdk" this gives fileName "disk.vmdk" and folderPath "[ds1] vm".
            string fileName = GetFileName(dsPath);
            string folderPath = GetFolderPath(dsPath);

            // The local target is selectedPath joined with the bare file name, so the datastore
            // folder structure is flattened.
            VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.FileTaskInfo info =
               new VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.FileTaskInfo(dsPath, null,
                  System.IO.Path.Combine(selectedPath, fileName), null, itemType,
                  VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.OperationType.Download);
            DownloadFiles.Add(info);

            // Asks the datastore browser for the disk's extent list by searching the folder for
            // the exact file name.
            if (isVMDK) {
               Vim.Host.DatastoreBrowser.QueryArray searchSpecQueries = new Vim.Host.DatastoreBrowser.QueryArray();
               Vim.Host.DatastoreBrowser.VmDiskQuery diskQuery = new Vim.Host.DatastoreBrowser.VmDiskQuery();
               diskQuery.Details_ = new Vim.Host.DatastoreBrowser.VmDiskQuery.Details();
               diskQuery.Details_.DiskExtents = true;
               searchSpecQueries.Append(diskQuery);

               System.Collections.ArrayList searchResults =
                  (System.Collections.ArrayList)transferMgr.SearchFiles(folderPath, searchSpecQueries, fileName,
                     false);

               // Should only get one file - the disk file - back from SearchFiles.  We add it to the list of files
               // to download later.  In addition, get the disk extents so that we can also download any extents with the file.
               //
               VpxDebug.Assert(searchResults.Count == 1, "the query came back deformed!");
               // Only the first search result is read. The checks above are debug assertions and
               // do not guard release builds.
               VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem result =
                  searchResults[0] as VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem;
               VpxDebug.Assert(result.FullPath == dsPath, "We didn't find the right disk");
               VpxDebug.Assert(result.FileInfo is Vim.Host.DatastoreBrowser.VmDiskInfo, "TargetInfo is a disk");
               VpxDebug.Assert(((Vim.Host.DatastoreBrowser.VmDiskInfo)result.FileInfo).DiskExtents.Count > 0);

               // Each extent is added with its own file name under selectedPath, after the main
               // file.
               foreach (string extentFile in ((Vim.Host.DatastoreBrowser.VmDiskInfo)result.FileInfo).DiskExtents) {
                  string extentFileName = GetFileName(extentFile);
                  VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.FileTaskInfo extentInfo =
                     new VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.FileTaskInfo(extentFile, null,
                        System.IO.Path.Combine(selectedPath, extentFileName), null, itemType,
                        VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.OperationType.Download);
                  DownloadFiles.Add(extentInfo);
               }
            }

            // Only the creation and display of the progress bar are guarded here. Errors from the
            // browser search earlier propagate to the caller.
            try {
               VpxClientCommon.DatastoreBrowserClient.FileTransferProgressBar progressBar =
                  new VpxClientCommon.DatastoreBrowserClient.FileTransferProgressBar(datastore.Service as VmomiSupport.VcService,
                        VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DownloadProgressBarTitle,
                        null, null,
                        VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.OperationType.Download,
                        DownloadFiles, datastore, clipb, transferMgr.GetDSBrowser());
               progressBar.Show();
            } catch (Exception ex) {
               U.Dialogs.ShowException( ex );
            }
         }

         /// <summary>
         /// Returns the text after the last '/'. Without one, it returns the trimmed text after the
         /// last ']': "[ds] b.vmdk" gives "b.vmdk". With neither character the index is -1, so the
         /// whole string is returned trimmed. A '/' at position 0 is treated as absent.
         /// </summary>
         private static string GetFileName(string dsPath) {
            string fileName = null;
            int index = dsPath.LastIndexOf('/');

            if (index > 0) {
               fileName = dsPath.Substring(index + 1);
            } else {
               index = dsPath.LastIndexOf(']');
               fileName = dsPath.Substring(index + 1).Trim();
            }

            return fileName;
         }


         /// <summary>
         /// Mirrors GetFileName: "[ds] a/b.vmdk" gives "[ds] a" and "[ds] b.vmdk" gives "[ds]".
         /// With neither character it returns an empty string.
         /// </summary>
         private static string GetFolderPath(string dsPath) {
            string folderPath = null;
            int index = dsPath.LastIndexOf('/');

            if (index > 0) {
               folderPath = dsPath.Substring(0, dsPath.LastIndexOf("/"));
            } else {
               index = dsPath.LastIndexOf(']');
               folderPath = dsPath.Substring(0, dsPath.LastIndexOf("]") + 1);
            }

            return folderPath;
         }
      }

      /// <summary>
      /// Commands related to Folders of different types.
      /// </summary>
      public class Folder {
         /// <summary>
         /// Removes a folder from the inventory.
         /// </summary>
         public static bool Remove(Vim.Folder folder) {
            // Refuses at once, with a no-privilege error and a false result, when removal is not
            // enabled for this folder.
            if (!Util.Helper.HasRemoveEnabled(folder.Service, folder)) {
               U.Dialogs.ShowError( VpxClientCommonStrings.Util_DestroyManagedEntity_AllListPrivilegesMissing, VpxClientCommonStrings.NoPrivilege );
               return false;
            }
            // Wraps the folder in a one-element list and returns whatever the multi-folder removal
            // reports.
            return VpxClientCommon.Util.Helper.RemoveFolderMulti( new System.Collections.ArrayList( 1 ) { folder } );
         }
      }
   }
}
