using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Windows.Forms.Design;

using EvteTo.CustomControls;
using VmomiSupport;
using VpxClientCommon;
using VpxClientCommon.Util;
using Vmomi;

using Path = System.IO.Path;

namespace VpxClientCommon.DatastoreBrowserClient
{
    // File list view; an inline rename raises an event that leads to a
    // "Move" API call
    public class FileReport : ListViewEx
    {
        #region Member Variables
        // Paramters for building the tree
        private Datastore mDatastore;
        /// <summary>
        /// Used for the file management privilege check before a rename.
        /// </summary>
        public Datastore Datastore
        {
            get { return mDatastore; }
            set { mDatastore = value; }
        }

        private Datacenter mDatacenter;
        /// <summary>
        /// Used as both source and destination datacenter when a rename is raised.
        /// </summary>
        public Datacenter Datacenter
        {
            get { return mDatacenter; }
            set { mDatacenter = value; }
        }

        public ColumnHeaderEx NameColumn;

        private Service mService;
        public Service Service
        {
            get { return mService; }
            set { mService = value; }
        }

        /// <summary>
        /// Raised after a rename passes its checks; handlers are expected to start the move.
        /// </summary>
        public delegate void RenameCompleted(Datacenter sourceDatacenter, string sourcePath, Datacenter destDatacenter, string destinationPath, DatastoreBrowserClipboard.ItemType fType);

        public event RenameCompleted OnRenameCompleted;
        #endregion

        #region Component Designer generated code
        private System.ComponentModel.Container components = new System.ComponentModel.Container();
        private void InitializeComponent()
        {
        }
        #endregion

        #region Constructor/Destructor
        public FileReport()
        { }
        #endregion

        #region Dispose
        /// <summary>
        ///	Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the service reference is dropped; the datastore and datacenter stay set.
            if (disposing)
            {
                mService = null;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        ~FileReport()
        {
        }

        #region Context Menu
        // This is used for an item in the listview
        public override void DoContextMenu(ListViewItem item, Point pt)
        {
            // Both menus show at the cursor, not at the given point, so keyboard and mouse opening
            // land in the same place.
            this.ContextMenuStrip.Show(this, this.PointToClient(Cursor.Position));
        }

        // No item was selected
        public override void DoDefaultContextMenu(Point pt)
        {
            this.ContextMenuStrip.Show(this, this.PointToClient(Cursor.Position));
        }
        #endregion
        #region Rename/Edit Routines
        // We are just going to call BeginEdit on the first item in the collection of selected items
        public void RenameSelectedItem()
        {
            // Currently only one item can be renamed at a time
            int i = SelectedIndices[0];
            // Editing needs the name column visible; if it is hidden the call does nothing. An
            // empty selection makes the index lookup throw.
            if (!ColumnHidden(DefaultInlineEditColumnIndex))
            {
                CreateTextBox(Items[i], DefaultInlineEditColumnIndex);
            }
        }

        // Checks permission, disk items and file manager support before a rename
        private Boolean SendWarnings(Private.IStorageItemInfo itemInfo)
        {
            // No permission to manage files, return
            if (mDatastore != null && !Util.Helper.CheckPrivilegeOnEntity(mDatastore, PrivilegeIds.Datastore.FileManagement))
            {
                DialogBox.ShowError(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_NoPermissionRename, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_PermissionError);
                return false;
            }

            // Virtual disks are not renamed here
            if (itemInfo is VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem 
                && ((VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem)itemInfo).FileInfo is Vmomi.Host.DatastoreBrowser.VmDiskInfo)
            {
                DialogBox.ShowHintDialog(MessageBoxIcon.None, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1,
                                        VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DiskWarning, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DiskWarningCaption,
                                        "DatastoreBrowserClient.DatastoreBrowserForm.DiskWarning", DialogResult.OK);
                return false;
            }

            // See whether we can use the file manager
            if (mService.ServiceInstanceContent.FileManager == null)
            {
                DialogBox.ShowError(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DatastoreSupportMessage, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DatastoreSupportCaption);
                return false;
            }
            return true;
        }


        // This gets fired when an item needs to be renamed
        public override bool OnEndEdit(ListViewItem item, string text, object tag)
        {
            // Returning false turns edit mode off.
            bool res = true;  // Returning false turns edit mode off
            text = text.Trim();  // Since trim is available for strings, we can call it directly
            // The name is trimmed first, so a name of only spaces is refused too.
            if (text == "")
            {
                // various messages specific to rename displayed from here
                DoDisplayMessage(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_NameError);
                EscapeEdit = true;  // Escape out of current edit box
                return false;
            }
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // Get the item that is to be renamed.  Its stored in the tag
                Private.IStorageItemInfo itemInfo = ((ItemInfo)item.Tag).Tag as Private.IStorageItemInfo;
                VpxDebug.Assert(itemInfo != null, "The storage item attached to this item is missing.");

                // Create a new device path for the item being renamed
                int lastPos = itemInfo.FullPath.LastIndexOf(itemInfo.Name);
                string destinationPath = itemInfo.FullPath.Substring(0, lastPos) + text;
                if (itemInfo is Private.IFolderInfoItem) // Directory
                {
                    // Folders keep the trailing slash so the destination names a directory.
                    destinationPath += "/";  // directory ends with '/'
                }

                VpxDebug.Assert(mDatacenter != null, "The datacenter for the file view is null");
                // Checks run after the path is built but before the text changes, so a refused
                // rename leaves the old name shown.
                if (!SendWarnings(itemInfo))
                {
                    Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                    return false;
                }
                // The list shows the new name before the move runs; a failed move is reported
                // through the task error handler, not here.
                item.Text = text;
                // Fire off the event
                Datacenter sourceDatacenter = mDatacenter;
                string sourcepath = itemInfo.FullPath;
                Datacenter destinationDatacenter = mDatacenter;
                string destPath = destinationPath;
                // Same type order as the move helpers: disk first, then folder, else file.
                DatastoreBrowserClipboard.ItemType type = DatastoreBrowserClipboard.ItemType.File;
                if (itemInfo is Private.IFileInfoItem  // Disk
                    && ((Private.IFileInfoItem)itemInfo).FileInfo as Vmomi.Host.DatastoreBrowser.VmDiskInfo != null)
                {
                    type = DatastoreBrowserClipboard.ItemType.Disk;
                }
                else
                if (itemInfo is Private.IFolderInfoItem)// Directory
                {
                    type = DatastoreBrowserClipboard.ItemType.Folder;
                }
                if (OnRenameCompleted != null)
                    OnRenameCompleted(sourceDatacenter, sourcepath, destinationDatacenter, destPath, type);
            }
            catch (Exception e)
            {
                DoDisplayMessage(e.Message);
                EscapeEdit = true;  // Escape out of current edit box
            }
            Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            return res;  // Leave edit mode on
        }
        #endregion

    }
}
