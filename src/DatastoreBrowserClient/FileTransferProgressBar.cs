using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using VirtualInfrastructure;
using VmomiSupport;
using VpxClientCommon.Util;

using PropertyCollector = Vmomi.Core.PropertyCollector;
using FileTaskInfo = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.FileTaskInfo;
using ItemType = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.ItemType;
using OperationType = VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.OperationType;

namespace VpxClientCommon.DatastoreBrowserClient {
   /// <summary>
   /// A modeless progress window for datastore file operations, with a Cancel button. It either
   /// follows server tasks (moves, copies, deletes) through their "info" property, or does the
   /// work itself: it uploads files and folders from this machine to a datastore, downloads them
   /// from it, or inflates thin virtual disks, one file after another, showing the progress of the
   /// file and of the whole with an estimate of the time left. It closes itself when all is done.
   /// </summary>
   public class FileTransferProgressBar : Form {
      #region Designer Members

      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Label mOperationLabel;
      private System.Windows.Forms.Label mDestinationLabel;
      private System.Windows.Forms.Label mFileLabel;
      private System.Windows.Forms.ProgressBar mFileProgressBar;
      private System.Windows.Forms.ProgressBar mTotalProgressBar;
      private System.Windows.Forms.Label staticLabelEta;
      private System.Windows.Forms.Label mEtaLabel;
      private System.Windows.Forms.Label mStatusLabel;
      private System.Windows.Forms.Button mCancelButton;
      private System.Windows.Forms.Timer mTimer;

      #endregion

      /// <summary>
      /// One stretch of bytes to move: a whole file of an upload or download, or the zeros that
      /// bring one extent of a thin disk to its full size. Its entry is complete after its last piece.
      /// </summary>
      private class Piece {
         public FileTaskInfo Info;
         public string Source;
         public string Target;
         public Vmomi.Datacenter Datacenter;
         public long Size;
         public bool Last;
      }

      private enum Stage {
         Prepare,
         Transfer,
         Done
      }

      /// <summary>The ProgressBar range; the fraction done is shown in thousandths.</summary>
      private const int BarRange = 1000;

      /// <summary>How long one timer tick moves bytes before the window gets its turn again.</summary>
      private const int SliceMilliseconds = 100;

      private static readonly Regex sExtentLine =
         new Regex("^(RW|RDONLY|NOACCESS)\\s+(\\d+)\\s+(\\w+)(?:\\s+\"([^\"]*)\")?", RegexOptions.IgnoreCase);

      // Following server tasks
      private UpdatesManager mUpdatesManager;
      private ArrayList mTasks;
      private Hashtable mTaskInfos = new Hashtable();
      private bool mFilterCreated;

      // Transferring files
      private VcService mService;
      private OperationType mOpType;
      private ArrayList mFileTaskInfos;
      private Vmomi.Datastore mDatastore;
      private Vmomi.Host.DatastoreBrowser mBrowser;
      private ArrayList mPieces = new ArrayList();
      private int mCurrent = -1;
      private Stream mSource;
      private Stream mTarget;
      private long mFileDone;
      private long mTotalDone;
      private long mTotalSize;
      private byte[] mBuffer;

      private DatastoreBrowserClipboard mClipboard;
      private Stage mStage = Stage.Prepare;
      private bool mCancelRequested;
      private Stopwatch mClock = new Stopwatch();

      #region Constructors

      private FileTransferProgressBar(string title, string operation, string destination) {
         InitializeComponent();
         FormDefaults.SetFormDefaults(this);
         Text = title ?? string.Empty;
         mOperationLabel.Text = operation ?? string.Empty;
         mDestinationLabel.Text = destination ?? string.Empty;
         mFileLabel.Text = string.Empty;
         staticLabelEta.Text = VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_ETALabel;
         mEtaLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_ETAUnknown;
         mStatusLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_Wait;
         mFileProgressBar.Maximum = BarRange;
         mTotalProgressBar.Maximum = BarRange;
      }

