using System;
using System.Windows.Forms;

using VpxClientCommon.Util;

namespace VpxClientCommon.DatastoreBrowserClient {
   /// <summary>
   /// The explorer pane of a datastore. It hands the commands that belong to the client program
   /// (registering a virtual machine, the media library) to the caller's handlers, and checks that
   /// a folder may be pasted where the user asks.
   /// </summary>
   public partial class DatastoreExplorerControl : UserControl {
      #region Delegates

      /// <summary>
      /// Registers the virtual machine whose configuration file the user chose: a ".vmx" file, or a
      /// ".vmtx" file for a template, given as a datastore path ("[ds] dir/vm.vmx") of the datastore
      /// and datacenter shown.
      /// </summary>
      public delegate void RegisterSelectedVMHandler(Vmomi.Datastore datastore, Vmomi.Datacenter datacenter, string vmConfigPath);

      /// <summary>
      /// Uploads (ExportMediaMode.Upload) or publishes (ExportMediaMode.Publish) the chosen datastore
      /// file to the media library.
      /// </summary>
      public delegate void ExportMediaToLibraryHandler(ExportMediaMode mode, Vmomi.Datastore datastore, Vmomi.Datacenter datacenter, string filePath);

      /// <summary>
      /// Puts a file of the media library into the chosen datastore folder ("[ds] dir").
      /// </summary>
      public delegate void ImportMediaFromLibraryHandler(Vmomi.Datastore datastore, Vmomi.Datacenter datacenter, string targetFolder);

      #endregion

      #region Folder nesting

      /// <summary>
      /// Tells whether the folder folderFullPath ("[ds] a/b") may be moved or copied into the folder
      /// targetPath ("[ds] a/" or "[ds] "). A folder whose name starts with "." is refused, and so is
      /// a target that is the folder itself or lies below it. A refusal is shown to the user.
      /// </summary>
      public static bool ValidateFolderNesting(string targetPath, string folderFullPath) {
         string folderStore;
         string targetStore;
         string[] folder = SplitDatastorePath(folderFullPath, out folderStore);
         string[] target = SplitDatastorePath(targetPath, out targetStore);

         if (folder.Length > 0 && folder[folder.Length - 1].StartsWith(".")) {
            Dialogs.ShowWarning(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveFolderNameWithDotWarning,
                                VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveFolderNameWithDotCaption);
            return false;
         }

         if (folderStore == targetStore && target.Length >= folder.Length) {
            bool below = true;
            for (int i = 0; i < folder.Length && below; i++) {
               below = target[i] == folder[i];
            }
            if (below) {
               Dialogs.ShowWarning(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveNotAllowedSameFolder,
                                   VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveNotAllowedCaption);
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Takes "[ds] a/b/" apart into the datastore name "ds" and the folder names {"a", "b"}. A path
      /// without a datastore name gives "" and the names it holds.
      /// </summary>
      private static string[] SplitDatastorePath(string path, out string datastore) {
         datastore = string.Empty;
         string rest = path ?? string.Empty;
         if (rest.StartsWith("[")) {
            int close = rest.IndexOf(']');
            if (close > 0) {
               datastore = rest.Substring(1, close - 1);
               rest = rest.Substring(close + 1);
            }
         }
         return rest.TrimStart(' ').Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
      }

      #endregion
   }
}
