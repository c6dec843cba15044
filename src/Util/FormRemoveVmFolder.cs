using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VpxClientCommon.Util
{
   /// <summary>
   /// Asks whether to remove one or more virtual machine folders, and whether the files of the
   /// virtual machines and templates in them are deleted from disk too. Yes removes, No keeps
   /// everything; RemoveFiles tells the choice about the files.
   /// </summary>
   public class FormRemoveVmFolder : Form
   {
      private IContainer components = null;
      private PictureBox mIcon;
      private Label mMessage;
      private CheckBox mRemoveFiles;
      private Label mQuestion;
      private Button mYes;
      private Button mNo;

      /// <summary>
      /// multiSelect words the question for several folders rather than one.
      /// </summary>
      public FormRemoveVmFolder(bool multiSelect)
      {
         InitializeComponent();
         FormDefaults.SetFormDefaults(this);
         this.Text = VpxClientCommonStrings.UICommand_Folder_RemoveCaption;
         mIcon.Image = SystemIcons.Warning.ToBitmap();
         if (multiSelect)
         {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormRemoveVmFolder));
            mMessage.Text = resources.GetString("MessageMulti");
            mQuestion.Text = resources.GetString("QuestionMulti");
         }
      }

      /// <summary>
      /// True when the user chose to delete the virtual machines' and templates' files from disk as
      /// well; false when they only leave the inventory. Meaningful once the dialog has closed.
      /// </summary>
      public bool RemoveFiles
      {
         get { return mRemoveFiles.Checked; }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (mIcon.Image != null)
            {
               mIcon.Image.Dispose();
               mIcon.Image = null;
            }
            if (components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(FormRemoveVmFolder));
         this.mIcon = new System.Windows.Forms.PictureBox();
         this.mMessage = new System.Windows.Forms.Label();
         this.mRemoveFiles = new System.Windows.Forms.CheckBox();
         this.mQuestion = new System.Windows.Forms.Label();
         this.mYes = new System.Windows.Forms.Button();
         this.mNo = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)(this.mIcon)).BeginInit();
         this.SuspendLayout();
         //
         // mIcon
         //
         resources.ApplyResources(this.mIcon, "mIcon");
         this.mIcon.Name = "mIcon";
         this.mIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
         this.mIcon.TabStop = false;
         //
         // mMessage
         //
         resources.ApplyResources(this.mMessage, "mMessage");
         this.mMessage.Name = "mMessage";
         //
         // mRemoveFiles
         //
         resources.ApplyResources(this.mRemoveFiles, "mRemoveFiles");
         this.mRemoveFiles.Name = "mRemoveFiles";
         this.mRemoveFiles.UseVisualStyleBackColor = true;
         //
         // mQuestion
         //
         resources.ApplyResources(this.mQuestion, "mQuestion");
         this.mQuestion.Name = "mQuestion";
         //
         // mYes
         //
         this.mYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
         resources.ApplyResources(this.mYes, "mYes");
         this.mYes.Name = "mYes";
         this.mYes.UseVisualStyleBackColor = true;
         //
         // mNo
         //
         this.mNo.DialogResult = System.Windows.Forms.DialogResult.No;
         resources.ApplyResources(this.mNo, "mNo");
         this.mNo.Name = "mNo";
         this.mNo.UseVisualStyleBackColor = true;
         //
         // FormRemoveVmFolder
         //
         // No is the default answer, as in the warning shown for other folders.
         this.AcceptButton = this.mNo;
         this.CancelButton = this.mNo;
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.mNo);
         this.Controls.Add(this.mYes);
         this.Controls.Add(this.mQuestion);
         this.Controls.Add(this.mRemoveFiles);
         this.Controls.Add(this.mMessage);
         this.Controls.Add(this.mIcon);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.ShowInTaskbar = false;
         this.Name = "FormRemoveVmFolder";
         ((System.ComponentModel.ISupportInitialize)(this.mIcon)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }
      #endregion
   }
}
