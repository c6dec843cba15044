using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VpxClientCommon.Localization;
using VpxClientCommon.Util;
using VirtualInfrastructure.Utils;
using EvteTo.Vim.Ui.Framework;

namespace VpxClientCommon.WizardFramework {
    public class TocWizard : Form, ManagedVimComponent {
        public enum MoveType {
            Next,
            Back,
            Jump,
            None
        }

        /// <summary>
        /// Instance with Public and NonPublic lets Dispose find page fields of any visibility.
        /// GetFields on a derived type does not return private fields declared on its base classes.
        /// </summary>
        private const BindingFlags FIELD_BINDING =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        //
        // ManagedVimComponent Impl
        //

        public bool IsCurrentPage(TocWzPage page) {
            // False for a null page or before any page is current; the comparison is by reference.
            if (page == null) {
                return false;
            }
            if (mPages == null || mPages.CurrentPage == null) {
                return false;
            }
            return page == mPages.CurrentPage;
        }
        public object Content {
            get {
                return this;
            }
            set {
            }
        }

        public void BeforeAdded(ManagedVimComponent parent) {
        }

        public virtual void AddComponent(ManagedVimComponent child, DynamicPropertySet customizations) {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual DynamicPropertySpec ExpectedChildCustomizations {
            get {
                return null;
            }
        }

        public virtual VimComponent Owner {
            get {
                return mOwner;
            }
            set {
                mOwner = value;
            }
        }

        public virtual bool RemoveComponent(ManagedVimComponent child) {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual VimContext VimContext {
            get {
                return mVimContext;
            }
            set {
                // A null or unchanged context is ignored, so InitWizard runs only on a real
                // change. The service is set on mPages first so InitWizard can use it.
                if (value == null || value == mVimContext) {
                    return;
                }
                mVimContext = value;
                mPages.Service = mVimContext.Service;
                this.InitWizard();
            }
        }

        public virtual bool AdmitsSubComponents {
            get {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public virtual string Id {
            get {
                // The runtime type's full name, so all instances of one wizard class share an Id.
                return this.GetType().ToString();
            }
        }

        public virtual List<VimComponent> SubComponents {
            get {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public virtual DynamicPropertySpec VimContextSpec {
            get {
                return null;
            }
        }

        protected virtual void InitWizard() { }

        //
        // Property accessor code
        //

        [Browsable(false)]
        public bool DisposesPagesOnClose {
            get {
                return mDisposesPagesOnClose;
            }
            set {
                mDisposesPagesOnClose = value;
            }
        }
        public bool Running {
            get {
                return mRunning;
            }
        }
        protected TocWzPage PageLeaving {
            get {
                return mPageLeaving;
            }
        }
        protected TocWzPage PageEntering {
            get {
                return mPageEntering;
            }
        }

        /// <summary>
        /// Constructs a TocWizard object, and initializes the controls on it
        /// </summary>
        ///
        public TocWizard()
            : base() {
            InitializeComponent();

            // Need to get painting working - set the watermark picture
            Image i = Resource.GetImage("wizards/watermark");
            // DoLayout sizes the watermark from this image, so it must be set before the first
            // watermark page.
            this.picWatermark.BackgroundImage = i;

            // For Random wait display
            mWait.Image = Resource.GetImage("misc/wait2");
        }

        /// <summary>
        /// This method runs the wizard.  This basically means add pages to the
        /// PageList thru the AddPages abstract so we know what pages we have.
        /// Then we repopulate the TOC based upon what is in PageList, then do
        /// the initial next page stuff, and call this.ShowDialog() so we modally 
        /// display ourself to the user.
        /// </summary>
        /// After showdialog returns, we return true if the dialog result is OK,
        /// false otherwise.
        ///
        public virtual bool Run(Form parent) {
            // The order is fixed: AddPages fills mPages, RepopulateToc builds the tree from it,
            // and DoNewPage needs a current page. Running is true only while ShowDialog blocks.
            AddPages();
            RepopulateToc();
            DoNewPage();
            mRunning = true;
            ShowDialog(parent);
            mRunning = false;
            return (DialogResult == DialogResult.OK);
        }

        /// <summary>
        /// A wizard is made up of TocWzPage's -- the form is really just shell
        /// for its many responsibilities.  So when the form is disposed, we also 
        /// have to dispose of our pages.  We do this by reflecting on the pages 
        /// and calling dispose for each guy.
        /// </summary>
        /// 
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Dispose of class fields that are TocWzPages.
                Type myType = GetType();
                Type wizardType = typeof(TocWizard);
                FieldInfo[] fields =
                    myType.GetFields(FIELD_BINDING);
                foreach (FieldInfo f in fields) {
                    // The filter keeps only fields declared on TocWizard or a subclass, so Form's
                    // own fields are never touched. This includes mPageLeaving and mPageEntering,
                    // which point at pages also reachable through subclass fields.
                    if (wizardType.IsAssignableFrom(f.DeclaringType)) {
                        TocWzPage page = null;
                        try {
                            // A field that cannot be read is traced and skipped. Fields that do
                            // not hold a TocWzPage come back null through "as" and are ignored.
                            page = f.GetValue(this) as TocWzPage;
                        } catch (Exception e) {
                            Log.Trace(e);
                        }
                        // The IsDisposed check matters because one page can be held by several
                        // fields, such as a subclass field and mPageLeaving; it must be disposed
                        // only once.
                        if (page != null && !page.IsDisposed) {
                            page.Dispose();
                        }
                    }
                }

                if (components != null) {
                    components.Dispose();
                }
                if (mPages != null) {
                    mPages.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // The following were added BC Wizard is a friend class to
        // the ProgDlg; which needs to muck with the wizard's buttons
        // and keyboard controls for its purposes.
        //

        public bool NextEnabled {
            set {
                this.btnNext.Enabled = value;
                // Recorded so a completing validation restores this value instead of the earlier
                // one.
                this.mHackNextEnabled = value;
            }
            get {
                return this.btnNext.Enabled;
            }
        }

        public bool BackEnabled {
            set {
                this.btnBack.Enabled = value;
                // The TOC link colours follow whether going back is allowed.
                this.mPages.AdjustTOCLinksColor(this.tocTOC, this.btnBack.Enabled);
                this.mHackBackEnabled = value;
            }
            get {
                return btnBack.Enabled;
            }
        }

        public bool CancelEnabled {
            set {
                this.BtnCancel.Enabled = value;
            }
            get {
                return BtnCancel.Enabled;
            }
        }

        public Button WzHelpButton {
            get {
                return this.mHelpButton;
            }
        }

        public void FocusNext() {
            this.btnNext.Focus();
        }

        /// <summary>
        /// Once you have reached the final page, there is certain functionality that you do not 
        /// want your customer to be able to do (i.e., Back, Lists, etc.).  This establishes
        /// which controls are frozen, and if you want to override this behavor, just override
        /// this method, call the base class, and set any controls back to enabled that you 
        /// want the customer to be able to use.
        /// </summary>
        ///
        public virtual void FreezeFinalPage() {
            // Precondition: there is no next page. Next stays enabled so Finish can still be
            // pressed.
            VpxDebug.Assert(mPages.HasNext() == false, "FreezeFinalPage when not final page!");
            btnBack.Enabled = false;
            BtnCancel.Enabled = false;
            tocTOC.Enabled = false;
        }

        /// <summary>
        /// Summarizes the content of the wizard on a list
        /// </summary>
        /// <param name="list">List control to be filled</param>
        ///
        public virtual void AccumulateSummary(ListView list) {
            list.BeginUpdate();
            // Clearing first means repeated calls do not duplicate entries.
            list.Items.Clear();
            PageList.PageListDelegate pld = new PageList.PageListDelegate(Summarizer);
            mPages.ForAllReachable(pld, list);
            list.EndUpdate();
        }

        /// <summary>
        /// OK, if not familiar with the mWait ImageAnimator control,
        /// think of it as a sprite engine that can animate a bitmap.
        /// The ActiveAnimator control (which is somewhat 
        /// pale in comparison), is used in a Wizard for
        /// in progress denotation.  In a WizardGroupBox control
        /// (which is a container control). you should hide the
        /// contents that are needing to be replaced when the user
        /// is waiting on the active animator.  So typically you
        /// hide the contents, and replace it with an active animator
        /// to denote the operation in progress.  That is what these
        /// two methods are about.  You call them and they take care
        /// of hiding the container and replacing it with the animator.
        /// </summary>
        public Control ThrobberContainer {
            set {
                // Reparenting lasts only until StopThrobber, DoNewPage or a validation completion
                // puts mWait back into mPnlWait.
                mWait.Parent = value;
            }
            get {
                return mWait.Parent;
            }
        }

        public void StartThrobber() {
            tocTOC.Enabled = false;
            btnBack.Enabled = false;
            btnNext.Enabled = false;
            mPnlWait.Visible = true;
            mWait.Visible = true;
            mWait.Start();
        }

        public void StopThrobber() {
            mWait.Stop();
            mWait.Visible = false;
            mPnlWait.Visible = false;
            tocTOC.Enabled = true;
            // Back is restored from whether a previous page exists, not from its state before
            // StartThrobber; Next is always re-enabled.
            btnBack.Enabled = mPages.HasBack();
            btnNext.Enabled = true;
            // Put the animator back in its own panel in case ThrobberContainer moved it.
            mWait.Parent = mPnlWait; // Need to reset
        }

        /// <summary>
        /// As the window is being resized or moved, there are actions that need to be taken
        /// to keep the controls properly sized and positioned.  That is the job  of DoLayout.
        /// </summary>
        ///
        protected void DoLayout() {
            // Resize can fire before Run has made a page current.
            if (mPages.CurrentPage == null) {
                return;
            }
            if (mPages.CurrentPage.WantsWatermark) {
                pnlHeading.Visible = false;
                tocTOC.Visible = false;
                picWatermark.Visible = true;
                // The watermark is sized to the image set in the constructor and pinned just above
                // the button panel.
                picWatermark.Size = picWatermark.BackgroundImage.Size;
                picWatermark.Left = 0;
                picWatermark.Top = pnlButtons.Top - picWatermark.Height;
                pnlPage.SuspendLayout();
                pnlPage.Left = picWatermark.Right;
                pnlPage.Top = 0;
                pnlPage.Width = this.ClientSize.Width - picWatermark.Width;
                pnlPage.Height = this.ClientSize.Height - pnlButtons.Height;
                pnlPage.ResumeLayout();
            } else {
                pnlHeading.Visible = true;
                pnlHeading.Left = 0;
                pnlHeading.Top = 0;
                pnlHeading.Width = this.ClientSize.Width;
                tocTOC.SuspendLayout();
                tocTOC.Visible = true;
                tocTOC.Left = 1;
                tocTOC.Top = pnlHeading.Height + 2;
                this.tocTOC.Width = this.mTocWidth;
                // Example: with ClientSize 500x400, heading 60 and buttons 40, the TOC sits at top
                // 62 with height 400-(60+40+4)=296. The page sits at left 123 with width
                // 500-120-5=375, leaving 2 pixels at the right.
                this.tocTOC.Height = this.ClientSize.Height - (pnlHeading.Height + pnlButtons.Height + 4);
                tocTOC.ResumeLayout();
                picWatermark.Visible = false;
                pnlPage.SuspendLayout();
                pnlPage.Left = this.mTocWidth + 3;
                pnlPage.Top = pnlHeading.Bottom + 2;
                pnlPage.Width = this.ClientSize.Width - tocTOC.Width - 5;
                pnlPage.Height = this.ClientSize.Height - (pnlHeading.Height + pnlButtons.Height + 4);
                pnlPage.ResumeLayout();
            }
        }

        /// <summary>
        /// Anytime we move off of a page, we need to perform certain behaviors on the page,
        /// that is called from OnBack -- please don't confuse OnBack with btnBack_Click --
        /// btnBack_Click is part of the control, OnBack is part of the page that is being 
        /// move from.
        /// </summary>
        ///
        protected virtual void DoOldPage(MoveType mt) {
            // Our job here is to collapse the node in the tree if it wants it.
            mPages.TocCollapseEnclosing(tocTOC, mPages.CurrentPage);
        }

        /// <summary>
        /// TriggerLoop is a PageValidationResult type, which kicks off this method to callback
        /// if you are using the results of PageValidationResults to control the flow (deduction,
        /// insertion, and deletion) of pages based on the selections a user makes on a page.  Use
        /// of this feature is not typical.  Use TriggerLoop for non-typical PageValidationResults.
        /// </summary>
        ///
        protected virtual void FulfillLoopRequest() {
            // Any wizard whose pages return TriggerLoop must override this so the current page is
            // set before DoNewPage shows it.
            VpxDebug.Assert(false, "If your page returns PageValidationResult.TriggerLoop you must override this method");
        }

        protected virtual void BeforeActivate() { }

        /// <summary>
        /// Anytime we move to a new page, we need to perform certain behaviors on the page,
        /// that is called from OnActivate -- please don't confuse OnActivate with btnNext_Click --
        /// btnNext_Click is part of the control, OnActivate is part of the page that is being moved to.
        /// </summary>
        ///
        protected virtual void DoNewPage() {
            // On the last page the Next button becomes Finish; the same button drives both.
            btnBack.Enabled = mPages.HasBack();
            btnNext.Text = mPages.HasNext() ? VpxClientCommonStrings.TocWizard_Next_Caption
                                            : VpxClientCommonStrings.TocWizard_Finish_Caption;
            TocWzPage page = mPages.CurrentPage;
            lblTitle.Text = page.Title;
            lblSubtitle.Text = page.Subtitle;
            pnlPage.SuspendLayout();
            // Controls.Clear removes the previous page without disposing it, so it can be shown
            // again on Back.
            pnlPage.Controls.Clear();
            pnlPage.Controls.Add(page);
            page.Dock = DockStyle.Fill;
            // DoLayout runs before the TOC check because it decides whether the TOC is visible.
            // Watermark pages hide the TOC, so it is refreshed only on pages without a watermark.
            DoLayout();
            if (tocTOC.Visible == true) {
                mPages.UpdateToc(tocTOC);
                mPages.TocExpandEnclosing(tocTOC, page);
            }
            pnlPage.ResumeLayout();
            // Next is re-enabled on every page change, overriding any earlier NextEnabled = false.
            btnNext.Enabled = true;
            mWait.Parent = mPnlWait;
            // BeforeActivate runs after layout and before the page's own OnActivate.
            BeforeActivate();

            // OnActivate is override in a the new page, but be very
            // careful here, it could be that the page doesn't inherit
            // TocWzPage, in your wizard page definition.
            page.OnActivate();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected System.Drawing.Pen penControl = new System.Drawing.Pen(SystemColors.Control);
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TocWizard));
            this.picWatermark = new System.Windows.Forms.PictureBox();
            this.tocTOC = new System.Windows.Forms.TreeView();
            this.pnlHeading = new System.Windows.Forms.Panel();
            this.mGrayText = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblSubtitle = new System.Windows.Forms.Label();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.mPnlWait = new System.Windows.Forms.Panel();
            this.mWait = new VpxClientCommon.ImageAnimator();
            this.mHelpButton = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlPage = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.picWatermark)).BeginInit();
            this.pnlHeading.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.mPnlWait.SuspendLayout();
            this.SuspendLayout();
            // 
            // picWatermark
            // 
            resources.ApplyResources(this.picWatermark, "picWatermark");
            this.picWatermark.Name = "picWatermark";
            this.picWatermark.TabStop = false;
            // 
            // tocTOC
            // 
            resources.ApplyResources(this.tocTOC, "tocTOC");
            this.tocTOC.FullRowSelect = true;
            this.tocTOC.HideSelection = false;
            this.tocTOC.ItemHeight = 16;
            this.tocTOC.Name = "tocTOC";
            this.tocTOC.ShowLines = false;
            this.tocTOC.TabStop = false;
            this.tocTOC.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tocTOC_BeforeSelect);
            // 
            // pnlHeading
            // 
            this.pnlHeading.BackColor = System.Drawing.SystemColors.Window;
            this.pnlHeading.Controls.Add(this.mGrayText);
            this.pnlHeading.Controls.Add(this.lblTitle);
            this.pnlHeading.Controls.Add(this.lblSubtitle);
            resources.ApplyResources(this.pnlHeading, "pnlHeading");
            this.pnlHeading.Name = "pnlHeading";
            this.pnlHeading.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintHeading);
            // 
            // mGrayText
            // 
            resources.ApplyResources(this.mGrayText, "mGrayText");
            this.mGrayText.ForeColor = System.Drawing.SystemColors.GrayText;
            this.mGrayText.Name = "mGrayText";
            this.mGrayText.UseMnemonic = false;
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.Name = "lblTitle";
            // 
            // lblSubtitle
            // 
            resources.ApplyResources(this.lblSubtitle, "lblSubtitle");
            this.lblSubtitle.BackColor = System.Drawing.SystemColors.Window;
            this.lblSubtitle.Name = "lblSubtitle";
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = System.Drawing.Color.Transparent;
            this.pnlButtons.Controls.Add(this.mPnlWait);
            this.pnlButtons.Controls.Add(this.mHelpButton);
            this.pnlButtons.Controls.Add(this.btnNext);
            this.pnlButtons.Controls.Add(this.BtnCancel);
            this.pnlButtons.Controls.Add(this.btnBack);
            resources.ApplyResources(this.pnlButtons, "pnlButtons");
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintButtons);
            // 
            // mPnlWait
            // 
            resources.ApplyResources(this.mPnlWait, "mPnlWait");
            this.mPnlWait.Controls.Add(this.mWait);
            this.mPnlWait.Name = "mPnlWait";
            // 
            // mWait
            // 
            resources.ApplyResources(this.mWait, "mWait");
            this.mWait.DitherOffset = 1;
            this.mWait.FrameWidth = 16;
            this.mWait.Image = null;
            this.mWait.Name = "mWait";
            this.mWait.NumFrames = 7;
            this.mWait.TimerInterval = 100;
            // 
            // mHelpButton
            // 
            resources.ApplyResources(this.mHelpButton, "mHelpButton");
            this.mHelpButton.Name = "mHelpButton";
            this.mHelpButton.Click += new System.EventHandler(this.mHelpButton_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Name = "btnNext";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // BtnCancel
            // 
            resources.ApplyResources(this.BtnCancel, "BtnCancel");
            this.BtnCancel.DialogResult = DialogResult.Cancel;
            this.BtnCancel.Name = "BtnCancel";
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.Name = "btnBack";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // pnlPage
            // 
            resources.ApplyResources(this.pnlPage, "pnlPage");
            this.pnlPage.Name = "pnlPage";
            // 
            // TocWizard
            // 
            this.AcceptButton = this.btnNext;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.BtnCancel;
            this.Controls.Add(this.pnlHeading);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.picWatermark);
            this.Controls.Add(this.tocTOC);
            this.Name = "TocWizard";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.TocWizard_Closing);
            this.Resize += new System.EventHandler(this.TocWizard_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.picWatermark)).EndInit();
            this.pnlHeading.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.mPnlWait.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Form, Cancel and Back Callbacks
        /// <summary>
        /// This is a low-level event handler for window resize.  This allows sizing
        /// or other updates of controls to keep things consistent.
        /// </summary>
        protected void TocWizard_Resize(object sender, System.EventArgs e) {
            DoLayout();
            pnlHeading.Invalidate();
            pnlButtons.Invalidate();
        }

