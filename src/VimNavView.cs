using System.Windows.Forms;

namespace VpxClientCommon
{
   /// <summary>
   /// A navigation tree as its users see it: its style and its selected node.
   /// </summary>
   public interface VimNavView
   {
      TreeStyles TreeStyle { get; }
      TreeNode SelectedNode { get; }
   }

   /// <summary>
   /// Receives the navigation tree whose selection changed.
   /// </summary>
   public delegate void SelectionChangedEventHandler(VimNavView sender);
}
