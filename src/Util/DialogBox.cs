/*
 * Shows a modal message box on a Windows Form, with a system icon, a message label that can turn
 * web addresses into clickable links, a row of buttons and an optional checkbox that remembers the
 * answer. The static Show methods build an instance through the protected constructor, which sets
 * the icon, buttons, default button and texts. OnLoad then sizes the form to its maximum, measures
 * each control against that space, shrinks the form to fit and places the controls. The hint
 * variant first asks RegKey for a saved entry under the given key and returns the default response
 * without showing anything when one exists. When the checkbox is ticked, closing writes the
 * default response to that entry. When there is no Cancel button, the close box is greyed and
 * Alt+F4 is swallowed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;


using VpxClientCommon;
using EvteTo.CustomControls.Win32;
      
namespace VpxClientCommon.Util
{
   /// <summary>
   /// The class serves as the container for the message box
   /// </summary>
   public class DialogBox: Form 
      {
      #region Constants
      // Maximum width of Dialog box
      private const int MAX_WIDTH = 500;

      // Padding
      private const int LEFT_PADDING    = 12;
      /// <summary>
      /// The right, top and bottom margins match the left one; the right and bottom ones are
      /// subtracted from ClientSize in OnLoad to get the layout area, and the bottom one also sets
      /// the gap below the button row.
      /// </summary>
      private const int RIGHT_PADDING   = 12;
      private const int TOP_PADDING     = 12;
      private const int BOTTOM_PADDING  = 12;

      // Button Padding
      private const int BUTTON_LEFT_PADDING    = 4;
      /// <summary>
      /// Added to each side of the measured longest button caption before the minimums in
      /// GetButtonSize apply.
      /// </summary>
      private const int BUTTON_RIGHT_PADDING   = 4;
      private const int BUTTON_TOP_PADDING     = 4;
      private const int BUTTON_BOTTOM_PADDING  = 4;

      // Button Sizes
      private const int MIN_BUTTON_HEIGHT = 23;
      /// <summary>
      /// Floor for every button, so short captions still produce standard-size buttons; e.g. a
      /// caption measured 40 wide gives 48, which is raised to 74.
      /// </summary>
      private const int MIN_BUTTON_WIDTH  = 74;

      // Item Padding
      private const int ITEM_PADDING = 10;

      // Icon/Message Padding
      private const int ICON_MESSAGE_PADDING = 15;

      /// <summary>
      /// Horizontal gap between neighbouring buttons, counted once per gap in GetWidthOfAllButtons
      /// and stepped over in LayoutControls.
      /// </summary>
      private const int BUTTON_PADDING = 5;

      // standard ckeckbox with
      private const int CHECKBOX_WIDTH = 20;

      // System menu values
      private const int SC_CLOSE     = 61536;
      /// <summary>
      /// SC_CLOSE is the Close command identifier in the window's system menu; by-command
      /// addressing ORed with grayed gives the flags DisableCloseButton passes to EnableMenuItem.
      /// </summary>
      private const int MF_BYCOMMAND = 0;
      private const int MF_GRAYED    = 1;
      private const int MF_ENABLED   = 0;

      /// <summary>
      /// Internal button kinds handed to AddButton; the values serve only as switch labels there,
      /// and each one maps to one DialogResult and one localized caption.
      /// </summary>
      private enum MessageBoxButton
         {
         Ok=0,
         Cancel=1,
         Yes=2,
         No=4,
         Abort=8,
         Retry=16,
         Ignore=32
         }
      #endregion

      #region Member data

      /// <summary>
      /// Checkbox that offers to remember the answer; it is shown only when AllowSaveResponse is
      /// true and is read through SaveResponse when the form closes.
      /// </summary>
      private CheckBox mChbSaveResponse;
      
      /// <summary>
      /// Which button position becomes the AcceptButton; it must be set before AddButtons runs,
      /// because SetDefaultButton reads it at the end of that call.
      /// </summary>
      private MessageBoxDefaultButton mButtonDefault;

      // The cancel button
      private Button mButtonCancel;
      
      // Icon image for message box
      private Icon mIconImage;

      // Panel to hold the icon image
      private System.Windows.Forms.Panel mPanelIcon;

      // Allow save the response
      private bool mAllowSaveResponse;

      // LayoutWidth
      private int mMaxLayoutWidth;
      // LayoutHeight
      private int mMaxLayoutHeight;

      // MaxWidth
      private int mMaxWidth;
      // MaxHeight
      private int mMaxHeight;

      // Collection of Buttons;
      private ArrayList mButtonArrayList = new ArrayList();

      // Registry Key to save IsHints
      private string mRegistryKey;

      /// <summary>
      /// The answer written to the registry when the user ticks the checkbox, and the value
      /// ShowHintDialog later returns without showing the dialog.
      /// </summary>
      private DialogResult mDefaultResponse;
      /// <summary>
      /// Being a LinkLabel lets parts of the message act as links when OutlineLinks is turned on.
      /// </summary>
      private LinkLabel mLabelMessage;

      /// <summary>
      /// Gates both link marking and link clicks; it is false by default, so messages show as plain
      /// text.
      /// </summary>
      private bool mOutlineLinks = false;

      #endregion

      #region Properties

      // Set the Message text for the dialog box
      private string Message
         {
         // Setting the text re-runs link marking so the link state matches the new text.
         set 
            {
            mLabelMessage.Text = value;
            OutlineMessageLinks();
            }
         }

      // Set whether we have to outline links in our message
      public bool OutlineLinks
         {
         // Link marking runs at once on the current text, so setting this after Message, as
         // ShowHintDialog does, still marks the links.
         set
            {
            mOutlineLinks = value;
            OutlineMessageLinks();
            }
         }

      // Set the Caption text for the dialog box
      private string Caption
         {
         // Title bar text; GetCaptionSize measures it so the form is made wide enough to show it.
         set 
            { 
            Text = value; 
            }
         }

      // Returns true if the user may choose to suppress the messagebox again.
      private bool AllowSaveResponse 
         {
         // True only for dialogs created by ShowHintDialog; it controls both the checkbox
         // visibility and the save in OnClosing.
         get { return mAllowSaveResponse; }
         set { mAllowSaveResponse = value; }
         }

      // Returns true if user wants to suppress messagebox again.
      private bool SaveResponse
         {
         // Reads the live checkbox state, so it is read while the control still exists, as in
         // OnClosing.
         get { return mChbSaveResponse.Checked; }
         }

      // Standard icon for the Dialog box/
      private MessageBoxIcon StandardIcon 
         {
         // SetStandardIcon turns the MessageBoxIcon into a system icon; None clears it, and then
         // no space is reserved for an icon.
         set 
            { 
            SetStandardIcon(value);
            }
         }

      // Determine the default button to use
      private DialogResult DefaultResponse
         {
         get { return mDefaultResponse; }
         set { mDefaultResponse = value; }
         }

      #endregion
      /// <summary>
      /// Builds the controls and fixes the size limits: a width of 500 pixels and a height of 90
      /// percent of the working area, e.g. a 1040-pixel working area gives 936. Every measurement
      /// in OnLoad works within these limits.
      /// </summary>
      protected DialogBox()
         {
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();
         mMaxWidth = MAX_WIDTH;
         mMaxHeight = (int)(SystemInformation.WorkingArea.Height * 0.9);
         }

      /// <summary>
      /// Order matters here: mButtonDefault is assigned before AddButtons because that call ends
      /// with SetDefaultButton, and Message is set while mOutlineLinks is still false, so the
      /// LinkArea stays cleared until OutlineLinks is set. ShowDialog passes a null key with isHint
      /// false, which gives no checkbox and no save.
      /// </summary>
      protected DialogBox(string registryKey, MessageBoxIcon icon, MessageBoxButtons btns, MessageBoxDefaultButton defaultBtn, 
                                       string message, string caption, bool isHint, DialogResult defaultResponse) : this() 
         {
         mRegistryKey           = registryKey;
         StandardIcon           = icon;
         mButtonDefault         = defaultBtn;
         AddButtons(btns);
         Message                = message;
         Caption                = caption;
         AllowSaveResponse      = isHint;
         DefaultResponse        = defaultResponse;
         // The handler is attached for every dialog, but it acts only when mOutlineLinks is true.
         mLabelMessage.LinkClicked += new LinkLabelLinkClickedEventHandler(OnLinkClicked);
         }

      /// <summary>
      /// Creates the icon panel, checkbox and label and applies their texts, fonts and positions
      /// from the form's resources; the fixed dialog border without minimize or maximize keeps the
      /// size computed in OnLoad.
      /// </summary>
      private void InitializeComponent()
         {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogBox));
         this.mPanelIcon = new System.Windows.Forms.Panel();
         this.mChbSaveResponse = new System.Windows.Forms.CheckBox();
         this.mLabelMessage = new System.Windows.Forms.LinkLabel();
         this.SuspendLayout();
         // 
         // mPanelIcon
         // 
         this.mPanelIcon.BackColor = System.Drawing.Color.Transparent;
         resources.ApplyResources(this.mPanelIcon, "mPanelIcon");
         this.mPanelIcon.Name = "mPanelIcon";
         // 
         // mChbSaveResponse
         // 
         resources.ApplyResources(this.mChbSaveResponse, "mChbSaveResponse");
         this.mChbSaveResponse.Name = "mChbSaveResponse";
         // 
         // mLabelMessage
         // 
         resources.ApplyResources(this.mLabelMessage, "mLabelMessage");
         this.mLabelMessage.Name = "mLabelMessage";
         // 
         // DialogBox
         // 
         resources.ApplyResources(this, "$this");
         this.Controls.Add(this.mPanelIcon);
         this.Controls.Add(this.mLabelMessage);
         this.Controls.Add(this.mChbSaveResponse);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "DialogBox";
         this.ResumeLayout(false);

         }

      protected override void OnLoad(EventArgs e)
         {
         // Sizing to the maximum first makes ClientSize reflect the largest allowed window, and
         // the layout area is measured against it; e.g. a client width of 484 gives a layout width
         // of 460.
         Size = new Size(mMaxWidth, mMaxHeight);
         mMaxLayoutWidth  = ClientSize.Width  - LEFT_PADDING - RIGHT_PADDING;
         mMaxLayoutHeight = ClientSize.Height - TOP_PADDING  - BOTTOM_PADDING;

         // YesNo and AbortRetryIgnore have no Cancel button, so the system Close entry is greyed,
         // matching the Alt+F4 block in ProcessCmdKey.
         if (mButtonCancel == null)
            {
            DisableCloseButton(this);
            }
         // This order is required: the message and checkbox widths subtract the icon width,
         // SetOptimumSize reads all three sizes, and LayoutControls places the buttons against the
         // final ClientSize.
         SetIconSizeAndVisibility();
         SetMessageSizeAndVisibility();
         SetCheckboxSizeAndVisibility();
         SetOptimumSize();
         LayoutControls();


         // Center over parent and not within the screen, even if that means portions of
         // the dialog are off screen.  This handles the dual-monitor usage where clients
         // didn't see messages because it showed up on the second screen.
         StartPosition = FormStartPosition.CenterParent;

         // The base OnLoad runs last, after the size and controls are settled, so Load handlers
         // see the final layout.
         base.OnLoad (e);
         }

      /// <summary>
      /// Alt+F4 would close the form without a button result; returning true marks that key as
      /// handled when there is no Cancel button, and every other key goes to the base handling.
      /// </summary>
      protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData) 
         {
         if (mButtonCancel == null && keyData == (System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt))
            {
            return true;
            }
         return base.ProcessCmdKey(ref msg, keyData);
         }

      // Draw the Icon
      protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) 
         {
         // The icon is painted straight onto the form at the panel's location rather than inside
         // the panel; the panel is transparent and only reserves the 32 by 32 space.
         base.OnPaint(e);
         if (mIconImage != null)
            {
            e.Graphics.DrawIcon(mIconImage, new Rectangle(mPanelIcon.Location, new Size(32, 32)));
            }
         }

      protected override void OnClosing(CancelEventArgs e)
         {
         // Saves only when the dialog allows saving and the box is ticked; the value stored is
         // DefaultResponse under mRegistryKey, the entry ShowHintDialog checks next time.
         if (AllowSaveResponse && SaveResponse)
            {
            RegKey.SaveProp(RegKey.ClientKeys.PREFERENCES_UI_SAVEDRESPONSES, mRegistryKey, DefaultResponse);
            }
         base.OnClosing (e);
         }

      /// <summary>
      ///   Outline every link in our message.  If we shouldn't, clear the LinkArea so nothing shows.
      /// </summary>
      protected void OutlineMessageLinks()
         {
         // An empty link area makes the whole LinkLabel render as ordinary text.
         if (!mOutlineLinks)
            {
            mLabelMessage.LinkArea = new LinkArea(0, 0);
            }
         else
            {
            // Null or empty text is skipped, so no matching runs.
            if (!string.IsNullOrEmpty(mLabelMessage.Text))
               {
               // Each regex match becomes a link over its index and length, with the matched text
               // as LinkData so OnLinkClicked can open it.
               for (Match m = HTTP_URL.Match(mLabelMessage.Text); m.Success; m = m.NextMatch())
                  {
                  mLabelMessage.Links.Add(m.Index, m.Length, m.Value);
                  }
               }
            }
         }

      /// <summary>
      ///   Called when link is clicked on our link label.  Invoke the default browser to the link specified.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void OnLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
         {
         if (mOutlineLinks)
            {
            // LinkData is the matched text stored by OutlineMessageLinks; Process.Start hands it
            // to the shell, which opens it with the default handler for its scheme.
            String link = e.Link.LinkData as String;
            Process.Start(link);
            }
         }

      public static System.Windows.Forms.DialogResult ShowException(Exception e)
         {
         // Uses the localized error caption.
         return ShowException(e, VpxClientCommonStrings.Util_DialogBox_Error);
         }

      public static System.Windows.Forms.DialogResult ShowException(Exception e, string caption)
         {
         // The display goes through Dialogs.ShowException, and the result is OK whatever happens
         // there.
         Dialogs.ShowException(e, caption);
         return DialogResult.OK;
         }

      public static System.Windows.Forms.DialogResult ShowError(string message, string caption)
         {
         // Hand maps to the system Error icon in SetStandardIcon, and the single OK button is also
         // the CancelButton, so Esc also returns OK.
         return ShowDialog(MessageBoxIcon.Hand, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, 
                           message, caption);
         }

      public static System.Windows.Forms.DialogResult ShowDialog(
                                 MessageBoxIcon icon, 
                                 MessageBoxButtons btns, 
                                 MessageBoxDefaultButton btnDefault, 
                                 string message, 
                                 string caption)
         {
         // Plain dialog: no registry key, no checkbox, nothing saved. The using block disposes the
         // form after ShowDialog returns its result.
         using(DialogBox dlgBox = new DialogBox(null, icon, btns, btnDefault, message, caption, false, DialogResult.None))
            {
            return dlgBox.ShowDialog();
            }
         }

      public static System.Windows.Forms.DialogResult ShowHintDialog(
                                                      MessageBoxIcon icon, 
                                                      MessageBoxButtons btns, 
                                                      MessageBoxDefaultButton btnDefault, 
                                                      string message, 
                                                      string caption,
                                                      string registryKey,
                                                      DialogResult defaultResponse)
         {
         // Same as the full overload, with link marking off.
         return ShowHintDialog(icon, btns, btnDefault, message, caption, registryKey, defaultResponse, false);
         }

      /// <summary>
      ///   Show a standard dialog, but 'remember' the user's choice.  Invoking this
      ///   same method with the same registryKey will not show the dialog and will
      ///   simply return immediately with the defaultResponse unless the user cleared
      ///   whatever option they had in place.  On the outside, this behaves exactly
      ///   like ShowDialog.
      /// </summary>
      /// <param name="icon"></param>
      /// <param name="btns"></param>
      /// <param name="btnDefault"></param>
      /// <param name="message"></param>
      /// <param name="caption"></param>
      /// <param name="registryKey"></param>
      /// <param name="defaultResponse"></param>
      /// <param name="outlineLinks">  Do we want to outline links in the message?</param>
      public static System.Windows.Forms.DialogResult ShowHintDialog(
                                                      MessageBoxIcon icon, 
                                                      MessageBoxButtons btns, 
                                                      MessageBoxDefaultButton btnDefault, 
                                                      string message, 
                                                      string caption,
                                                      string registryKey,
                                                      DialogResult defaultResponse,
                                                      bool outlineLinks)
         {
         Object result = null;
         // If GetProp leaves result non-null, an entry exists for this key and defaultResponse is
         // returned without showing anything; the stored value itself is not compared.
         RegKey.GetProp(RegKey.ClientKeys.PREFERENCES_UI_SAVEDRESPONSES, registryKey, ref result);
         if (result != null)
            {
            return defaultResponse;
            }

         // isHint true shows the checkbox; OutlineLinks is set after construction, so marking runs
         // over the message already set.
         using(DialogBox dlgBox = new DialogBox(registryKey, icon, btns, btnDefault, message, caption, true, defaultResponse))
            {
            if (outlineLinks)
               {
               dlgBox.OutlineLinks = true;
               }
            return dlgBox.ShowDialog();
            }
         }

      #region Private/Helper Methods
      // Extract message to show from Exceptions.
      private static string GetDialogMessage(Exception e)
         {
            // Only the exception's Message text is used, without its type or stack trace.
            return e.Message;
         }

      // Add Buttons
      private void AddButtons(MessageBoxButtons buttons)
         {
         // Buttons go into Controls and into mButtonArrayList from left to right; that order
         // decides which button Button1 to Button3 picks and where each one is placed. Whenever a
         // Cancel button exists it becomes the form's CancelButton, and mButtonCancel stays null
         // in the cases without one.
         switch(buttons)
            {
            case MessageBoxButtons.OK:
               {
               // Add OK button
               mButtonCancel    = AddButton(MessageBoxButton.Ok);
               this.CancelButton = mButtonCancel;
               mButtonArrayList.Add(mButtonCancel);
               break;
               }
            case MessageBoxButtons.AbortRetryIgnore:
               {
               // Add Abort Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Abort));

               // Add Retry Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Retry));

               // Add Ignore Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Ignore));

               // There is no Cancel button here: Esc does nothing and OnLoad greys the close box.
               CancelButton = null;
               break;
               }
            case MessageBoxButtons.OKCancel:
               {
               // Add OK Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Ok));

               // Add Cancel Button
               mButtonCancel     = AddButton(MessageBoxButton.Cancel);
               this.CancelButton = mButtonCancel;
               mButtonArrayList.Add(mButtonCancel);
               break;
               }
            case MessageBoxButtons.RetryCancel:
               {
               // Add Retry Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Retry));

               // Add Cancel Button
               mButtonCancel     = AddButton(MessageBoxButton.Cancel);
               this.CancelButton = mButtonCancel;
               mButtonArrayList.Add(mButtonCancel);
               break;
               }
            case MessageBoxButtons.YesNo:
               {
               // Add Yes button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Yes));

               // Add No button
               mButtonArrayList.Add(AddButton(MessageBoxButton.No));

               CancelButton = null;
               break;
               }
            case MessageBoxButtons.YesNoCancel:
               {
               // Add Yes Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.Yes));

               // Add No Button
               mButtonArrayList.Add(AddButton(MessageBoxButton.No));

               // Add Cancel Button
               mButtonCancel     = AddButton(MessageBoxButton.Cancel);
               this.CancelButton = mButtonCancel;
               mButtonArrayList.Add(mButtonCancel);
               break;
               }
            }
         // Runs after all the buttons exist, since it indexes mButtonArrayList.
         SetDefaultButton();
         }

      // Add buttons
      private Button AddButton(MessageBoxButton btn)
         {
         // Each button's DialogResult is what the form returns when that button is clicked; the
         // captions come from localized strings.
         Button button = new Button();
         switch(btn)
            {
            case MessageBoxButton.Ok:
               {
               button.DialogResult = DialogResult.OK;
               button.Text = VpxClientCommonStrings.Util_DialogBox_OK;
               break;
               }
            case MessageBoxButton.Abort:
               {
               button.DialogResult = DialogResult.Abort;
               button.Text = VpxClientCommonStrings.Util_DialogBox_Abort;
               break;
               }
            case MessageBoxButton.Cancel:
               {
               button.DialogResult = DialogResult.Cancel;
               button.Text = VpxClientCommonStrings.Util_DialogBox_Cancel;
               break;
               }
            case MessageBoxButton.Ignore:
               {
               button.DialogResult = DialogResult.Ignore;
               button.Text = VpxClientCommonStrings.Util_DialogBox_Ignore;
               break;
               }
            case MessageBoxButton.No:
               {
               button.DialogResult = DialogResult.No;
               button.Text = VpxClientCommonStrings.Util_DialogBox_No;
               break;
               }
            case MessageBoxButton.Retry:
               {
               button.DialogResult = DialogResult.Retry;
               button.Text = VpxClientCommonStrings.Util_DialogBox_Retry;
               break;
               }
            case MessageBoxButton.Yes:
               {
               button.DialogResult = DialogResult.Yes;
               button.Text = VpxClientCommonStrings.Util_DialogBox_Yes;
               break;
               }
            // Any other value falls back to an OK button.
            default:
               {
               button.DialogResult = DialogResult.OK;
               button.Text = VpxClientCommonStrings.Util_DialogBox_OK;
               break;
               }
            }
         // The caller appends the button to mButtonArrayList; FlatStyle.System draws it with the
         // system look.
         button.Click += this.OnButtonClicked;
         button.FlatStyle = FlatStyle.System;
         this.Controls.Add(button);
         return button;
         }

      // Measure the actual size
      private Size MeasureString(string str, int maxWidth)
         {
         // A new Graphics is made for each call and disposed at once; the text is measured in the
         // form's font and wrapped at maxWidth. Both sides are rounded up, e.g. 40.2 by 14.6
         // becomes 41 by 15, so truncation never makes a control too small.
         Graphics gr = CreateGraphics();
         SizeF ftSize = gr.MeasureString(str, this.Font, maxWidth);
         gr.Dispose();
         return new Size((int)Math.Ceiling(ftSize.Width), (int)Math.Ceiling(ftSize.Height));
         }

      // Get longest button text
      private string GetLongestButtonText()
         {
         // Picks the longest caption by character count, not by pixel width; the first of two
         // equally long captions wins, and null is returned when there are no buttons.
         int longest     = 0;
         string longestStr = null;
         foreach(Button btn in mButtonArrayList)
            {
            if (btn.Text != null && btn.Text.Length > longest)
               {
               longest = btn.Text.Length;
               longestStr = btn.Text;
               }
            }
         return longestStr;
         }

     

      // Get Message Label Size
      private void SetMessageSizeAndVisibility()
         {
         // Empty or whitespace-only text hides the label and gives it zero size, so it adds
         // nothing to the width or height.
         if (mLabelMessage.Text == null || mLabelMessage.Text.Trim().Length == 0)
            {
            mLabelMessage.Size       = Size.Empty;
            mLabelMessage.Visible    = false;
            return;
            }
         
         // The width budget is the layout width minus the icon and its gap, minus a vertical
         // scroll bar width; e.g. 460 - (32 + 15) - 17 = 396 when the scroll bar is 17 wide.
         int maxWidth = mMaxLayoutWidth;
         if (mPanelIcon.Size.Width != 0)
            {
            maxWidth -= mPanelIcon.Size.Width + ICON_MESSAGE_PADDING;
            }
         maxWidth -= SystemInformation.VerticalScrollBarWidth;

         Size ltSize = MeasureString(mLabelMessage.Text, maxWidth);
         // The scroll bar width taken off before measuring is added back, and the height is at
         // least the icon's 32 plus a horizontal scroll bar height, so a one-line message stays
         // level with the icon.
         ltSize.Width += SystemInformation.VerticalScrollBarWidth;
         ltSize.Height = Math.Max(mPanelIcon.Height, ltSize.Height) + SystemInformation.HorizontalScrollBarHeight;
         mLabelMessage.Size = ltSize;
         mLabelMessage.Visible = true;
         }

      // Get the icon size
      private void SetIconSizeAndVisibility()
         {
         // The panel size is the only sign other methods use for whether an icon is present: zero
         // width removes both the icon and the ICON_MESSAGE_PADDING gap.
         if (mIconImage == null)
            {
            mPanelIcon.Visible = false;
            mPanelIcon.Size = Size.Empty;
            }
         else
            {
            mPanelIcon.Size = new Size(32, 32);
            mPanelIcon.Visible = true;
            }
         }

     private void SetCheckboxSizeAndVisibility()
        {
        // A hidden checkbox gets zero size, so nothing is reserved for the box itself, though
        // SetOptimumSize still counts both ITEM_PADDING gaps.
        if (!AllowSaveResponse)
           {
           mChbSaveResponse.Visible = false;
           mChbSaveResponse.Size = Size.Empty;
           }
        else
           {
           // The box glyph takes CHECKBOX_WIDTH, so the text is measured in what remains and that
           // width is added back; ITEM_PADDING is added to the height.
           int maxWidth = mMaxLayoutWidth - CHECKBOX_WIDTH;
           if (mPanelIcon.Size.Width != 0)
              {
              maxWidth -= mPanelIcon.Size.Width + ICON_MESSAGE_PADDING;
              }

           Size ltSize = MeasureString(mChbSaveResponse.Text, maxWidth);
           ltSize.Width += CHECKBOX_WIDTH;
           ltSize.Height += ITEM_PADDING;
           mChbSaveResponse.Size = ltSize;
           mChbSaveResponse.Visible = true;
           }
        }
     
      // Returns buttons size
      private Size GetButtonSize()
         {
         // One size serves all buttons: the longest caption plus 4 on each side, raised to a
         // minimum of 74 by 23; e.g. text 80 by 15 gives 88 by 23.
         string str        = GetLongestButtonText();
         Size stringSize   = MeasureString(str, mMaxLayoutWidth);
         Size buttonSize   = new Size(stringSize.Width + BUTTON_LEFT_PADDING + BUTTON_RIGHT_PADDING, 
                                       stringSize.Height + BUTTON_TOP_PADDING + BUTTON_BOTTOM_PADDING);

         buttonSize.Width = Math.Max(buttonSize.Width, MIN_BUTTON_WIDTH);

         buttonSize.Height = Math.Max(buttonSize.Height, MIN_BUTTON_HEIGHT);

         return buttonSize;
         }

      // Set standard message button icon
      private void SetStandardIcon(MessageBoxIcon icon)
         {
         // Hand uses the Error system icon; values not listed leave mIconImage unchanged.
         switch(icon)
            {
            case MessageBoxIcon.Asterisk:
                {
                mIconImage = SystemIcons.Asterisk;
                break;
                }
            case MessageBoxIcon.Hand:
                {
                mIconImage = SystemIcons.Error;
                break;
                }
              case MessageBoxIcon.Exclamation :
                {
                mIconImage = SystemIcons.Exclamation;
                break;
                }
              case MessageBoxIcon.Question:
                {
                mIconImage = SystemIcons.Question;
                break;
                }
              case MessageBoxIcon.None:
                {
                mIconImage = null;
                break;
                }
            }
         }
      

      // Set whole dialog size
      private void SetOptimumSize()
         {
         // The gap between the outer size and the client size is the border and title bar, added
         // so the computed content fits inside the client area.
         int windowDeltaX = this.Width - ClientSize.Width;
         int windowDeltaY = this.Height - ClientSize.Height;
         int messageWidth = mLabelMessage.Width + ICON_MESSAGE_PADDING + mPanelIcon.Width;
         // The checkbox row is indented like the message, so it adds the icon width and gap only
         // when an icon exists.
         int checkboxWidth = mChbSaveResponse.Width + mPanelIcon.Width + (mPanelIcon.Width == 0 ? 0 : ICON_MESSAGE_PADDING);
         int totalButtonWidth = GetWidthOfAllButtons();
         Size captionSize = GetCaptionSize();
         int captionWidth = captionSize.Width;


         // First try to fit it all into MAX_WIDTH X MAX_HEIGHT.
         int maxContentWidth = Math.Max(checkboxWidth, Math.Max(messageWidth, totalButtonWidth));
         // The widest of the message row, checkbox row and button row, plus the margins and the
         // window frame; the caption width wins if it is larger.
         int totalWidth      = LEFT_PADDING + maxContentWidth + RIGHT_PADDING + windowDeltaX;
         if (totalWidth < captionWidth)
            {
            totalWidth = captionWidth;
            }
         // The height stacks the margins, the taller of message and icon, a gap, the checkbox, a
         // gap, the button row and the frame; e.g. 12 + 200 + 10 + 27 + 10 + 23 + 12 + 30 = 324.
         int totalHeight     = TOP_PADDING + Math.Max(mLabelMessage.Height, mPanelIcon.Height) 
                                 + ITEM_PADDING + mChbSaveResponse.Height 
                                 + ITEM_PADDING + GetButtonSize().Height + BOTTOM_PADDING + windowDeltaY;

         // Shrink the message if the total height is too large, so it should fit
         // within the screen's boundary.
  			if (totalHeight > mMaxHeight)
  				mLabelMessage.Height -= totalHeight - mMaxHeight;

  			// Now we should expand to the smaller of the total size and max size.
  			int height = Math.Min(totalHeight, mMaxHeight);
  			// Both dimensions are capped by the limits set in the constructor; when the height was
  			// too large, the label has already been shortened by the overflow, e.g. 1000 against
  			// 936 cuts 64 pixels from it.
  			int width = Math.Min(totalWidth, mMaxWidth);
  			this.Size = new Size(width, height);
         }

      // Get the width of all the buttons
      private int GetWidthOfAllButtons()
         {
         Size btnSize = GetButtonSize();
         // n equal buttons plus n - 1 gaps; e.g. three 74-wide buttons give 74 * 3 + 5 * 2 = 232.
         int totalWidth = btnSize.Width * mButtonArrayList.Count + BUTTON_PADDING * (mButtonArrayList.Count - 1);
         return totalWidth;
         }

      // Get caption size
      private Size GetCaptionSize()
         {
         // The title is measured in the space left after the caption buttons and two 3D borders,
         // and those widths are then added back to give the width the title bar needs.
         int maxWidth = mMaxWidth - SystemInformation.CaptionButtonSize.Width - SystemInformation.Border3DSize.Width *2;
         Size captionSize = MeasureString(Text, maxWidth);
         captionSize.Width += SystemInformation.CaptionButtonSize.Width +
               SystemInformation.Border3DSize.Width *2;
         return captionSize;
         }

    
      // Layout Controls
      private void LayoutControls()
         {
         // The icon sits at the top-left margin. The message and checkbox share one left edge,
         // shifted past the icon and its gap only when there is an icon, and the checkbox sits
         // below the taller of the icon and the message.
         mPanelIcon.Location = new Point (LEFT_PADDING, TOP_PADDING);
         mLabelMessage.Location = new Point(LEFT_PADDING + mPanelIcon.Width + 
                           (mPanelIcon.Width == 0 ? 0 : ICON_MESSAGE_PADDING), TOP_PADDING);
         mChbSaveResponse.Location = new Point(LEFT_PADDING + mPanelIcon.Width + (mPanelIcon.Width == 0 ? 0 : ICON_MESSAGE_PADDING), TOP_PADDING + Math.Max(mPanelIcon.Height, mLabelMessage.Height) + ITEM_PADDING);
         Size buttonSize = GetButtonSize();

         int totalButtonWidth = GetWidthOfAllButtons();

         // The button row is centred horizontally and anchored to the bottom margin of the final
         // client area; e.g. a client width of 400 with 232 of buttons gives x = 84.
         int x = (ClientSize.Width  - totalButtonWidth) / 2;
         int y = ClientSize.Height - BOTTOM_PADDING - buttonSize.Height;

         Point p = new Point(x, y);
         foreach(Button button in mButtonArrayList)
            {
            button.Size = buttonSize; 
            button.Location = p;
            p.X += buttonSize.Width + BUTTON_PADDING;
            }
         }

      // Set default button for the dialog
      private void SetDefaultButton()
         {
         Button defaultButton = null;
         // Button1 to Button3 index mButtonArrayList; if there are fewer buttons than requested,
         // no AcceptButton is set and no button is selected.
         switch(mButtonDefault)
            {
            case MessageBoxDefaultButton.Button1:
               {
               if (mButtonArrayList.Count >= 1)
                  {
                  AcceptButton = defaultButton = (Button)mButtonArrayList[0];
                  }
               break;
               }
            case MessageBoxDefaultButton.Button2:
               {
               if (mButtonArrayList.Count >= 2)
                  {
                  AcceptButton = defaultButton = (Button)mButtonArrayList[1];
                  }
               break;
               }
            case MessageBoxDefaultButton.Button3:
               {
               if (mButtonArrayList.Count >= 3)
                  {
                  AcceptButton = defaultButton = (Button)mButtonArrayList[2];
                  }
               break;
               }
            }

         if (defaultButton != null)
            {
            // Besides being the AcceptButton, the default button gets the initial focus.
            defaultButton.Select();
            }
         }

      // Event function fires when user clicked on any button.
      private void OnButtonClicked(object sender, EventArgs e)
         {
         Button btn = sender as Button;
         if (btn == null) return;
         // Setting the form's DialogResult ends the modal ShowDialog loop and becomes its return
         // value.
         DialogResult = btn.DialogResult;
         }

      // Disable close button.
      private void DisableCloseButton(Form form)
         {
         try
            {
            // Reading Handle creates the window handle if needed, and the Close entry of the
            // system menu is greyed by command. Any exception is swallowed, which leaves the close
            // box as it was.
            IntPtr sysMenu = WinUserCall.GetSystemMenu(form.Handle, false);
            WinUserCall.EnableMenuItem(sysMenu, (uint)SC_CLOSE, 
                              (uint)(MF_BYCOMMAND | MF_GRAYED));
            }
         catch (Exception)
            {
            }
         }
      #endregion

      /// <summary>
      /// Matches http or https, then "://", then the longest run of non-whitespace characters, so
      /// punctuation attached to the end of an address becomes part of the link.
      /// </summary>
      private static Regex HTTP_URL = new Regex(@"(http|https)://([^\s]+)");
   }
}
