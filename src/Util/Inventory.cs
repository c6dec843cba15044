using System;

using VirtualInfrastructure;
using VmomiSupport;

namespace VpxClientCommon.Util
{
   /// <summary>
   /// Classifies inventory objects by the role they play in the navigation tree. The tree picks
   /// icons by it (NavViewUtils.ImageIndexForNode), the filter bit an object needs to be shown
   /// (NavViewUtils.TreeFilterRequiredToShowType) and the lists their hierarchy text
   /// (ListViewData).
   /// </summary>
   public static class Inventory
   {
      /// <summary>
      /// The roles. The names are the ones the tree code tests; what each one holds is said on
      /// it, and is what those tests expect (a folder's role follows the type of objects it
      /// holds, a compute resource's whether it is a cluster).
      /// </summary>
      public enum Types
      {
         /// <summary>The root folder and the folders that hold datacenters.</summary>
         Root,
         /// <summary>
         /// A folder of virtual machines, templates and vApps. In a single-host inventory the
         /// host's folder is shown as the host itself.
         /// </summary>
         Host,
         /// <summary>A folder of hosts and clusters.</summary>
         Folder,
         /// <summary>A folder of datastores and datastore clusters.</summary>
         VmFolder,
         /// <summary>A folder of networks and distributed switches.</summary>
         HostFolder,
         Datacenter,
         /// <summary>A cluster.</summary>
         ComputeResource,
         /// <summary>
         /// A compute resource that is not a cluster: the one a standalone host lives in, which
         /// the tree shows as that host.
         /// </summary>
         Cluster,
         /// <summary>A host itself (a host in a cluster is shown under the cluster).</summary>
         StandaloneHost,
         ResourcePool,
         VirtualApp,
         /// <summary>A virtual machine that is not a template.</summary>
         VM,
         Template,
         Datastore,
         /// <summary>A datastore cluster.</summary>
         StoragePod,
         Network,
         Dvs,
         DvPortGroup,

         DataCenter = Datacenter,
         ClusterComputeResource = Cluster,
         VirtualMachine = VM,
      }

      /// <summary>
      /// The role of an object, from the inventory's data when the object is in the inventory:
      /// a folder's type from its folder node, a template from its virtual machine node. Other
      /// objects are classified as GetTypeUsingLocalInfo does. Null, and objects that are not
      /// inventory entities, give Folder.
      /// </summary>
      public static Types GetType(ManagedObject mo)
      {
         if (mo == null || mo.Service == null)
         {
            return Types.Folder;
         }

         InventoryData inventory = mo.Service.Inventory;
         if (! inventory.Contains(mo))
         {
            return GetTypeUsingLocalInfo(mo);
         }

         InventoryTreeNode node = inventory.GetNode(mo);
         if (mo is Vmomi.Folder && ! (mo is Vmomi.StoragePod))
         {
            FolderNode folderNode = node as FolderNode;
            if (folderNode != null && folderNode.FolderType != null)
            {
               return FolderTypeFor(folderNode.FolderType);
            }
         }
         else if (mo is Vmomi.VirtualMachine)
         {
            VirtualMachineNode vmNode = node as VirtualMachineNode;
            if (vmNode != null)
            {
               return vmNode.IsTemplate ? Types.Template : Types.VM;
            }
         }

         return GetTypeUsingLocalInfo(mo);
      }

      /// <summary>
      /// The role of an object from what the client knows without its inventory data: its type,
      /// and for a folder the type of its children from the topology. A virtual machine counts
      /// as VM here: whether it is a template is inventory data.
      /// </summary>
      public static Types GetTypeUsingLocalInfo(ManagedObject mo)
      {
         // Subtypes are tested before their base types: a datastore cluster is a folder, a
         // cluster a compute resource, a vApp a resource pool, a port group a network.
         if (mo is Vmomi.StoragePod)
            return Types.StoragePod;
         if (mo is Vmomi.Folder)
         {
            Vmomi.Folder folder = (Vmomi.Folder)mo;
            return FolderTypeFor(folder.Service.Inventory.Topology.ChildTypeOf(folder));
         }
         if (mo is Vmomi.Datacenter)
            return Types.Datacenter;
         if (mo is Vmomi.ClusterComputeResource)
            return Types.ComputeResource;
         if (mo is Vmomi.ComputeResource)
            return Types.Cluster;
         if (mo is Vmomi.HostSystem)
            return Types.StandaloneHost;
         if (mo is Vmomi.VirtualApp)
            return Types.VirtualApp;
         if (mo is Vmomi.ResourcePool)
            return Types.ResourcePool;
         if (mo is Vmomi.VirtualMachine)
            return Types.VM;
         if (mo is Vmomi.Datastore)
            return Types.Datastore;
         if (mo is Vmomi.Dvs.DistributedVirtualPortgroup)
            return Types.DvPortGroup;
         if (mo is Vmomi.Network)
            return Types.Network;
         if (mo is Vmomi.DistributedVirtualSwitch)
            return Types.Dvs;
         return Types.Folder;
      }

      /// <summary>
      /// The role of a folder whose children are of childType. A folder of datacenters, or one
      /// whose child type is not known, is a Root folder.
      /// </summary>
      private static Types FolderTypeFor(Type childType)
      {
         if (childType == null)
            return Types.Root;
         if (typeof(Vmomi.VirtualMachine).IsAssignableFrom(childType)
            || typeof(Vmomi.VirtualApp).IsAssignableFrom(childType))
            return Types.Host;
         if (typeof(Vmomi.ComputeResource).IsAssignableFrom(childType)
            || typeof(Vmomi.HostSystem).IsAssignableFrom(childType))
            return Types.Folder;
         if (typeof(Vmomi.Datastore).IsAssignableFrom(childType)
            || typeof(Vmomi.StoragePod).IsAssignableFrom(childType))
            return Types.VmFolder;
         if (typeof(Vmomi.Network).IsAssignableFrom(childType)
            || typeof(Vmomi.DistributedVirtualSwitch).IsAssignableFrom(childType))
            return Types.HostFolder;
         return Types.Root;
      }
   }
}