      /// <summary>
      /// Follows server tasks (each a Vmomi.Task) until every one has ended, through a filter on
      /// their "info" property. Cancel asks the server to cancel those still running. Their
      /// outcome is reported by whoever started them (the clipboard watches its own file tasks).
      /// </summary>
      public FileTransferProgressBar(UpdatesManager updatesManager, string title, string operation, string destination,
                                     ArrayList tasks, DatastoreBrowserClipboard clipboard)
         : this(title, operation, destination) {
         mUpdatesManager = updatesManager;
         mTasks = new ArrayList();
         foreach (object task in tasks) {
            if (task is Vmomi.Task) {
               mTasks.Add(task);
            }
         }
         mClipboard = clipboard;
         mFileLabel.Visible = false;
         mTimer.Interval = 500;
      }

      /// <summary>
      /// Uploads or downloads the files and folders of fileTaskInfos (FileTaskInfos from
      /// this machine to datastore paths of the datastore, or back), or inflates the thin disks
      /// they name (OperationType.Inflate, SourcePath the disk). A title or texts left null are
      /// those of the operation. When the window is shown it makes the destination folders,
      /// checks the free space, asks before replacing an existing file, then moves the bytes;
      /// each file done raises the clipboard's file task completion event.
      /// </summary>
      public FileTransferProgressBar(VcService service, string title, string operation, string destination,
                                     OperationType opType, ArrayList fileTaskInfos, Vmomi.Datastore datastore,
                                     DatastoreBrowserClipboard clipboard, Vmomi.Host.DatastoreBrowser browser)
         : this(title ?? DefaultTitle(opType), operation ?? DefaultOperation(opType), destination) {
         mService = service;
         mOpType = opType;
         mFileTaskInfos = fileTaskInfos;
         mDatastore = datastore;
         mClipboard = clipboard;
         mBrowser = browser;
         mBuffer = new byte[1024 * 1024];
         if (destination == null) {
            mDestinationLabel.Text = DefaultDestination(opType, fileTaskInfos);
         }
      }

      private static string DefaultTitle(OperationType opType) {
         switch (opType) {
            case OperationType.Upload:
               return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadProgressBarTitle;
            case OperationType.Inflate:
               return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_InflateProgressBarTitle;
            default:
               return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DownloadProgressBarTitle;
         }
      }

      private static string DefaultOperation(OperationType opType) {
         switch (opType) {
            case OperationType.Upload:
               return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadProgressBarOperation;
            case OperationType.Inflate:
               return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_InflateProgressBarOperation;
            default:
               return VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DownloadProgressBarOperation;
         }
      }

      /// <summary>
      /// "To: " the folder the first entry goes to: its destination without the last name. An
      /// inflation stays where it is, so it has none.
      /// </summary>
      private static string DefaultDestination(OperationType opType, ArrayList fileTaskInfos) {
         FileTaskInfo first = fileTaskInfos != null && fileTaskInfos.Count > 0 ? fileTaskInfos[0] as FileTaskInfo : null;
         if (opType == OperationType.Inflate || first == null || first.DestinationPath == null) {
            return string.Empty;
         }
         string folder;
         if (opType == OperationType.Download) {
            folder = Path.GetDirectoryName(first.DestinationPath);
         } else {
            folder = DatastoreFolderOf(first.DestinationPath);
         }
         return string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_MoveProgressBarDest, folder);
      }

      #endregion

      #region Windows Form Designer generated code

