/*
 * A fixed-size dialog that asks for a server, a user name and a password. Its OK and Cancel
 * buttons set DialogResult, and Enter and Escape press them. Callers read the three properties
 * once it has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VpxClientCommon
{
   /// <summary>
   /// Asks for a management server to add to the inventory, and the user name and password to log
   /// in with.
   /// </summary>
   internal class FormAddVc : Form
   {
      private readonly TextBox mServer = new TextBox();
      private readonly TextBox mUsername = new TextBox();
      /// <summary>
      /// The password box shows the system mask character instead of what is typed.
      /// </summary>
      private readonly TextBox mPassword = new TextBox { UseSystemPasswordChar = true };

      public FormAddVc()
      {
         Text = VpxClientCommonStrings.ServerType_VirtualCenter;
         FormBorderStyle = FormBorderStyle.FixedDialog;
         MinimizeBox = false;
         MaximizeBox = false;
         ClientSize = new Size(320, 130);
         AddRow(0, "Server:", mServer);
         AddRow(1, "User name:", mUsername);
         AddRow(2, "Password:", mPassword);
         Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 96) };
         Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(236, 96) };
         Controls.Add(ok);
         Controls.Add(cancel);
         AcceptButton = ok;
         CancelButton = cancel;
      }

      /// <summary>
      /// Rows are 28 pixels apart. Each label sits 4 pixels below its box so the two line up; row
      /// 2, for example, puts the label at y 68 and the box at y 64. A box starts at x 96 and is
      /// 216 wide, so it ends at 312, inside the 320-pixel client area.
      /// </summary>
      private void AddRow(int row, string label, TextBox box)
      {
         Controls.Add(new Label { Text = label, Location = new Point(8, 12 + row * 28), AutoSize = true });
         box.Location = new Point(96, 8 + row * 28);
         box.Width = 216;
         Controls.Add(box);
      }

      public string Server
      {
         // Only the server is trimmed; the user name and password come back exactly as typed.
         get { return mServer.Text.Trim(); }
      }

      public string Username
      {
         get { return mUsername.Text; }
      }

      public string Password
      {
         get { return mPassword.Text; }
      }
   }
}