        /// <summary>
        /// This is a low-level event handler for the event when the user clicks
        /// the Red X to exit the dialog.
        /// </summary>
        protected void TocWizard_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // DoCancel runs for every close except OK, including the Cancel button, Escape and the
            // window's close box. It may set e.Cancel to keep the wizard open.
            if (DialogResult != DialogResult.OK) {
                this.DoCancel(e);
            }
        }

        /// <summary>
        /// This is our handler for when we want to do things as we are broaching 
        /// the back button (almost all of these type of methods have naming conventions
        /// that start with btn).  There is a back method defined gets called too when
        /// this happens, and is typically where folks put their custom code.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e) {
            // The order is fixed. OnBack runs while the page is still current. Leaving and
            // entering are set before DoOldPage so overrides can read them. DoOldPage collapses
            // around CurrentPage, so it must run before MoveBack.
            mPages.CurrentPage.OnBack();
            mPageLeaving = mPages.CurrentPage;
            mPageEntering = mPages.WhereBack();
            DoOldPage(MoveType.Back);
            mPages.MoveBack();
            // The page being left and those after it lose Complete, so going forward again re-runs
            // their validation.
            this.ForceRedoFrom(mPageLeaving);
            DoNewPage();
        }

        /// <summary>
        /// This is our handler for when we want to do things as we are broaching 
        /// the Next button  (almost all of these type of methods have naming conventions
        /// that start with btn).  There is a back method defined gets called between
        /// when this happens, and is typically where folks put their custom code.  This
        /// is where we call the OnValidateData method for the current page; if the
        /// OnValidateData returns false, we stop.  (so the page is responsible for
        /// error notification if they want to return false).
        /// </summary>
        protected void btnNext_Click(object sender, EventArgs e) {
            // Next never moves directly. The move happens in OnNextValidationCompleted once the
            // page's asynchronous validation reports back.
            ValidatePage(new PageValidationCompletedHandler(OnNextValidationCompleted));
        }

        /// <summary>
        /// Next, Back and the TOC are disabled while validation is pending so no second move can
        /// start; Cancel stays enabled.
        /// </summary>
        private void ValidatePage(PageValidationCompletedHandler h) {
            TocWzPage page = null;
            mWait.Visible = true;
            mWait.Start();
            page = mPages.CurrentPage;

            // Remember button enabled state so we can restore it
            // any time we stop the throbber. Things like exiting wizards
            // early can change the enabled state and we need to disable correctly
            mHackNextEnabled = btnNext.Enabled;
            mHackBackEnabled = btnBack.Enabled;
            bool tocEnabled = tocTOC.Enabled;

            btnNext.Enabled = false;
            btnBack.Enabled = false;
            tocTOC.Enabled = false;

            page.ValidateDataAsync(
                delegate(TocWzPage p, PageValidationResult pvr) {
                    // The restored values come from mHack fields rather than locals. A NextEnabled
                    // or BackEnabled set made while validation is pending therefore wins over the
                    // state saved at the start.
                    btnNext.Enabled = mHackNextEnabled;
                    btnBack.Enabled = mHackBackEnabled;
                    tocTOC.Enabled = tocEnabled;
                    mWait.Visible = false;
                    mWait.Stop();
                    mWait.Parent = mPnlWait; // Need to reset
                    // Any result except Invalid marks the page Complete, including TriggerLoop.
                    // Incompleter clears the flag again when the user goes back.
                    if (pvr != PageValidationResult.Invalid) {
                        p.Complete = true;
                    }
                    if (h != null) {
                        // The handler gets the page captured when validation started, not the
                        // callback's p.
                        h(page, pvr);
                    }
                }
            );
        }

        private void OnNextValidationCompleted(TocWzPage page, PageValidationResult pvr) {
            if (pvr != PageValidationResult.Invalid) {
                // With TriggerLoop the entering page is unknown, so it stays null.
                // FulfillLoopRequest decides where the wizard goes, and DoNewPage then shows
                // whatever is current.
                if (pvr == PageValidationResult.TriggerLoop) {
                    mPageLeaving = mPages.CurrentPage;
                    mPageEntering = null;
                    DoOldPage(MoveType.Next);
                    FulfillLoopRequest();
                    DoNewPage();
                } else {
                    if (mPages.HasNext()) {
                        mPageLeaving = mPages.CurrentPage;
                        mPageEntering = mPages.WhereNext();
                        DoOldPage(MoveType.Next);
                        mPages.MoveNext();
                        DoNewPage();
                    } else {
                        // If OKToFinish returns false the wizard stays on the last page. Otherwise
                        // DoFinish runs before DialogResult is set, and setting DialogResult ends
                        // the modal dialog.
                        if (OKToFinish()) {
                            // DoFinish is virtual; this is how it work -- for final page
                            // you just call this method
                            DoFinish();
                            DialogResult = DialogResult.OK;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is another user-driven event to have the wizard move forward or backward/
        /// in the case of direct user selection of the toc, we need to determine which way
        /// the user wants to dash-off too.  This event is fired _even_ if the selection is on
        /// the page they are _already_ on-- that is why we have the clause that checks if
        /// the page names are the same -- telling us its a way to get back to the same page
        /// were currently on.
        /// </summary>
        /// <remarks>Many of you might notice the delegates being declared
        /// on the method instead of outside the function.  This made the code cleaner</remarks>
        protected void tocTOC_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            // Only act when user selects using the actual TreeView
            if (e.Action == TreeViewAction.ByMouse) {
                TreeNode target = e.Node;
                // Gray nodes cannot be jumped to. SelectPage asserts the same rule.
                if (target.ForeColor != SystemColors.GrayText) {
                    MoveType direction;
                    PageValidationCompletedHandler delgt = null;

                    // Determines the given user selection, and dispatches to a new area - if the user 
                    // is moving to the left, we will move the cursor to the right by one page.
                    // If the user is moving to right, we will just workup the requested change
                    // on the page, run the OnValidation, and move them there; otherwise we don't
                    // allow them to move to the right without passing validation from the page
                    // they are on, so don't do anything -- yes I know, this is brief, but
                    // its a complex set of actions that bely the brevity of the code required
                    // to support it -- its all in supporting classes anyways (i.e., this is the payoff). :-)
                    //
                    TocWzPage nextPage = (TocWzPage)target.Tag;
                    direction = mPages.DetermineJumpDirection(nextPage);
                    // A forward jump needs the current page to pass validation first. It is
                    // ignored while Next is disabled, for example during a throbber or a pending
                    // validation.
                    if (direction == MoveType.Next) {
                        if (btnNext.Enabled != false) {
                            if (delgt == null) {
                                delgt = delegate(TocWzPage page, PageValidationResult pvr) {
                                    if (pvr != PageValidationResult.Invalid) {
                                        this.SelectPage(nextPage);
                                    }
                                };
                            }
                            ValidatePage(delgt);
                        }
                    } else {
                        // Backward and same-page jumps skip validation but are ignored while Back
                        // is disabled.
                        if (btnBack.Enabled != false) {
                            // No need to validate, but we must force reset of pages next
                            // if not Movin from here...
                            if (nextPage != mPages.CurrentPage) {
                                this.ForceRedoFrom(mPages.CurrentPage);
                            }
                            SelectPage(nextPage);
                        }
                    }
                }
            }
            // Every selection is cancelled, whether by mouse, keyboard or code. The tree's
            // highlight therefore never changes on its own and is driven only through
            // mPages.UpdateToc.
            e.Cancel = true;
        }

        private void SelectPage(TocWzPage page) {
            TreeNode target = page.TocNode;
            VpxDebug.Assert(target.ForeColor != SystemColors.GrayText,
                "TocWizard: SelectPage() called on disabled node");
            if (target.ForeColor != SystemColors.GrayText) {
                // A non-viewable node only expands to show its children; the current page does not
                // change.
                if (page.Viewable == false) {
                    target.Expand();
                } else {
                    // Only do a real page switch if not already on the page
                    // (needed for ForceRedo)
                    if (mPages.CurrentPage != page) {
                        mPageLeaving = mPages.CurrentPage;
                        mPageEntering = page;
                        DoOldPage(MoveType.Jump);
                        mPages.JumpTo(page);
                        DoNewPage();
                    }
                }
            }
        }
        #endregion

        #region These callbacks are for custom painters, we draw edges
        // this is to get a bordering effect around TOC and heading & we lose the border
        // that we have from the toc box, it just doesn't look right otherwise.
        protected void OnPaintHeading(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;

            //drawing using windows forms; the sensational rectangle
            //x/top edge of heading panel, y/bottom of top level panel, width/width of
            // heading panel; 2nd is height of border thickness
            ControlPaint.DrawBorder3D(g, this.pnlHeading.Left + 1, pnlHeading.Bottom - 2, pnlHeading.Width - 2, 2,
                                        Border3DStyle.Etched, Border3DSide.Bottom);
        }

        private void mHelpButton_Click(object sender, EventArgs e) {
            this.CallHelp();
        }
        protected virtual void CallHelp() {
            // The empty initial value means no help; a subclass has to set mHelpFileName.
            if (mHelpFileName.Length == 0) {
                Dialogs.ShowInfo("No help available");
                return;
            }

            TocWzPage page = mPages.CurrentPage;

            // If we don't have anything set at the page level,
            // use what the owner has set
            string contextID = page.GetPageHelpContext();
            // The page's help context wins; the wizard-wide mWzContextHelpID is the fallback and
            // may itself be empty.
            if (string.IsNullOrEmpty(contextID)) {
                contextID = mWzContextHelpID;
            }

            VmHelp.ShowHTMLHelp(contextID);
        }
        protected virtual string WizardGetHelpContext() {
            return mWzContextHelpID;
        }
        protected void OnPaintButtons(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;

            // this is to get a bordering effect above the buttons
            g.DrawLine(Pens.Black, pnlButtons.ClientRectangle.Left + 1, pnlButtons.ClientRectangle.Top + 1, pnlButtons.ClientRectangle.Right, pnlButtons.ClientRectangle.Top + 1);
            g.DrawLine(Pens.White, pnlButtons.ClientRectangle.Left + 2, pnlButtons.ClientRectangle.Top + 2, pnlButtons.ClientRectangle.Right, pnlButtons.ClientRectangle.Top + 2);
        }
        #endregion

        #region Callback methods for Summary creation
        protected bool Summarizer(TocWzPage page, Object cookie) {
            // The cookie must be the ListView passed by AccumulateSummary.
            ListView list = (ListView)cookie;
            page.AddSummaryItems(list);
            // false continues the walk over the remaining pages.
            return false; // return false to indicate that we want to keep iterating
        }
        #endregion

        #region Callback methods for Redo Pages
        protected bool Incompleter(TocWzPage page, Object cookie) {
            // OnDevalidate is called only for pages that were complete, so it is never repeated
            // for a page already reset.
            if (page.Complete) {
                // Notify page that it is no longer the last validated page
                page.OnDevalidate();
                page.Complete = false;
            }
            return false; // return false to indicate that we want to keep iterating
        }
        #endregion

        #region Misc protected methods that are mixed in with the above
        protected void RepopulateToc() {
            mPages.RepopulateToc(this.tocTOC);
        }

        protected void ForceRedoFrom(TocWzPage target) {
            PageList.PageListDelegate delgt = Incompleter;
            mPages.ForAllFrom(target, delgt, null);
        }

        protected void ForceRedoAfter(TocWzPage target) {
            PageList.PageListDelegate delgt = Incompleter;
            mPages.ForAllAfter(target, delgt, null);
        }
        #endregion

        #region Startup & Finished Callbacks that your wizard can raid
        /// <summary>
        /// This is a required method
        /// Virtual method in your class should call mPages.Add for each page you want the
        /// wizard to navigate thru in the order you expect to navigat thru them.
        /// Not meant to be called by you -- just re-implemented in your wizard.
        /// </summary>
        ///
        public virtual void AddPages() {
            // The base adds no pages, so every wizard must override AddPages.
            VpxDebug.Assert(false, "You must override this method!");
        }

        /// <summary>
        /// Once the user has clicked on the Finish button, your wizard class gets
        /// a chance to ask for a final validation prior to saying OK; override this
        /// method to implement that final validation.
        /// </summary>
        ///
        public virtual bool OKToFinish() {
            return true;
        }

        /// <summary>
        /// If OKToFinish returned true on the FinishButton class, then we call this method
        /// to dispose of any resources etc, then return DialogResult.OK.  This is the place
        /// where you do work wrt to accumulating results.
        /// </summary>
        ///
        public virtual void DoFinish() {
        }

        /// <summary>
        /// If the user cancels the window, we call this method before the actual window
        /// close.  Old terminology but the e (CancelEventArgs param), in this method
        /// allows you to cancel having the user _actually_ cancel the dialog, and return
        /// it to its prior state.
        /// </summary>
        ///
        public virtual void DoCancel(CancelEventArgs e) {
        }
        #endregion

        /// <summary>
        /// On the Load event, this calls the treeview work around method;
        /// which is to setting the width of the treeview first to get vertical
        /// scrollbar painted in. then resetting it back to its preferred width
        /// so you don't have a dynamically resized treeview (no good for the
        /// vertical scrollbar).
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            // The base runs first so Load handlers see the form before the TOC width is toggled.
            base.OnLoad(e);
            TreeViewScrollbarBugWorkaroud();
        }

        protected override void OnClosed(EventArgs e) {
            // When DisposesPagesOnClose is set, pages are released at close instead of waiting for
            // Dispose.
            if (mDisposesPagesOnClose) {
                mPages.Dispose();
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Just check out the comments for OnLoad prior to examining
        /// THIS method -- this is the layout equation for the Treeview
        /// boundary.
        /// </summary>
        protected void TreeViewScrollbarBugWorkaroud() {
            // Shrinking to one pixel and restoring, for example 120 to 1 to 120, makes the
            // TreeView lay out again and paint its vertical scrollbar.
            int w = this.tocTOC.Width;
            this.tocTOC.Width = 1;
            this.tocTOC.Width = w;
        }

        #region Class variables
        protected bool mRunning;

        //Below is for hack it works
        protected bool mHackNextEnabled = true;
        protected bool mHackBackEnabled = true;

        // We have this stuff in the auto-variables region below; it is all
        // protected, no privates; and is built this way to support the friend
        // master-wizard class.

        // Our designer forms

        protected PictureBox picWatermark;
        protected TreeView tocTOC;
        protected Panel pnlHeading;
        protected Label lblTitle;
        protected Label lblSubtitle;
        protected Panel pnlButtons;
        protected Button btnBack;
        protected Button btnNext;
        protected Button BtnCancel;
        protected Panel pnlPage;
        protected Label mGrayText;
        private Button mHelpButton;
        //Our progress controls
        protected Panel mPnlWait; // We Swap this in for the nav-buttons etc on Wait
        private bool mDisposesPagesOnClose = false;

        // The rest of our class variables
        private VimComponent mOwner = null;
        protected VimContext mVimContext;
        protected TocWzPage mPageLeaving;
        protected TocWzPage mPageEntering;
        protected ImageAnimator mWait;
        private Container components = null;
        protected PageList mPages = new PageList();
        /// <summary>
        /// Used both as the TOC width and as the page panel offset, 120+3=123.
        /// </summary>
        protected int mTocWidth = 120;
        protected string mWzContextHelpID = string.Empty;
        protected string mHelpFileName = string.Empty;

        #endregion
    }
}
