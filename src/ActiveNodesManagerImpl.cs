/*
 * Turns the tree view's VerticallyVisibleNodesChanged notifications into ActiveNodesChanged
 * events. On each change it passes the visible nodes through unchanged and adds the parents that
 * lost every visible or selected descendant. The constructor subscribes to the tree view and
 * Dispose unsubscribes, so every instance should be disposed before the tree outlives it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VirtualInfrastructure.Utils;
using EvteTo.CustomControls;

namespace VpxClientCommon
{
   public class ActiveNodesManagerImpl : ActiveNodesManager, IDisposable
   {
      private readonly TreeViewEx mTreeView;
      public event EventHandler<ActiveNodesChangedEventArgs> ActiveNodesChanged;

      public ActiveNodesManagerImpl(TreeViewEx treeView)
      {
         mTreeView = treeView;
         mTreeView.VerticallyVisibleNodesChanged += OnVerticallyVisibleNodesChanged;
      }

      /// <summary>
      /// Virtual so subclasses can intercept or extend raising; the null check skips raising when
      /// nobody has subscribed.
      /// </summary>
      protected virtual void OnActiveNodesChanged(ActiveNodesChangedEventArgs args)
      {
         if (ActiveNodesChanged != null)
            ActiveNodesChanged(this, args);
      }

      private static bool TreeNodeBelongsToTree(TreeNode treeNode)
      {
         // A node counts as still in the tree only if it is attached to a non-empty tree view and
         // has a visible neighbour on either side, so a lone visible node fails this test.
         return treeNode.TreeView != null &&
                treeNode.TreeView.Nodes.Count > 0 &&
                (treeNode.NextVisibleNode != null || treeNode.PrevVisibleNode != null);
      }

      private IEnumerable<TreeNode> ComputeDeactivatedNodesParents(IEnumerable<TreeNode> nodesOut, ReadOnlyList<TreeNode> visibleNodes)
      {
         Set<TreeNode> deactivatedParents = new Set<TreeNode>();
         // account for nodes that were closed, making previously visible nodes invisible
         foreach (TreeNode nodeOut in nodesOut)
         {
            // Nodes that left the viewport but are no longer in the tree are ignored; for the
            // rest, the node itself (if expanded) and its parent become candidates.
            if (TreeNodeBelongsToTree(nodeOut))
            {
               if (nodeOut.IsExpanded)
               {
                  deactivatedParents.Add(nodeOut);
               }
               if (nodeOut.Parent != null)
               {
                  deactivatedParents.Add(nodeOut.Parent);
               }
            }
         }
         // account for nodes that remain partially visible, making some of their parents invisible
         if (deactivatedParents.Count > 0)
         {
            // The selected node is added so its ancestors also count as active even when it is
            // scrolled out of view.
            ICollection<TreeNode> nodes = new List<TreeNode>(visibleNodes);
            if (mTreeView.SelectedNode != null)
               nodes.Add(mTreeView.SelectedNode);
            // Climbs one ancestor level per pass and removes each ancestor from the candidates.
            // For example, if expanded A has children A1 and A2, and A1 scrolls out while A2 stays
            // visible, A is a candidate but is removed when A2's parent is checked. The loop ends
            // when a pass yields only root nodes, whose Parent is null.
            while (nodes.Count > 0)
            {
               // A set keeps siblings from queuing the same parent twice, so each distinct
               // ancestor is visited once per level.
               Set<TreeNode> newNodes = new Set<TreeNode>(nodes.Count);
               foreach (TreeNode treeNode in nodes)
               {
                  if (treeNode.Parent != null)
                  {
                     newNodes.Add(treeNode.Parent);
                     if (deactivatedParents.Contains(treeNode.Parent))
                     {
                        deactivatedParents.Remove(treeNode.Parent);
                     }
                  }
               }
               nodes = newNodes; // newnodes is empty when reaching to the TreeView
            }
         }

         return deactivatedParents;
      }

      private void OnVerticallyVisibleNodesChanged(object sender, VerticallyVisibleNodesChangedEventArgs e)
      {
         IEnumerable<TreeNode> deactivatedNodesParents = ComputeDeactivatedNodesParents(e.NodesOut, e.VisibleNodes);
         ActiveNodesChangedEventArgs args = new ActiveNodesChangedEventArgs(e.VisibleNodes, deactivatedNodesParents);
         
         OnActiveNodesChanged(args);
      }

      public void Dispose()
      {
         mTreeView.VerticallyVisibleNodesChanged -= OnVerticallyVisibleNodesChanged;
      }
   }
}
