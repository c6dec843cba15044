namespace VpxClientCommon.SchedulableWizardFramework {
    using System;

    using System.ComponentModel;
    using System.Windows.Forms;

    using EvteTo.CustomControls;
    using VirtualInfrastructure;
    using VmomiSupport;
    using Vmomi;
    using Vmomi.Action;
    using Vmomi.Scheduler;

    using VpxClientCommon.Util;
    using VpxClientCommon.WizardFramework;


    /// <summary>
    /// Class defining a TocWizard that handles scheduled tasks
    /// </summary>
    public class SchedulableTocWizard : TocWizard {
        /// <summary>
        /// Container for the page components
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constant page defining the Schedule page
        /// </summary>
        protected WzTaskSchedule mPageSchedule;

        /// <summary>
        /// Constant page defining the Notification page
        /// </summary>
        protected WzTaskNotification mPageNotification;

        /// <summary>
        /// Flag defining if the wizard is in scheduling mode
        /// </summary>
        private bool mIsScheduling = false;

        /// <summary>
        /// Method action bound with the scheduled task
        /// </summary>
        protected MethodAction mMethodAction;

        /// <summary>
        /// Managed entity to display schedule task for
        /// </summary>
        protected ManagedEntity mManagedEntity;

        /// <summary>
        /// Managed object to display schedule task for
        /// </summary>
        protected ManagedObject mManagedObject;

        /// <summary>
        /// Scheduled task spec received from the server
        /// </summary>
        protected ScheduledTaskSpec mScheduledTaskSpec;

        /// <summary>
        /// Construct a new wizard, setting up the root 
        /// and adding the pages
        /// </summary>
        public SchedulableTocWizard() {

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            mMethodAction = new MethodAction();
            mPageSchedule = new WzTaskSchedule(this, 0);
            mPageNotification = new WzTaskNotification(this);
        }

        /// <summary>
        /// Property - flag defining whether the wizard is in scheduling mode.
        /// </summary>
        public virtual bool IsScheduling
        {
            get
            {
                return mIsScheduling;
            }
            // Must be set before Run. The scheduling pages are inserted only when Run starts, and
            // changing this flag afterwards neither adds nor removes them.
            set
            {
                mIsScheduling = value;
            }
        }

        /// <summary>
        /// Builds a new spec from the current page values. It runs only from the ScheduledTaskSpec
        /// getter, and only while no spec is held.
        /// </summary>
        private void InitTaskScheduleSpec()
        {
            // Called first so a subclass can fill mMethodAction before it is attached as the
            // task's action.
            SetTaskAction();

            mScheduledTaskSpec = ScheduledTaskSpec.NewInstance();

            mScheduledTaskSpec.Action = mMethodAction;

            // This default is kept only when the schedule page's description is null; an empty
            // string still replaces it.
            mScheduledTaskSpec.Description = "New task";

            mScheduledTaskSpec.Enabled = true;

            if (null != mPageSchedule)
            {
                mScheduledTaskSpec.Scheduler = mPageSchedule.TaskScheduler;
                mScheduledTaskSpec.Name = mPageSchedule.TaskName;
                
                if (null != mPageSchedule.TaskDescription)
                {
                    mScheduledTaskSpec.Description = mPageSchedule.TaskDescription;
                }

                if (null != mPageNotification)
                {
                    mScheduledTaskSpec.Notification = mPageNotification.EmailAddresses;
                }
            }
        }

        /// <summary>
        /// Method to fill MethodAction structure with a specific method name and arguments
        /// </summary>
        protected virtual void SetTaskAction()
        {

        }

        protected virtual void SetTaskManagedEntity()
        {
            
        }

        protected virtual void SetTaskManagedObject()
        {

        }

        /// <summary>
        /// Entity and object are filled only when the spec is a ScheduledTaskInfo. A plain spec
        /// leaves both untouched, and a null TaskObject keeps whatever mManagedObject already
        /// holds.
        /// </summary>
        protected virtual void InitFromScheduledTaskSpec()
        {
            ScheduledTaskInfo info = mScheduledTaskSpec as ScheduledTaskInfo;

            if (null != info)
            {
                mManagedEntity = info.Entity;

                if (null != info.TaskObject)
                {
                    mManagedObject = info.TaskObject;
                }
            }
        }

        /// <summary>
        /// Wrap up the last bits before closing the form
        /// </summary>
        /// <returns>true if this casues the wizard to be done</returns>
        public override bool OKToFinish() 
        {
            // Only the schedule page is rechecked here. Outside scheduling mode this class never
            // blocks finishing.
            if (mIsScheduling &&
                (mPageSchedule.ValidateData() != PageValidationResult.OK)) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts the schedule page if we are in the scheduling mode
        /// </summary>
        protected void InsertSchedulePageIfNeeded() {
            if (mIsScheduling) {
                // Read before AddPage appends the schedule page, which would change LastPage.
                TocWzPage currentLast = mPages.LastPage;
                // This guard keeps a repeated call from inserting the two pages a second time.
                if (!mPages.IsReachable(mPageSchedule))
                {
                    // add last
                    mPages.AddPage(mPageSchedule);
                    // wedge before last
                    mPages.InjectPage(mPageSchedule, currentLast);
                    mPages.InjectPage(currentLast, mPageSchedule);

                    // add last
                    mPages.AddPage(mPageNotification);
                    // wedge afrer schedule
                    mPages.InjectPage(mPageNotification, mPageSchedule);
                    
                    RepopulateToc();
                }
            }
        }

        /// <summary>
        /// Re-places both scheduling pages after the page list has changed. Pages that are still
        /// reachable are skipped and re-injected instead of added again, so neither one ever
        /// appears twice.
        /// </summary>
        protected void RestoreSchedulePages() {
            if (mIsScheduling) {

                bool doAddPageSchedule = true;
                bool doAddPageNotification = true;

                if (mPages.IsReachable(mPageSchedule)) {
                    mPages.SkipPage(mPageSchedule);
                    doAddPageSchedule = false;
                }

                if (mPages.IsReachable(mPageNotification)) {
                    mPages.SkipPage(mPageNotification);
                    doAddPageNotification = false;
                }

                // Read after the skips, so it names the last page that is neither the schedule nor
                // the notification page.
                TocWzPage currentLast = mPages.LastPage;

                if (doAddPageSchedule) 
                {
                    // add last
                    mPages.AddPage(mPageSchedule);
                }

                mPages.InjectPage(mPageSchedule, currentLast);
                mPages.InjectPage(currentLast, mPageSchedule);

                if (doAddPageNotification) 
                {
                    // add last
                    mPages.AddPage(mPageNotification);
                }

                mPages.InjectPage(mPageNotification, mPageSchedule);

                RepopulateToc();
            }
        }


        /// <summary>
        /// Run the wizard.
        /// </summary>
        /// <param name="parent">The parent form</param>
        /// <returns>true if the user completes the wizard</returns>
        public override bool Run(Form parent) {
            AddPages();

            // AddPages may cancel the dialog. In that case the wizard returns false without ever
            // being shown.
            if (DialogResult == DialogResult.Cancel) {
                return false;
            }

            // Inserted before the TOC is rebuilt and the first page is shown, so both scheduling
            // pages are listed from the start.
            InsertSchedulePageIfNeeded();
            RepopulateToc();
            DoNewPage();

            mRunning = true;
            ShowDialog(parent);
            mRunning = false;

            return DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Get the last wizard page.  When scheduling, this is
        /// the schedule page.
        /// </summary>
        /// <returns>The last page of the wizard</returns>
        protected TocWzPage GetLastPageForRethread() {
            // Falls back to the real last page whenever the schedule page is not in the sequence,
            // even in scheduling mode.
            if (!mIsScheduling || !mPages.IsReachable(mPageSchedule)) {
                return mPages.LastPage;
            } else {
                return mPageSchedule;
            }
        }

        /// <summary>
        /// Property - managed entity of the scheduled task
        /// </summary>
        public ManagedEntity ManagedTaskEntity
        {
            get
            {
                // The subclass hook runs on every read while the field stays null, so a hook that
                // leaves it null is called again each time.
                if (null == mManagedEntity)
                {
                    SetTaskManagedEntity();
                }

                return mManagedEntity;
            }
            set
            {
                mManagedEntity = value;
            }
        }

        /// <summary>
        /// Property - managed object of the scheduled task.
        /// </summary>
        public ManagedObject ManagedObject
        {
            get
            {
                if (null == mManagedObject)
                {
                    SetTaskManagedObject();
                }

                return mManagedObject;
            }
            set
            {
                mManagedObject = value;
            }
        }

        protected bool CanCreateTaskOnEntity(ManagedEntity entity)
        {
            return 
               Helper.CheckPrivilegeOnEntity(entity, VmomiSupport.PrivilegeIds.ScheduledTask.Create);
        }

        protected bool CanEditTaskOnEntity(ManagedEntity entity)
        {
            return
                VpxClientCommon.Util.Helper.CheckPrivilegeOnEntity(entity, VmomiSupport.PrivilegeIds.ScheduledTask.Edit);
        }

        protected bool CanDeleteTaskOnEntity(ManagedEntity entity)
        {
            return
                VpxClientCommon.Util.Helper.CheckPrivilegeOnEntity(entity, VmomiSupport.PrivilegeIds.ScheduledTask.Delete); 
        }
        
        protected bool CanRunTaskOnEntity(ManagedEntity entity)
        {
            return
                VpxClientCommon.Util.Helper.CheckPrivilegeOnEntity(entity, VmomiSupport.PrivilegeIds.ScheduledTask.Run);
        }

        /// <summary>
        /// Property - scheduled task spec defining scheduled task.
        /// </summary>
        public ScheduledTaskSpec ScheduledTaskSpec {
            get {
                // Built lazily once. Later reads return the same object, so page edits made after
                // the first read are not copied into it.
                if (null == mScheduledTaskSpec)
                {
                    InitTaskScheduleSpec();
                }

                return mScheduledTaskSpec;
            }
            set {
                mScheduledTaskSpec = value;

                // A null value only clears the held spec. The pages keep their values, and the
                // next read rebuilds the spec from them.
                if (null != value)
                {
                    mMethodAction = mScheduledTaskSpec.Action as MethodAction;

                    // Must run after the field is assigned, because it reads mScheduledTaskSpec
                    // rather than value.
                    InitFromScheduledTaskSpec();

                    // prevent SOAP exceptions when Ok pressed
                    mMethodAction = new MethodAction();

                    mPageSchedule.TaskScheduler = value.Scheduler;

                    mPageSchedule.TaskDescription = value.Description;
                
                    mPageSchedule.TaskName = value.Name;

                    // A non-empty address list also checks the notification box on that page.
                    mPageNotification.EmailAddresses = value.Notification;
                }
            }
        }

        /// <summary>
        /// Property - scheduled task method name.
        /// </summary>
        public MethodName MethodName
        {
            get
            {
                return mMethodAction.Name;
            }
            set
            {
                mMethodAction.Name = value;
            }
        }

        public bool ValidateTaskPermissions(ManagedEntity entity)
        {
            // Outside scheduling mode no privilege is checked and the result is always true.
            return !mIsScheduling || HasPrivilegesForEntity(entity);
        }

        /// <summary>
        /// Utility function to check if user has required privileges for some target entity
        /// </summary>
        /// <param name="entity">managed entity</param>
        /// <returns>boolean value, representing if user has specified privilege or not</returns>
        public bool HasPrivilegesForEntity(ManagedEntity entity)
        {
            // Moving an existing task to a different entity needs Create on the new entity and
            // Delete on the one held in mManagedEntity. The field is read directly, so the lazy
            // SetTaskManagedEntity hook is not triggered here.
            if (null != mScheduledTaskSpec && entity != mManagedEntity)
            {
                return
                    CanCreateTaskOnEntity(entity) &&
                    CanDeleteTaskOnEntity(mManagedEntity);
            }

            return CanCreateTaskOnEntity(entity);
        }

        private void InjectSchedulePage() 
        {
            if (mPages.CurrentPage != mPageSchedule && !mPages.IsReachable(mPageSchedule))
            {
                mPages.MoveBack();
                mPages.InjectPage(mPageSchedule, mPages.CurrentPage);
                RepopulateToc();
                mPages.MoveNext();
            }
        }
        #region Dispose pattern implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Both pages are created in the constructor and are not in components, so they are
            // disposed here explicitly.
            if (disposing) {
                if (null != mPageSchedule) {
                    mPageSchedule.Dispose();
                }

                if (null != mPageNotification) {
                    mPageNotification.Dispose();
                }

                if (components != null) {
                    components.Dispose();
                }
            }
            
            base.Dispose(disposing);
        }
        #endregion
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedulableTocWizard));
            ((System.ComponentModel.ISupportInitialize)(this.picWatermark)).BeginInit();
            this.pnlHeading.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // picWatermark
            // 
            resources.ApplyResources(this.picWatermark, "picWatermark");
            // 
            // tocTOC
            // 
            this.tocTOC.LineColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.tocTOC, "tocTOC");
            // 
            // pnlHeading
            // 
            resources.ApplyResources(this.pnlHeading, "pnlHeading");
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            // 
            // lblSubtitle
            // 
            resources.ApplyResources(this.lblSubtitle, "lblSubtitle");
            // 
            // mGrayText
            // 
            resources.ApplyResources(this.mGrayText, "mGrayText");
            // 
            // pnlButtons
            // 
            resources.ApplyResources(this.pnlButtons, "pnlButtons");
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            // 
            // BtnCancel
            // 
            resources.ApplyResources(this.BtnCancel, "BtnCancel");
            // 
            // pnlPage
            // 
            resources.ApplyResources(this.pnlPage, "pnlPage");
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "SchedulableTocWizard";
            ((System.ComponentModel.ISupportInitialize)(this.picWatermark)).EndInit();
            this.pnlHeading.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }


    }
}
