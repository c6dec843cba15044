using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VpxClientCommon.Localization;

using EvteTo.CustomControls;
using EvteTo.Vim.Ui.Framework;

using ButtonState = EvteTo.CustomControls.ButtonState;

namespace VpxClientCommon.Toolbars
{
   /// <summary>
   /// Toolbar base implementation.
   /// </summary>
   public class ToolbarBase : ViewData, VimToolBar
   {
      ButtonExCollection mRecycleableButtons;
      Dictionary<ButtonEx, Button> mToolbarExtensionButtonMap;
      private bool mSizeToFitWidth = true;
      private List<ManagedVimComponent> mChildComponents;

      public ToolbarBase()
      {
         InitializeComponents();
         this.ViewType = ViewType.Toolbar;
         mToolbarExtensionButtonMap = new Dictionary<ButtonEx, Button>();
         mChildComponents = new List<ManagedVimComponent>();
      }

      private void InitializeComponents()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolbarBase));
         this.SuspendLayout();
         this.ButtonsStartPosition = new System.Drawing.Point(4, 0);
         resources.ApplyResources(this, "$this");
         this.GapBetweenButtons = 6;
         this.Name = "ToolbarBase";
         this.ViewType = ViewType.Toolbar;
         this.ResumeLayout(false);
      }

      protected override void OnHandleCreated(EventArgs e)
      {
         base.OnHandleCreated(e);
         if(mSizeToFitWidth)
            this.SizeToFitWidth();
         this.BottomSeparator = true;
      }

      /// <summary>
      /// Sets whether this toolbar should be autosized to the width or not.
      /// </summary>
      public bool AutoSizeToFitWidth
      {
         get { return mSizeToFitWidth; }
         set { mSizeToFitWidth = value; }
      }

      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);
      }

      /// <summary>
      /// Creates or recycles a button.
      /// </summary>
      private ButtonEx NewButton(string id, string text, string tooltip, string imageResId, int imageCount)
      {
         ButtonEx button = null;

         // A recycled button with the same image resource is preferred, because its bitmap can
         // then be kept. Otherwise the oldest recycled button is reused and gets a new image.
         if(mRecycleableButtons != null && mRecycleableButtons.Count > 0)
         {
            // look for recyclable button with same icon
            foreach(ButtonEx be in mRecycleableButtons)
            {
               if(be.ImageResid == imageResId)
               {
                  button = be;
                  // Removing the item inside the foreach is allowed only because the loop breaks
                  // immediately afterwards. Continuing to iterate would enumerate a collection
                  // that has been modified.
                  mRecycleableButtons.Remove(be);
                  break;
               }
            }

            if(button == null)
            {
                  button = mRecycleableButtons[0];
               mRecycleableButtons.RemoveAt(0);
            }

            // A recycled button may still carry its disabled or pressed state from its earlier
            // use, so that state is reset here.
            button.State = ButtonState.NoFocusNormal;
            button.Enabled = true;
         }
         if(button == null)
            button = new ButtonEx();

         // Set the button's image.
         if(button.ImageResid != imageResId)
         {
            button.ImageCount = imageCount;
            button.BackgroundImageEx = new Bitmap(Resource.GetImage(imageResId));
            button.ImageResid = imageResId;
         }

         button.Name = id + "Button";
         button.ButtonTextOptions = ButtonTextOptions.IfSpace;
         button.GapBorder = 4;
         button.HasSeparator = false;
         button.HasText = true;
         button.ID = id;
         button.Location = new Point(4, 0);

         // These dimensions should be set after setting the image, because we use the image
         // to compute the button size. Not setting the width and height can make the buttons very small.
         // Don't use version of the function with width and height as arguments!
         button.Size = new Size(24, 24);
         button.DownStateColor = this.BackColor;
         button.Text = text;
         button.Tooltip = tooltip;
         button.HasBorder = true;
         button.BorderColor = SystemColors.ControlDark;
         return button;
      }

      /// <summary>
      /// Creates or recycles a button.
      /// </summary>
      private ButtonEx NewButton(string id, string text, string tooltip, Bitmap bmp, int imageCount)
      {
         // Bitmap-based buttons are always newly created and never taken from the recycle pool.
         ButtonEx button = null;

         if (button == null)
            button = new ButtonEx();

         // Set the button's image.
         button.ImageCount = imageCount;
         button.BackgroundImageEx = bmp;

         button.Name = id + "Button";
         button.ButtonTextOptions = ButtonTextOptions.IfSpace;
         button.GapBorder = 4;
         button.HasSeparator = false;
         button.HasText = true;
         button.ID = id;
         button.Location = new Point(4, 0);

         // These dimensions should be set after setting the image, because we use the image
         // to compute the button size. Not setting the width and height can make the buttons very small.
         // Don't use version of the function with width and height as arguments!
         button.Size = new Size(24, 24);
         button.DownStateColor = this.BackColor;
         button.Text = text;
         button.Tooltip = tooltip;
         button.HasBorder = true;
         button.BorderColor = SystemColors.ControlDark;
         return button;
      }

      /// <summary>
      /// Appends a new button at the end of the toolbar.
      /// </summary>
      /// <param name="id">Button id.</param>
      /// <param name="text">The text to display on the button.</param>
      /// <param name="tooltip">The text to display as a tooltip for this button.</param>
      /// <param name="imageResId">Resid of the image to use for the button.</param>
      public ButtonEx AddButton(string id, string text, string tooltip, string imageResId)
      {
         ButtonEx button = NewButton(id, text, tooltip, imageResId, 1);
         button.SetTextOptions();
         this.Controls.Add(button);
         return button;
      }
      public ButtonEx AddButton(string id, string text, string tooltip, Bitmap bmp)
      {
         ButtonEx button = NewButton(id, text, tooltip, bmp, 1);
         button.SetTextOptions();
         this.Controls.Add(button);
         return button;
      }


      /// <summary>
      /// Appends a new button at the end of the toolbar.
      /// </summary>
      /// <param name="id">Button id.</param>
      /// <param name="text">The text to display on the button.</param>
      /// <param name="tooltip">The text to display as a tooltip for this button.</param>
      /// <param name="imageResId">Resid of the image to use for the button.</param>
      /// <param name="style">If set to a value other than "Normal", this sets the
      /// button's style.</param>
      protected ButtonEx AddButton(string id, string text, string tooltip, string imageResId, ButtonStyle style)
      {
         ButtonEx button = NewButton(id, text, tooltip, imageResId, 1);
         button.Style = style;
         if(button.Style == ButtonStyle.DownArrow)
            button.DownArrowImage = new Bitmap(Resource.GetImage("buttons/downarrow"));
         button.SetTextOptions();
         this.Controls.Add(button);
         return button;
      }

      protected ButtonEx AddButton(string id, string text, string tooltip, Bitmap bmp, ButtonStyle style)
      {
         ButtonEx button = NewButton(id, text, tooltip, bmp, 1);
         button.Style = style;
         if (button.Style == ButtonStyle.DownArrow)
            button.DownArrowImage = bmp;
         button.SetTextOptions();
         this.Controls.Add(button);
         return button;
      }

      /// <summary>
      /// Inserts a new button on the toolbar.
      /// </summary>
      /// <param name="id">Button id.</param>
      /// <param name="text">The text to display on the button.</param>
      /// <param name="tooltip">The text to display as a tooltip for this button.</param>
      /// <param name="imageResId">Resid of the image to use for the button.</param>
      /// <param name="insertIndex">Where to insert the button.</param>
      /// <param name="imageCount">If using a multistate icon, the number of button states.</param>
      /// <param name="style">If set to a value other than "Normal", this sets the
      /// button's style.</param>
      protected ButtonEx InsertButton(
         string id, string text, string tooltip, string imageResId, int insertIndex,
         int imageCount, ButtonStyle style)
      {
         ButtonEx button = NewButton(id, text, tooltip, imageResId, imageCount);
         button.Style = style;
         // InsertControl and ControlIndex make the next Controls.Add place the button at
         // insertIndex. They are reset afterwards so later adds append again.
         this.InsertControl = true;
         this.ControlIndex = insertIndex;
         button.SetTextOptions();
         this.Controls.Add(button);
         this.InsertControl = false;
         return button;
      }

      /// <summary>
      /// Removes the button from  this toolbar.  The button can be reused later
      /// via a call to NewButton.
      /// </summary>
      protected void RemoveButton(ButtonEx button)
      {
         // The button is detached from both the button list and the control collection, then kept
         // for NewButton to reuse instead of being disposed.
         this.Buttons.Remove(button);
         this.Controls.Remove(button);
         if (mRecycleableButtons == null)
            mRecycleableButtons = new ButtonExCollection();
         mRecycleableButtons.Add(button);
      }

      /// <summary>
      /// Adds 1 vertical pixel separator after the last button on this toolbar.
      /// </summary>
      public void AddSeparator()
      {
         // The separator goes on the last control, which is expected to be a button. An empty
         // toolbar or a non-button last control only triggers an assertion.
         int count = this.Controls.Count;
         if(count > 0)
         {
            ButtonEx button = this.Controls[count - 1] as ButtonEx;
            if(button != null)
               button.HasSeparator = true;
            else
               VpxDebug.Assert(false, "Last control is not a button."); // Last control should be a button
         }
         else
            VpxDebug.Assert(false, "Button count is 0.");
      }

      /// <summary>
      /// Removes a vertical pixel separator from the last button on this toolbar.
      /// </summary>
      public void RemoveSeparator()
      {
         int count = this.Controls.Count;
         if(count == 0)
         {
            return;
         }
         ButtonEx button = this.Controls[count - 1] as ButtonEx;
         if(button != null)
            button.HasSeparator = false;
         else
            VpxDebug.Assert(false, "Last control is not a button."); // Last control should be a button
      }

      /// <summary>
      /// Gets or sets the viw context for this node representing the ViewData.
      /// </summary>
      public override VimContext VimContext
      {
         get { return base.VimContext; }
         set
         {
            // When the context changes, it is pushed to every child component. The mirrored
            // plug-in buttons are then refreshed, because their enabled state may depend on the
            // context.
            if(this.VimContext == value)
               return;

            base.VimContext = value;
            // Iterate over the child components
            int i;
            ManagedVimComponent pc;
            for(i = 0; i < mChildComponents.Count; i++)
            {
               pc = mChildComponents[i];
               if(pc != null)
               {
                  pc.VimContext = value;
               }
            }
            Button b;
            foreach(ButtonEx toolbarButton in mToolbarExtensionButtonMap.Keys)
            {
               b = mToolbarExtensionButtonMap[toolbarButton];
               this.EnableDisableToolbarButton(b, toolbarButton);
            }
         }
      }

      /// <summary>
      /// The plug-in's content is cast to Button and used without a null check, so a child whose
      /// content is not a Button fails here. The same child is stored only once even if it is added
      /// again.
      /// </summary>
      public override void AddComponent(ManagedVimComponent child, DynamicPropertySet customizations)
      {
         if(!mChildComponents.Contains(child))
         {
            mChildComponents.Add(child);
         }
         Button extensionButton = child.Content as Button;
         Bitmap buttonImage = null;
         try
         {
            // A missing or unreadable image entry in the customizations falls back to the generic
            // plug-in icon.
            buttonImage = customizations.Properties<Bitmap>("image");
         }
         catch
         {
            // the plugin did not provide an image, use default image for now
            buttonImage = Resource.GetImage("icons/plugin") as Bitmap;
         }
         ButtonEx newToolbarButton = this.AddButton(
               customizations.Properties<string>("buttonId"),
               extensionButton.Text,
               extensionButton.Text,
               buttonImage);
         // The toolbar button copies the plug-in button's enabled state immediately. Afterwards it
         // is kept in step through EnabledChanged, and clicks are forwarded with PerformClick.
         this.EnableDisableToolbarButton(extensionButton, newToolbarButton);
         mToolbarExtensionButtonMap[newToolbarButton] = extensionButton;
         newToolbarButton.Click += new EventHandler(toolbarButton_Click);
         extensionButton.EnabledChanged += new EventHandler(pluginButton_EnabledChanged);
         this.SetToolbarsButtonTextOptions(newToolbarButton.ButtonTextOptions);

         // The context is passed down last, after the button and its handlers exist, so any
         // enabled change it causes is mirrored.
         child.VimContext = this.VimContext;
      }

      public override bool RemoveComponent(ManagedVimComponent child)
      {
         Button extensionButton = child.Content as Button;
         if (extensionButton != null)
         {
            // The toolbar button is recycled and unmapped. The child stays in mChildComponents
            // unless its extension is marked for unloading, so a cached component keeps receiving
            // context changes.
            ButtonEx toolbarButton = this.GetToolbarButtonForPlugin(extensionButton);
            this.RemoveButton(toolbarButton);
            this.SetToolbarsButtonTextOptions(toolbarButton.ButtonTextOptions);
            this.mToolbarExtensionButtonMap.Remove(toolbarButton);
            // Remove extension component from toolbars if it's set to true
            // since the vcegacy did not unload and cached the component
            ExtensionVimComponent extComponent = child as ExtensionVimComponent;
            if (extComponent != null && extComponent.UnloadExtension)
            {
                mChildComponents.Remove(child);
            }
            return true;
         }
         return false;
      }

      /// <summary>
      /// This is a linear search by value. It returns null when the plug-in button has no toolbar
      /// counterpart.
      /// </summary>
      private ButtonEx GetToolbarButtonForPlugin(Button pluginButton)
      {
         ButtonEx button = null;
         foreach(ButtonEx b in mToolbarExtensionButtonMap.Keys)
         {
            if(mToolbarExtensionButtonMap[b] == pluginButton)
            {
               button = b;
               break;
            }
         }
         
         return button;
      }

      void pluginButton_EnabledChanged(object sender, EventArgs e)
      {
         Button pluginButton = sender as Button;
         if(pluginButton != null)
         {
            ButtonEx toolbarButton = this.GetToolbarButtonForPlugin(pluginButton);
            this.EnableDisableToolbarButton(pluginButton, toolbarButton);
         }
      }

      private void EnableDisableToolbarButton(Button pluginButton, ButtonEx toolbarButton)
      {
         // A plug-in button that is not mapped produces a null toolbar button, which is ignored
         // here.
         if(toolbarButton == null || pluginButton == null) return;
         if(pluginButton.Enabled)
         {
            toolbarButton.State = ButtonState.NoFocusNormal;
         }
         else
         {
            toolbarButton.State = ButtonState.NoFocusDisabled;
         }
      }

      void toolbarButton_Click(object sender, EventArgs e)
      {
         ButtonEx toolbarButton = sender as ButtonEx;
         if(toolbarButton != null && mToolbarExtensionButtonMap.ContainsKey(toolbarButton))
         {
            Button pluginButton = mToolbarExtensionButtonMap[toolbarButton];
            if(pluginButton != null)
               pluginButton.PerformClick();
         }
      }

      protected ButtonState GetButtonState(bool enabled)
      {
         return enabled ? ButtonState.NoFocusNormal : ButtonState.NoFocusDisabled;
      }

      /// <summary>
      /// Subclasses should implement this to disable all privileged features if the
      /// user does not have permission.
      /// </summary>
      public virtual void DisableNoPrivilegeButtons()
      { }
   }
}
