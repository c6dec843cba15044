namespace VpxClientCommon.WizardFramework {
   using System;
   using System.ComponentModel;
   using System.Windows.Forms;

   using VmomiSupport;
   using VpxClientCommon.Util;

   /// <summary>
   /// Base class for all pages of a TocWizard.
   /// </summary>
   public class TocWzPage : System.Windows.Forms.UserControl {
      /// <summary>
      /// Needed to allow the Forms Designer to work
      /// </summary>
      private System.ComponentModel.Container components = null;

      private Service mService;

      /// <summary>
      /// Service object this page works with
      /// </summary>
      [Browsable(false)]
      public Service Service
      {
         get
         {
            return mService;
         }

         set
         {
            // Assigning the same service again is ignored. InitWithVIService therefore runs only
            // when the value actually changes, including a change to null.
            if (mService == value)
            {
               return;
            }

            mService = value;
            InitWithVIService();
         }
      }

      /// <summary>
      /// Handler Event used to instantiate and initialize 
      /// the page with a Service object.
      /// </summary>
      protected virtual void InitWithVIService()
      {

      }

      /// <summary>
      /// Tells wizard if we are to be viewable
      /// </summary>
      public virtual bool Viewable {
         get {
            return true;
         }
      }

      /// <summary>
      /// Should the wizard display its "summary info" for 
      /// this page when the wizard completes.
      /// </summary>
      public virtual void AddSummaryItems(ListView list) {
         //
         // Default implementation... no summary option
         // causes no summary items.
         //
         if (mSummaryOption == "XYZZY") {
            // XYZZY is the initial value of mSummaryOption, so reaching here means a subclass
            // neither overrode this method nor set the field. No summary line is added in that
            // case.
            VpxDebug.Assert(false, "A TocWzPage failed to override the summary line.");
            return;
         }
         // Setting mSummaryOption to an empty string is how a page opts out of a summary line.
         if (mSummaryOption != String.Empty) {
            ListViewItem li = new ListViewItem(mSummaryOption);
            li.SubItems.Add(mSummaryValue);
            list.Items.Add(li);
         }
      }

      /// <summary>
      /// Hook for drawing a watermark behind the wizard.
      /// </summary>
      public virtual bool WantsWatermark {
         get { return false; }
      }

      /// <summary>
      /// Hook for how many levels of a hierarchy we are in.
      /// </summary>
      protected int mGroupDepth = 0;
      /// <summary>
      /// Hook for how many levels of a hierarchy we are in.
      /// </summary>
      public virtual int GroupDepth {
         get { return mGroupDepth; }
      }

      /// <summary>
      /// Flag defining if this page is complete
      /// </summary>
      public bool Complete;

      /// <summary>
      /// Context ID for this page
      /// </summary>
      protected string mPageContextID = String.Empty;

      /// <summary>
      /// Index of Wizard page to show when the Next button is clicked
      /// </summary>
      public int NextIndex = -1;

      /// <summary>
      /// Index of Wizard page to show when the Back button is clicked.
      /// </summary>
      public int BackIndex = -1;

      /// <summary>
      /// Entry on the table of contents for this page
      /// </summary>
      protected string mTocEntry;
      /// <summary>
      /// Entry on the table of contents for this page
      /// </summary>
      public virtual string TocEntry {
         get { return mTocEntry; }
      }

      /// <summary>
      /// Tree node for this page in the table of contents
      /// </summary>
      public TreeNode TocNode = new TreeNode();

      /// <summary>
      /// Page Title for this page
      /// </summary>
      protected string mTitle;
      /// <summary>
      /// Page Title for this page
      /// </summary>
      public virtual string Title {
         get { return mTitle; }
      }

      /// <summary>
      /// Page Subtitle for this page
      /// </summary>
      protected string mSubtitle;
      /// <summary>
      /// Page Subtitle for this page
      /// </summary>
      public virtual string Subtitle {
         get { return mSubtitle; }
      }

      /// <summary>
      /// User-friendly string defining the wizard option set for this page
      /// </summary>
      protected string mSummaryOption = "XYZZY";

      /// <summary>
      /// User-friendly string defining the wizard values for this page
      /// </summary>
      protected string mSummaryValue = String.Empty;

      /// <summary>
      /// Backing delegate for BeginValidateData; it may hold several handlers.
      /// </summary>
      private ValidatePageDataEventHandler beginValidateData;

      /// <summary>
      /// Constructs TocWzPage without initializing TocWizard member variable.
      /// </summary>
      public TocWzPage() {
         //
         // Required for Windows.Forms Class Composition Designer support
         //
         InitializeComponent();
      }

      /// <summary>
      /// Constructs TocWzPage
      /// </summary>
      /// <param name="myBoss">TocWizard used to initialize its boss memory</param>
      public TocWzPage(TocWizard myBoss) {
         InitializeComponent();

         // mWizard stays null with the parameterless constructor, which exists for designer
         // support.
         mWizard = myBoss;
      }

      /// <summary>
      /// TocWizard which is boss of this TocWzPage
      /// </summary>
      protected TocWizard mWizard;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing) {
         if (disposing) {
            if(components != null) {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         components = new System.ComponentModel.Container();
      }
      #endregion

      /// <summary>
      /// This is called when the wizard tries to back out
      /// of the current page.  You can use this if you
      /// need t do something, like prime the next page
      /// with settings that the wizard pages do containt
      /// on entry.  (This is mostlyKludge.
      /// </summary>
      public virtual void OnBack() {}

      /// <summary>
      /// This is called when the TocWizard discovers we are
      /// the active page (via its Show member method) and
      /// that all items returned by our Controls accessor
      /// returning the SIZE method have been
      /// returned (no more are coming).
      /// 
      /// THE WIZARD BUTTONS ARE ALREADY VISIBLE
      /// </summary>
      public virtual void OnDevalidate() {}

      /// <summary>
      /// This is called when the TocWizard discovers we are
      /// becoming the active page (via its Show member method) and
      /// that all items returned by our Controls
      /// returning the SIZE method have been
      /// returned (no more are coming).
      ///
      /// THE WIZARD BUTTONS ARE NOT YET VISIBLE
      /// </summary>
      public virtual void OnActivate() {

		 // Runs on every activation, before focus is set, so a subclass can record its settings
		 // each time the page is entered.
		 StoreInitialSettings();

         /* Give the first focus to the first control that is visible */
         if (this.Controls.Count > 0) {
            // Focuses the first visible child in Controls order. The loop stops at that child even
            // if Focus returns false, for example for a disabled control.
            foreach (Control c in this.Controls) {
               if (c.Visible) {
                  c.Focus();
                  return;
               }
            }
         }

         // Reached only when no child is visible, and focus then moves to the wizard. mWizard is
         // set only by the constructor overload that takes a TocWizard.
         mWizard.FocusNext();
      }

      /// <summary>
      /// This is addded so consumers can add an asyncrhonous event handler
      /// to do thier own validation.  The event handler methods are called
      /// by <see cref="ValidateDataAsync" />
      /// </summary>
      public event ValidatePageDataEventHandler BeginValidateData {
         // Synchronized locks on this page instance, so concurrent add and remove calls do not
         // lose handlers.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add {
            beginValidateData += value;
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove {
            beginValidateData -= value;
         }
      }

      /// <summary>
      /// This method is used to get the data contained here validated.
      /// If the event handler BeginValidateData returns false then
      /// ValidateData will not get called.  Else, this method
      /// will call ValidateData and call the delegate with the result
      /// of ValidateData.
      /// </summary>
      /// <param name="h">The delegate to be called back with the status</param>
      public void ValidateDataAsync(PageValidationCompletedHandler h) {
         // The callback is mandatory because every path below reports its result through it.
         if (h == null) {
            throw new ArgumentNullException("h");
         }

         if(beginValidateData != null) {
            ValidatePageDataArgs args = 
               new ValidatePageDataArgs(this, h);
            // With several handlers, only the last handler's return value counts. A true result
            // means the handler takes over and must call h itself, and ValidateData is skipped.
            if(beginValidateData(args)) {
               // something external is validating the data so
               // just return the argument back
               return;
            }
         }

         // An exception from ValidateData is shown to the user and reported as Invalid, so the
         // caller still receives a result.
         try {
            PageValidationResult result = ValidateData();
            h(this, result);
         } catch(Exception e) {
            VpxClientCommon.Util.Dialogs.ShowException(e);
            h(this, PageValidationResult.Invalid);
         }
      }

      /// <summary>
      /// This method is used to get the data contained here validated.
      /// </summary>
      /// <returns>the validaion status</returns>
      public virtual PageValidationResult ValidateData() {
         // The default accepts any data; pages with input override this.
         return PageValidationResult.OK;
      }

      /// <summary>
      /// Any validation of the data contained here should go in this method
      /// to verify that the data is invalid.
      /// If you return something other than OK, the Wizard's dialog
      /// is kept visible and the focus is set back to you.
      /// </summary>
      /// <returns>Validation Status</returns>
      public virtual PageValidationResult InValidateData() {
         // The default reports Invalid whatever the page holds.
         return PageValidationResult.Invalid;
      }

      /// <summary>
      /// Get context id that's used on the help page
      /// </summary>
      /// <returns>context id string</returns>
      public virtual string GetPageHelpContext () {
         return mPageContextID;
      }

      /// <summary>
      /// Set the context id of the wizard page
      /// </summary>
      /// <param name="ctx">context id string</param>
      public virtual void SetPageHelpContext (string ctx) {
         mPageContextID = ctx;
      }

	  /// <summary>
	  /// If there is some special billiing that needs to take
	  /// place when the pages
	  /// get reseted when the user jumps to a earlier page and changes
	  /// one of the earlier page settings, override this.
	  /// </summary>
											
	  public virtual void RestoreInitialSettings()
      {}

	  /// <summary>
	  /// If there is some special handling for the pages
	  /// that get effected when the user jumps back 
	  /// to an earlier page and changes one of the earlier
	  /// page settings.
	  /// </summary>

	  protected virtual void StoreInitialSettings()
	  {}
	};
}
