// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): TreeViewEx, the tree
// the inventory navigator derives from. It draws node text with overridable colour and font,
// tracks the drag source and drop target for overridable drop checks, nests update brackets,
// propagates check marks, and reports which nodes are on screen (computed from the tree's real
// visible nodes) whenever that set changes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VirtualInfrastructure.Utils;

namespace EvteTo.CustomControls
{
   /// <summary>The nodes on screen now (VisibleNodes) and those that were on screen before but no longer are (NodesOut).</summary>
   public class VerticallyVisibleNodesChangedEventArgs : EventArgs
   {
      private readonly IEnumerable<TreeNode> mNodesOut;
      private readonly ReadOnlyList<TreeNode> mVisibleNodes;

      public VerticallyVisibleNodesChangedEventArgs(IEnumerable<TreeNode> nodesOut, ReadOnlyList<TreeNode> visibleNodes)
      {
         mNodesOut = nodesOut;
         mVisibleNodes = visibleNodes;
      }

      public IEnumerable<TreeNode> NodesOut { get { return mNodesOut; } }
      public ReadOnlyList<TreeNode> VisibleNodes { get { return mVisibleNodes; } }
   }

   public class TreeViewEx : TreeView
   {
      private const int WM_VSCROLL = 0x115;

      /// <summary>Node under the mouse during a drag over the tree.</summary>
      protected TreeNode mDropTarget;
      /// <summary>What is being dragged: the node a drag started from, or an object from the drag data.</summary>
      protected object m_dragNode;
      /// <summary>Italic version of the tree's font.</summary>
      protected Font m_italicFont;

      private string mDisplayMessage = "";
      private bool mAntiAliasedText;
      private bool mCheckBoxesEx;
      private bool mPropagateUp;
      private bool mSettingChecks;
      private bool mIsSelectionOnly;
      private bool mEntered;
      private bool mCollapsingRemovedNode;
      private bool mNeedRedrawOptimizations = true;
      private int mUpdateCount;
      private bool mUpdateSuspended;
      private bool mEnableVerticallyVisibleUpdates;
      private ReadOnlyList<TreeNode> mLastVisibleNodes = new ImmutableList<TreeNode>(new TreeNode[0]);
      private Timer mVisibleNodesTimer;

      /// <summary>Raised, while EnableVerticallyVisibleUpdates is on, when the set of nodes on screen changes.</summary>
      public event EventHandler<VerticallyVisibleNodesChangedEventArgs> VerticallyVisibleNodesChanged;

      public TreeViewEx()
      {
         DrawMode = TreeViewDrawMode.OwnerDrawText;
         m_italicFont = new Font(Font, FontStyle.Italic);
      }

      #region Appearance

      public bool AntiAliasedText
      {
         get { return mAntiAliasedText; }
         set
         {
            mAntiAliasedText = value;
            Invalidate();
         }
      }

      /// <summary>Colour of a node's text; by default the node's own colour, else the tree's.</summary>
      protected virtual Color GetTextColor(TreeNode node)
      {
         return node.ForeColor.IsEmpty ? ForeColor : node.ForeColor;
      }

      /// <summary>Font of a node's text; by default the node's own font, else the tree's.</summary>
      protected virtual Font GetTextFont(TreeNode node)
      {
         return node.NodeFont ?? Font;
      }

      protected override void OnFontChanged(EventArgs e)
      {
         base.OnFontChanged(e);
         m_italicFont = new Font(Font, FontStyle.Italic);
      }

