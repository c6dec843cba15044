/*
 * Expands folder selections into flat lists of per-file transfer tasks for datastore upload and
 * download, and supplies a search panel that hands out a file-type query. For upload, one local
 * folder is walked depth-first: each destination folder is created on the datastore before its
 * contents are visited, and every local file is appended to the caller's ArrayList. For download,
 * each selected folder is searched on the datastore, local directories are created for the
 * subfolders found, and files plus disk extents are appended to that same list. Both paths stop at
 * the first failure and return false, and any entries added so far stay in the list. The search
 * control fills its dropdown on load and raises StartSearch with the chosen FileSearchSpec as
 * sender.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using static Vmomi.Host.DatastoreBrowser;

using VpxClientCommon.DatastoreBrowserClient.Private;
using VpxClientCommon.Util;
using static VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard;
using VirtualInfrastructure;

using VmomiSupport;

namespace VpxClientCommon.DatastoreBrowserClient {
   internal class RecursiveFolderOperations {
      
      /// <summary>
      /// Only a list holding exactly one folder entry is expanded; any other list returns true
      /// unchanged. New file entries are appended after the folder entry, which stays at index 0.
      /// </summary>
      public static bool CreateUploadEnvironment(VcService service, ArrayList filetaskInfoArray, Vmomi.Datastore datastore) {
         if (filetaskInfoArray.Count == 1 && filetaskInfoArray[0] is FileTaskInfo && ((FileTaskInfo)filetaskInfoArray[0]).FileType == ItemType.Folder) {
            FileTaskInfo folderInfo = filetaskInfoArray[0] as FileTaskInfo;
            return ProcessLocalFolders(service, folderInfo, filetaskInfoArray);
         }
         return true;
      }

      /// <summary>
      /// Creates the destination folder, then recurses into each subfolder before adding this
      /// folder's own files, so files from deeper folders land in the list first. New entries carry
      /// a null source datacenter. The first failed folder creation ends the whole walk with false.
      /// </summary>
      private static bool ProcessLocalFolders(VcService service, FileTaskInfo folderInfo, ArrayList filetaskInfoArray) {
         if (!FileManagerCommands.CreateFolder(service, folderInfo.DestinationDatacenter, folderInfo.DestinationPath, true)) {
            return false;
         }
         foreach (string path in Directory.GetDirectories(folderInfo.SourcePath)) {
            // Strips a trailing backslash so that GetFileName yields the folder's own name, e.g.
            // "C:\a\b\" gives "b" instead of an empty string.
            string newPath = path.TrimEnd('\\');
            // Destination paths are joined with forward slashes, e.g. "dst" plus folder "b" gives
            // "dst/b".
            String pwd = folderInfo.DestinationPath + "/" + Path.GetFileName(newPath);
            
            FileTaskInfo fInfo = new FileTaskInfo(path, null, pwd, folderInfo.DestinationDatacenter, ItemType.Folder, folderInfo.OpType);
            if (!ProcessLocalFolders(service, fInfo, filetaskInfoArray)) {
               return false;
            } 
         }

         foreach (string file in Directory.GetFiles(folderInfo.SourcePath)) {
            string pwd = folderInfo.DestinationPath + "/" + Path.GetFileName(file);
            FileTaskInfo fInfo = new FileTaskInfo(file, null, pwd, folderInfo.DestinationDatacenter, ItemType.File, folderInfo.OpType);
            filetaskInfoArray.Add(fInfo);
         }
      
      return true;
      }

      /// <summary>
      /// Folders are gathered into a separate list first because RetriveSubitems appends to
      /// filetaskInfoArray, and changing an ArrayList while a foreach runs over it throws
      /// InvalidOperationException. Only the folders originally selected are searched; nested
      /// folders come back from each folder's own subfolder search.
      /// </summary>
      public static bool CreateDownloadEnvironment(ArrayList filetaskInfoArray, Vmomi.Host.DatastoreBrowser browser, VcService service) {
         ArrayList processList = new ArrayList();
 
         //find the folders in the list
         foreach (FileTaskInfo fInfo in filetaskInfoArray) {
            if (fInfo.FileType == ItemType.Folder) {
               processList.Add(fInfo);
            }
         } 

         //retrieve files from the folders
         foreach (FileTaskInfo fInfo in processList) {
            if (!RetriveSubitems(fInfo, browser, filetaskInfoArray, service)) {
               return false;
            }
         }
      
         return true;
      }

      /// <summary>
      /// Creates the local target directory, then runs a subfolder search on the datastore and
      /// blocks until the task finishes. Any exception is shown in a dialog and turns into false.
      /// </summary>
      private static bool RetriveSubitems(FileTaskInfo folderInfo, Vmomi.Host.DatastoreBrowser browser, ArrayList filetaskInfoArray, VcService service) {
         try {
            if (!Directory.Exists(folderInfo.DestinationPath)) {
               Directory.CreateDirectory(folderInfo.DestinationPath);
            }

            SearchSpec searchSpec = SearchSpec.NewInstance();
            searchSpec.SortFoldersFirst = true;

            QueryArray queryArr = new Vmomi.Host.DatastoreBrowser.QueryArray();
            queryArr.Append(new FolderQuery());
            // The disk query asks for extents, so disk results arrive with the file list
            // AddExtents needs.
            queryArr.Append(ExtentsQuery());
            queryArr.Append(new Query());
            searchSpec.Query = queryArr;
            searchSpec.Details = Vmomi.Host.DatastoreBrowser.FileInfo.Details.NewInstance();
            // Requesting file types makes results arrive as typed entries, which
            // ProcessSearchResults checks against FolderInfo and VmDiskInfo.
            searchSpec.Details.FileType = true;

            Vmomi.Task task = browser.SearchSubFolders(folderInfo.SourcePath, searchSpec);
            TaskMonitor tMon = TaskMonitor.Watch(task, TaskMonitor.Options.WaitForCompletion);

            // When the result is not a SearchResultsArray nothing is added and the method still
            // returns true.
            SearchResultsArray results = tMon.TaskInfo.Result as SearchResultsArray;
            if (results != null) {
               foreach (SearchResults sresults in results) {
                  ProcessSearchResults(sresults, filetaskInfoArray, folderInfo);
               }
            }

         } catch (Exception e) {
            Dialogs.ShowException(e);
            return false;
         }
         return true;
      }

      /// <summary>
      /// Maps every datastore entry to a local path under the folder's destination, creating local
      /// directories for folders and adding a download task for each file and disk extent.
      /// </summary>
      private static bool ProcessSearchResults(SearchResults results, ArrayList filetaskInfoArray, FileTaskInfo fInfo) {
         try {
            // An empty folder's result carries no file list.
            if (results.File == null) {
               return true;
            }
            foreach (Vmomi.Host.DatastoreBrowser.FileInfo fileInf in results.File) {
               String path = results.FolderPath;
               if (!path.EndsWith("/")) {
                  path += "/";
               }
               String sPath = path + fileInf.Path;
               String MyFolder = Path.GetFileName(fInfo.DestinationPath);
               // Locates the folder's name in the datastore path and keeps everything after it.
               // Example: destination "C:\dl\vm1" and datastore path "ds/vm1/sub/a.vmdk" give
               // "/sub/a.vmdk", which becomes "C:\dl\vm1\sub\a.vmdk".
               int index = sPath.LastIndexOf(MyFolder + "/") + MyFolder.Length;
               String dPath = sPath.Substring(index).Replace('/', Path.DirectorySeparatorChar);
               dPath = fInfo.DestinationPath + dPath;

               // Entries whose mapped path resolves outside the destination folder, for example
               // through "..", are skipped.
               if (!IsWithinFolder(fInfo.DestinationPath, dPath)) {
                  continue;
               }

               if (fileInf is FolderInfo) {
                  if (!Directory.Exists(dPath)) {
                     Directory.CreateDirectory(dPath);
                  }
               } else {
                  // File tasks take their source datacenter from the folder entry rather than
                  // leaving it null, as the upload path does.
                  FileTaskInfo fi = new FileTaskInfo(sPath, fInfo.SourceDatacenter, dPath, fInfo.DestinationDatacenter, ItemType.File, fInfo.OpType);
                  filetaskInfoArray.Add(fi);
                  AddExtents(fileInf, fi, filetaskInfoArray);
               }
            }
         } catch (Exception e) {
            Dialogs.ShowException(e);
            return false;
         }
         return true;
      }

      /// <summary>A disk query that asks for the files holding each disk's data.</summary>
      public static VmDiskQuery ExtentsQuery() {
         VmDiskQuery query = new VmDiskQuery();
         query.Details_ = VmDiskQuery.Details.NewInstance();
         query.Details_.DiskExtents = true;
         return query;
      }

      /// <summary>
      /// For a disk found with its extents, adds the download of each extent other than the
      /// descriptor itself, saved under its own name beside the descriptor.
      /// </summary>
      public static void AddExtents(Vmomi.Host.DatastoreBrowser.FileInfo file, FileTaskInfo descriptor, ArrayList filetaskInfoArray) {
         VmDiskInfo disk = file as VmDiskInfo;
         if (disk == null || disk.DiskExtents == null) {
            return;
         }
         foreach (string extent in disk.DiskExtents) {
            // The descriptor was already added as a task, so it is skipped here; the test is an
            // exact string match.
            if (extent != descriptor.SourcePath) {
               string local = Path.Combine(Path.GetDirectoryName(descriptor.DestinationPath), DatastorePathHelper.StripPath(extent).Trim());
               filetaskInfoArray.Add(new FileTaskInfo(extent, descriptor.SourceDatacenter, local, descriptor.DestinationDatacenter, ItemType.File, descriptor.OpType));
            }
         }
      }

      /// <summary>
      /// Appending a separator to the root stops "C:\dl\vm10\a" from matching "C:\dl\vm1". Both
      /// paths are fully resolved first, so "C:\dl\vm1\..\x" becomes "C:\dl\x" and fails. The
      /// comparison ignores case.
      /// </summary>
      private static bool IsWithinFolder(string folder, string path) {
         string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
         string full = Path.GetFullPath(path);
         return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
      }
   }

   /// <summary>
   /// Lets the user choose a file type and a name pattern; the host reads both through
   /// GetFileSearchSpec and GetSearchPattern.
   /// </summary>
   internal class SearchControl : System.Windows.Forms.UserControl {
      /// <summary>
      /// Raised with the selected FileSearchSpec as sender, not this control, and with
      /// EventArgs.Empty.
      /// </summary>
      public event EventHandler StartSearch;
      private Button mButtonStart;
      
      #region Designer Members

      private System.Windows.Forms.Label staticLabelSearchWhat;
      private System.Windows.Forms.ComboBox mComboBoxFileTypes;
      private System.Windows.Forms.Label staticLabelFileName;
      private System.Windows.Forms.TextBox mTextBoxFileName;
      private System.Windows.Forms.Button mButtonStop;
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;

      #endregion Designer Members

      public SearchControl() {
         InitializeComponent();
      }

      protected override void Dispose( bool disposing ) {
         if( disposing && components != null ) {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      ~SearchControl() {
      }

      #region Designer Code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VpxClientCommon.DatastoreBrowserClient.SearchControl));
        this.staticLabelSearchWhat = new System.Windows.Forms.Label();
        this.mComboBoxFileTypes = new System.Windows.Forms.ComboBox();
        this.staticLabelFileName = new System.Windows.Forms.Label();
        this.mTextBoxFileName = new System.Windows.Forms.TextBox();
        this.mButtonStart = new System.Windows.Forms.Button();
        this.mButtonStop = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // staticLabelSearchWhat
        // 
        resources.ApplyResources(this.staticLabelSearchWhat, "staticLabelSearchWhat");
        this.staticLabelSearchWhat.Name = "staticLabelSearchWhat";
        // 
        // mComboBoxFileTypes
        // 
        resources.ApplyResources(this.mComboBoxFileTypes, "mComboBoxFileTypes");
        this.mComboBoxFileTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.mComboBoxFileTypes.Name = "mComboBoxFileTypes";
        this.mComboBoxFileTypes.SelectedIndexChanged += new System.EventHandler(this.mComboBoxFileTypes_SelectedIndexChanged);
        // 
        // staticLabelFileName
        // 
        resources.ApplyResources(this.staticLabelFileName, "staticLabelFileName");
        this.staticLabelFileName.Name = "staticLabelFileName";
        // 
        // mTextBoxFileName
        // 
        resources.ApplyResources(this.mTextBoxFileName, "mTextBoxFileName");
        this.mTextBoxFileName.Name = "mTextBoxFileName";
        this.mTextBoxFileName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.mTextBoxFileName_KeyPress);
        // 
        // mButtonStart
        // 
        resources.ApplyResources(this.mButtonStart, "mButtonStart");
        this.mButtonStart.Name = "mButtonStart";
        this.mButtonStart.Click += new System.EventHandler(this.mButtonStart_Click);
        // 
        // mButtonStop
        // 
        resources.ApplyResources(this.mButtonStop, "mButtonStop");
        this.mButtonStop.Name = "mButtonStop";
        this.mButtonStop.Click += new System.EventHandler(this.mButtonStop_Click);
        // 
        // SearchControl
        // 
        this.Controls.Add(this.mButtonStop);
        this.Controls.Add(this.mButtonStart);
        this.Controls.Add(this.mTextBoxFileName);
        this.Controls.Add(this.staticLabelFileName);
        this.Controls.Add(this.mComboBoxFileTypes);
        this.Controls.Add(this.staticLabelSearchWhat);
        resources.ApplyResources(this, "$this");
        this.Name = "SearchControl";
        this.ResumeLayout(false);
        this.PerformLayout();

         }
      #endregion

      /// <summary>
      /// The dropdown is filled when the control loads rather than in the constructor.
      /// </summary>
      protected override void OnLoad(EventArgs e) {
         base.OnLoad(e);

         mComboBoxFileTypes_Populate();
      }

      #region Event Handlers
      private void mButtonStart_Click(object sender, EventArgs e) {
         StartSearchAction();
      }

      /// <summary>
      /// Does nothing when no handler is attached or no item is selected. The handler runs
      /// synchronously with Start disabled, and the finally re-enables the button even if the
      /// handler throws.
      /// </summary>
      private void StartSearchAction() {
         if (StartSearch != null) {
            Object query = mComboBoxFileTypes_GetSelectedQuery();
            if (query != null) {
               try {
                  mButtonStart.Enabled = false;
                  StartSearch(query, EventArgs.Empty);
               } finally {
                  mButtonStart.Enabled = true;
               }
            }
         }
      }

      private void mButtonStop_Click(object sender, EventArgs e) {
      }
      #endregion

      /// <summary>
      /// Returns the text box contents; an empty string is returned only when the text box is null.
      /// </summary>
      public string GetSearchPattern() {
         if (mTextBoxFileName != null) {
            return mTextBoxFileName.Text;
         }
         return string.Empty;
      }


      #region File Types dropdown
      private void AddSearchSpec(FileSearchSpec spec) {
         mComboBoxFileTypes.Items.Add(spec);
      }

      /// <summary>
      /// Adds nine entries in fixed order, each with its own QueryArray; the first combines the
      /// folder query and the plain query so it matches both files and folders. Selecting index 0
      /// means a query is available as soon as the control has loaded.
      /// </summary>
      private void mComboBoxFileTypes_Populate() {
         Vmomi.Host.DatastoreBrowser.QueryArray queryArr;

         queryArr = new QueryArray();
         queryArr.Append(new FolderQuery());
         queryArr.Append(new Query());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_FilesAndFolders));

         queryArr = new QueryArray();
         queryArr.Append(new VmConfigQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_VirtualMachines));

         queryArr = new QueryArray();
         queryArr.Append(new TemplateVmConfigQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_Templates));

         queryArr = new QueryArray();
         // request the capacity back which is needed for vmdk
         VmDiskQuery query = new VmDiskQuery();
         query.Details_ = VmDiskQuery.Details.NewInstance();
         // The capacity returned here is what IFileInfoItemImpl.ProvisionedSize converts to bytes.
         query.Details_.CapacityKb = true;
         queryArr.Append(query);
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_VirtualHardDisks));

         queryArr = new QueryArray();
         queryArr.Append(new FloppyImageQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_FloppyImages));

         queryArr = new QueryArray();
         queryArr.Append(new IsoImageQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_ISOImages));

         queryArr = new QueryArray();
         queryArr.Append(new VmLogQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_LogFiles));

         queryArr = new QueryArray();
         queryArr.Append(new VmNvramQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_RAMImages));

         queryArr = new QueryArray();
         queryArr.Append(new VmSnapshotQuery());
         AddSearchSpec(new FileSearchSpec(queryArr, VpxClientCommonStrings.DatastoreBrowserClient_SearchControl_VMSnapshots));

         mComboBoxFileTypes.SelectedIndex = 0;
      }

      /// <summary>
      /// Null when nothing is selected.
      /// </summary>
      private FileSearchSpec mComboBoxFileTypes_GetSelectedQuery() {
         FileSearchSpec ss = mComboBoxFileTypes.SelectedItem as FileSearchSpec;
         return ss;
      }

      private void mComboBoxFileTypes_SelectedIndexChanged(object sender, EventArgs e) {
      }
      #endregion //Files Types

      public FileSearchSpec GetFileSearchSpec() {
         FileSearchSpec fileSearchSpec = mComboBoxFileTypes_GetSelectedQuery();
         return fileSearchSpec;
      }

      private void mTextBoxFileName_KeyPress(object sender, KeyPressEventArgs e) {
         // '\xD' is the Enter key's carriage return; marking it handled stops the text box from
         // processing it further, so Enter just starts the search.
         if (e.KeyChar == '\xD') {
            e.Handled = true;
            StartSearchAction();
         }
      }
   }

   // CUSTOMIZED local classes - private to the DatastoreBrowserClient
   internal class FileSearchSpec {
      private string mDisplayName;
      private Vmomi.Host.DatastoreBrowser.QueryArray mQueryArr;
      /// <summary>
      /// Pairs a query array with the text shown for it in the dropdown.
      /// </summary>
      public FileSearchSpec(Vmomi.Host.DatastoreBrowser.QueryArray query, string name) {
         mDisplayName = name;
         mQueryArr = query;
      }

      public Vmomi.Host.DatastoreBrowser.QueryArray GetQuery() {
         return mQueryArr;
      }

      /// <summary>
      /// The ComboBox shows each item through ToString, so the dropdown displays this name.
      /// </summary>
      public override string ToString() {
         return mDisplayName;
      }
   }

}// namespace
