namespace VpxClientCommon.SchedulableWizardFramework {
    using System;
    using System.ComponentModel;
    using System.Resources;
    using System.Windows.Forms;

    using VpxClientCommon.Util;
    using VpxClientCommon.WizardFramework;

    /// <summary>
    /// WzTaskNotification defines a wizard page that allows the user to enable/disable email notifications for
    /// events associated with scheduled tasks, and to specify the destination email addresses.
    /// </summary>
    public class WzTaskNotification : TocWzPage {
        #region Constants

        /// <summary>
        /// Each trimmed entry must match this pattern as a whole. It accepts an unquoted or quoted
        /// local part, then '@', then either a bracketed dotted four-number literal or
        /// dot-separated labels ending in at least two letters.
        /// </summary>
        private const string EMAIL_VALID_REGEX = "^(([^<>()[\\]\\\\.,;:\\s@\\\"]+(\\.[^<>()[\\]\\\\.,;:\\s@\\\"]+)*)|(\\\".+\\\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$";
        private const string IDH_SCHEDTASK_NOTIFICATION = "IDH_SCHEDTASK_NOTIFICATION";

        #endregion

        #region Members

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox mChkNotify;
        private System.Windows.Forms.TextBox mTxtEmail;
        private System.Windows.Forms.Label mLblEmailAddresses;
        private System.Windows.Forms.Label mLblEmailAddressesHint;

        #endregion

        #region Properties