      protected override void OnDrawNode(DrawTreeNodeEventArgs e)
      {
         base.OnDrawNode(e);
         if (e.Bounds.IsEmpty)
         {
            return;
         }
         bool selected = (e.State & TreeNodeStates.Selected) != 0 && (Focused || !HideSelection);
         Font font = GetTextFont(e.Node) ?? Font;
         Color color = selected ? SystemColors.HighlightText : GetTextColor(e.Node);
         Size size = TextRenderer.MeasureText(e.Node.Text, font);
         Rectangle bounds = new Rectangle(e.Bounds.X, e.Bounds.Y, Math.Max(e.Bounds.Width, size.Width + 2), e.Bounds.Height);
         Color back = selected ? SystemColors.Highlight : (e.Node.BackColor.IsEmpty ? BackColor : e.Node.BackColor);
         using (Brush brush = new SolidBrush(back))
         {
            e.Graphics.FillRectangle(brush, bounds);
         }
         if (mDropTarget == e.Node)
         {
            ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
         }
         TextDrawing.Draw(e.Graphics, e.Node.Text, font, bounds, color,
                          TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine, mAntiAliasedText);
      }

      #endregion

      #region Messages

      /// <summary>The last message given to DoDisplayMessage.</summary>
      public string DisplayMessage
      {
         get { return mDisplayMessage; }
         set { mDisplayMessage = value ?? ""; }
      }

      public void DoDisplayMessage(string message)
      {
         DisplayMessage = message;
         OnDisplayMessage();
      }

      /// <summary>Shows DisplayMessage through the library's error dialog.</summary>
      public virtual void OnDisplayMessage()
      {
         Form form = FindForm();
         DialogDelegate.ShowError(DisplayMessage, form != null ? form.Text : "", MessageBoxIcon.Error);
      }

      #endregion

      #region Selection

      /// <summary>
      /// The selected node, as the native tree reports it: none once the node has left the tree
      /// (Mono's tree keeps it when an ancestor of it is taken out).
      /// </summary>
      public new TreeNode SelectedNode
      {
         get
         {
            TreeNode node = base.SelectedNode;
            return node != null && node.TreeView != this ? null : node;
         }
         set { base.SelectedNode = value; }
      }

      #endregion

      #region Focus

      /// <summary>
      /// Enter is raised once each time the focus comes into the tree, as the native tree does: the
      /// label editor handing the focus back to the tree (on starting an edit) is not an entry.
      /// </summary>
      protected override void OnEnter(EventArgs e)
      {
         if (mEntered)
         {
            return;
         }
         mEntered = true;
         base.OnEnter(e);
      }

      protected override void OnLeave(EventArgs e)
      {
         mEntered = false;
         base.OnLeave(e);
      }

      #endregion

      #region Selection-only mode and check boxes

      /// <summary>Nodes can only be selected: labels cannot be edited.</summary>
      public bool IsSelectionOnly
      {
         get { return mIsSelectionOnly; }
         set { mIsSelectionOnly = value; }
      }

      protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
      {
         if (mIsSelectionOnly)
         {
            e.CancelEdit = true;
         }
         base.OnBeforeLabelEdit(e);
      }

      /// <summary>Check boxes whose marks spread to the children, and with PropagateUp to the parents.</summary>
      public bool CheckBoxesEx
      {
         get { return mCheckBoxesEx; }
         set
         {
            mCheckBoxesEx = value;
            CheckBoxes = value;
         }
      }

      /// <summary>A parent is checked exactly when all its children are.</summary>
      public bool PropagateUp
      {
         get { return mPropagateUp; }
         set { mPropagateUp = value; }
      }

      /// <summary>Checks or clears node and its subtree, then (with PropagateUp) updates its ancestors.</summary>
      public void SetNodeCheckedState(TreeNode node, bool isChecked)
      {
         if (node == null)
         {
            return;
         }
         bool wasSetting = mSettingChecks;
         mSettingChecks = true;
         try
         {
            SetSubtreeChecked(node, isChecked);
            if (mPropagateUp)
            {
               for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
               {
                  bool all = true;
                  foreach (TreeNode child in parent.Nodes)
                  {
                     all &= child.Checked;
                  }
                  parent.Checked = all;
               }
            }
         }
         finally
         {
            mSettingChecks = wasSetting;
         }
      }

      private static void SetSubtreeChecked(TreeNode node, bool isChecked)
      {
         node.Checked = isChecked;
         foreach (TreeNode child in node.Nodes)
         {
            SetSubtreeChecked(child, isChecked);
         }
      }

