using System;
using System.Drawing;
using System.Windows.Forms;

using VmomiSupport;
using VpxClientCommon.Util;

namespace VpxClientCommon.DatastoreBrowserClient {
   /// <summary>
   /// The modeless window that explores one datastore: it holds the explorer pane and warns when
   /// the datastore cannot be reached.
   /// </summary>
   public class DatastoreExplorerForm : Form {
      private DatastoreExplorerControl mExplorer;
      private Vmomi.Datastore mDatastore;

      /// <summary>
      /// The commands of the client program go to the three handlers (each may be null); help
      /// answers the Help button of the Move To dialog.
      /// </summary>
      public DatastoreExplorerForm(VcService service,
                                   DatastoreExplorerControl.RegisterSelectedVMHandler registerVM,
                                   DatastoreExplorerControl.ExportMediaToLibraryHandler exportMedia,
                                   DatastoreExplorerControl.ImportMediaFromLibraryHandler importMedia,
                                   EventHandler help) {
         mExplorer = new DatastoreExplorerControl(service, registerVM, exportMedia, importMedia, help);
         mExplorer.Dock = DockStyle.Fill;
         mExplorer.Name = "mExplorer";
         SuspendLayout();
         Controls.Add(mExplorer);
         ClientSize = new Size(720, 480);
         Name = "DatastoreExplorerForm";
         StartPosition = FormStartPosition.CenterScreen;
         Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DatastoreBrowserVar;
         ResumeLayout(false);
         FormDefaults.SetFormDefaults(this);
      }

      /// <summary>Shows the datastore dsName that browser searches, with the shared clipboard.</summary>
      public void AttachDatastoreBrowser(Vmomi.Host.DatastoreBrowser browser, string dsName, Vmomi.Datastore datastore,
                                         DatastoreBrowserClipboard clipboard) {
         mDatastore = datastore;
         Text = VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerControl_DatastoreBrowserVar + " - [" + dsName + "]";
         mExplorer.AttachDatastoreBrowser(browser, dsName, datastore, clipboard);
      }

      protected override void OnShown(EventArgs e) {
         base.OnShown(e);
         Vmomi.Datastore.Summary summary = mDatastore == null ? null : mDatastore.GetSummary();
         if (summary != null && !summary.Accessible) {
            Dialogs.ShowWarning(this, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerForm_InacessibleDatastoreWarning,
                                VpxClientCommonStrings.DatastoreBrowserClient_DatastoreExplorerForm_InacessibleDatastoreCaption);
         }
      }
   }
}
