/*
 * Shows a folder hierarchy in a FolderTree and fills it lazily: population builds the root and its
 * direct subfolders, and a folder's subfolders are fetched when its node is selected.
 * mFolderNodeMap maps each folder item to one tree node. FindOrCreateNode, RepopulateFolder and
 * PopulateTreeViewSubfolders all consult that map, so they reuse nodes instead of duplicating
 * them. RootFolder must be set before PopulateRootFolder runs. Selection changes raise
 * FolderChanged with the folder item as sender, and the Delete key raises KeyDelete.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VpxClientCommon.Localization;
using VpxClientCommon.Util;

namespace VpxClientCommon.DatastoreBrowserClient
{
	internal class FolderView : UserControl
	{
		#region Properties

		private VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem mRootFolder;
		/// <summary>
		/// Setting this does not touch the tree; the new root is shown only once PopulateRootFolder
		/// runs.
		/// </summary>
		public VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem RootFolder
		{
			get
			{
				return mRootFolder;
			}
			set
			{
				mRootFolder = value;
			}
		}

		#endregion

		#region Public Events

        private EventHandler FolderChangedDel;
        public event EventHandler FolderChanged
		{
			add
			{
                FolderChangedDel += value;
			}
			remove
			{
                FolderChangedDel -= value;
			}
		}

        private EventHandler KeyDeleteDel;
        public event EventHandler KeyDelete
		{
			add
			{
                KeyDeleteDel += value;
			}
			remove
			{
                KeyDeleteDel -= value;
			}
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Only CreateTreeViewNode adds entries, and it never replaces one, so a folder keeps its
		/// first node until the entry is removed.
		/// </summary>
		private Hashtable mFolderNodeMap = new Hashtable();
		private FolderTree mTreeView;

		// Data members for making sure we get selection changes properly.
		private bool mFirstAfterSelectEvent = true;

		private System.ComponentModel.Container components = null;

		#endregion

		#region Constructors

		public FolderView()
		{
			InitializeComponent();
		}

		#endregion

		#region Public Methods

		public void PopulateRootFolder(bool async)
		{
			if (async)
			{
				// Queues the population on the control's message loop, so the tree is filled after
				// the current message finishes; BeginInvoke needs the handle to exist.
				BeginInvoke(new EventHandler(PopulateRootFolder), new Object[] { this, EventArgs.Empty });
			}
			else
			{
				PopulateTreeView();
			}
		}
		/// <summary>
		/// Has the EventHandler signature so that BeginInvoke can queue it.
		/// </summary>
		private void PopulateRootFolder(Object source, EventArgs e)
		{
			PopulateTreeView();
		}

		public void SetContextMenu(ContextMenuStrip menu)
		{
			mTreeView.ContextMenuStrip = menu;
		}

		public VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem GetSelectedFolder()
		{
			return mTreeView_GetSelectedFolder();
		}

		private TreeNode GetNodeFromFolderMap(VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folder)
		{
			if (mFolderNodeMap.ContainsKey(folder))
			{
				TreeNode node = mFolderNodeMap[folder] as TreeNode;
				return node;
			}
			return null;
		}

		private void RemoveNodeFromFolderMap(VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folder)
		{
			if (mFolderNodeMap.ContainsKey(folder))
			{
				mFolderNodeMap.Remove(folder);
			}
		}

		/// <summary>
		/// Walks up from dir through GetParentFolder, pushing each unmapped folder, until it
		/// reaches a mapped ancestor. It then pops the stack, creating and attaching one node per
		/// folder. Example: with root R mapped and R/a/b unmapped, b then a are pushed and R is
		/// found. Popping adds a under R and b under a, and b's node is returned. If no ancestor is
		/// mapped, the result is null.
		/// </summary>
		private TreeNode FindOrCreateNode(VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem dir)
		{
			Stack nodeStack = new Stack();
			TreeNode node = null;
			VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem parent = dir;

			// Search the parent of the item until we find an existing node
			while (node == null && parent != null)
			{
				// Check our node cache
				node = GetNodeFromFolderMap(parent);
				if (node == null)
				{
					// Record our search for popping open folders later.
					nodeStack.Push(parent);
                                        VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem oldParent = parent;
                                        parent = parent.GetParentFolder();
                                        // no new parent, move onto next node.  We haven't done anything yet
                                        if (ReferenceEquals(oldParent, parent))
                                           break;
				}
			}
			// Now expand if we found a node
			if (node != null)
			{
				// Ends once dir's own node exists; the first folder popped becomes a child of the
				// mapped ancestor.
				while (parent != dir && nodeStack.Count > 0)
				{
					parent = nodeStack.Pop() as VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem;
					TreeNode childNode = CreateTreeViewNode(parent);
					node.Nodes.Add(childNode);
					node = childNode;
				}
			}

			return node;
		}


		/// <summary>
		/// A non-null folder gets any missing nodes on its path built and is then selected, which
		/// raises FolderChanged through AfterSelect when the selection changes. If no ancestor is
		/// in the tree, the selection becomes null. Passing null clears the selection and raises
		/// FolderChanged directly with a null sender.
		/// </summary>
		public void SetSelectedFolder(VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folder)
		{
			if (folder != null)
			{
				TreeNode node = FindOrCreateNode(folder);
				mTreeView.SelectedNode = node;
			}
			else // no selected folder
			{
				mTreeView.SelectedNode = null;
				FireFolderChanged(null);
			}
		}

		#endregion

		#region Private Methods

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

		}

		private void PopulateTreeView()
		{
			// The subfolders are fetched before the tree is touched. The fetch pumps messages, so
			// another population can run meanwhile: for the same root it must not be undone here, and
			// for a newer root it shows the tree.
			VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem root = mRootFolder;
			ICollection subfolders = root != null ? root.GetSubfolders() : null;
			if (root != mRootFolder)
				return;

			// Reset all sub-objects
			mTreeView.Nodes.Clear();
			// The map is cleared together with the nodes, so no entry keeps pointing at a removed
			// node.
			mFolderNodeMap.Clear();

			// With a null root, the tree is left empty.
			if (mRootFolder != null)
			{
				TreeNode rootNode = CreateTreeViewNode(mRootFolder);
				mTreeView.Nodes.Add(rootNode);
				// Populate Child Nodes
				TreeNodeCollection topNodes = rootNode.Nodes;
				// Only IFolderInfoItem entries become nodes; any other objects are skipped.
				foreach (Object obj in subfolders)
				{
					VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folder = obj as VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem;
					if (folder != null)
					{
						TreeNode folderNode = CreateTreeViewNode(folder);
						topNodes.Add(folderNode);
					}
				}
				// Select top node
				rootNode.Expand();
				// This selection raises AfterSelect, whose handler fetches the root's subfolders
				// again. Those already mapped and attached are not added twice.
				mTreeView.SelectedNode = rootNode;
				mTreeView.Select();
				mTreeView.Focus();
			}
		}

		// Given a FolderInfoItem, find its node and repopulate the folder.
		public void RepopulateFolder(VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folder)
		{
			if (folder != null)
			{
				TreeNode node = GetNodeFromFolderMap(folder);
				if (node != null)
				{
					// Unmapping the children and their descendants first makes
					// PopulateTreeViewSubfolders build fresh nodes instead of re-adding the ones
					// being cleared.
					RemoveSubtreeFromFolderMap(node);
					node.Nodes.Clear();
					PopulateTreeViewSubfolders(node);
					node.Expand();
				}
			}
		}

		/// <summary>
		/// Recurses depth first and unmaps every descendant but not node itself, so node stays
		/// mapped while its children are rebuilt.
		/// </summary>
		private void RemoveSubtreeFromFolderMap(TreeNode node)
		{
			foreach (TreeNode child in node.Nodes)
			{
				VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folderInfo = mTreeView_GetFolderInfoFromNode(child);
				if (folderInfo != null)
				{
					RemoveNodeFromFolderMap(folderInfo);
				}
				RemoveSubtreeFromFolderMap(child);
			}
		}

		/// <summary>
		/// Adds a node for each subfolder that is not yet a child: an unmapped folder gets a new
		/// node, and a mapped node is attached if it is missing. Existing children are never
		/// removed, which is why RepopulateFolder clears them first.
		/// </summary>
		private void PopulateTreeViewSubfolders(TreeNode node)
		{
			VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem itemInfo = mTreeView_GetFolderInfoFromNode(node);
			foreach (Object obj in itemInfo.GetSubfolders())
			{
				if (obj is VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem)
				{
					VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folder = obj as VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem;
					TreeNode childNode = GetNodeFromFolderMap(folder);
					if (childNode == null)
					{
						childNode = CreateTreeViewNode(folder);
						node.Nodes.Add(childNode);
					}
					else if (!node.Nodes.Contains(childNode))
					{
						node.Nodes.Add(childNode);
					}
				}
			}
		}

        /// <summary>
        /// Tagging the node with the item lets mTreeView_GetFolderInfoFromNode map it back. For an
        /// already mapped folder, the returned node is not the one the map holds.
        /// </summary>
        private TreeNode CreateTreeViewNode(VpxClientCommon.DatastoreBrowserClient.Private.IStorageItemInfo folder)
		{
			TreeNode node = new TreeNode();
			node.Text = folder.DisplayName;
			node.Tag = folder;
			if (!mFolderNodeMap.ContainsKey(folder))
			{
				mFolderNodeMap.Add(folder, node);
				VpxDebug.Assert(mFolderNodeMap.ContainsKey(folder));
			}
			return node;
		}

		/// <summary>
		/// Returns null when nothing is selected.
		/// </summary>
		private VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem mTreeView_GetSelectedFolder()
		{
			// Selected node will be null if there's no root node.
			TreeNode selectedNode = mTreeView.SelectedNode;
			return mTreeView_GetFolderInfoFromNode(selectedNode);
		}

		/// <summary>
		/// Returns null for a null node or for a tag that is not a folder item.
		/// </summary>
		private VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem mTreeView_GetFolderInfoFromNode(TreeNode node)
		{
			if (node != null && node.Tag is VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem)
			{
				return node.Tag as VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem;
			}
			return null;
		}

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

		~FolderView()
		{

		}

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FolderView));
			this.mTreeView = new VpxClientCommon.DatastoreBrowserClient.FolderTree();
			this.SuspendLayout();
			// 
			// mTreeView
			// 
            this.mTreeView.AccessibleDescription = resources.GetString("mTreeView.AccessibleDescription");
            this.mTreeView.AccessibleName = resources.GetString("mTreeView.AccessibleName");
            this.mTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mTreeView.Anchor")));
            this.mTreeView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mTreeView.BackgroundImage")));
            this.mTreeView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mTreeView.Dock")));
            this.mTreeView.Enabled = ((bool)(resources.GetObject("mTreeView.Enabled")));
            this.mTreeView.Font = ((System.Drawing.Font)(resources.GetObject("mTreeView.Font")));
            this.mTreeView.FullRowSelect = true;
            this.mTreeView.HideSelection = false;
            this.mTreeView.ImageIndex = ((int)(resources.GetObject("mTreeView.ImageIndex")));
            this.mTreeView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mTreeView.ImeMode")));
            this.mTreeView.Indent = ((int)(resources.GetObject("mTreeView.Indent")));
            this.mTreeView.ItemHeight = ((int)(resources.GetObject("mTreeView.ItemHeight")));
            this.mTreeView.Location = ((System.Drawing.Point)(resources.GetObject("mTreeView.Location")));
            this.mTreeView.Name = "mTreeView";
            this.mTreeView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mTreeView.RightToLeft")));
            this.mTreeView.SelectedImageIndex = ((int)(resources.GetObject("mTreeView.SelectedImageIndex")));
            this.mTreeView.Size = ((System.Drawing.Size)(resources.GetObject("mTreeView.Size")));
            this.mTreeView.TabIndex = ((int)(resources.GetObject("mTreeView.TabIndex")));
            this.mTreeView.Text = resources.GetString("mTreeView.Text");
            this.mTreeView.Visible = ((bool)(resources.GetObject("mTreeView.Visible")));
            this.mTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mTreeView_AfterSelect);
            this.mTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.mTreeView_NodeMouseClick);
            this.mTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mTreeView_KeyDown);
			// 
			// FolderView
			// 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.mTreeView);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "FolderView";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		// Event called when node selection changes.
		private void mTreeView_AfterSelect(Object sender, TreeViewEventArgs e)
		{
			// Only the first AfterSelect in the control's life is rerouted; every later one is
			// handled directly.
			if (mFirstAfterSelectEvent)
			{
				mFirstAfterSelectEvent = false;
				HackAfterSelectEvent(sender, e);
			}
			else
			{
				HandleAfterSelectEvent(sender, e);
			}
		}

		/// <summary>
		/// FolderChanged is raised before the subfolder fetch, so listeners have already been
		/// notified if the fetch throws. An exception from either step is shown in a dialog and not
		/// rethrown.
		/// </summary>
		private void HandleAfterSelectEvent(Object sender, TreeViewEventArgs e)
		{
			try
			{
				// Get our selected node
				VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folderInfo = mTreeView_GetFolderInfoFromNode(e.Node);
				FireFolderChanged(folderInfo);
				// Load Child Nodes
				PopulateTreeViewSubfolders(e.Node);
			}
			catch (Exception exc)
			{
				Dialogs.ShowException(exc, VpxClientCommonStrings.DatastoreBrowserClient_FolderView_BrowseFolder);
			}
		}

		/// <summary>
		/// The sender is the folder item, which may be null, rather than this control.
		/// </summary>
		private void FireFolderChanged(VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem info)
		{
            if (FolderChangedDel != null)
                FolderChangedDel(info, EventArgs.Empty);
		}

		// HACK:  For some reason, the first fired event returns a null node in E.
		// let's re-call the event handler with the selected node.  The event is repeated
		// so it preserves some logic.
		private void HackAfterSelectEvent(Object sender, TreeViewEventArgs e)
		{
			// Requeues handling until after the current message. It substitutes the tree's current
			// SelectedNode when the event's node is null and keeps the original action.
			BeginInvoke(new TreeViewEventHandler(HandleAfterSelectEvent), new Object[] { sender, new TreeViewEventArgs(e.Node ?? mTreeView.SelectedNode, e.Action) });
		}

		/// <summary>
		/// A click on the already selected node raises FolderChanged for it again. A right click on
		/// any other node makes that node the selection, which goes through AfterSelect.
		/// </summary>
		private void mTreeView_NodeMouseClick(Object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Node.IsSelected)
			{
				// Get our selected node
				VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem folderInfo = mTreeView_GetFolderInfoFromNode(e.Node);
				FireFolderChanged(folderInfo);
			}
			if (e.Button == MouseButtons.Right)
			{
				if (!e.Node.IsSelected)
				{
					mTreeView.SelectedNode = e.Node;
				
				}
			}
		}
			

		private void mTreeView_KeyDown(Object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				FireKeyDelete();
			}
		}

		/// <summary>
		/// Unlike FolderChanged, the sender here is this control. Listener exceptions are shown in
		/// a dialog and not rethrown.
		/// </summary>
		private void FireKeyDelete()
		{
			try
			{
				if (KeyDeleteDel != null)
					KeyDeleteDel(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				Dialogs.ShowException(e);
			}
		}


		#endregion
	}
}