      protected override void OnAfterCheck(TreeViewEventArgs e)
      {
         base.OnAfterCheck(e);
         if (mCheckBoxesEx && !mSettingChecks && e.Node != null)
         {
            SetNodeCheckedState(e.Node, e.Node.Checked);
         }
      }

      #endregion

      #region Updates

      /// <summary>
      /// While false, DoBeginUpdate no longer stops the tree from repainting (used while the view is
      /// hidden or sized, when repainting is cheap or needed).
      /// </summary>
      public bool NeedRedrawOptimizations
      {
         get { return mNeedRedrawOptimizations; }
         set { mNeedRedrawOptimizations = value; }
      }

      /// <summary>Opens an update bracket; brackets nest and must be closed with DoEndUpdate.</summary>
      public void DoBeginUpdate()
      {
         if (mUpdateCount++ == 0 && mNeedRedrawOptimizations)
         {
            mUpdateSuspended = true;
            BeginUpdate();
         }
      }

      /// <summary>Closes an update bracket; the last one repaints and reports a changed set of nodes on screen.</summary>
      public void DoEndUpdate()
      {
         if (mUpdateCount == 0)
         {
            return;
         }
         if (--mUpdateCount == 0)
         {
            if (mUpdateSuspended)
            {
               mUpdateSuspended = false;
               EndUpdate();
            }
            CheckVerticallyVisibleNodes();
         }
      }

      #endregion

      #region Nodes on screen

      /// <summary>
      /// Turns on VerticallyVisibleNodesChanged. The set is checked after expanding, collapsing,
      /// scrolling, sizing, keys and update brackets, and polled every 300 ms for scrolling the tree
      /// does not report.
      /// </summary>
      public bool EnableVerticallyVisibleUpdates
      {
         get { return mEnableVerticallyVisibleUpdates; }
         set
         {
            mEnableVerticallyVisibleUpdates = value;
            if (value && mVisibleNodesTimer == null)
            {
               mVisibleNodesTimer = new Timer();
               mVisibleNodesTimer.Interval = 300;
               mVisibleNodesTimer.Tick += delegate { CheckVerticallyVisibleNodes(); };
               mVisibleNodesTimer.Start();
            }
            else if (!value && mVisibleNodesTimer != null)
            {
               mVisibleNodesTimer.Dispose();
               mVisibleNodesTimer = null;
            }
            if (value)
            {
               mLastVisibleNodes = GetVerticallyVisibleNodes();
            }
         }
      }

      /// <summary>The expanded-and-shown nodes from the top of the tree area to its bottom, in tree order.</summary>
      public ReadOnlyList<TreeNode> GetVerticallyVisibleNodes()
      {
         List<TreeNode> nodes = new List<TreeNode>();
         TreeNode node = IsHandleCreated ? TopNode : null;
         if (node == null && Nodes.Count > 0)
         {
            node = Nodes[0];
         }
         int height = ClientSize.Height;
         int maxCount = height / Math.Max(1, ItemHeight) + 1;
         while (node != null && nodes.Count < maxCount && (!IsHandleCreated || node.Bounds.Top < height))
         {
            nodes.Add(node);
            node = node.NextVisibleNode;
         }
         return new ImmutableList<TreeNode>(nodes);
      }

      private void CheckVerticallyVisibleNodes()
      {
         if (!mEnableVerticallyVisibleUpdates || mUpdateCount > 0 || IsDisposed)
         {
            return;
         }
         ReadOnlyList<TreeNode> visible = GetVerticallyVisibleNodes();
         bool same = visible.Count == mLastVisibleNodes.Count;
         for (int i = 0; same && i < visible.Count; ++i)
         {
            same = visible[i] == mLastVisibleNodes[i];
         }
         if (same)
         {
            return;
         }
         List<TreeNode> nodesOut = new List<TreeNode>();
         foreach (TreeNode node in mLastVisibleNodes)
         {
            if (!visible.Contains(node))
            {
               nodesOut.Add(node);
            }
         }
         mLastVisibleNodes = visible;
         if (VerticallyVisibleNodesChanged != null)
         {
            VerticallyVisibleNodesChanged(this, new VerticallyVisibleNodesChangedEventArgs(nodesOut, visible));
         }
      }

