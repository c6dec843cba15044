/*
 * Carries the tree nodes now in the vertical viewport and the parent nodes judged no longer
 * active. The constructor stores both references as given, with no copy and no null check, and the
 * two properties return them unchanged.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using VirtualInfrastructure.Utils;

namespace VpxClientCommon
{
   public class ActiveNodesChangedEventArgs : System.EventArgs
   {
      private readonly ReadOnlyList<TreeNode> mVerticallyVisibleNodes;
      private readonly IEnumerable<TreeNode> mDeactivatedParents;

      public ActiveNodesChangedEventArgs(ReadOnlyList<TreeNode> verticallyVisibleNodes, IEnumerable<TreeNode> deactivatedParents)
      {
         mDeactivatedParents = deactivatedParents;
         mVerticallyVisibleNodes = verticallyVisibleNodes;
      }

      public ReadOnlyList<TreeNode> VerticallyVisibleNodes
      {
         get { return mVerticallyVisibleNodes; }
      }

      public IEnumerable<TreeNode> DeactivatedParents
      {
         get { return mDeactivatedParents; }
      }
   }
}
