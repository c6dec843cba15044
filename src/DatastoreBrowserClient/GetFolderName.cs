/*
 * A fixed-size dialog that asks for a folder name. OK and Cancel each set DialogResult and close
 * the form, and Enter and Esc trigger them through AcceptButton and CancelButton. The caller reads
 * FolderName after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VpxClientCommon.Localization;
using VpxClientCommon.Util;

namespace VpxClientCommon.DatastoreBrowserClient
{
	public class GetFolderName : System.Windows.Forms.Form
	{
		public string FolderName 
		{ 
			get
			{
				return this.mNameBox.Text;
			}
		} 

        private System.ComponentModel.IContainer components;
        private Label mInstructionLabel;
        private TextBox mNameBox;
        private Button mOKButton;
        private Button mCancelButton;
        
        public GetFolderName()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Only this constructor applies FormDefaults and fills the box with defaultName; the
        /// parameterless one leaves the box as the resources set it.
        /// </summary>
        public GetFolderName(String defaultName)
        {
            InitializeComponent();
            FormDefaults.SetFormDefaults(this);
            mNameBox.Text = defaultName;
            mNameBox.Focus();
        }
        
        private void mOKButton_Click(object sender,EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void mCancelButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GetFolderName));
            this.mInstructionLabel = new System.Windows.Forms.Label();
            this.mNameBox = new System.Windows.Forms.TextBox();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mInstructionLabel
            // 
            resources.ApplyResources(this.mInstructionLabel, "mInstructionLabel");
            this.mInstructionLabel.Name = "mInstructionLabel";
            // 
            // mNameBox
            // 
            resources.ApplyResources(this.mNameBox, "mNameBox");
            this.mNameBox.Name = "mNameBox";
            // 
            // mOKButton
            // 
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mCancelButton
            // 
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = true;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // GetFolderName
            // 
            this.AcceptButton = this.mOKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancelButton;
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mNameBox);
            this.Controls.Add(this.mInstructionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GetFolderName";
            this.ResumeLayout(false);
            this.PerformLayout();

        }		
    }
}
