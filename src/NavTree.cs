/*
 * Shows inventory managed objects in a tree view, greys out and italicises nodes that are not
 * connected, and decides which drag-and-drop moves between nodes are allowed. A drag starts in
 * OnItemDrag or enters from outside through OnDragEnter, and either way the dragged item ends up
 * in m_dragNode. While the drag hovers, and again on drop, ValidDragDrop() turns m_dragNode and
 * mDropTarget into managed objects and sends them to a per-type overload that checks inventory
 * topology and user privileges. On a valid drop the OnDrop event is raised with the dragged item
 * and the target node; the tree itself moves nothing. The tree style of the assigned NavView
 * changes some rules, so NavView must be set before any drag is checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using EvteTo.CustomControls;

using Vim = Vmomi;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Util;

namespace VpxClientCommon {
   /// <summary>
   /// This class provides a TreeView of managed objects.
   /// </summary>
   public class NavTree : TreeViewEx {
      #region Public Properties

      /// <summary>
      /// This event is triggered when a drag and drop operation
      /// completes on this NavTree.
      /// </summary>
      public event OnDragDropHandler OnDrop;
      /// <summary>
      /// Handlers get the dragged item (a managed object, inventory node or tree node, as held in
      /// m_dragNode) and the tree node it was dropped on.
      /// </summary>
      public delegate void OnDragDropHandler(Object draggedObj, TreeNode dropTarget);

      ///<summary>
      /// Find the NavView for this NavTree.
      /// </summary>
      public NavView NavView {
         get {
            return mNavView;
         }
         set {
            mNavView = value;
         }
      }

      /// <summary>
      /// The objects being dragged: OnItemDrag stores one object here, and OnDragEnter stores every
      /// object from an external DragEventData payload.
      /// </summary>
      public ArrayList DragObjects {
         get {
            return m_dragObjects;
         }
         set {
            m_dragObjects = value;
         }
      }

      #endregion

      #region Protected Methods

      /// <summary>
      /// Get the color used to draw the text for the node. The text will be drawn gray for any
      /// node that is not currently connected, otherwise it is drawn in the default color.
      /// </summary>
      protected override Color GetTextColor(TreeNode node) {
         // Nodes whose Tag is null keep the default colour; only a NodeInfo reporting IsConnected
         // false is drawn grey.
         NodeInfo info = ( NodeInfo )node.Tag;
         if (info != null && !info.IsConnected)
            return SystemColors.GrayText;
         else
            return base.GetTextColor(node);
      }

      /// <summary>
      /// Get the font to be used for the node. The text will be drawn italic 
      /// for unconnected managed entities.
      /// </summary>
      /// <param name="node"></param>
      /// <returns></returns>
      protected override Font GetTextFont(TreeNode node) {
         // Same rule as GetTextColor: m_italicFont is used only for nodes whose NodeInfo is not
         // connected.
         NodeInfo info = ( NodeInfo )node.Tag;
         if (info != null && !info.IsConnected)
            return m_italicFont;
         else
            return base.GetTextFont(node);
      }
      
      /// <summary>
      /// Decides whether a datacenter can take a new child of childType in the current tree style,
      /// by checking that the datacenter has the root folder that would hold it. Host style allows
      /// any managed-object child unless the compute-resource root folder is missing. Datastore and
      /// Network styles allow only folders. Every other style allows only folders, VMs and vApps
      /// under the VM root folder. Example: dragging a HostSystem onto a datacenter in Host style
      /// with a compute-resource root folder present returns true.
      /// </summary>
      private bool IsNewOfChildTypePermitted(Vmomi.Datacenter dc, Type childType) {
         // Make sure that the child type is a manged object.
         if (!childType.IsSubclassOf(typeof(VirtualInfrastructure.ManagedObject))) {
            // Anything that is not a managed object can never be a child.
            return false;
         }

         // Don't allow drag and drop of VM's in templateInventory view, and also should not be able to create
         // new VM is VM folder does not exist
         if (childType == typeof(Vmomi.VirtualMachine) &&
             NavView.TreeStyle != TreeStyles.VMAndTemplate) {
            // VM children are considered only in the VM-and-template style; in every other style
            // they are refused before the datacenter node is looked up.
            return false;
         }

         // Check that the "New" item exists as a valid drop target
         VmomiSupport.DatacenterNode dcNode =
            ( VmomiSupport.DatacenterNode )(( VirtualInfrastructure.ManagedObject ) dc).Service.Inventory.GetNode(( VirtualInfrastructure.ManagedObject ) dc);
         // The Host branch is the only one that can fall through to the final return true; each of
         // the other branches returns its own answer.
         if (NavView.TreeStyle == TreeStyles.Host) {
            if (dcNode != null && dcNode.RootComputeResourceFolder == null) {
               return false;
            }
         } else if (NavView.TreeStyle == TreeStyles.Datastore) {
            return childType == typeof(Vmomi.Folder) && dcNode != null && dcNode.RootDatastoreFolder != null;
         } else if (NavView.TreeStyle == TreeStyles.Network) {
            return childType == typeof(Vmomi.Folder) && dcNode != null && dcNode.RootNetworkFolder != null;           
         } else {
            if (childType == typeof(Vmomi.Folder) ||
                childType == typeof(Vmomi.VirtualMachine) ||
                childType == typeof(Vmomi.VirtualApp)) {
               if (dcNode != null && dcNode.RootVirtualMachineFolder != null) {
                  return true;
               }
            }
            return false;
         }

         return true;
      }

      /// <summary>
      /// Entry point for validation, used by the base tree while dragging and by OnDragDrop.
      /// Refuses drops across different services and drops of an object onto itself, then hands the
      /// pair to the overload that dispatches on type.
      /// </summary>
      protected override DragDropEffects ValidDragDrop() {
         VirtualInfrastructure.ManagedObject draggedObj = GetDraggedManagedObject();
         // No managed object can be resolved from m_dragNode, for example an unrecognised payload,
         // so nothing may be dropped.
         if (draggedObj == null) {
            return DragDropEffects.None;
         }

         VirtualInfrastructure.ManagedObject dropTarget =
             NavViewUtils.ToManagedObject(mDropTarget);

         if (draggedObj.Service != dropTarget.Service) {
            // Disallow dragging between connected versions for now.
            return DragDropEffects.None;
         }

         if (draggedObj == dropTarget) {
            return DragDropEffects.None;
         }

         return ValidDragDrop(draggedObj, dropTarget);
      }

      /// <summary>
      /// m_dragNode can hold a managed object (from a DragEventData payload), an inventory tree
      /// node, or a plain TreeNode from this tree. Each is turned into its managed object, and any
      /// other value gives null.
      /// </summary>
      private VirtualInfrastructure.ManagedObject GetDraggedManagedObject() {
         if (m_dragNode is VirtualInfrastructure.ManagedObject) {
            return ( VirtualInfrastructure.ManagedObject ) m_dragNode;
         } else if (m_dragNode is VmomiSupport.InventoryTreeNode) {
            return ( m_dragNode as VmomiSupport.InventoryTreeNode ).ManagedObject;
         } else if (m_dragNode is TreeNode) {
            return NavViewUtils.ToManagedObject(( TreeNode ) m_dragNode);
         }
         return null;
      }

      /// <summary>
      /// Dispatches on the dragged object's type. Compute resources, hosts and VMs dropped on a
      /// datacenter are first checked with IsNewOfChildTypePermitted. If that check fails, they
      /// still fall through to their own overload, where a VM on a datacenter is refused but a host
      /// on a datacenter is allowed.
      /// </summary>
      private DragDropEffects ValidDragDrop(
         VirtualInfrastructure.ManagedObject draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         if (dropTarget is Vmomi.Datacenter) {
            if (draggedObj is Vmomi.ComputeResource ||
                draggedObj is Vmomi.HostSystem ||
                draggedObj is Vmomi.VirtualMachine) {
               if (
                  IsNewOfChildTypePermitted(
                     (Vmomi.Datacenter)dropTarget, 
                     draggedObj.GetType()
                  )
               ) {
                  return DragDropEffects.Move;
               }
            }
         }

         // Only the first matching type test runs. A vApp matches the ResourcePool test and is
         // handled by the resource pool overload.
         if (draggedObj is Vmomi.VirtualMachine) {
            return ValidDragDrop((Vmomi.VirtualMachine) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.Folder) {
            return ValidDragDrop((Vmomi.Folder) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.Datacenter) {
            return ValidDragDrop((Vmomi.Datacenter) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.HostSystem) {
            return ValidDragDrop((Vmomi.HostSystem) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.Datastore) {
            return ValidDragDrop((Vmomi.Datastore) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.Network &&
            !( draggedObj is Vmomi.Dvs.DistributedVirtualPortgroup)) {
            /// <remarks>
            /// It is nearly impossible to move a distributed portgroup from one dvs
            /// to another without moving the VMs and traffic also.
            /// 
            /// Unless the verification checks in the server are improved, disallow
            /// dragging portgroups.
            /// </remarks>
            return ValidDragDrop((Vmomi.Network) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.ComputeResource) {
            return ValidDragDrop((Vmomi.ComputeResource) draggedObj, dropTarget);
         } else if (draggedObj is Vmomi.ResourcePool) {
            // Only the resource pool rules depend on the tree style, so the style is passed
            // explicitly to this static overload.
            return ValidDragDrop((Vmomi.ResourcePool) draggedObj, dropTarget, NavView.TreeStyle);
         } else if (draggedObj is Vmomi.DistributedVirtualSwitch) {
            return ValidDragDrop((Vmomi.DistributedVirtualSwitch) draggedObj, dropTarget);
         }

         return DragDropEffects.None;
      }

      /// <summary>
      /// Rules for moving a VM: the target may be a resource pool, a compute resource, a host other
      /// than the VM's current one, a VM folder, a network, or a datastore outside a storage pod.
      /// Datacenter targets are always refused.
      /// </summary>
      private DragDropEffects ValidDragDrop(
         Vmomi.VirtualMachine draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         // In an inventory of more than one host, a non-template VM whose Relocate method is
         // disabled for this user can't be dragged anywhere. Templates skip this check.
         if (!draggedObj.Service.Inventory.IsSingleHost) {
            VmomiSupport.VirtualMachineNode vmNode =
               ( draggedObj.Service.Inventory.GetNode(draggedObj)) as VmomiSupport.VirtualMachineNode;
            if (vmNode != null && !vmNode.IsTemplate) {
               ReadOnlySet<VirtualInfrastructure.MethodName> draggedDisabledMethods =
                  draggedObj.Service.PermissionsManager.MethodsDisabledOnEntity(draggedObj);
               if (
                  draggedDisabledMethods.Contains(
                     VmomiSupport.MetaTypes.Vmomi.VirtualMachine.Relocate
                  )
               )
                  return DragDropEffects.None;
            }
         }
         // A resource pool or vApp target also needs the pool-assignment privileges checked in
         // CanDropVmOnResourcePool. This check runs before the compute-resource comparison below.
         if (
            dropTarget is Vmomi.ResourcePool &&
            !CanDropVmOnResourcePool(draggedObj, ( Vmomi.ResourcePool ) dropTarget)
         ) {
            return DragDropEffects.None;
         }
         if (dropTarget is Vmomi.Datacenter) {
            // NOTE: Moving a Vm from one datacenter to another is not supported in VC 1.0
            return DragDropEffects.None;
         } else if ((dropTarget is Vmomi.ResourcePool || dropTarget is Vmomi.ComputeResource) ||
                    (IsValidHostForVM(dropTarget, draggedObj))) {
            // The target is mapped to its owning compute resource (pool to its compute resource,
            // host to its compute resource, compute resource to itself) so it can be compared with
            // the VM's current one.
            VmomiSupport.InventoryData inventory =
               dropTarget.Service.Inventory;
            Vmomi.ComputeResource dropTargetCR;
            if (dropTarget is Vmomi.ResourcePool) {
               dropTargetCR = inventory.ComputeResourceFor[( Vmomi.ResourcePool ) dropTarget];
            } else if (dropTarget is Vmomi.HostSystem) {
               dropTargetCR = inventory.ComputeResourceFor[( Vmomi.HostSystem ) dropTarget];
            } else {
               dropTargetCR = dropTarget as Vmomi.ComputeResource;
            }
            Vmomi.ComputeResource draggedCR =
               draggedObj.Service.Inventory.ComputeResourceFor[draggedObj];
            // Staying within the same compute resource is always a Move. Moving into a cluster
            // with no connected hosts is refused. Any other compute resource is allowed. Example:
            // a VM on a standalone host dragged onto a cluster whose hosts are all disconnected
            // gives None.
            if (dropTargetCR == draggedCR) {
               return DragDropEffects.Move;
            } else if (dropTargetCR is Vmomi.ClusterComputeResource &&
                       !inventory.ClusterHasConnectedHosts((Vmomi.ClusterComputeResource) dropTargetCR)) {
               return DragDropEffects.None;
            } else {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.Folder) {
            VmomiSupport.FolderNode dropTargetFolderNode =
               ( VmomiSupport.FolderNode ) dropTarget.Service.Inventory.GetNode(dropTarget);
            // Only folders that hold VMs accept a VM.
            if (dropTargetFolderNode.FolderType == typeof(Vmomi.VirtualMachine)) {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.Network) {
            // Dropping a VM on a network needs the VirtualMachine.Config.EditDevice privilege on
            // the VM.
            if (Helper.CheckPrivilegeOnEntity(draggedObj, VmomiSupport.PrivilegeIds.VirtualMachine.Config.EditDevice)) {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.Datastore) {
            VmomiSupport.DatastoreNode dropTargetDatastoreNode = ( VmomiSupport.DatastoreNode )
               ( dropTarget.Service.Inventory.GetNode(( VirtualInfrastructure.ManagedObject )( Vmomi.Datastore )dropTarget));
            if (( ( VmomiSupport.InventoryTreeNode ) dropTargetDatastoreNode ).Parent is Vmomi.StoragePod) {
               // cannot move vm into storagePod
               return DragDropEffects.None;
            } else {
               return DragDropEffects.Move;
            }
         }

         return DragDropEffects.None;
      }

      /// <summary>
      /// A folder can move into another folder of the same child type, as long as the target is not
      /// the dragged folder itself or one of its descendants. It can also move onto a datacenter,
      /// unless the folder holds datacenters. Example: a VM folder dropped on a VM folder nested
      /// inside it gives None, because IsParent finds the dragged folder above the target.
      /// </summary>
      private static DragDropEffects ValidDragDrop(
         Vmomi.Folder folder,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         VmomiSupport.InventoryTreeNode dropTargetInvnNode = dropTarget.Service.Inventory.GetNode((dropTarget));
         
         // check if folders children type matches dragged folder's children type
         Type draggedFolderChildType = folder.Service.Inventory.Topology.ChildTypeOf(folder);
         
         if (dropTarget is Vmomi.Folder) {
            Type dropTargetFolderType = ((VmomiSupport.FolderNode)dropTargetInvnNode).FolderType;
            // Both sides are compared by the type of child they hold: the dragged folder through
            // the topology, the target through its FolderNode.
            if (draggedFolderChildType == dropTargetFolderType &&
               !IsParent(folder, dropTarget as Vmomi.Folder)) {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.Datacenter) {
            if (draggedFolderChildType != typeof(Vmomi.Datacenter)) {
               return DragDropEffects.Move;
            }
         }

         return DragDropEffects.None;
      }

      private static DragDropEffects ValidDragDrop(
         Vmomi.Datacenter draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         // A datacenter can move only into a folder whose children are datacenters.
         if (dropTarget is Vmomi.Folder) {
            VmomiSupport.FolderNode dropTargetFolderNode =
               ( VmomiSupport.FolderNode ) dropTarget.Service.Inventory.GetNode(dropTarget);
            if (dropTargetFolderNode.FolderType == typeof(Vmomi.Datacenter)) {
               return DragDropEffects.Move;
            }
         }
         return DragDropEffects.None;
      }

      private static DragDropEffects ValidDragDrop(
         Vmomi.HostSystem draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         // Hosts are accepted by clusters and datacenters without further checks, and by folders
         // only when those folders hold compute resources.
         if (dropTarget is Vmomi.ClusterComputeResource ||
             dropTarget is Vmomi.Datacenter) {
            return DragDropEffects.Move;
         } else if (dropTarget is Vmomi.Folder) {
            VmomiSupport.FolderNode dropTargetFolderNode =
               ( VmomiSupport.FolderNode ) dropTarget.Service.Inventory.GetNode(dropTarget);
            if (dropTargetFolderNode.FolderType == typeof(Vmomi.ComputeResource)) {
               return DragDropEffects.Move;
            }
         }
         return DragDropEffects.None;
      }

      private static DragDropEffects ValidDragDrop(
         Vmomi.Datastore draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         // Moving a datastore needs the Datastore.Move privilege on it. Any datacenter then
         // accepts it, but a folder accepts it only if the folder holds datastores.
         if (dropTarget is Vmomi.Folder || dropTarget is Vmomi.Datacenter) {
            if (Helper.CheckPrivilegeOnEntity(draggedObj, VmomiSupport.PrivilegeIds.Datastore.Move)) {
               if (dropTarget is Vmomi.Datacenter) {
                  return DragDropEffects.Move;
               } else {
                  VmomiSupport.FolderNode dropTargetFolderNode =
                     ( VmomiSupport.FolderNode ) dropTarget.Service.Inventory.GetNode(dropTarget);
                  if (dropTargetFolderNode.FolderType == typeof(Vmomi.Datastore)) {
                     return DragDropEffects.Move;
                  }
               }
            }
         }
         return DragDropEffects.None;
      }

      private static DragDropEffects ValidDragDrop(
         Vmomi.Network draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         // A network can move only within its own datacenter, and needs Network.Move on itself.
         // The target must be that datacenter or a network folder inside it.
         if (dropTarget is Vmomi.Folder || dropTarget is Vmomi.Datacenter) {
            if (Helper.CheckPrivilegeOnEntity(draggedObj, VmomiSupport.PrivilegeIds.Network.Move)) {
               VmomiSupport.InventoryData inventory = dropTarget.Service.Inventory;
               if (dropTarget is Vmomi.Datacenter) {
                  // The datacenter target must be the datacenter that already holds the network.
                  if (dropTarget != inventory.DatacenterFor[draggedObj]) {
                     return DragDropEffects.None;
                  }
                  return DragDropEffects.Move;
               } else {
                  if (inventory.DatacenterFor[draggedObj] !=
                      inventory.DatacenterFor[( Vmomi.ManagedEntity ) dropTarget]) {
                     return DragDropEffects.None;
                  }
                  VmomiSupport.FolderNode dropTargetFolderNode =
                     inventory.GetNode<VmomiSupport.FolderNode>(dropTarget);
                  if (dropTargetFolderNode.FolderType == typeof(Vmomi.Network)) {
                     return DragDropEffects.Move;
                  }
               }
            }
         }
         return DragDropEffects.None;
      }

      private static DragDropEffects ValidDragDrop(
         Vmomi.ComputeResource draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      ) {
         // A compute resource can go into any cluster, or into a folder that holds compute
         // resources.
         if (dropTarget is Vmomi.ClusterComputeResource) {
            return DragDropEffects.Move;
         } else if (dropTarget is Vmomi.Folder) {
            VmomiSupport.FolderNode dropTargetFolderNode =
               ( VmomiSupport.FolderNode ) dropTarget.Service.Inventory.GetNode(dropTarget);
            if (dropTargetFolderNode.FolderType == typeof(Vmomi.ComputeResource)) {
               return DragDropEffects.Move;
            }
         }

         return DragDropEffects.None;
      }
      /// <summary>
      /// Resource pools and vApps share this overload. The root pool is never movable. Another pool
      /// is a target only when CanDropResourcePoolOnResourcePool agrees. The owning compute
      /// resource is a target only when the pool is already inside it. Folders and datacenters
      /// accept only vApps, and only in the VM-and-template style.
      /// </summary>
      private static DragDropEffects ValidDragDrop(
         Vmomi.ResourcePool draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget,
         TreeStyles treeStyle
      ) {
         Vmomi.ResourcePool rootPool = VmomiSupport.Inventory.Utils.RootResourcePoolOf(draggedObj);
         // Null covers a pool whose root can't be resolved; such a pool, like the root pool itself
         // (matched by Suid), is not draggable.
         if (rootPool == null || draggedObj.Suid == rootPool.Suid) {
            return DragDropEffects.None;
         }
         if (dropTarget is Vmomi.ResourcePool) {
            if (CanDropResourcePoolOnResourcePool(draggedObj,
                        ( Vmomi.ResourcePool ) dropTarget)) {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.ComputeResource) {
            Vmomi.ComputeResource draggedCr =
               draggedObj.Service.Inventory.ComputeResourceFor[draggedObj];
            // Dropping on the compute resource is allowed only for the pool's own compute
            // resource, which moves it to the top level there.
            if (draggedCr == dropTarget) {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.Folder
                    && draggedObj is Vmomi.VirtualApp
                    && treeStyle == TreeStyles.VMAndTemplate) {
            // A vApp may move to a VM folder only within its own datacenter; the folder type and
            // privileges are checked by CanDropVAppOnFolder.
            if (draggedObj.Service.Inventory.DatacenterFor[draggedObj] == dropTarget.Service.Inventory.DatacenterFor[( Vmomi.Folder )dropTarget] &&
                CanDropVAppOnFolder(draggedObj as Vmomi.VirtualApp, dropTarget as Vmomi.Folder)) {
               return DragDropEffects.Move;
            }
         } else if (dropTarget is Vmomi.Datacenter
                 && draggedObj is Vmomi.VirtualApp
                 && treeStyle == TreeStyles.VMAndTemplate) {
            // A vApp dropped on its own datacenter is treated as a drop on that datacenter's root
            // VM folder.
            if (dropTarget.Service.Inventory.DatacenterFor[draggedObj] == dropTarget) {
               VmomiSupport.DatacenterNode dc = dropTarget.Service.Inventory.GetNode<VmomiSupport.DatacenterNode>(dropTarget);
               VmomiSupport.FolderNode rootVm = dc.RootVirtualMachineFolder;
               if (CanDropVAppOnFolder(draggedObj as Vmomi.VirtualApp, rootVm.ManagedObject as Vmomi.Folder)) {
                  return DragDropEffects.Move;
               }
            }
         }

         return DragDropEffects.None;
      }

      /// <summary>
      /// A distributed switch needs DVSwitch.Move on itself. It also needs Network.Move on every
      /// portgroup of that switch, found by scanning all portgroups in its datacenter. It can then
      /// move only to a network folder in the same datacenter or to that datacenter itself.
      /// </summary>
      private static DragDropEffects ValidDragDrop(
         Vmomi.DistributedVirtualSwitch draggedObj,
         VirtualInfrastructure.ManagedObject dropTarget
      )
      {
         if (Helper.CheckPrivilegeOnEntity(draggedObj, VmomiSupport.PrivilegeIds.DVSwitch.Move))
         {
            VmomiSupport.InventoryData inv = dropTarget.Service.Inventory;
            VmomiSupport.Inventory.Topology topology = inv.Topology;
            Vmomi.Datacenter dc = inv.DatacenterFor[draggedObj];
            ICollection<Vmomi.Dvs.DistributedVirtualPortgroup> dvpgs =
               VmomiSupport.Inventory.Utils.AllDescendentsOfType<Vmomi.Dvs.DistributedVirtualPortgroup>(dc);
            
            // This loop visits every portgroup in the datacenter. One portgroup of this switch
            // that lacks Network.Move blocks the whole drag.
            foreach(Vmomi.Dvs.DistributedVirtualPortgroup dvpg in dvpgs){               
               if (topology.DvsOf(dvpg) == draggedObj)
               {
                  if (!Helper.CheckPrivilegeOnEntity(dvpg, VmomiSupport.PrivilegeIds.Network.Move))
                  {
                     return DragDropEffects.None;
                  }
               }               
            }

            if (dropTarget is Vmomi.Folder) {
               if (inv.DatacenterFor[draggedObj] != inv.DatacenterFor[dropTarget as Vmomi.Folder]) {
                  return DragDropEffects.None;
               }
               VmomiSupport.FolderNode dropTargetFolderNode = inv.GetNode<VmomiSupport.FolderNode>(dropTarget);
               // Unlike the other folder checks, a missing folder node gives None here and does
               // not throw.
               if (dropTargetFolderNode != null && dropTargetFolderNode.FolderType == typeof(Vmomi.Network)) {
                  return DragDropEffects.Move;
               }
            }
            else if (dropTarget is Vmomi.Datacenter)
            {
               if (inv.DatacenterFor[draggedObj] != (Vmomi.Datacenter)dropTarget) {
                  return DragDropEffects.None;
               }
               return DragDropEffects.Move;
            }
         }
         return DragDropEffects.None;
      }

      /// <summary>
      /// Despite the variable name, HostFor gives the host the VM runs on now, so the result is
      /// true only when the target is a different host.
      /// </summary>
      private static bool IsValidHostForVM(
         VirtualInfrastructure.ManagedObject dropTarget,
         VirtualInfrastructure.ManagedObject draggedObj
      ) {
         if (dropTarget is Vmomi.HostSystem && draggedObj is Vmomi.VirtualMachine) {
            Vmomi.VirtualMachine dragVm = (Vmomi.VirtualMachine)draggedObj;
            Vmomi.HostSystem destinationHost = draggedObj.Service.Inventory.HostFor[dragVm];
            return (destinationHost != (Vmomi.HostSystem)dropTarget);            
         }

         return false;
      }

      /// <summary>
      /// All checks are combined with &amp;= and must all pass; every check runs, even after one
      /// has failed. Templates are never dropped on a pool. A vApp target needs VApp.AssignVM on
      /// the VM and on the vApp. A plain pool needs Resource.AssignVMToPool on both. Each target
      /// check also passes the target's disabled methods and the matching MoveInto method to
      /// Helper.HasPrivilege.
      /// </summary>
      private static bool CanDropVmOnResourcePool(Vim.VirtualMachine source,
         Vim.ResourcePool target) {
         ReadOnlySet<VirtualInfrastructure.MethodName> disabledMethods =
            target.Service.PermissionsManager.MethodsDisabledOnEntity(target);
         VmomiSupport.VirtualMachineNode node =
            (source.Service.Inventory.GetNode(source)) as VmomiSupport.VirtualMachineNode;
         bool canDrop = (node != null && !(node.IsTemplate));
         if (target is Vim.VirtualApp) {
            canDrop &= Helper.CheckPrivilegeOnEntity(source, VmomiSupport.PrivilegeIds.VApp.AssignVM);
            canDrop &= Helper.HasPrivilege(
               target, disabledMethods,
               VmomiSupport.MetaTypes.Vmomi.VirtualApp.MoveInto,
               VmomiSupport.PrivilegeIds.VApp.AssignVM
            );
         } else {
            canDrop &= Helper.CheckPrivilegeOnEntity(source, VmomiSupport.PrivilegeIds.Resource.AssignVMToPool);
            canDrop &= Helper.HasPrivilege(
               target, disabledMethods,
               VmomiSupport.MetaTypes.Vmomi.ResourcePool.MoveInto,
               VmomiSupport.PrivilegeIds.Resource.AssignVMToPool
            );
         }
         return canDrop;
      }

      /// <summary>
      /// The source needs a move privilege on itself and on its current parent, and the target
      /// needs an assign privilege through MoveInto. The privilege depends on the pair: vApp into
      /// vApp uses VApp.AssignVApp, vApp into pool uses Resource.AssignVAppToPool, pool into vApp
      /// uses VApp.AssignResourcePool, and pool into pool uses Resource.MovePool.
      /// </summary>
      private static bool CanDropResourcePoolOnResourcePool(Vim.ResourcePool source,
                                    Vim.ResourcePool target) {
         // IsParent is also true when target is source itself, so this refuses both a pool dropped
         // on itself and a pool dropped on any of its descendants.
         if (IsParent(source, target)) {
            return false;
         }
         ReadOnlySet<VirtualInfrastructure.MethodName> disabledMethods =
            target.Service.PermissionsManager.MethodsDisabledOnEntity(target);
         bool canDrop = true;
         if (source is Vim.VirtualApp) {
            canDrop &= Helper.CheckPrivilegeOnEntity(source, VmomiSupport.PrivilegeIds.VApp.Move);
            VmomiSupport.InventoryTreeNode md = source.Service.Inventory.GetNode(source);
            // The current parent also needs VApp.Move, because the vApp is taken out of it.
            canDrop &= Helper.CheckPrivilegeOnEntity(( Vim.ManagedEntity ) md.Parent, VmomiSupport.PrivilegeIds.VApp.Move);

            if (target is Vim.VirtualApp) {
               canDrop &=
                  Helper.HasPrivilege(
                     target, disabledMethods,
                     VmomiSupport.MetaTypes.Vmomi.VirtualApp.MoveInto,
                     VmomiSupport.PrivilegeIds.VApp.AssignVApp
                  );
            }
            else {
               canDrop &=
                  Helper.HasPrivilege(
                     target, disabledMethods,
                     VmomiSupport.MetaTypes.Vmomi.ResourcePool.MoveInto,
                     VmomiSupport.PrivilegeIds.Resource.AssignVAppToPool
                  );
            }
         }
         else {
            canDrop &= Helper.CheckPrivilegeOnEntity(source, VmomiSupport.PrivilegeIds.Resource.MovePool);
            VmomiSupport.InventoryTreeNode md = source.Service.Inventory.GetNode(source);
            canDrop &= Helper.CheckPrivilegeOnEntity(( Vim.ManagedEntity ) md.Parent, VmomiSupport.PrivilegeIds.Resource.MovePool);

            if (target is Vim.VirtualApp) {
               canDrop &=
                  Helper.HasPrivilege(
                     target, disabledMethods,
                     VmomiSupport.MetaTypes.Vmomi.VirtualApp.MoveInto,
                     VmomiSupport.PrivilegeIds.VApp.AssignResourcePool
                  );
            }
            else {
               canDrop &=
                  Helper.HasPrivilege(
                     target, disabledMethods,
                     VmomiSupport.MetaTypes.Vmomi.ResourcePool.MoveInto,
                     VmomiSupport.PrivilegeIds.Resource.MovePool
                  );
            }
         }
         return canDrop;
      }

      /// <summary>
      /// Walks up the inventory tree from child through ParentNode until it reaches the root.
      /// Returns true if parent's node is found along the way, including when child and parent are
      /// the same entity. Both nodes are looked up in parent's service inventory.
      /// </summary>
      private static bool IsParent(Vim.ManagedEntity parent, Vim.ManagedEntity child) { 
         VmomiSupport.InventoryTreeNode parentNode = 
                  parent.Service.Inventory.GetNode<VmomiSupport.InventoryTreeNode>(parent);
         VpxDebug.Assert(parentNode != null);
         VmomiSupport.InventoryTreeNode currentNode = parent.Service.Inventory.GetNode<VmomiSupport.InventoryTreeNode>(child);
         VpxDebug.Assert(currentNode != null);
         while (currentNode != null) {
            if (currentNode == parentNode) {
               return true;
            }
            currentNode = ( VmomiSupport.InventoryTreeNode ) currentNode.ParentNode;
         }
         return false;
      }

      /// <summary>
      /// A vApp can go into a folder only if the folder holds VMs and the folder allows MoveInto
      /// with VApp.AssignVApp. The vApp and its current parent both need VApp.Move. The checks are
      /// ordered from cheapest to most involved, and the first failure returns false.
      /// </summary>
      private static bool CanDropVAppOnFolder(Vim.VirtualApp source,
         Vim.Folder target) {
         VmomiSupport.FolderNode folderNode =
            ( VmomiSupport.FolderNode )(target.Service.Inventory.GetNode(target));
         if (folderNode.FolderType != typeof(Vim.VirtualMachine)) {
            return false;
         }
         ReadOnlySet<VirtualInfrastructure.MethodName> disabledMethods =
            target.Service.PermissionsManager.MethodsDisabledOnEntity(target);
         if (!Helper.HasPrivilege(target, disabledMethods, 
               VmomiSupport.MetaTypes.Vmomi.Folder.MoveInto,
               VmomiSupport.PrivilegeIds.VApp.AssignVApp)) {
            return false;
         }
         if (!Helper.CheckPrivilegeOnEntity(source, VmomiSupport.PrivilegeIds.VApp.Move)) {
            return false;
         }
         VmomiSupport.InventoryTreeNode n = source.Service.Inventory.GetNode(source);

         /// <remarks>
         /// If we cannot resolve the parent, (which should not be the case), 
         /// dont allow dragging.
         /// </remarks>
          
          Vim.ManagedEntity parentEntity = n.Parent as Vim.ManagedEntity;
          if(parentEntity == null)
            return false;

          return Helper.CheckPrivilegeOnEntity(parentEntity, VmomiSupport.PrivilegeIds.VApp.Move);
      }
      #region Event handling functions

      /// <summary>
      /// Triggered when the TreeView starts a drag-drop operation. 
      /// Drags only start on the PressLeft mouse event to prevent the ctrl-click or shift-click from
      /// misbehaving as a drag operation.
      /// </summary>
      protected override void OnItemDrag(ItemDragEventArgs e) {
         // The base handler runs first, even for drags that are then ignored.
         base.OnItemDrag(e);
         // Don't allow dragging for right and mid buttons.
         if (e.Button != MouseButtons.Left)
            return;

         VirtualInfrastructure.ManagedObject draggedObj = GetDraggedManagedObject();
         if (draggedObj == null) {
            return;
         }
         // The drag list is replaced before the root check below, so it holds the object even when
         // no drag starts.
         m_dragObjects = new ArrayList();
         m_dragObjects.Add(draggedObj);
         /// <remarks>
         /// Don't allow dragging of the root object (so it can't be dropped on itself)
         /// </remarks>
         VirtualInfrastructure.ManagedObject root = draggedObj.Service.Inventory.Root.ManagedObject;
         if (draggedObj != root) {
            // The managed object itself is the drag data, and only Move is offered.
            DoDragDrop(draggedObj, DragDropEffects.Move);
         }
      }

      /// <summary>
      /// Triggered when an object has been dragged into the navTree's window.
      /// Set the drag effect to Move when the dragged data carries DragEventData.
      /// </summary>
      protected override void OnDragEnter(DragEventArgs drgevent) {
         // Only payloads that carry DragEventData are accepted; anything else shows no drop
         // effect.
         if (drgevent.Data.GetDataPresent(typeof(DragEventData))) {
            PreDragEnter();
            // If a drag node is already set, it is kept and the payload is not read.
            if (m_dragNode == null) {
               object[] dataObjects;
               object data = drgevent.Data.GetData(typeof(DragEventData));
               DragEventData eventData = data as DragEventData;
               if (eventData != null) {
                  dataObjects = eventData.Data;
               } else {
                  // When the returned object is not this DragEventData type, its public Data
                  // property is read by reflection and cast to an object array.
                  dataObjects = data.GetType().InvokeMember("Data", 
                     BindingFlags.GetProperty, null, data, null) as object[];
               }
               m_dragObjects = new ArrayList(dataObjects);
               // The first payload object becomes the drag node, so the payload must hold at least
               // one object.
               m_dragNode = m_dragObjects[0];
               drgevent.Effect = DragDropEffects.Move;
            }
         } else {
            drgevent.Effect = DragDropEffects.None;
         }
         base.OnDragEnter(drgevent);
      }

      /// <summary>
      /// Triggered when a managed object has been dropped on this NavTree. Move the
      /// object to the new location, assuming that the operation is valid.
      /// </summary>
      protected override void OnDragDrop(DragEventArgs drgevent) {
         // The drop is checked again with ValidDragDrop. Subscribers receive the raw m_dragNode
         // and target node and must carry out the move themselves.
         if (OnDrop != null && mDropTarget != null && ValidDragDrop() != DragDropEffects.None) {
            OnDrop(m_dragNode, mDropTarget);
         }
         base.OnDragDrop(drgevent);
      }

      #endregion

      /// <summary>
      /// Shows DisplayMessage in an error dialog with the common error caption.
      /// </summary>
      public override void OnDisplayMessage() {
         Dialogs.ShowError(DisplayMessage, VpxClientCommonStrings.Common_Util_Error);
      }

      #endregion

      #region Public NavTree Private Fields

      /// <summary>
      /// Its TreeStyle is read during drag validation, so it must be assigned before any drag
      /// reaches IsNewOfChildTypePermitted or a resource pool check.
      /// </summary>
      private NavView mNavView = null;
      private ArrayList m_dragObjects = null;

      #endregion
   }
}
