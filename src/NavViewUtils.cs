/*
 * Supports an inventory navigation tree over a virtual-infrastructure inventory. It decides which
 * entities or nodes a tree node stands for when it is expanded, because some levels are masked and
 * never drawn: a datacenter's root folders, a standalone compute resource, and its root resource
 * pool. It manages placeholder "dummy" children so an expander can show before real children load.
 * It chooses image indices and supplemental text from entity type, status and alarms, and finds
 * the parent a node is drawn under in a given view. It also subscribes visible nodes to child
 * data. Image state is shared in two static fields that GetImageList fills, and later icon lookups
 * depend on it having run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Vim = Vmomi;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VmomiSupport;
using VmomiSupport.Inventory;
using VpxClientCommon.Util;
using Type = VpxClientCommon.Util.Inventory.Types;
using VpxClientCommon.Localization;
using Vmomi;

namespace VpxClientCommon
{
   public class NavViewUtils
   {
      /// <summary>
      /// Returns the entities whose children appear directly under this entity in the tree. A
      /// cluster yields itself plus its root resource pool. A standalone compute resource yields
      /// only its resource pool, so the compute resource level is skipped. A datacenter defers to
      /// the overload below. Any other entity yields just itself. A null entity gives an empty
      /// list, never null.
      /// </summary>
      internal static List<Vim.ManagedEntity> EntitiesToExpandWhenExpanding(Vim.ManagedEntity entity, TreeFilters treeFilter)
      {
         List<Vim.ManagedEntity> entities = new List<Vim.ManagedEntity>(2);
         if (entity == null) {
            return entities;
         }
         Topology topology = entity.Service.Inventory.Topology;

         // The cluster test must come before the ComputeResource test: a cluster is also a
         // ComputeResource, so with the order reversed clusters would lose their own entry.
         if (entity is Vim.ClusterComputeResource) {
            // expand cluster and its rootresource pool
            entities.Add(entity);
            AddIfNonNull<Vim.ManagedEntity>(entities, entity);
            // AnyChildOfType may find no resource pool, which is why the result goes through
            // AddIfNonNull instead of Add.
            entity = entity.AnyChildOfType<Vim.ResourcePool>();
            AddIfNonNull<Vim.ManagedEntity>(entities, entity);
            return entities;
         }

         // A non-cluster compute resource contributes only its pool. If it has no pool child, the
         // returned list is empty rather than holding the compute resource.
         if (entity is Vim.ComputeResource) { // single host: expand host rp, else (non single host) expand its +
            // Expand rp 
            entity = entity.AnyChildOfType<Vim.ResourcePool>();
            AddIfNonNull<Vim.ManagedEntity>(entities, entity);
            return entities;
         }

         // The cast makes overload resolution pick the private Datacenter overload. Without it the
         // call would bind to this method again and recurse without end.
         if (entity is Vim.Datacenter) {
            // we have to compute locally because we don't want to show rps?
            return EntitiesToExpandWhenExpanding((Vim.Datacenter)entity, treeFilter);
         }

         entities.Add(entity);
         return entities;
      }

      /// <summary>
      /// Scans the datacenter's direct children once, sorts the Folder children by the entity type
      /// they hold, then adds the folders the filter allows in the fixed order VM, host, datastore,
      /// network.
      /// </summary>
      private static List<Vim.ManagedEntity> EntitiesToExpandWhenExpanding(Vim.Datacenter dc, TreeFilters treeFilter)
      {
         List<Vim.ManagedEntity> entities = new List<Vim.ManagedEntity>(2);
         if (dc == null) {
            return entities;
         }
         Topology topology = dc.Service.Inventory.Topology;
         IList<Vim.ManagedEntity> children = topology.ChildrenOf(dc);

         Vim.ManagedEntity vmFolder = null, hostFolder = null, dsFolder = null, nwFolder = null;
         foreach (Vim.ManagedEntity child in children) {
            if (child is Vim.Folder) {
               // A folder holding StoragePods counts as the datastore folder. If two folders map
               // to the same slot, the later child in the list wins.
               System.Type folderType = topology.ChildTypeOf((Vim.Folder)child);
               if (folderType == typeof(Vim.VirtualMachine)) {
                  vmFolder = child;
               } else if (folderType == typeof(Vim.ComputeResource)) {
                  hostFolder = child;
               } else if (folderType == typeof(Vim.Datastore) || folderType == typeof(Vim.StoragePod)) {
                  dsFolder = child;
               } else if (folderType == typeof(Vim.Network)) {
                  nwFolder = child;
               }
            }
         }

         // Each flag adds at most one folder. A filter with none of the four folder flags returns
         // an empty list even when the folders exist.
         if ((treeFilter & TreeFilters.VMFolders) != 0) {
            AddIfNonNull<Vim.ManagedEntity>(entities, vmFolder);
         }
         if ((treeFilter & TreeFilters.HostFolders) != 0) {
            AddIfNonNull<Vim.ManagedEntity>(entities, hostFolder);
         }
         if ((treeFilter & TreeFilters.OtherFolders) != 0) {
            AddIfNonNull<Vim.ManagedEntity>(entities, dsFolder);
         }
         if ((treeFilter & TreeFilters.NetworkFolders) != 0) {
            AddIfNonNull<Vim.ManagedEntity>(entities, nwFolder);
         }
         return entities;
      }

      /// <summary>
      /// Picks the expansion targets for any topology node. When the inventory retrieves
      /// everything, the node alone is returned. Otherwise an inventory node is preferred, because
      /// it carries cached root pool and root folder links, and the topology is the fallback. A
      /// null node yields an empty array.
      /// </summary>
      internal static TopologyNode[] NodesToExpandWhenExpanding(TopologyNode node, TreeFilters treeFilter)
      {
         if (node == null) {
            return new TopologyNode[] { }; // NodesToExpandWhenExpanding does not understand null node
         }

         // The node's Entity must be non-null here, since its Service is read before any other
         // check.
         InventoryData inventory = node.Entity.Service.Inventory;
         if (inventory.RetrievesEntireInventory) {
            return new TopologyNode[] { node };
         }

         Vim.ManagedEntity entity = node.Entity;
         // A plain topology node is swapped for the inventory's node of the same entity when one
         // exists, so the richer inventory path below can be used.
         if (!(node is InventoryTreeNode) && inventory.Contains(entity)) {
            node = inventory.GetNode(entity); // find the inventory node if the node is a topology node
         }

         if (node is InventoryTreeNode) {
            return ComputeExpansionNodesUsingInventory((InventoryTreeNode)node, treeFilter);
         } else {
            return ComputeExpansionNodesUsingTopology(node, treeFilter);
         }
      }

      /// <summary>
      /// Public entry for inventory nodes. It skips the topology fallback and goes straight to the
      /// inventory-based computation.
      /// </summary>
      public static InventoryTreeNode[] NodesToExpandWhenExpanding(InventoryTreeNode node, TreeFilters treeFilter)
      {
         return ComputeExpansionNodesUsingInventory(node, treeFilter);
      }

      /// <summary>
      /// Inventory-node version of the expansion rules. A compute resource node yields its root
      /// resource pool only, a cluster node yields itself then its root pool, and a datacenter node
      /// yields its root folders per filter flag. Every other node yields itself.
      /// </summary>
      private static InventoryTreeNode[] ComputeExpansionNodesUsingInventory(InventoryTreeNode node, TreeFilters treeFilter)
      {
         if (node == null) {
            return new InventoryTreeNode[] { }; // NodesToExpandWhenExpanding does not understand null node
         }
         // When the owning inventory retrieves the whole tree, no level is skipped and the node
         // alone is returned.
         if (node.Owner.RetrievesEntireInventory) {
            return new InventoryTreeNode[] { node };
         }

         List<InventoryTreeNode> nodes = new List<InventoryTreeNode>(2);
         if (node is ComputeResourceNode) { // single host: rp, empty else(non single host): host, rp
            node = (node as ComputeResourceNode).RootResourcePool;
            AddIfNonNull<InventoryTreeNode>(nodes, node);
         } else if (node is ClusterNode) {
            nodes.Add(node);
            node = (node as ClusterNode).RootResourcePool;
            AddIfNonNull<InventoryTreeNode>(nodes, node);
         } else if (node is DatacenterNode) {
            DatacenterNode dcNode = (DatacenterNode)node;
            if ((treeFilter & TreeFilters.VMFolders) != 0) {
               node = dcNode.RootVirtualMachineFolder;
               AddIfNonNull<InventoryTreeNode>(nodes, node);
            }
            if ((treeFilter & TreeFilters.HostFolders) != 0) {
               node = dcNode.RootComputeResourceFolder;
               AddIfNonNull<InventoryTreeNode>(nodes, node);
            }
            if ((treeFilter & TreeFilters.OtherFolders) != 0) {
               node = dcNode.RootDatastoreFolder;
               AddIfNonNull<InventoryTreeNode>(nodes, node);
            }
            if ((treeFilter & TreeFilters.NetworkFolders) != 0) {
               node = dcNode.RootNetworkFolder;
               AddIfNonNull<InventoryTreeNode>(nodes, node);
            }
         } else {
            nodes.Add(node);
         }

         return nodes.ToArray();
      }

      /// <summary>
      /// Topology-only version of the expansion rules. The two entity checks are separate ifs, so a
      /// cluster, being a ComputeResource, first adds its resource pool node and then itself.
      /// Example: a cluster with a root pool gives [poolNode, clusterNode].
      /// </summary>
      private static TopologyNode[] ComputeExpansionNodesUsingTopology(TopologyNode node, TreeFilters treeFilter)
      {
         if (node == null) {
            Log.Trace("Null toplogy node passed to ComputeExpansionNodesUsingTopology", Log.TraceType.Inconsistant);
            return new TopologyNode[] { };// NodesToExpandWhenExpanding does not understand null node
         }
         TopologyNode targetNode = null;
         Vim.ManagedEntity entity = node.Entity;

         List<TopologyNode> nodes = new List<TopologyNode>(2);
         if (entity is Vim.ComputeResource) { // single host
            Vim.ResourcePool rp = entity.AnyChildOfType<Vim.ResourcePool>();
            targetNode = entity.Service.Inventory.Topology.GetNode(rp);
            AddIfNonNull<TopologyNode>(nodes, targetNode);
         }

         if (entity is Vim.ClusterComputeResource) {
            AddIfNonNull<TopologyNode>(nodes, node);
         }

         if (entity is Vim.Datacenter) {
            if ((treeFilter & TreeFilters.VMFolders) != 0) {
               // GetNode can return null when the folder has no node in the topology; AddIfNonNull
               // drops it.
               Vim.Folder folder = entity.ChildFolderOfType<Vim.VirtualMachine>();
               targetNode = entity.Service.Inventory.Topology.GetNode(folder);
               AddIfNonNull<TopologyNode>(nodes, targetNode);
            }
            if ((treeFilter & TreeFilters.HostFolders) != 0) {
               Vim.Folder folder = entity.ChildFolderOfType<Vim.ComputeResource>();
               targetNode = entity.Service.Inventory.Topology.GetNode(folder);
               AddIfNonNull<TopologyNode>(nodes, targetNode);
            }
            // Here the datastore folder is looked up by the Datastore child type only.
            if ((treeFilter & TreeFilters.OtherFolders) != 0) {
               Vim.Folder folder = entity.ChildFolderOfType<Vim.Datastore>();
               targetNode = entity.Service.Inventory.Topology.GetNode(folder);
               AddIfNonNull<TopologyNode>(nodes, targetNode);
            }
            if ((treeFilter & TreeFilters.NetworkFolders) != 0) {
               Vim.Folder folder = entity.ChildFolderOfType<Vim.Network>();
               targetNode = entity.Service.Inventory.Topology.GetNode(folder);
               AddIfNonNull<TopologyNode>(nodes, targetNode);
            }
         }

         // Falls back to the node itself, so callers always get at least one entry. Example: a
         // datacenter with all four folder flags off returns [datacenterNode].
         if (nodes.Count == 0) {
            nodes.Add(node);
         }

         return nodes.ToArray();
      }

      /// <summary>
      /// Inside this method the name Type refers to the generic parameter, not the Type alias from
      /// the using directives.
      /// </summary>
      private static void AddIfNonNull<Type>(List<Type> list, Type item)
      {
         if (item != null) {
            list.Add(item);
         }
      }

      /// <summary>
      /// True when any direct child is a placeholder. A null tree node counts as having none.
      /// </summary>
      internal static bool HasDummyChildNode(TreeNode treeNode)
      {
         if (treeNode == null) {
            return false;
         }
         foreach (TreeNode child in treeNode.Nodes) {
            if (IsDummyNode(child)) {
               return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Adds a placeholder child keyed by the node's entity Guid. A tree node with no managed
      /// object behind it gets the key ":Dummy" with an empty prefix. It returns true for every
      /// non-null node.
      /// </summary>
      internal static bool CreateDummyChildNode(TreeNode treeNode)
      {
         if (treeNode == null) {
            return false;
         }
         ManagedObject entity = ToManagedObject(treeNode);
         string parentId = entity != null ? entity.Guid : string.Empty;
         TreeNodeCollection children = treeNode.Nodes;
         AddDummyNodeTo(children, parentId);
         return true;
      }

      /// <summary>
      /// The two markers written here, a name ending in ":Dummy" and a NodeInfo tag whose Node is
      /// null, are exactly what IsDummyNode tests. No check is made for an existing placeholder, so
      /// a second call adds a second one.
      /// </summary>
      internal static void AddDummyNodeTo(TreeNodeCollection nodes, string parentId)
      {
         TreeNode dummyNode = new TreeNode();
         string key = parentId + ":Dummy";
         dummyNode.Name = key;
         dummyNode.Text = VpxClientCommonStrings.NavView_NodeExpandEvent;
         NodeInfo customInfo = new NodeInfoImpl();
         customInfo.Node = (TopologyNode)null;
         dummyNode.Tag = customInfo;
         nodes.Add(dummyNode);
      }

      internal static void RemoveDummyChildNodeIfAny(TreeNode treeNode)
      {
         if (treeNode == null || treeNode.Nodes.Count == 0) {
            return;
         }
         RemoveDummyNodeFrom(treeNode.Nodes);
      }

      internal static void RemoveDummyNodeFrom(TreeNodeCollection nodes)
      {
         // Walks backwards so RemoveAt does not shift indices still to be visited. It stops after
         // the first match, so only one placeholder is removed per call.
         for (int i = nodes.Count - 1; i >= 0; i--) {
            TreeNode child = nodes[i];
            if (IsDummyNode(child)) {
               nodes.RemoveAt(i);
               return; // Only one can exist at a time
            }
         }
      }

      internal static bool IsDummyNode(TreeNode node)
      {
         // Both tests are needed: a real node whose name happens to contain ":Dummy" still has a
         // non-null Node. Any node whose name contains the marker must carry a NodeInfo tag,
         // because the cast result is dereferenced.
         return node.Name.Contains(":Dummy") && (node.Tag as NodeInfo).Node == null;
      }

      /// <summary>
      /// A null node counts as masked, meaning it is not drawn as its own level.
      /// </summary>
      internal static bool IsMasked(TopologyNode node)
      {
         if (node == null) {
            return true;
         }
         return IsMasked(node.Entity);
      }

      /// <summary>
      /// Masked entities exist in the topology but get no tree level of their own. Any
      /// non-ManagedEntity, including null, is masked. Virtual machines and the inventory root are
      /// never masked. A host whose parent exists and is not a cluster is masked, as are folders
      /// directly under a datacenter and resource pools directly under a compute resource. Example:
      /// a host under a cluster is shown; a host under a plain compute resource is masked.
      /// </summary>
      public static bool IsMasked(ManagedObject entity)
      {
         if (!(entity is Vim.ManagedEntity)) {
            return true;
         }

         // Service is only read after the type test above, so entity is non-null here.
         if (entity is Vim.VirtualMachine || entity == NavViewUtils.GetInventoryRoot(entity.Service.Inventory)) {
            // vms are never masked. root node is also never masked
            return false;
         }

         Topology topology = entity.Service.Inventory.Topology;
         ManagedObject parent = topology.ParentOf((Vim.ManagedEntity)entity);
         // A host with a null parent is not masked by this rule.
         if (entity is Vim.HostSystem && parent != null && !(parent is Vim.ClusterComputeResource)) { // mask only if its not single host and not part of a cluster
            return true;
         }
         if (entity is Vim.Folder && parent is Vim.Datacenter) { // mask vm/host/ds/network folders unless its root vCenter
            return true;
         }
         if (entity is Vim.ResourcePool && parent is Vim.ComputeResource) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Returns the direct parent only when the entity is masked, otherwise null. Only one level
      /// is climbed, so a masked parent is not followed further.
      /// </summary>
      public static ManagedObject NonMaskedAncestorIfMaskedEntity(ManagedObject entity)
      {
         if (!(entity is Vim.ManagedEntity)) {
            return null;
         }
         if (IsMasked(entity)) {
            return entity.Service.Inventory.Topology.ParentOf((Vim.ManagedEntity)entity);
         }
         return null;
      }

      /// <summary>
      /// Node version of the method above. It maps the masked node's parent entity back to a
      /// topology node, and returns null for unmasked or null nodes.
      /// </summary>
      internal static TopologyNode NonMaskedAncestorIfMaskedNode(TopologyNode node)
      {
         if (node == null) {
            return null;
         }
         if (IsMasked(node)) {
            return node.Entity.Service.Inventory.Topology.GetNode(node.Parent);
         }
         return null;
      }

      // Tag-to-X conversions
      public static TopologyNode ToDataNode(TreeNode treeNode)
      {
         // Placeholders also come back null here, since their NodeInfo holds a null Node.
         if (treeNode == null || treeNode.Tag == null || !(treeNode.Tag is NodeInfo)) {
            return null;
         }
         return ((NodeInfo)(treeNode.Tag)).Node;
      }

      /// <summary>
      /// Prefers the inventory's node for the entity and falls back to the topology's node. For a
      /// non-ManagedEntity the `as` cast passes null to GetNode.
      /// </summary>
      internal static TopologyNode ToDataNode(ManagedObject entity)
      {
         if (entity == null) {
            return null;
         }
         InventoryData inventory = entity.Service.Inventory;
         if (inventory.Contains(entity)) {
            return inventory.GetNode(entity);
         }
         return inventory.Topology.GetNode(entity as Vim.ManagedEntity);
      }

      /// <summary>
      /// Returns null for placeholders and for tree nodes without a NodeInfo tag.
      /// </summary>
      public static ManagedObject ToManagedObject(TreeNode treeNode)
      {
         TopologyNode dataNode = ToDataNode(treeNode);
         if (dataNode == null) {
            return null;
         }
         return dataNode.Entity;
      }

      public static bool IsNonSelectableNode(TreeNode node)
      {
         // dummy-nodes are non-selectable
         return IsDummyNode(node);
      }

      /// <summary>
      /// Asks the user before an operation on a VM or vApp that an extension manages. It returns
      /// true without prompting when the entity is neither, its node is not the newer node type, or
      /// no extension key is set. Otherwise it shows an OK/Cancel warning and returns true only on
      /// OK.
      /// </summary>
      public static bool VerifyManagedEntityOperation(ManagedEntity entity)
      {
         Vim.Ext.ManagedByInfo managedBy = null;

         if (entity is Vim.VirtualMachine) {
            // The node must be a VirtualMachineNode3 to expose ManagedBy. Other node types leave
            // managedBy null and skip the prompt.
            VirtualMachineNode3 vmNode = ((entity.Service.Inventory.GetNode(entity)) as VirtualMachineNode3);
            if (vmNode != null) {
               managedBy = vmNode.ManagedBy;
            }
         } else if (entity is Vim.VirtualApp) {
            VirtualAppNode3 vAppNode = ((entity.Service.Inventory.GetNode(entity)) as VirtualAppNode3);
            if (vAppNode != null) {
               managedBy = vAppNode.ManagedBy;
            }
         }

         if (managedBy == null || String.IsNullOrEmpty(managedBy.ExtensionKey)) {
            return true;
         }

         string extKey = managedBy.ExtensionKey;

         // Only a VcService can resolve the key to the extension's display label. For any other
         // service, or an unknown extension, the raw key appears in the message.
         VcService vcService = entity.Service as VcService;
         if (vcService != null) {
            VcExtensionManager extManager = VcExtensionManager.GetExtensionManager(vcService);
            if (extManager != null) {
               Extension extension = extManager.GetExtension(extKey);
               if (extension != null) {
                  extKey = extension.Description.Label;
               }
            }
         }

         // If ext Name not there, show extKey 
         string title = VpxClientCommonStrings.VpxClientCommon_Util_ConfirmMananagedEntityOperation;
         string msg = String.Format(VpxClientCommonStrings.VpxClientCommon_Util_ManagedEntityOperation, extKey);

         // Button2 of OKCancel is Cancel, so pressing Enter declines the operation.
         return Util.Dialogs.ShowWarning(msg, title, MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button2) == DialogResult.OK;
      }

      /// <summary>
      /// Chooses a fault-tolerance VM image. The precedence is: pending question (stuck), red,
      /// yellow, powered on, suspended, powered off, then anything else. Each case takes the SVA
      /// variant when isSvaVm is set. Stuck and suspended use primary images even for secondaries.
      /// Example: a yellow, powered-on secondary gets the yellow secondary image, because status is
      /// checked before power.
      /// </summary>
      internal static int DetermineImageIndexIfVMNodeFT(VirtualMachineNode vmNode, bool isPrimaryVM, bool isSvaVm)
      {
         int imageIndex = isSvaVm ? TreeImages.VirtualMachinePrimaryFTSVA : TreeImages.VirtualMachinePrimaryFT;
         if (vmNode.Question != null) {
            imageIndex = isSvaVm ? TreeImages.VirtualMachineStuckPrimaryFTSVA : TreeImages.VirtualMachineStuckPrimaryFT;
         } else if (vmNode.OverallStatus == Vim.ManagedEntity.Status.red) {
            if (isPrimaryVM) {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineRedPrimaryFTSVA : TreeImages.VirtualMachineRedPrimaryFT;
            } else {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineRedSecondaryFTSVA : TreeImages.VirtualMachineRedSecondaryFT;
            }
         } else if (vmNode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
            if (isPrimaryVM) {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineYellowPrimaryFTSVA : TreeImages.VirtualMachineYellowPrimaryFT;
            } else {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineYellowSecondaryFTSVA : TreeImages.VirtualMachineYellowSecondaryFT;
            }
         } else if (vmNode.PowerState == Vim.VirtualMachine.PowerState.poweredOn) {
            if (isPrimaryVM) {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineOnPrimaryFTSVA : TreeImages.VirtualMachineOnPrimaryFT;
            } else {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineOnSecondaryFTSVA : TreeImages.VirtualMachineOnSecondaryFT;
            }
         } else if (vmNode.PowerState == Vim.VirtualMachine.PowerState.suspended) {
            imageIndex = isSvaVm ? TreeImages.VirtualMachineSuspendedPrimaryFTSVA : TreeImages.VirtualMachineSuspendedPrimaryFT;
         } else if (vmNode.PowerState == Vim.VirtualMachine.PowerState.poweredOff) {
            if (isPrimaryVM) {
               imageIndex = isSvaVm ? TreeImages.VirtualMachinePrimaryFTSVA : TreeImages.VirtualMachinePrimaryFT;
            } else {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineSecondaryFTSVA : TreeImages.VirtualMachineSecondaryFT;
            }
         } else {
            if (isPrimaryVM) {
               imageIndex = isSvaVm ? TreeImages.VirtualMachinePrimaryFTSVA : TreeImages.VirtualMachinePrimaryFT;
            } else {
               imageIndex = isSvaVm ? TreeImages.VirtualMachineSecondaryFTSVA : TreeImages.VirtualMachineSecondaryFT;
            }
         }

         return imageIndex;
      }

      /// <summary>
      /// Styles a VM that is part of a fault-tolerance pair. Non-FT VMs and the notConfigured state
      /// leave the node untouched. Both ImageIndex and SelectedImageIndex get the same value so
      /// selection does not change the icon. The tree node's Tag must be a NodeInfo.
      /// </summary>
      internal static void SetAppearanceIfVMNodeFTConfigured(VirtualMachineNode vmNode, TreeNode treeNode)
      {
         if (vmNode.FaultToleranceInfo == null || !VmHelper.IsFtVm(vmNode.FaultToleranceInfo.Role)) {
            return;
         }

         bool isPrimaryVM = VmHelper.IsPrimaryVm(vmNode.FaultToleranceInfo.Role);
         NodeInfo customInfo = (NodeInfo)treeNode.Tag;
         bool isSvaVm = EntityHelper.IsSvaEntity(vmNode.Entity);

         switch (vmNode.FaultToleranceState) {
            case VirtualMachine.FaultToleranceState.notConfigured:
               return;
            // While a secondary is being brought up, it gets restart text and a restart icon. The
            // primary keeps its status-based image.
            case VirtualMachine.FaultToleranceState.needSecondary:
            case VirtualMachine.FaultToleranceState.starting:
               if (!isPrimaryVM) {
                  customInfo.SupplementalText = VpxClientCommonStrings.FaultTolerance_Inventory_SecondaryRestarting;

                  treeNode.ImageIndex = treeNode.SelectedImageIndex = isSvaVm ? TreeImages.VirtualMachineRestartSecondaryFTSVA : TreeImages.VirtualMachineRestartSecondaryFT;
               } else {
                  treeNode.ImageIndex = treeNode.SelectedImageIndex = DetermineImageIndexIfVMNodeFT(vmNode, isPrimaryVM, isSvaVm);
               }
               break;
            case VirtualMachine.FaultToleranceState.running:
            case VirtualMachine.FaultToleranceState.enabled:
               if (!isPrimaryVM) {
                  // The secondary label is prepended to whatever supplemental text is already set,
                  // so earlier text survives after it; running this twice prepends the label
                  // twice.
                  customInfo.SupplementalText = VpxClientCommonStrings.FaultTolerance_Inventory_Secondary + customInfo.SupplementalText;
               }
               treeNode.ImageIndex = treeNode.SelectedImageIndex = DetermineImageIndexIfVMNodeFT(vmNode, isPrimaryVM, isSvaVm);
               break;
            case VirtualMachine.FaultToleranceState.disabled:
               if (!isPrimaryVM) {
                  customInfo.SupplementalText = VpxClientCommonStrings.FaultTolerance_Inventory_SecondaryDisabled;
                  // A disabled secondary gets the plain secondary icon regardless of its status or
                  // power state.
                  treeNode.ImageIndex = treeNode.SelectedImageIndex = isSvaVm ? TreeImages.VirtualMachineSecondaryFTSVA : TreeImages.VirtualMachineSecondaryFT;
               } else {
                  treeNode.ImageIndex = treeNode.SelectedImageIndex = DetermineImageIndexIfVMNodeFT(vmNode, isPrimaryVM, isSvaVm);
               }
               break;
            default:
               // An unknown state asserts in debug builds and leaves the node's appearance
               // unchanged.
               VpxDebug.Assert(false, "Unexpected Fault Tolerance State");
               break;
         }
      }

      /// <summary>
      /// Managed VMs take their icon from sManagedByIcons, which stays null until GetImageList has
      /// run. GetImageList must therefore be called before this method.
      /// </summary>
      internal static void SetAppearanceIfVMIsManaged(VirtualMachineNode vmNode, TreeNode treeNode)
      {
         VirtualMachineNode3 vmNode3 = vmNode as VirtualMachineNode3;

         if (vmNode3 == null) {
            return;
         }
         if (vmNode3.ManagedBy == null) {
            return;
         }

         sManagedByIcons.SetImageIndex(vmNode3, treeNode);
      }

      /// <summary>
      /// Sets host status text for a host node or for a standalone compute resource through its
      /// host node. Clusters and plain topology nodes are ignored.
      /// </summary>
      internal static void SetAppearanceIfHostNode(TopologyNode iTreeNode, TreeNode node)
      {

         HostSystemNode hostNode = null;
         if (!(iTreeNode is InventoryTreeNode)) {
            return;
         }
         if (iTreeNode.Entity is Vim.ComputeResource && !(iTreeNode.Entity is Vim.ClusterComputeResource)) {
            ComputeResourceNode csNode = (ComputeResourceNode)iTreeNode;
            hostNode = csNode.HostSystemNode;
         } else if (iTreeNode.Entity is Vim.HostSystem) {
            hostNode = (HostSystemNode)iTreeNode;
         }

         if (hostNode == null) {
            return;
         }

         NodeInfo customInfo = (NodeInfo)node.Tag;

         // Only disconnected and notResponding set text and clear IsConnected; other states leave
         // both as they were.
         switch (hostNode.ConnectionState) {
            case Vim.HostSystem.ConnectionState.disconnected: {
                  customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_Disconnected;
                  customInfo.IsConnected = false;
                  break;
               }
            case Vim.HostSystem.ConnectionState.notResponding: {
                  customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_NotResponding;
                  customInfo.IsConnected = false;
                  break;
               }
         }
         // The checks run in order and later text wins. Maintenance text needs a node still marked
         // connected. Standby text applies unless the host is disconnected. Example: a
         // notResponding host in standby ends with the standby text and IsConnected false.
         if (customInfo.IsConnected && hostNode.InMaintenanceMode) {
            customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_MaintenanceMode;
         }
         if (hostNode.ConnectionState != Vim.HostSystem.ConnectionState.disconnected && hostNode.PowerState == Vim.HostSystem.PowerState.standBy) {
            customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_StandbyMode;
         }
      }

      /// <summary>
      /// Sets the supplemental text for a VM whose connection state is not normal and marks it
      /// disconnected. A connected VM is left untouched.
      /// </summary>
      internal static void SetAppearanceIfVMNode(TopologyNode iTreeNode, TreeNode node)
      {
         if (!(iTreeNode is VirtualMachineNode)) {
            return;
         }

         NodeInfo customInfo = (NodeInfo)node.Tag;
         switch (((VirtualMachineNode)iTreeNode).ConnectionState) {
            case Vim.VirtualMachine.ConnectionState.disconnected: {
                  customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_Disconnected;
                  customInfo.IsConnected = false;
                  break;
               }
            case Vim.VirtualMachine.ConnectionState.orphaned: {
                  customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_Orphaned;
                  customInfo.IsConnected = false;
                  break;
               }
            case Vim.VirtualMachine.ConnectionState.inaccessible: {
                  customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_Inaccessible;
                  customInfo.IsConnected = false;
                  break;
               }
            case Vim.VirtualMachine.ConnectionState.invalid: {
                  customInfo.SupplementalText = VpxClientCommonStrings.vpxClient_NavView_Invalid;
                  customInfo.IsConnected = false;
                  break;
               }
         }
      }

      /// <summary>
      /// Uplink port group icons depend on state outside their own node. For each uplink port group
      /// shown in this view, the icon is recomputed and the node refreshed only when the index
      /// changed. Port groups not in the view, or without a data node, are skipped.
      /// </summary>
      internal static void SetAppearanceIfDVSNode(NavView navView, TopologyNode iTreeNode)
      {
         if (navView == null || !(iTreeNode is DVSNode)) {
            return;
         }
         var uplinkPGs = ((iTreeNode as DVSNode).UplinkPGs);
         if (uplinkPGs != null) {
            foreach (Vim.Dvs.DistributedVirtualPortgroup uplinkPG in uplinkPGs) {
               var node = navView.GetNode(uplinkPG);

               if (node != null && node.Tag != null &&
                   ((NodeInfo)node.Tag).Node != null) {
                  var prevIconIndex = node.ImageIndex;
                  var customInfo = ((NodeInfo)node.Tag);
                  var subcriptionNode = customInfo.Node;
                  var newIconIndex = ImageIndexForNode(subcriptionNode, node);
                  if (newIconIndex != prevIconIndex) {
                     navView.RefreshNode(node);
                  }
               }
            }
         }
      }

      #region Event for managed service icon refresh

      /// <summary>
      /// Event handler to refresh the NavViewUtils Icons as needed.
      /// Components viz. NavView and Object Browser will subscribe for this event
      /// so that they can refresh their Icon Lists whenever we change the icons list 
      /// </summary>
      public delegate void ManagedByIconsChangeListener();
      /// <summary>
      /// Static event, so every subscriber hears every icon list change until it removes its
      /// handler.
      /// </summary>
      internal static event ManagedByIconsChangeListener ManagedByIconsChangeListeners;

      /// <summary>
      /// Publish an event to notify about the Icon List changes.
      /// </summary>
      internal static void FireManagedByIconsChange()
      {
         // With no subscribers the delegate is null, so the check avoids a null invocation.
         if (ManagedByIconsChangeListeners != null) {
            ManagedByIconsChangeListeners();
         }
      }
      #endregion

      // --------------------- Image handling --------------------- //
      // the strings are image ids. we generate them once since we need it more than once
      static string[] sImageIDs;
      /// <summary>
      /// Created by GetImageList with the count of base images, and reused by every later call.
      /// </summary>
      static ManagedByIcons sManagedByIcons = null;

      /// <summary>
      /// Fills the given ImageList so each image's position equals the matching TreeImages int
      /// constant. The id table is built once by reflection: each int constant's value is its slot
      /// and the id is "inventory/" plus the field name. The list is then cleared, reloaded in slot
      /// order, and the managed-by icons are added after the base images.
      /// </summary>
      internal static void GetImageList(ImageList imageList)
      {
         if (sImageIDs == null) {
            // get the ids to the images from the tree-list

            System.Type type = typeof(TreeImages);
            FieldInfo[] fields = type.GetFields();

            // The array is sized by the number of public fields, so every int constant's value
            // must be below that count. Slots that no constant claims stay null and are still
            // passed to GetImage.
            sImageIDs = new string[fields.Length];
            foreach (FieldInfo fieldInfo in fields) {
               if (fieldInfo.FieldType == typeof(int)) // is int
               {
                  int fieldValue = (int)fieldInfo.GetValue(null);
                  // Example: a field named Folder holding 5 sets slot 5 to "inventory/Folder", so
                  // image 5 in the list is the folder image.
                  sImageIDs[fieldValue] = "inventory/" + fieldInfo.Name;
               }
            }
         }

         imageList.Images.Clear();
         foreach (string imageId in sImageIDs) {
            imageList.Images.Add(VpxClientCommon.Localization.Resource.GetImage(imageId));
         }

         // The icon set is created only once, but AddIcons runs on every call, so each ImageList
         // filled here also gets the managed-by icons.
         if (sManagedByIcons == null) {
            sManagedByIcons = new ManagedByIcons(sImageIDs.Length);
         }
         sManagedByIcons.AddIcons(imageList);
      }

      /// <summary>
      /// Determines which imageIndex to we pick based on the topology node and the tree node passed in.
      /// </summary>
      internal static int ImageIndexForNode(TopologyNode tNode, TreeNode node)
      {
         // The entity's type comes from the inventory when it holds the entity, and from local
         // topology info otherwise. Each type starts from a base image, which expansion state,
         // alarm status (only with FeatureFlags.Alarms and an inventory node), power and
         // connection state may change. Types not listed keep Blank. tNode and its Entity must be
         // non-null, and node must be non-null for the types that read IsExpanded.
         int typeImageIndex = TreeImages.Blank;

         InventoryData inventory = tNode.Entity.Service.Inventory;
         InventoryTreeNode inode = tNode as InventoryTreeNode;

         Type entityType;
         if (inventory.Contains(tNode.Entity)) {
            entityType = Util.Inventory.GetType(tNode.Entity);
         } else {
            entityType = Util.Inventory.GetTypeUsingLocalInfo(tNode.Entity);
         }

         switch (entityType) {
            case Type.Host:
               // Outside a single-host inventory this type is drawn as a VM folder, open or
               // closed; a vApp node overrides it with the vApp icon.
               if (inventory.IsSingleHost) {
                  typeImageIndex = TreeImages.Host;
               } else if (node.IsExpanded) {
                  typeImageIndex = TreeImages.VirtualMachineFolderOpen;
               } else {
                  typeImageIndex = TreeImages.VirtualMachineFolder;
               }

               if (inode is VirtualAppNode) {
                  typeImageIndex = TreeImages.VAppIcon;
               }
               break;
            case Type.Folder:
               if (node.IsExpanded) {
                  typeImageIndex = TreeImages.FolderOpen;
               } else {
                  typeImageIndex = TreeImages.Folder;
               }
               if (inode is VirtualAppNode) {
                  typeImageIndex = TreeImages.VAppIcon;
               }
               break;
            case Type.Root:
               // Only the real service root gets the vCenter icon; any other entity of this type
               // is drawn as a folder.
               if (Helper.IsRootNode(tNode.Entity.Service, tNode.Entity)) {
                  typeImageIndex = TreeImages.VirtualCenter;
               } else {
                  typeImageIndex = node.IsExpanded ? TreeImages.FolderOpen : TreeImages.Folder;
               }
               break;
            case Type.VmFolder:
               if (node.IsExpanded) {
                  typeImageIndex = TreeImages.FolderOpen;
               } else {
                  typeImageIndex = TreeImages.Folder;
               }
               break;
            case Type.HostFolder:
               if (node.IsExpanded) {
                  typeImageIndex = TreeImages.FolderOpen;
               } else {
                  typeImageIndex = TreeImages.Folder;
               }
               break;
            case Type.Datacenter:
               typeImageIndex = TreeImages.Datacenter;
               // Red takes precedence over yellow; green or gray statuses keep the plain
               // datacenter image.
               if (FeatureFlags.Alarms && inode != null) {
                  if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = TreeImages.DatacenterRed;
                  } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = TreeImages.DatacenterYellow;
                  }
               }
               break;
            case Type.ComputeResource:
               typeImageIndex = TreeImages.ComputeResource;
               if (FeatureFlags.Alarms && inode != null) {
                  if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = TreeImages.ComputeResourceRed;
                  } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = TreeImages.ComputeResourceYellow;
                  } else {
                     // When the compute resource itself is neither red nor yellow, the status of
                     // its root resource pool colors it. With no root pool the plain image stays.
                     ResourcePoolNode rp = ((ClusterNode)inode).RootResourcePool;
                     if (rp == null) {
                        typeImageIndex = TreeImages.ComputeResource;
                     } else if (rp.OverallStatus == Vim.ManagedEntity.Status.red) {
                        typeImageIndex = TreeImages.ComputeResourceRed;
                     } else if (rp.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                        typeImageIndex = TreeImages.ComputeResourceYellow;
                     } else {
                        typeImageIndex = TreeImages.ComputeResource;
                     }
                  }
               }
               break;
            case Type.Cluster:
               // Drawn with host images from the compute resource's host node. With no host node,
               // a single-host inventory without a single host stays plain and anything else shows
               // red. Connected or notResponding hosts check maintenance (connected only), then
               // standby, then alarms; other states show disconnected.
               typeImageIndex = TreeImages.Host;

               if (inode != null) {
                  ComputeResourceNode ccrNode = (ComputeResourceNode)inode;
                  HostSystemNode hostNode = ccrNode.HostSystemNode;
                  ResourcePoolNode rpNode = ccrNode.RootResourcePool;
                  if (hostNode == null) {
                     if (inventory.IsSingleHost && inventory.SingleHost == null) {
                        typeImageIndex = TreeImages.Host;
                     } else {
                        typeImageIndex = TreeImages.HostRed;
                     }
                  } else if (hostNode.ConnectionState == Vim.HostSystem.ConnectionState.connected || hostNode.ConnectionState == Vim.HostSystem.ConnectionState.notResponding) {
                     typeImageIndex = TreeImages.Host;
                     if (hostNode.ConnectionState == Vim.HostSystem.ConnectionState.connected && hostNode.InMaintenanceMode) {
                        typeImageIndex = TreeImages.HostMaintenanceMode;
                     } else if (hostNode.PowerState == Vim.HostSystem.PowerState.standBy) {
                        typeImageIndex = TreeImages.HostStandBy;
                     } else if (FeatureFlags.Alarms) {
                        // Red on any of the three nodes wins over yellow on any. Example: a yellow
                        // host with a red root pool shows HostRed.
                        if (inode.OverallStatus == Vim.ManagedEntity.Status.red ||
                            hostNode.OverallStatus == Vim.ManagedEntity.Status.red ||
                            (rpNode != null && rpNode.OverallStatus == Vim.ManagedEntity.Status.red)) {
                           typeImageIndex = TreeImages.HostRed;
                        } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow ||
                                   hostNode.OverallStatus == Vim.ManagedEntity.Status.yellow ||
                                   (rpNode != null && rpNode.OverallStatus == Vim.ManagedEntity.Status.yellow)) {
                           typeImageIndex = TreeImages.HostYellow;
                        }
                     }
                  } else {
                     typeImageIndex = TreeImages.HostDisconnected;
                  }
               }
               break;
            case Type.ResourcePool:
               typeImageIndex = TreeImages.ResourcePool;
               if (FeatureFlags.Alarms && inode != null) {
                  if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = TreeImages.ResourcePoolRed;
                  } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = TreeImages.ResourcePoolYellow;
                  }
               }
               break;
            case Type.VirtualApp:
               typeImageIndex = TreeImages.VAppIcon;
               if (inode != null) {
                  // An inventory node of this type is expected to be a VirtualAppNode, since vApp
                  // is dereferenced without a null check.
                  VirtualAppNode vApp = inode as VirtualAppNode;
                  if (vApp.IsVAppRunning) {
                     typeImageIndex = TreeImages.VAppRunningIcon;
                  } else if (vApp is VirtualAppNode2 && ((VirtualAppNode2)vApp).IsVAppSuspended) {
                     typeImageIndex = TreeImages.VAppSuspendedIcon;
                  } else {
                     typeImageIndex = TreeImages.VAppIcon;
                  }
                  // Managed vApp 
                  VirtualAppNode3 vApp3 = inode as VirtualAppNode3;
                  if (vApp3 != null && vApp3.ManagedBy != null) {
                     // The managed-by icon set maps this vApp and its state image to an
                     // extension-specific index; it needs GetImageList to have run.
                     typeImageIndex = sManagedByIcons.ImageIndexFor(vApp3, typeImageIndex);
                  }
               }
               break;
            case Type.StandaloneHost:
               typeImageIndex = TreeImages.Host;
               if (inode != null) {
                  // Same ladder as the cluster case, but only the host node's own status drives
                  // the alarm colors.
                  HostSystemNode hsNode = (HostSystemNode)inode;
                  if (hsNode.ConnectionState == Vim.HostSystem.ConnectionState.connected || hsNode.ConnectionState == Vim.HostSystem.ConnectionState.notResponding) {
                     typeImageIndex = TreeImages.Host;
                     if (hsNode.ConnectionState == Vim.HostSystem.ConnectionState.connected && hsNode.InMaintenanceMode) {
                        typeImageIndex = TreeImages.HostMaintenanceMode;
                     } else if (hsNode.PowerState == Vim.HostSystem.PowerState.standBy) {
                        typeImageIndex = TreeImages.HostStandBy;
                     } else if (FeatureFlags.Alarms) {
                        if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                           typeImageIndex = TreeImages.HostRed;
                        } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                           typeImageIndex = TreeImages.HostYellow;
                        }
                     }
                  } else {
                     typeImageIndex = TreeImages.HostDisconnected;
                  }
               }
               break;
            case Type.Template:
               typeImageIndex = TreeImages.VirtualMachineTemplate;
               break;
            case Type.VM:
               typeImageIndex = TreeImages.VirtualMachine;
               // The SVA base image is set first. After that the precedence is: pending question,
               // template, red, yellow, powered on, suspended. When none of these match, the base
               // image (plain or SVA) stays.
               if (inode != null) {
                  var vm = (Vim.VirtualMachine)inode.ManagedObject;
                  bool isSvaVm = Util.EntityHelper.IsSvaEntity(vm);
                  if (isSvaVm) {
                     typeImageIndex = TreeImages.VirtualMachineSVA;
                  }
                  if (((VirtualMachineNode)inode).Question != null) {
                     typeImageIndex = isSvaVm ? TreeImages.VirtualMachineStuckSVA : TreeImages.VirtualMachineStuck;
                  } else if (inode.ManagedObject.Service.Inventory.IsVirtualMachineTemplate(vm) == true) {
                     typeImageIndex = isSvaVm ? TreeImages.VirtualMachineTemplateSVA : TreeImages.VirtualMachineTemplate;
                  } else if (FeatureFlags.Alarms && inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = isSvaVm ? TreeImages.VirtualMachineRedSVA : TreeImages.VirtualMachineRed;
                  } else if (FeatureFlags.Alarms && inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = isSvaVm ? TreeImages.VirtualMachineYellowSVA : TreeImages.VirtualMachineYellow;
                  } else if (((VirtualMachineNode)inode).PowerState == Vim.VirtualMachine.PowerState.poweredOn) {
                     typeImageIndex = isSvaVm ? TreeImages.VirtualMachineOnSVA : TreeImages.VirtualMachineOn;
                  } else if (((VirtualMachineNode)inode).PowerState == Vim.VirtualMachine.PowerState.suspended) {
                     typeImageIndex = isSvaVm ? TreeImages.VirtualMachineSuspendedSVA : TreeImages.VirtualMachineSuspended;
                  }
               }
               break;
            case (Type.Datastore):
               typeImageIndex = TreeImages.Datastore;
               if (inode != null) {
                  bool isSVADatastore = EntityHelper.IsSvaEntity(inode.Entity);
                  if (isSVADatastore) {
                     typeImageIndex = TreeImages.DatastoreSVA;
                  }
                  if (FeatureFlags.Alarms) {
                     if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                        typeImageIndex = isSVADatastore ? TreeImages.DatastoreRedSVA : TreeImages.DatastoreRed;
                     } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                        typeImageIndex = isSVADatastore ? TreeImages.DatastoreYellowSVA : TreeImages.DatastoreYellow;
                     }
                  }
                  // Checked after the alarm colors, so maintenance mode wins. Example: a red
                  // datastore in maintenance shows the maintenance image.
                  if ((inode is DatastoreNode2) && ((DatastoreNode2)inode).MaintenanceModeState == Vim.Datastore.Summary.MaintenanceModeState.inMaintenance) {
                     typeImageIndex = isSVADatastore ? TreeImages.DatastoreMaintenanceSVA : TreeImages.DatastoreMaintenance;
                  }
               }
               break;
            case Type.Network:
               typeImageIndex = TreeImages.Network;
               if (FeatureFlags.Alarms && inode != null) {
                  if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = TreeImages.NetworkRed;
                  } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = TreeImages.NetworkYellow;
                  }
               }
               break;
            case Type.StoragePod:
               typeImageIndex = TreeImages.StoragePod;
               if (FeatureFlags.Alarms && inode != null) {
                  if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = TreeImages.StoragePodRed;
                  } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = TreeImages.StoragePodYellow;
                  }
               }
               break;
            case Type.Dvs:
               typeImageIndex = TreeImages.DistributedVirtualSwitch;
               if (FeatureFlags.Alarms && inode != null) {
                  if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                     typeImageIndex = TreeImages.DistributedVirtualSwitchRed;
                  } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                     typeImageIndex = TreeImages.DistributedVirtualSwitchYellow;
                  }
               }
               break;
            case Type.DvPortGroup:
               // Uplink port groups and ordinary port groups use separate image families, each
               // with its own red and yellow variants.
               if (Helper.IsUplinkPortGroup(tNode.Entity as Vim.Dvs.DistributedVirtualPortgroup)) {
                  typeImageIndex = TreeImages.UplinkPortGroup;
                  if (FeatureFlags.Alarms && inode != null) {
                     if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                        typeImageIndex = TreeImages.UplinkPortGroupRed;
                     } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                        typeImageIndex = TreeImages.UplinkPortGroupYellow;
                     }
                  }
               } else {
                  typeImageIndex = TreeImages.DVPortGroup;
                  if (FeatureFlags.Alarms && inode != null) {
                     if (inode.OverallStatus == Vim.ManagedEntity.Status.red) {
                        typeImageIndex = TreeImages.DVPortGroupRed;
                     } else if (inode.OverallStatus == Vim.ManagedEntity.Status.yellow) {
                        typeImageIndex = TreeImages.DVPortGroupYellow;
                     }
                  }
               }
               break;
         }

         // Set as gray image if the node is not in inventory.
         if (!tNode.Entity.Service.Inventory.Contains(tNode.Entity)) {
            typeImageIndex += 1;
         }
         return typeImageIndex;
      }


      // --------------------- Node Pop up Menu handling --------------------- //
      /// <summary>
      /// Gets the tree/navigator based filter required to show the entity type.
      /// If zero, then all the entity types are displayed.
      /// </summary>
      internal static TreeFilters TreeFilterRequiredToShowType(Type entityType)
      {
         TreeFilters treeFilterRequireToShow = 0;
         switch (entityType) {
            case Type.Root:
               treeFilterRequireToShow = TreeFilters.VCs;
               break;
            case Type.Host:
               treeFilterRequireToShow = TreeFilters.VMFolders;
               break;
            case Type.Folder:
               treeFilterRequireToShow = TreeFilters.HostFolders;
               break;
            case Type.VmFolder:
               treeFilterRequireToShow = TreeFilters.OtherFolders;
               break;
            case Type.HostFolder:
               treeFilterRequireToShow = TreeFilters.NetworkFolders;
               break;
            case Type.Datacenter:
               treeFilterRequireToShow = TreeFilters.Datacenters;
               break;
            case Type.Cluster:
            case Type.ComputeResource:
               treeFilterRequireToShow = TreeFilters.Hosts;
               break;
            case Type.StandaloneHost:
               treeFilterRequireToShow = TreeFilters.ClusterHosts;
               break;
            case Type.VM:
               treeFilterRequireToShow = TreeFilters.VMs;
               break;
            case Type.Template:
               treeFilterRequireToShow = TreeFilters.Templates;
               break;
            case Type.ResourcePool:
               treeFilterRequireToShow = TreeFilters.ResourcePools;
               break;
            case Type.VirtualApp:
               treeFilterRequireToShow = TreeFilters.vApps;
               break;
            case Type.Datastore:
               treeFilterRequireToShow = TreeFilters.Datastores;
               break;
            case Type.StoragePod:
               treeFilterRequireToShow = TreeFilters.StoragePods;
               break;
            case Type.Network:
               treeFilterRequireToShow = TreeFilters.Networks;
               break;
            case Type.Dvs:
               treeFilterRequireToShow = TreeFilters.Dvs;
               break;
            case Type.DvPortGroup:
               treeFilterRequireToShow = TreeFilters.DvPortGroups;
               break;
         }

         return treeFilterRequireToShow;
      }

      /// <summary>
      /// Checks if the iTreeNode is the root of the vCenter and is not a single host. 
      /// If it is then rename it.
      /// </summary>
      internal static bool RenameIfVcRoot(TopologyNode iTreeNode, string newName)
      {
         const string VC_NAME_KEY = "VirtualCenter.InstanceName";

         if (!iTreeNode.Entity.Service.Inventory.IsSingleHost && Helper.IsRootNode(iTreeNode.Entity.Service, iTreeNode.Entity)) {
            Vim.Option.OptionManager setting = iTreeNode.Entity.Service.ServiceInstanceContent.Setting;
            Vim.Option.OptionValue oldValue = new Vim.Option.OptionValue();
            oldValue.Key = VC_NAME_KEY;
            oldValue.Value = newName;

            Vim.Option.OptionValueArray array = new Vim.Option.OptionValueArray();
            array.Append(oldValue);
            setting.UpdateValues(array);

            // Also update InstanceName in Service
            iTreeNode.Entity.Service.InstanceName = newName;
            return true;
         }

         return false;
      }

      /// <summary>
      /// For the given view type and the given datacenter, find the folder that excutes rename based on the view types.
      /// For folder based view, Rename would be applied and executed on the Work Folder.
      /// For other view, Rename would be applied and executed on the Virtual Machine Folder.
      /// </summary>
      /// <param name="navView">Navview</param>
      /// <param name="datacenter">Data center instance.</param>
      /// <returns></returns>
      public static Vim.Folder LookupChildFolderBasedOnTreeStyle(VimNavView navView, Vim.Datacenter datacenter)
      {
         // Without a view, the VM folder is used, the same as the default branch below.
         if (navView == null) {
            return datacenter.ChildFolderOfType<Vim.VirtualMachine>();
         }

         Vim.Folder result;
         // VMs and Templates and any other unlisted style fall to the VM folder.
         switch (navView.TreeStyle) {
            case TreeStyles.HostsAndClusters:
               result = datacenter.ChildFolderOfType<Vim.ComputeResource>();
               break;
            case TreeStyles.Datastores:
               result = datacenter.ChildFolderOfType<Vim.Datastore>();
               break;
            case TreeStyles.Networks:
               result = datacenter.ChildFolderOfType<Vim.Network>();
               break;
            default:
               result = datacenter.ChildFolderOfType<Vim.VirtualMachine>();
               break;
         }
         return result;
      }

      /// <summary>
      /// Returns the inventory root
      /// </summary>
      /// <param name="inventory">Inventory</param>
      public static Vim.ManagedEntity GetInventoryRoot(InventoryData inventory)
      {
         // A non-null Root whose managed object is not a ManagedEntity gives null here rather than
         // falling back to RootFolder.
         ManagedEntity root;
         if (inventory.Root != null) {
            root = inventory.Root.ManagedObject as Vim.ManagedEntity;
         } else {
            root = inventory.RootFolder;
         }
         return root;
      }

      /// <summary>
      /// Returns the parent entity in a vCenter tree based on the view.
      /// </summary>
      /// <param name="tNode">Node</param>
      /// <param name="treeFilter">TreeFilter</param>
      public static TopologyNode ParentNodeBasedOnViewType(TopologyNode tNode, TreeFilters treeFilter)
      {
         if (tNode == null) {
            return null;
         }

         InventoryData inventory = tNode.Entity.Service.Inventory;
         Topology topology = inventory.Topology;

         // tNode.Parent is an entity, compared by reference with the root entity.
         if (tNode.Parent == GetInventoryRoot(inventory)) {
            return ToDataNode(tNode.Parent);
         }

         TopologyNode parentNode = null;
         ManagedObject nma = NonMaskedAncestorIfMaskedEntity(tNode.Parent);

         if (nma != null) {
            parentNode = ToDataNode(nma);
         }

         if (tNode.Entity is Vim.VirtualMachine) {
            // True whenever the ResourcePools flag is set, which puts the VM under its resource
            // pool.
            bool isVmAVmTemplate = ((treeFilter & TreeFilters.ResourcePools) != 0);
            if (isVmAVmTemplate) {
               VirtualMachineNode vmNode;
               ResourcePoolNode rpNode;

               // Inventory VM nodes return here directly. A VM in a compute resource's root pool
               // resolves to the compute resource node, and a null rpNode returns null instead of
               // reaching the fallback.
               if (tNode is VirtualMachineNode) {
                  vmNode = (VirtualMachineNode)tNode;
                  rpNode = vmNode.ResourcePoolNode;
                  // Hook
                  if (rpNode != null && rpNode.Parent is Vim.ComputeResource) {
                     return rpNode.ParentNode;
                  }
                  return rpNode;
               }
               // Topology path for the same rule. A null pool node here replaces any
               // masked-ancestor choice, and the fallback below then uses the real parent.
               Vim.VirtualMachine vm = tNode.Entity as Vim.VirtualMachine;
               Vim.ResourcePool rp = topology.ResourcePoolOf(vm);
               parentNode = topology.GetNode(rp);
               // Hook 
               if (parentNode != null && parentNode.Parent is Vim.ComputeResource) {
                  parentNode = ToDataNode(parentNode.Parent);
               }
            }
         } else if (tNode.Entity is Vim.VirtualApp) {
            bool isVAppAVAppTemplate = ((treeFilter & TreeFilters.ResourcePools) != 0);
            if (!isVAppAVAppTemplate) {
               // Without the ResourcePools flag a vApp is drawn in its folder. If that folder is
               // masked because it sits directly under a datacenter, the datacenter node is used.
               Vim.Folder folder = topology.ParentFolderOf((Vim.VirtualApp)tNode.Entity);

               parentNode = ToDataNode(folder);
               TopologyNode toplogyNode = NonMaskedAncestorIfMaskedNode(parentNode);
               if (toplogyNode != null) {
                  parentNode = toplogyNode;
               }
            }
         } else if (tNode.Entity is Vim.Dvs.DistributedVirtualPortgroup) {
            Vim.Dvs.DistributedVirtualPortgroup dvPortGroup = tNode.Entity as Vim.Dvs.DistributedVirtualPortgroup;
            Vim.DistributedVirtualSwitch dvSwitch = topology.DvsOf(dvPortGroup);
            // A port group goes under its switch only when both share the same parent, for example
            // the same network folder; otherwise the earlier choice stands.
            if (dvSwitch != null && topology.ParentOf(dvSwitch) == topology.ParentOf(dvPortGroup)) {
               TopologyNode folder = topology.GetNode(dvSwitch);
               if (folder != null) {
                  parentNode = folder;
               }
            }
         }

         if (parentNode == null) {
            parentNode = ToDataNode(tNode.Parent);
         }

         return parentNode;
      }

      /// <summary>
      /// Returns the parent entity in a vCenter tree based on the view.
      /// </summary>
      /// <param name="entity">Entity</param>
      /// <param name="treeFilter">TreeFilter</param>
      public static ManagedEntity ParentNodeBasedOnViewType(ManagedEntity entity, TreeFilters treeFilter)
      {
         if (entity == null) {
            return null;
         }
         TopologyNode parent = ParentNodeBasedOnViewType(entity.Service.Inventory.Topology.GetNode(entity), treeFilter);
         if (parent != null) {
            return parent.Entity;
         }
         return null;
      }

      /// <summary>
      /// True when the full topology is built. Otherwise every expansion target must have its
      /// direct children loaded. Example: a cluster needs both the cluster and its root pool
      /// complete.
      /// </summary>
      internal static bool AllChildrenAvailable(InventoryTreeNode node, TreeFilters treeFilter)
      {
         if (IsTopologyConstructed(node.Owner.Topology)) { // Full topology is built
            return true;
         }
         InventoryTreeNode[] nodes = NodesToExpandWhenExpanding(node, treeFilter);
         foreach (InventoryTreeNode inode in nodes) {
            if (!AllDirectChildrenAvailable(inode)) {
               return false;
            }
         }
         return true;
      }

      internal static bool AllDirectChildrenAvailable(InventoryTreeNode node)
      {
         // Example: ChildCount 5 with 3 loaded children gives false.
         return node.Children.Count == node.ChildCount; // node counts local child. this condition says we dont have the children yet
      }

      /// <summary>
      /// Collects the inventory nodes whose child data the visible part of the tree needs, then
      /// subscribes them. A null visibleNodes is read from the tree. prevExpandedNodes must be
      /// non-null and keyed by entity Guid. The loop stops early at the first point where children
      /// below may still be missing, since nodes after it may be replaced once data arrives.
      /// </summary>
      internal static void SubscribeForVisibleNodes(EvteTo.CustomControls.TreeViewEx tree, TreeStyles treeStyle, TreeFilters treeFilter, ReadOnlyList<TreeNode> visibleNodes, Set<string> prevExpandedNodes, object subscriber)
      {
         if (visibleNodes == null) {
            visibleNodes = tree.GetVerticallyVisibleNodes();
         }

         // Find all nodes containing visible nodes. They need to fetch properties to know what to show
         // NOTE: We also need the children of expanded nodes for removal and stuff
         Set<InventoryTreeNode> inodes = new Set<InventoryTreeNode>();
         TreeNode lastParent = null;
         foreach (TreeNode node in visibleNodes) {
            // add parent
            if (lastParent != node.Parent && node.Parent != null) {
               InventoryTreeNode pNode = ToDataNode(node.Parent) as InventoryTreeNode;
               if (pNode == null) {
                  InventoryTreeNode nii = GetNearestInventoryAncestor(node.Parent);
                  if (nii != null) {
                     inodes.Add(nii);
                  }
                  // This break ends the whole scan, not just this node.
                  break; // if the parent is not an inventory treenode, we are done
               } else {
                  inodes.Add(pNode);
                  if (!AllChildrenAvailable(pNode, treeFilter)) {
                     break; // if all children are not available, we are done
                  }
               }
            }

            lastParent = node.Parent;

            // add child(ren)
            TopologyNode dnode = ToDataNode(node);
            if (dnode != null) {
               // Add expanded nodes too. People can expand/collapse without changing visibility (while scolling)
               InventoryTreeNode inode = dnode as InventoryTreeNode;
               if (node.IsExpanded) {
                  if (inode != null) {
                     inodes.Add(inode);
                  }
               } else if (prevExpandedNodes.Contains(dnode.Entity.Guid)) {
                  // state has changed. if we have children to show, go get'em. Otherwise, continue going over other visible nodes
                  bool isMissingChildren = inode != null && !AllChildrenAvailable(inode, treeFilter);
                  if (HasChildrenToShow(dnode, treeStyle, treeFilter) || inode == null || isMissingChildren) {
                     break;
                  }
               }
            }
         }

         SetChildrenDataSubscription(inodes, treeFilter, subscriber, true);
      }

      /// <summary>
      /// Starts at the node's parent and climbs until a tree node backed by an inventory node is
      /// found. If none is found it asserts and returns null.
      /// </summary>
      internal static InventoryTreeNode GetNearestInventoryAncestor(TreeNode treeNode)
      {
         for (TreeNode node = treeNode.Parent; node != null; node = node.Parent) {
            InventoryTreeNode inode = ToDataNode(node) as InventoryTreeNode;
            if (inode != null) {
               return inode;
            }
         }
         VpxDebug.Assert(false, "Inventory cache is empty!"); // Expected inventory tree node at the root
         return null;
      }

      /// <summary>
      /// Groups the nodes by owning inventory and replaces each with its expansion targets, so a
      /// standalone compute resource subscribes its root pool rather than itself. Each connected
      /// service then gets one synchronous call. Services not connected are skipped without notice.
      /// </summary>
      internal static void SetChildrenDataSubscription(IEnumerable<InventoryTreeNode> nodes, TreeFilters treeFilter, object subscriber, bool isSubscribing)
      {
         // Fill a dictionary that maps the owner to the nodes
         IDictionary<InventoryData, List<InventoryTreeNode>> map = new Dictionary<InventoryData, List<InventoryTreeNode>>();
         foreach(InventoryTreeNode node in nodes) {
            if (!map.ContainsKey(node.Owner)) {
               map[node.Owner] = new List<InventoryTreeNode>();
            }
            InventoryTreeNode[] childNodes = NodesToExpandWhenExpanding(node, treeFilter);
            map[node.Owner].AddRange(childNodes);
         }

         // Set the fields of the entities of each service
         foreach (KeyValuePair<InventoryData, List<InventoryTreeNode>> pair in map) {
            if (pair.Key.Service.Connected) { // this is a precautionary condition (most probably reconnecting because of session timeout), but should not be possible
               VmomiSupport.Inventory.Utils.SetChildrenDataSubscription(pair.Value.ToArray(), subscriber, isSubscribing, InvocationType.Synchronous);
            }
         }
      }

      /// <summary>
      /// Tree-node overload: keeps only nodes backed by inventory nodes and makes no call when none
      /// remain.
      /// </summary>
      internal static void SetChildrenDataSubscription(IEnumerable<TreeNode> nodes, TreeFilters treeFilter, object subscriber, bool isSubscribing)
      {
         IList<InventoryTreeNode> inodes = new List<InventoryTreeNode>();
         foreach (TreeNode treeNode in nodes) {
            InventoryTreeNode node = ToDataNode(treeNode) as InventoryTreeNode;
            if (node != null) {
               inodes.Add(node);
            }
         }
         if (inodes.Count > 0) {
            SetChildrenDataSubscription(inodes, treeFilter, subscriber, isSubscribing);
         }
      }

      internal static bool IsTopologyConstructed(VmomiSupport.Inventory.Topology topology)
      {
         return Helper.IsServiceTopologyConstructed(topology.Service);
      }

      /// <summary>
      /// Decides whether a single expansion target shows an expander. Switch nodes use their own
      /// rule, checked first. An inventory node reporting zero children has none. A topology-only
      /// node counts any loaded child. Clusters need hosts and the ClusterHosts flag, and pools and
      /// folders use their overloads. Other inventory nodes return false.
      /// </summary>
      private static bool HasDirectChildrenToShow(TopologyNode node, TreeStyles treeStyle, TreeFilters treeFilter)
      {
         if (node is DVSNode) {
            return HasDirectChildrenToShow((DVSNode)node);
         }
         if (node is InventoryTreeNode) {
            if (((InventoryTreeNode)node).ChildCount == 0) {
               return false;
            }
         } else {
            return node.Children.Count > 0; // not all inventory children are fetched
         }
         if (node is ClusterNode) {
            ClusterNode cNode = node as ClusterNode;
            return cNode.NumHosts > 0 && Convert.ToBoolean(treeFilter & TreeFilters.ClusterHosts);
         }
         if (node is ResourcePoolNode) {
            return HasDirectChildrenToShow((ResourcePoolNode)node, treeStyle, treeFilter);
         }
         if (node is FolderNode) {
            return HasDirectChildrenToShow((FolderNode)node, treeFilter);
         }
         return false;
      }

      /// <summary>
      /// In order: vApps are hidden in the VMs and Templates view; VMs with the VMs flag show an
      /// expander; no child pools means none. With both pool and vApp flags any child pool counts,
      /// and with neither there is nothing to show. Otherwise direct children are counted by type,
      /// and an expander also shows while children are still loading.
      /// </summary>
      private static bool HasDirectChildrenToShow(ResourcePoolNode rpNode, TreeStyles treeStyle, TreeFilters treeFilter)
      {
         if (rpNode is VirtualAppNode && treeStyle == TreeStyles.VMsAndTemplates)
         {
            // vApps don't show up in VMs and Templates view type
            return false;
         }
         if (rpNode.NumVMs > 0 && Convert.ToBoolean(treeFilter & TreeFilters.VMs)) { // vms
            return true;
         }
         if (rpNode.NumRPs == 0) { // no more rps
            return false;
         }
         bool showResourcePools = Convert.ToBoolean(treeFilter & TreeFilters.ResourcePools);
         bool showVApps = Convert.ToBoolean(treeFilter & TreeFilters.vApps);
         // If resource pool and/or vApp has a child object
         if (showResourcePools) {
            if (showVApps && rpNode.NumRPs > 0) {
               return true;
            }
         }

         // Only if we have to show resource pool or vApp
         if (!showResourcePools && !showVApps) {
            // resource pool and vApp should have child object to show.
            return false;
         }

         ContainmentType ct = ContainmentType.Self;
         Vim.ManagedEntity rp = ((InventoryTreeNode)rpNode).ManagedObject as Vim.ManagedEntity;
         int numVApps = VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.VirtualApp>(rp, ct);
         int numRPs = VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.ResourcePool>(rp, ct);
         // Example: 3 ResourcePool children of which 1 is a vApp gives 2 plain pools and 1 vApp.
         numRPs -= numVApps;  // child count contains both RPs and vApps. But actual RPs = child RPs - child vApps
         if (showResourcePools && numRPs > 0 || showVApps && numVApps > 0) {
            return true;
         }

         // If not all childNodes are fetched, show expand button
         return !AllDirectChildrenAvailable(rpNode);
      }

      /// <summary>
      /// Port groups sit beside their switch in the same folder, so the switch shows an expander
      /// when any sibling port group belongs to it. While that folder's children are still loading,
      /// one is shown anyway.
      /// </summary>
      private static bool HasDirectChildrenToShow(DVSNode dvsNode)
      {
         // Show expand button if
         // There is one or more DVPortGroup that belongs to this DVS in folder
         List<Vim.Dvs.DistributedVirtualPortgroup> portGroups = VmomiSupport.Inventory.Utils.ChildrenOfType<Vim.Dvs.DistributedVirtualPortgroup>((dvsNode).Parent as Vim.ManagedEntity);

         VmomiSupport.Inventory.Topology topology = dvsNode.Parent.Service.Inventory.Topology;
         foreach (Vim.Dvs.DistributedVirtualPortgroup portGroup in portGroups) {
            if (topology.DvsOf(portGroup) == dvsNode.ManagedObject as Vim.DistributedVirtualSwitch) {
               return true;
            }
         }
         return !AllDirectChildrenAvailable(dvsNode.ParentNode);
      }

      /// <summary>
      /// Decides by folder content type. Each kind shows an expander when the filter shows both the
      /// subfolders and the items, when a shown kind has direct children of that type, or when
      /// children are still loading. Folders of other content types return false.
      /// </summary>
      private static bool HasDirectChildrenToShow(FolderNode folderNode, TreeFilters treeFilter)
      {
         if (folderNode.ChildCount == 0) { // count says we dont have children
            return false;
         }
         ContainmentType ct = ContainmentType.Self; // Contained directly by the folder
         Vim.ManagedEntity folder = folderNode.ManagedObject as Vim.ManagedEntity;
         if (folderNode.FolderType == typeof(Vim.VirtualMachine)) {
            // With all four VM-folder flags set, any child is displayable, and the zero-count case
            // has already returned.
            if (IsDisplayEnabled(treeFilter, TreeFilters.VMFolders) && IsDisplayEnabled(treeFilter, TreeFilters.VMs) && IsDisplayEnabled(treeFilter, TreeFilters.Templates) && IsDisplayEnabled(treeFilter, TreeFilters.vApps)) {
               return true;
            }

            // Loaded child nodes are checked first, so templates and plain VMs can be told apart
            // without counting.
            foreach (InventoryTreeNode childNode in folderNode.childNodes) {
               if (childNode is VirtualMachineNode) {
                  bool isTemplate = ((VirtualMachineNode)childNode).IsTemplate;
                  if (IsDisplayEnabled(treeFilter, TreeFilters.Templates)) {
                     if (isTemplate) {
                        return true;
                     }
                  }
                  if (IsDisplayEnabled(treeFilter, TreeFilters.VMs) && !isTemplate) {
                     return true;
                  }
               }
            }
            if (IsDisplayEnabled(treeFilter, TreeFilters.VMFolders) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Folder>(folder, ct) > 0) {
               return true;
            }
            if (IsDisplayEnabled(treeFilter, TreeFilters.vApps) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.VirtualApp>(folder, ct) > 0) {
               return true;
            }
            // VM children are counted from the topology only when some children are not loaded
            // yet, since loaded ones were already scanned above.
            if (folderNode.childNodes.Count < folderNode.ChildCount) {
               if (IsDisplayEnabled(treeFilter, TreeFilters.VMs)
                   || IsDisplayEnabled(treeFilter, TreeFilters.Templates)) {
                  if (VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.VirtualMachine>(folder, ct) > 0) {
                     return true;
                  }
               }
            }
            // If not all childNodes are fetched, show expand button
            return !AllDirectChildrenAvailable(folderNode);
         }
         if (folderNode.FolderType == typeof(Vim.Datacenter)) {
            // For the root folder, the VCs flag stands for its subfolders.
            if (Convert.ToBoolean(treeFilter & TreeFilters.VCs) && Convert.ToBoolean(treeFilter & TreeFilters.Datacenters)) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.VCs) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Folder>(folder, ct) > 0) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.Datacenters) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Datacenter>(folder, ct) > 0) {
               return true;
            }

            // If not all childNodes are fetched, show expand button
            return !AllDirectChildrenAvailable(folderNode);
         }
         if (folderNode.FolderType == typeof(Vim.ComputeResource)) {
            if (Convert.ToBoolean(treeFilter & TreeFilters.HostFolders) && Convert.ToBoolean(treeFilter & TreeFilters.Hosts)) {
               // we like host folders and hosts and we have hosts. show expander
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.HostFolders) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Folder>(folder, ct) > 0) {
               // we like host folders and we have them too. show expander
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.Hosts) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.ComputeResource>(folder, ct) > 0) {
               // we like hosts too and we have them too. show expander
               return true;
            }

            // If not all childNodes are fetched, show expand button
            return !AllDirectChildrenAvailable(folderNode);
         }
         if (folderNode.FolderType == typeof(Vim.Datastore)) {
            if (Convert.ToBoolean(treeFilter & TreeFilters.OtherFolders) && Convert.ToBoolean(treeFilter & TreeFilters.Datastores)) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.OtherFolders) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Folder>(folder, ct) > 0) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.Datastores) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Datastore>(folder, ct) > 0) {
               return true;
            }
            // If not all childNodes are fetched, show expand button
            return !AllDirectChildrenAvailable(folderNode);
         }
         if (folderNode.FolderType == typeof(Vim.Network)) {
            if (Convert.ToBoolean(treeFilter & TreeFilters.NetworkFolders) && Convert.ToBoolean(treeFilter & TreeFilters.Networks)) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.NetworkFolders) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Folder>(folder, ct) > 0) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.Networks) && VmomiSupport.Inventory.Utils.ChildCountOfType<Vim.Network>(folder, ct) > 0) {
               return true;
            }
            // If not all childNodes are fetched, show expand button
            return !AllDirectChildrenAvailable(folderNode);
         }
         return false;
      }

      /// <summary>
      /// Checks the node's expansion targets, not the node itself. For example, a standalone
      /// compute resource asks its root pool and a datacenter asks its shown root folders. A
      /// datacenter also counts its datastore and network arrays directly when those flags are set.
      /// A null node has nothing to show.
      /// </summary>
      public static bool HasChildrenToShow(TopologyNode node, TreeStyles treeStyle, TreeFilters treeFilter)
      {
         if (node == null) {
            return false;
         }
         TopologyNode[] nodes = NodesToExpandWhenExpanding(node, treeFilter);
         foreach (TopologyNode tnode in nodes) {
            if (HasDirectChildrenToShow(tnode, treeStyle, treeFilter)) {
               return true;
            }
         }

         // special case check on datacenter
         if (node is DatacenterNode) {
            DatacenterNode dcNode = (DatacenterNode)node;
            if (Convert.ToBoolean(treeFilter & TreeFilters.Datastores) && !IsNullOrEmpty(dcNode.Datastores)) {
               return true;
            }
            if (Convert.ToBoolean(treeFilter & TreeFilters.Networks) && !IsNullOrEmpty(dcNode.Networks)) {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// True when the two flag sets share any bit, so a combined mask passes if any one of its
      /// flags is enabled.
      /// </summary>
      private static bool IsDisplayEnabled(TreeFilters currentFilter, TreeFilters entityTypes)
      {
         return Convert.ToBoolean(currentFilter & (entityTypes));
      }

      private static bool IsNullOrEmpty(ArrayObject array)
      {
         return array == null || array.Count == 0;
      }
   }
}
