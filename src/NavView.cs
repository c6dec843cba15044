/*
 * Shows one or more server inventories as a navigation tree. Each inventory's topology nodes
 * become TreeNodes, filtered by the active tree style and its TreeFilters bit set, and cached in
 * mNodeTable keyed by managed object. AddInventory registers an inventory, attaches its listeners
 * and builds the root level. Topology, inventory, service, task-completion and display-spec events
 * then add, remove, reparent or restyle nodes, each inside DoBeginUpdate/DoEndUpdate on mTree.
 * Expanding a node subscribes for its children's data and builds them lazily, with dummy child
 * nodes standing in so the expand glyph shows early. Expanded nodes and the selected node are
 * saved through NavViewSettings per tree style and server uuid, and restored once a topology is
 * fully constructed; a selection that cannot be shown yet waits in mEntityPendingSelection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Vmomi;
using Vmomi.Dvs;
using VmomiSupport;
using VmomiSupport.Inventory;

using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Util;

namespace VpxClientCommon
{
   /// <summary>
   /// A view control whose designer-built panel holds mTree above a row of domain buttons; the
   /// buttons and the TreeStyle property switch between the host, VM/template, datastore, network
   /// and custom layouts.
   /// </summary>
   public class NavView : ViewData, Interfaces.InventoryTreeView, VimNavView
   {
      /// <summary>
      /// Raised through OnDrop with this view, whatever NavTree reports as the dragged item, and
      /// the node it was dropped on; OnDragDrop forwards NavTree's own drop event to it.
      /// </summary>
      public delegate void OnDragDropHandler(NavView navView, object draggedNode, TreeNode droppedNode);
      /// <summary>
      /// Signature of OnRemoveManagedObject, which DoRemove raises just before it removes a virtual
      /// machine, a folder or any other managed entity that passes its checks.
      /// </summary>
      public delegate void RemoveManagedObjectHandler(ManagedObject mo);

      public event RemoveManagedObjectHandler OnRemoveManagedObject;
      public event OnDragDropHandler OnDrop;
      /// <summary>
      /// Raised by OnSelectionChanged unless mSuppressChangeHandler is set, or a compute resource
      /// node is still waiting for its host node to arrive.
      /// </summary>
      public event SelectionChangedEventHandler SelectionChanged;
      /// <summary>
      /// Raised by the TreeStyle setter with null event args, after the header label and the domain
      /// buttons have been updated and before the tree is rebuilt.
      /// </summary>
      public event EventHandler TreeStyleChanged;
      /// <summary>
      /// When false, tree_AfterSelect ignores selection changes entirely, so no notification is
      /// sent and the saved selection is not updated.
      /// </summary>
      private bool mSelectionEventEnabled = true;
      /// <summary>
      /// Three-state guard for label editing. True makes mTree_BeforeLabelEdit cancel one edit and
      /// reset the value to false. DoInventoryChanged sets it to null. mTree_Enter turns null into
      /// false and any set value into true.
      /// </summary>
      private bool? mSuppressLabelEditing = false;
      /// <summary>
      /// Lets DoInventoryTopologyChange restore the saved expansion and selection only once. The
      /// first fully constructed topology clears it, so later topology changes skip the restore.
      /// </summary>
      private bool _restoreSettingsOnTopologyChange = true;

      /// <summary>
      /// Remembered VM visibility per tree style, read and written by ShowType and ShowingType. The
      /// constructor seeds it with true for seven styles; the templates map beside it works the
      /// same way.
      /// </summary>
      private Dictionary<TreeStyles, bool> _showVMsInInventory = new Dictionary<TreeStyles, bool>();
      private Dictionary<TreeStyles, bool> _showTemplatesInInventory = new Dictionary<TreeStyles, bool>();

      /// <summary>
      /// Mirrors whether the VirtualMachine bit is meant to be on. The CanShowVMs setter keeps it
      /// and the filter in step.
      /// </summary>
      private bool mCanShowVMs = true;

      /// <summary>
      /// Each read returns a new, empty dynamic property spec; this view requests no extra context
      /// properties.
      /// </summary>
      public override EvteTo.Vim.Ui.Framework.DynamicPropertySpec VimContextSpec
      {
         get { return new EvteTo.Vim.Ui.Framework.DynamicPropertySpecImpl(); }
      }

      /// <summary>
      /// Switching this adds or removes the VirtualMachine bit in mTreeFilter and then rebuilds the
      /// whole tree. A value equal to the current one returns early, so no rebuild happens.
      /// </summary>
      public bool CanShowVMs
      {
         get { return mCanShowVMs; }
         set
         {
            if (mCanShowVMs == value)
               return;
            mCanShowVMs = value;
            if (mCanShowVMs)
               mTreeFilter |= TreeFilters.VirtualMachine;
            else
               mTreeFilter &= ~TreeFilters.VirtualMachine;

            // A selected VM would disappear in the rebuild, so its tree parent's entity is
            // selected first, and the selection lands on the containing node instead of being
            // lost.
            if (SelectedObject is VirtualMachine)
            {
               TreeNode parentNode = SelectedNode.Parent;
               SelectedObject = ((NodeInfo)(parentNode.Tag)).Node.Entity;
            }
            RefreshTree();
         }
      }
      public bool AutoExpandAll
      {
         get { return mAutoExpandAll; }
         set { mAutoExpandAll = value; }
      }
      /// <summary>
      /// Bit set of TreeFilters that decides which entity types appear. It comes from ToTreeFilter
      /// or from saved settings when the style changes, and ShowType, CanShowVMs, TreeFilter and
      /// DoBuildInventoryTree adjust it.
      /// </summary>
      TreeFilters mTreeFilter;

      /// <summary>
      /// Persisted view state: the tree style, a filter per style, the guids of expanded nodes and
      /// the guid of the selected node. It is created in the constructor before TreeStyle is first
      /// assigned.
      /// </summary>
      private NavViewSettings mSettings = null;
      private IContainer components;

      /// <summary>
      /// A value with AutoRefreshOnTaskCompletion subscribes OnAnyTaskCompletion to the static
      /// TaskMonitor event; a value without the flag unsubscribes. The early return on an unchanged
      /// value stops the same handler from being added twice.
      /// </summary>
      public Options Behavior
      {
         get { return _behavior; }
         set
         {
            if (_behavior == value)
               return;

            _behavior = value;

            if ((_behavior & Options.AutoRefreshOnTaskCompletion) == 0)
               TaskMonitor.OnAnyTaskCompletion -= OnAnyTaskCompletion;
            else
               TaskMonitor.OnAnyTaskCompletion += OnAnyTaskCompletion;
         }
      }

      /// <summary>
      /// Combines the TagsBased, FtBased and MultiVcRelated display spec publishers.
      /// SetUpCustomDisplaySpecs creates it and Dispose disposes it. While it is null,
      /// PreferencesAllowShowing shows every node and ApplyCustomDisplaySpec changes nothing.
      /// </summary>
      JointCustomDisplaySpecPublisher _jointCustomDisplaySpecPublisher;
      public JointCustomDisplaySpecPublisher JointCustomDisplaySpecPublisher
      {
         get
         {
            return _jointCustomDisplaySpecPublisher;
         }
      }

      /// <summary>
      /// Task-completion callback; the begin/end update pair stops the tree from redrawing while
      /// nodes change, and the finally block ends the update even when the handler throws.
      /// </summary>
      private void OnAnyTaskCompletion(TaskMonitor tm)
      {
         try
         {
            mTree.DoBeginUpdate();
            DoAnyTaskCompletion(tm);
         }
         finally
         {
            mTree.DoEndUpdate();
         }
      }

      /// <summary>
      /// Acts only on tasks that modify the inventory and succeeded. It finds the entity the task
      /// returned, loads that entity's ancestors, and expands the entity's view parent, so the new
      /// child appears even when no topology notification arrives.
      /// </summary>
      private void DoAnyTaskCompletion(TaskMonitor tm)
      {
         TaskInfo tki = tm.TaskInfo;
         bool taskModifiesInventory = Util.InventoryCommon.IsInventoryModifyingTask(tki);
         if (!taskModifiesInventory)
            return;

         // Task has finished successfully
         if (tki.State_ == TaskInfo.State.success)
         {
            // if the task returns a managed entity check if it should be part of the navView
            // and ensure it is available.
            ManagedObject entity = null;
            // For an array result only the first element is used. Any other result leaves entity
            // null, and EntityTypePotentiallyBelongsInView returns false for null, which ends the
            // method at the next check.
            if (tki.Result is ManagedObject)
               entity = (ManagedObject)tki.Result;
            else if (tki.Result is ManagedObjectArray)
               entity = ((ManagedObjectArray)tki.Result)[0];

            if (!EntityTypePotentiallyBelongsInView(entity, mTreeFilter))
               return;

            if (entity is ManagedEntity)
            {
               // NonAsynchronous loading finishes before the topology lookup below, so GetNode can
               // find the entity and its parents.
               EnsureAncestrallyAvailable(entity, InvocationType.NonAsynchronous);

               InventoryData invtInventory = entity.Service.Inventory;
               TopologyNode node = invtInventory.Topology.GetNode(entity as ManagedEntity);

               // Returns null when the node is absent from the topology or its type is outside the
               // current view; in that case nothing is expanded.
               TopologyNode parentNode = ParentNodeBasedOnViewType(node);
               if (parentNode != null)
               {
                  // make sure the parent is expanded & updated with all child objects
                  // because we cannot always assume that the topology listeners are 
                  // going to be notified (when the entity is changed via vpxa extension)
                  ExpandNodeIfRepresented(parentNode.Entity);
               }
            }
         }
      }

      /// <summary>
      /// If the inventory entity is part of the currently selected 
      /// inventory tree structure, expand the corresponding tree node.
      /// This would result into forcing the child nodes too recursively.
      /// </summary>
      /// <param name="entity">Managed Object to be expanded</param>
      public void ExpandNodeIfRepresented(ManagedObject entity)
      {
         // Null input is ignored. Otherwise the entity is mapped to its data node, moved up to a
         // non-masked ancestor where needed, given a tree node if its view parent already has one,
         // and then subscribed and expanded.
         if (entity == null)
            return;

         /*
          * If the topology doesn't have the node corresponding to the entity, then it may mean 
          * that the node was not received at all OR it was pruned off due to custom display spec.
          * In case of former, its the responsibility of the callee to get topology constructed entirely, 
          * but in case of the latter, we should bail out.
          */
         InventoryData inventory = entity.Service.Inventory;
         Topology topology = inventory.Topology;
         TopologyNode node = topology.GetNode(entity as ManagedEntity);
         // Bails out only when the topology is fully constructed and still lacks the node, which
         // means it was pruned. While the topology is still being built, a missing node is not
         // treated as final.
         if (node == null && NavViewUtils.IsTopologyConstructed(topology))
            return;

         TopologyNode dataNode = NavViewUtils.ToDataNode(entity);

         if (dataNode == null || !BelongsInView(dataNode))
            return;

         // Make sure the data node is the non-masked node in case of vm & templates
         TopologyNode nonMaskedAncestorNode = NavViewUtils.NonMaskedAncestorIfMaskedNode(dataNode);
         // Masked nodes (VMs and templates) are shown through their non-masked ancestor, so that
         // ancestor is the node expanded.
         if (nonMaskedAncestorNode != null)
         {
            dataNode = nonMaskedAncestorNode;
         }   

         // Ensure tree node is constructed...
         TreeNode treeNode = GetNode(dataNode);
         // With no tree node yet, only this one node is built and attached under its view parent's
         // existing tree node. If the parent has no tree node either, nothing is built and nothing
         // is expanded.
         if (treeNode == null)
         {
            TopologyNode ancestorDataNode = ParentNodeBasedOnViewType(dataNode);
            TreeNode ancestorTreeNode = GetNode(ancestorDataNode);
            if (ancestorTreeNode != null)
            {
               treeNode = BuildNode(dataNode);
               AddToParent(treeNode, ancestorTreeNode, false);
            }
         }

         if (treeNode != null)
         {
            // Children are subscribed or built before Expand, so the expansion shows real children
            // and not just the dummy. Expand also raises BeforeExpand, which runs
            // SetChildrenSubscription for the node a second time.
            SetChildrenSubscription(dataNode, true);

            // expand tree node
            if (!treeNode.IsExpanded)
               treeNode.Expand();
         }
      }

      /// <summary>
      /// Ensures all descendent tree nodes that are expanded have their subscriptions
      /// set.
      /// </summary>
      /// <param name="treeNode">Ancestor tree node.</param>
      private void SetSubscriptionForExpandedDescendents(TreeNode treeNode)
      {
         // Walks the children from the last index to the first. Each expanded child that has
         // children gets its subscription and is then descended into, so collapsed branches are
         // skipped along with everything under them.
         for (int i = treeNode.Nodes.Count - 1; i >= 0; i--)
         {
            TreeNode childNode = treeNode.Nodes[i];
            if (childNode.IsExpanded && childNode.Nodes.Count > 0)
            {
               SetChildrenSubscription(GetNode(childNode), true);
               SetSubscriptionForExpandedDescendents(childNode);
            }
         }
      }

      /// <summary>
      /// When true, and the topology is fully constructed, SetChildrenSubscription builds children
      /// straight from the topology. The VimContext setter turns it off when the service's user
      /// options specify fetchAll.
      /// </summary>
      private bool _useTopolgyForTreeConstruction = true;
      /// <summary>
      /// When true (the default), data subscriptions follow the vertically visible nodes reported
      /// by an ActiveNodesManager instead of each expansion. It is readonly, so only a constructor
      /// can choose it.
      /// </summary>
      private readonly bool mSubscribeForActiveNodesOnly = true;

      /// <summary>
      /// Runs the full parameterless constructor first, then overrides the readonly subscription
      /// mode; the constructor is the only place a readonly field can be assigned.
      /// </summary>
      public NavView(bool subscribeForActiveNodesOnly)
         : this()
      {
         mSubscribeForActiveNodesOnly = subscribeForActiveNodesOnly;
      }

      /// <summary>
      /// Subscribes for the nodes that have just become visible, then drops the child data
      /// subscriptions of parents that are no longer active.
      /// </summary>
      private void OnActiveNodesChanged(object sender, ActiveNodesChangedEventArgs e)
      {
         SubscribeForVisibleNodes(e.VerticallyVisibleNodes);

         NavViewUtils.SetChildrenDataSubscription(e.DeactivatedParents, mTreeFilter, this, false);
      }

      public NavView()
      {
         // The per-style visibility maps are filled before anything can call ShowingType, which
         // indexes them by mTreeStyle.
         ShowVMsAndTemplatesInAllViews();

         // Creates mTree, the image list and the domain buttons; the tooltips and event hookups
         // below need them to exist.
         InitializeComponent();

         mSettings = new NavViewSettings();

         mButtonVirtual.Tooltip = VpxClientCommonStrings.vpxClient_NavView_VMandTemplate;
         mButtonPhysical.Tooltip = VpxClientCommonStrings.vpxClient_NavView_HostandCluster;
         mButtonCustomDownArrow.Tooltip = VpxClientCommonStrings.vpxClient_NavView_CustomView;

         // The node table and the set of auto-expanded inventories must exist before any build,
         // lookup or removal runs.
         mNodeTable = new Map<ManagedObject, TreeNode>();
         mExpandedInventories = new Set<InventoryData>();

         // Gives mTreeFilter a value for the field's default style, so it is valid even if the
         // TreeStyle assignment below returns early because the style is unchanged.
         this.mTreeFilter = ToTreeFilter(this.mTreeStyle);

         mTree.KeyDown += new KeyEventHandler(mTree_KeyDown);
         mTree.BeforeCollapse += new TreeViewCancelEventHandler(mTree_BeforeExpandCollapse);
         mTree.BeforeExpand += new TreeViewCancelEventHandler(mTree_BeforeExpandCollapse);         
         mTree.AfterExpand += new TreeViewEventHandler(mTree_AfterExpandCollapse);
         mTree.AfterCollapse += new TreeViewEventHandler(mTree_AfterExpandCollapse);
         mTree.AfterSelect += new TreeViewEventHandler(tree_AfterSelect);
         mTree.BeforeSelect += new TreeViewCancelEventHandler(mTree_BeforeSelect);
         mTree.AfterLabelEdit += new NodeLabelEditEventHandler(tree_AfterLabelEdit);
         mTree.BeforeLabelEdit += new NodeLabelEditEventHandler(mTree_BeforeLabelEdit);
         mTree.Enter += new EventHandler(mTree_Enter);
         mTree.OnDrop += new NavTree.OnDragDropHandler(OnDragDrop);

         mButtonPhysical.Click += new EventHandler(OnDomainButtonClick);
         mButtonVirtual.Click += new EventHandler(OnDomainButtonClick);
         mButtonCustom.Click += new EventHandler(OnDomainButtonClick);
         mButtonCustomDownArrow.Click += new EventHandler(OnDomainButtonClick);
         
         NavViewUtils.ManagedByIconsChangeListeners += OnManagedByIconsChanged;
         NavViewUtils.GetImageList(mImageListIcons);

         // Delays a pending inline edit by 300 ms. EditNodeIfPending starts the timer and
         // OnEditTimer stops it before calling BeginEdit.
         m_editTimer = new System.Windows.Forms.Timer();
         m_editTimer.Interval = 300;
         m_editTimer.Tick += new EventHandler(OnEditTimer);
         m_editTimer.Stop();

         // While no inventory is registered, the TreeStyle setter updates the header, buttons and
         // filter but does not rebuild the tree.
         TreeStyle = TreeStyles.Hosts;
         mTree.NavView = this;
         mTree.TreeViewNodeSorter = new NodeSorter();
         
         // One-shot fallback enabled by InitTree. One second later it selects the first root node
         // if nothing is selected yet, then discards itself.
         mWaitForSelectionTimer = new System.Windows.Forms.Timer();
         mWaitForSelectionTimer.Interval = 1000;
         mWaitForSelectionTimer.Tick += OnSelectionTimerTick;
         mWaitForSelectionTimer.Enabled = false;
         // Listens for a newly requested pending expand object so a node already in the tree can
         // be expanded at once.
         Util.InventoryCommon.PendingExpandObjectChanged += OnPendingExpandObjectChanged;
      }

      private void OnSelectionTimerTick(object sender, EventArgs e)
      {
         // Selects the first root only when the tree has nodes and no node is selected yet.
         if (mTree.SelectedNode == null && mTree.Nodes != null && mTree.Nodes.Count > 0)
         {
            mTree.SelectedNode = mTree.Nodes[0];
         }
         // Nulling the timer makes this fallback a one-time action, because InitTree only
         // re-enables a timer that still exists.
         if (mWaitForSelectionTimer != null)
         {
            mWaitForSelectionTimer.Enabled = false;
            mWaitForSelectionTimer = null;
         }
      }

      public override void OnFirstVimContext()
      {
         // The publishers must exist before any inventory is added, so that each added service is
         // also registered with them.
         SetUpCustomDisplaySpecs();
         if ((_behavior & Options.SupportMultipleServices) != 0)
         {
            // In multi-service mode, the ActiveNodesManager is held back until
            // OnServicesAddedOrRemoved has added every service in the group.
            mAllServicesAdded = false;

            MultiServiceGroup multiServiceGroup = ServiceManager.MultiServiceGroupFor(mVimContext.Service);
            multiServiceGroup.ServiceAddRemoveListeners += OnServicesAddedOrRemoved;
         }
         base.OnFirstVimContext();
      }
      /// <summary>
      /// Creates the joint publisher on first use and wires its change callback. It adds the tag,
      /// Ft and multi-server publishers, then registers the services of inventories that were added
      /// before this call.
      /// </summary>
      private void SetUpCustomDisplaySpecs()
      {
         if (_jointCustomDisplaySpecPublisher == null)
         {
            _jointCustomDisplaySpecPublisher = new JointCustomDisplaySpecPublisherImpl();
            _jointCustomDisplaySpecPublisher.Listeners += OnCustomDisplaySpecsChanged;
         }
         _jointCustomDisplaySpecPublisher.Add(new TagsBasedCustomDisplaySpecPublisher());
         _jointCustomDisplaySpecPublisher.Add(new FtBasedCustomDisplaySpecPublisher());

         _jointCustomDisplaySpecPublisher.Add(new MultiVcRelatedCustomDisplaySpecPublisher());

         if (_inventoriesInfo != null)
         {
            foreach (InventoryData inventoryData in _inventoriesInfo.Keys)
            {
               _jointCustomDisplaySpecPublisher.AddService(inventoryData.Service);
            }
         }
      }

      /// <summary>
      /// True by default. OnFirstVimContext sets it false in multi-service mode until the group
      /// reports its services as added, and SetUpActiveNodesManager waits for it.
      /// </summary>
      private bool mAllServicesAdded = true;
      private void OnServicesAddedOrRemoved(ServiceAddRemoveEventArgs args)
      {
         // Removal events are ignored here. An inventory leaves the view through RemoveInventory,
         // which ServiceDisposeHandler calls when its service is disposing.
         if (!args.AreServicesAdded)
            return;

         foreach (Service service in args.Services)
         {
            AddInventory(service.Inventory);
         }

         mAllServicesAdded = true;
         // Now that all services have been added, the active-nodes manager can start.
         SetUpActiveNodesManager();
      }

      private void SetUpActiveNodesManager()
      {
         // Runs at most once, because of the null check. It needs active-node mode, no manager
         // yet, and all services added. It then turns on visibility updates on mTree and
         // subscribes for whatever is visible now.
         if (mSubscribeForActiveNodesOnly && mActiveNodesManager == null && mAllServicesAdded)
         {
            mTree.EnableVerticallyVisibleUpdates = true;
            mActiveNodesManager = new ActiveNodesManagerImpl(mTree);
            mActiveNodesManager.ActiveNodesChanged += OnActiveNodesChanged;
            SubscribeForVisibleNodes();
         }
      }

      private void SubscribeForVisibleNodes()
      {
         // Passing null for the visible list makes NavViewUtils work out the visible nodes itself;
         // the overload below passes the list from an ActiveNodesChanged event.
         NavViewUtils.SubscribeForVisibleNodes(mTree, mTreeStyle, mTreeFilter, null/*newVisibleNodes*/, mTempExpandedNodes, this);
      }

      private void SubscribeForVisibleNodes(ReadOnlyList<TreeNode> visibleNodes)
      {
         NavViewUtils.SubscribeForVisibleNodes(mTree, mTreeStyle, mTreeFilter, visibleNodes, mTempExpandedNodes, this);
      }

      private void OnServiceEvent(ServiceEventArgs args)
      {
         try
         {
            mTree.DoBeginUpdate();
            DoServiceEvent(args);
         }
         finally
         {
            mTree.DoEndUpdate();
         }
      }

      /// <summary>
      /// Expands the pending object only if it already has a tree node with at least one child, the
      /// dummy included. Otherwise the request stays pending until ExpandNodeIfPending meets that
      /// node in ProcessNode.
      /// </summary>
      private void OnPendingExpandObjectChanged(ManagedObject newPendingExpandObject)
      {
         //Bug 1166703 has ExpandNodeIfRepresented taking too long to construct the entire tree
         //so we shouldn't bother doing further expansion of this node if there's no child.
         TreeNode pendingExpandTreeNode = GetNode(newPendingExpandObject);
         if (pendingExpandTreeNode != null && pendingExpandTreeNode.Nodes.Count > 0) 
         {
            ExpandNodeIfRepresented(newPendingExpandObject);
            // Clearing the shared pending object stops ExpandNodeIfPending from expanding it again
            // later.
            Util.InventoryCommon.PendingExpandObject = null;
         }
      }

      private void DoServiceEvent(ServiceEventArgs args)
      {
         // Events for inventories not shown here are ignored. A disconnect, disconnecting,
         // terminated or logout event marks the inventory dirty. A lost connection or a logout
         // rebuilds it if it is dirty. A connect event only restyles its root node.
         InventoryInfo invtInfo = GetInventoryInfo(args.Service.Inventory);
         if (invtInfo == null)
            return;

         // Mark the inventory dirty for refresh
         if (args.EventType == ServiceEventType.ServiceDisconnected ||
             args.EventType == ServiceEventType.ServiceDisconnecting ||
             args.EventType == ServiceEventType.SessionTerminated ||
             args.EventType == ServiceEventType.SessionLogout )
         {
            // The flag is also read by DoInventoryChanged, which refreshes instead of applying
            // changes, and by RemoveNode(TreeNode), which then leaves the saved expanded state
            // alone.
            invtInfo.NeedsRefresh = true;
         }

         // Refresh the inventory when it is pretty sure the user would see it
         if (args.EventType == ServiceEventType.ServiceConnectionLost ||
             args.EventType == ServiceEventType.SessionLogout)
         {
            if (invtInfo.NeedsRefresh)
            {
               // The flag stays true when the refresh fails. For example, a logout whose root
               // entity cannot be resolved yet is retried on the next inventory change.
               invtInfo.NeedsRefresh = ! TryRefreshInventory(invtInfo.Inventory);
            }
         }

         // When user starts typing username and password the connection to the service is lost first
         // because of this the code was running twice for each login if the below ifs were separated
         if (args.EventType == ServiceEventType.ServiceConnected)
            RefreshInventoryRootNode(invtInfo.Inventory);
      }

      private bool TryRefreshInventory(InventoryData inventory)
      {
         // Looks up the root entity again by guid among the service's managed objects. If it or
         // the inventory root is unavailable, it returns false without touching the tree.
         InventoryInfo invtInfo = GetInventoryInfo(inventory);
         if (invtInfo == null) 
            return false;

         ManagedEntity newRootEntity = inventory.Service.ManagedObjects[invtInfo.RootEntity.Guid] as ManagedEntity;
         if (newRootEntity == null || ! inventory.Contains(newRootEntity) || inventory.Root == null)
            return false;

         bool inventoryInContextDuringRefresh = SelectedObject != null && SelectedObject.Service.Inventory == inventory;
         bool latestSelectedObjectOfInventoryExisting = invtInfo.LatestSelectedNode != null && inventory.Topology.Exists(invtInfo.LatestSelectedNode as ManagedEntity);
         // The saved selection is restored only when the current selection is in this inventory
         // and the node saved before the disconnect still exists in the topology.
         bool selectionAffected = inventoryInContextDuringRefresh && latestSelectedObjectOfInventoryExisting;

         if (invtInfo.RootTreeNode != null)
         {
            // Clearing the selection first means the removal below finds no selected object to
            // move to the root.
            if (selectionAffected)
               mTree.SelectedNode = null;
            RemoveNode(invtInfo.RootTreeNode);
            invtInfo.RootTreeNode = null;
         }

         // The rebuilt tree hangs from the root entity resolved again above, not the object held
         // before.
         invtInfo.RootEntity = newRootEntity;
         // Build the tree
         TreeNode node = BuildInventoryTree(invtInfo.Inventory, newRootEntity);
         // No need for restoring the selection, if the previously selected node doesn't exist.
         if (selectionAffected)
            SelectedObject = invtInfo.LatestSelectedNode;
         // Cleared whether or not it was restored, so a stale selection cannot be applied after a
         // later refresh.
         invtInfo.LatestSelectedNode = null;

         // True only when BuildInventoryTree produced a root tree node.
         return (node != null);
      }

      private void OnCustomDisplaySpecsChanged(ReadOnlyMap<object, CustomDisplaySpec> specs)
      {
         try
         {
            mTree.DoBeginUpdate();
            DoCustomDisplaySpecsChanged(specs);
         }
         finally
         {
            mTree.DoEndUpdate();
         }
      }

      private void DoCustomDisplaySpecsChanged(ReadOnlyMap<object, CustomDisplaySpec> specs)
      {
         // Only specs keyed by a managed object whose ancestors are already loaded are applied;
         // other keys are skipped.
         foreach (object spec in specs.Keys)
         {
            if (spec is ManagedObject)
            {
               ManagedObject mo = (ManagedObject)spec;
               if (IsDataNodeAncestrallyAvailable(mo))
               {
                  InventoryTreeNode invtNode = mo.Service.Inventory.GetNode(mo);
                  // A visible spec adds the node if it is missing (AddNode returns an existing
                  // node unchanged) and applies the new spec. Masked nodes are skipped because
                  // they have no tree node of their own. A hidden spec removes the node.
                  if (PreferencesAllowShowing(invtNode))
                  {
                     if (! NavViewUtils.IsMasked(invtNode))
                     {
                        TopologyNode parentNode = ParentNodeBasedOnViewType(invtNode);
                        AddNode(invtNode, parentNode);
                        // GetNode may return null when the parent is not in the tree;
                        // SetNodeParams then does nothing.
                        SetNodeParams(this.GetNode(invtNode), specs[mo]);
                     }
                  }
                  else
                  {
                     RemoveNode(invtNode);
                  }
               }
            }
         }
      }

      public override bool Serializable
      {
         get { return base.Serializable; }
         set
         {
            // PersistSettings follows every assignment, even when Serializable itself is
            // unchanged.
            mSettings.PersistSettings = value;

            if (Serializable == value)
               return;

            if (value)
            {
               // Settings keys are prefixed with the control's Name, so each named view keeps its
               // own saved state. The saved style is loaded at once, which recomputes the filter
               // and rebuilds through the TreeStyle setter.
               mSettings.KeyPrefix = this.Name + ".";
               TreeStyle = mSettings.TreeStyle;
            }

            base.Serializable = value;
         }
      }

      protected override void GetProp()
      {
      }

      private void ComputeFilterBasedOnTreeStyle()
      {
         // A saved filter that is not None wins. Otherwise the style's default is used; for
         // Networks with nothing saved, for example, that is Datacenter|Folder|Network.
         TreeFilters filterSetting = TreeFilters.None;
         if (mSettings != null)
         {
            filterSetting = mSettings.GetFilterSettingForTreeStyle(mTreeStyle);
         }
         if (filterSetting != TreeFilters.None)
         {
            this.mTreeFilter = filterSetting;
            return;
         }
         this.mTreeFilter = ToTreeFilter(this.mTreeStyle);
      }

      public void SetTreeFilter(TreeFilters filter)
      {
         // Replaces the filter without rebuilding or saving; the caller decides when to refresh.
         mTreeFilter = filter;
      }

      protected override void SaveProp()
      {
         // Stores the current style and its filter, so the next Serializable load restores both.
         mSettings.TreeStyle = mTreeStyle;
         mSettings.SaveFilterSettingForTreeStyle(mTreeFilter, mTreeStyle);
      }

      private bool ShowingVMs()
      {
         // Convert.ToBoolean of the masked enum is true for any non-zero bit.
         return Convert.ToBoolean(mTreeFilter & TreeFilters.VirtualMachine);
      }

      /// <summary>
      /// Flips only the VirtualMachine bit through ModifyTreeFilterStyle. Neither this nor the
      /// template toggle below rebuilds the tree.
      /// </summary>
      private void ToggleShowingVMs()
      {
         if (Convert.ToBoolean(mTreeFilter & TreeFilters.VirtualMachine))
            ModifyTreeFilterStyle(TreeFilters.VirtualMachine, TreeFilters.None);
         else
            ModifyTreeFilterStyle(TreeFilters.None, TreeFilters.VirtualMachine);
      }

      private bool ShowingTemplates()
      {
         return Convert.ToBoolean(mTreeFilter & TreeFilters.Template);
      }
      private void ToggleShowingTemplates()
      {
         if (Convert.ToBoolean(mTreeFilter & TreeFilters.Template))
            ModifyTreeFilterStyle(TreeFilters.Template, TreeFilters.None);
         else
            ModifyTreeFilterStyle(TreeFilters.None, TreeFilters.Template);
      }

      /// <summary>
      /// Checks if the visibility of the VM or Templates is changed and refreshes the tree
      /// </summary>
      /// <param name="type">The type of the object :<see cref="Util.Inventory.Types.VirtualMachine" /></param>
      /// <param name="visibility">visibility of the type</param>
      public void ShowType(Util.Inventory.Types type, bool visibility)
      {
         // While a view change is in progress (mChangeViewSelected, set by
         // ChangeViewSettingsIfNecessaryToShow), every call shows the type, whatever visibility
         // was asked for.
         if (mChangeViewSelected)
         {
            visibility = true;
         }
         if (type == Util.Inventory.Types.VirtualMachine)
         {
            _showVMsInInventory[mTreeStyle] = visibility;
         }
         else
         {
            _showTemplatesInInventory[mTreeStyle] = visibility;
         }

         // The filter before the change is kept so the tree is rebuilt only when the bits really
         // changed.
         TreeFilters prevTreeFilter = mTreeFilter;
         // Maps the type to the filter bit it needs, such as VirtualMachine or Template, for the
         // add or clear below.
         TreeFilters requiredFilter = NavViewUtils.TreeFilterRequiredToShowType(type);

         if (visibility)
         {
            mTreeFilter |= requiredFilter;
         }
         else
         {
            mTreeFilter &= ~requiredFilter;

            // If the object type turned invisible and the corresponding node is the currently
            // selected one, either select its nearest inventory parent, or just select the root
            // in case no ancestor exists.

            ManagedObject selectedEntity = SelectedObject;

            // Climbs from the selected node to the first ancestor whose type passes the new
            // filter. With no current selection nothing is climbed.
            TreeNode selectedNode = SelectedNode;
            while (selectedNode != null && !EntityTypePotentiallyBelongsInView(selectedEntity))
            {
               selectedNode = selectedNode.Parent;
               VpxDebug.Assert(selectedNode != null, "At least one ancestor should be visible!");
               selectedEntity = (selectedNode != null) ? ((NodeInfo)selectedNode.Tag).Node.Entity : null;
            }

            // Selecting the first ancestor that still passes the filter keeps a selection once the
            // rebuild drops the hidden node.
            SelectedObject = selectedEntity;
         }

         if (prevTreeFilter != mTreeFilter)
         {
            RefreshTree();
         }
      }

      public bool ShowingType(Util.Inventory.Types type)
      {
         TreeFilters requiredFilter = NavViewUtils.TreeFilterRequiredToShowType(type);

         // While the flag is set, each query records the type as shown and reports the current
         // filter bit. A VM query clears the flag at once. Template queries count in _index: the
         // first raises it to 1, and the second resets it to 0 and clears the flag.
         if (mChangeViewSelected == true)
         {
            if (type == Util.Inventory.Types.VirtualMachine)
            {
               mChangeViewSelected = false;
               _showVMsInInventory[mTreeStyle] = true;
            }
            else
            {
               _showTemplatesInInventory[mTreeStyle] = true;
               _index++;
               if (_index > 1)
               {
                  _index = 0;
                  mChangeViewSelected = false;
               }
            }
            return Convert.ToBoolean(mTreeFilter & requiredFilter);
         }

         if (type == Util.Inventory.Types.VirtualMachine)
         {
            // Outside a view change, the stored visibility for this style is applied again through
            // ShowType, which rebuilds if the filter changes, and is then returned.
            ShowType(Util.Inventory.Types.VirtualMachine, _showVMsInInventory[mTreeStyle]);
            mChangeViewSelected = false;
            return _showVMsInInventory[mTreeStyle];
         }
         ShowType(Util.Inventory.Types.Template, _showTemplatesInInventory[mTreeStyle]);            
         mChangeViewSelected = false;
         return _showTemplatesInInventory[mTreeStyle];
      }

      // helper func to set show VMs and Templates in all the treestyles
      public void ShowVMsAndTemplatesInAllViews()
      {
         // Dictionary.Add throws on a duplicate key, so this may run only once; the constructor
         // makes that call.
         _showVMsInInventory.Add(TreeStyles.Datastores, true);
         _showVMsInInventory.Add(TreeStyles.DatastoresAndClusters, true);
         _showVMsInInventory.Add(TreeStyles.Networks, true);
         _showVMsInInventory.Add(TreeStyles.NetworksAndClusters, true);
         _showVMsInInventory.Add(TreeStyles.Hosts, true);
         _showVMsInInventory.Add(TreeStyles.VmTemplateFolders, true);
         _showVMsInInventory.Add(TreeStyles.Custom, true);

         _showTemplatesInInventory.Add(TreeStyles.Datastores, true);
         _showTemplatesInInventory.Add(TreeStyles.DatastoresAndClusters, true);
         _showTemplatesInInventory.Add(TreeStyles.Networks, true);
         _showTemplatesInInventory.Add(TreeStyles.NetworksAndClusters, true);
         _showTemplatesInInventory.Add(TreeStyles.Hosts, true);
         _showTemplatesInInventory.Add(TreeStyles.VmTemplateFolders, true);
         _showTemplatesInInventory.Add(TreeStyles.Custom, true);
      }

      private void OnDragDrop(object draggedNode, TreeNode droppedNode)
      {
         // Forwards the drop to subscribers only when at least one is attached.
         if (OnDrop != null)
            OnDrop(this, draggedNode, droppedNode);
      }
      
      /// <summary>
      /// Both accessors return the same mTree, one typed as NavTree and one as the base TreeView.
      /// </summary>
      public NavTree NavTree
      {
         get { return mTree; }
      }

      public TreeView NavTreeEx
      {
         get { return mTree; }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Clear detaches the inventory listeners and drops child subscriptions before the
            // publishers and the other handlers are released.
            Clear();

            if (_jointCustomDisplaySpecPublisher != null)
            {
               _jointCustomDisplaySpecPublisher.Dispose();
               _jointCustomDisplaySpecPublisher = null;
            }

            if (mVimContext != null)
            {
               MultiServiceGroup multiServiceGroup = ServiceManager.MultiServiceGroupFor(mVimContext.Service);
               if (multiServiceGroup != null)
               {
                  // Detaches from the service group and from every participating service's event
                  // stream.
                  multiServiceGroup.ServiceAddRemoveListeners -= OnServicesAddedOrRemoved;
                  // Remove any event listeners left.
                  foreach (Service service in multiServiceGroup.ParticipatingServices)
                  {
                     service.EventListeners -= OnServiceEvent;
                  }
               }
            }

            Util.InventoryCommon.PendingExpandObjectChanged -= OnPendingExpandObjectChanged;

            if (mActiveNodesManager != null)
            {
               mActiveNodesManager.Dispose();
               mActiveNodesManager = null;
            }

            // These static events would otherwise keep a reference to this view after it is
            // disposed.
            NavViewUtils.ManagedByIconsChangeListeners -= OnManagedByIconsChanged;
            TaskMonitor.OnAnyTaskCompletion -= OnAnyTaskCompletion;
         }
         base.Dispose(disposing);
      }
      
      private void KillTimers()
      {
         // Each timer is stopped and dropped only if it is running; a stopped timer keeps its
         // reference.
         if (null != m_editTimer && m_editTimer.Enabled)
         {
            m_editTimer.Stop();
            m_editTimer = null;
         }
         if (mWaitForSelectionTimer != null && mWaitForSelectionTimer.Enabled)
         {
            mWaitForSelectionTimer.Enabled = false;
            mWaitForSelectionTimer = null;
         }
      }

      private void ModifyTreeFilterStyle(TreeFilters styleRemove, TreeFilters styleAdd)
      {
         // & binds tighter than |, so this is (mTreeFilter & ~styleRemove) | styleAdd. For
         // example, Folder|VirtualMachine with VirtualMachine removed and None added gives Folder.
         // No rebuild follows.
         TreeFilters treeFilter = mTreeFilter & ~styleRemove | styleAdd;
         if (mTreeFilter != treeFilter)
         {
            mTreeFilter = treeFilter;
         }
      }

      private ImageList mImageListIcons;
      private bool m_inlineEditFailed;
      private System.Windows.Forms.Timer m_editTimer;

      /// <summary>
      /// Maps each shown entity to its tree node. Masked nodes are never added; BuildNode still
      /// creates their transient tree nodes.
      /// </summary>
      private Map<ManagedObject, TreeNode> mNodeTable;
      /// <summary>
      /// Guids of user-expanded nodes for the current style and server, reloaded from settings by
      /// ReassessUserExpandedNodeState and after each RemoveNode(ManagedObject).
      /// </summary>
      private Set<string> mTempExpandedNodes;

      private Panel panel1;
      public NavTree mTree;

      private ActiveNodesManager mActiveNodesManager;

      private Panel mPanelDomains;
      private EvteTo.CustomControls.LabelEx mLabelHeader;
      private EvteTo.CustomControls.ButtonEx mButtonVirtual;
      private EvteTo.CustomControls.ButtonEx mButtonCustom;
      private EvteTo.CustomControls.ButtonEx mButtonPhysical;
      private EvteTo.CustomControls.ButtonEx mButtonCustomDownArrow;
      private Panel mPanelBorder;

      /// <summary>
      /// While true, OnSelectionChanged raises nothing; it is set around reparenting and
      /// RefreshNode so node moves do not send false selection events.
      /// </summary>
      private bool mSuppressChangeHandler;
      /// <summary>
      /// Entity that the SelectedObject setter could not select yet. DoInventoryChanged selects it
      /// once its ancestors are loaded, and RestorePreviousNodeStates may fill it from settings.
      /// </summary>
      private ManagedObject mEntityPendingSelection;
      /// <summary>
      /// Compute resource whose selection notification was held back until its host node exists;
      /// DoInventoryChanged sends the notification again.
      /// </summary>
      private InventoryTreeNode _node_Pending_SelectionChangeNotification;
      private System.Windows.Forms.Timer mWaitForSelectionTimer;
      private Options _behavior;
      /// <summary>
      /// Set when a selection forces a view change; ShowType and ShowingType read it and eventually
      /// clear it.
      /// </summary>
      private bool mChangeViewSelected;
      /// <summary>
      /// Counts template queries in ShowingType while mChangeViewSelected is set.
      /// </summary>
      private int _index;
      /// <summary>
      /// Ensures the command-line navigation option is acted on at most once per view.
      /// </summary>
      private bool _commandLineNavigated;

      public TreeNode SelectedNode
      {
         get { return mTree.SelectedNode; }
      }
      public ManagedObject SelectedObject
      {
         get
         {
            // The selected node's tag always carries a NodeInfo, so the entity is read straight
            // from it.
            if (mTree.SelectedNode != null)
               return ((NodeInfo)mTree.SelectedNode.Tag).Node.Entity;
            return null;
         }

         set
         {
            // Equality means the same object, so selecting the current entity again does nothing.
            if (SelectedObject == value)
               return;

            // Clearing the selection sends a notification only when something was actually
            // selected.
            if (value == null)
            {
               if (mTree.SelectedNode != null)
               {
                  mTree.SelectedNode = null;
                  OnSelectionChanged();
               }
               return;
            }

            /* Ensure that the data is already updated. */
            EnsureAncestrallyAvailable(value, InvocationType.Synchronous);

            // After the ancestors are loaded, the inventory has a node for the entity. The steps
            // below try, in order: select it directly, switch views, build the missing tree path,
            // and finally select its parent.
            InventoryData inventory = value.Service.Inventory;
            InventoryTreeNode invtNode = inventory.GetNode(value);

            // If node is available select it...
            if (SelectNodeIfAvailable(invtNode))
               return;
           
            // If either node is potentially included within current view,
            // or it can be shown by changing the view, do so...
            if (ChangeViewSettingsIfNecessaryToShow(invtNode))
               return;
            
            // Build tree to make the node available, and select it when it is built...
            BuildTreeToShow(invtNode);

            // Try to select the node again in sync mode (may be it was avaialble already)...
            if (SelectNodeIfAvailable(invtNode))
               return;

            // If all else fails, select the first available inventory parent
            // while a watch for the actual node would do the real select...
            TopologyNode parentNode = ParentNodeBasedOnViewType(invtNode);
            // Fallback: select the nearest view parent that has a tree node, while the pending
            // entity below waits for DoInventoryChanged to select the real target.
            if (parentNode != null)
            {
               TreeNode treeNode = this.GetNode(parentNode);
               if (treeNode != null)
                  mTree.SelectedNode = treeNode;
            }

            mEntityPendingSelection = value;
         }
      }
      

      private bool SelectNodeIfAvailable(InventoryTreeNode invtNode)
      {
         TreeNode treeNode = this.GetNode(invtNode);
         // On success, any pending selection is dropped, because the requested node is now
         // selected.
         if (treeNode != null)
         {
            if (mTree.SelectedNode != treeNode)
               mTree.SelectedNode = treeNode;

            mEntityPendingSelection = null;
            return true;
         }
         return false;
      }

      private bool ChangeViewSettingsIfNecessaryToShow(InventoryTreeNode invtNode)
      {
         ManagedObject entity = invtNode.ManagedObject;
         // Only the host and VM/template styles switch filters; the network and datastore styles
         // switch to Hosts instead. Each branch that acts sets SelectedObject again, which
         // re-enters the setter under the new view, and returns true.
         if (mTreeStyle == TreeStyles.Hosts || mTreeStyle == TreeStyles.VmTemplateFolders)
         {
            mChangeViewSelected = true;
            

            if (entity is VirtualMachine)
            {
               VirtualMachineNode vmNode = invtNode as VirtualMachineNode;
               // A regular VM hidden by the filter: the VM bit is turned back on, the tree is
               // rebuilt and the selection is retried. Setting mCanShowVMs directly skips the
               // property's own rebuild, since RefreshTree follows.
               if (! ShowingVMs() && vmNode.IsTemplate == false)
               {
                  ToggleShowingVMs();
                  mCanShowVMs = true;
                  RefreshTree();
                  this.SelectedObject = entity;
                   return true;
               }
               else if (! ShowingTemplates() && vmNode.IsTemplate == true)
               {
                  // A hidden template: the view switches to VM/template folders, the template bit
                  // is toggled on the filter of that style, and the tree is rebuilt before the
                  // selection is retried.
                  this.TreeStyle = TreeStyles.VmTemplateFolders;
                  ToggleShowingTemplates();
                  RefreshTree();
                  this.SelectedObject = entity;
                  return true;
               }
            }
            else if (entity is HostSystem)
            {
               this.TreeStyle = TreeStyles.Hosts;

               // BuildNode never builds a host whose parent is not a cluster, so such a host's
               // compute resource is selected in its place.
               if (invtNode != null && ! (invtNode.Parent is ClusterComputeResource))
               {
                  this.SelectedObject = entity.Service.Inventory.ComputeResourceFor[entity as HostSystem];
                  return true;
               }
            }
         }
         else if (mTreeStyle == TreeStyles.Networks || mTreeStyle == TreeStyles.Datastores)
         {
            // The network and datastore views cannot show VMs or hosts, so the view switches to
            // Hosts and the selection is retried.
            if (entity is VirtualMachine || entity is HostSystem)
            {
               TreeStyle = TreeStyles.Hosts;
               this.SelectedObject = entity;
               return true;
            }
         }

         return false;
      }

      private void BuildTreeToShow(InventoryTreeNode node)
      {
         // Climbs view parents until one already has a tree node, counting the levels. For
         // example: VM, then a folder with no tree node, then a datacenter with one gives depth 2.
         // BuildTree(datacenter, 2) then builds the folder level and the VM level beneath it.
         TopologyNode parentNode = ParentNodeBasedOnViewType(node);
         int treeDepth = 1;
         while (parentNode != null && ! mNodeTable.ContainsKey(parentNode.Entity))
         {
            parentNode = ParentNodeBasedOnViewType(parentNode);
            treeDepth++;
         }

         // if we were unable to find any parent node (e.g. the node is filtered out
         // because of custom display specs), ignore this call.
         if (parentNode == null)
            return;

         /* Make sure that children of this object are in a correct state. */ 
         BuildTree(parentNode, treeDepth);
      }

      private void EnsureAncestrallyAvailable(ManagedObject entity, InvocationType invocationType)
      {
         // Only managed entities have ancestors to load; other objects are ignored.
         if (!(entity is ManagedEntity))
            return;

         InventoryData inventory = entity.Service.Inventory;
         // The parent path chooses which parent chain the inventory loads; null means its default
         // chain.
         inventory.EnsureAncestrallyAvailable((ManagedEntity)entity, ParentPathIfNonDefault(entity), invocationType);
      }

      private bool IsAncestrallyAvailableInInventoryData(ManagedObject entity)
      {
         // False for anything that is not a managed entity, so callers treat such objects as not
         // loaded.
         if (!(entity is ManagedEntity))
            return false;

         InventoryData inventory = entity.Service.Inventory;
         PropertyPath requiredPath = ParentPathIfNonDefault(entity);
         return inventory.IsAncestrallyAvailable(entity, requiredPath);
      }

      private PropertyPath ParentPathIfNonDefault(ManagedObject entity)
      {
         // VMs follow their resource pool chain when folders are shown without clusters, as in the
         // VM/template filter. In the Hosts filter both bits are set, so the default chain is
         // used.
         if (entity is VirtualMachine
            && Convert.ToBoolean(mTreeFilter & TreeFilters.Folder) && !Convert.ToBoolean(mTreeFilter & TreeFilters.Cluster))
         {
             return MetaTypes.Vmomi.VirtualMachine.PropertyPath.ResourcePool;
         }
         return null;
      }

      private TreeStyles mTreeStyle;
      public TreeStyles TreeStyle
      {
         get { return mTreeStyle; }
         set
         {
            // Before the style changes, the outgoing style's filter is saved, so switching back
            // restores it from settings.
            if (mTreeStyle == value)
               return;

            if (mSettings != null)
            {
               mSettings.SaveFilterSettingForTreeStyle(this.mTreeFilter, this.mTreeStyle);
            }
            mTreeStyle = value;
            // The incoming style's filter comes from settings or from ToTreeFilter.
            ComputeFilterBasedOnTreeStyle();

            switch (mTreeStyle)
            {
               case TreeStyles.Hosts:
                  this.mLabelHeader.Text = VpxClientCommonStrings.vpxClient_NavView_HostClust;
                  break;
               case TreeStyles.VmTemplateFolders:
                  this.mLabelHeader.Text = VpxClientCommonStrings.vpxClient_NavView_VirtMach;
                  break;
               case TreeStyles.Networks:
                  this.mLabelHeader.Text = VpxClientCommonStrings.vpxClient_NavView_Networks;
                  break;
               case TreeStyles.Datastores:
                  this.mLabelHeader.Text = VpxClientCommonStrings.vpxClient_NavView_Datastores;
                  break;
               case TreeStyles.Unnamed:
                  this.mLabelHeader.Text = VpxClientCommonStrings.vpxClient_NavView_Notimp;
                  break;
               // Custom keeps the header text and hides the domain selector. Styles with no case
               // here, such as DatastoresAndClusters, leave the header unchanged.
               case TreeStyles.Custom:
                  this.ShowDomainSelector = false;
                  break;
            }
            RefreshDomainButtons();
            OnTreeStyleChanged();

            // A rebuild happens only once an inventory is registered; before that the new filter
            // simply waits for the first build.
            if (_inventoriesInfo != null)
               RefreshTree();
         }
      }

      internal static TreeFilters ToTreeFilter(TreeStyles treeStyle)
      {
         // Every style starts from Datacenter|Folder. Hosts adds resource pools, hosts, clusters,
         // datastores, networks and VMs. VM/template folders add VMs, templates and virtual apps.
         // Unnamed sets every bit. Any other style, such as Custom, keeps just Datacenter|Folder.
         TreeFilters baseFilter = TreeFilters.Datacenter | TreeFilters.Folder;
         switch (treeStyle)
         {
            case TreeStyles.Hosts:
               baseFilter = baseFilter | TreeFilters.ResourcePool| TreeFilters.Host 
                  | TreeFilters.Cluster | TreeFilters.Datastore | TreeFilters.Network | TreeFilters.VirtualMachine;
               break;

            case TreeStyles.VmTemplateFolders:
               baseFilter = baseFilter | TreeFilters.VirtualMachine | TreeFilters.Template | TreeFilters.VirtualApp;
               break;

            case TreeStyles.Networks:
               baseFilter |= TreeFilters.Network | TreeFilters.Folder;
               break;

            case TreeStyles.Datastores:
               baseFilter |= TreeFilters.Datastore | TreeFilters.Folder;
               break;

            case TreeStyles.Unnamed:
               baseFilter = ~TreeFilters.None;
               break;
         }
         return baseFilter;
      }

      [Browsable(false)]
      public TreeFilters TreeFilter
      {
         // The getter returns the live filter; the setter always switches the view to Custom.
         get { return this.mTreeFilter; }
         set
         {
            // If the style changes, the filter is reset to Datacenter|Folder before value is ORed
            // in: it is stored as Custom's filter, which switching to Custom restores in place of
            // the one saved when Custom was left. If the style is already Custom, the bits add to
            // the existing filter. Nothing here clears bits.
            TreeFilters filter = (this.TreeStyle == TreeStyles.Custom ? this.mTreeFilter : ToTreeFilter(TreeStyles.Custom)) | value;
            mSettings.SaveFilterSettingForTreeStyle(filter, TreeStyles.Custom);
            this.TreeStyle = TreeStyles.Custom;
            this.mTreeFilter = filter;
         }
      }

      private bool mShowDomainSelector;
      public bool ShowDomainSelector
      {
         get { return this.mShowDomainSelector; }
         set
         {
            this.mShowDomainSelector = value;
            if (this.mShowDomainSelector)
            {
               // Collapsing the panel to zero height and disabling it hides the buttons without
               // removing them; 32 restores the visible row.
               this.mPanelDomains.Height = 32;
               this.mPanelDomains.Enabled = true;
            }
            else
            {
               this.mPanelDomains.Height = 0;
               this.mPanelDomains.Enabled = false;
            }
         }
      }

      private bool CanUseTopologyForTreeConstruction(Topology topology)
      {
         // Both the fetchAll user option (through the flag) and full topology construction decide
         // whether children can be built from topology data alone.
         return ( _useTopolgyForTreeConstruction && NavViewUtils.IsTopologyConstructed(topology) );
      }

      /// <summary>
      /// Configures the subscriptions for child data inventory node of this tree node
      /// Children data nodes exclude masked nodes as they are not an independent nodes and are displayed as child
      /// nodes.
      /// </summary>
      /// <param name="node">Inventory node whose children subscription is to be configured.</param>
      /// <param name="expand">False to unsubscribe, or else subscribe.</param>
      private void SetChildrenSubscription(TopologyNode node, bool expand)
      {
         // Only nodes that already have a tree node are handled. The children gathered below
         // include the children of masked nodes, which are shown as this node's children.
         TreeNode treeNode = this.GetNode(node);
         if (treeNode == null)
            return;
      
         InventoryTreeNode[] childrenDataNodes = NavViewUtils.NodesToExpandWhenExpanding(node as InventoryTreeNode, mTreeFilter);

         // On expand, children are built either from the complete topology or, when only data is
         // available, by topping up a partly built node without disturbing its state.
         if (expand)
         {

            // It is possible that we have constructed the inventory using the topology to re-construct the NavView.
            // This is the case when user has logged out of and VC session and has logged back in or
            // the NavView was displayed without subscribing for data (and hence the inventory was constructed using the
            // topology) and now user has navigated to an inventory node.
            if (CanUseTopologyForTreeConstruction(node.Entity.Service.Inventory.Topology))
               BuildTree(node, 1/*depth*/);
            else
               // It is possible that user has expanded a node, navigated elsewhere, come back to 
               // expanded node and found that his previously expanded node seems to be collapsed now.
               // As BuildTreeIfNodeHasChildrenAvailable doesn't disturb the state of the tree node, this
               // is the possible solution to fix the behavior.
               BuildTreeIfNodeHasChildrenAvailable(treeNode, childrenDataNodes);
         }
         // In active-node mode, subscriptions follow visibility through the ActiveNodesManager
         // instead, so per-expansion subscriptions happen only outside that mode.
         if(! mSubscribeForActiveNodesOnly)
            VmomiSupport.Inventory.Utils.SetChildrenDataSubscription(childrenDataNodes, this, expand, InvocationType.Synchronous);
      }



      /// <summary>
      /// Builds the tree for tree node if is missing children to show.
      /// </summary>
      /// <param name="tn">Tree node to be tested for completeness.</param>
      private void BuildTreeIfNodeHasChildrenAvailable(TreeNode tn)
      {
         // Tree nodes that are not bound to a loaded inventory node are left alone.
         TopologyNode node = GetNode(tn);
         if (! (node is InventoryTreeNode))
            return;
         InventoryTreeNode invtNode = (InventoryTreeNode)node;

         InventoryTreeNode[] nodesToExpand = NavViewUtils.NodesToExpandWhenExpanding(invtNode, mTreeFilter);
         BuildTreeIfNodeHasChildrenAvailable(tn, nodesToExpand);
      }

      /// <summary>
      /// Builds the tree for tree node if is missing children to show.
      /// </summary>
      /// <param name="tn">Tree node to be tested for completeness.</param>
      /// <param name="nodesToExpand">Inventory tree nodes to expand as a result of tree node expansion.</param>
      private void BuildTreeIfNodeHasChildrenAvailable(TreeNode tn, InventoryTreeNode[] nodesToExpand)
      {
         // Rebuilds one level when the displayable child count differs from the real children
         // shown. For example, 3 available against 1 real child plus a dummy (counted as 1)
         // triggers a rebuild. With 0 available, the tree node is left as it is.
         int numOfAvailableChildren = NumberOfAvailableDisplayableChildrenOf(nodesToExpand);
         int numOfDisplayedChildren = tn.Nodes.Count;
         if (NavViewUtils.HasDummyChildNode(tn))
            numOfDisplayedChildren --;

         if (numOfAvailableChildren != 0 && numOfAvailableChildren != numOfDisplayedChildren)
         {
            NavViewUtils.RemoveDummyChildNodeIfAny(tn);
            InventoryTreeNode itn = GetNode(tn) as InventoryTreeNode;
            if (itn != null)
               BuildTree(itn, 1/*depth*/);
         }
      }

      /// <summary>
      /// Computes the number of available children count which are supposed to be displayed from
      /// the list of nodes.
      /// </summary>
      /// <param name="nodesToExpand">List of nodes to expand.</param>
      /// <returns>Number of displayable childern.</returns>
      private int NumberOfAvailableDisplayableChildrenOf(InventoryTreeNode[] nodesToExpand)
      {
         // Counts, across every node gathered for expansion, the children that belong in the view
         // and are not masked.
         int numOfAvailableChildren = 0;
         foreach(InventoryTreeNode nodeToExpand in nodesToExpand)
         {
            foreach (InventoryTreeNode childNode in nodeToExpand.childNodes)
            {
               if(BelongsInView(childNode) && ! NavViewUtils.IsMasked(childNode))
                  numOfAvailableChildren ++;
            }
         }
         return numOfAvailableChildren;
      }

      private string UserSelectedNodeSetting
      {
         get
         {
            // Without settings there is no saved selection.
            if (mSettings == null)
               return null;

            // The key joins the style, a fixed tag and the server uuid of the context's root
            // folder, for example "Hosts_SelectedTreeNode" followed by that uuid. The same key is
            // written by UpdateUserSelectedNodeSetting.
            string serverUuid = mVimContext.Service.ServiceInstanceContent.RootFolder.ServerUuid;
            return mSettings[mTreeStyle.ToString() + "_SelectedTreeNode" + serverUuid] as string;
         }
      }

      private void UpdateUserSelectedNodeSetting(TreeNode n)
      {
         if (n == null)
            return;

         // Nodes without NodeInfo, or without an entity behind them, are not recorded.
         NodeInfo info = n.Tag as NodeInfo;
         if (info == null || mSettings == null)
            return;

         TopologyNode node = info.Node;
         if (node == null || node.Entity == null)
            return;

         string serverUuid = mVimContext.Service.ServiceInstanceContent.RootFolder.ServerUuid;
         // Stores the entity's guid, which RestorePreviousNodeStates resolves again through
         // EntityByUuid.
         mSettings[mTreeStyle.ToString() + "_SelectedTreeNode" + serverUuid] = node.Entity.Guid;
      }

      public bool SelectionOnlyMode
      {
         get { return mTree.IsSelectionOnly; }
         // Selection-only mode also blocks rename and remove in the key handler, DoRename,
         // DoRemove and DoBeginEdit.
         set { mTree.IsSelectionOnly = value; }
      }

      #region Designer
      /// <summary>
      /// Designer layout: panel1 holds mTree over mPanelDomains, which holds the border panel, the
      /// header label and the physical, virtual, custom and arrow buttons. Most values come from
      /// the NavView resources, and the constructor replaces the fixed tooltips with localized
      /// strings.
      /// </summary>
      private void InitializeComponent()
      {
          this.components = new System.ComponentModel.Container();
          System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NavView));
          this.mImageListIcons = new System.Windows.Forms.ImageList(this.components);
          this.panel1 = new System.Windows.Forms.Panel();
          this.mTree = new VpxClientCommon.NavTree();
          this.mPanelDomains = new System.Windows.Forms.Panel();
          this.mPanelBorder = new System.Windows.Forms.Panel();
          this.mLabelHeader = new EvteTo.CustomControls.LabelEx();
          this.mButtonVirtual = new EvteTo.CustomControls.ButtonEx();
          this.mButtonCustom = new EvteTo.CustomControls.ButtonEx();
          this.mButtonPhysical = new EvteTo.CustomControls.ButtonEx();
          this.mButtonCustomDownArrow = new EvteTo.CustomControls.ButtonEx();
          this.panel1.SuspendLayout();
          this.mPanelDomains.SuspendLayout();
          this.SuspendLayout();
          // 
          // mImageListIcons
          // 
          this.mImageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
          this.mImageListIcons.ImageSize = ((System.Drawing.Size)(resources.GetObject("mImageListIcons.ImageSize")));
          this.mImageListIcons.TransparentColor = System.Drawing.Color.Aqua;
          // 
          // panel1
          // 
          this.panel1.AccessibleDescription = resources.GetString("panel1.AccessibleDescription");
          this.panel1.AccessibleName = resources.GetString("panel1.AccessibleName");
          this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panel1.Anchor")));
          this.panel1.AutoScroll = ((bool)(resources.GetObject("panel1.AutoScroll")));
          this.panel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMargin")));
          this.panel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMinSize")));
          this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
          this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
          this.panel1.Controls.Add(this.mTree);
          this.panel1.Controls.Add(this.mPanelDomains);
          this.panel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panel1.Dock")));
          this.panel1.Enabled = ((bool)(resources.GetObject("panel1.Enabled")));
          this.panel1.Font = ((System.Drawing.Font)(resources.GetObject("panel1.Font")));
          this.panel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panel1.ImeMode")));
          this.panel1.Location = ((System.Drawing.Point)(resources.GetObject("panel1.Location")));
          this.panel1.Name = "panel1";
          this.panel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panel1.RightToLeft")));
          this.panel1.Size = ((System.Drawing.Size)(resources.GetObject("panel1.Size")));
          this.panel1.TabIndex = ((int)(resources.GetObject("panel1.TabIndex")));
          this.panel1.Text = resources.GetString("panel1.Text");
          this.panel1.Visible = ((bool)(resources.GetObject("panel1.Visible")));
          // 
          // mTree
          // 
          this.mTree.AccessibleDescription = resources.GetString("mTree.AccessibleDescription");
          this.mTree.AccessibleName = resources.GetString("mTree.AccessibleName");
          this.mTree.AllowDrop = true;
          this.mTree.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mTree.Anchor")));
          this.mTree.AntiAliasedText = false;
          this.mTree.BackColor = System.Drawing.Color.White;
          this.mTree.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mTree.BackgroundImage")));
          this.mTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
          this.mTree.DisplayMessage = "";
          this.mTree.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mTree.Dock")));
          this.mTree.Enabled = ((bool)(resources.GetObject("mTree.Enabled")));
          this.mTree.Font = ((System.Drawing.Font)(resources.GetObject("mTree.Font")));
          this.mTree.HideSelection = false;
          this.mTree.ImageIndex = ((int)(resources.GetObject("mTree.ImageIndex")));
          this.mTree.ImageList = this.mImageListIcons;
          this.mTree.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mTree.ImeMode")));
          this.mTree.Indent = ((int)(resources.GetObject("mTree.Indent")));
          this.mTree.ItemHeight = ((int)(resources.GetObject("mTree.ItemHeight")));
          this.mTree.LabelEdit = true;
          this.mTree.Location = ((System.Drawing.Point)(resources.GetObject("mTree.Location")));
          this.mTree.Name = "mTree";
          this.mTree.PropagateUp = true;
          this.mTree.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mTree.RightToLeft")));
          this.mTree.SelectedImageIndex = ((int)(resources.GetObject("mTree.SelectedImageIndex")));
          this.mTree.ShowLines = false;
          this.mTree.ShowNodeToolTips = true;
          this.mTree.Size = ((System.Drawing.Size)(resources.GetObject("mTree.Size")));
          this.mTree.TabIndex = ((int)(resources.GetObject("mTree.TabIndex")));
          this.mTree.Text = resources.GetString("mTree.Text");
          this.mTree.Visible = ((bool)(resources.GetObject("mTree.Visible")));
          // 
          // mPanelDomains
          // 
          this.mPanelDomains.AccessibleDescription = resources.GetString("mPanelDomains.AccessibleDescription");
          this.mPanelDomains.AccessibleName = resources.GetString("mPanelDomains.AccessibleName");
          this.mPanelDomains.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mPanelDomains.Anchor")));
          this.mPanelDomains.AutoScroll = ((bool)(resources.GetObject("mPanelDomains.AutoScroll")));
          this.mPanelDomains.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mPanelDomains.AutoScrollMargin")));
          this.mPanelDomains.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mPanelDomains.AutoScrollMinSize")));
          this.mPanelDomains.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mPanelDomains.BackgroundImage")));
          this.mPanelDomains.Controls.Add(this.mPanelBorder);
          this.mPanelDomains.Controls.Add(this.mLabelHeader);
          this.mPanelDomains.Controls.Add(this.mButtonVirtual);
          this.mPanelDomains.Controls.Add(this.mButtonCustom);
          this.mPanelDomains.Controls.Add(this.mButtonPhysical);
          this.mPanelDomains.Controls.Add(this.mButtonCustomDownArrow);
          this.mPanelDomains.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mPanelDomains.Dock")));
          this.mPanelDomains.Enabled = ((bool)(resources.GetObject("mPanelDomains.Enabled")));
          this.mPanelDomains.Font = ((System.Drawing.Font)(resources.GetObject("mPanelDomains.Font")));
          this.mPanelDomains.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mPanelDomains.ImeMode")));
          this.mPanelDomains.Location = ((System.Drawing.Point)(resources.GetObject("mPanelDomains.Location")));
          this.mPanelDomains.Name = "mPanelDomains";
          this.mPanelDomains.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mPanelDomains.RightToLeft")));
          this.mPanelDomains.Size = ((System.Drawing.Size)(resources.GetObject("mPanelDomains.Size")));
          this.mPanelDomains.TabIndex = ((int)(resources.GetObject("mPanelDomains.TabIndex")));
          this.mPanelDomains.Text = resources.GetString("mPanelDomains.Text");
          this.mPanelDomains.Visible = ((bool)(resources.GetObject("mPanelDomains.Visible")));
          // 
          // mPanelBorder
          // 
          this.mPanelBorder.AccessibleDescription = resources.GetString("mPanelBorder.AccessibleDescription");
          this.mPanelBorder.AccessibleName = resources.GetString("mPanelBorder.AccessibleName");
          this.mPanelBorder.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mPanelBorder.Anchor")));
          this.mPanelBorder.AutoScroll = ((bool)(resources.GetObject("mPanelBorder.AutoScroll")));
          this.mPanelBorder.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mPanelBorder.AutoScrollMargin")));
          this.mPanelBorder.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mPanelBorder.AutoScrollMinSize")));
          this.mPanelBorder.BackColor = System.Drawing.SystemColors.ControlDark;
          this.mPanelBorder.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mPanelBorder.BackgroundImage")));
          this.mPanelBorder.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mPanelBorder.Dock")));
          this.mPanelBorder.Enabled = ((bool)(resources.GetObject("mPanelBorder.Enabled")));
          this.mPanelBorder.Font = ((System.Drawing.Font)(resources.GetObject("mPanelBorder.Font")));
          this.mPanelBorder.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mPanelBorder.ImeMode")));
          this.mPanelBorder.Location = ((System.Drawing.Point)(resources.GetObject("mPanelBorder.Location")));
          this.mPanelBorder.Name = "mPanelBorder";
          this.mPanelBorder.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mPanelBorder.RightToLeft")));
          this.mPanelBorder.Size = ((System.Drawing.Size)(resources.GetObject("mPanelBorder.Size")));
          this.mPanelBorder.TabIndex = ((int)(resources.GetObject("mPanelBorder.TabIndex")));
          this.mPanelBorder.Text = resources.GetString("mPanelBorder.Text");
          this.mPanelBorder.Visible = ((bool)(resources.GetObject("mPanelBorder.Visible")));
          // 
          // mLabelHeader
          // 
          this.mLabelHeader.AccessibleDescription = resources.GetString("mLabelHeader.AccessibleDescription");
          this.mLabelHeader.AccessibleName = resources.GetString("mLabelHeader.AccessibleName");
          this.mLabelHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mLabelHeader.Anchor")));
          this.mLabelHeader.AntiAliasedText = false;
          this.mLabelHeader.AutoSize = ((bool)(resources.GetObject("mLabelHeader.AutoSize")));
          this.mLabelHeader.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mLabelHeader.Dock")));
          this.mLabelHeader.Enabled = ((bool)(resources.GetObject("mLabelHeader.Enabled")));
          this.mLabelHeader.Font = ((System.Drawing.Font)(resources.GetObject("mLabelHeader.Font")));
          this.mLabelHeader.Image = ((System.Drawing.Image)(resources.GetObject("mLabelHeader.Image")));
          this.mLabelHeader.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mLabelHeader.ImageAlign")));
          this.mLabelHeader.ImageIndex = ((int)(resources.GetObject("mLabelHeader.ImageIndex")));
          this.mLabelHeader.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mLabelHeader.ImeMode")));
          this.mLabelHeader.Location = ((System.Drawing.Point)(resources.GetObject("mLabelHeader.Location")));
          this.mLabelHeader.Name = "mLabelHeader";
          this.mLabelHeader.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mLabelHeader.RightToLeft")));
          this.mLabelHeader.Size = ((System.Drawing.Size)(resources.GetObject("mLabelHeader.Size")));
          this.mLabelHeader.TabIndex = ((int)(resources.GetObject("mLabelHeader.TabIndex")));
          this.mLabelHeader.Text = resources.GetString("mLabelHeader.Text");
          this.mLabelHeader.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mLabelHeader.TextAlign")));
          this.mLabelHeader.Visible = ((bool)(resources.GetObject("mLabelHeader.Visible")));
          // 
          // mButtonVirtual
          // 
          this.mButtonVirtual.AcceptButton = false;
          this.mButtonVirtual.AccessibleDescription = resources.GetString("mButtonVirtual.AccessibleDescription");
          this.mButtonVirtual.AccessibleName = resources.GetString("mButtonVirtual.AccessibleName");
          this.mButtonVirtual.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mButtonVirtual.Anchor")));
          this.mButtonVirtual.AntiAliasedText = false;
          this.mButtonVirtual.AutoArrange = false;
          this.mButtonVirtual.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mButtonVirtual.BackgroundImage")));
          this.mButtonVirtual.BackgroundImageEx = ((System.Drawing.Bitmap)(resources.GetObject("mButtonVirtual.BackgroundImageEx")));
          this.mButtonVirtual.BorderColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonVirtual.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.NormalCondensedText;
          this.mButtonVirtual.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mButtonVirtual.Dock")));
          this.mButtonVirtual.DownArrowImage = null;
          this.mButtonVirtual.DownStateColor = System.Drawing.SystemColors.Control;
          this.mButtonVirtual.DXRgn = 0;
          this.mButtonVirtual.Enabled = ((bool)(resources.GetObject("mButtonVirtual.Enabled")));
          this.mButtonVirtual.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mButtonVirtual.FlatStyle")));
          this.mButtonVirtual.Font = ((System.Drawing.Font)(resources.GetObject("mButtonVirtual.Font")));
          this.mButtonVirtual.GapBorder = 4;
          this.mButtonVirtual.GapEx = 0;
          this.mButtonVirtual.GapParent = 0;
          this.mButtonVirtual.GroupID = 1;
          this.mButtonVirtual.HasBorder = true;
          this.mButtonVirtual.HasRaisedBorder = false;
          this.mButtonVirtual.HasSeparator = false;
          this.mButtonVirtual.HasText = false;
          this.mButtonVirtual.ID = "";
          this.mButtonVirtual.Image = ((System.Drawing.Image)(resources.GetObject("mButtonVirtual.Image")));
          this.mButtonVirtual.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonVirtual.ImageAlign")));
          this.mButtonVirtual.ImageCount = 4;
          this.mButtonVirtual.ImageIndex = ((int)(resources.GetObject("mButtonVirtual.ImageIndex")));
          this.mButtonVirtual.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mButtonVirtual.ImeMode")));
          this.mButtonVirtual.Location = ((System.Drawing.Point)(resources.GetObject("mButtonVirtual.Location")));
          this.mButtonVirtual.Name = "mButtonVirtual";
          this.mButtonVirtual.NormalStateColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonVirtual.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.Rect;
          this.mButtonVirtual.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mButtonVirtual.RightToLeft")));
          this.mButtonVirtual.Size = ((System.Drawing.Size)(resources.GetObject("mButtonVirtual.Size")));
          this.mButtonVirtual.State = EvteTo.CustomControls.ButtonState.Normal;
          this.mButtonVirtual.Style = EvteTo.CustomControls.ButtonStyle.RoundRect;
          this.mButtonVirtual.StyleEx = ((long)(0));
          this.mButtonVirtual.TabIndex = ((int)(resources.GetObject("mButtonVirtual.TabIndex")));
          this.mButtonVirtual.TabStyleButton = false;
          this.mButtonVirtual.Text = resources.GetString("mButtonVirtual.Text");
          this.mButtonVirtual.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonVirtual.TextAlign")));
          this.mButtonVirtual.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
          this.mButtonVirtual.TextDownStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonVirtual.TextOverStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonVirtual.Tooltip = "VMs and Templates";
          this.mButtonVirtual.TransparentColor = System.Drawing.Color.Aqua;
          this.mButtonVirtual.UseAlphaOnMouseOver = false;
          this.mButtonVirtual.Visible = ((bool)(resources.GetObject("mButtonVirtual.Visible")));
          // 
          // mButtonCustom
          // 
          this.mButtonCustom.AcceptButton = false;
          this.mButtonCustom.AccessibleDescription = resources.GetString("mButtonCustom.AccessibleDescription");
          this.mButtonCustom.AccessibleName = resources.GetString("mButtonCustom.AccessibleName");
          this.mButtonCustom.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mButtonCustom.Anchor")));
          this.mButtonCustom.AntiAliasedText = false;
          this.mButtonCustom.AutoArrange = false;
          this.mButtonCustom.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mButtonCustom.BackgroundImage")));
          this.mButtonCustom.BackgroundImageEx = ((System.Drawing.Bitmap)(resources.GetObject("mButtonCustom.BackgroundImageEx")));
          this.mButtonCustom.BorderColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonCustom.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.NormalCondensedText;
          this.mButtonCustom.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mButtonCustom.Dock")));
          this.mButtonCustom.DownArrowImage = null;
          this.mButtonCustom.DownStateColor = System.Drawing.SystemColors.Control;
          this.mButtonCustom.DXRgn = 0;
          this.mButtonCustom.Enabled = ((bool)(resources.GetObject("mButtonCustom.Enabled")));
          this.mButtonCustom.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mButtonCustom.FlatStyle")));
          this.mButtonCustom.Font = ((System.Drawing.Font)(resources.GetObject("mButtonCustom.Font")));
          this.mButtonCustom.GapBorder = 4;
          this.mButtonCustom.GapEx = 0;
          this.mButtonCustom.GapParent = 0;
          this.mButtonCustom.GroupID = 1;
          this.mButtonCustom.HasBorder = true;
          this.mButtonCustom.HasRaisedBorder = false;
          this.mButtonCustom.HasSeparator = false;
          this.mButtonCustom.HasText = false;
          this.mButtonCustom.ID = "";
          this.mButtonCustom.Image = ((System.Drawing.Image)(resources.GetObject("mButtonCustom.Image")));
          this.mButtonCustom.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonCustom.ImageAlign")));
          this.mButtonCustom.ImageCount = 4;
          this.mButtonCustom.ImageIndex = ((int)(resources.GetObject("mButtonCustom.ImageIndex")));
          this.mButtonCustom.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mButtonCustom.ImeMode")));
          this.mButtonCustom.Location = ((System.Drawing.Point)(resources.GetObject("mButtonCustom.Location")));
          this.mButtonCustom.Name = "mButtonCustom";
          this.mButtonCustom.NormalStateColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonCustom.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.Rect;
          this.mButtonCustom.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mButtonCustom.RightToLeft")));
          this.mButtonCustom.Size = ((System.Drawing.Size)(resources.GetObject("mButtonCustom.Size")));
          this.mButtonCustom.State = EvteTo.CustomControls.ButtonState.Normal;
          this.mButtonCustom.Style = EvteTo.CustomControls.ButtonStyle.RoundRect;
          this.mButtonCustom.StyleEx = ((long)(0));
          this.mButtonCustom.TabIndex = ((int)(resources.GetObject("mButtonCustom.TabIndex")));
          this.mButtonCustom.TabStyleButton = false;
          this.mButtonCustom.Text = resources.GetString("mButtonCustom.Text");
          this.mButtonCustom.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonCustom.TextAlign")));
          this.mButtonCustom.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
          this.mButtonCustom.TextDownStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonCustom.TextOverStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonCustom.Tooltip = "";
          this.mButtonCustom.TransparentColor = System.Drawing.Color.Empty;
          this.mButtonCustom.UseAlphaOnMouseOver = false;
          this.mButtonCustom.Visible = ((bool)(resources.GetObject("mButtonCustom.Visible")));
          // 
          // mButtonPhysical
          // 
          this.mButtonPhysical.AcceptButton = false;
          this.mButtonPhysical.AccessibleDescription = resources.GetString("mButtonPhysical.AccessibleDescription");
          this.mButtonPhysical.AccessibleName = resources.GetString("mButtonPhysical.AccessibleName");
          this.mButtonPhysical.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mButtonPhysical.Anchor")));
          this.mButtonPhysical.AntiAliasedText = false;
          this.mButtonPhysical.AutoArrange = false;
          this.mButtonPhysical.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mButtonPhysical.BackgroundImage")));
          this.mButtonPhysical.BackgroundImageEx = ((System.Drawing.Bitmap)(resources.GetObject("mButtonPhysical.BackgroundImageEx")));
          this.mButtonPhysical.BorderColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonPhysical.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.NormalCondensedText;
          this.mButtonPhysical.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mButtonPhysical.Dock")));
          this.mButtonPhysical.DownArrowImage = null;
          this.mButtonPhysical.DownStateColor = System.Drawing.SystemColors.Control;
          this.mButtonPhysical.DXRgn = 0;
          this.mButtonPhysical.Enabled = ((bool)(resources.GetObject("mButtonPhysical.Enabled")));
          this.mButtonPhysical.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mButtonPhysical.FlatStyle")));
          this.mButtonPhysical.Font = ((System.Drawing.Font)(resources.GetObject("mButtonPhysical.Font")));
          this.mButtonPhysical.GapBorder = 4;
          this.mButtonPhysical.GapEx = 0;
          this.mButtonPhysical.GapParent = 0;
          this.mButtonPhysical.GroupID = 1;
          this.mButtonPhysical.HasBorder = true;
          this.mButtonPhysical.HasRaisedBorder = false;
          this.mButtonPhysical.HasSeparator = false;
          this.mButtonPhysical.HasText = false;
          this.mButtonPhysical.ID = "";
          this.mButtonPhysical.Image = ((System.Drawing.Image)(resources.GetObject("mButtonPhysical.Image")));
          this.mButtonPhysical.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonPhysical.ImageAlign")));
          this.mButtonPhysical.ImageCount = 4;
          this.mButtonPhysical.ImageIndex = ((int)(resources.GetObject("mButtonPhysical.ImageIndex")));
          this.mButtonPhysical.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mButtonPhysical.ImeMode")));
          this.mButtonPhysical.Location = ((System.Drawing.Point)(resources.GetObject("mButtonPhysical.Location")));
          this.mButtonPhysical.Name = "mButtonPhysical";
          this.mButtonPhysical.NormalStateColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonPhysical.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.Rect;
          this.mButtonPhysical.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mButtonPhysical.RightToLeft")));
          this.mButtonPhysical.Size = ((System.Drawing.Size)(resources.GetObject("mButtonPhysical.Size")));
          this.mButtonPhysical.State = EvteTo.CustomControls.ButtonState.Down;
          this.mButtonPhysical.Style = EvteTo.CustomControls.ButtonStyle.RoundRect;
          this.mButtonPhysical.StyleEx = ((long)(0));
          this.mButtonPhysical.TabIndex = ((int)(resources.GetObject("mButtonPhysical.TabIndex")));
          this.mButtonPhysical.TabStyleButton = false;
          this.mButtonPhysical.Text = resources.GetString("mButtonPhysical.Text");
          this.mButtonPhysical.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonPhysical.TextAlign")));
          this.mButtonPhysical.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
          this.mButtonPhysical.TextDownStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonPhysical.TextOverStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonPhysical.Tooltip = "Hosts and Clusters";
          this.mButtonPhysical.TransparentColor = System.Drawing.Color.Aqua;
          this.mButtonPhysical.UseAlphaOnMouseOver = false;
          this.mButtonPhysical.Visible = ((bool)(resources.GetObject("mButtonPhysical.Visible")));
          // 
          // mButtonCustomDownArrow
          // 
          this.mButtonCustomDownArrow.AcceptButton = false;
          this.mButtonCustomDownArrow.AccessibleDescription = resources.GetString("mButtonCustomDownArrow.AccessibleDescription");
          this.mButtonCustomDownArrow.AccessibleName = resources.GetString("mButtonCustomDownArrow.AccessibleName");
          this.mButtonCustomDownArrow.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mButtonCustomDownArrow.Anchor")));
          this.mButtonCustomDownArrow.AntiAliasedText = false;
          this.mButtonCustomDownArrow.AutoArrange = false;
          this.mButtonCustomDownArrow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mButtonCustomDownArrow.BackgroundImage")));
          this.mButtonCustomDownArrow.BackgroundImageEx = ((System.Drawing.Bitmap)(resources.GetObject("mButtonCustomDownArrow.BackgroundImageEx")));
          this.mButtonCustomDownArrow.BorderColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonCustomDownArrow.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.NormalCondensedText;
          this.mButtonCustomDownArrow.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mButtonCustomDownArrow.Dock")));
          this.mButtonCustomDownArrow.DownArrowImage = null;
          this.mButtonCustomDownArrow.DownStateColor = System.Drawing.SystemColors.Control;
          this.mButtonCustomDownArrow.DXRgn = 0;
          this.mButtonCustomDownArrow.Enabled = ((bool)(resources.GetObject("mButtonCustomDownArrow.Enabled")));
          this.mButtonCustomDownArrow.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mButtonCustomDownArrow.FlatStyle")));
          this.mButtonCustomDownArrow.Font = ((System.Drawing.Font)(resources.GetObject("mButtonCustomDownArrow.Font")));
          this.mButtonCustomDownArrow.GapBorder = 4;
          this.mButtonCustomDownArrow.GapEx = 0;
          this.mButtonCustomDownArrow.GapParent = 0;
          this.mButtonCustomDownArrow.GroupID = -1;
          this.mButtonCustomDownArrow.HasBorder = true;
          this.mButtonCustomDownArrow.HasRaisedBorder = false;
          this.mButtonCustomDownArrow.HasSeparator = false;
          this.mButtonCustomDownArrow.HasText = false;
          this.mButtonCustomDownArrow.ID = "";
          this.mButtonCustomDownArrow.Image = ((System.Drawing.Image)(resources.GetObject("mButtonCustomDownArrow.Image")));
          this.mButtonCustomDownArrow.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonCustomDownArrow.ImageAlign")));
          this.mButtonCustomDownArrow.ImageCount = 4;
          this.mButtonCustomDownArrow.ImageIndex = ((int)(resources.GetObject("mButtonCustomDownArrow.ImageIndex")));
          this.mButtonCustomDownArrow.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mButtonCustomDownArrow.ImeMode")));
          this.mButtonCustomDownArrow.Location = ((System.Drawing.Point)(resources.GetObject("mButtonCustomDownArrow.Location")));
          this.mButtonCustomDownArrow.Name = "mButtonCustomDownArrow";
          this.mButtonCustomDownArrow.NormalStateColor = System.Drawing.SystemColors.ControlDark;
          this.mButtonCustomDownArrow.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.Rect;
          this.mButtonCustomDownArrow.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mButtonCustomDownArrow.RightToLeft")));
          this.mButtonCustomDownArrow.Size = ((System.Drawing.Size)(resources.GetObject("mButtonCustomDownArrow.Size")));
          this.mButtonCustomDownArrow.State = EvteTo.CustomControls.ButtonState.Normal;
          this.mButtonCustomDownArrow.Style = EvteTo.CustomControls.ButtonStyle.RectShd;
          this.mButtonCustomDownArrow.StyleEx = ((long)(0));
          this.mButtonCustomDownArrow.TabIndex = ((int)(resources.GetObject("mButtonCustomDownArrow.TabIndex")));
          this.mButtonCustomDownArrow.TabStyleButton = false;
          this.mButtonCustomDownArrow.Text = resources.GetString("mButtonCustomDownArrow.Text");
          this.mButtonCustomDownArrow.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mButtonCustomDownArrow.TextAlign")));
          this.mButtonCustomDownArrow.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
          this.mButtonCustomDownArrow.TextDownStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonCustomDownArrow.TextOverStateColor = System.Drawing.SystemColors.ControlText;
          this.mButtonCustomDownArrow.Tooltip = "Select a different custom view";
          this.mButtonCustomDownArrow.TransparentColor = System.Drawing.Color.Transparent;
          this.mButtonCustomDownArrow.UseAlphaOnMouseOver = false;
          this.mButtonCustomDownArrow.Visible = ((bool)(resources.GetObject("mButtonCustomDownArrow.Visible")));
          // 
          // NavView
          // 
          this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
          this.AccessibleName = resources.GetString("$this.AccessibleName");
          this.AutoArrangeButtons = false;
          this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
          this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
          this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
          this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
          this.Controls.Add(this.panel1);
          this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
          this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
          this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
          this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
          this.Name = "NavView";
          this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
          this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
          this.ViewType = EvteTo.CustomControls.ViewType.VM;
          this.panel1.ResumeLayout(false);
          this.mPanelDomains.ResumeLayout(false);
          this.ResumeLayout(false);
      }

      #endregion

      public override EvteTo.Vim.Ui.Framework.VimContext VimContext
      {
         get { return base.VimContext; }
         set
         {
             // The old context is kept so a change of service can be detected after the base
             // setter runs.
             EvteTo.Vim.Ui.Framework.VimContext oldValue = VimContext;
             base.VimContext = value;

             // Only a context with a different service and a loaded inventory root causes work.
             // Single-service mode adds that inventory here; multi-service mode adds inventories
             // through the service group events. A null context clears the whole view.
             if (!AreEquivalent(oldValue, value) && HasValidInventory(value))
             {
                 // fetchAll in the user options turns off topology-based construction for this
                 // view.
                 _useTopolgyForTreeConstruction = !this.VimContext.Service.UserOptions.IsSpecified("fetchAll");
                 if ((_behavior & Options.SupportMultipleServices) == 0)
                 {
                     AddInventory(value.Service.Inventory);
                 }
             }
             else if (value == null)
             {
                 Clear();
             }
         }
      }

      private static bool HasValidInventory(EvteTo.Vim.Ui.Framework.VimContext context)
      {
         // Requires a context, a service, an inventory and an inventory root; any one of them null
         // gives false.
         return (context != null && context.Service != null && context.Service.Inventory != null
            && context.Service.Inventory.Root != null);
      }

      public static bool AreEquivalent(EvteTo.Vim.Ui.Framework.VimContext context1, EvteTo.Vim.Ui.Framework.VimContext context2)
      {
         // The same reference, null included, counts as equivalent. Two non-null contexts count as
         // equivalent when they share a service. One null and one non-null context do not.
         if (context1 == context2)
            return true;
         if (context1 != null && context2 != null && context1.Service == context2.Service)
            return true;
         return false;
      }

      public virtual void Clear()
      {
         // Each registered inventory stops notifying this view. Every root tree node's child
         // subscriptions are dropped before the tree is cleared.
         if (_inventoriesInfo != null)
         {
            foreach (InventoryData inventory in _inventoriesInfo.Keys)
            {
               inventory.InventoryChangeListeners -= OnInventoryChanged;
               inventory.Topology.ChangeListeners -= OnInventoryTopologyChange;

               if (mTree.Nodes.Count > 0)
               {
                  foreach (TreeNode node in mTree.Nodes)
                  {
                     SetChildrenSubscription(GetNode(node), false);
                  }
               }
            }
         }

         // Stops running timers, empties the tree and the node table, and forgets every inventory;
         // a later AddInventory starts from scratch.
         KillTimers();
         ClearTree();
         _inventoriesInfo = null;
      }

      public TreeNode AddInventory(InventoryData inventory)
      {
         // A null root lets the private overload ask NavViewUtils for the inventory's root.
         return AddInventory(inventory, null);
      }

      public TreeNode AddInventory(ManagedEntity root)
      {
         return AddInventory(root.Service.Inventory, root);
      }

      public List<InventoryData> Inventories
      {
         get
         {
            // A fresh copy of the keys, so callers cannot change the registered set through it.
            List<InventoryData> inventories = new List<InventoryData>();
            foreach (InventoryData inventory in _inventoriesInfo.Keys)
               inventories.Add(inventory);
            return inventories;
         }
      }

      public void InitTree(ManagedEntity root)
      {
         VpxDebug.Assert(root != null, "Null is no longer valid for InitTree(). Pass a ManagedEntity or InventoryData instead.");
         // Adds the root's inventory, then arms the one-shot timer that selects the first root if
         // nothing else selects a node within a second.
         AddInventory(root);
         if (mWaitForSelectionTimer != null)
            mWaitForSelectionTimer.Enabled = true;
      }

      private TreeNode AddInventory(InventoryData inventory, ManagedEntity root)
      {
         // A null inventory yields null without side effects.
         if (inventory == null)
            return null;

         // A view without a context gets one built around the inventory's service. It is set
         // through base.VimContext, so the override does not run and does not call AddInventory a
         // second time.
         if(VimContext == null)
         {
             EvteTo.Vim.Ui.Framework.VimContextImpl vimContextImpl = new EvteTo.Vim.Ui.Framework.VimContextImpl();
             vimContextImpl.Service = inventory.Service;
             base.VimContext = vimContextImpl;
         }

         TreeNode rootTreeNode = null;
         try
         {
            if (root == null)
               root = NavViewUtils.GetInventoryRoot(inventory);

            // The first add creates the registry; later adds check whether the inventory is
            // already registered.
            if (_inventoriesInfo == null)
            {
               _inventoriesInfo = new Dictionary<InventoryData, InventoryInfo>();
            }
            else
            {
               InventoryInfo inventoryInfoForExistingRoot;
               _inventoriesInfo.TryGetValue(inventory, out inventoryInfoForExistingRoot);
               if (inventoryInfoForExistingRoot != null)
               {
                  // Adding the same inventory again returns the root built earlier; nothing is
                  // registered a second time, so no listener is attached twice.
                  return inventoryInfoForExistingRoot.RootTreeNode;
               }
            }
            
            InventoryInfo inventoryInfo = new InventoryInfo(inventory);
            inventoryInfo.RootEntity = root;
            // The handler removes this inventory when its service is disposing, and detaches
            // itself when either object goes away.
            inventoryInfo.DisposeHandler = new ServiceDisposeHandler(this, inventory.Service);

            _inventoriesInfo[inventory] = inventoryInfo;
            // Marks the inventory as in use by a view before its listeners are attached.
            inventory.Activated = true;

            // Register inventory tree node structure modification callback methods.
            inventory.Topology.ChangeListeners += OnInventoryTopologyChange;
            inventory.Service.EventListeners += OnServiceEvent;

            // this must be done before the tree is fully built
            // this should be done irrespective of the fact if the root entity 
            // is a fully loaded object or not ...

            // BUT IF the rootEntity hasn't been provided, use root inventory 
            // only as the root changes depending on the inventory

            // ensure availability for root entity...
            if (root != null && root != inventory.RootFolder)
            {
               // Any root other than the inventory's root folder has its ancestors loaded
               // synchronously first. The locked block after this uses the same monitor as
               // DoInventoryChanged, so a change handler on another thread waits until its
               // listener is attached and the first build has finished.
               EnsureAncestrallyAvailable(root, InvocationType.Synchronous);
            }

            // Synchronize scope...
            lock (this)
            {
               // Register inventory change  callback method.
               inventory.InventoryChangeListeners += OnInventoryChanged;

               // Build the tree
               rootTreeNode = BuildInventoryTree(inventory, root);
            }

            if (_jointCustomDisplaySpecPublisher != null)
            {
               // Newly added services take part in display specs as soon as a publisher exists.
               _jointCustomDisplaySpecPublisher.AddService(inventory.Service);
            }

            SetUpActiveNodesManager();
         }
         catch (Exception e)
         {
            // Any failure is shown in a dialog and the root node built so far (possibly null) is
            // returned; the inventory may already be registered at that point.
            Dialogs.ShowException(e);
         }
         return rootTreeNode;
      }

      public void RemoveInventory(InventoryData inventory)
      {
         // Unknown inventories, and inventories whose tree was never built, are left as they are.
         InventoryInfo inventoryInfo = GetInventoryInfo(inventory);
         if (inventoryInfo == null)
            return;

         TreeNode rootNode = inventoryInfo.RootTreeNode;
         if (rootNode == null)
            return;

         RemoveNode(rootNode);
         // The tree is removed first, then the registry entry, the three listeners and the dispose
         // handler.
         _inventoriesInfo.Remove(inventory);
         inventory.InventoryChangeListeners -= OnInventoryChanged;
         inventory.Topology.ChangeListeners -= OnInventoryTopologyChange;
         inventory.Service.EventListeners -= OnServiceEvent;
         if (inventoryInfo.DisposeHandler != null)
         {
            inventoryInfo.DisposeHandler.Dispose();
            inventoryInfo.DisposeHandler = null;
         }
      }

      /// <summary>
      /// Clears the tree nodes and the corresponding contents.
      /// </summary>
      private void ClearTree()
      {
         TreeNode[] nodesToClear = null;
         // In active-node mode the root nodes are copied first, so their children's data
         // subscriptions can be dropped once the nodes are gone from the tree.
         if (mSubscribeForActiveNodesOnly && mTree.Nodes.Count > 0)
         {
            nodesToClear = new TreeNode[mTree.Nodes.Count];
            mTree.Nodes.CopyTo(nodesToClear, 0);
         }
         mTree.Nodes.Clear();
         mNodeTable.Clear();

         if (nodesToClear != null)
         {
            NavViewUtils.SetChildrenDataSubscription(nodesToClear, mTreeFilter, this, false /*expand*/);
         }
      }

      /// <summary>
      /// Builds the tree for an inventory starting at the given root entity.
      /// </summary>
      /// <param name="inventory">The inventory to put in the tree</param>
      /// <param name="rootEntity">The root entity of the tree</param>
      private TreeNode BuildInventoryTree(InventoryData inventory, ManagedEntity rootEntity)
      {
         // The update pair ends in finally, so the tree repaints even if the build throws.
         try
         {
            mTree.DoBeginUpdate();
            return DoBuildInventoryTree(inventory, rootEntity);
         }
         finally
         {
            mTree.DoEndUpdate();
         }
      }

      private TreeNode DoBuildInventoryTree(InventoryData inventory, ManagedEntity rootEntity)
      {
         // A root entity outside the inventory, or an inventory without a root, builds nothing.
         if (inventory.Root == null || (rootEntity != null && ! inventory.Contains(rootEntity)))
            return null;

         // Adds the filter bit for the root's own type, so the root always passes
         // NodeTypeBelongsInView. For example, a host root adds its Host bit.
         this.mTreeFilter |= NavViewUtils.TreeFilterRequiredToShowType(Util.Inventory.GetType(inventory.Root.ManagedObject));

         // Depth 0 builds only the root node, plus a dummy child if it has children; deeper levels
         // are built on expansion.
         TreeNode treeNode = BuildTree(inventory.GetNode(rootEntity), 0);

         if (treeNode == null)
            return null;

         InventoryInfo inventoryInfo;
         _inventoriesInfo.TryGetValue(inventory, out inventoryInfo);
         if (inventoryInfo !=  null)
         {
            // The root tree node is recorded before expansion and restoration, which read it.
            inventoryInfo.RootTreeNode = treeNode;
         }

         // In case the inventory has been removed before its construction
         // was complete, allow the tree to be disposed off gracefully.
         if (! mTree.Nodes.Contains(treeNode))
            mTree.Nodes.Add(treeNode);

         // When auto-expand is on and the topology is complete, every level is expanded once.
         ExpandInventoryTreeIfNecessary(inventoryInfo);

         // Only the application's main nav view acts on the command-line target; other views
         // restore saved state directly.
         if (VpxClient.Common.Globals.TheNavView == this)
         {
            TryNavigateToCLObject(inventory);
         }
         else
         {
            RestorePreviousNodeStates(inventory);
         }

         // dump the log
         rootEntity.Service.Log.Trace("NavView: finished building the inventory tree", VirtualInfrastructure.Utils.Log.TraceType.NavView);
         return treeNode;
      }

      private void TryNavigateToCLObject(InventoryData inventory)
      {
         // The e option is acted on only once per view. A missing server is reported in a dialog.
         // After a navigation attempt that ends normally or with that error, the flag is set. Any
         // other failure is only traced and leaves the flag clear, so the next inventory build
         // tries again.
         if (_commandLineNavigated == false && VimContext.Service.UserOptions.IsSpecified("e"))
         {
            try
            {
               string e = VimContext.Service.UserOptions.GetValue("e");
               try
               {
                  NavHelper.NavigateUsingVpxUrl(e);
               }
               catch (VirtualInfrastructure.Exceptions.ServerNotFoundError notFound)
               {
                  Dialogs.ShowException(notFound);
               }
               _commandLineNavigated = true;
            }
            catch (Exception ex)
            {
               Log.Trace(ex);
            }
         }
         else
         {
            // Without a command-line target to act on, saved expansion and selection are restored.
            RestorePreviousNodeStates(inventory);
         }
      }
      
      private void RestorePreviousNodeStates(InventoryData inventory)
      {
         // Disconnected inventories are skipped, since their data cannot be loaded.
         if (! inventory.Service.Connected)
            return;

         /* Get the non-perishable tree structure state from previous user sessions */
         mTempExpandedNodes = ReassessUserExpandedNodeState(inventory.Topology);

         /* Setup subscriptions for nodes so that tree can be expanded, if need be. */
         foreach (String uuid in mTempExpandedNodes)
         {
            ManagedObject entity = EntityByUuid(uuid);
            TreeNode treeNode = this.GetNode(entity);
            // Only entities of this inventory that are not already expanded are expanded; guids
            // from other servers resolve to other inventories and are skipped.
            if (entity != null && entity.Service.Inventory == inventory && (treeNode == null || ! treeNode.IsExpanded))
            {
               ExpandNodeIfRepresented(entity);
            }
         }
         
         /* Setup user selected node */
         string selectedUuid = UserSelectedNodeSetting;
         TreeNode selnode = NodeByUuid(selectedUuid);

         // A saved node that is already built and belongs in the view is selected at once.
         // Otherwise, if no other selection is pending and the current one differs, the saved
         // entity is parked as pending until its ancestors load.
         if (selnode != null && mTree.SelectedNode != selnode && BelongsInView(((NodeInfo)selnode.Tag).Node))
         {
            mTree.SelectedNode = selnode;
         }
         else if (mEntityPendingSelection == null && selectedUuid != null)
         {
            if (SelectedObject == null
               || SelectedObject.Guid != selectedUuid)
            {
               mEntityPendingSelection = EntityByUuid(selectedUuid);
            }
         }
      }
      
      void SetChildrenSubscriptionForPreviouslyExpandedNodes(Topology topology)
      {
         // Active-node mode and incomplete topologies are skipped; in those cases visibility or
         // later expansion drives subscriptions.
         if (mSubscribeForActiveNodesOnly)
            return;
         // Bail out if topology the tree is being constructed using this topology is incomplete...
         if (! NavViewUtils.IsTopologyConstructed(topology))
            return;

         // prepare data node list & subscribe...
         List<ManagedEntity> dataNodes = new List<ManagedEntity>(mTempExpandedNodes.Count);

         foreach (string uuid in mTempExpandedNodes)
         {
            ManagedObject entity = topology.Service.ManagedObjects[uuid];
            if (entity is ManagedEntity)
            {
               // Each saved expanded entity contributes every entity whose children must load for
               // it to show, such as masked children, and all are subscribed in one call.
               List<ManagedEntity> nodesToExpand = NavViewUtils.EntitiesToExpandWhenExpanding((ManagedEntity)entity, mTreeFilter);
               dataNodes.AddRange(nodesToExpand);
            }
         }

         /* Ensure data availability for the nodes. */
         topology.Service.Inventory.SetChildrenDataSubscription(dataNodes, true);
      }

      /// <summary>
      /// Test if the TopologyNode belongs to current view. This function validates the current node
      /// and also checks its parents to ensure all are valid in the current view
      /// </summary>
      /// <param name="node">Node to be tested.</param>
      /// <returns>True if node belongs to the current view.</returns>
      private bool BelongsInView(TopologyNode node)
      {
         // Null never belongs. The service's root folder always belongs. Any other node belongs
         // only when both its own type and its view parent's type pass the filter, and a node with
         // no view parent does not belong.
         if (node == null)
            return false;

         // root node always belongs to view...
         if (node.Entity == node.Entity.Service.ServiceInstanceContent.RootFolder)
            return true;

         if (! NodeTypeBelongsInView(node))
            return false;

         TopologyNode parentNode = ParentNodeBasedOnViewType(node);
         return (parentNode != null && NodeTypeBelongsInView(parentNode));
      }

      /// <summary>
      /// Tests if the object is of type supported by the current tree filter specification
      /// but ignoring the custom display spec based pruning.
      /// </summary>
      /// <param name="entity">Entity to test.</param>
      /// <returns>True if the entity is of type specified by the tree filter.</returns>
      public bool EntityTypePotentiallyBelongsInView(ManagedObject entity)
      {
         // Uses the current filter, ignoring display specs.
         return EntityTypePotentiallyBelongsInView(entity, mTreeFilter);
      }

      private static bool EntityTypePotentiallyBelongsInView(ManagedObject entity, TreeFilters treeFilter)
      {
         // Null never belongs, and the All filter accepts every type. Otherwise the entity's
         // required bit must intersect the filter. For example, a VM needs VirtualMachine, so
         // Datacenter|Folder rejects it.
         if (entity == null)
            return false;

         if ((treeFilter == TreeFilters.All))
            return true;

         // Does the currently selected object type belong to the current tree filter...
         TreeFilters requiredFilter = TreeFilterRequiredToShowEntity(entity);
         return ((treeFilter & requiredFilter) != TreeFilters.None);
      }

      /// <summary>
      /// Tests if the node belongs to the current view in view by its type depending upon
      /// object type matches the tree filter. For children nodes also types of children
      /// do not matter.
      /// </summary>
      /// <param name="node">Node to be tested.</param>
      /// <returns>True if node if of type represented by the current view filters.</returns>
      private bool NodeTypeBelongsInView(TopologyNode node)
      {
         // Null is rejected and the All filter accepts anything. The checks below cover VMs and
         // nested virtual apps in the VM/template view.
         if (node == null)
            return false;

         if (mTreeFilter == TreeFilters.All)
            return true;

         TreeFilters requiredFilter = TreeFilterRequiredToShowEntity(node.Entity);

         // Masked nodes
         if (node.Entity is VirtualMachine) 
         {
            // In the VM/template view, VMs whose resource pool is a virtual app are hidden.
            if (mTreeStyle == TreeStyles.VmTemplateFolders && node.Entity.Service.Inventory.Topology.ResourcePoolOf(node.Entity as VirtualMachine) is VirtualApp)
                return false;

            // No hint of whether VM nodes are masked or not... Ask inventory...
            if (node is VirtualMachineNode)
            {
               VirtualMachineNode vmNode = (VirtualMachineNode)node;

               if (mTreeStyle == TreeStyles.VmTemplateFolders)
               {

                  // In the VM/template view, the VM and template flags filter VM nodes: with
                  // neither shown every VM node is hidden; with VMs only, templates are hidden;
                  // with templates only, regular VMs are hidden.
                  if ((! ShowingVMs() && ! ShowingTemplates()) 
                     || (ShowingVMs() && ! ShowingTemplates() && vmNode.IsTemplate)
                     || (ShowingTemplates() && ! ShowingVMs() && ! vmNode.IsTemplate) )
                  {
                     return false;
                  }
               }

               // Templates need the Template bit instead of the VirtualMachine bit.
               if (vmNode.IsTemplate)
                  requiredFilter = TreeFilters.Template;
            }
         }
         // virtual apps nested in virtual apps are masked in the vm and templates view
         else if (node.Entity is VirtualApp)
         {
             // A virtual app inside another virtual app is hidden in the VM/template view.
             if (mTreeStyle == TreeStyles.VmTemplateFolders && node.Parent is VirtualApp)
                 return false;
         }

         return ((mTreeFilter & requiredFilter) != TreeFilters.None);
      }

      private static TreeFilters TreeFilterRequiredToShowEntity(ManagedObject entity)
      {
         InventoryData inventory = entity.Service.Inventory;
         Util.Inventory.Types type;
         // Entities already in the inventory are typed from inventory data; others are typed from
         // locally held information.
         if (inventory.Contains(entity))
            type = Util.Inventory.GetType(entity);
         else
            type = Util.Inventory.GetTypeUsingLocalInfo(entity);
         return NavViewUtils.TreeFilterRequiredToShowType(type);
      }

      private TreeNode BuildTree(TopologyNode node, int depth)
      {
         try
         {
            // The update pair ends in finally; the builder inside recurses without further update
            // calls.
            mTree.DoBeginUpdate();
            return DoBuildTree(node, depth);
         }
         finally
         {
            mTree.DoEndUpdate();
         }
      }

      private TreeNode DoBuildTree(TopologyNode node, int depth)
      {
         // Returns the built subtree's top node, or null when the node does not belong in the view
         // or a display spec hides it.
         if (! BelongsInView(node))
            return null;

         // A node hidden by a display spec yields null, and any dummy child of its view parent's
         // tree node is removed.
         if (! PreferencesAllowShowing(node))
         {
            // remove the node if it is already present...
            TopologyNode parentNode = ParentNodeBasedOnViewType(node);
            if (parentNode != null)
            {
               TreeNode parentTreeNode = this.GetNode(parentNode);
               if (parentTreeNode != null)
                  NavViewUtils.RemoveDummyChildNodeIfAny(parentTreeNode);
            }

            return null;
         }
         
         // found a topology node which has no corresponding inventory data
         // since the construction of the entire inventory is asynchronous
         // bail out gracefully...
         ManagedEntity actualNode = node.Entity;
         TopologyNode requestedNode = node;
         // The node is swapped for its data node, which holds the children to build. A topology
         // node without data is logged and skipped.
         node = NavViewUtils.ToDataNode(actualNode);
         if (node == null)
         {
            Log.Trace(string.Format("Orphaned managed entity '{0}' ({1}) passed to DoBuildTree", requestedNode.Name, requestedNode.ToString()), VirtualInfrastructure.Utils.Log.TraceType.Errors);
            return null;
         }

         // Depth counts the levels to build below this node. Masked nodes do not use up a level,
         // so their children appear at this node's level. For example, depth 1 on a folder builds
         // the folder and its direct children, each with just a dummy.
         TreeNode treeNode = BuildNode(node);

         // Masked nodes aren't shown as children, they will appear as their children.
         int newDepth = (NavViewUtils.IsMasked(actualNode) ? depth : depth - 1);

         // we don't need to show children
         if (node.Children.Count == 0 || newDepth < 0)
         {
            // A node without children, or one at the last level, is returned as it is.
            return treeNode;
         }
     
         foreach (TopologyNode childNode in node.Children)
         {
            TreeNode childTreeNode = DoBuildTree(childNode, newDepth);

            if (childTreeNode != null)
            {
               // A masked child's tree node is only a carrier: its children are moved under this
               // node.
               if (NavViewUtils.IsMasked(childNode))
               {
                  // Masked node (template/VM or desktop node), child-tree node will be self (e.g. host node).
                  foreach (TreeNode mchildNode in childTreeNode.Nodes)
                  {
                     AddToParent(mchildNode, treeNode, false);
                  }
               }
               else
               {
                  // A non-masked child not yet attached is hung under its own view parent, which
                  // can differ from this node. BuildNode returns the cached parent node when it
                  // exists. A failure is only traced, so one child cannot stop the rest of the
                  // build.
                  if (childTreeNode.Parent == null)
                  {
                     try
                     {
                        TopologyNode parentNodeForChildNode = ParentNodeBasedOnViewType(childNode);
                        if (parentNodeForChildNode != null)
                        {
                           TreeNode parentTreeNodeForChildNode = BuildNode(parentNodeForChildNode);
                           AddToParent(childTreeNode, parentTreeNodeForChildNode, false);
                        }
                     }
                     catch (Exception e)
                     {
                        Log.Trace(e);
                     }
                  }
                  // child not masked, it will be its own tree parent!
                  continue;
               }
            }
         }

         /* Remove dummy child node if it exists, otherwise add it. */
         RemoveDummyChildIfNecessary(treeNode);

         return treeNode;
      }

      private TreeNode BuildNode(TopologyNode node)
      {
         // Hosts whose parent is not a cluster never get tree nodes; selecting one selects its
         // compute resource instead.
         if (IsStandaloneHostSystem(node))
            return null;

         ManagedObject entity = node.Entity;

         // An existing node is reused, so a rebuild keeps node identity and expansion state.
         if (mNodeTable.ContainsKey(entity))
            return mNodeTable[entity];

         TreeNode treeNode = new TreeNode();

         // Masked nodes are not cached and get a fresh tree node each time, whose children
         // DoBuildTree moves elsewhere.
         if (! NavViewUtils.IsMasked(node))
            mNodeTable.Add(entity, treeNode);

         NodeInfo nodeInfo = new NodeInfoImpl();
         nodeInfo.Node = node;

         treeNode.Tag = nodeInfo;
         SetNodeParams(treeNode);
         
         return treeNode;
      }

      private void SetNodeParams(TreeNode node)
      {
         SetNodeParams(node, (CustomDisplaySpec)null);
      }

      private void SetNodeParams(TreeNode node, CustomDisplaySpec displaySpec)
      {
         // Nodes without bound data, such as dummies, are skipped.
         if (node == null || node.Tag == null || ((NodeInfo)node.Tag).Node == null)
            return;
         NodeInfo nodeInfo = (NodeInfo)node.Tag;

         TopologyNode iNode = nodeInfo.Node;
         
         // The display spec runs first, setting the connected flag and the supplemental text; the
         // datastore step later overrides both for inaccessible datastores.
         ApplyCustomDisplaySpec(nodeInfo, displaySpec);

         Service service = iNode.Entity.Service;
         string rootDisplayableName;
         // The root shows its root displayable name; in a multi-host inventory it also gets a
         // summary tooltip. Every other node shows its own name.
         if (Helper.IsRootNode(service, iNode.Entity))
         {
            rootDisplayableName = Helper.GetRootDisplayableName(iNode.Entity);
            if (!service.Inventory.IsSingleHost)
               node.ToolTipText = Helper.GetVirtualCenterSummary(service);
         }
         else
         {
            rootDisplayableName = iNode.Name;
         }
         // The same index is used for the normal and the selected image, so selecting a node keeps
         // its icon.
         int imageIndex = NavViewUtils.ImageIndexForNode(iNode, node);
         node.ImageIndex = imageIndex;
         node.SelectedImageIndex = imageIndex;
         if (iNode is InventoryTreeNode)
         {
            NavViewUtils.SetAppearanceIfHostNode(iNode, node);
            NavViewUtils.SetAppearanceIfVMNode(iNode, node);
            SetAppearanceForResourcePoolNodes(iNode, nodeInfo);
            NavViewUtils.SetAppearanceIfDVSNode(this, iNode);
            if (iNode is VirtualMachineNode)
            {
               VirtualMachineNode vmNode = (VirtualMachineNode)iNode;
               NavViewUtils.SetAppearanceIfVMIsManaged(vmNode, node);
               NavViewUtils.SetAppearanceIfVMNodeFTConfigured(vmNode, node);
            }
            SetAppearanceIfDatastoreNode(iNode, node);
         }

         // Supplemental text is appended after a space; for example, an inaccessible datastore
         // shows its name followed by the inactive label.
         if (nodeInfo.SupplementalText != String.Empty)
            rootDisplayableName = rootDisplayableName + " " + nodeInfo.SupplementalText;
         node.Text = rootDisplayableName;


         // Collapsed nodes get a dummy when they have children; otherwise a dummy that is no
         // longer needed is removed.
         AddRemoveDummyChildIfNecessary(node);
      }

      private void AddRemoveDummyChildIfNecessary(TreeNode node)
      {
         // A dummy was created, so there is nothing to remove.
         if (!node.IsExpanded && CreateDummyChildNodeIfNecessary(node))
            return;
         RemoveDummyChildIfNecessary(node);
      }

      private void RemoveDummyChildIfNecessary(TreeNode node)
      {
         TopologyNode inventoryNode = NavViewUtils.ToDataNode(node);
         // A node whose only child is the dummy loses it when nothing is left to show, and every
         // node loses its dummy once its service is disconnected.
         if ((node.Nodes.Count == 1 && ! NavViewUtils.HasChildrenToShow(inventoryNode, mTreeStyle, mTreeFilter))
            || (! ((ManagedObject)inventoryNode.Entity).Service.Connected))
         {
            NavViewUtils.RemoveDummyChildNodeIfAny(node);
         }
      }

      /// <summary>
      /// Sets the appearance (tree icon) for resource pool nodes
      /// on VMs and Templates Tree View.
      /// VMs and Templates Tree View shows resource pools only
      /// when there are multiple hosts in the tree frame or if
      /// the host has multiple resource pools.
      /// For all other cases, resource pool is not displayed.
      /// </summary>
      private void SetAppearanceForResourcePoolNodes(TopologyNode iTreeNode, NodeInfo nodeInfo)
      {
         ManagedObject entity = iTreeNode.Entity;
         InventoryData inventory = entity.Service.Inventory;
         // Resource pools under clusters keep their look. A pool under a standalone host shows as
         // disconnected when that host is not connected. A non-cluster compute resource passes its
         // connected flag to the tree nodes of all its descendant pools.
         if (entity is ResourcePool)
         {
            ComputeResource parentResource = inventory.ComputeResourceFor[entity as ResourcePool];
            if (parentResource is ClusterComputeResource)
               return;
            HostSystem parentHost = inventory.HostFor[parentResource];

            HostSystemNode parentHostNode = inventory.GetNode(parentHost) as HostSystemNode;

            if (parentHostNode != null)
            {
               nodeInfo.IsConnected = nodeInfo.IsConnected && parentHostNode.ConnectionState == HostSystem.ConnectionState.connected;
            }
         }
         else if (entity is ComputeResource && !(entity is ClusterComputeResource))
         {
            foreach (ResourcePool rp in VmomiSupport.Inventory.Utils.AllDescendentsOfType<ResourcePool>(entity as ManagedEntity))
            {
               TreeNode rpNode = this.GetNode(rp);
               if (rpNode != null)
               {
                  NodeInfo rpNodeInfo = ((NodeInfo)rpNode.Tag);
                  rpNodeInfo.IsConnected = nodeInfo.IsConnected;
               }
            }
         }
      }

      /// <summary>
      /// this function sets the appearance for datastore nodes only if they are not accessible
      /// </summary>
      /// <param name="iTreeNode">The node representing the datastore</param>
      private static void SetAppearanceIfDatastoreNode(TopologyNode iTreeNode, TreeNode node)
      {
         if (!(iTreeNode is DatastoreNode))
            return;

         DatastoreNode dsNode = (DatastoreNode)iTreeNode;
         NodeInfo nodeInfo = (NodeInfo)node.Tag;
         // Only inaccessible datastores change: they get the inactive label and show as
         // disconnected.
         if (!dsNode.Accessible)
         {
            nodeInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_Inactive;
            nodeInfo.IsConnected = false;
         }
      }

      /// <summary>
      /// Gets all inventory path to expand with tree node expansion,
      /// given a topology node.
      /// </summary>
      /// <param name="node">Topology node for which to get expansion nodes.</param>
      private TopologyNode[] NodesToExpandWhenExpanding(TopologyNode node)
      {
         // Uses the current filter to list the nodes whose children load with this one.
         return NavViewUtils.NodesToExpandWhenExpanding(node, mTreeFilter);
      }
      

      private bool CreateDummyChildNodeIfNecessary(TreeNode treeNode)
      {
         if (treeNode == null)
            return false;
         TopologyNode node = ((NodeInfo)treeNode.Tag).Node;
         // Disconnected services get no dummies; their children cannot be loaded.
         if (!((ManagedObject)node.Entity).Service.Connected)
            return false;
         // A dummy is added only to an empty, non-masked node with children to show.
         // CreateDummyChildNode runs last, and its result is returned.
         return treeNode.Nodes.Count == 0 
            && NavViewUtils.HasChildrenToShow(node, mTreeStyle, mTreeFilter)
            && ! NavViewUtils.IsMasked(node)
            && NavViewUtils.CreateDummyChildNode(treeNode); 
      }
      
      /// <summary>
      /// Null until the first AddInventory, and reset to null by Clear; callers check for null
      /// before using it.
      /// </summary>
      private Dictionary<InventoryData, InventoryInfo> _inventoriesInfo = null;

      private static bool IsStandaloneHostSystem(TopologyNode node)
      {
         // Null nodes and hosts inside clusters are not standalone.
         return( node != null && node.Entity is HostSystem && !(node.Parent is ClusterComputeResource));
      }

      private void OnInventoryTopologyChange(TopologyChangeEventArgs args)
      {
         try
         {
            // Topology-change callback; the update pair ends in finally, so painting resumes even
            // on failure.
            mTree.DoBeginUpdate();
            DoInventoryTopologyChange(args);
         }
         finally
         {
            mTree.DoEndUpdate();
         }
      }

      private void DoInventoryTopologyChange(TopologyChangeEventArgs args)
      {
         // The first fully constructed topology (with settings loaded) reloads expanded guids,
         // subscribes for them, restores selection, resubscribes visible nodes and auto-expands.
         // Then the one-time flag is cleared.
         if (mSettings != null && _restoreSettingsOnTopologyChange 
            && NavViewUtils.IsTopologyConstructed(args.Sender))
         {
            mTempExpandedNodes = ReassessUserExpandedNodeState(args.Sender);

            SetChildrenSubscriptionForPreviouslyExpandedNodes(args.Sender);

            // Restore user settings.
            RestorePreviousNodeStates(args.Sender.Service.Inventory);

            // we may not have ever subscribed in the case of first inventory (because of admin navigation vm panel)
            if (mSubscribeForActiveNodesOnly && mAllServicesAdded)
               SubscribeForVisibleNodes();

            // Mark this inventory to be sufficiently and entirely loaded.
            InventoryInfo inventoryInfo = GetInventoryInfo(args.Sender.Service.Inventory);

            ExpandInventoryTreeIfNecessary(inventoryInfo);

            _restoreSettingsOnTopologyChange = false;
         }

         /*
          * Remove already present nodes... No nead to do anything since the predicate clearly states that
          * node itself is removed not just a property on the node changed.
          */
         foreach (ManagedEntity removedEntity in args.EntitiesRemoved)
         {
            // Removed entities lose their tree nodes, including each one's subtree.
            if (mNodeTable.ContainsKey(removedEntity))
            {
               RemoveNode(removedEntity); // removed node
            }
         }

         /*
          * For each new node check to see if the node should be added... If it has a
          * coressponding tree node that exists already or is a masked node that needn't be added, skip it.
          */
         foreach (ManagedEntity newEntity in args.EntitiesAdded)
         {
            // Do not add any node that is covered by the custom display spec (this includes masked nodes).
            if (mNodeTable.ContainsKey(newEntity) || NavViewUtils.IsMasked(newEntity))
               continue;

            // New entities already shown or masked are skipped. A new entity is added only under
            // an expanded parent; a collapsed parent just gets its dummy updated, so the expand
            // glyph appears.
            TopologyNode childDataNode = args.Sender.GetNode(newEntity);
            TopologyNode parentDataNode = NavViewUtils.ParentNodeBasedOnViewType(childDataNode, mTreeFilter);
            TreeNode parentTreeNode = this.GetNode(parentDataNode);
            if (parentTreeNode != null)
            {
               AddRemoveDummyChildIfNecessary(parentTreeNode);
               if (parentTreeNode.IsExpanded)
               {
                  AddNode(childDataNode, parentDataNode);
               }
            }
         }


         /*
          * Node might be already existing and we may just need to update the status.
          */
         foreach (ManagedEntity modifiedEntity in args.EntitiesModified)
         {
            // Only nodes still bound to topology-only data are refreshed here; OnInventoryChanged
            // updates nodes that already carry inventory data.
            TreeNode treeNode = GetNode(modifiedEntity);
            if (treeNode != null && !IsNodeInventoryDataLoaded(treeNode))
            {
               ReparentNodeIfNeeded(modifiedEntity);
               SetNodeParams(treeNode);
            }
         }
      }

      private void OnManagedByIconsChanged()
      {
         try
         {
            // Before the tree's window handle exists, a pool thread waits 200 ms and calls again,
            // repeating until the handle is created.
            if (!mTree.IsHandleCreated)
            {
               Log.Trace("ManagedByIcons: NavView tree not initialized yet. Delaying icons change.");
               ThreadPool.QueueUserWorkItem(delegate(object obj)
               {
                  Thread.Sleep(200);
                  OnManagedByIconsChanged();
               });
               return;
            }

            // Calls from other threads are sent to the tree's thread with BeginInvoke.
            if (mTree.InvokeRequired)
            {
               Log.Trace("ManagedByIcons: Scheduling image list refresh.");
               mTree.BeginInvoke((MethodInvoker)OnManagedByIconsChanged);
               return;
            }
            
            Log.Trace("ManagedByIcons: Refreshing image list.");
            // Reloads the icons and rebuilds every node so the new icons show; any error is only
            // traced.
            NavViewUtils.GetImageList(mImageListIcons);
            RefreshTree();
         }
         catch (Exception e)
         {
            Log.Trace("Error refreshing image list on NavView", e);
         }
      }

      /// <summary>
      /// Checks to see if we have already got the inventory information for this node using VIM Api calls.
      /// </summary>
      /// <param name="node">The TreeNode whose inventory data is to be checked</param>
      private static bool IsNodeInventoryDataLoaded(TreeNode node)
      {
         // True when the node is bound to an InventoryTreeNode, as opposed to a plain topology
         // node.
         TopologyNode invtNode = GetNode(node);
         return (invtNode is InventoryTreeNode);
      }

      /// <summary>
      /// Turns on the one-time full expansion of each inventory once its topology is complete.
      /// </summary>
      private bool mAutoExpandAll;
      /// <summary>
      /// Inventories already fully expanded, so the expansion runs only once for each.
      /// </summary>
      private Set<InventoryData> mExpandedInventories;
      /// <summary>
      /// Node waiting for the edit timer to begin an inline edit.
      /// </summary>
      private TreeNode mPendingEditNode = null;

      /// <summary>
      /// Expands an inventory tree representation, only if it is fully loaded and was not previously expanded already.
      /// </summary>
      /// <param name="inventoryInfo">The inventory corresponding to the tree to be expanded.</param>
      private void ExpandInventoryTreeIfNecessary(InventoryInfo inventoryInfo)
      {
         // Does nothing unless auto-expand is on. It expands an inventory once its root node
         // exists and its topology is complete.
         if (!mAutoExpandAll || inventoryInfo == null)
            return;

         InventoryData inventory = inventoryInfo.Inventory;

         // Expand only if we haven't expanded the inventory tree earlier
         // and if it is completely built already.
         if (inventoryInfo.RootTreeNode != null 
            && NavViewUtils.IsTopologyConstructed(inventory.Topology)
            && !mExpandedInventories.Contains(inventory))
         {
            Topology topology = inventory.Topology;
            Queue<ManagedEntity> nodesPendingExpansion = new Queue<ManagedEntity>();

            // Breadth-first from the topology root, so each parent is expanded before any of its
            // children.
            nodesPendingExpansion.Enqueue(topology.Root);
            while (nodesPendingExpansion.Count > 0)
            {
               ManagedEntity node = nodesPendingExpansion.Dequeue();
               ExpandNodeIfRepresented(node);
               foreach (ManagedEntity child in topology.ChildrenOf(node))
                  nodesPendingExpansion.Enqueue(child);
            }

            mExpandedInventories.Add(inventory);
         }
      }

      private Set<string> ReassessUserExpandedNodeState(Topology topology)
      {
         // Without settings there is no saved expanded state.
         if (mSettings == null)
            return new Set<string>();

         string serverUuid = topology.Root.ServerUuid;
         // Once the topology is complete, each saved guid's state is rewritten with whether the
         // entity still exists, which drops stale entries. An incomplete topology returns the
         // saved set unchanged.
         if (NavViewUtils.IsTopologyConstructed(topology))
         {
            Set<string> expandedNodeGuids = mSettings.GetUserExpandedNodeState(mTreeStyle, serverUuid);

            // Remove old expanded nodes on this server, may be better done by a bulk operation...
            foreach (string uuid in expandedNodeGuids)
            {
               ManagedObject entity = topology.Service.ManagedObjects[uuid];
               if (entity is ManagedEntity)
               {
                  mSettings.UpdateUserExpandedNodeState((ManagedEntity)entity, mTreeStyle, topology.Exists((ManagedEntity)entity));
               }
            }
         }

         return mSettings.GetUserExpandedNodeState(mTreeStyle, serverUuid);
      }

      private void OnInventoryChanged(InventoryData inventory, InventoryTreeNode[] changedNodes, InventoryTreeNode[] removedNodes)
      {
         try
         {
            Log.Trace(string.Format("Begin inventory tree update: changed nodes: {0}, removed nodes {1}",
               changedNodes.Length.ToString(), removedNodes.Length.ToString()));

            // An inline rename in progress is cancelled, so the label edit cannot apply to a node
            // the update may change.
            if (IsEditing())
            {
               Log.Trace(string.Format("OnInventoryChanged : Update received while renaming Node{0}. Cancelling the rename", mTree.SelectedNode.Text));
               mTree.SelectedNode.EndEdit(true);
            }

            mTree.DoBeginUpdate();
            DoInventoryChanged(inventory, changedNodes, removedNodes);
         }
         finally
         {
            mTree.DoEndUpdate();
            Log.Trace("End inventory tree update");
         }
      }
      
      private void DoInventoryChanged(InventoryData inventory, InventoryTreeNode[] changedNodes, InventoryTreeNode[] removedNodes)
      {
         // Reset to null; mTree_Enter later turns null into false, so entering the tree after an
         // update does not suppress editing.
         mSuppressLabelEditing = default(bool?);
         // Same monitor as the locked block in AddInventory, so an update waits for the first
         // build and its listener hookup.
         lock (this)
         {
            var inventoryInfo = GetInventoryInfo(inventory);
            // A dirty inventory is rebuilt whole instead of patched. The flag is cleared even when
            // the rebuild fails.
            if (inventoryInfo.NeedsRefresh)
            {
               this.TryRefreshInventory(inventory);
               inventoryInfo.NeedsRefresh = false;
            }
            else
            {
               // When just the name of the root folder is changed, none of the nodes pass through EntitiesAdded or EnitiesModified so 
               // we end up with a null rootNode
               if (inventoryInfo.RootTreeNode == null)
                  BuildInventoryTree(inventory, inventoryInfo.RootEntity);
               else
               {
                  // Removals first, then changed nodes in array order. ProcessNode may process a
                  // parent from the same batch early.
                  foreach (InventoryTreeNode removed in removedNodes)
                     RemoveInventoryNodeFromTree(removed);

                  for (int i = 0; i < changedNodes.Length; i++)
                     ProcessNode(changedNodes[i], changedNodes);

                  /*
                      * Setup tree state for new inventory nodes, if necessary.
                      * 
                      * IMP: This must precede the restoration of subscriptions
                      * plan for visible nodes, as the elements in the tree must be
                      * preset before the visible subscriptions are setup.
                      */
                  RestorePreviousNodeStates(inventory);

                  // ensure the display remains constant by resubscribing in place of verticallyVisibleNodes
                  if (mSubscribeForActiveNodesOnly && mAllServicesAdded)
                     SubscribeForVisibleNodes();
               }
            }
         }

        // Sends a selection notification held back until the host node arrived.
        if (_node_Pending_SelectionChangeNotification != null)
            OnSelectionChanged();
        
        // A pending selection goes through once its ancestors are in the inventory data.
        if (mEntityPendingSelection != null 
            && IsAncestrallyAvailableInInventoryData(mEntityPendingSelection))
        {
                SelectedObject = mEntityPendingSelection;
                mEntityPendingSelection = null;
        }
      }

      /// <summary>
      /// This method is called by the parent when the page is no longer visible
      /// </summary>
      public override void OnViewHidden()
      {
         base.OnViewHidden();
         // Redraw optimizations stay off while hidden and come back on in OnViewShown.
         mTree.NeedRedrawOptimizations = false;
      }

      /// <summary>
      /// This method is called by the parent when the page becomes visible
      /// </summary>
      public override void OnViewShown()
      {
         base.OnViewShown();
         mTree.NeedRedrawOptimizations = true;
      }

      public override void SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing hitTest)
      {
         // Sizing from the top edge turns redraw optimizations off; any other edge turns them on.
         if (hitTest == EvteTo.CustomControls.Win32.HitTestSizing.Top)
         {
            mTree.NeedRedrawOptimizations = false;
         }
         else
         {
            mTree.NeedRedrawOptimizations = true;
         }
      }

      private void ProcessNode(InventoryTreeNode iTreeNode, InventoryTreeNode[] changedNodes)
      {
         /* Hack: To make standalone host's node go away once imported into a VC. */
         if (IsStandaloneHostSystem(iTreeNode) && ! iTreeNode.Owner.IsSingleHost)
         {
            // A standalone host in an inventory with more than one host has its node removed, and
            // its parent is processed in its place.
            RemoveNode(iTreeNode);
            if (iTreeNode.ParentNode == null)
               return;

            iTreeNode = iTreeNode.ParentNode;
         }

         if (iTreeNode == null)
            return;
         // An entity no longer in the inventory keeps its tree node, which is rebound to topology
         // data.
         if (!iTreeNode.ManagedObject.Service.Inventory.Contains(iTreeNode.ManagedObject))
         {
            RemoveInventoryNodeFromTree(iTreeNode);
            return;
         }

         TopologyNode parentDataNode = NavViewUtils.ParentNodeBasedOnViewType(iTreeNode, mTreeFilter);
         TreeNode parentTreeNode = this.GetNode(parentDataNode);

         if (parentTreeNode != null)
         {
            // A parent already in the tree drops a dummy it no longer needs.
            RemoveDummyChildIfNecessary(parentTreeNode);
         }

         if (parentTreeNode == null)
         {
            // When the parent has no tree node but is in this same batch, it is processed first,
            // so the child has somewhere to attach.
            foreach (InventoryTreeNode invtNode in changedNodes)
            {
               if (invtNode == parentDataNode)
               {
                  ProcessNode(invtNode, changedNodes);
                  parentTreeNode = this.GetNode(invtNode);
                  break;
               }
            }
         }

         // Masked nodes only restyle their non-masked ancestor.
         TopologyNode nonMaskedAncestor = NavViewUtils.NonMaskedAncestorIfMaskedNode(iTreeNode);
         TreeNode newTreeNode = null;

         // for Masked node (Template/VM or DesktopNode), include only if its non-masked ancestor is found.
         if (nonMaskedAncestor != null)
         {
            TopologyNode iNonMaskedAncestorNode = nonMaskedAncestor as TopologyNode;
            newTreeNode = this.GetNode(iNonMaskedAncestorNode);
            SetNodeParams(newTreeNode);
         }
         else // node is guaranteed to be not a masked node...
         {
            // Add this node to the tree
            newTreeNode = this.GetNode(iTreeNode);
            if (newTreeNode == null)
            {
               // A new node is attached under its view parent, if that parent is built.
               newTreeNode = AddNode(iTreeNode, parentDataNode);
            }
            else
            {
               NodeInfo nodeInfo = newTreeNode.Tag as NodeInfo;
               // An existing node is rebound to the changed data node and restyled. It is moved if
               // its parent changed, and removed if it no longer belongs.
               nodeInfo.Node = iTreeNode;
               SetNodeParams(newTreeNode);
               
               /* Parent change, if needed. */
               ProcessParentChangeIfAny(parentTreeNode, newTreeNode);
			      RemoveNodeIfBelongsNoMore(iTreeNode);
            }
         }

         // A node may match a pending expand or edit request made before it existed.
         ExpandNodeIfPending(newTreeNode);
         EditNodeIfPending(newTreeNode);
      }

      private void EditNodeIfPending(TreeNode treeNode)
      {
         if (treeNode == null
            || InventoryCommon.PendingEditObject == null)
         {
            return;
         }

         ManagedObject mo = NavViewUtils.ToManagedObject(treeNode);
         // The pending edit is made visible and started 300 ms later by the edit timer; the
         // request is cleared at once, so it runs only once.
         if (mo != null && mo == InventoryCommon.PendingEditObject)
         {
            treeNode.EnsureVisible();
            mPendingEditNode = treeNode;
            InventoryCommon.PendingEditObject = null;
            m_editTimer.Start();
         }
      }

      private void ExpandNodeIfPending(TreeNode treeNode)
      {
         if (treeNode == null
            || treeNode.IsExpanded
            || InventoryCommon.PendingExpandObject == null)
         {
            return;
         }

         ManagedObject mo = NavViewUtils.ToManagedObject(treeNode);
         // The expand request is honoured only for its own entity and is then cleared.
         if (mo != null && mo == InventoryCommon.PendingExpandObject)
         {
            ExpandNodeIfRepresented(mo);
            InventoryCommon.PendingExpandObject = null;
         }
      }
      
      private void ProcessParentChangeIfDvsNode(TopologyNode dvsNode)
      {
         if (dvsNode == null)
            return;

         // Every distributed port group in the switch's datacenter is moved to its current view
         // parent, when both nodes are built.
         InventoryData inventory = dvsNode.Entity.Service.Inventory;
         Topology topology = inventory.Topology;
         Datacenter datacenter = inventory.DatacenterFor[dvsNode.Parent];

         ICollection<DistributedVirtualPortgroup> portGroups =
            VmomiSupport.Inventory.Utils.AllDescendentsOfType<DistributedVirtualPortgroup>(datacenter);

         foreach (DistributedVirtualPortgroup portGroup in portGroups)
         {
            TopologyNode portGrpDataNode = topology.GetNode(portGroup);
            TopologyNode parentDataNodeForPortGrp = ParentNodeBasedOnViewType(portGrpDataNode);
            TreeNode parentTreeNodeForPortGrp = this.GetNode(parentDataNodeForPortGrp);
            TreeNode treeNode = this.GetNode(portGrpDataNode);
            if (parentTreeNodeForPortGrp != null && treeNode != null)
            {
               ProcessParentChangeIfAny(parentTreeNodeForPortGrp, treeNode);
            }
         }
      }

      /// <summary>
      /// Checks whether the ancestors of the entity are available in the inventory data.
      /// </summary>
      /// <param name="entity">Entity whose inventory node is to be tested for availability.</param>
      private bool IsDataNodeAncestrallyAvailable(ManagedObject entity)
      {
         // bail out if the node is null...
         if (entity == null)
            return false;

         // With the Folder bit on, ancestry is checked along the resource pool chain; otherwise
         // the inventory's default chain is used.
         bool requiresVmParent = Convert.ToBoolean(mTreeFilter & TreeFilters.Folder);

         PropertyPath vmParentPath = null;
         if (requiresVmParent)
            vmParentPath = MetaTypes.Vmomi.VirtualMachine.PropertyPath.ResourcePool;

         InventoryData inventory = entity.Service.Inventory;
         return inventory.IsAncestrallyAvailable(entity, vmParentPath);
      }
      
      /// <summary>
      /// Uses the TopologyNode to resolve the corresponding TreeNode and adds it to the parent
      /// tree node.
      /// </summary>
      /// <param name="node">The node to be added.</param>
      /// <param name="parentNode">The parent data node to which it is to be added</param>
      /// <returns>The TreeNode corresponding to the TopologyNode provided or null on failure</returns>
      private TreeNode AddNode(TopologyNode node, TopologyNode parentNode)
      {
         TreeNode treeNode = GetNode(node);
         // An existing tree node is returned unchanged, and a null data node returns null.
         if (treeNode != null || node == null)
            return treeNode;

         TreeNode parentTreeNode = this.GetNode(parentNode);
         // No parent tree node, a node outside the view, or a node hidden by a spec yields null
         // and builds nothing.
         if (parentTreeNode == null || ! BelongsInView(node) || ! PreferencesAllowShowing(node))
            return null;

         treeNode = BuildNode(node);
         // Only when the node was newly attached are a distributed switch's uplink port groups
         // moved.
         if (AddToParent(treeNode, parentTreeNode, true))
         {
            // If distributed virtual switch is hooked it may potentially change the parent of
            // a whole lot of port group nodes... So process this case here, otherwise we will get
            // stale nodes once the port group is migrated.
            ProcessNewDvsNode(node);
         }
         return treeNode;
      }

      private void ProcessNewDvsNode(TopologyNode node)
      {
         if (node != null && node.Entity is DistributedVirtualSwitch)
         {
            // Uplink port groups of a new distributed switch are reparented, since the switch can
            // change their view parents.
            DistributedVirtualPortgroupArray portgroups = node.Entity.Service.Inventory.Topology.UplinkPortgroupsOf((DistributedVirtualSwitch)node.Entity);
            if (portgroups != null)
            {
               foreach (DistributedVirtualPortgroup portGroup in portgroups)
               {
                  ReparentNodeIfNeeded(portGroup);
               }
            }
         }
      }

      /// <summary>
      /// Checks if the inventory node should be displayed in the active custom display spec,
      /// without actually checking for its availability (i.e. caller ensures the availability).
      /// </summary>
      /// <param name="node">Topology node to be compared.</param>
      /// <returns>False if node matches the update filter, true otherwise.</returns>
      private bool PreferencesAllowShowing(TopologyNode node)
      {
         if (node == null)
            return false;

         // Without publishers, nothing is hidden.
         if (_jointCustomDisplaySpecPublisher == null)
            return true;

         // If the object is in the custom display spec, don't add...
         CustomDisplaySpec spec = _jointCustomDisplaySpecPublisher.SpecFor(node.Entity);
         // Only a spec whose Visible is false hides a node; a missing spec allows it.
         if (spec != null && !spec.Visible)
            return false;

         return true;
      }

      private void ApplyCustomDisplaySpec(NodeInfo nodeInfo, CustomDisplaySpec displaySpec)
      {
         // An explicit spec wins. Otherwise the publisher is asked. Without a spec the node info
         // is left as it was, keeping its earlier connected flag and text.
         if (displaySpec == null)
         {
            if (_jointCustomDisplaySpecPublisher != null)
            {
               displaySpec = _jointCustomDisplaySpecPublisher.SpecFor(nodeInfo.Node.Entity);
               if (displaySpec == null)
                  return;
            }
            else // All nodes should be enabled...
            {
               return;
            }
         }

         // A spec's Enabled value drives how the node looks as connected, and its text becomes the
         // label suffix.
         nodeInfo.IsConnected = displaySpec.Enabled;
         nodeInfo.SupplementalText = displaySpec.SupplementalText;
      }

      /// <summary>
      /// Private worker method to add <paramref name="treeNode"/> to <paramref name="parentNode"/>.
      /// </summary>
      /// <param name="treeNode">TreeNode to add.</param>
      /// <param name="parentNode">Parent TreeNode to which <paramref name="treeNode"/> is to be added.</param>
      private bool AddToParent(TreeNode treeNode, TreeNode parentNode, bool needCheckContainment)
      {
         if (treeNode == null || parentNode == null)
            return false;
         // The containment check stops the same node being added twice under one parent.
         if (needCheckContainment && parentNode.Nodes.Contains(treeNode))
            return false;
         try
         {
            parentNode.Nodes.Add(treeNode);
            // A count of 2 means the first real child joined an existing dummy, which is then
            // removed.
            if (parentNode.Nodes.Count == 2)
            {
               // to remove the dummy node
               NavViewUtils.RemoveDummyChildNodeIfAny(parentNode);
            }
            return true;
         }
         catch
         {
            // TreeNodeCollection.Add throws for a node already in another place; that case returns
            // false.
            return false;
         }
      }

      /// <summary>
      /// Private worker method to remove a <paramref name="treeNode"/> from its parent, if any.
      /// </summary>
      /// <param name="treeNode">TreeNode to remove from its parent.</param>
      private bool RemoveFromParent(TreeNode treeNode)
      {
         // Root nodes have no parent and are never detached here.
         if (treeNode.Parent == null)
            return false;
         try
         {
            treeNode.Parent.Nodes.Remove(treeNode);
            return true;
         }
         catch
         {
            return false;
         }
      }

      private void ProcessParentChangeIfAny(TreeNode parentNode, TreeNode treeNode)
      {
         /* Parent change, if needed. */
         if (!mTree.Nodes.Contains(treeNode) && parentNode != treeNode.Parent)
         {
            // Root nodes are never moved. A null target parent only detaches the node.
            if (parentNode != null)
            {
               // also need to select the child while changing the parent or else treeview 
               // collapses all children when performing RemoveFromParent. 
               // Bug # 983670 - Templates and VMs are not displayed when renaming a folder.
               // So suppress the SelectionNotify event to avoid SelectedObject getting cleared.
               bool nodeIsSelected = mTree.SelectedNode == treeNode;
               // The suppression flag is saved so it can be put back after the node is moved.
               bool oldSuppressChangeHandler = mSuppressChangeHandler;
               if (nodeIsSelected)
               {
                  mSuppressChangeHandler = true;
               }

               RemoveFromParent(treeNode);

               AddToParent(treeNode, parentNode, true/*need to check containment*/);
               // With the tree's extended checkboxes on, a moved node starts unchecked.
               if (mTree.CheckBoxesEx)
                  mTree.SetNodeCheckedState(treeNode, false);

               if (nodeIsSelected)
               {
                  mTree.SelectedNode = treeNode;
                  mSuppressChangeHandler = oldSuppressChangeHandler;
               }

               // A moved distributed switch takes its port groups along to their new view parents.
               ProcessParentChangeIfDvsNode(((NodeInfo)treeNode.Tag).Node);
            }
            else
               RemoveFromParent(treeNode);
         }
      }

      private bool RemoveNodeIfBelongsNoMore(InventoryTreeNode node)
      {
		 // A node is removed when a spec hides it or its type leaves the view. A template whose
		 // parent no longer belongs in the view is removed too.
		 bool removeNode = ! PreferencesAllowShowing(node) || ! NodeTypeBelongsInView(node);

		 // Bug # 1120527 - VM nodes visibility not modified as per current display criteria
		 if (node.ManagedObject is VirtualMachine
			&& ((VirtualMachineNode)node).IsTemplate
			&& ! BelongsInView(node.ParentNode))
			removeNode = true;

		 if (removeNode)
		 {
			RemoveNode(node);
			return true;
         }

		 return false;
      }

      /// <summary>
      /// Recursively removes the corresponding TreeNode.
      /// </summary>
      /// <param name="iTreeNode">TopologyNode for which the corresponding TreeNode must be removed</param>
      public virtual void RemoveNode(TopologyNode iTreeNode)
      {
         // Null is ignored; otherwise the entity's tree node is removed.
         if (iTreeNode == null)
            return;
         // Remove the corresponding tree node...
         RemoveNode(iTreeNode.Entity);
      }

      private void RemoveNode(ManagedObject entity)
      {
         TreeNode treeNode = GetNode(entity);
         if (treeNode == null)
            return;

         TreeNode parentNode = treeNode.Parent;
         // Removes the subtree and its table entries. A parent left with no children gets a dummy
         // when it still has children to show.
         RemoveNode(treeNode);

         // it is possible that we have deleted our only child.
         // If this is the case, we should update cur tree node state.
         if (parentNode != null && parentNode.Nodes.Count == 0)
            CreateDummyChildNodeIfNecessary(parentNode);

         // The entity is removed from the table explicitly, after the subtree removal.
         mNodeTable.Remove(entity);

         if (mSettings != null)
         {
            // The expanded set is reloaded, since removing an expanded node may have changed the
            // saved settings.
            string serverUUID = mVimContext.Service.Inventory.Topology.Root.ServerUuid;
            mTempExpandedNodes = mSettings.GetUserExpandedNodeState(mTreeStyle, serverUUID);
         }
      }

      private void RemoveInventoryNodeFromTree(InventoryTreeNode iTreeNode)
      {
         // Reparenting runs first and may remove the node, for example a port group no longer
         // under its switch.
         ReparentNodeIfNeeded(iTreeNode.Entity);   // Handle special case of being a DVPort orphaned from DVS

         TreeNode existingTreeNode = this.GetNode(iTreeNode);
         TopologyNode newNode = iTreeNode.Owner.Topology.GetNode(iTreeNode.Entity);

         // When the topology still has the entity, the node stays in the tree, rebound to fresh
         // topology data and restyled; otherwise nothing more is done.
         if (existingTreeNode == null || newNode == null)
            return;

         NodeInfo newNodeInfo = new NodeInfoImpl();
         newNodeInfo.Node = newNode;
         existingTreeNode.Tag = newNodeInfo;

         SetNodeParams(existingTreeNode);
      }

      /// <summary>
      /// Checks if the NavView contains the specified entity with the same topology
      /// parent. If not, the node is removed. If it is already orphaned or if the
      /// parent is not loaded yet, we leave it alone.
      /// </summary>
      private void ReparentNodeIfNeeded(ManagedEntity entity)
      {
         TreeNode treeNode = GetNode(entity);
         // Unbuilt nodes and roots are left alone.
         if (treeNode == null || mTree.Nodes.Contains(treeNode))
            return;

         /* We already have this information... */
         TreeNode parentTreeNode = GetParentNodeUsingTopology(entity);
         // Under an expanded parent the node is moved; otherwise it is removed, and it returns
         // when that parent is expanded.
         if (parentTreeNode != null && parentTreeNode.IsExpanded)
         {
            ProcessParentChangeIfAny(parentTreeNode, treeNode);
            return;
         }

         RemoveNode(entity);
      }

      /// <summary>
      /// Recursively remove node. Useful when removing an entire tree
      /// </summary>
      private void RemoveNodeFromNodeTable(TreeNode node)
      {
         if (node == null)
            return;
         // Children first, then the node itself; unbound nodes are skipped.
         foreach (TreeNode childNode in node.Nodes)
            RemoveNodeFromNodeTable(childNode);

         TopologyNode topologyNode = GetNode(node);
         if (topologyNode != null)
            mNodeTable.Remove(topologyNode.Entity);
      }

      /// <summary>
      /// Removes a tree node along with its corresponding child tree nodes.
      /// Removal of a tree node and its corresponding children node directly has several side
      /// effects. Hence this function removes the corresponding topological nodes too,
      /// for children nodes, it relies on the TreeView itself to get rid of all child nodes.
      /// Conclusion, DO NOT REMOVE A TREE NODE DIRECTLY.
      /// </summary>
      /// <param name="treeNode">Tree node to be removed.</param>
      private void RemoveNode(TreeNode treeNode)
      {
         TopologyNode itnode = GetNode(treeNode);
         // Nodes not in the table, such as dummies and masked carriers, are just detached.
         if (itnode == null || !mNodeTable.Contains(itnode.Entity))
         {
            treeNode.Remove();
            return;
         }

         InventoryData inventory = itnode.Entity.Service.Inventory;
         InventoryInfo invtInfo = GetInventoryInfo(inventory);

         // Doesn't need to be the selected object necessarily.
         // Can be left behind since it is important for refresh cases only,
         // where selected object may not be the related object for the intended inventory.
         if (SelectedObject != null 
            && SelectedObject.ServerUuid == itnode.Entity.ServerUuid // for efficiency
            && ! itnode.Entity.Service.Connected)
         {
            // Set the root (current) node as the selected node (prior to removal).
            if (invtInfo.LatestSelectedNode == null)
               invtInfo.LatestSelectedNode = SelectedObject;
            // On a disconnected service with a selection on the same server, the selection is
            // remembered once and the root is selected. TryRefreshInventory later restores the
            // remembered node.
            SelectedObject = invtInfo.RootEntity;
         }

         // Removing the node also removes its subtree from the tree.
         treeNode.Remove();

         // Update the settings only if the tree was not removed due to a refresh or a removal of the inventory.
         if (mSettings != null && treeNode.IsExpanded)
         {
            if (invtInfo == null || ! invtInfo.NeedsRefresh)
               mSettings.UpdateUserExpandedNodeState(treeNode, mTreeStyle, false);
         }

         // The whole subtree leaves the table, so later lookups cannot return detached nodes.
         RemoveNodeFromNodeTable(treeNode);
      }

      /// <summary>
      /// Gets the corresponding TreeNode given a TopologyNode
      /// </summary>
      /// <param name="node">TopologyNode for which corresponding TreeNode is required.</param>
      private TreeNode GetNode(TopologyNode node)
      {
         // A null data node gives a null tree node.
         return (node != null ? GetNode(node.Entity) : null);
      }

      /// <summary>
      /// Gets the corresponding TreeNode given a ManagedEntity
      /// </summary>
      /// <param name="entity">ManagedEntity for which corresponding TreeNode is required.</param>
      public TreeNode GetNode(ManagedObject entity)
      {
         if (entity == null)
            return null;

         // Only nodes recorded in mNodeTable are found; masked and dummy nodes never are.
         if (mNodeTable.ContainsKey(entity))
            return mNodeTable[entity];

         return null;
      }

      /// <summary>
      /// Gets the corresponding TreeNode given a UUID
      /// </summary>
      /// <param name="uuid">Uuid for which corresponding TreeNode is required.</param>
      private TreeNode NodeByUuid(string uuid)
      {
         // The guid is resolved across every service in the group, and the entity is then looked
         // up in the table.
         ManagedObject entity = EntityByUuid(uuid);
         if (entity != null && mNodeTable.ContainsKey(entity))
            return mNodeTable[entity];

         return null;
      }

      private ManagedObject EntityByUuid(string uuid)
      {
         // Null or empty guids resolve to nothing.
         if (string.IsNullOrEmpty(uuid))
            return null;

         Service vimService = VimContext.Service;
         MultiServiceGroup group = ServiceManager.MultiServiceGroupFor(vimService);
         ManagedObject entity = VmomiSupport.Inventory.Utils.EntityByGuid(uuid, group);
         return entity;
      }

      private bool Contains(ManagedObject entity)
      {
         // True only for an entity that is in its inventory and has a tree node.
         if (entity == null)
            return false;

         InventoryData inventory = entity.Service.Inventory;
         if (!inventory.Contains(entity))
            return false;

         return mNodeTable.ContainsKey(entity);
      }

      /// <summary>
      /// Gets closest parent tree node for which a tree node is available.
      /// </summary>
      public TreeNode GetParentNode(TopologyNode iTreeNode)
      {
         // Uses the view parent, not the raw topology parent.
         TopologyNode parentNode = ParentNodeBasedOnViewType(iTreeNode);
         return (parentNode != null) ? this.GetNode(parentNode) : null;
      }

      /// <summary>
      /// Gets the parent tree node corresponding to an entity 
      /// purely based on the topology structure.
      /// </summary>
      /// <param name="entity">Entity to use as the child.</param>
      private TreeNode GetParentNodeUsingTopology(ManagedEntity entity)
      {
         // A null result means the entity has no topology node or no built parent.
         InventoryData inventory = entity.Service.Inventory;
         TopologyNode iTreeNode = inventory.Topology.GetNode(entity);
         return (iTreeNode != null) ? GetParentNode(iTreeNode) : null;
      }

      /// <summary>
      /// Gets the closest parent node of a topology node based on the current view type.
      /// </summary>
      /// <param name="tNode">TopologyNode for which the parent is to be retrieved.</param>
      protected TopologyNode ParentNodeBasedOnViewType(TopologyNode tNode)
      {
         // Nodes outside the view have no parent here.
         if (tNode == null || ! NodeTypeBelongsInView(tNode))
            return null;

         return NavViewUtils.ParentNodeBasedOnViewType(tNode, mTreeFilter);
      }

      protected virtual void OnSelectionChanged()
      {
         var node = GetNode(SelectedNode);
         if (node is ComputeResourceNode)
         {
            var cr = (ComputeResourceNode)node;
            // A compute resource whose host is still being imported holds back notification,
            // unless the inventory is single-host with no host yet.
            if (cr.HostSystemNode == null) // Compute-resource host currently being imported.
            {
               var inventory = cr.Owner;
               // Example: a multi-host inventory still importing a host defers the notification; a
               // single-host inventory with no host yet notifies at once.
               bool isSingleHostWithoutNode = inventory.IsSingleHost && inventory.SingleHost == null;
               // Bug 1071313: Last update to this node (host inventory node) will be informed
               // very soon. Meanwhile do not notify about selection update. Else it might result in
               // notifying listeners about partial selection and they receive duplicates.
               if (!isSingleHostWithoutNode)
               {
                  _node_Pending_SelectionChangeNotification = cr;
                  return;
               }
            }
         }
         _node_Pending_SelectionChangeNotification = null;

         // Subscribers are notified and the tree takes focus, unless a node move has suppressed
         // this.
         if (SelectionChanged != null && !mSuppressChangeHandler)
         {
            SelectionChanged(this);
            mTree.Select();
         }

         // A normal selection resets label suppression to false.
         mSuppressLabelEditing = false;

         // Ensure that we fetch any missing data from the server
         LoadSelectedNodeInventoryData();
      }

      private void LoadSelectedNodeInventoryData()
      {
         ManagedObject selectedEntity = SelectedObject;
         // Nothing is selected, or its ancestors are already loaded: nothing to fetch.
         if (selectedEntity == null || IsAncestrallyAvailableInInventoryData(selectedEntity))
            return;

         // CreateOperation captures the calling thread's SynchronizationContext, so the completion
         // below runs on that thread.
         AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

         // Ancestors load on a pool thread, and the node is processed back on the calling thread.
         // The empty array means no sibling batch exists. Failures are only traced.
         ThreadPool.QueueUserWorkItem(delegate(object o)
         {
            try
            {
               EnsureAncestrallyAvailable(selectedEntity, InvocationType.NonAsynchronous);

               // Update tree structure if necessary...
               InventoryTreeNode iTreeNode = selectedEntity.Service.Inventory.GetNode(selectedEntity);
               asyncOp.PostOperationCompleted(delegate
               {
                  ProcessNode(iTreeNode, new InventoryTreeNode[] {});
               }, null);
            }
            catch (Exception e)
            {
               Log.Trace(e);
            }
         });
      }

      protected virtual void OnTreeStyleChanged()
      {
         // Raised only when someone is subscribed, with null event args.
         if (TreeStyleChanged != null)
            TreeStyleChanged(this, null);
      }

      private void tree_AfterSelect(object sender, TreeViewEventArgs e)
      {
         // Ignored while selection events are off or nothing is selected.
         if (!mSelectionEventEnabled || SelectedNode == null)
            return;

         // Ensure that this function executes only when the selected entity still exists...
         TopologyNode node = ((NodeInfo)this.SelectedNode.Tag).Node;
         Topology topology = node.Entity.Service.Inventory.Topology;
         // A node whose entity has left the topology is neither reported nor saved.
         if (! topology.Exists(node.Entity))
            return;

         OnSelectionChanged();
         // Saves the selected guid for this style and server.
         UpdateUserSelectedNodeSetting(e.Node);
      }

      /// <summary>
      /// Given a node returns its type. The type corresponds directly to what is shown in the nav core
      /// if the node is null, Folder is returned
      /// </summary>
      /// <param name="node">The node to check</param>
      /// <returns>Its type or Folder if node is null</returns>
      public Util.Inventory.Types NodeType(TreeNode node)
      {
         if (node != null)
         {
            // Loaded entities are typed from the inventory; others from local information.
            ManagedObject entity = GetNode(node).Entity;
            if (entity.Service.Inventory.Contains(entity))
               return VpxClientCommon.Util.Inventory.GetType(entity);
            else
               return VpxClientCommon.Util.Inventory.GetTypeUsingLocalInfo(entity);
         }
         // A null node reports Folder.
         return Util.Inventory.Types.Folder;
      }

      private InventoryInfo GetInventoryInfo(InventoryData inventory)
      {
         InventoryInfo inventoryInfo = null;
         // Returns null before any inventory is added or for an unknown inventory.
         if (_inventoriesInfo != null)
            _inventoriesInfo.TryGetValue(inventory, out inventoryInfo);
         return inventoryInfo;
      }

      /// <summary>
      /// Per-inventory record: the root entity asked for, the root tree node built from it, the
      /// refresh flag, the selection to restore after a refresh, and the handler that follows the
      /// service's disposal.
      /// </summary>
      class InventoryInfo
      {
         readonly InventoryData _inventory;

         ManagedEntity _rootEntity;
         TreeNode _rootTreeNode;

         bool _needsRefresh;

         /// <summary>
         /// Set by RemoveNode(TreeNode) when a disconnect takes away the selection, and used and
         /// cleared by TryRefreshInventory.
         /// </summary>
         ManagedObject _latestSelectedNode;

         ServiceDisposeHandler _disposeHandler;

         public InventoryInfo(InventoryData inventory)
         {
            _inventory = inventory;
         }

         public ManagedEntity RootEntity
         {
            get { return _rootEntity; }
            set { _rootEntity = value; }
         }

         public TreeNode RootTreeNode
         {
            get { return _rootTreeNode; }
            set { _rootTreeNode = value; }
         }

         public InventoryData Inventory
         {
            get { return _inventory; }
         }

         public ManagedObject LatestSelectedNode
         {
            get { return _latestSelectedNode; }
            set { _latestSelectedNode = value; }
         }

         public bool NeedsRefresh
         {
            get { return _needsRefresh; }
            set { _needsRefresh = value; }
         }

         public ServiceDisposeHandler DisposeHandler
         {
            get { return _disposeHandler; }
            set { _disposeHandler = value; }
         }
      }

      /// <summary>
      /// Private class to handle ServiceDisposing eventArgs for the <see cref="NavView"/>
      /// </summary>
      class ServiceDisposeHandler : IDisposable
      {
         /// <summary>
         /// Whichever comes first, the service disposing or the view being disposed, runs Dispose.
         /// Dispose detaches both handlers and nulls the fields, so later calls do nothing.
         /// </summary>
         NavView _navView;
         Service _service;

         public ServiceDisposeHandler(NavView navView, Service s)
         {
            _navView = navView;
            _service = s;
            // Subscribes at once, so the handler is active as soon as it is built.
            HandleDispose();
         }

         private void HandleDispose()
         {
            _service.Disposing += OnServiceDisposing;
            _navView.Disposed += OnNavViewDisposed;
         }

         private void OnNavViewDisposed(object sender, EventArgs e)
         {
            Dispose();
         }

         private void OnServiceDisposing()
         {
            // After Dispose, the fields are null and this returns at once.
            if (_service == null || _navView == null)
               return;

            try
            {
               // The inventory leaves the view first. A context using this service then switches
               // to another registered inventory's service, or is cleared, which clears the whole
               // view.
               _navView.RemoveInventory(_service.Inventory);

               EvteTo.Vim.Ui.Framework.VimContextImpl context = _navView.VimContext as EvteTo.Vim.Ui.Framework.VimContextImpl;
               if (context == null)
                  return;

               if (context.Service == null || context.Service != _service)
                  return;

               // Change service in the context to the next available one, if available... 
               if (_navView._inventoriesInfo != null)
               foreach (InventoryData inventory in _navView._inventoriesInfo.Keys)
               {
                  if (inventory.Service != _service)
                  {
                     context.Service = inventory.Service;
                     return;
                  }
               }

               // ... else, just clear it altogether.
               _navView.VimContext = null;
            }
            finally
            {
               // Runs even when the context is left alone, so the handler always detaches.
               Dispose();
            }
         }

         public void Dispose()
         {
            if (_service == null || _navView == null)
               return;

            _service.Disposing -= OnServiceDisposing;
            _navView.Disposed -= OnNavViewDisposed;
            
            _service = null;
            _navView = null;
         }
      }

      private static TopologyNode GetNode(TreeNode node)
      {
         if (node == null)
            return null;

         // Assumes the tag is a NodeInfo; null input gives null.
         return ((NodeInfo)node.Tag).Node;
      }

      private static bool IsNameValid(string name, ManagedEntity entity)
      {
         if (entity == null)
            return false;
         string errorMsg = String.Empty;
         // An invalid name shows an error dialog before false is returned.
         bool isValid = Util.Helper.ValidateEntityName(name, entity.GetType(), entity, ref errorMsg);
         if (!isValid)
            Util.Dialogs.ShowError(errorMsg, VpxClientCommonStrings.Common_Util_Error);
         return isValid;
      }

      private void tree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
      {
         if (e.Node == null)
            return;

         TopologyNode node = ((NodeInfo)e.Node.Tag).Node;
         if (node == null)
            return;

         try
         {
            Cursor.Current = Cursors.WaitCursor;

            string origName = node.Name;
            // A null, blank or unchanged label cancels the edit without a rename.
            if (e.Label == null || e.Label.Trim() == "" || e.Label.Trim() == origName)
            {
               e.CancelEdit = true;
               return;
            }

            string newName = e.Label.Trim();

            // RenameIfVcRoot handles root nodes it recognises; every other entity is validated and
            // renamed through a task.
            if (!NavViewUtils.RenameIfVcRoot(node, newName))
            {
               if (node.Entity != null)
               {
                  ManagedEntity entity = node.Entity;

                  if (!IsNameValid(newName, entity))
                  {
                     e.CancelEdit = true;
                     return;
                  }
                  // The label keeps the typed text while the task runs; OnRenameComplete puts back
                  // the entity's name if the task fails.
                  Task task = entity.Rename(newName);
                  TaskMonitor.Watch(task, new TaskMonitor.TaskCompletionHandler(OnRenameComplete), TaskMonitor.Options.ShowResult);
               }
            }
         }
         catch (Exception ex)
         {
            // A failure cancels the edit and sets the flag, so the next BeforeSelect cancels the
            // move away, and the message shows in the tree.
            e.CancelEdit = true;
            m_inlineEditFailed = true;
            mTree.DoDisplayMessage(ex.Message);
         }
         finally
         {
            Cursor.Current = Cursors.Arrow;
         }
      }

      private void OnRenameComplete(TaskMonitor tm)
      {
         TaskInfo tki = tm.TaskInfo;
         try
         {
            // Only failed renames are undone, by putting back the name the task info reports.
            if (tki.State_ == TaskInfo.State.error)
            {
               TreeNode node = this.GetNode((TopologyNode)tki.Entity.Service.Inventory.GetNode(tki.Entity));
               if (node != null)
               {
                  node.Text = tki.EntityName;
               }
            }
         }
         catch (Exception ex)
         {
            Util.Dialogs.ShowException(ex);
         }
      }

      private void RefreshInventoryRootNode(InventoryData inventory)
      {
         // Does nothing before any inventory is added. A null inventory restyles every root;
         // otherwise only the matching root.
         if (_inventoriesInfo == null)
         {
            return;
         }

         if (inventory == null)
         {
            foreach (InventoryInfo info in _inventoriesInfo.Values)
            {
               SetNodeParams(info.RootTreeNode);
            }
         }
         else
         {
            InventoryInfo info;
            _inventoriesInfo.TryGetValue(inventory, out info);
            if (info != null)
            {
               SetNodeParams(info.RootTreeNode);
            }
         }
      }

      /// <summary>
      /// Clear and re-populate the tree
      /// </summary>
      public virtual void RefreshTree()
      {
         // Clearing the table makes every node be built again; only root levels are built, and
         // saved expansion is restored within each inventory build.
         mTree.Nodes.Clear();
         mNodeTable.Clear();

         if (_inventoriesInfo != null)
         {
            foreach (InventoryData inventory in _inventoriesInfo.Keys)
               BuildInventoryTree(inventory, _inventoriesInfo[inventory].RootEntity);
         
            // If nothing is selected after the rebuild, the first root is selected.
            if(mTree.SelectedNode == null && mTree.Nodes.Count > 0)
   	            mTree.SelectedNode = mTree.Nodes[0];
         }
      }

      /// <summary>
      /// Clears the node from the tree and reloads the node.
      /// </summary>
      /// <param name="treeNode">The TreeNode to be refreshed</param>
      public void RefreshNode(TreeNode treeNode)
      {
         // Root nodes and nodes from other trees are ignored.
         if (treeNode == null
            || treeNode.Parent == null
            || treeNode.TreeView != mTree)
         {
            return;
         }

         ManagedObject entity = SelectedObject;
         TreeNode parentNode = treeNode.Parent;

         // avoid changed events because we cause spurious ones by selecting
         // and re-parenting nodes.
         bool oldSuppressChangeHandler = mSuppressChangeHandler;
         // Notifications are suppressed while the node is detached, attached again, restyled and
         // reselected, and the flag is restored in finally.
         mSuppressChangeHandler = true;

         try
         {
            RemoveFromParent(treeNode);
            AddToParent(treeNode, parentNode, true);
            SetNodeParams(treeNode, null);
            SelectedObject = entity;
         }
         finally
         {
            mSuppressChangeHandler = oldSuppressChangeHandler;
         }
      }

      private void mTree_KeyDown(object sender, KeyEventArgs e)
      {
         // F5 rebuilds the whole tree. F2 and Delete rename or remove, but not in selection-only
         // mode. Every key is then passed on to the control's own handler.
         if (e.KeyData == Keys.F5)
         {
            RefreshTree();
         }
         else if (e.KeyData == Keys.F2 && ! mTree.IsSelectionOnly)
         {
            // The key binding here is different from that in the NavCore due to the
            // limitation of the TrreView control.
            // In the original NavCore/Vnetman/Drole implementation, the up/down arrow trapping
            // could not be implemented due to the limitation of the HWND TreeView in
            // VBotoolkit, which is used in those modules, because the HWND control does
            // not provide the up-down arrow key windows notifications.
            // So the up/down arrow key bindings were not supported to avoid confusion.
            // Whereas for the vpxcanvas, ALL keybindings except for "Enter" as opposed to the NavCore, are available.
            DoRename();
         }
         else if (e.KeyData == Keys.Delete && ! mTree.IsSelectionOnly)
         {
            DoRemove();
         }

         this.OnKeyDown(e);
      }

      private void TestVcAdd()
      {
          try
          {
              FormAddVc dlgAdd = new FormAddVc();
              if (dlgAdd.ShowDialog() == DialogResult.OK)
              {
                  ClientSpec spec = EvteTo.Vim.Client.VimClient.CreateClientSpec();
                  VcService vcService = ServiceManager.NewVcService(spec);

                  LoginSpec lSpec;
                  lSpec = ServiceManager.NewLoginSpec();

                  lSpec.Password = dlgAdd.Password;
                  lSpec.UserName = dlgAdd.Username;

                  lSpec.Url = new Uri("https://" + dlgAdd.Server + "/sdk");

                  LoginCompletedEventHandler handler = delegate(LoginWorker worker, LoginCompletedEventArgs args)
                  {
                      if (args.CompletionStatus == LoginCompletionStatus.Success)
                          AddInventory(vcService.Inventory);
                  };
                  vcService.StartLogin(lSpec, handler, false);
              }
          }
          catch (Exception e)
          {
              Dialogs.ShowException(e);
          }
      }

      public override bool DoRemove()
      {
         // Acts only when the tree has focus, editing is allowed and a node is selected.
         if (!mTree.Focused || mTree.IsSelectionOnly || mTree.SelectedNode == null)
            return false;

         ManagedObject entity = ((NodeInfo)mTree.SelectedNode.Tag).Node.Entity;
         
         // Type checks run in order and the first match wins. Datastores, port groups and switches
         // each go through their own checks; plain networks are never removed here.
         if (entity is Datastore)
         {
            if (Helper.CanRemoveDatastore(entity as Datastore, true))
               return Helper.DestroyDatastore(entity as Datastore);
         }

         else if (entity is DistributedVirtualPortgroup)
         {
            DistributedVirtualPortgroup dvp = entity as DistributedVirtualPortgroup;
            if (Helper.ShowRemoveCommandInDVPortGroup(dvp))
               return Helper.DestroyDvPortGroup(dvp);
         }

         else if (entity is DistributedVirtualSwitch)
         {
            DistributedVirtualSwitch dvs = entity as DistributedVirtualSwitch;
            if (Helper.ShowRemoveCommandInDVS(dvs))
               return Helper.DestroyManagedEntity(dvs, null);
         }
         else if (entity is Network)
         {
            return false;
         }
         else if (entity is ManagedEntity)
         {
            // Roots and entities that fail verification are refused.
            if (Helper.IsRootNode(entity.Service, entity) || ! NavViewUtils.VerifyManagedEntityOperation(entity as ManagedEntity))
               return false;
            if (entity is VirtualMachine)
            {
               // Subscribers hear about a VM, folder or other entity before its removal command
               // runs.
               if (OnRemoveManagedObject != null)
                  OnRemoveManagedObject(entity);
               return UiCommands.VirtualMachine.Remove(entity as VirtualMachine,false,null);
            }
            else if (entity is Folder)
            {
               if (OnRemoveManagedObject != null)
                  OnRemoveManagedObject(entity);
               return UiCommands.Folder.Remove(entity as Folder);
            }
            if (OnRemoveManagedObject != null)
               OnRemoveManagedObject(entity);
            return Helper.DestroyManagedEntity(entity as ManagedEntity, null);
         }
         
         return false;
      }
      
      public override bool DoRename()
      {
         if (mTree.Focused && !mTree.IsSelectionOnly)
         {
            ManagedObject entity = ((NodeInfo)mTree.SelectedNode.Tag).Node.Entity;
            // The root of a single-host inventory cannot be renamed.
            if (entity is ManagedEntity
                   && ((ManagedEntity)entity).Service.Inventory.IsSingleHost &&  Helper.IsRootNode(entity.Service, entity))
               return false;

            return DoBeginEdit(mTree.SelectedNode);
         }

         return false;
      }

      public bool DoBeginEdit(TreeNode node)
      {
         // BeginEdit raises BeforeLabelEdit, which may still cancel.
         if (!node.IsEditing && !mTree.IsSelectionOnly)  
         {
            node.BeginEdit();
            return true;
         }

         return false;
      }

      private void mTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
      {
         // A suppressed edit is cancelled once and the flag goes back to false.
         if (mSuppressLabelEditing == true)
         {
            e.CancelEdit = true;
            mSuppressLabelEditing = false;
            return;
         }

         NodeInfo nodeInfo = (NodeInfo)e.Node.Tag;

         // Missing node data cancels the edit and logs which part is missing.
         string errorMsg = (nodeInfo == null) ? "NodeInfo object is null" :
                           (nodeInfo.Node == null) ? "NodeInfo.Node is null" :
                           (nodeInfo.Node.Entity == null) ? "NodeInfo.Node.Entity is null" :
                           null;
         if (!string.IsNullOrEmpty(errorMsg))
         {
            Log.Trace(string.Format("NavView.mTree_BeforeLabelEdit: {0} for tree node: `{1}`. Disallowing label edit due to missing TopologyNode information.", errorMsg, e.Node.Text));
            e.CancelEdit = true;
            return;
         }

         ManagedObject entity = nodeInfo.Node.Entity;

         // Hosts and exact Network instances are never renamed. Switches and port groups follow
         // helper rules, datastores need the rename privilege, and other entities need rename
         // enabled and verification.
         if (Helper.IsHostSystem(entity) || entity.GetType() == typeof(Network))
         {
            e.CancelEdit = true;
         }
         else if (entity is DistributedVirtualSwitch)
         {
            DistributedVirtualSwitch dvs = entity as DistributedVirtualSwitch;
            e.CancelEdit = ! Helper.ShowRenameCommandInDVS(dvs);
         }
         else if (entity is DistributedVirtualPortgroup)
         {
            DistributedVirtualPortgroup dvs = entity as DistributedVirtualPortgroup;
            e.CancelEdit = ! Helper.ShowRenameCommandInDVPg(dvs);
         }
         else if (entity is Datastore)
         {
            e.CancelEdit = ! Helper.CheckPrivilegeOnEntity((ManagedEntity)entity, PrivilegeIds.Datastore.Rename);
         }
         // Bug 1018951  Don't allow to edit the root folder
         else if (entity is ManagedEntity)
         {
            e.CancelEdit = !Helper.HasRenameEnabled((ManagedEntity)entity) || !NavViewUtils.VerifyManagedEntityOperation(entity as ManagedEntity);
         }
      }

      public bool IsEditing()
      {
         return mTree.SelectedNode != null && mTree.SelectedNode.IsEditing;
      }

      public override ArrayList GetCurrSelectionObject(bool ignoreFocus)
      {
         if (mTree.SelectedNode != null 
            && !mTree.SelectedNode.IsEditing
         )  
         {
            TopologyNode node = ((NodeInfo)mTree.SelectedNode.Tag).Node;
            // Returns the single selected entity, or null while nothing is selected or an edit is
            // in progress.
            return new ArrayList (1) {node.Entity};
         }

         return null;
      }

      public override void ViewActivated()
      {
         base.ViewActivated();
         mTree.Select();
      }

      void OnEditTimer(object sender, EventArgs e)
      {
         // One-shot: it stops before editing the node that EditNodeIfPending stored.
         m_editTimer.Stop();
         DoBeginEdit(mPendingEditNode);
      }

      private void mTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
      {
         // Dummy nodes cannot be selected.
         if (NavViewUtils.IsDummyNode(e.Node))
         {
            e.Cancel = true;
            return;
         }

         if (mTree.SelectedNode != null && mTree.SelectedNode.IsEditing)
         {
            mTree.SelectedNode.EndEdit(false);
            // An edit in progress is committed first. If that commit failed in
            // tree_AfterLabelEdit, the selection change is cancelled, and the flag is reset either
            // way.
            if (m_inlineEditFailed)
            {
               e.Cancel = true;
            }
            m_inlineEditFailed = false;
         }
      }

      public NodeInfo InfoForSelectedNode
      {
         get
         {
            // Returns an empty NodeInfoImpl instead of null when nothing is selected.
            if (mTree.SelectedNode == null)
               return new NodeInfoImpl();
            return (NodeInfo)mTree.SelectedNode.Tag;
         }
      }
      
      private void mTree_BeforeExpandCollapse(object sender, TreeViewCancelEventArgs e)
      {
         TreeNode treeNode = e.Node;
         TopologyNode node = ((NodeInfo)treeNode.Tag).Node;
         if (node == null)
            return;

         // A node that is collapsed now is about to expand.
         bool expand = ! treeNode.IsExpanded;

         // Update dynamically loaded tree contents
         SetChildrenSubscription(node, expand);

         // On expand, expanded descendants subscribe again, since they stay expanded inside the
         // collapsed branch. On collapse, the whole subtree is saved as collapsed.
         if (expand)
         {
            SetSubscriptionForExpandedDescendents(treeNode);
         }
         else
         {
            UpdateUserExpandedNodeStateForSubtree(treeNode, false);
         }
      }

      private void mTree_AfterExpandCollapse(object sender, TreeViewEventArgs e)
      {
         NodeType(e.Node);
         int imageIndex = 0;

         NodeInfo nodeInfo = e.Node.Tag as NodeInfo;
         // The icon index is worked out again from the node, which is now expanded or collapsed,
         // and assigned only when it differs.
         imageIndex = NavViewUtils.ImageIndexForNode(nodeInfo.Node, e.Node);
         if (imageIndex != e.Node.ImageIndex)
         {
            e.Node.ImageIndex = imageIndex;
            e.Node.SelectedImageIndex = imageIndex;
         }

         /* remember the expanded state of the root TreeNode */
         if (mSettings != null)
         {
            // Saves the node's new state. After a collapse, inventories that do not retrieve
            // everything get a dummy back on the collapsed node.
            mSettings.UpdateUserExpandedNodeState(e.Node, mTreeStyle);
         }

         /* Add Dummy node, on collapse, if it doesn't exist. */
         if (! nodeInfo.Node.Entity.Service.Inventory.RetrievesEntireInventory && ! e.Node.IsExpanded)
            CreateDummyChildNodeIfNecessary(e.Node);
      }

      private void UpdateUserExpandedNodeStateForSubtree(TreeNode treeNode, bool expanded)
      {
         if (treeNode == null)
            return;

         // Recurses only into expanded children that have children.
         mSettings.UpdateUserExpandedNodeState(treeNode, mTreeStyle, expanded);
         foreach (TreeNode childNode in treeNode.Nodes)
         {
            if (childNode.IsExpanded && childNode.Nodes.Count > 0)
            {
               UpdateUserExpandedNodeStateForSubtree(childNode, expanded);
            }
         }
      }

      protected override void OnSplitterMouseDown(object sender, MouseEventArgs e)
      {
         //Commit editing or cancel editing to prevent user from panicking due to not able to edit in the tree
         //because the mouse click is on the splitter control
         //Bug 1122495: [Navigator] Can't drag the splitter between tree control and right view control in 8.0. 
         //Please refer to NavTree.mTree_AfterLabelEdit
         if (IsEditing())
         {
            // An edit in progress is committed, not cancelled, before the splitter handles the
            // mouse.
            mTree.SelectedNode.EndEdit(false); //do not cancel editing to keep it consistent with the current behavior of switching nav view 
         }

         base.OnSplitterMouseDown(sender, e);
      }

      private void mButtonCustomDownArrow_MouseEnter(object sender, EventArgs e)
      {
         // The custom button shows the hover state while the arrow is hovered, unless it is
         // already down.
         if (mButtonCustom.State != EvteTo.CustomControls.ButtonState.Down)
            mButtonCustom.State = EvteTo.CustomControls.ButtonState.Over;
      }

      private void mButtonCustomDownArrow_MouseLeave(object sender, EventArgs e)
      {
         if (mButtonCustom.State != EvteTo.CustomControls.ButtonState.Down)
            mButtonCustom.State = EvteTo.CustomControls.ButtonState.Normal;
      }

      private void ShowDropdownMenu(Point pt)
      {
         ContextMenuStrip cm = new EvteTo.CustomControls.ContextMenuStripEx();

         // The dropdown offers the Datastores and Networks styles, each stored in its item's Tag.
         AddDropdownMenuItem(cm, VpxClientCommonStrings.NWz_HostClusterPage_Datastores, TreeStyles.Datastores);
         AddDropdownMenuItem(cm, VpxClientCommonStrings.NWz_HostClusterPage_Networks, TreeStyles.Networks);

         cm.Show(this, pt);
      }

      private void AddDropdownMenuItem(ContextMenuStrip cm, string text, TreeStyles style)
      {
         EvteTo.CustomControls.ToolStripMenuItemEx tsmiNew = new EvteTo.CustomControls.ToolStripMenuItemEx();
         tsmiNew.Text = text;
         tsmiNew.Tag = style;
         tsmiNew.Click += new EventHandler(DropdownMenuItem_Click);
         cm.Items.Add(tsmiNew);
      }

      private void DropdownMenuItem_Click(object sender, EventArgs e)
      {
         EvteTo.CustomControls.ToolStripMenuItemEx tsmiClicked = (EvteTo.CustomControls.ToolStripMenuItemEx)sender;

         // Switching happens only when the style differs.
         if (TreeStyle != (TreeStyles)tsmiClicked.Tag)
         {
            TreeStyle = (TreeStyles)tsmiClicked.Tag;
            RefreshTree();
         }
      }

      private void OnDomainButtonClick(object sender, EventArgs e)
      {
         Button button = (Button)sender;
         // Physical and virtual switch styles and rebuild. Custom and its arrow both open the menu
         // below the custom button.
         if (button == mButtonPhysical)
         {
            this.TreeStyle = TreeStyles.Hosts;
            RefreshTree();
         }
         else if (button == mButtonVirtual)
         {
            this.TreeStyle = TreeStyles.VmTemplateFolders;
            RefreshTree();
         }
         else if (button == mButtonCustom)
         {
            ShowDropdownMenu(new Point(mButtonCustom.Left, mButtonCustom.Bottom));
         }
         else if (button == mButtonCustomDownArrow)
         {
            ShowDropdownMenu(new Point(mButtonCustom.Left, mButtonCustom.Bottom));
         }

      }

      private void RefreshDomainButtons()
      {
         // All three buttons are reset first. Datastores, Networks and Custom press the custom
         // button; other styles leave every button normal.
         mButtonPhysical.State = EvteTo.CustomControls.ButtonState.Normal;
         mButtonVirtual.State = EvteTo.CustomControls.ButtonState.Normal;
         mButtonCustom.State = EvteTo.CustomControls.ButtonState.Normal;

         switch (TreeStyle)
         {
            case TreeStyles.Hosts:
               mButtonPhysical.State = EvteTo.CustomControls.ButtonState.Down;
               break;

            case TreeStyles.VmTemplateFolders:
               mButtonVirtual.State = EvteTo.CustomControls.ButtonState.Down;
               break;

            case TreeStyles.Datastores:
            case TreeStyles.Networks:
            case TreeStyles.Custom:
               mButtonCustom.State = EvteTo.CustomControls.ButtonState.Down;
               break;
         }
      }

      private void mTree_Enter(object sender, EventArgs e)
      {
         // With a node selected, entering the tree sets suppression to whether the flag had a
         // value: null becomes false, while false or true becomes true, which cancels the next
         // label edit.
         if (mTree.SelectedNode != null)
            mSuppressLabelEditing = mSuppressLabelEditing.HasValue;
      }
   }
}