      private void InitializeComponent() {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileTransferProgressBar));
         this.mOperationLabel = new System.Windows.Forms.Label();
         this.mDestinationLabel = new System.Windows.Forms.Label();
         this.mFileLabel = new System.Windows.Forms.Label();
         this.mFileProgressBar = new System.Windows.Forms.ProgressBar();
         this.mTotalProgressBar = new System.Windows.Forms.ProgressBar();
         this.staticLabelEta = new System.Windows.Forms.Label();
         this.mEtaLabel = new System.Windows.Forms.Label();
         this.mStatusLabel = new System.Windows.Forms.Label();
         this.mCancelButton = new System.Windows.Forms.Button();
         this.mTimer = new System.Windows.Forms.Timer(this.components);
         this.SuspendLayout();
         //
         // mOperationLabel
         //
         resources.ApplyResources(this.mOperationLabel, "mOperationLabel");
         this.mOperationLabel.AutoEllipsis = true;
         this.mOperationLabel.Name = "mOperationLabel";
         //
         // mDestinationLabel
         //
         resources.ApplyResources(this.mDestinationLabel, "mDestinationLabel");
         this.mDestinationLabel.AutoEllipsis = true;
         this.mDestinationLabel.Name = "mDestinationLabel";
         //
         // mFileLabel
         //
         resources.ApplyResources(this.mFileLabel, "mFileLabel");
         this.mFileLabel.AutoEllipsis = true;
         this.mFileLabel.Name = "mFileLabel";
         //
         // mFileProgressBar
         //
         resources.ApplyResources(this.mFileProgressBar, "mFileProgressBar");
         this.mFileProgressBar.Name = "mFileProgressBar";
         //
         // mTotalProgressBar
         //
         resources.ApplyResources(this.mTotalProgressBar, "mTotalProgressBar");
         this.mTotalProgressBar.Name = "mTotalProgressBar";
         //
         // staticLabelEta
         //
         resources.ApplyResources(this.staticLabelEta, "staticLabelEta");
         this.staticLabelEta.Name = "staticLabelEta";
         //
         // mEtaLabel
         //
         resources.ApplyResources(this.mEtaLabel, "mEtaLabel");
         this.mEtaLabel.Name = "mEtaLabel";
         //
         // mStatusLabel
         //
         resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
         this.mStatusLabel.AutoEllipsis = true;
         this.mStatusLabel.Name = "mStatusLabel";
         //
         // mCancelButton
         //
         resources.ApplyResources(this.mCancelButton, "mCancelButton");
         this.mCancelButton.Name = "mCancelButton";
         this.mCancelButton.UseVisualStyleBackColor = true;
         this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
         //
         // mTimer
         //
         this.mTimer.Interval = 20;
         this.mTimer.Tick += new System.EventHandler(this.mTimer_Tick);
         //
         // FileTransferProgressBar
         //
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.mCancelButton;
         this.Controls.Add(this.mCancelButton);
         this.Controls.Add(this.mStatusLabel);
         this.Controls.Add(this.mEtaLabel);
         this.Controls.Add(this.staticLabelEta);
         this.Controls.Add(this.mTotalProgressBar);
         this.Controls.Add(this.mFileProgressBar);
         this.Controls.Add(this.mFileLabel);
         this.Controls.Add(this.mDestinationLabel);
         this.Controls.Add(this.mOperationLabel);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.Name = "FileTransferProgressBar";
         this.ResumeLayout(false);
      }

      #endregion

      #region Form

      /// <summary>
      /// Starts the work once the window is up: the task filter, or the first timer tick of a
      /// transfer.
      /// </summary>
      protected override void OnLoad(EventArgs e) {
         base.OnLoad(e);
         mClock.Start();
         if (mTasks != null) {
            StartFollowingTasks();
         }
         mTimer.Start();
      }

      /// <summary>
      /// Closing the window while the work goes on cancels it; the window closes when it has
      /// stopped.
      /// </summary>
      protected override void OnFormClosing(FormClosingEventArgs e) {
         if (e.CloseReason == CloseReason.UserClosing && mStage != Stage.Done) {
            e.Cancel = true;
            RequestCancel();
         }
         base.OnFormClosing(e);
      }

      protected override void Dispose(bool disposing) {
         if (disposing) {
            mStage = Stage.Done;
            StopFollowingTasks();
            CloseStreams();
            if (components != null) {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      private void mCancelButton_Click(object sender, EventArgs e) {
         RequestCancel();
      }

      /// <summary>
      /// Cancels the server tasks still running, or has the transfer stop at the next tick.
      /// </summary>
      private void RequestCancel() {
         if (mCancelRequested || mStage == Stage.Done) {
            return;
         }
         mCancelRequested = true;
         mCancelButton.Enabled = false;
         mStatusLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_CancelWarning;
         if (mTasks != null) {
            foreach (Vmomi.Task task in mTasks) {
               if (!IsFinished(mTaskInfos[task] as Vmomi.TaskInfo)) {
                  try {
                     task.CancelTask();
                  } catch (Exception ex) {
                     Dialogs.ShowException(this, ex);
                  }
               }
            }
         }
      }

      /// <summary>
      /// The window is done: it shows so and closes.
      /// </summary>
      private void Finish(string status) {
         mStage = Stage.Done;
         mTimer.Stop();
         StopFollowingTasks();
         CloseStreams();
         mStatusLabel.Text = status;
         mCancelButton.Enabled = false;
         if (Enabled) {
            Close();
         } else {
            // A modal window (a question about the tasks) keeps this one disabled, and a disabled
            // window is not closed: it closes once it is enabled again.
            EnabledChanged += delegate {
               if (Enabled && !IsDisposed) {
                  Close();
               }
            };
         }
      }

      private void mTimer_Tick(object sender, EventArgs e) {
         mTimer.Stop();
         if (mStage == Stage.Done || IsDisposed) {
            return;
         }
         if (mTasks != null) {
            ShowTaskProgress();
         } else if (mStage == Stage.Prepare) {
            Prepare();
         } else {
            Transfer();
         }
         if (mStage != Stage.Done && !IsDisposed) {
            mTimer.Start();
         }
      }

      /// <summary>
      /// "hh:mm:ss" left at the pace so far; unknown before there is any pace to go by.
      /// </summary>
      private string EstimateTimeLeft(double fractionDone) {
         double elapsed = mClock.Elapsed.TotalSeconds;
         if (fractionDone <= 0 || elapsed < 0.25) {
            return VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_ETAUnknown;
         }
         double left = Math.Max(0, elapsed * (1 - fractionDone) / fractionDone);
         return TimeSpan.FromSeconds(Math.Ceiling(Math.Min(left, TimeSpan.MaxValue.TotalSeconds / 2))).ToString();
      }

      private static int BarValue(double fraction) {
         return (int)Math.Max(0, Math.Min(BarRange, fraction * BarRange));
      }

      #endregion

      #region Following server tasks

      private void StartFollowingTasks() {
         if (mTasks.Count == 0) {
            return;
         }
         PropertyCollector.FilterSpec filterSpec = PropertyCollector.FilterSpec.NewInstance();
         foreach (Vmomi.Task task in mTasks) {
            PropertyCollector.ObjectSpec objSpec = PropertyCollector.ObjectSpec.NewInstance();
            objSpec.Obj = task;
            filterSpec.ObjectSet.Append(objSpec);
         }
         PropertyCollector.PropertySpec propSpec = PropertyCollector.PropertySpec.NewInstance();
         propSpec.Type = typeof(Vmomi.Task);
         propSpec.PathSet.Append(VmomiSupport.MetaTypes.Vmomi.Task.PropertyPath.Info);
         filterSpec.PropSet.Append(propSpec);
         mFilterCreated = true;
         mUpdatesManager.CreateFilter(OnFilterCreated, filterSpec, false, OnTaskUpdates);
      }

      private void StopFollowingTasks() {
         if (mFilterCreated) {
            mFilterCreated = false;
            mUpdatesManager.RemoveAssociatedFilters(OnTaskUpdates);
         }
      }

      private void OnFilterCreated(CreateFilterArgs args) {
         if (args.Error != null && mStage != Stage.Done) {
            Dialogs.ShowException(this, args.Error);
            Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferFailed);
         }
      }

      /// <summary>
      /// Keeps the latest info of each task; when every task has ended the window closes.
      /// </summary>
      private void OnTaskUpdates(PropertyCollector.FilterUpdateArray updates) {
         if (mStage == Stage.Done) {
            return;
         }
         foreach (PropertyCollector.FilterUpdate filterUpdate in updates) {
            foreach (PropertyCollector.ObjectUpdate objectUpdate in filterUpdate.ObjectSet) {
               if (objectUpdate.ChangeSet == null) {
                  continue;
               }
               foreach (PropertyCollector.Change change in objectUpdate.ChangeSet) {
                  Vmomi.TaskInfo info = change.Val as Vmomi.TaskInfo;
                  if (info != null) {
                     mTaskInfos[objectUpdate.Obj] = info;
                  }
               }
            }
         }
         ShowTaskProgress();
      }

      private static bool IsFinished(Vmomi.TaskInfo info) {
         return info != null &&
                (info.State_ == Vmomi.TaskInfo.State.success || info.State_ == Vmomi.TaskInfo.State.error);
      }

      /// <summary>
      /// The first task not yet ended on the upper bar, all tasks together on the lower one.
      /// </summary>
      private void ShowTaskProgress() {
         if (mTasks.Count == 0) {
            Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferComplete);
            return;
         }
         double total = 0;
         double current = 0;
         bool currentFound = false;
         int finished = 0;
         foreach (Vmomi.Task task in mTasks) {
            Vmomi.TaskInfo info = mTaskInfos[task] as Vmomi.TaskInfo;
            double done = 0;
            if (IsFinished(info)) {
               done = 1;
               finished++;
            } else if (info != null && info.Progress.HasValue) {
               done = Math.Min(100, Math.Max(0, info.Progress.Value)) / 100.0;
            }
            if (!currentFound && !IsFinished(info)) {
               current = done;
               currentFound = true;
            }
            total += done;
         }
         total /= mTasks.Count;
         mFileProgressBar.Value = BarValue(currentFound ? current : 1);
         mTotalProgressBar.Value = BarValue(total);
         mEtaLabel.Text = EstimateTimeLeft(total);
         if (finished == mTasks.Count) {
            Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferComplete);
         }
      }

      #endregion

      #region Transferring files

      /// <summary>
      /// The first tick of a transfer: makes the destination folders, lists the files with their
      /// sizes, checks the free space and asks about files that would be replaced.
      /// </summary>
      private void Prepare() {
         mStatusLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_FileTransferProgressBar_CreateStructure;
         Update();
         bool ready;
         try {
            switch (mOpType) {
               case OperationType.Upload:
                  ready = PrepareUpload();
                  break;
               case OperationType.Download:
                  ready = PrepareDownload();
                  break;
               case OperationType.Inflate:
                  ready = PrepareInflate();
                  break;
               default:
                  VpxDebug.Assert(false, "Not a transfer: " + mOpType);
                  ready = false;
                  break;
            }
         } catch (Exception ex) {
            Dialogs.ShowException(this, ex, VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferFailed);
            ready = false;
         }
         if (!ready) {
            RaiseFolderCompletions();
            Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferFailed);
            return;
         }
         mTotalSize = 0;
         foreach (Piece piece in mPieces) {
            mTotalSize += piece.Size;
         }
         mClock.Reset();
         mClock.Start();
         mStage = Stage.Transfer;
         mStatusLabel.Text = VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_Wait;
      }

      /// <summary>
      /// Checks that the local files fit in the datastore, then makes each uploaded folder's
      /// tree on the datastore and lists the files below it.
      /// </summary>
      private bool PrepareUpload() {
         long size = 0;
         foreach (FileTaskInfo info in mFileTaskInfos) {
            if (info.FileType == ItemType.Folder) {
               foreach (string file in Directory.GetFiles(info.SourcePath, "*", SearchOption.AllDirectories)) {
                  size += new FileInfo(file).Length;
               }
            } else {
               size += new FileInfo(info.SourcePath).Length;
            }
         }
         if (mDatastore != null) {
            Vmomi.Datastore.Summary summary = mDatastore.GetSummary();
            if (summary != null && size > summary.FreeSpace) {
               Dialogs.ShowWarning(this, string.Format(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_UploadWarning, summary.Name),
                                   VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_UploadDownloadWarningCaption);
               return false;
            }
         }

         ArrayList files = new ArrayList();
         foreach (FileTaskInfo info in new ArrayList(mFileTaskInfos)) {
            if (info.FileType != ItemType.Folder) {
               files.Add(info);
               continue;
            }
            ArrayList folder = new ArrayList();
            folder.Add(info);
            if (!RecursiveFolderOperations.CreateUploadEnvironment(mService, folder, mDatastore)) {
               return false;
            }
            folder.RemoveAt(0);
            files.AddRange(folder);
            mFileTaskInfos.AddRange(folder);
         }

         foreach (FileTaskInfo info in files) {
            Vmomi.Datacenter dc = info.DestinationDatacenter ?? DatacenterOf(mDatastore);
            if (DatastoreFileExists(dc, info.DestinationPath) &&
                !AskToReplace(string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ForceFileTransferRename,
                                            VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_UploadFile,
                                            info.SourcePath, info.DestinationPath, info.DestinationPath))) {
               continue;
            }
            AddPiece(info, info.SourcePath, info.DestinationPath, dc, new FileInfo(info.SourcePath).Length, true);
         }
         return true;
      }

      /// <summary>
      /// Lists the files below each downloaded folder (making the local folders), then checks
      /// that the files fit on the local disk.
      /// </summary>
      private bool PrepareDownload() {
         if (!RecursiveFolderOperations.CreateDownloadEnvironment(mFileTaskInfos, mBrowser, mService)) {
            return false;
         }
         string localFolder = null;
         foreach (FileTaskInfo info in mFileTaskInfos) {
            if (info.FileType == ItemType.Folder) {
               continue;
            }
            Vmomi.Datacenter dc = info.SourceDatacenter ?? DatacenterOf(mDatastore);
            long size;
            using (Stream source = mService.OpenDatastoreFile(dc, info.SourcePath, FileMode.Open)) {
               size = source.Length;
            }
            if (File.Exists(info.DestinationPath) &&
                !AskToReplace(info.DestinationPath + Environment.NewLine +
                              VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ForceFileTransferText)) {
               continue;
            }
            localFolder = localFolder ?? Path.GetDirectoryName(Path.GetFullPath(info.DestinationPath));
            AddPiece(info, info.SourcePath, info.DestinationPath, dc, size, true);
         }

         long needed = 0;
         foreach (Piece piece in mPieces) {
            needed += piece.Size;
         }
         DriveInfo drive = localFolder == null ? null : DriveOf(localFolder);
         if (drive != null && needed > drive.AvailableFreeSpace) {
            Dialogs.ShowWarning(this, string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DiskWarning, drive.Name),
                                VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_UploadDownloadWarningCaption);
            return false;
         }
         return true;
      }

      /// <summary>
      /// Reads each disk's descriptor: every flat extent shorter than its size in the
      /// descriptor gets zeros up to that size. Checks that they fit in the datastore.
      /// </summary>
      private bool PrepareInflate() {
         long needed = 0;
         foreach (FileTaskInfo info in mFileTaskInfos) {
            Vmomi.Datacenter dc = info.SourceDatacenter ?? DatacenterOf(mDatastore);
            string folder = DatastoreFolderOf(info.SourcePath);
            ArrayList extents = new ArrayList();
            foreach (string line in ReadDescriptor(dc, info.SourcePath).Split('\n')) {
               Match extent = sExtentLine.Match(line.Trim());
               string type = extent.Groups[3].Value.ToUpperInvariant();
               if (!extent.Success || extent.Groups[4].Value.Length == 0 || (type != "FLAT" && type != "VMFS")) {
                  continue;
               }
               string path = JoinDatastorePath(folder, extent.Groups[4].Value);
               long length;
               using (Stream file = mService.OpenDatastoreFile(dc, path, FileMode.Open)) {
                  length = file.Length;
               }
               long missing = long.Parse(extent.Groups[2].Value) * 512 - length;
               if (missing > 0) {
                  extents.Add(new object[] { path, missing });
                  needed += missing;
               }
            }
            if (extents.Count == 0) {
               AddPiece(info, null, null, dc, 0, true);
            }
            for (int i = 0; i < extents.Count; i++) {
               object[] extent = (object[])extents[i];
               AddPiece(info, null, (string)extent[0], dc, (long)extent[1], i == extents.Count - 1);
            }
         }
         if (mDatastore != null) {
            Vmomi.Datastore.Summary summary = mDatastore.GetSummary();
            if (summary != null && needed > summary.FreeSpace) {
               Dialogs.ShowWarning(this, string.Format(VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserForm_DiskWarning, summary.Name),
                                   VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_UploadDownloadWarningCaption);
               return false;
            }
         }
         return true;
      }

      private void AddPiece(FileTaskInfo info, string source, string target, Vmomi.Datacenter dc, long size, bool last) {
         Piece piece = new Piece();
         piece.Info = info;
         piece.Source = source;
         piece.Target = target;
         piece.Datacenter = dc;
         piece.Size = size;
         piece.Last = last;
         mPieces.Add(piece);
      }

      private bool AskToReplace(string question) {
         return Dialogs.ShowYesNoQs(this, question,
                                    VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_ForceFileCaption) == DialogResult.Yes;
      }

      /// <summary>
      /// Moves bytes for one slice of time, then shows how far it got. A failure or a cancel
      /// stops the transfer; the files done so far stay.
      /// </summary>
      private void Transfer() {
         Stopwatch slice = Stopwatch.StartNew();
         try {
            while (slice.ElapsedMilliseconds < SliceMilliseconds) {
               if (mCancelRequested) {
                  StopEarly();
                  Dialogs.ShowWarning(this, VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferTerminatedEarly, Text);
                  Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferFailed);
                  return;
               }
               if (mTarget == null && !OpenNextPiece()) {
                  ShowTransferProgress();
                  RaiseFolderCompletions();
                  Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferComplete);
                  return;
               }
               if (!CopySome()) {
                  EndPiece();
               }
            }
         } catch (Exception ex) {
            StopEarly();
            Dialogs.ShowException(this, ex, VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferFailed);
            Finish(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_TransferFailed);
            return;
         }
         ShowTransferProgress();
      }

      /// <summary>
      /// Opens the source and target of the next piece; false when there is none left.
      /// </summary>
      private bool OpenNextPiece() {
         if (mCurrent + 1 >= mPieces.Count) {
            return false;
         }
         mCurrent++;
         mFileDone = 0;
         Piece piece = (Piece)mPieces[mCurrent];
         switch (mOpType) {
            case OperationType.Upload:
               mFileLabel.Text = string.Format(VpxClientCommonStrings.DatastoreBrowserClient_MoveProgressBarSrcDest, piece.Source, piece.Target);
               mSource = new FileStream(piece.Source, FileMode.Open, FileAccess.Read, FileShare.Read);
               mTarget = mService.OpenDatastoreFile(piece.Datacenter, piece.Target, FileMode.Create);
               break;
            case OperationType.Download:
               mFileLabel.Text = string.Format(VpxClientCommonStrings.DatastoreBrowserClient_MoveProgressBarSrcDest, piece.Source, piece.Target);
               mSource = mService.OpenDatastoreFile(piece.Datacenter, piece.Source, FileMode.Open);
               mTarget = new FileStream(piece.Target, FileMode.Create, FileAccess.Write, FileShare.None);
               break;
            default:
               mFileLabel.Text = string.Format(VpxClientCommonStrings.DatastoreBrowserClient_ProgressBar_InflateLoc, piece.Info.SourcePath);
               mTarget = piece.Target == null ? Stream.Null
                  : mService.OpenDatastoreFile(piece.Datacenter, piece.Target, FileMode.Append);
               break;
         }
         return true;
      }

      /// <summary>
      /// Copies one buffer of the current piece (zeros for an inflation); false at its end.
      /// </summary>
      private bool CopySome() {
         Piece piece = (Piece)mPieces[mCurrent];
         int count;
         if (mSource != null) {
            count = mSource.Read(mBuffer, 0, mBuffer.Length);
         } else {
            if (mFileDone == 0) {
               Array.Clear(mBuffer, 0, mBuffer.Length);
            }
            count = (int)Math.Min(mBuffer.Length, piece.Size - mFileDone);
         }
         if (count <= 0) {
            return false;
         }
         mTarget.Write(mBuffer, 0, count);
         mFileDone += count;
         mTotalDone += count;
         return true;
      }

      /// <summary>
      /// Closes the finished piece. After an entry's last piece an inflated disk is marked
      /// thick, and the clipboard hears that the entry is done.
      /// </summary>
      private void EndPiece() {
         Piece piece = (Piece)mPieces[mCurrent];
         CloseStreams();
         mTotalDone += piece.Size - mFileDone;
         if (!piece.Last) {
            return;
         }
         if (mOpType == OperationType.Inflate) {
            MarkThick(piece.Datacenter, piece.Info.SourcePath);
         }
         if (mClipboard != null) {
            mClipboard.RaiseFileTaskCompletionEvent(piece.Info);
         }
      }

      /// <summary>
      /// Stops in the middle of a piece: a partly downloaded file is removed, since it is of no
      /// use; the folders made so far are reported to the clipboard.
      /// </summary>
      private void StopEarly() {
         bool partial = mTarget != null && mOpType == OperationType.Download;
         CloseStreams();
         if (partial) {
            try {
               File.Delete(((Piece)mPieces[mCurrent]).Target);
            } catch (IOException) {
               // It stays; the user was told to check the destination.
            } catch (UnauthorizedAccessException) {
            }
         }
         RaiseFolderCompletions();
      }

      private void CloseStreams() {
         Stream source = mSource;
         Stream target = mTarget;
         mSource = null;
         mTarget = null;
         if (source != null) {
            source.Dispose();
         }
         if (target != null) {
            target.Dispose();
         }
      }

      /// <summary>
      /// The folders of the transfer are complete (as far as it went) once it ends.
      /// </summary>
      private void RaiseFolderCompletions() {
         if (mClipboard == null || mFileTaskInfos == null) {
            return;
         }
         foreach (FileTaskInfo info in mFileTaskInfos) {
            if (info.FileType == ItemType.Folder) {
               mClipboard.RaiseFileTaskCompletionEvent(info);
            }
         }
      }

      private void ShowTransferProgress() {
         double total = mTotalSize > 0 ? (double)mTotalDone / mTotalSize : (mCurrent + 1.0) / Math.Max(1, mPieces.Count);
         double file = 1;
         if (mCurrent >= 0 && mCurrent < mPieces.Count && mTarget != null) {
            Piece piece = (Piece)mPieces[mCurrent];
            file = piece.Size > 0 ? (double)mFileDone / piece.Size : 0;
         }
         mFileProgressBar.Value = BarValue(file);
         mTotalProgressBar.Value = BarValue(total);
         mEtaLabel.Text = EstimateTimeLeft(total);
      }

      #endregion

      #region Datastore files

      private bool DatastoreFileExists(Vmomi.Datacenter dc, string path) {
         try {
            mService.OpenDatastoreFile(dc, path, FileMode.Open).Dispose();
            return true;
         } catch (Vmomi.Fault.FileNotFound) {
            return false;
         }
      }

      private string ReadDescriptor(Vmomi.Datacenter dc, string path) {
         using (Stream stream = mService.OpenDatastoreFile(dc, path, FileMode.Open)) {
            if (stream.Length > 65536) {
               return string.Empty;
            }
            using (StreamReader reader = new StreamReader(stream)) {
               return reader.ReadToEnd();
            }
         }
      }

      /// <summary>
      /// Rewrites an inflated disk's descriptor so that it no longer says the disk is thin.
      /// </summary>
      private void MarkThick(Vmomi.Datacenter dc, string path) {
         string text = ReadDescriptor(dc, path);
         string thick = Regex.Replace(text, "^(\\s*ddb\\.thinProvisioned\\s*=\\s*)\"1\"", "$1\"0\"",
                                      RegexOptions.Multiline | RegexOptions.IgnoreCase);
         thick = Regex.Replace(thick, "^(\\s*createType\\s*=\\s*)\"vmfsThin\"", "$1\"vmfs\"",
                               RegexOptions.Multiline | RegexOptions.IgnoreCase);
         if (thick == text) {
            return;
         }
         using (Stream stream = mService.OpenDatastoreFile(dc, path, FileMode.Create)) {
            using (StreamWriter writer = new StreamWriter(stream)) {
               writer.Write(thick);
            }
         }
      }

      /// <summary>
      /// The folder of a datastore path: "[ds] a/b.iso" gives "[ds] a", "[ds] b.iso" gives "[ds]".
      /// </summary>
      private static string DatastoreFolderOf(string path) {
         int slash = path.LastIndexOf('/');
         if (slash > path.IndexOf(']')) {
            return path.Substring(0, slash);
         }
         return path.Substring(0, path.IndexOf(']') + 1);
      }

      private static string JoinDatastorePath(string folder, string name) {
         if (folder.EndsWith("]")) {
            return folder + " " + name;
         }
         return folder.TrimEnd('/') + "/" + name;
      }

      /// <summary>
      /// The datacenter that holds the entity, or null (a connection to one host has none).
      /// </summary>
      private static Vmomi.Datacenter DatacenterOf(Vmomi.ManagedEntity entity) {
         while (entity != null && !(entity is Vmomi.Datacenter)) {
            entity = entity.GetParent();
         }
         return entity as Vmomi.Datacenter;
      }

      /// <summary>
      /// The mounted drive that holds the folder (the longest mount point above it), or null.
      /// </summary>
      private static DriveInfo DriveOf(string folder) {
         DriveInfo best = null;
         try {
            foreach (DriveInfo drive in DriveInfo.GetDrives()) {
               string root = drive.RootDirectory.FullName;
               bool above = folder.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
                            (folder.Length == root.Length || root.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                             folder[root.Length] == Path.DirectorySeparatorChar);
               if (above && drive.IsReady && (best == null || root.Length > best.RootDirectory.FullName.Length)) {
                  best = drive;
               }
            }
         } catch (Exception) {
            // The drives cannot be read here; the check is left out.
            return null;
         }
         return best;
      }

      #endregion
   }
}
