/*
 * Shows a modal dialog for one error, for a batch of failed tasks, or for a plain warning. The
 * static ShowDialog and ShowWarning methods create the form, fill it, show it modally and dispose
 * it afterwards. For a single error, a Load handler builds the message, a summary table and detail
 * lines, then locks the height to the content. For a batch, the form is made resizable and a list
 * of failed tasks is filled; selecting a row refreshes the details. mException, mTaskInfo and
 * mErrorStack hold the error on show, and the mSend link opens the report or ask page from them.
 * Ctrl+C copies a text version of what is displayed.
 */
namespace VpxClientCommon.Forms
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Drawing;
   using System.Text;
   using System.Windows.Forms;
   using VirtualInfrastructure;
   using VirtualInfrastructure.Utils;
   using EvteTo.CustomControls;
   using Vmomi = global::Vmomi;
   using VpxClientCommon;
   using VpxClientCommon.Fault;
   using VmomiSupport = global::VmomiSupport;
   using VpxClientCommon.RAS;
   using VpxClientCommon.Util;

   internal class ErrorForm : Form
   {
      /// <summary>
      /// Form minimum size captured the first time details are expanded, then restored on every
      /// later expansion.
      /// </summary>
      private Size _minExpandSize;
      const int MIN_LIMIT = 0;
      /// <summary>
      /// Used wherever a dimension should be effectively unbounded, such as maximum form size or
      /// maximum message label height.
      /// </summary>
      const int MAX_LIMIT = 100000;
      /// <summary>
      /// The exception currently shown. In batch mode it is replaced whenever the selected row
      /// changes, so the report and ask pages follow the selection.
      /// </summary>
      private Exception mException;
      private bool mInternalError;
      private Image mExpandImg;
      private Image mCollapseImg;
      private Vmomi.TaskInfo mTaskInfo;
      private ErrorStack mErrorStack;
      /// <summary>
      /// Cached ask page, built on first use and cleared when the batch selection changes so it is
      /// rebuilt for the new task.
      /// </summary>
      private AskEvteToPage mAskEvteTo;
      /// <summary>
      /// Non-null only in batch mode; OnLoad and CopyToClipboard branch on it.
      /// </summary>
      private ITaskBatchInfo mTaskBatch;
      /// <summary>
      /// -1 means details have never been toggled. Otherwise it holds the form height from before
      /// the last toggle, so re-expanding restores the height the form last had while expanded.
      /// </summary>
      private int _prevHeight = -1;
      /// <summary>
      /// Created lazily by BoldFont and disposed in OnDisposing.
      /// </summary>
      private Font _boldFont;
      private ToolTipEx mAskEvteToToolTip;

      public bool InternalError
      {
         get { return mInternalError; }
         set { mInternalError = value; }
      }

      /// <summary>
      /// Pass-through to a shared setting; when true, LoadErrorDialog appends the ToString text of
      /// non-fault exceptions to the details.
      /// </summary>
      public static bool ForceShowStack
      {
         get
         {
            return Util.Dialogs.ForceShowStack;
         }
      }

      /// <summary>
      /// Pass-through to a shared setting; when true, the single-error dialog opens with details
      /// already expanded.
      /// </summary>
      public static bool ExpandErrorStack
      {
         get
         {
            return Util.Dialogs.ExpandErrorStack;
         }
      }

      /// <summary>
      /// Private, so instances come only from the static ShowDialog and ShowWarning methods. The
      /// error icon set here is a default that LoadErrorDialog or ShowWarning may replace.
      /// </summary>
      private ErrorForm()
      {
         this.InitializeComponent();

         VpxClientCommon.Util.FormDefaults.SetFormDefaults( this );

         mIcon.Image = SystemIcons.Error.ToBitmap();

         mCollapseImg = VpxClientCommon.Localization.Resource.GetImage( "dvs/collapse" );
         mExpandImg = VpxClientCommon.Localization.Resource.GetImage( "dvs/expand" );

         mErrorStackIcon.Image = mExpandImg;
         mErrorStackIcon.Size = mExpandImg.Size;
         // Keeps the expander row at least as tall as the arrow image so the image is not clipped.
         mErrorStackExpander.MinimumSize = new System.Drawing.Size( 0, mExpandImg.Size.Height );

         // Created inside the components container, so it is disposed together with it.
         mAskEvteToToolTip = new EvteTo.CustomControls.ToolTipEx( this.components );

         PostInitialize();
      }

      void PostInitialize()
      {
         mMessage.Font = SystemFonts.MessageBoxFont;
         mDetails.Font = SystemFonts.MessageBoxFont;
      }

      /// <summary>
      /// base.OnLoad raises Load, so the single-error handler attached in ShowDialog runs before
      /// focus moves to OK. LoadMultiErrorDialog returns at once unless the batch ShowDialog set
      /// mTaskBatch.
      /// </summary>
      protected override void OnLoad( EventArgs e )
      {
         base.OnLoad( e );

         mOk.Select();

         LoadMultiErrorDialog( mTaskBatch );
      }

      protected override void OnLayout( LayoutEventArgs levent )
      {
         base.OnLayout( levent );
         // A failure in the custom layout is only traced, so it never escapes the layout pass.
         try
         {
            this.LayoutForm();
         }
         catch( System.Exception ex )
         {
            VirtualInfrastructure.Utils.Log.Trace( ex );
         }
      }

      /// <summary>
      /// Vertically centres a short message against the icon. With icon height 32, message height
      /// 16 and form bottom padding 4, the top margin becomes 4 + 8 = 12. A message as tall as the
      /// icon or taller gets a top margin of 0.
      /// </summary>
      void LayoutForm()
      {
         Padding padding = mMessage.Margin;

         //New behavior: make the message text block vertically centered with the icon.
         if( mMessage.Height < mIcon.Height )
         {
            padding.Top = this.Padding.Bottom + ( mIcon.Height - mMessage.Height ) / 2;
            mMessage.Margin = padding;
         }
         else
         {
            padding.Top = 0;
            mMessage.Margin = padding;
         }
      }

      /// <summary>
      /// Returns 60% of the primary monitor width, capped by the resource limit, or by 800 when
      /// that resource is not an integer. On a 1920-pixel monitor this gives 1152, which an 800 cap
      /// reduces to 800.
      /// </summary>
      private static int GetMessageBoxWidth()
      {
         int screenWidth = ( int )( 0.60 * SystemInformation.PrimaryMonitorSize.Width );

         int maxMsgDialogWidth;
         if( !int.TryParse( Strings.ErrorFormAutoWidthLimit, out maxMsgDialogWidth ) )
         {
            maxMsgDialogWidth = 800;
         }
         if( screenWidth > maxMsgDialogWidth )
         {
            screenWidth = maxMsgDialogWidth;
         }
         return screenWidth;
      }

      /// <summary>
      /// Full text for general case, without a trailing newline.
      /// </summary>
      private static string GetFullText(Exception exp)
      {
         string result = VpxClientCommon.Util.FaultParser.GetFullText(exp);
         RemoveTrailingNewLine(ref result);
         return result;
      }

      /// <summary>
      /// Trims only when the text ends with a full Environment.NewLine. TrimEnd with the newline
      /// characters then strips every trailing CR and LF, so "abc\r\n\r\n" becomes "abc".
      /// </summary>
      private static void RemoveTrailingNewLine(ref string text)
      {
         string trim =  Environment.NewLine;
         if (text.EndsWith(trim))
         {
            text = text.TrimEnd(trim.ToCharArray());
         }
      }

      #region Show Dialog

      public static void ShowDialog(ErrorInfo error)
      {
         // The using block disposes the form once the modal loop ends. A null Owner shows the
         // dialog without an owner window.
         using (ErrorForm frm = new ErrorForm())
         {
            // Set the error message after the text box exists.
            frm.Load += delegate(object sender, EventArgs e)
            {
               frm.LoadErrorDialog(error);
            };

            if (error.Owner == null)
               frm.ShowDialog();
            else
               frm.ShowDialog(error.Owner);
         }
      }

      /// <summary>
      /// Sizing order matters here. AutoSizeErrorDialog caps the message width before the text is
      /// assigned, so the label wraps at that width. After the details are collected,
      /// MakeErrorDialogSizable locks the height to the resulting content, and only then may
      /// ShowDetails expand it.
      /// </summary>
      private void LoadErrorDialog(ErrorInfo error)
      {
         Exception exception = error.Error;

         mTaskInfo = error.TaskInfo;
         mException = exception;
         this.InternalError = error.InternalError;

         if (error.Title != null)
         {
            this.Text = error.Title;
         }

         // Falls back to the error icon when the caller gave none.
         mIcon.Image = ControlHelper.ToSystemIcon(error.Icon ?? MessageBoxIcon.Error).ToBitmap();

         AutoSizeErrorDialog();

         Message.Text = error.ErrorMessage;

         FaultObject fault = exception as FaultObject;

         List<string> details = new List<string>();

         // Task information goes into the summary table; without it, any invocation info from the
         // exception becomes the first detail line.
         if (error.TaskInfo != null)
         {
            AddTaskInfo(error.TaskInfo);
         }
         else if (exception != null)
         {
            string invocationInfo = FaultParser.GetInvocationInfo(exception);
            if (!string.IsNullOrEmpty(invocationInfo))
            {
               details.Add(invocationInfo);
            }
         }

         if (fault != null)
         {
            // If can find any regular messages show them
            // otherwise use the exception message.
            Object taskOrFault = error.TaskInfo != null ? (Object)error.TaskInfo : fault;
            ErrorStack stack = ErrorStack.ToErrorStack(fault.Service, taskOrFault);
            if (stack != null && stack.HasMessages)
            {
               // The message is reformatted to point the user at the error stack only when the
               // stack actually has messages.
               Message.Text = string.Format(Strings.ErrorForm_SeeErrorStack, Message.Text);
               string[] messages = stack.GetFullText(false);
               if (messages != null && messages.Length > 0)
               {
                  details.AddRange(messages);
               }
               SetErrorStack(stack);
            }
         }
         else if (exception != null)
         {
            // For non-fault internal errors, mSend becomes a send link, and only when sending is
            // enabled. Fault errors instead get the ask link via SetErrorStack.
            if (error.InternalError)
            {
               if (VpxClientCommon.Util.ErrorReportHelper.EnableSendToEvteTo)
               {
                  mSend.LinkClicked += new LinkLabelLinkClickedEventHandler(OnSendToEvteTo);
                  mSend.Visible = true;
               }
            }

            if (!(exception is FaultObject) &&
                   ErrorForm.ShowStack)
            {
               details.Add(exception.ToString());
            }
         }
         // With no detail lines the whole expander row is hidden, so the user has nothing to
         // expand.
         mErrorStackLblPnl.Visible = details.Count > 0;
         mDetails.Lines = details.ToArray();

         LayoutForm();

         MakeErrorDialogSizable();

         // Runs after the height is locked, so expansion starts from the collapsed content height.
         if (ExpandErrorStack)
         {
            ShowDetails();
         }
      }

      #endregion

      #region MultiErrorForm

      public static void ShowDialog(ITaskBatchInfo taskBatch)
      {
         // A null batch shows nothing.
         if (taskBatch == null) { return; }

         using (ErrorForm frm = new ErrorForm())
         {
            frm.mTaskBatch = taskBatch;
            // Runs before the form is shown; the batch list and details are filled later in
            // OnLoad.
            frm.MakeSizable();

            //Handler related to column width only.
            frm.Resize += new EventHandler(frm.MultiErrorForm_Resize);

            if (taskBatch.Owner == null)
               frm.ShowDialog();
            else
               frm.ShowDialog(taskBatch.Owner);
         }
      }

      private void MultiErrorForm_Resize(object sender, EventArgs e)
      {
         this.FillMessageColumnOnIdle();
      }

      /// <summary>
      /// The initial size comes from string resources parsed with int.Parse and also becomes the
      /// minimum size. Rows 1 (error list) and 5 (details) share extra height 50/50, and column 1
      /// takes all extra width.
      /// </summary>
      private void MakeSizable()
      {
         Size size = new Size(int.Parse(Strings.MultiErrorDialog_InitWidth), int.Parse(Strings.MultiErrorDialog_InitHeight));
         this.Size = size;

         this.MinimumSize = size;

         SuspendLayout();
         mContents.SuspendLayout();

         mContents.RowStyles[1] = new RowStyle(SizeType.Percent, 50);
         mContents.RowStyles[5] = new RowStyle(SizeType.Percent, 50);

         mContents.ColumnStyles[1] = new System.Windows.Forms.ColumnStyle(SizeType.Percent, 100);

         mContents.Dock = DockStyle.Fill;
         mErrors.Dock = DockStyle.Fill;
         mDetails.Dock = DockStyle.Fill;

         mContents.ResumeLayout();
         ResumeLayout();
      }

      private void LoadMultiErrorDialog(ITaskBatchInfo taskBatch)
      {
         if (taskBatch == null) { return; }

         // mTaskBatch and taskBatch are the same object here, because ShowDialog assigns it before
         // showing.
         ReadOnlyList<BatchTaskInfo> failedTasks = mTaskBatch.FailedTasks;

         // Details are always visible in batch mode; there is no expand step.
         mDetails.Visible = true;
         mDetailsLbl.Visible = true;

         if (mTaskBatch.Title != null)
         {
            this.Text = taskBatch.Title;
         }

         Message.Text = taskBatch.Message;

         this.InitErrors(failedTasks);
      }

      /// <summary>
      /// The selection handler is attached before row 0 is selected, so selecting it immediately
      /// fills the details for the first failed task.
      /// </summary>
      private void InitErrors(ReadOnlyList<BatchTaskInfo> failedTasks)
      {
         mErrors.Visible = true;

         // Multi-select is enabled here, but the SingleSelect setting below limits selection to
         // one row.
         mErrors.MultiSelect = true;
         mErrorsMessageColumn.TextWrap = true;

         // Support only single-row selection.
         this.mErrors.SingleSelect = true;
         this.mErrors.ItemSelectionChangedEx += new ItemSelectionChangedExEventHandler(OnItemSelectionChangedEx);

         foreach (BatchTaskInfo item in failedTasks)
         {
            AddFailedTask(item);
         }

         this.mErrors.SelectedIndices.Add(0);

         this.AutoSizeErrorColumns();

         FillMessageColumnOnIdle();
      }

      /// <summary>
      /// The BatchTaskInfo is stored as the item tag so the selection handler can get it back.
      /// Sub-items 0, 1 and 2 match the number, target and message columns.
      /// </summary>
      private void AddFailedTask(BatchTaskInfo failedTask)
      {
         string errorNumber = failedTask.ErrorNumber.ToString();
         ListViewItem item = this.mErrors.AddItem(errorNumber, 0);
         this.mErrors.SetItemTag(item, failedTask);
         this.mErrors.AddNumericSubItem(item, null, 0, errorNumber);
         this.mErrors.AddTextSubItem(item, null, 1, failedTask.TargetName);
         this.mErrors.AddTextSubItem(item, null, 2, failedTask.ErrorMessage);
         this.mErrors.Items.Add(item);
      }

      /// <summary>
      /// Deselection events are ignored; only a newly selected row refreshes the details.
      /// </summary>
      private void OnItemSelectionChangedEx(EvteTo.CustomControls.ItemSelectionChangedEventArgs e)
      {
         if (e.IsSelected)
         {
            this.OnErrorsSelectionChanged();
         }
      }

      /// <summary>
      /// Repoints mException, mTaskInfo and mErrorStack at the selected task and clears mAskEvteTo,
      /// so the mSend link and ask page reflect this row. With nothing selected, the details are
      /// cleared and the previous error fields are kept.
      /// </summary>
      private void OnErrorsSelectionChanged()
      {
         BatchTaskInfo failedTask = null;
         if (mErrors.SelectedItems.Count == 0)
         {
            mDetails.Lines = new string[0];
            return;
         }

         failedTask = this.mErrors.GetItemTag(mErrors.SelectedItems[0]) as BatchTaskInfo;
         if (failedTask == null) { return; }

         mException = failedTask.Error;
         mTaskInfo = failedTask.TaskInfo;
         mAskEvteTo = null;

         this.SetErrorStack( failedTask.ErrorStack );

         mDetails.Lines = GetDetails(failedTask);
      }

      /// <summary>
      /// Builds the detail lines for one task in order: custom message lines, start time, server
      /// line, then an error stack heading followed by its messages. The server comes from the
      /// task's service, falling back to the target's service. CopyToClipboard reuses the same
      /// output.
      /// </summary>
      private string[] GetDetails(BatchTaskInfo batchTask)
      {
         Vmomi.TaskInfo ti = batchTask.TaskInfo;
         Exception exception = batchTask.Error;
         List<string> sb = new List<string>();

         string customMsg = VpxClientCommon.Util.FaultParser.GetCustomErrorMessage(ti);
         if (!string.IsNullOrEmpty(customMsg))
         {
            // Splitting on the newline makes each message line its own entry in the details text
            // box.
            string[] result = customMsg.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            sb.AddRange(result);
         }

         sb.Add(this.FormatNameValueString(Strings.ErrorForm_TaskDetails_Time, batchTask.StartTime.ToString()));

         VmomiSupport.Service service = null;
         if (ti != null && ti.Task != null && ti.Task.Service != null)
         {
            service = ti.Task.Service;
         }
         if (service == null && batchTask.Target != null)
         {
            service = batchTask.Target.Service;
         }

         if(service != null)
         {
            string prompt = VpxClientCommon.Util.Helper.GetServerTypeName(service);
            string value = VpxClientCommon.Util.Helper.GetRootDisplayableName(service);
            sb.Add(this.FormatNameValueString(prompt, value));
         }

         ErrorStack stack = batchTask.ErrorStack;
         if (stack != null && stack.HasMessages)
         {
            string[] errors = stack.GetFullText(false);
            if (errors != null && errors.Length > 0)
            {
               sb.Add(this.FormatSectionString(Strings.ErrorForm_ErrorStack));
               sb.AddRange(errors);
            }
         }

         return sb.ToArray();
      }

      /// <summary>
      /// Columns 0 and 1 are sized to content; the message column starts at its WidthEx value
      /// before the list's last-column autosize runs.
      /// </summary>
      private void AutoSizeErrorColumns()
      {
         if (mErrors.Visible)
         {
            this.AutoSizeErrorColumn(0);
            this.AutoSizeErrorColumn(1);

            mErrorsMessageColumn.Width = mErrorsMessageColumn.WidthEx;

            this.mErrors.DoAutoSizeLastCol();
         }
      }

      private void FillMessageColumnOnIdle()
      {
         // The fill is routed through ControlHelper.RunOnceOnIdle rather than run inside the
         // resize or load step.
         ControlHelper.RunOnceOnIdle(this.FillMessageErrorColumn);
      }

      /// <summary>
      /// Gives the message column whatever width is left. With client width 600, number column 60
      /// and target column 120, it gets 420. It writes only on a change, and updates WidthEx too so
      /// both widths stay equal.
      /// </summary>
      private void FillMessageErrorColumn()
      {
         int remainingWidth = mErrors.ClientSize.Width - mErrorsNumberColumn.Width - mErrorsTargetColumn.Width;
         if (remainingWidth != mErrorsMessageColumn.Width)
         {
            mErrorsMessageColumn.WidthEx = remainingWidth;
            mErrorsMessageColumn.Width = remainingWidth;
         }
      }

      private void AutoSizeErrorColumn(int colIndex)
      {
         ColumnHeaderEx column = this.mErrors.ColumnsEx[colIndex];
         // Width is reset to zero before StretchColumnEx, so the stretch does not start from the
         // old width.
         column.Width = 0;
         this.mErrors.StretchColumnEx(colIndex, false);
      }

      #endregion

      #region ShowWarning

      /// <summary>
      /// The details box is hidden when details are null or empty, and the expander row is always
      /// hidden. The previous title is put back after the dialog closes; the result of the modal
      /// dialog is returned.
      /// </summary>
      public static DialogResult ShowWarning(IWin32Window owner, string message, string details, string title)
      {
         /// Pass details as an empty string for no details.
         /// Pass a null title to use the existing message box title.
         using (ErrorForm form = new ErrorForm())
         {
            form.mIcon.Image = SystemIcons.Warning.ToBitmap();
            string prevTitle = form.Text;
            if (title != null)
            {
               form.Text = title;
            }

            form.AutoSizeErrorDialog();

            form.Message.Text = message;
            form.mErrorStackLblPnl.Visible = false;

            form.Details.Visible = !string.IsNullOrEmpty(details);
            form.Details.Text = details;

            form.MakeErrorDialogSizable();

            DialogResult result;
            if (owner == null)
               result = form.ShowDialog();
            else
               result = form.ShowDialog(owner);

            form.Text = prevTitle;

            return result;
         }
      }

      /// <summary>
      /// Passes empty details, so the warning shows no details box.
      /// </summary>
      public static DialogResult ShowWarning(IWin32Window owner, string message, string title)
      {
         return ErrorForm.ShowWarning( owner, message, String.Empty, title );
      }

      #endregion

      #region Properties

      private static bool ShowStack
      {
         get { return ErrorForm.ForceShowStack; }
      }

      private TextBox Details
      {
         get { return mDetails; }
      }

      private Control Message
      {
         get { return mMessage; }
      }

      #endregion

      #region Event Handlers

      private void OnAskEvteTo(object sender, LinkLabelLinkClickedEventArgs e)
      {
         ShowAskEvteTo();
      }

      private void OnSendToEvteTo(object sender, LinkLabelLinkClickedEventArgs e)
      {
         ShowReportErrorForm();
      }

      /// <summary>
      /// KeyPreview is set in InitializeComponent, so Ctrl+C reaches the form even when a child
      /// control has focus; Handled stops further handling of the key.
      /// </summary>
      protected override void OnKeyDown(KeyEventArgs e)
      {
         if( e.Control && ( e.KeyCode == Keys.C ) )
         {
            e.Handled = true;
            this.CopyToClipboard();
         }
         base.OnKeyDown( e );
      }

      private void DetailsExpander_Clicked(object sender, EventArgs e)
      {
         ShowHideDetails();
      }

      /// <summary>
      /// Called from Dispose only when disposing with a components container. It releases the
      /// expander image reference and the lazily created bold font.
      /// </summary>
      private void OnDisposing()
      {
         this.mErrorStackIcon.Image = null;
         if (_boldFont != null)
         {
            _boldFont.Dispose();
            _boldFont = null;
         }
         mAskEvteTo = null;
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Hands the currently displayed message and details text, plus the current exception, to a
      /// separate modal report form.
      /// </summary>
      private void ShowReportErrorForm()
      {
         using (ReportErrorForm form = new ReportErrorForm())
         {
            form.Message = mMessage.Text;
            form.Details = mDetails.Text;
            form.Exception = mException;
            form.ShowDialog();
         }
      }

      /// <summary>
      /// Does nothing unless the current error is a FaultObject. Fault data is added only when
      /// there is no task information to describe the error.
      /// </summary>
      private void ShowAskEvteTo()
      {

         FaultObject fault = mException as FaultObject;
         if (fault == null)
         {
            return;
         }

         // Create the task data only once, so that the user doesn't
         // see the labels and values move around when they click the
         // next and previous buttons.

         if (mAskEvteTo == null)
         {
            mAskEvteTo = new AskEvteToPage(fault.Service, fault.Service.Log);
            mAskEvteTo.AddTaskData(mTaskInfo);
            mAskEvteTo.AddErrorDetail(mErrorStack);
            if (mTaskInfo == null)
            {
               mAskEvteTo.AddFaultData(fault);
            }
         }

         mAskEvteTo.Show();
      }

      /// <summary>
      /// Remove-then-add keeps exactly one OnAskEvteTo subscription even though batch selection
      /// calls this repeatedly. Tooltip delays are in milliseconds: 1 s before showing, 0.5 s
      /// between tips, and 20 s visible. A missing or empty stack hides the link.
      /// </summary>
      private void SetErrorStack(ErrorStack errorStack)
      {
         mErrorStack = errorStack;

         if (errorStack != null && errorStack.HasMessages)
         {
            mSend.Text = Strings.ErrorForm_SubmitToEvteTo;
            this.mSend.LinkClicked -= new LinkLabelLinkClickedEventHandler(OnAskEvteTo);
            this.mSend.LinkClicked += new LinkLabelLinkClickedEventHandler(OnAskEvteTo);
            mSend.Visible = true;

            mAskEvteToToolTip.AutomaticDelay = 1000;
            mAskEvteToToolTip.ReshowDelay = 500;
            mAskEvteToToolTip.AutoPopDelay = 20000;

            mAskEvteToToolTip.SetToolTip(mSend,
               AskEvteToPage.AskEvteToToolTipText
               + Environment.NewLine + RASStrings.AskEvteTo_ToolTip_CloseText);
         }
         else
         {
            mSend.Visible = false;
         }
      }

      /// <summary>
      /// Batch mode copies the title, then one line per failed task followed by that task's
      /// GetDetails lines indented by two spaces. Single mode copies the title, message, summary
      /// pairs, and the details when the expander icon is visible.
      /// </summary>
      private void CopyToClipboard()
      {
         StringBuilder text = new StringBuilder();
         text.Append(this.FormatSectionString(this.Text));
         if (mTaskBatch != null)
         {
            // Copy the that table header (the "main" error) only once.
            text.AppendLine();

            // Add all errors from the "details" list.
            foreach (BatchTaskInfo failedTask in mTaskBatch.FailedTasks)
            {
               String targetName = null;
               if (!String.IsNullOrEmpty(failedTask.TargetName))
               {
                  targetName = String.Format(Strings.ErrorForm_Copy_ForTarget, failedTask.TargetName);
               }

               text.AppendFormat(Strings.ErrorForm_Copy_TaskError, failedTask.ErrorNumber, targetName, failedTask.ErrorMessage);
               text.AppendLine();


               // Adding task details and invocation stack trace (similar to OnErrorsSelectionChanged)
               string[] details = GetDetails(failedTask);
               foreach (string taskDetail in details)
               {
                  text.Append("  ");
                  text.AppendLine(taskDetail);
               }
            }
         }
         else
         {
            // Append "Error Display Name" text like:
            //    "Could not setup Primary Interface '{1}' on a host '{0}'"
            text.AppendLine(mMessage.Text);

            if (mSummaryPnl.Visible)
            {
               // Summary controls are added in label/value pairs by AddSummaryItem, so i steps by
               // two; the i + 1 test skips a trailing unpaired control.
               for (int i = 0; i + 1 < mSummaryPnl.Controls.Count; i += 2)
               {
                  Control 
                     label = mSummaryPnl.Controls[i],
                     value = mSummaryPnl.Controls[i + 1];
                  text.AppendFormat("{0} {1}", label.Text, value.Text);
                  text.AppendLine();
               }
            }

            if (mErrorStackIcon.Visible)
            {
               // Append the basic exception information: message and stack trace.
               text.AppendLine(Strings.ErrorForm_ErrorStack);
               text.AppendLine(mDetails.Text);
            }
         }

         Clipboard.SetText(text.ToString());
      }

      private string FormatSectionString( string name )
      {
         return String.Format( Strings.ErrorForm_TaskDetails_Prompt, name );
      }

      private string FormatNameValueString( string name, string value )
      {
         return String.Format( Strings.ErrorForm_ErrorMessageDetailFormat, name, value );
      }

      /// <summary>
      /// ShowHideDetails toggles, so it is called only when details are currently hidden.
      /// </summary>
      private void ShowDetails()
      {
         if( !mDetails.Visible )
         {
            ShowHideDetails();
         }
      }

      /// <summary>
      /// Does nothing when the expander is not visible. On the first expand, row 5 is auto-sized so
      /// the content height includes the details, and that pinned minimum is saved in
      /// _minExpandSize. Later expands restore the last expanded height and that minimum.
      /// Collapsing zeroes row 5 and locks the height to the content again.
      /// </summary>
      private void ShowHideDetails()
      {
         if( mErrorStackExpander.Visible )
         {
            int prevHeight = _prevHeight;
            _prevHeight = this.Height;

            bool expandDetails = !mDetails.Visible;
            mDetails.Visible = expandDetails;

            mErrorStackIcon.Image = expandDetails ? this.mCollapseImg : this.mExpandImg;

            if( expandDetails )
            {
               // A Size of 0,0 removes the maximum limit so the form can grow while details are
               // added.
               this.MaximumSize = new Size( 0, 0 );

               // First time only.
               if( prevHeight == -1 )
               {
                  mContents.RowStyles[5] = new RowStyle( SizeType.AutoSize );

                  SetContentDerivedHeight();

                  _minExpandSize = this.MinimumSize;
               }

               this.MakeErrorFormGrowable();

               if( prevHeight != -1 )
               {
                  this.Height = prevHeight;
                  this.MinimumSize = _minExpandSize;
               }
            }
            else
            {
               mContents.RowStyles[5] = new RowStyle( SizeType.Absolute, 0 );

               SetContentDerivedHeight();
            }
            this.Refresh();
         }
      }

      /// <summary>
      /// Switching mContents from top dock to fill also stops OnSizeChanged from re-locking the
      /// height, so the user can resize freely.
      /// </summary>
      private void MakeErrorFormGrowable()
      {
         this.MaximumSize = new Size( MAX_LIMIT, MAX_LIMIT );

         this.mContents.AutoSize = false;
         this.mContents.Dock = DockStyle.Fill;
         this.mDetails.Dock = DockStyle.Fill;
         this.mContents.RowStyles[5] = new RowStyle( SizeType.Percent, 100 );
      }

      /// <summary>
      /// While mContents is docked to the top (fixed-height mode), every size change recomputes the
      /// locked height from the content.
      /// </summary>
      protected override void OnSizeChanged( EventArgs e )
      {
         base.OnSizeChanged( e );
         if( this.mContents.Dock == DockStyle.Top )
         {
            this.SetContentDerivedHeight();
         }
      }

      /// <summary>
      /// Lets column 1 size to the message and caps the message width. With a box width of 800 and
      /// message left 60, the message wraps at 740 pixels with unbounded height.
      /// </summary>
      private void AutoSizeErrorDialog()
      {
         mContents.ColumnStyles[1] = new System.Windows.Forms.ColumnStyle( SizeType.AutoSize );
         mSummaryPnl.AutoSize = true;
         mContents.AutoSize = true;

         int maxWidth = GetMessageBoxWidth() - mMessage.Left;
         mMessage.MaximumSize = new Size( maxWidth, MAX_LIMIT ); 
      }

      /// <summary>
      /// Locks the height, sizes the width to the content, then lets column 1 absorb resize width
      /// and sets the resource minimum width (int.Parse throws on a bad value). The height is
      /// recomputed because these changes can rewrap the text. Clearing the message maximum size
      /// last lets it widen with the form.
      /// </summary>
      private void MakeErrorDialogSizable()
      {
         SetContentDerivedHeight();

         SetContentDerivedWidth();

         mContents.ColumnStyles[1] = new System.Windows.Forms.ColumnStyle( SizeType.Percent, 100 );

         this.mMessage.Dock = DockStyle.Top;

         int minWidth = int.Parse( Strings.SingleErrorDialog_MinWidth );
         this.MinimumSize = new Size( minWidth, 0 );

         SetContentDerivedHeight();

         this.mMessage.MaximumSize = Size.Empty;
      }

      /// <summary>
      /// Border plus horizontal padding. With Width 416, client width 400 and padding 8 on each
      /// side, this gives 32.
      /// </summary>
      private int FormEmptyWidth
      {
         get
         {
            int width = this.Width - this.ClientSize.Width + this.Padding.Left + this.Padding.Right;
            return width;
         }
      }

      private int FormEmptyHeight
      {
         get
         {
            int height = this.Height - this.ClientSize.Height + this.Padding.Top + this.Padding.Bottom;
            return height;
         }
      }

      private void SetContentDerivedWidth()
      {
         mContents.Refresh();
         int width = mContents.Width + FormEmptyWidth;
         if( this.Width != width )
         {
            this.Width = width;
         }
      }

      /// <summary>
      /// Forces mContents to auto-size and dock to the top, then locks minimum and maximum height
      /// to its height plus the frame. With content 200 and frame 40, both become 240. The bounds
      /// are widened first so neither assignment ever sees a minimum above the maximum.
      /// </summary>
      private void SetContentDerivedHeight()
      {
         mContents.AutoSize = true;
         mContents.Dock = DockStyle.Top;
         mContents.Refresh();
         int height = mContents.Height + this.FormEmptyHeight;

         if( this.MinimumSize.Height != height ||
            this.MaximumSize.Height != height )
         {
            this.MaximumSize = new Size( MAX_LIMIT, MAX_LIMIT );
            this.MinimumSize = new Size( this.MinimumSize.Width, 0 );
            this.MaximumSize = new Size( MAX_LIMIT, height );
            this.MinimumSize = new Size( this.MinimumSize.Width, height );
         }
         if( this.Height != height )
         {
            this.Height = height;
         }
      }

      /// <summary>
      /// Rebuilds the summary table as Time, Target (when a display name exists) and Server (when
      /// the task has a service). The panel stays hidden when there is no task information.
      /// </summary>
      private void AddTaskInfo( Vmomi.TaskInfo ti )
      {
         mSummaryPnl.Visible = false;
         ControlHelper.ClearControls( mSummaryPnl );
         mSummaryPnl.RowCount = 1;

         if( ti == null )
         {
            return;
         }

         AddSummaryItem(
            "Time", Strings.ErrorForm_TaskDetails_Time, ti.StartTime.ToString() );

         EventHelper.TaskTargetResult? result = VpxClientCommon.Util.EventHelper.GetTaskTarget( ti );
         if( result != null )
         {
            if( !string.IsNullOrEmpty( result.Value.DisplayName ) )
            {
               AddSummaryItem(
                 "Target", Strings.ErrorForm_TaskDetails_Target, result.Value.DisplayName );
            }
         }

         if (ti.Task != null && ti.Task.Service != null)
         {
            string prompt = VpxClientCommon.Util.Helper.GetServerTypeName(ti.Task.Service);
            string value = VpxClientCommon.Util.Helper.GetRootDisplayableName(ti.Task.Service);
            AddSummaryItem("Server", prompt, value);

         }

         mSummaryPnl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
         mSummaryPnl.AutoSize = true;
         mSummaryPnl.Visible = true;
      }

      /// <summary>
      /// Built once from the form font and shared by all summary value labels.
      /// </summary>
      private Font BoldFont
      {
         get
         {
            if( _boldFont == null )
            {
               _boldFont = new Font( this.Font, FontStyle.Bold );
            }
            return _boldFont;
         }
      }

      /// <summary>
      /// Each row holds two controls, so the control count divided by two gives the next row; a row
      /// style is added only when that row does not exist yet. The label is formatted as a prompt
      /// and the value is shown in bold.
      /// </summary>
      private void AddSummaryItem( string ctrlName, string label, string value )
      {
         int row = mSummaryPnl.Controls.Count / 2;

         Label lbl = new Label();
         lbl.AutoSize = true;
         lbl.Name = "lbl"+ctrlName;
         lbl.AutoSize = true;
         lbl.Text = String.Format( Strings.ErrorForm_TaskDetails_Prompt, label );
         lbl.Padding = new Padding( 0, 0, 4, 8 );

         Label val = new Label();
         val.AutoSize = true;
         val.Name = "val" + ctrlName;
         val.AutoSize = true;
         val.Text = value;
         val.Font = BoldFont;
         val.Padding = new Padding( 4, 0, 0, 8 );

         if (mSummaryPnl.RowStyles.Count <= row)
         {
            mSummaryPnl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
         }
         mSummaryPnl.Controls.Add( lbl );
         mSummaryPnl.Controls.Add( val );
         mSummaryPnl.SetCellPosition( lbl, new TableLayoutPanelCellPosition( 0, row ) );
         mSummaryPnl.SetCellPosition( val, new TableLayoutPanelCellPosition( 1, row ) );
      }


      #endregion

      #region Windows Form Designer generated code

      /// <summary>
      /// Owns the tooltip; Dispose relies on it being non-null to run OnDisposing.
      /// </summary>
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.TextBox mDetails;
      private System.Windows.Forms.Button mOk;
      private System.Windows.Forms.PictureBox mIcon;
      private System.Windows.Forms.LinkLabel mSend;
      private System.Windows.Forms.TableLayoutPanel mContents;
      private System.Windows.Forms.Panel staticButtonPnl;
      private System.Windows.Forms.Label mMessage;
      private System.Windows.Forms.TableLayoutPanel mSummaryPnl;
      private EvteTo.CustomControls.ListViewEx mErrors;
      private EvteTo.CustomControls.ColumnHeaderEx mErrorsNumberColumn;
      private EvteTo.CustomControls.ColumnHeaderEx mErrorsTargetColumn;
      private EvteTo.CustomControls.ColumnHeaderEx mErrorsMessageColumn;
      private System.Windows.Forms.Label mDetailsLbl;
      private System.Windows.Forms.FlowLayoutPanel mErrorStackLblPnl;
      private System.Windows.Forms.PictureBox mErrorStackIcon;
      private System.Windows.Forms.LinkLabel mErrorStackExpander;
      private System.Windows.Forms.Panel staticRightBtnPnl;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         // OnDisposing runs only here, after the container and its tooltip are disposed.
         if( disposing && ( components != null ) )
         {
            components.Dispose();
            this.OnDisposing();
         }
         base.Dispose( disposing );
      }

      /// <summary>
      /// Lays out mContents rows: 0 icon and message, 1 error list, 2 summary, 3 expander, 4
      /// details label, 5 details box, 6 buttons. The RowStyles indexes used elsewhere refer to
      /// these rows. OK is both the accept and the cancel button.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorForm));
         this.mDetails = new System.Windows.Forms.TextBox();
         this.mOk = new System.Windows.Forms.Button();
         this.mIcon = new System.Windows.Forms.PictureBox();
         this.mSend = new System.Windows.Forms.LinkLabel();
         this.mContents = new System.Windows.Forms.TableLayoutPanel();
         this.mErrors = new EvteTo.CustomControls.ListViewEx();
         this.mErrorsNumberColumn = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mErrorsTargetColumn = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mErrorsMessageColumn = new EvteTo.CustomControls.ColumnHeaderEx();
         this.mErrorStackLblPnl = new System.Windows.Forms.FlowLayoutPanel();
         this.mErrorStackIcon = new System.Windows.Forms.PictureBox();
         this.mErrorStackExpander = new System.Windows.Forms.LinkLabel();
         this.staticButtonPnl = new System.Windows.Forms.Panel();
         this.staticRightBtnPnl = new System.Windows.Forms.Panel();
         this.mMessage = new System.Windows.Forms.Label();
         this.mSummaryPnl = new System.Windows.Forms.TableLayoutPanel();
         this.mDetailsLbl = new System.Windows.Forms.Label();
         ((System.ComponentModel.ISupportInitialize)(this.mIcon)).BeginInit();
         this.mContents.SuspendLayout();
         this.mErrorStackLblPnl.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.mErrorStackIcon)).BeginInit();
         this.staticButtonPnl.SuspendLayout();
         this.staticRightBtnPnl.SuspendLayout();
         this.SuspendLayout();
         // 
         // mDetails
         // 
         this.mContents.SetColumnSpan(this.mDetails, 2);
         resources.ApplyResources(this.mDetails, "mDetails");
         this.mDetails.Name = "mDetails";
         this.mDetails.ReadOnly = true;
         // 
         // mOk
         // 
         this.mOk.DialogResult = System.Windows.Forms.DialogResult.OK;
         resources.ApplyResources(this.mOk, "mOk");
         this.mOk.Name = "mOk";
         this.mOk.UseVisualStyleBackColor = true;
         // 
         // mIcon
         // 
         resources.ApplyResources(this.mIcon, "mIcon");
         this.mIcon.Name = "mIcon";
         this.mIcon.TabStop = false;
         // 
         // mSend
         // 
         resources.ApplyResources(this.mSend, "mSend");
         this.mSend.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
         this.mSend.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(255)))));
         this.mSend.Name = "mSend";
         this.mSend.TabStop = true;
         this.mSend.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(255)))));
         // 
         // mContents
         // 
         resources.ApplyResources(this.mContents, "mContents");
         this.mContents.Controls.Add(this.mErrors, 0, 1);
         this.mContents.Controls.Add(this.mErrorStackLblPnl, 0, 3);
         this.mContents.Controls.Add(this.mIcon, 0, 0);
         this.mContents.Controls.Add(this.staticButtonPnl, 0, 6);
         this.mContents.Controls.Add(this.mMessage, 1, 0);
         this.mContents.Controls.Add(this.mSummaryPnl, 1, 2);
         this.mContents.Controls.Add(this.mDetailsLbl, 0, 4);
         this.mContents.Controls.Add(this.mDetails, 0, 5);
         this.mContents.MinimumSize = new System.Drawing.Size(400, 50);
         this.mContents.Name = "mContents";
         // 
         // mErrors
         // 
         this.mErrors.AllowColumnReorder = true;
         this.mErrors.AlwaysFireBeforeAfterSelectEvent = false;
         this.mErrors.AntiAliasedText = false;
         this.mErrors.ApplyMultiSelectionChanges = false;
         this.mErrors.AutoResizeVertical = false;
         this.mErrors.AutoSizeColumn = false;
         this.mErrors.AutoSizeLastCol = false;
         this.mErrors.CacheFilteredItems = false;
         this.mErrors.CanSelectColumn = true;
         this.mErrors.CanSelectSubItem = true;
         this.mErrors.CanShowHeaderContextMenu = false;
         this.mErrors.CategoryFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.mErrors.CenterDraw = true;
         this.mErrors.ChangeSelectionOnRightClick = true;
         this.mErrors.CollapseExpandColumn = null;
         this.mErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mErrorsNumberColumn,
            this.mErrorsTargetColumn,
            this.mErrorsMessageColumn});
         this.mErrors.ColumnsEx.Add(this.mErrorsNumberColumn);
         this.mErrors.ColumnsEx.Add(this.mErrorsTargetColumn);
         this.mErrors.ColumnsEx.Add(this.mErrorsMessageColumn);
         this.mContents.SetColumnSpan(this.mErrors, 2);
         this.mErrors.ComboBoxAutoSuggest = false;
         this.mErrors.DefaultFilterColumns = null;
         this.mErrors.DefaultImageColumn = 0;
         this.mErrors.DefaultImageColumnIndex = -1;
         this.mErrors.DefaultInlineEditColumnIndex = -1;
         this.mErrors.DefaultShowFiltering = false;
         this.mErrors.DesignProp = true;
         this.mErrors.DisplayMessage = "";
         this.mErrors.DoubleBuffer = true;
         this.mErrors.DrawGrid = false;
         this.mErrors.EnableClipboardCopying = false;
         this.mErrors.EnableContextMenu = true;
         this.mErrors.EnableDelete = false;
         this.mErrors.EnableDrag = false;
         this.mErrors.EnableRename = false;
         this.mErrors.EnableSetRedraw = true;
         this.mErrors.EnableShowInView = false;
         this.mErrors.EnableShowInViewColor = false;
         this.mErrors.EnableSubitemSelection = false;
         this.mErrors.EndDrag = false;
         this.mErrors.EndTrack = false;
         this.mErrors.EscapeEdit = false;
         this.mErrors.FullRowSelect = true;
         this.mErrors.HasEmbeddedControls = false;
         this.mErrors.HasFilterControl = false;
         this.mErrors.HeaderColumnsWidthProp = "";
         this.mErrors.HeaderControlHeight = 17;
         this.mErrors.HeaderControlIntegral = 1;
         this.mErrors.HeaderDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Default;
         this.mErrors.InitialExpandState = true;
         this.mErrors.InsertItems = false;
         this.mErrors.IntegralHeight = false;
         this.mErrors.ItemHeight = 17;
         this.mErrors.Loading = false;
         resources.ApplyResources(this.mErrors, "mErrors");
         this.mErrors.MatrixView = false;
         this.mErrors.MaxLengthInlineEditing = 80;
         this.mErrors.Name = "mErrors";
         this.mErrors.PropagateCheckboxStates = true;
         this.mErrors.RemoveSelectionOnClick = true;
         this.mErrors.RemovingItems = false;
         this.mErrors.SavePropWhenDestroyed = false;
         this.mErrors.SavePropWhenModified = true;
         this.mErrors.ShowLines = false;
         this.mErrors.SingleSelect = true;
         this.mErrors.SortedColumnProp = "";
         this.mErrors.SubitemSelectionIndex = -1;
         this.mErrors.TopLevelContextMenu = true;
         this.mErrors.UseCompatibleStateImageBehavior = false;
         this.mErrors.UseDefaultLinkColor = true;
         this.mErrors.UseHeaderFont = true;
         this.mErrors.UseInitialExpandState = true;
         this.mErrors.View = System.Windows.Forms.View.Details;
         // 
         // mErrorsNumberColumn
         // 
         this.mErrorsNumberColumn.AllowDuplicateText = true;
         this.mErrorsNumberColumn.AntiAliasedText = false;
         this.mErrorsNumberColumn.CanCollapseExpand = false;
         this.mErrorsNumberColumn.CanDisposeFont = true;
         this.mErrorsNumberColumn.CanDrag = false;
         this.mErrorsNumberColumn.CanEdit = false;
         this.mErrorsNumberColumn.CanEditMultiSelect = false;
         this.mErrorsNumberColumn.CanResize = false;
         this.mErrorsNumberColumn.CanShowHide = true;
         this.mErrorsNumberColumn.CanSort = false;
         this.mErrorsNumberColumn.CheckBoxImage = null;
         this.mErrorsNumberColumn.CheckBoxImageCount = 5;
         this.mErrorsNumberColumn.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Indeterminate;
         this.mErrorsNumberColumn.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsNumberColumn.CollapseExpandImage = null;
         this.mErrorsNumberColumn.CollapseExpandImageCount = 2;
         this.mErrorsNumberColumn.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsNumberColumn.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Default;
         this.mErrorsNumberColumn.ColumnImage = null;
         this.mErrorsNumberColumn.ColumnImageCount = 1;
         this.mErrorsNumberColumn.ColumnImageCountEx = 1;
         this.mErrorsNumberColumn.ColumnImageEx = null;
         this.mErrorsNumberColumn.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Generic;
         this.mErrorsNumberColumn.Custom = false;
         this.mErrorsNumberColumn.Disabled = false;
         this.mErrorsNumberColumn.HasCheckBox = false;
         this.mErrorsNumberColumn.HasMultiLineText = false;
         this.mErrorsNumberColumn.HasRadioButton = false;
         this.mErrorsNumberColumn.HdrColumnImageCount = 1;
         this.mErrorsNumberColumn.HdrImageIndex = 0;
         this.mErrorsNumberColumn.HeaderImage = null;
         this.mErrorsNumberColumn.Hidden = false;
         this.mErrorsNumberColumn.ImageOffset = 4;
         this.mErrorsNumberColumn.IntegralHeight = false;
         this.mErrorsNumberColumn.LinkBehavior = EvteTo.CustomControls.LinkBehavior.DefaultControlOptions;
         this.mErrorsNumberColumn.LinkColor = System.Drawing.Color.Blue;
         this.mErrorsNumberColumn.LinkLabel = false;
         this.mErrorsNumberColumn.RadioButtonImage = null;
         this.mErrorsNumberColumn.RadioButtonImageCount = 6;
         this.mErrorsNumberColumn.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsNumberColumn.Selected = false;
         this.mErrorsNumberColumn.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mErrorsNumberColumn.TagEx = null;
         resources.ApplyResources(this.mErrorsNumberColumn, "mErrorsNumberColumn");
         this.mErrorsNumberColumn.TextBoxType = EvteTo.CustomControls.TextBoxType.NoTextbox;
         this.mErrorsNumberColumn.TextEx = "";
         this.mErrorsNumberColumn.TextWrap = false;
         this.mErrorsNumberColumn.ToolTip = null;
         this.mErrorsNumberColumn.TransparentColor = System.Drawing.Color.Empty;
         this.mErrorsNumberColumn.ValidateValue = false;
         this.mErrorsNumberColumn.WidthEx = 60;
         // 
         // mErrorsTargetColumn
         // 
         this.mErrorsTargetColumn.AllowDuplicateText = true;
         this.mErrorsTargetColumn.AntiAliasedText = false;
         this.mErrorsTargetColumn.CanCollapseExpand = false;
         this.mErrorsTargetColumn.CanDisposeFont = true;
         this.mErrorsTargetColumn.CanDrag = false;
         this.mErrorsTargetColumn.CanEdit = false;
         this.mErrorsTargetColumn.CanEditMultiSelect = false;
         this.mErrorsTargetColumn.CanResize = false;
         this.mErrorsTargetColumn.CanShowHide = true;
         this.mErrorsTargetColumn.CanSort = false;
         this.mErrorsTargetColumn.CheckBoxImage = null;
         this.mErrorsTargetColumn.CheckBoxImageCount = 5;
         this.mErrorsTargetColumn.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Indeterminate;
         this.mErrorsTargetColumn.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsTargetColumn.CollapseExpandImage = null;
         this.mErrorsTargetColumn.CollapseExpandImageCount = 2;
         this.mErrorsTargetColumn.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsTargetColumn.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Default;
         this.mErrorsTargetColumn.ColumnImage = null;
         this.mErrorsTargetColumn.ColumnImageCount = 1;
         this.mErrorsTargetColumn.ColumnImageCountEx = 1;
         this.mErrorsTargetColumn.ColumnImageEx = null;
         this.mErrorsTargetColumn.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Generic;
         this.mErrorsTargetColumn.Custom = false;
         this.mErrorsTargetColumn.Disabled = false;
         this.mErrorsTargetColumn.HasCheckBox = false;
         this.mErrorsTargetColumn.HasMultiLineText = false;
         this.mErrorsTargetColumn.HasRadioButton = false;
         this.mErrorsTargetColumn.HdrColumnImageCount = 1;
         this.mErrorsTargetColumn.HdrImageIndex = 0;
         this.mErrorsTargetColumn.HeaderImage = null;
         this.mErrorsTargetColumn.Hidden = false;
         this.mErrorsTargetColumn.ImageOffset = 4;
         this.mErrorsTargetColumn.IntegralHeight = false;
         this.mErrorsTargetColumn.LinkBehavior = EvteTo.CustomControls.LinkBehavior.DefaultControlOptions;
         this.mErrorsTargetColumn.LinkColor = System.Drawing.Color.Blue;
         this.mErrorsTargetColumn.LinkLabel = false;
         this.mErrorsTargetColumn.RadioButtonImage = null;
         this.mErrorsTargetColumn.RadioButtonImageCount = 6;
         this.mErrorsTargetColumn.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsTargetColumn.Selected = false;
         this.mErrorsTargetColumn.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mErrorsTargetColumn.TagEx = null;
         resources.ApplyResources(this.mErrorsTargetColumn, "mErrorsTargetColumn");
         this.mErrorsTargetColumn.TextBoxType = EvteTo.CustomControls.TextBoxType.NoTextbox;
         this.mErrorsTargetColumn.TextEx = "";
         this.mErrorsTargetColumn.TextWrap = false;
         this.mErrorsTargetColumn.ToolTip = null;
         this.mErrorsTargetColumn.TransparentColor = System.Drawing.Color.Empty;
         this.mErrorsTargetColumn.ValidateValue = false;
         this.mErrorsTargetColumn.WidthEx = 60;
         // 
         // mErrorsMessageColumn
         // 
         this.mErrorsMessageColumn.AllowDuplicateText = true;
         this.mErrorsMessageColumn.AntiAliasedText = false;
         this.mErrorsMessageColumn.CanCollapseExpand = false;
         this.mErrorsMessageColumn.CanDisposeFont = true;
         this.mErrorsMessageColumn.CanDrag = false;
         this.mErrorsMessageColumn.CanEdit = false;
         this.mErrorsMessageColumn.CanEditMultiSelect = false;
         this.mErrorsMessageColumn.CanResize = false;
         this.mErrorsMessageColumn.CanShowHide = true;
         this.mErrorsMessageColumn.CanSort = false;
         this.mErrorsMessageColumn.CheckBoxImage = null;
         this.mErrorsMessageColumn.CheckBoxImageCount = 5;
         this.mErrorsMessageColumn.CheckBoxState = EvteTo.CustomControls.CheckBoxState.Indeterminate;
         this.mErrorsMessageColumn.CheckBoxTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsMessageColumn.CollapseExpandImage = null;
         this.mErrorsMessageColumn.CollapseExpandImageCount = 2;
         this.mErrorsMessageColumn.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsMessageColumn.ColumnDrawStyle = EvteTo.CustomControls.HeaderDrawStyle.Default;
         this.mErrorsMessageColumn.ColumnImage = null;
         this.mErrorsMessageColumn.ColumnImageCount = 1;
         this.mErrorsMessageColumn.ColumnImageCountEx = 1;
         this.mErrorsMessageColumn.ColumnImageEx = null;
         this.mErrorsMessageColumn.ColumnStyle = EvteTo.CustomControls.ColumnStyle.Generic;
         this.mErrorsMessageColumn.Custom = false;
         this.mErrorsMessageColumn.Disabled = false;
         this.mErrorsMessageColumn.HasCheckBox = false;
         this.mErrorsMessageColumn.HasMultiLineText = false;
         this.mErrorsMessageColumn.HasRadioButton = false;
         this.mErrorsMessageColumn.HdrColumnImageCount = 1;
         this.mErrorsMessageColumn.HdrImageIndex = 0;
         this.mErrorsMessageColumn.HeaderImage = null;
         this.mErrorsMessageColumn.Hidden = false;
         this.mErrorsMessageColumn.ImageOffset = 4;
         this.mErrorsMessageColumn.IntegralHeight = false;
         this.mErrorsMessageColumn.LinkBehavior = EvteTo.CustomControls.LinkBehavior.DefaultControlOptions;
         this.mErrorsMessageColumn.LinkColor = System.Drawing.Color.Blue;
         this.mErrorsMessageColumn.LinkLabel = false;
         this.mErrorsMessageColumn.RadioButtonImage = null;
         this.mErrorsMessageColumn.RadioButtonImageCount = 6;
         this.mErrorsMessageColumn.RadioButtonTransparentColor = System.Drawing.Color.Empty;
         this.mErrorsMessageColumn.Selected = false;
         this.mErrorsMessageColumn.SortOrder = System.Windows.Forms.SortOrder.None;
         this.mErrorsMessageColumn.TagEx = null;
         resources.ApplyResources(this.mErrorsMessageColumn, "mErrorsMessageColumn");
         this.mErrorsMessageColumn.TextBoxType = EvteTo.CustomControls.TextBoxType.NoTextbox;
         this.mErrorsMessageColumn.TextEx = "";
         this.mErrorsMessageColumn.TextWrap = false;
         this.mErrorsMessageColumn.ToolTip = null;
         this.mErrorsMessageColumn.TransparentColor = System.Drawing.Color.Empty;
         this.mErrorsMessageColumn.ValidateValue = false;
         this.mErrorsMessageColumn.WidthEx = 60;
         // 
         // mErrorStackLblPnl
         // 
         resources.ApplyResources(this.mErrorStackLblPnl, "mErrorStackLblPnl");
         this.mContents.SetColumnSpan(this.mErrorStackLblPnl, 2);
         this.mErrorStackLblPnl.Controls.Add(this.mErrorStackIcon);
         this.mErrorStackLblPnl.Controls.Add(this.mErrorStackExpander);
         this.mErrorStackLblPnl.Name = "mErrorStackLblPnl";
         // 
         // mErrorStackIcon
         // 
         resources.ApplyResources(this.mErrorStackIcon, "mErrorStackIcon");
         this.mErrorStackIcon.Name = "mErrorStackIcon";
         this.mErrorStackIcon.TabStop = false;
         this.mErrorStackIcon.Click += new System.EventHandler(this.DetailsExpander_Clicked);
         // 
         // mErrorStackExpander
         // 
         resources.ApplyResources(this.mErrorStackExpander, "mErrorStackExpander");
         this.mErrorStackExpander.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
         this.mErrorStackExpander.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(255)))));
         this.mErrorStackExpander.Name = "mErrorStackExpander";
         this.mErrorStackExpander.TabStop = true;
         this.mErrorStackExpander.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(255)))));
         this.mErrorStackExpander.Click += new System.EventHandler(this.DetailsExpander_Clicked);
         // 
         // staticButtonPnl
         // 
         resources.ApplyResources(this.staticButtonPnl, "staticButtonPnl");
         this.mContents.SetColumnSpan(this.staticButtonPnl, 2);
         this.staticButtonPnl.Controls.Add(this.staticRightBtnPnl);
         this.staticButtonPnl.Controls.Add(this.mSend);
         this.staticButtonPnl.Name = "staticButtonPnl";
         // 
         // staticRightBtnPnl
         // 
         resources.ApplyResources(this.staticRightBtnPnl, "staticRightBtnPnl");
         this.staticRightBtnPnl.Controls.Add(this.mOk);
         this.staticRightBtnPnl.Name = "staticRightBtnPnl";
         // 
         // mMessage
         // 
         resources.ApplyResources(this.mMessage, "mMessage");
         this.mMessage.Name = "mMessage";
         // 
         // mSummaryPnl
         // 
         resources.ApplyResources(this.mSummaryPnl, "mSummaryPnl");
         this.mSummaryPnl.Name = "mSummaryPnl";
         // 
         // mDetailsLbl
         // 
         resources.ApplyResources(this.mDetailsLbl, "mDetailsLbl");
         this.mContents.SetColumnSpan(this.mDetailsLbl, 2);
         this.mDetailsLbl.Name = "mDetailsLbl";
         // 
         // ErrorForm
         // 
         this.AcceptButton = this.mOk;
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.mOk;
         this.ControlBox = false;
         this.Controls.Add(this.mContents);
         this.KeyPreview = true;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ErrorForm";
         this.ShowIcon = false;
         ((System.ComponentModel.ISupportInitialize)(this.mIcon)).EndInit();
         this.mContents.ResumeLayout(false);
         this.mContents.PerformLayout();
         this.mErrorStackLblPnl.ResumeLayout(false);
         this.mErrorStackLblPnl.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.mErrorStackIcon)).EndInit();
         this.staticButtonPnl.ResumeLayout(false);
         this.staticButtonPnl.PerformLayout();
         this.staticRightBtnPnl.ResumeLayout(false);
         this.ResumeLayout(false);

      }
      #endregion
   }
}
