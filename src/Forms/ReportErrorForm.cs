/*
 * Shows an error's message and details, and on load lists the files ErrorReportHelper reports. On
 * Create it passes the exception and a summary of the message and details to
 * ErrorReportHelper.CreateZipErrorBundle. It then shows the returned zip path, or a failure status
 * when the helper returns null. Message, Details and Exception are write-only, so they must be set
 * before the user clicks Create.
 */
namespace VpxClientCommon.Forms
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Windows.Forms;
   using VirtualInfrastructure.Utils;
   using VpxClientCommon.Util;

   /// <summary>
   /// Makes an error report: shows the error, its details and the log files that go in, and on
   /// Create bundles them with ErrorReportHelper into one zip file whose path it then shows, so
   /// that the user can send it on.
   /// </summary>
   internal class ReportErrorForm : Form
   {
      private IContainer components = null;
      /// <summary>
      /// May stay null; it is passed to the bundle helper as it is.
      /// </summary>
      private Exception mException;
      private Label mPrompt;
      private Label mMessageLabel;
      private TextBox mMessage;
      private Label mDetailsLabel;
      private TextBox mDetails;
      private Label mFilesLabel;
      private ListBox mFiles;
      private Label mBundleLabel;
      private TextBox mBundlePath;
      private Label mStatus;
      private Button mCreate;
      private Button mClose;

      public ReportErrorForm()
      {
         InitializeComponent();
         FormDefaults.SetFormDefaults(this);
      }

      #region Properties

      /// <summary>
      /// The error message, shown and written to the report's summary.
      /// </summary>
      public string Message
      {
         set { mMessage.Text = value; }
      }

      /// <summary>
      /// The error's details, shown and written to the report's summary.
      /// </summary>
      public string Details
      {
         set { mDetails.Text = value; }
      }

      /// <summary>
      /// The exception behind the error, if any; the summary starts with its text.
      /// </summary>
      public Exception Exception
      {
         set { mException = value; }
      }

      #endregion

      #region Event Handlers

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         // Clearing first keeps the list from holding entries twice if the form is loaded again.
         mFiles.Items.Clear();
         try
         {
            foreach (string file in ErrorReportHelper.GetFileList())
            {
               mFiles.Items.Add(file);
            }
         }
         catch (Exception ex)
         {
            // The list is only shown; the bundle lists the files again when it is made.
            Log.Trace(ex);
         }
      }

      private void OnCreate(object sender, EventArgs e)
      {
         // The form's own resources hold the StatusCreated and StatusFailed strings shown below.
         ComponentResourceManager resources = new ComponentResourceManager(typeof(ReportErrorForm));
         Cursor.Current = Cursors.WaitCursor;
         string bundle;
         // The finally block restores the cursor even when the helper throws; the exception still
         // leaves this handler.
         try
         {
            bundle = ErrorReportHelper.CreateZipErrorBundle(mException, SummaryText);
         }
         finally
         {
            Cursor.Current = Cursors.Default;
         }

         // A null result means no bundle was made.
         if (bundle != null)
         {
            mBundlePath.Text = bundle;
            mStatus.Text = resources.GetString("StatusCreated");
            // Focusing the read-only box and selecting its text lets the user copy the path at
            // once.
            mBundlePath.Focus();
            mBundlePath.SelectAll();
         }
         else
         {
            // Clears any path left from an earlier Create, so a failed retry does not show an old
            // bundle.
            mBundlePath.Text = string.Empty;
            mStatus.Text = resources.GetString("StatusFailed");
         }
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// The message, then the details, as the summary file of the bundle holds them.
      /// </summary>
      private string SummaryText
      {
         get
         {
            // Empty parts are left out, so no blank lines lead or trail. For example, message
            // "Disk full" with no details gives "Disk full"; with details, the summary is the
            // message, a blank line, then the details.
            if (mDetails.Text.Length == 0)
            {
               return mMessage.Text;
            }
            if (mMessage.Text.Length == 0)
            {
               return mDetails.Text;
            }
            return mMessage.Text + Environment.NewLine + Environment.NewLine + mDetails.Text;
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #endregion

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(ReportErrorForm));
         this.mPrompt = new System.Windows.Forms.Label();
         this.mMessageLabel = new System.Windows.Forms.Label();
         this.mMessage = new System.Windows.Forms.TextBox();
         this.mDetailsLabel = new System.Windows.Forms.Label();
         this.mDetails = new System.Windows.Forms.TextBox();
         this.mFilesLabel = new System.Windows.Forms.Label();
         this.mFiles = new System.Windows.Forms.ListBox();
         this.mBundleLabel = new System.Windows.Forms.Label();
         this.mBundlePath = new System.Windows.Forms.TextBox();
         this.mStatus = new System.Windows.Forms.Label();
         this.mCreate = new System.Windows.Forms.Button();
         this.mClose = new System.Windows.Forms.Button();
         this.SuspendLayout();
         //
         // mPrompt
         //
         resources.ApplyResources(this.mPrompt, "mPrompt");
         this.mPrompt.Name = "mPrompt";
         //
         // mMessageLabel
         //
         resources.ApplyResources(this.mMessageLabel, "mMessageLabel");
         this.mMessageLabel.Name = "mMessageLabel";
         //
         // mMessage
         //
         resources.ApplyResources(this.mMessage, "mMessage");
         this.mMessage.Multiline = true;
         this.mMessage.Name = "mMessage";
         this.mMessage.ReadOnly = true;
         //
         // mDetailsLabel
         //
         resources.ApplyResources(this.mDetailsLabel, "mDetailsLabel");
         this.mDetailsLabel.Name = "mDetailsLabel";
         //
         // mDetails
         //
         resources.ApplyResources(this.mDetails, "mDetails");
         this.mDetails.Multiline = true;
         this.mDetails.Name = "mDetails";
         this.mDetails.ReadOnly = true;
         this.mDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
         //
         // mFilesLabel
         //
         resources.ApplyResources(this.mFilesLabel, "mFilesLabel");
         this.mFilesLabel.Name = "mFilesLabel";
         //
         // mFiles
         //
         resources.ApplyResources(this.mFiles, "mFiles");
         this.mFiles.HorizontalScrollbar = true;
         this.mFiles.IntegralHeight = false;
         this.mFiles.Name = "mFiles";
         this.mFiles.SelectionMode = System.Windows.Forms.SelectionMode.None;
         //
         // mBundleLabel
         //
         resources.ApplyResources(this.mBundleLabel, "mBundleLabel");
         this.mBundleLabel.Name = "mBundleLabel";
         //
         // mBundlePath
         //
         resources.ApplyResources(this.mBundlePath, "mBundlePath");
         this.mBundlePath.Name = "mBundlePath";
         this.mBundlePath.ReadOnly = true;
         //
         // mStatus
         //
         resources.ApplyResources(this.mStatus, "mStatus");
         this.mStatus.Name = "mStatus";
         //
         // mCreate
         //
         resources.ApplyResources(this.mCreate, "mCreate");
         this.mCreate.Name = "mCreate";
         this.mCreate.UseVisualStyleBackColor = true;
         this.mCreate.Click += new System.EventHandler(this.OnCreate);
         //
         // mClose
         //
         this.mClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         resources.ApplyResources(this.mClose, "mClose");
         this.mClose.Name = "mClose";
         this.mClose.UseVisualStyleBackColor = true;
         //
         // ReportErrorForm
         //
         this.AcceptButton = this.mCreate;
         this.CancelButton = this.mClose;
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.mClose);
         this.Controls.Add(this.mCreate);
         this.Controls.Add(this.mStatus);
         this.Controls.Add(this.mBundlePath);
         this.Controls.Add(this.mBundleLabel);
         this.Controls.Add(this.mFiles);
         this.Controls.Add(this.mFilesLabel);
         this.Controls.Add(this.mDetails);
         this.Controls.Add(this.mDetailsLabel);
         this.Controls.Add(this.mMessage);
         this.Controls.Add(this.mMessageLabel);
         this.Controls.Add(this.mPrompt);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.ShowInTaskbar = false;
         this.Name = "ReportErrorForm";
         this.ResumeLayout(false);
         this.PerformLayout();
      }
      #endregion
   }
}
