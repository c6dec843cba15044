namespace VpxClientCommon.Forms
{
   using System;
   using System.ComponentModel;
   using System.IO;
   using System.Windows.Forms;
   using VpxClientCommon.Util;

   /// <summary>
   /// A window that shows a web page (a file the caller wrote, or an address) in the WinForms
   /// WebBrowser control, with a Save As button that calls back the page's owner and the page's
   /// address in the status bar. Where the platform has no browser engine the page stays blank, and
   /// the address tells where the file is.
   /// </summary>
   public class EvteToBrowser : Form
   {
      private IContainer components = null;
      private MethodInvoker mSaveAsHandler;
      private ToolStrip mToolStrip;
      private ToolStripButton mSaveAs;
      private WebBrowser mBrowser;
      private StatusStrip mStatusStrip;
      private ToolStripStatusLabel mAddress;

      public EvteToBrowser()
      {
         InitializeComponent();
         FormDefaults.SetFormDefaults(this);
         this.Text = VpxClientCommonStrings.EvteToBrowser_Title;
         mSaveAs.Text = VpxClientCommonStrings.VpxClientCommon_Util_SaveAs;
         // Save As does nothing until the page's owner subscribes.
         mSaveAs.Enabled = false;
      }

      /// <summary>
      /// Whether the page shows scroll bars.
      /// </summary>
      public bool ScrollBarsEnabled
      {
         get { return mBrowser.ScrollBarsEnabled; }
         set { mBrowser.ScrollBarsEnabled = value; }
      }

      /// <summary>
      /// Calls the handler when the user clicks Save As.
      /// </summary>
      public void SubscribeToSaveAs(MethodInvoker handler)
      {
         mSaveAsHandler += handler;
         mSaveAs.Enabled = (mSaveAsHandler != null);
      }

      /// <summary>
      /// Shows the page: a local file's path, or an absolute address.
      /// </summary>
      public void NavigateTo(string path)
      {
         Uri address;
         if (!Uri.TryCreate(path, UriKind.Absolute, out address))
         {
            address = new Uri(Path.GetFullPath(path));
         }
         mAddress.Text = address.IsFile ? address.LocalPath : address.ToString();
         mBrowser.Navigate(address);
      }

      private void OnSaveAs(object sender, EventArgs e)
      {
         if (mSaveAsHandler != null)
         {
            mSaveAsHandler();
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

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(EvteToBrowser));
         this.mToolStrip = new System.Windows.Forms.ToolStrip();
         this.mSaveAs = new System.Windows.Forms.ToolStripButton();
         this.mBrowser = new System.Windows.Forms.WebBrowser();
         this.mStatusStrip = new System.Windows.Forms.StatusStrip();
         this.mAddress = new System.Windows.Forms.ToolStripStatusLabel();
         this.mToolStrip.SuspendLayout();
         this.mStatusStrip.SuspendLayout();
         this.SuspendLayout();
         //
         // mToolStrip
         //
         this.mToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
         this.mToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mSaveAs});
         resources.ApplyResources(this.mToolStrip, "mToolStrip");
         this.mToolStrip.Name = "mToolStrip";
         //
         // mSaveAs
         //
         this.mSaveAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
         this.mSaveAs.Name = "mSaveAs";
         this.mSaveAs.Click += new System.EventHandler(this.OnSaveAs);
         //
         // mBrowser
         //
         this.mBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
         resources.ApplyResources(this.mBrowser, "mBrowser");
         this.mBrowser.Name = "mBrowser";
         //
         // mStatusStrip
         //
         this.mStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mAddress});
         resources.ApplyResources(this.mStatusStrip, "mStatusStrip");
         this.mStatusStrip.Name = "mStatusStrip";
         //
         // mAddress
         //
         this.mAddress.Name = "mAddress";
         this.mAddress.Spring = true;
         this.mAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         //
         // EvteToBrowser
         //
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         // The browser goes first so that, filling, it takes the room the two strips leave.
         this.Controls.Add(this.mBrowser);
         this.Controls.Add(this.mStatusStrip);
         this.Controls.Add(this.mToolStrip);
         this.Name = "EvteToBrowser";
         this.mToolStrip.ResumeLayout(false);
         this.mToolStrip.PerformLayout();
         this.mStatusStrip.ResumeLayout(false);
         this.mStatusStrip.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();
      }
      #endregion
   }
}
