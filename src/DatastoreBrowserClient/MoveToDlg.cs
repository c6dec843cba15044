/*
 * Dialog in which the user picks a datastore, and a folder inside it, as the place to move files
 * to. On load it shows a flat datastore list when the inventory is a single host, and otherwise an
 * inventory tree filtered to storage. Either selection feeds PopulateRHS, which checks browse and
 * file-management privileges, creates a browser adapter and roots the folder tree at that
 * datastore. PopulateRHS disables Move, and a later folder change re-enables it only when both
 * privileges are held. Move builds DestinationFolder from the selected folder, and both Move and
 * Cancel stop tasks on every adapter created so far before closing.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Util;
using VpxClientCommon.DatastoreBrowserClient.Private;

namespace VpxClientCommon.DatastoreBrowserClient
{
   /// <summary>
   /// Summary description for MoveToDlg.
   /// </summary>
   public class MoveToDlg : System.Windows.Forms.Form
   {
      private ICollection mSelectedFiles = null;
      /// <summary>
      /// Results of the latest privilege checks in PopulateRHS; mFolderViewTree_FolderChanged needs
      /// both to be true before it enables Move.
      /// </summary>
      private bool  mBrowsePermission;
      private bool  mWritePermission;

      VmomiSupport.Service _service;
      /// <summary>
      /// Called by mHelpButton_Click with this dialog as sender.
      /// </summary>
      EventHandler _helpCallback = null;

      /// <summary>
      /// Destination folder where a file will be moved.
      /// </summary>
      public String DestinationFolder {
         get {
            // Null until Move is clicked. For a subfolder it is the folder's FullPath plus "/".
            // For the root folder it is the FullPath with its last character cut, e.g. "[ds] /"
            // becomes "[ds] ".
            return mDestination;
         }
      }
      String mDestination = null;

      /// <summary>
      /// Datacenter of target structure.
      /// </summary>
      public Vmomi.Datacenter DestinationDC {
         get {
            // Set only when the selected datastore granted browse permission; otherwise it keeps
            // the earlier value or null.
            return mDestinationDC;
         }
      }
      Vmomi.Datacenter mDestinationDC = null;

      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Label mMoveToExplanation;
      private System.Windows.Forms.Panel mDatastoreBrowsePanel;
      private System.Windows.Forms.Label mDestinationFolder;
      private System.Windows.Forms.Label mDatastoresLabel;
      private System.Windows.Forms.Button mCancelButton;
      private System.Windows.Forms.Button mMoveButton;
      private System.Windows.Forms.Button mHelpButton;
      private FolderView mFolderViewTree;
      private System.Windows.Forms.Panel mButtonsPanel;
      private System.Windows.Forms.SplitContainer splitContainer1;
      private System.Windows.Forms.Label mBrowsePermissionLabel;
      private DatastoreView mDatastoreView;
      private NavView mNavViewCopy;

      /// <summary>
      /// Holds every adapter PopulateRHS created, one per datastore selection that had browse
      /// permission, so StopOutstandingTasks can reach all of them on close.
      /// </summary>
      private System.Collections.ArrayList mDBrowserAdapters = new System.Collections.ArrayList();

      /// <summary>
      /// These are needed to support code generation
      /// </summary>
      public MoveToDlg()
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();
      }

      public MoveToDlg( VmomiSupport.Service service,
                        EventHandler helpCallback, 
                        ICollection files)
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();

         _service = service;
         _helpCallback = helpCallback;
         VpxClientCommon.Util.FormDefaults.SetFormDefaults(this);

         // Assigned after InitializeComponent, so it replaces the VMandHosts style that the
         // designer code sets.
         mNavViewCopy.TreeStyle = TreeStyles.Datastores;

         mSelectedFiles = files;

      }

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad (e);
         if (_service.Inventory.IsSingleHost)
         {
            // In single-host mode the inventory root's managed object is cast to ComputeResource;
            // a root of any other type throws here.
            Vmomi.ComputeResource cr = (Vmomi.ComputeResource)_service.Inventory.Root.ManagedObject;
            Vmomi.HostSystem hs = _service.Inventory.HostFor[cr];
            mDatastoreView.Visible = true;

            // Columns 1, 3, 5, 6 and 7 are hidden before AddItems fills the list.
            mDatastoreView.List.HideColumn(1, true);
            mDatastoreView.List.HideColumn(3, true);
            mDatastoreView.List.HideColumn(5, true);
            mDatastoreView.List.HideColumn(6, true);
            mDatastoreView.List.HideColumn(7, true);           
            mDatastoreView.List.AddItems();
            mDatastoreView.List.SuppressContextMenu(true);
            // Single selection lets List_ItemSelectionChanged use SelectedItems[0] as the one
            // chosen datastore.
            mDatastoreView.List.MultiSelect = false;
            mDatastoreView.List.BorderStyle = BorderStyle.Fixed3D;

            mDatastoreView.List.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(List_ItemSelectionChanged);
            mDatastoreView.Padding = new Padding(0);
            // In this mode the list replaces the tree, so only List_ItemSelectionChanged drives
            // PopulateRHS.
            mNavViewCopy.Visible = false;
         }
         else
         {
            // Multi-host case: the tree, limited by the designer's StorageOnly filter, drives
            // PopulateRHS through mNavViewCopy_SelectionChanged.
            mNavViewCopy.AddInventory(_service.Inventory);
         }
      }

      private void mMoveButton_Click(object sender, System.EventArgs e)
      {
         IFolderInfoItem folderInfoItem = mFolderViewTree.GetSelectedFolder();

         VpxDebug.Assert(folderInfoItem != null, "The destination folder is null!"); 

         if (folderInfoItem.Name == "/")
         {
            mDestination = folderInfoItem.FullPath.Substring(0, folderInfoItem.FullPath.Length - 1);
         }
         else
         {
            mDestination = folderInfoItem.FullPath + "/";
         }
         // Adapter tasks are stopped before closing so that browsing started in the dialog does
         // not keep running after it returns.
         StopOutstandingTasks();

         this.DialogResult = DialogResult.OK;
         this.Close();
      }

      private void mCancelButton_Click(object sender, System.EventArgs e)
      {
         StopOutstandingTasks();

         this.DialogResult = DialogResult.Cancel;
         this.Close();
      }

      private void mHelpButton_Click(object sender, System.EventArgs e)
      {
        _helpCallback(this, e);
      }

      private void List_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
      {
         // ItemSelectionChanged also fires on deselection; the count check skips the case where
         // nothing is left selected.
         if (mDatastoreView.List.SelectedItems.Count > 0)
         {
            ListViewItem item = mDatastoreView.List.SelectedItems[0];
            VpxDebug.Assert(item != null && item.Tag != null, "The selected item is null"); 

            VirtualInfrastructure.ManagedObject mo = 
                    ((EvteTo.CustomControls.ItemInfo)item.Tag).Tag as VirtualInfrastructure.ManagedObject;
            PopulateRHS(mo, item.Text);
         }
      }

      void mNavViewCopy_SelectionChanged(VimNavView sender)
      {
         VirtualInfrastructure.ManagedObject mo = mNavViewCopy.SelectedObject;
         // The selected node's text becomes the datastore name in the folder tree's bracketed root
         // label.
         PopulateRHS(mo, sender.SelectedNode.Text);
      }

      private void PopulateRHS(VirtualInfrastructure.ManagedObject mo, string datastoreName)
      {
         // Anything that is not a datastore, including null, leaves the folder tree and the Move
         // button as they were.
         if (mo != null && mo is Vmomi.Datastore)
         {
            // Move stays disabled until the folder tree raises FolderChanged.
            mMoveButton.Enabled = false;
            mFolderViewTree.Enabled = true;

            Vmomi.Datastore datastore = (Vmomi.Datastore)mo;
            Vmomi.Datacenter datacenter = GetDatacenter(datastore);

            mBrowsePermission = CheckDatastorePermission(datastore, VmomiSupport.PrivilegeIds.Datastore.Browse);
            mWritePermission = CheckDatastorePermission(datastore, VmomiSupport.PrivilegeIds.Datastore.FileManagement);
            // Without browse permission only the label text changes: no adapter is created and
            // mDestinationDC is not updated.
            if (mBrowsePermission)
            {
               mBrowsePermissionLabel.Visible = false;

               Vmomi.Host.DatastoreBrowser browser = datastore.GetBrowser();
               IDatastoreBrowserAdapterInit datastoreBrowserAdapter = new IDatastoreBrowserAdapterImpl(_service);
               datastoreBrowserAdapter.Attach(browser, null);

               IDatastoreBrowserAdapter dsBrowser = datastoreBrowserAdapter as IDatastoreBrowserAdapter;
               // Recorded so StopOutstandingTasks can stop it later; each new datastore selection
               // adds another adapter.
               mDBrowserAdapters.Add(dsBrowser);
               
               // A datastore named ds1, for example, gives the root label "[ds1]".
               string displayName = string.Format("[{0}]", datastoreName);
           
               VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItemImpl fiiRoot = 
                  new VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItemImpl("/", displayName);
               fiiRoot.Browser = dsBrowser;

               mFolderViewTree.RootFolder = fiiRoot;
               mFolderViewTree.PopulateRootFolder(true);
          
               mDestinationDC = datacenter;
            }
            else
            {
               mBrowsePermissionLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_PermissionError;
            }

            // The hint is shown, but the folder tree still loads; Move then stays disabled because
            // FolderChanged also requires mWritePermission.
            if (!mWritePermission)
            {
               DialogBox.ShowHintDialog(
                  MessageBoxIcon.None,
                  MessageBoxButtons.OK,
                  MessageBoxDefaultButton.Button1,
                  VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_PermissionsToAlter,
                  VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_PermissionNotification,
                  "DatastoreBrowserClient.DatastoreExplorerControl.PermissionsToAlter",
                  DialogResult.OK
               );
            }
         }
      }

      private void StopOutstandingTasks()
      {
         foreach (IDatastoreBrowserAdapter dbrowser in mDBrowserAdapters)
         {
            dbrowser.StopRunningTasks();
         }
      }

      private Vmomi.Datacenter GetDatacenter(Vmomi.Datastore datastore)
      {
         VpxDebug.Assert(null != datastore);

         Vmomi.Datacenter dc = null;
         // A null datastore skips the inventory lookup and returns null.
         if (datastore != null)
         {
            dc = _service.Inventory.DatacenterFor[datastore];
         }

         return dc;
      }

      /// <summary>
      /// Returns false for a null datastore; otherwise the answer comes from
      /// Helper.CheckPrivilegeOnEntity.
      /// </summary>
      public bool CheckDatastorePermission(Vmomi.Datastore datastore, VmomiSupport.PrivilegeId privilegeId)
      {
         bool bHasPermission = false;

         if (datastore != null)
         {
            bHasPermission = VpxClientCommon.Util.Helper.CheckPrivilegeOnEntity(datastore, privilegeId);
         }

         return bHasPermission;
      }   

      private void mFolderViewTree_FolderChanged(object sender, System.EventArgs e)
      {
         // Recomputed on each folder change from the flags stored by the latest PopulateRHS call.
         mMoveButton.Enabled = (mBrowsePermission && mWritePermission);
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if( components != null )
               components.Dispose();
         }
         base.Dispose( disposing );
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MoveToDlg));
         this.mMoveToExplanation = new System.Windows.Forms.Label();
         this.mDatastoreBrowsePanel = new System.Windows.Forms.Panel();
         this.mDatastoresLabel = new System.Windows.Forms.Label();
         this.mDestinationFolder = new System.Windows.Forms.Label();
         this.mCancelButton = new System.Windows.Forms.Button();
         this.mMoveButton = new System.Windows.Forms.Button();
         this.mHelpButton = new System.Windows.Forms.Button();
         this.mButtonsPanel = new System.Windows.Forms.Panel();
         this.splitContainer1 = new System.Windows.Forms.SplitContainer();
         this.mDatastoreView = new VpxClientCommon.DatastoreView();
         this.mNavViewCopy = new VpxClientCommon.NavView();
         this.mBrowsePermissionLabel = new System.Windows.Forms.Label();
         this.mFolderViewTree = new VpxClientCommon.DatastoreBrowserClient.FolderView();
         this.mDatastoreBrowsePanel.SuspendLayout();
         this.mButtonsPanel.SuspendLayout();
         this.splitContainer1.Panel1.SuspendLayout();
         this.splitContainer1.Panel2.SuspendLayout();
         this.splitContainer1.SuspendLayout();
         this.SuspendLayout();
         // 
         // mMoveToExplanation
         // 
         resources.ApplyResources(this.mMoveToExplanation, "mMoveToExplanation");
         this.mMoveToExplanation.Name = "mMoveToExplanation";
         // 
         // mDatastoreBrowsePanel
         // 
         this.mDatastoreBrowsePanel.Controls.Add(this.mMoveToExplanation);
         resources.ApplyResources(this.mDatastoreBrowsePanel, "mDatastoreBrowsePanel");
         this.mDatastoreBrowsePanel.Name = "mDatastoreBrowsePanel";
         // 
         // mDatastoresLabel
         // 
         resources.ApplyResources(this.mDatastoresLabel, "mDatastoresLabel");
         this.mDatastoresLabel.MinimumSize = new System.Drawing.Size(80, 0);
         this.mDatastoresLabel.Name = "mDatastoresLabel";
         // 
         // mDestinationFolder
         // 
         resources.ApplyResources(this.mDestinationFolder, "mDestinationFolder");
         this.mDestinationFolder.Name = "mDestinationFolder";
         // 
         // mCancelButton
         // 
         resources.ApplyResources(this.mCancelButton, "mCancelButton");
         this.mCancelButton.Name = "mCancelButton";
         this.mCancelButton.UseVisualStyleBackColor = true;
         this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
         // 
         // mMoveButton
         // 
         resources.ApplyResources(this.mMoveButton, "mMoveButton");
         this.mMoveButton.Name = "mMoveButton";
         this.mMoveButton.UseVisualStyleBackColor = true;
         this.mMoveButton.Click += new System.EventHandler(this.mMoveButton_Click);
         // 
         // mHelpButton
         // 
         resources.ApplyResources(this.mHelpButton, "mHelpButton");
         this.mHelpButton.Name = "mHelpButton";
         this.mHelpButton.UseVisualStyleBackColor = true;
         this.mHelpButton.Click += new System.EventHandler(this.mHelpButton_Click);
         // 
         // mButtonsPanel
         // 
         this.mButtonsPanel.Controls.Add(this.mHelpButton);
         this.mButtonsPanel.Controls.Add(this.mMoveButton);
         this.mButtonsPanel.Controls.Add(this.mCancelButton);
         resources.ApplyResources(this.mButtonsPanel, "mButtonsPanel");
         this.mButtonsPanel.Name = "mButtonsPanel";
         // 
         // splitContainer1
         // 
         resources.ApplyResources(this.splitContainer1, "splitContainer1");
         this.splitContainer1.Name = "splitContainer1";
         // 
         // splitContainer1.Panel1
         // 
         this.splitContainer1.Panel1.Controls.Add(this.mDatastoreView);
         this.splitContainer1.Panel1.Controls.Add(this.mNavViewCopy);
         this.splitContainer1.Panel1.Controls.Add(this.mDatastoresLabel);
         // 
         // splitContainer1.Panel2
         // 
         this.splitContainer1.Panel2.Controls.Add(this.mBrowsePermissionLabel);
         this.splitContainer1.Panel2.Controls.Add(this.mDestinationFolder);
         this.splitContainer1.Panel2.Controls.Add(this.mFolderViewTree);
         // 
         // mDatastoreView
         // 
         this.mDatastoreView.Active = false;
         resources.ApplyResources(this.mDatastoreView, "mDatastoreView");
         this.mDatastoreView.AutoArrangeButtons = true;
         this.mDatastoreView.AutoResizeVertical = false;
         this.mDatastoreView.BackColor = System.Drawing.Color.White;
         this.mDatastoreView.BorderColor = System.Drawing.SystemColors.ControlDark;
         this.mDatastoreView.BottomSeparator = false;
         this.mDatastoreView.ButtonsStartPosition = new System.Drawing.Point(4, 6);
         this.mDatastoreView.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.ShowTextOnRightSideOfIcon;
         this.mDatastoreView.CanHideToolbar = true;
         this.mDatastoreView.CanShowButtonsTextOptions = true;
         this.mDatastoreView.ControlIndex = 0;
         this.mDatastoreView.DockPaddingExtend = 6;
         this.mDatastoreView.GapBetweenButtons = 4;
         this.mDatastoreView.HasBorder = false;
         this.mDatastoreView.InsertControl = false;
         this.mDatastoreView.LeftSeparator = false;
         this.mDatastoreView.Name = "mDatastoreView";
         this.mDatastoreView.RightSeparator = false;
         this.mDatastoreView.Serializable = false;
         this.mDatastoreView.SlidingBtnText = "";
         this.mDatastoreView.StyleEx = 0;
         this.mDatastoreView.TabStyleButtons = false;
         this.mDatastoreView.ToolbarProp = "";
         this.mDatastoreView.TopSeparator = false;
         this.mDatastoreView.ViewID = EvteTo.CustomControls.ViewID.VIEW_EXTENSION_0;
         this.mDatastoreView.ViewType = EvteTo.CustomControls.ViewType.List;
         // 
         // mNavViewCopy
         // 
         this.mNavViewCopy.Active = false;
         resources.ApplyResources(this.mNavViewCopy, "mNavViewCopy");
         this.mNavViewCopy.AutoArrangeButtons = false;
         this.mNavViewCopy.BackColor = System.Drawing.SystemColors.Control;
         this.mNavViewCopy.Behavior = VirtualInfrastructure.Utils.Options.Default;
         this.mNavViewCopy.BorderColor = System.Drawing.SystemColors.ControlDark;
         this.mNavViewCopy.BottomSeparator = false;
         this.mNavViewCopy.ButtonsStartPosition = new System.Drawing.Point(4, 6);
         this.mNavViewCopy.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.ShowTextOnRightSideOfIcon;
         this.mNavViewCopy.CanHideToolbar = true;
         this.mNavViewCopy.CanShowButtonsTextOptions = true;
         this.mNavViewCopy.CanShowVMs = true;
         this.mNavViewCopy.ControlIndex = 0;
         this.mNavViewCopy.DockPaddingExtend = 6;
         this.mNavViewCopy.GapBetweenButtons = 4;
         this.mNavViewCopy.HasBorder = false;
         this.mNavViewCopy.InsertControl = false;
         this.mNavViewCopy.LeftSeparator = false;
         this.mNavViewCopy.Name = "mNavViewCopy";
         this.mNavViewCopy.RightSeparator = false;
         this.mNavViewCopy.SelectedObject = null;
         this.mNavViewCopy.SelectionOnlyMode = true;
         this.mNavViewCopy.Serializable = false;
         this.mNavViewCopy.ShowDomainSelector = false;
         this.mNavViewCopy.SlidingBtnText = "";
         this.mNavViewCopy.StyleEx = 0;
         this.mNavViewCopy.TabStyleButtons = false;
         this.mNavViewCopy.ToolbarProp = "";
         this.mNavViewCopy.TopSeparator = false;
         this.mNavViewCopy.TreeFilter = VpxClientCommon.TreeFilters.StorageOnly;
         this.mNavViewCopy.TreeStyle = VpxClientCommon.TreeStyles.VMandHosts;
         this.mNavViewCopy.ViewID = EvteTo.CustomControls.ViewID.VIEW_EXTENSION_0;
         this.mNavViewCopy.ViewType = EvteTo.CustomControls.ViewType.Tile;
         this.mNavViewCopy.SelectionChanged += new VpxClientCommon.SelectionChangedEventHandler(mNavViewCopy_SelectionChanged);
         // 
         // mBrowsePermissionLabel
         // 
         resources.ApplyResources(this.mBrowsePermissionLabel, "mBrowsePermissionLabel");
         this.mBrowsePermissionLabel.BackColor = System.Drawing.Color.White;
         this.mBrowsePermissionLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
         this.mBrowsePermissionLabel.Name = "mBrowsePermissionLabel";
         // 
         // mFolderViewTree
         // 
         resources.ApplyResources(this.mFolderViewTree, "mFolderViewTree");
         this.mFolderViewTree.MinimumSize = new System.Drawing.Size(130, 0);
         this.mFolderViewTree.Name = "mFolderViewTree";
         this.mFolderViewTree.RootFolder = null;
         this.mFolderViewTree.FolderChanged += new System.EventHandler(this.mFolderViewTree_FolderChanged);
         // 
         // MoveToDlg
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.splitContainer1);
         this.Controls.Add(this.mButtonsPanel);
         this.Controls.Add(this.mDatastoreBrowsePanel);
         this.Name = "MoveToDlg";
         this.mDatastoreBrowsePanel.ResumeLayout(false);
         this.mButtonsPanel.ResumeLayout(false);
         this.splitContainer1.Panel1.ResumeLayout(false);
         this.splitContainer1.Panel1.PerformLayout();
         this.splitContainer1.Panel2.ResumeLayout(false);
         this.splitContainer1.Panel2.PerformLayout();
         this.splitContainer1.ResumeLayout(false);
         this.ResumeLayout(false);

      }
      #endregion
   }
}