      protected override void OnAfterExpand(TreeViewEventArgs e)
      {
         base.OnAfterExpand(e);
         CheckVerticallyVisibleNodes();
      }

      /// <summary>
      /// Taking the selected node out of the tree collapses it first here (Mono's tree does so); the
      /// native tree raises no collapse for a node it removes, so neither does this one.
      /// </summary>
      protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
      {
         mCollapsingRemovedNode = false;
         foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace().GetFrames())
         {
            System.Reflection.MethodBase method = frame.GetMethod();
            if (method != null && method.DeclaringType == typeof(TreeNodeCollection) && method.Name == "RemoveAt")
            {
               mCollapsingRemovedNode = true;
               return;
            }
         }
         base.OnBeforeCollapse(e);
      }

      protected override void OnAfterCollapse(TreeViewEventArgs e)
      {
         if (mCollapsingRemovedNode)
         {
            mCollapsingRemovedNode = false;
            return;
         }
         base.OnAfterCollapse(e);
         CheckVerticallyVisibleNodes();
      }

      protected override void OnAfterSelect(TreeViewEventArgs e)
      {
         base.OnAfterSelect(e);
         CheckVerticallyVisibleNodes();
      }

      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         CheckVerticallyVisibleNodes();
      }

      protected override void OnMouseWheel(MouseEventArgs e)
      {
         base.OnMouseWheel(e);
         CheckVerticallyVisibleNodes();
      }

      protected override void OnKeyUp(KeyEventArgs e)
      {
         base.OnKeyUp(e);
         CheckVerticallyVisibleNodes();
      }

      protected override void WndProc(ref Message m)
      {
         base.WndProc(ref m);
         if (m.Msg == WM_VSCROLL)
         {
            CheckVerticallyVisibleNodes();
         }
      }

      #endregion

      #region Drag and drop

      /// <summary>Forgets the drag source before a drag from outside enters; the drag's data then names what is dragged.</summary>
      protected void PreDragEnter()
      {
         m_dragNode = null;
         mDropTarget = null;
      }

      /// <summary>
      /// Effect of dropping m_dragNode on mDropTarget. By default a node can be moved onto any node
      /// other than itself and its descendants.
      /// </summary>
      protected virtual DragDropEffects ValidDragDrop()
      {
         TreeNode dragged = m_dragNode as TreeNode;
         if (dragged == null || mDropTarget == null)
         {
            return DragDropEffects.None;
         }
         for (TreeNode node = mDropTarget; node != null; node = node.Parent)
         {
            if (node == dragged)
            {
               return DragDropEffects.None;
            }
         }
         return DragDropEffects.Move;
      }

      protected override void OnItemDrag(ItemDragEventArgs e)
      {
         m_dragNode = e.Item;
         base.OnItemDrag(e);
      }

      protected override void OnDragOver(DragEventArgs drgevent)
      {
         TreeNode target = GetNodeAt(PointToClient(new Point(drgevent.X, drgevent.Y)));
         if (target != mDropTarget)
         {
            mDropTarget = target;
            Invalidate();
         }
         drgevent.Effect = mDropTarget != null ? ValidDragDrop() & drgevent.AllowedEffect : DragDropEffects.None;
         base.OnDragOver(drgevent);
      }

      protected override void OnDragLeave(EventArgs e)
      {
         mDropTarget = null;
         Invalidate();
         base.OnDragLeave(e);
      }

      protected override void OnDragDrop(DragEventArgs drgevent)
      {
         base.OnDragDrop(drgevent);
         mDropTarget = null;
         m_dragNode = null;
         Invalidate();
      }

      #endregion

      protected override void Dispose(bool disposing)
      {
         if (disposing && mVisibleNodesTimer != null)
         {
            mVisibleNodesTimer.Dispose();
            mVisibleNodesTimer = null;
         }
         base.Dispose(disposing);
      }
   }
}