        /// <summary>
        /// Property - defines the email addresses to notify for events.
        /// </summary>
        public string EmailAddresses
        {
            get
            {
                return mTxtEmail.Text;
            }
            set
            {
                mTxtEmail.Text = value;

                // Only a non-empty value checks the box. Assigning an empty string never unchecks
                // it or disables the text box.
                if (value != String.Empty)
                {
                    //implicitly set the checkbox since we have emails to show.
                    mChkNotify.Checked = true;
                    mTxtEmail.Enabled = true;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the notification page.
        /// </summary>
        /// <param name="myBoss">boss page</param>
        public WzTaskNotification(TocWizard myBoss) : base(myBoss) {
            InitializeComponent();

            mTitle = VpxClientCommonStrings.TaskScheduler_WzTaskNotification_Title;
            mSubtitle = VpxClientCommonStrings.TaskScheduler_WzTaskNotification_Subtitle;
            mTocEntry = VpxClientCommonStrings.TaskScheduler_WzTaskNotification_Title;
            mPageContextID = IDH_SCHEDTASK_NOTIFICATION;
            // Notification starts off; a later EmailAddresses assignment can turn it on.
            mChkNotify.Checked = false;
            mTxtEmail.Enabled = false;
        }

        #endregion

        #region Override members

        /// <summary>
        /// Validate the data on the wizard page
        /// </summary>
        public override PageValidationResult ValidateData() {
            //check if notification is enabled.
            if (!mChkNotify.Checked) {
                //don't do any validation if notification is disabled
                return PageValidationResult.OK;
            }

            // Full format checking happens only here. While the user types, SetEnabledMode only
            // requires non-blank text.
            if (CheckEmailAddresses(mTxtEmail.Text)) {
                return PageValidationResult.OK;
            }

            Dialogs.ShowError(string.Format(VpxClientCommonStrings.TaskScheduler_WzTaskNotification_InvalidEmail, mTxtEmail.Text));
            return PageValidationResult.Invalid;
        }

        /// <summary>
        /// Add a summary list item for the enabling of email notification, and the email addresses to be notified.
        /// </summary>        
        public override void AddSummaryItems(ListView list) {
            // Nothing is listed when notification is off, even if the text box still holds
            // addresses.
            if (mChkNotify.Checked) {
                //add the summary string, and the email addresses
                ListViewItem li = new ListViewItem(VpxClientCommonStrings.TaskScheduler_WzTaskNotification_Summary);
                li.SubItems.Add(mTxtEmail.Text);
                list.Items.Add(li);
            }
        }
        #endregion

        #region Private methods

        private void OnChkNotifyCheckedChanged(object sender,
            EventArgs e) {
            //is notify checkbox checked?
            if (mChkNotify.Checked) {
                //enable which could be disabled
                mTxtEmail.Enabled = true;
            } else {
                //disable which could be enabled
                mTxtEmail.Enabled = false;
            }

            //set the enabled state of the Next button accordingly
            SetEnabledMode();
        }

        private void SetEnabledMode() {
            //is notifications enabled?
            if (mChkNotify.Checked) {
                // Whitespace-only input counts as empty and keeps Next disabled.
                string text = mTxtEmail.Text.Trim();

                //enable Next button only if there is a non-empty text
                mWizard.NextEnabled = (text.Length > 0);
            } else {
                //bypass text validation and always enable Next button.
                mWizard.NextEnabled = true;
            }
        }

        /// <summary>
        /// This function validates email addresses based on length, number of addresses allowed, and the validity
        /// of the email addresses based on a regular expression that determines the email address string format.
        /// </summary>
        /// <param name="email">String that represents email addresses to be notified on event</param>
        /// <returns>Boolean whether the email addresses are valid or not.</returns>
        private static bool CheckEmailAddresses(string email) {
            if (string.IsNullOrEmpty(email)) {
                return false;
            }

            char[] delimiters = new char[] { ';' };
            string[] emails = email.Split(delimiters);

            
            // A single bad entry rejects the whole list.
            foreach (string entry in emails) {
                string e = entry.Trim();

                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(EMAIL_VALID_REGEX);

                // run through regular expression, if validate fails, set email to bad.
                if (regex.IsMatch(e)) {
                    // check length after the last '@' 
                    // internet mail format specifies the maximun size for domain to be 255 bytes
                    // local name to be 64 bytes. 255 also includes account name with '@'. 
                    // Consider more strict requirement to validate email addresses for scheduled task in vpx wizard.
                    int at = e.LastIndexOf('@');
                    if (at > 64 || at < 0 || e.Length - at > 256) {
                        return false;
                    }
                } else {
                    return false;
                }
            }

            return true;
        }

        private void OnTxtEmailTextChanged(object sender,
            EventArgs e) {
            SetEnabledMode();
        }

        #endregion

        #region Dispose pattern implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// This method is required for Windows.Forms Designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WzTaskNotification));
            this.mChkNotify = new System.Windows.Forms.CheckBox();
            this.mTxtEmail = new System.Windows.Forms.TextBox();
            this.mLblEmailAddresses = new System.Windows.Forms.Label();
            this.mLblEmailAddressesHint = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mChkNotify
            // 
            resources.ApplyResources(this.mChkNotify, "mChkNotify");
            this.mChkNotify.Name = "mChkNotify";
            this.mChkNotify.UseVisualStyleBackColor = true;
            this.mChkNotify.CheckedChanged += new System.EventHandler(this.OnChkNotifyCheckedChanged);
            // 
            // mTxtEmail
            // 
            resources.ApplyResources(this.mTxtEmail, "mTxtEmail");
            this.mTxtEmail.Name = "mTxtEmail";
            this.mTxtEmail.TextChanged += new System.EventHandler(this.OnTxtEmailTextChanged);
            // 
            // mLblEmailAddresses
            // 
            resources.ApplyResources(this.mLblEmailAddresses, "mLblEmailAddresses");
            this.mLblEmailAddresses.Name = "mLblEmailAddresses";
            // 
            // mLblEmailAddressesHint
            // 
            resources.ApplyResources(this.mLblEmailAddressesHint, "mLblEmailAddressesHint");
            this.mLblEmailAddressesHint.Name = "mLblEmailAddressesHint";
            // 
            // WzTaskNotification
            // 
            this.Controls.Add(this.mLblEmailAddressesHint);
            this.Controls.Add(this.mLblEmailAddresses);
            this.Controls.Add(this.mTxtEmail);
            this.Controls.Add(this.mChkNotify);
            resources.ApplyResources(this, "$this");
            this.Name = "WzTaskNotification";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
