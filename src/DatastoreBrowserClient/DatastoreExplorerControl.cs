/*
 * Shows a datastore as a folder tree, a list of the chosen folder or of a search result, and the
 * commands on them, and turns each command into file-manager calls or transfer tasks shown in a
 * progress window. The pane is empty until AttachDatastoreBrowser gives it a browser, datastore
 * and shared clipboard; the tree is filled only once the window handle exists, either at that call
 * or in OnLoad. Choosing a folder in the tree raises FolderChanged, which lists it. When any file
 * task ends, the clipboard's event marks every folder read so far as stale and restarts a short
 * timer that reads the chosen folder again. UpdateCommands recomputes which commands are offered
 * whenever the selection, a menu, the clipboard or the folder changes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using VmomiSupport;
using VpxClientCommon.DatastoreBrowserClient.Private;
using VpxClientCommon.Util;

using FileTaskInfo = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.FileTaskInfo;
using ItemType = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.ItemType;
using OperationType = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.OperationType;

namespace VpxClientCommon.DatastoreBrowserClient {
   /// <summary>
   /// The explorer pane of a datastore: its folder tree, the list of the chosen folder (or of a
   /// search), and the commands on them: new folder, rename, move, cut, copy, paste, delete,
   /// upload from and download to this machine, inflate. It hands the commands that belong to the
   /// client program (registering a virtual machine, the media library) to the caller's handlers,
   /// and checks that a folder may be pasted where the user asks.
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

      #region Members

      /// <summary>
      /// Connection every file-manager call and progress window uses; fixed at construction.
      /// </summary>
      private VcService mService;
      /// <summary>
      /// The three client-program handlers below may be null, and UpdateCommands then hides or
      /// disables their commands.
      /// </summary>
      private RegisterSelectedVMHandler mRegisterVM;
      private ExportMediaToLibraryHandler mExportMedia;
      private ImportMediaFromLibraryHandler mImportMedia;
      /// <summary>
      /// Handed to the Move To dialog as its Help handler.
      /// </summary>
      private EventHandler mMoveToHelp;

      /// <summary>
      /// Set by AttachDatastoreBrowser and null before it; mRoot being null is how the code tells
      /// that nothing is attached yet.
      /// </summary>
      private Vmomi.Host.DatastoreBrowser mBrowser;
      private Vmomi.Datastore mDatastore;
      private Vmomi.Datacenter mDatacenter;
      private string mDatastoreName;
      /// <summary>
      /// Shared with other explorers; this pane subscribes to its events on attach and unsubscribes
      /// in Dispose.
      /// </summary>
      private DatastoreBrowserClipboard mClipboard;
      private IDatastoreBrowserAdapter mAdapter;
      private IFolderInfoItemImpl mRoot;
      /// <summary>
      /// Used as a set (each folder maps to itself) of every folder listed so far, so
      /// ForgetContents can mark all of them stale.
      /// </summary>
      private Hashtable mShownFolders = new Hashtable();
      private bool mCanBrowse;
      private bool mCanAlter;
      /// <summary>
      /// Only true when mCanAlter is also true, so delete needs both the file-management and
      /// delete-file privileges.
      /// </summary>
      private bool mCanDelete;
      /// <summary>
      /// Guards RefreshFolder against running inside itself while a reading waits and lets other
      /// events in.
      /// </summary>
      private bool mRefreshing;

      private ToolStrip mToolStrip;
      private SplitContainer mSplit;
      private FolderView mFolderView;
      private SearchControl mSearchControl;
      private FileView mFileView;
      private Label mStatusLabel;
      private Label mPermissionLabel;
      private ContextMenuStrip mFileMenu;
      private ContextMenuStrip mFolderMenu;
      /// <summary>
      /// One-shot 100 ms delay: each tick handler stops it first, so a tick runs a single refresh.
      /// </summary>
      private Timer mRefreshTimer;

      /// <summary>
      /// Kept so UpdateCommands can enable or hide them; the Refresh entries and most folder-menu
      /// entries are not kept and are always enabled.
      /// </summary>
      private ToolStripItem mDownloadButton;
      private ToolStripItem mRegisterButton;
      private ToolStripItem mMoveToButton;
      private ToolStripItem mDeleteButton;
      private ToolStripItem mNewFolderButton;
      private ToolStripItem mUploadButton;
      private ToolStripItem mRegisterItem;
      private ToolStripItem mDownloadItem;
      private ToolStripItem mInflateItem;
      private ToolStripItem mUploadToLibraryItem;
      private ToolStripItem mPublishItem;
      private ToolStripItem mImportItem;
      private ToolStripItem mCutItem;
      private ToolStripItem mCopyItem;
      private ToolStripItem mPasteItem;
      private ToolStripItem mMoveToItem;
      private ToolStripItem mRenameItem;
      private ToolStripItem mDeleteItem;
      private ToolStripItem mNewFolderItem;
      private ToolStripItem mFolderPasteItem;
      private ToolStripItem mFolderDeleteItem;

      #endregion

      #region Constructors

      /// <summary>
      /// An empty pane; AttachDatastoreBrowser gives it its datastore. The handlers may be null:
      /// their commands are then not offered. moveToHelp answers the Move To dialog's Help button.
      /// </summary>
      public DatastoreExplorerControl(VcService service, RegisterSelectedVMHandler registerVM,
                                      ExportMediaToLibraryHandler exportMedia, ImportMediaFromLibraryHandler importMedia,
                                      EventHandler moveToHelp) {
         // The handlers are only stored here; nothing is shown until a datastore is attached.
         mService = service;
         mRegisterVM = registerVM;
         mExportMedia = exportMedia;
         mImportMedia = importMedia;
         mMoveToHelp = moveToHelp;
         InitializeComponent();
      }

      /// <summary>
      /// Both context menus call UpdateCommands as they open, so their items reflect the selection
      /// at that moment and not at the last change.
      /// </summary>
      private void InitializeComponent() {
         mToolStrip = new ToolStrip();
         mSplit = new SplitContainer();
         mFolderView = new FolderView();
         mSearchControl = new SearchControl();
         mFileView = new FileView();
         mStatusLabel = new Label();
         mPermissionLabel = new Label();
         mFileMenu = new ContextMenuStrip();
         mFolderMenu = new ContextMenuStrip();
         mRefreshTimer = new Timer();
         SuspendLayout();

         mToolStrip.GripStyle = ToolStripGripStyle.Hidden;
         mToolStrip.Name = "mToolStrip";
         AddButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Refresh,
                   VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_RefreshFolder, OnRefresh);
         mNewFolderButton = AddButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NewFolder,
                                      VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NewFolderTooltip, OnNewFolder);
         ToolStripDropDownButton upload = new ToolStripDropDownButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFile);
         upload.Name = "mUploadButton";
         upload.ToolTipText = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadTooltip;
         upload.DropDownItems.Add(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFileMenuItem, null, OnUploadFile);
         upload.DropDownItems.Add(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFolderMenuItem, null, OnUploadFolder);
         mToolStrip.Items.Add(upload);
         mUploadButton = upload;
         mDownloadButton = AddButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DownloadFile,
                                     VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DownloadTooltip, OnDownload);
         mRegisterButton = AddButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Register,
                                     VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_RegisterThisVM, OnRegisterVM);
         mMoveToButton = AddButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveTo,
                                   VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveToTooltip, OnMoveTo);
         mDeleteButton = AddButton(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Delete,
                                   VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DelSelectedItem, OnDelete);

         mRegisterItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_RegisterThisVM, OnRegisterVM);
         mDownloadItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemDownload, OnDownload);
         mInflateItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemInflate, OnInflate);
         mFileMenu.Items.Add(new ToolStripSeparator());
         mUploadToLibraryItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemUploadToIL, OnUploadToLibrary);
         mPublishItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemPublishToIL, OnPublishToLibrary);
         mImportItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemUploadFileFromIL, OnImportFromLibrary);
         mFileMenu.Items.Add(new ToolStripSeparator());
         mCutItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemCut, OnCut);
         mCopyItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemCopy, OnCopy);
         mPasteItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemPaste, OnPaste);
         mMoveToItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemMoveTo, OnMoveTo);
         mRenameItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemRename, OnRename);
         mDeleteItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Delete, OnDelete);
         mFileMenu.Items.Add(new ToolStripSeparator());
         AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Refresh, OnRefresh);
         mNewFolderItem = AddItem(mFileMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NewFolder, OnNewFolder);
         mFileMenu.Opening += delegate { UpdateCommands(); };

         AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Refresh, OnRefresh);
         AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NewFolder, OnNewFolder);
         AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFileMenuItem, OnUploadFile);
         AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFolderMenuItem, OnUploadFolder);
         mFolderPasteItem = AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemPaste, OnPaste);
         AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MenuItemDownload, OnDownloadFolder);
         mFolderDeleteItem = AddItem(mFolderMenu, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Delete, OnDeleteFolder);
         mFolderMenu.Opening += delegate { UpdateCommands(); };

         mFolderView.Dock = DockStyle.Fill;
         mFolderView.Name = "mFolderView";
         mFolderView.SetContextMenu(mFolderMenu);
         mFolderView.FolderChanged += new EventHandler(OnFolderChanged);
         mFolderView.KeyDelete += new EventHandler(OnDeleteFolder);
         mPermissionLabel.Dock = DockStyle.Fill;
         mPermissionLabel.Name = "mPermissionLabel";
         mPermissionLabel.Visible = false;
         mSearchControl.Dock = DockStyle.Top;
         mSearchControl.Name = "mSearchControl";
         mSearchControl.StartSearch += new EventHandler(OnStartSearch);
         mFileView.Dock = DockStyle.Fill;
         mFileView.Name = "mFileView";
         mFileView.SetContextMenu(mFileMenu);
         mFileView.SelectionChanged += delegate { UpdateCommands(); };
         mFileView.MouseDblClick += new EventHandler(OnOpenItem);
         mFileView.KeyEnter += new EventHandler(OnOpenItem);
         mFileView.KeyDelete += new EventHandler(OnDelete);
         mFileView.List.OnRenameCompleted += new FileReport.RenameCompleted(OnRenameCompleted);

         mSplit.Dock = DockStyle.Fill;
         mSplit.FixedPanel = FixedPanel.Panel1;
         mSplit.Name = "mSplit";
         mSplit.Size = new Size(640, 375);
         mSplit.SplitterDistance = 180;
         mSplit.Panel1.Controls.Add(mFolderView);
         mSplit.Panel1.Controls.Add(mPermissionLabel);
         mSplit.Panel2.Controls.Add(mFileView);
         mSplit.Panel2.Controls.Add(mSearchControl);

         mStatusLabel.Dock = DockStyle.Bottom;
         mStatusLabel.Height = 20;
         mStatusLabel.Name = "mStatusLabel";
         mStatusLabel.TextAlign = ContentAlignment.MiddleLeft;

         mRefreshTimer.Interval = 100;
         mRefreshTimer.Tick += new EventHandler(OnRefreshTimer);

         Controls.Add(mSplit);
         Controls.Add(mStatusLabel);
         Controls.Add(mToolStrip);
         Name = "DatastoreExplorerControl";
         Size = new Size(640, 420);
         ResumeLayout(false);
         PerformLayout();
      }

      /// <summary>
      /// Returns the button so the caller can keep it for UpdateCommands.
      /// </summary>
      private ToolStripItem AddButton(string text, string toolTip, EventHandler handler) {
         ToolStripButton button = new ToolStripButton(text, null, handler);
         button.ToolTipText = toolTip;
         mToolStrip.Items.Add(button);
         return button;
      }

      /// <summary>
      /// ToolStripItemCollection.Add(text, image, onClick) returns the item it creates, which the
      /// caller may keep.
      /// </summary>
      private static ToolStripItem AddItem(ContextMenuStrip menu, string text, EventHandler handler) {
         return menu.Items.Add(text, null, handler);
      }

      /// <summary>
      /// The clipboard outlives this pane, so its handlers are removed; a new delegate of the same
      /// target and method equals the one added, so the removal matches.
      /// </summary>
      protected override void Dispose(bool disposing) {
         if (disposing) {
            mRefreshTimer.Dispose();
            if (mClipboard != null) {
               mClipboard.OnAnyFileTaskCompletion -= new DatastoreBrowserClipboard.FileTaskCompleteHandler(OnFileTaskCompleted);
               mClipboard.OnClipboardContentsChanged -= new DatastoreBrowserClipboard.ClipboardContentsHandler(UpdateCommands);
            }
            if (mAdapter != null) {
               // Stops any browser tasks the adapter still runs before the pane goes away.
               mAdapter.StopRunningTasks();
            }
         }
         base.Dispose(disposing);
      }

      #endregion

      #region Attaching a datastore

      /// <summary>
      /// Shows the datastore that browser searches (its name dsName, in its datacenter), with the
      /// clipboard shared by all explorers. Without the browse privilege only a notice is shown;
      /// without file management the commands that change files are not offered.
      /// </summary>
      public void AttachDatastoreBrowser(Vmomi.Host.DatastoreBrowser browser, string dsName, Vmomi.Datastore datastore,
                                         DatastoreBrowserClipboard clipboard) {
         mBrowser = browser;
         mDatastoreName = dsName;
         mDatastore = datastore;
         // The datacenter goes with every datastore path passed to the file-manager calls and
         // transfers.
         mDatacenter = mService.Inventory.DatacenterFor[datastore];
         mClipboard = clipboard;
         // From here on, any file task that ends (from any explorer sharing this clipboard)
         // refreshes this pane, and clipboard changes update Paste.
         mClipboard.OnAnyFileTaskCompletion += new DatastoreBrowserClipboard.FileTaskCompleteHandler(OnFileTaskCompleted);
         mClipboard.OnClipboardContentsChanged += new DatastoreBrowserClipboard.ClipboardContentsHandler(UpdateCommands);

         // The same object is used through its init interface to attach the browser and then as
         // the adapter for listing and searching.
         IDatastoreBrowserAdapterInit init = new IDatastoreBrowserAdapterImpl(mService);
         init.Attach(browser, null);
         mAdapter = (IDatastoreBrowserAdapter)init;
         // The root shows as "/" but its path is the datastore root, e.g. "[store1]" for dsName
         // "store1".
         mRoot = new IFolderInfoItemImpl("/", RootPath);
         mRoot.Browser = mAdapter;
         // The root's subfolders name it by its plain path; they find their parent under it.
         mAdapter.AddFolderToTable(RootPath, mRoot);
         // Recorded as shown so ForgetContents also marks the root stale.
         mShownFolders[mRoot] = mRoot;
         mFolderView.RootFolder = mRoot;
         mFileView.SetListItems(datastore, mDatacenter, mService);

         // Browse decides whether anything is listed at all; the two others only decide which
         // commands UpdateCommands offers.
         mCanBrowse = Helper.CheckPrivilegeOnEntity(datastore, PrivilegeIds.Datastore.Browse);
         mCanAlter = Helper.CheckPrivilegeOnEntity(datastore, PrivilegeIds.Datastore.FileManagement);
         mCanDelete = mCanAlter && Helper.CheckPrivilegeOnEntity(datastore, PrivilegeIds.Datastore.DeleteFile);
         mPermissionLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_PermissionError + ": " +
                                 VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_PermissionNotification +
                                 VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_PermissionsToBrowse;
         // Without browse the notice takes the tree's place in the left panel and search is
         // disabled.
         mPermissionLabel.Visible = !mCanBrowse;
         mFolderView.Visible = mCanBrowse;
         mSearchControl.Enabled = mCanBrowse;
         // Attached after the pane has a window: fill now, because OnLoad has already run;
         // otherwise OnLoad fills it.
         if (IsHandleCreated) {
            Populate();
         }
         UpdateCommands();
      }

      /// <summary>
      /// Covers the case where the datastore was attached before the pane was shown.
      /// </summary>
      protected override void OnLoad(EventArgs e) {
         base.OnLoad(e);
         if (mRoot != null) {
            Populate();
         }
      }

      /// <summary>
      /// Fills the tree from the root once the pane has a window; an inaccessible datastore
      /// shows nothing.
      /// </summary>
      private void Populate() {
         // Asks the server for the summary each time; a null summary or a datastore not accessible
         // leaves the tree empty instead of failing.
         Vmomi.Datastore.Summary summary = mDatastore.GetSummary();
         if (mCanBrowse && summary != null && summary.Accessible) {
            mFolderView.PopulateRootFolder(true);
         }
      }

      /// <summary>"[ds]": the datastore's root as the server names it.</summary>
      private string RootPath {
         // The plain "[ds]" form without a trailing space, which Join, Paste and
         // SplitDatastorePath recognise by its closing bracket.
         get { return "[" + mDatastoreName + "]"; }
      }

      /// <summary>The folder chosen in the tree (the root when none is).</summary>
      private IFolderInfoItem CurrentFolder {
         // With nothing selected in the tree, commands act on the datastore root.
         get { return mFolderView.GetSelectedFolder() ?? mRoot; }
      }

      /// <summary>A folder's datastore path: "[ds]" for the root, "[ds] a/b" below it.</summary>
      private string PathOf(IFolderInfoItem folder) {
         // The root is compared by reference, so only the root object made at attach gets the bare
         // "[ds]" form.
         return folder == mRoot ? RootPath : folder.FullPath;
      }

      /// <summary>"[ds]" and "x" give "[ds] x"; "[ds] a" and "x" give "[ds] a/x".</summary>
      private static string Join(string folder, string name) {
         // A trailing "]" means the root, whose path has no folder part, so the name follows a
         // space instead of a slash.
         return folder.EndsWith("]") ? folder + " " + name : folder + "/" + name;
      }

      #endregion

      #region Listing and searching

      /// <summary>
      /// The tree raises this with the chosen folder as sender; anything else, such as no
      /// selection, clears the list and the status line.
      /// </summary>
      private void OnFolderChanged(object sender, EventArgs e) {
         IFolderInfoItem folder = sender as IFolderInfoItem;
         if (folder == null) {
            mFileView.Clear();
            mStatusLabel.Text = string.Empty;
         } else {
            ShowFolder(folder);
         }
         UpdateCommands();
      }

      /// <summary>Lists the folder's subfolders, then its files.</summary>
      private void ShowFolder(IFolderInfoItem folder) {
         // Noting the folder here is what makes a later refresh reach it.
         mShownFolders[folder] = folder;
         // Subfolders come first so they head the list above the files.
         ArrayList items = new ArrayList(folder.GetSubfolders());
         items.AddRange(folder.GetFiles());
         mFileView.Populate(items);
         mStatusLabel.Text = PathOf(folder);
      }

      /// <summary>
      /// Searches the chosen folder and every folder below it for the kind of file the search
      /// control names, matching the name pattern typed there (none: every name).
      /// </summary>
      private void OnStartSearch(object sender, EventArgs e) {
         // The search control raises this with its search spec as the sender.
         FileSearchSpec spec = sender as FileSearchSpec;
         try {
            Cursor = Cursors.WaitCursor;
            mStatusLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchingDatastore;
            // The last argument asks for a recursive search, so the chosen folder and all below it
            // are searched; the pattern is trimmed first.
            ICollection found = mAdapter.SearchFiles(PathOf(CurrentFolder), spec.GetQuery(), mSearchControl.GetSearchPattern().Trim(), true);
            mFileView.Populate(found);
            // For example, 0 hits shows the no-files text, and 3 hits shows the results text
            // followed by ": 3".
            mStatusLabel.Text = found.Count == 0 ? VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NoFilesFound
               : VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchResults + ": " + found.Count;
         } catch (Exception ex) {
            mStatusLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchingDatastoreFailed;
            Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_SearchDatastore);
         } finally {
            // Restored in finally so a failed search does not leave the wait cursor.
            Cursor = Cursors.Default;
         }
      }

      /// <summary>Opening a folder in the list chooses it in the tree.</summary>
      private void OnOpenItem(object sender, EventArgs e) {
         // Only folders open; a file selection does nothing. Selecting in the tree raises
         // FolderChanged, which lists the folder.
         IFolderInfoItem folder = mFileView.GetSelection() as IFolderInfoItem;
         if (folder != null) {
            mFolderView.SetSelectedFolder(folder);
         }
      }

      private void OnRefresh(object sender, EventArgs e) {
         RefreshFolder();
      }

      /// <summary>
      /// Reads the chosen folder again, in the tree and the list. The other folders read so far
      /// are read again when they are next shown. Asked while a reading is under way (its wait
      /// lets other events in), it reads again once that one is done.
      /// </summary>
      internal void RefreshFolder() {
         // Nothing to read before attach or without the browse privilege.
         if (mRoot == null || !mCanBrowse) {
            return;
         }
         // A reading is under way: the timer brings this call back about 100 ms later instead of
         // nesting a second reading inside the first.
         if (mRefreshing) {
            mRefreshTimer.Start();
            return;
         }
         mRefreshing = true;
         try {
            IFolderInfoItem folder = CurrentFolder;
            // Marks cached contents stale first so the tree and the list read the server again
            // instead of showing the old cache.
            ForgetContents();
            mFolderView.RepopulateFolder(folder);
            ShowFolder(folder);
         } catch (Exception ex) {
            Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_Refresh);
         } finally {
            // Cleared in finally so a failed reading does not block every later refresh.
            mRefreshing = false;
         }
         UpdateCommands();
      }

      /// <summary>Every folder shown so far is to be read again when next shown.</summary>
      private void ForgetContents() {
         // Includes the root, which is in the set from attach onward.
         foreach (IFolderInfoItem folder in mShownFolders.Keys) {
            folder.RefreshCache();
         }
      }

      /// <summary>
      /// A file task ended: the folders shown so far are out of date, and the chosen one is read
      /// again once the current call is over.
      /// </summary>
      private void OnFileTaskCompleted(FileTaskInfo info) {
         // Stop then Start restarts the 100 ms wait, so tasks ending close together lead to one
         // refresh after the last of them.
         ForgetContents();
         mRefreshTimer.Stop();
         mRefreshTimer.Start();
      }

      private void OnRefreshTimer(object sender, EventArgs e) {
         // Stopped first so each tick refreshes once; RefreshFolder may start it again if a
         // reading is still running.
         mRefreshTimer.Stop();
         RefreshFolder();
      }

      #endregion

      #region Commands

      /// <summary>Offers each command only where it applies to the selection.</summary>
      private void UpdateCommands() {
         // single is set only when exactly one item is selected, and file only when that item is a
         // file, so both are null for multiple or folder selections.
         ICollection items = mFileView.GetSelections();
         IStorageItemInfo single = items.Count == 1 ? mFileView.GetSelection() as IStorageItemInfo : null;
         Vmomi.Host.DatastoreBrowser.FileInfo file = single is IFileInfoItem ? ((IFileInfoItem)single).FileInfo : null;
         bool attached = mRoot != null && mCanBrowse;
         bool any = attached && items.Count > 0;
         // Both a virtual machine's configuration file and a template's count as registrable.
         bool vm = file is Vmomi.Host.DatastoreBrowser.VmConfigInfo || file is Vmomi.Host.DatastoreBrowser.TemplateVmConfigInfo;
         // By short-circuit the clipboard is only asked once attached, as mClipboard is still null
         // before AttachDatastoreBrowser.
         bool canPaste = attached && mCanAlter && mClipboard.ClipboardCanPaste(mService);

         mDownloadButton.Enabled = mDownloadItem.Enabled = any;
         mRegisterButton.Enabled = mRegisterItem.Enabled = attached && vm && mRegisterVM != null;
         // A null handler hides Register rather than only disabling it; the library commands below
         // follow the same rule.
         mRegisterButton.Visible = mRegisterItem.Visible = mRegisterVM != null;
         mMoveToButton.Enabled = mMoveToItem.Enabled = any && mCanAlter;
         mDeleteButton.Enabled = mDeleteItem.Enabled = any && mCanDelete;
         mNewFolderButton.Enabled = mNewFolderItem.Enabled = attached && mCanAlter;
         mUploadButton.Enabled = attached && mCanAlter;
         mInflateItem.Enabled = attached && mCanAlter && IsThin(file);
         mUploadToLibraryItem.Enabled = mPublishItem.Enabled = attached && file != null && mExportMedia != null;
         mUploadToLibraryItem.Visible = mPublishItem.Visible = mExportMedia != null;
         // Import only needs a target folder, so it does not depend on the selection.
         mImportItem.Enabled = mImportItem.Visible = attached && mImportMedia != null;
         mCutItem.Enabled = any && mCanAlter;
         mCopyItem.Enabled = any;
         mRenameItem.Enabled = single != null && mCanAlter;
         mPasteItem.Enabled = mFolderPasteItem.Enabled = canPaste;
         // The root can never be deleted; with no folder selected the item is enabled, and
         // OnDeleteFolder then does nothing.
         mFolderDeleteItem.Enabled = attached && mCanDelete && mFolderView.GetSelectedFolder() != mRoot;
      }

      /// <summary>A disk whose capacity is larger than the bytes it holds.</summary>
      private static bool IsThin(Vmomi.Host.DatastoreBrowser.FileInfo file) {
         Vmomi.Host.DatastoreBrowser.VmDiskInfo disk = file as Vmomi.Host.DatastoreBrowser.VmDiskInfo;
         // Capacity is in KB and the file size in bytes: capacity 2048 KB is 2,097,152 bytes, so a
         // file size of 1,000,000 counts as thin. Either value missing gives false.
         return disk != null && disk.CapacityKb.HasValue && disk.FileSize.HasValue && disk.CapacityKb.Value * 1024 > disk.FileSize.Value;
      }

      /// <summary>
      /// Folders are folders, a VmDiskInfo file is a disk, and any other file is a plain file.
      /// </summary>
      private static ItemType TypeOf(IStorageItemInfo item) {
         if (item is IFolderInfoItem) {
            return ItemType.Folder;
         }
         IFileInfoItem file = item as IFileInfoItem;
         return file != null && file.FileInfo is Vmomi.Host.DatastoreBrowser.VmDiskInfo ? ItemType.Disk : ItemType.File;
      }

      private delegate void Command();

      /// <summary>Runs a command; what fails is shown to the user.</summary>
      private static void Run(Command command) {
         // Event handlers run their commands through this so an exception shows an error dialog
         // instead of leaving the handler.
         try {
            command();
         } catch (Exception ex) {
            Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DatastoreBrowserVar);
         }
      }

      private void OnNewFolder(object sender, EventArgs e) {
         Run(NewFolder);
      }

      /// <summary>
      /// Asks for a name (a new one is offered) and makes the folder in the chosen folder. An
      /// empty name is refused.
      /// </summary>
      internal void NewFolder() {
         // The dialog starts with a folder name the list reports as not in use.
         using (GetFolderName dialog = new GetFolderName(mFileView.GetUniqueFolderName())) {
            if (dialog.ShowDialog(FindForm()) != DialogResult.OK) {
               return;
            }
            // Names are trimmed, so a name of only spaces counts as empty.
            string name = dialog.FolderName.Trim();
            if (name.Length == 0) {
               Dialogs.ShowError(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_NameError,
                                 VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_NewFolder);
               return;
            }
            // The chosen folder is re-read only when the call reports the folder was made.
            if (FileManagerCommands.CreateFolder(mService, mDatacenter, Join(PathOf(CurrentFolder), name), false)) {
               RefreshFolder();
            }
         }
      }

      private void OnRename(object sender, EventArgs e) {
         // Only starts editing the name in the list; the move itself happens in OnRenameCompleted
         // once the edit ends.
         Run(mFileView.RenameSelectedItem);
      }

      /// <summary>The name edited in the list: the item is moved to its new name.</summary>
      private void OnRenameCompleted(Vmomi.Datacenter sourceDatacenter, string sourcePath, Vmomi.Datacenter destDatacenter,
                                     string destinationPath, ItemType fType) {
         // A rename is done as a move from the old path to the new one, tagged as a rename and
         // tied to the shared clipboard.
         FileManagerCommands.MoveItem(mService, sourceDatacenter, sourcePath, destDatacenter, destinationPath, false,
                                      fType, OperationType.Rename, mClipboard);
      }

      private void OnMoveTo(object sender, EventArgs e) {
         Run(MoveTo);
      }

      /// <summary>Moves the selected items to the folder chosen in the Move To dialog.</summary>
      internal void MoveTo() {
         // Nothing selected means no dialog.
         ICollection items = mFileView.GetSelections();
         if (items.Count == 0) {
            return;
         }
         using (MoveToDlg dialog = new MoveToDlg(mService, mMoveToHelp, items)) {
            if (dialog.ShowDialog(FindForm()) != DialogResult.OK) {
               return;
            }
            // Every folder is checked before any task starts, so a single refusal cancels the
            // whole move.
            string target = dialog.DestinationFolder;
            foreach (IStorageItemInfo item in items) {
               if (item is IFolderInfoItem && !ValidateFolderNesting(target, item.FullPath)) {
                  return;
               }
            }
            ArrayList tasks = new ArrayList();
            foreach (IStorageItemInfo item in items) {
               // The destination path is the target folder plus the item name, e.g. "[ds] a/" and
               // "b" give "[ds] a/b"; the destination datacenter comes from the dialog.
               tasks.Add(FileManagerCommands.MoveItem(mService, mDatacenter, item.FullPath, dialog.DestinationDC, target + item.Name,
                                                      false, TypeOf(item), OperationType.Move, mClipboard));
            }
            // The window follows the tasks just started; the count is shown in its operation text.
            new FileTransferProgressBar(mService.UpdatesManager, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarTitle,
                                        string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarOperation, tasks.Count),
                                        string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarDest, target),
                                        tasks, mClipboard).Show();
         }
      }

      private void OnCut(object sender, EventArgs e) {
         Run(delegate { Clip(OperationType.Cut); });
      }

      private void OnCopy(object sender, EventArgs e) {
         Run(delegate { Clip(OperationType.Copy); });
      }

      /// <summary>Puts the selected items on the clipboard, in place of what it held.</summary>
      internal void Clip(OperationType operation) {
         // Emptied first, so the clipboard holds only this selection, all with the same cut or
         // copy operation.
         mClipboard.FlushClipboard();
         foreach (IStorageItemInfo item in mFileView.GetSelections()) {
            mClipboard.AddItemToClipboard(DatastoreBrowserClipboard.CopyType.HeadItem, item, mDatacenter, operation);
         }
         // Called directly so Paste is offered at once.
         UpdateCommands();
      }

      private void OnPaste(object sender, EventArgs e) {
         Run(Paste);
      }

      /// <summary>Moves (after Cut) or copies (after Copy) the clipboard's items into the chosen folder.</summary>
      internal void Paste() {
         // The folder gets a trailing separator so names can be appended: "[ds]" becomes "[ds] "
         // and "[ds] a" becomes "[ds] a/".
         string folder = PathOf(CurrentFolder);
         mClipboard.PasteToDatastore(folder.EndsWith("]") ? folder + " " : folder + "/", mDatacenter);
         UpdateCommands();
      }

      private void OnDelete(object sender, EventArgs e) {
         Run(delegate { Delete(mFileView.GetSelections()); });
      }

      private void OnDeleteFolder(object sender, EventArgs e) {
         // The root is never deleted from the tree.
         IFolderInfoItem folder = mFolderView.GetSelectedFolder();
         if (folder != null && folder != mRoot) {
            Run(delegate { Delete(new object[] { folder }); });
         }
      }

      /// <summary>
      /// Deletes the items once the user confirms. A folder deleted from the tree gives its place
      /// to its parent.
      /// </summary>
      internal void Delete(ICollection items) {
         // Checked again here because callers outside the menus can reach this method.
         if (items.Count == 0 || !mCanDelete) {
            return;
         }
         // ICollection has no indexer, so the first item is taken by a loop that stops at once.
         IStorageItemInfo first = null;
         foreach (IStorageItemInfo item in items) {
            first = item;
            break;
         }
         // The single-file question is used only for one file; one folder or several items get the
         // general question.
         string question = items.Count == 1 && first is IFileInfoItem
            ? VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DeleteThisFile
            : VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DeleteSelectedItems;
         if (Dialogs.ShowYesNoQs(FindForm(), question, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ConfirmDelete) != DialogResult.Yes) {
            return;
         }
         ArrayList tasks = new ArrayList();
         foreach (IStorageItemInfo item in items) {
            // A folder selected in the tree is replaced there by its parent before its delete task
            // starts, so the tree moves off it.
            if (item == mFolderView.GetSelectedFolder()) {
               mFolderView.SetSelectedFolder(((IFolderInfoItem)item).GetParentFolder());
            }
            tasks.Add(FileManagerCommands.DeleteItem(mService, mDatacenter, item.FullPath, TypeOf(item), OperationType.Delete, mClipboard));
         }
         // The window follows the delete tasks just started.
         new FileTransferProgressBar(mService.UpdatesManager, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DeleteProgressBarTitle,
                                     VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DeleteProgressBarOperation,
                                     string.Empty, tasks, mClipboard).Show();
      }

      private void OnUploadFile(object sender, EventArgs e) {
         using (OpenFileDialog dialog = new OpenFileDialog()) {
            dialog.Multiselect = true;
            dialog.Title = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFile;
            if (dialog.ShowDialog(FindForm()) == DialogResult.OK) {
               // The dialog allows several files, and all of them go into one upload.
               Run(delegate { Upload(dialog.FileNames, false); });
            }
         }
      }

      private void OnUploadFolder(object sender, EventArgs e) {
         using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
            dialog.Description = VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_UploadFolder;
            if (dialog.ShowDialog(FindForm()) == DialogResult.OK) {
               Run(delegate { Upload(new string[] { dialog.SelectedPath }, true); });
            }
         }
      }

      /// <summary>
      /// Uploads files (or folders, with all they hold) of this machine into the chosen folder,
      /// under the progress window.
      /// </summary>
      internal void Upload(string[] localPaths, bool folders) {
         // Every local path goes into the folder chosen when the command is run.
         string target = PathOf(CurrentFolder);
         ArrayList infos = new ArrayList();
         foreach (string local in localPaths) {
            // A trailing separator is trimmed first, so "C:\iso\" gives the name "iso" rather than
            // an empty one.
            string name = Path.GetFileName(local.TrimEnd(Path.DirectorySeparatorChar));
            // The local path is the source and the datastore path the destination, e.g. "[ds]
            // a/iso" under "[ds] a".
            infos.Add(new FileTaskInfo(local, null, Join(target, name), mDatacenter,
                                       folders ? ItemType.Folder : ItemType.File, OperationType.Upload));
         }
         new FileTransferProgressBar(mService, null, null, null, OperationType.Upload, infos, mDatastore, mClipboard, mBrowser).Show();
      }

      private void OnDownload(object sender, EventArgs e) {
         AskAndDownload(mFileView.GetSelections());
      }

      private void OnDownloadFolder(object sender, EventArgs e) {
         // Acts on the chosen folder, which may be the root.
         AskAndDownload(new object[] { CurrentFolder });
      }

      /// <summary>
      /// Nothing to download asks for no target folder.
      /// </summary>
      private void AskAndDownload(ICollection items) {
         if (items.Count == 0) {
            return;
         }
         using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
            dialog.Description = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DownloadTooltip;
            if (dialog.ShowDialog(FindForm()) == DialogResult.OK) {
               Run(delegate { Download(items, dialog.SelectedPath); });
            }
         }
      }

      /// <summary>
      /// Downloads the items (folders with all they hold, disks with their extents) into a folder
      /// of this machine, under the progress window.
      /// </summary>
      internal void Download(ICollection items, string localFolder) {
         ArrayList infos = new ArrayList();
         foreach (IStorageItemInfo item in items) {
            // The root's name is "/", so it is saved locally under the datastore's name and read
            // from "[ds]".
            string name = item == mRoot ? mDatastoreName : item.Name;
            FileTaskInfo info = new FileTaskInfo(item == mRoot ? RootPath : item.FullPath, mDatacenter, Path.Combine(localFolder, name), null,
                                                 TypeOf(item), OperationType.Download);
            infos.Add(info);
            // A disk is searched for by name in its own folder, without recursion, with the
            // extents query, and its extent files are added so they are downloaded with it.
            if (info.FileType == ItemType.Disk) {
               Vmomi.Host.DatastoreBrowser.QueryArray query = new Vmomi.Host.DatastoreBrowser.QueryArray();
               query.Append(RecursiveFolderOperations.ExtentsQuery());
               foreach (IFileInfoItem disk in mAdapter.SearchFiles(item.Path, query, item.Name, false)) {
                  RecursiveFolderOperations.AddExtents(disk.FileInfo, info, infos);
               }
            }
         }
         new FileTransferProgressBar(mService, null, null, null, OperationType.Download, infos, mDatastore, mClipboard, mBrowser).Show();
      }

      private void OnInflate(object sender, EventArgs e) {
         Run(Inflate);
      }

      /// <summary>Brings the selected thin disk to its full size, under the progress window.</summary>
      internal void Inflate() {
         // Expects a single selected disk, which is when the Inflate item is enabled.
         IStorageItemInfo disk = mFileView.GetSelection() as IStorageItemInfo;
         ArrayList infos = new ArrayList();
         infos.Add(new FileTaskInfo(disk.FullPath, mDatacenter, null, null, ItemType.Disk, OperationType.Inflate));
         new FileTransferProgressBar(mService, null, null, null, OperationType.Inflate, infos, mDatastore, mClipboard, mBrowser).Show();
      }

      private void OnRegisterVM(object sender, EventArgs e) {
         // The selected file's datastore path goes to the client program's handler.
         IStorageItemInfo item = mFileView.GetSelection() as IStorageItemInfo;
         if (item != null && mRegisterVM != null) {
            Run(delegate { mRegisterVM(mDatastore, mDatacenter, item.FullPath); });
         }
      }

      private void OnUploadToLibrary(object sender, EventArgs e) {
         ExportToLibrary(ExportMediaMode.Upload);
      }

      private void OnPublishToLibrary(object sender, EventArgs e) {
         ExportToLibrary(ExportMediaMode.Publish);
      }

      /// <summary>
      /// The mode decides whether the library receives an upload or a publish of the file.
      /// </summary>
      private void ExportToLibrary(ExportMediaMode mode) {
         IStorageItemInfo item = mFileView.GetSelection() as IStorageItemInfo;
         if (item != null && mExportMedia != null) {
            Run(delegate { mExportMedia(mode, mDatastore, mDatacenter, item.FullPath); });
         }
      }

      private void OnImportFromLibrary(object sender, EventArgs e) {
         if (mImportMedia != null) {
            // The library file goes into the chosen folder, or into the root when none is chosen.
            Run(delegate { mImportMedia(mDatastore, mDatacenter, PathOf(CurrentFolder)); });
         }
      }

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
         // Both paths are reduced to a datastore name and a list of folder names before comparing.
         string[] folder = SplitDatastorePath(folderFullPath, out folderStore);
         string[] target = SplitDatastorePath(targetPath, out targetStore);

         // Only the folder's own last name is checked, not the names of its parents.
         if (folder.Length > 0 && folder[folder.Length - 1].StartsWith(".")) {
            Dialogs.ShowWarning(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveFolderNameWithDotWarning,
                                VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveFolderNameWithDotCaption);
            return false;
         }

         // Refused when the target lies at or below the folder: "[ds] a/b" into "[ds] a/b/c/"
         // matches on "a" and "b" and is refused, while "[ds] a/" has fewer names and is allowed.
         if (folderStore == targetStore && target.Length >= folder.Length) {
            bool below = true;
            for (int i = 0; i < folder.Length && below; i++) {
               // Names compare with ==, so case matters; "b" against "bc" ends the match and
               // allows the move.
               below = target[i] == folder[i];
            }
            if (below) {
               Dialogs.ShowWarning(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveNotAllowedSameFolder,
                                   VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveNotAllowedCaption);
               return false;
            }
         }
         // A target on another datastore always passes this check.
         return true;
      }

      /// <summary>
      /// Takes "[ds] a/b/" apart into the datastore name "ds" and the folder names {"a", "b"}. A path
      /// without a datastore name gives "" and the names it holds.
      /// </summary>
      private static string[] SplitDatastorePath(string path, out string datastore) {
         // A null path is treated as empty and gives "" and no names.
         datastore = string.Empty;
         string rest = path ?? string.Empty;
         if (rest.StartsWith("[")) {
            int close = rest.IndexOf(']');
            // Without a closing bracket the whole path is kept as folder names; "[]" gives an
            // empty datastore name.
            if (close > 0) {
               datastore = rest.Substring(1, close - 1);
               rest = rest.Substring(close + 1);
            }
         }
         // For "[ds] a/b/" the rest is " a/b/"; trimming the space and dropping empty pieces gives
         // {"a", "b"}, and "[ds] " gives none.
         return rest.TrimStart(' ').Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
      }

      #endregion
   }
}
