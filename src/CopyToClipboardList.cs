/*
 * Adds clipboard copying to a ListViewEx. Both the Ctrl+C key handler and the context menu's Copy
 * item call CopySelectedItemsToClipboard. That method writes one line per selected item, joining
 * the texts of all its subitems with spaces, and places the result on the clipboard as Unicode
 * text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace VpxClientCommon
{
   /// <summary>
   /// List with Ctrl-C and right-click context menu support for copying the selected items to Clipboard
   /// </summary>
   public class CopyToClipboardList : EvteTo.CustomControls.ListViewEx
   {
      private IContainer components;

      public CopyToClipboardList()
      {
         InitializeComponent();

         KeyDown += CopyToClipboardList_KeyDown;
      }

      /// <summary>
      /// Builds a fresh menu on every call. The ShortcutKeys value shows Ctrl+C beside the item,
      /// while the KeyDown handler performs the actual key handling.
      /// </summary>
      public override void DoContextMenu(ListViewItem item, Point pt)
      {
         EvteTo.CustomControls.ContextMenuStripEx menu = new EvteTo.CustomControls.ContextMenuStripEx();

         EvteTo.CustomControls.ToolStripMenuItemEx copyMenu = new EvteTo.CustomControls.ToolStripMenuItemEx(VpxClientCommonStrings.CopyToClipboardList_ConextMenu_Copy, CopyToClipboardList_ContextMenuCopy);
         copyMenu.ShortcutKeys = Keys.C | Keys.Control;
         menu.Items.Add(copyMenu);

         // The point is converted from screen to client coordinates before showing, because Show
         // positions the menu relative to this control.
         menu.Show(this, PointToClient(this, pt));
      }
      
      #region Event handlers

      private void CopyToClipboardList_KeyDown(object sender, KeyEventArgs e)
      {
         if ((e.KeyCode == Keys.C) && e.Control)
         {
            CopySelectedItemsToClipboard();
         }
      }

      private void CopyToClipboardList_ContextMenuCopy(object sender, System.EventArgs e)
      {
         CopySelectedItemsToClipboard();
      }

      #endregion

      #region Private methods

      private void CopySelectedItemsToClipboard()
      {
         // With nothing selected the clipboard is left untouched rather than cleared.
         if (SelectedItems.Count == 0)
         {
            return;
         }

         StringBuilder sbToClipboard = new StringBuilder();
         
         foreach (ListViewItem item in SelectedItems)
         {                        
            string strToClipboard = string.Empty;
            
            // In WinForms, SubItems includes the item's own text as its first entry, so the first
            // column is copied too.
            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
            {
               strToClipboard += (subItem.Text + ' ');
            }
            
            // Trim removes the trailing separator, so "vm1", "On" becomes "vm1 On". It also strips
            // any leading or trailing spaces in the first and last column texts.
            strToClipboard = strToClipboard.Trim();

            sbToClipboard.AppendLine(strToClipboard);
         }

         if (sbToClipboard.Length == 0)
         {
            return;
         }

         Clipboard.SetText(sbToClipboard.ToString(), TextDataFormat.UnicodeText);
      }
      
      private Point PointToClient(Control c, Point pt)
      {
         // An empty point, (0,0), is taken to mean no location was supplied, and the current
         // cursor position is used instead.
         if (pt.IsEmpty)
         {
            pt = c.PointToClient(Cursor.Position);
         }
         else
         {
            pt = c.PointToClient(pt);
         }
         return pt;
      }

      #endregion
      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         components = new System.ComponentModel.Container();
      }
      #endregion

      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if(components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }
   }
}
