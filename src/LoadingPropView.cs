/*
 * Shows a property view made of one list view in its loading state, docked to fill the panel, with
 * a 12-point Tahoma font and a header height of zero.
 */
using System.Windows.Forms;
using System.Drawing;
using EvteTo.CustomControls;

namespace VpxClientCommon
{
   public class LoadingPropView : PropViewBase
   {
      private ListViewEx mLoadingList;
      private System.ComponentModel.IContainer components;

      public LoadingPropView()
      {
         InitializeComponent();

         //
         // Create the list view
         //
         mLoadingList = new ListViewEx();
         mLoadingList.Loading = true;
         mLoadingList.Font = new Font("Tahoma", 12);
         mLoadingList.HeaderControlHeight = 0;

         //
         // Add it to the panel and have it fill the entire property view
         //
         this.Controls.Add(mLoadingList);
         // Docking after the control is added makes it fill the view's client area and resize with
         // it.
         mLoadingList.Dock = DockStyle.Fill;
      }

      /// <summary>
      /// Only the designer container is disposed here; the list view sits in Controls, so the base
      /// Control disposal handles it.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
      }
   }
}
