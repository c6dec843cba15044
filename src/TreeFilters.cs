using System;

namespace VpxClientCommon
{
   /// <summary>
   /// Which kinds of inventory objects the navigation tree shows. The plural and folder names are
   /// single bits: NavViewUtils.TreeFilterRequiredToShowType gives each Util.Inventory.Types the
   /// bit it needs, and the expansion and expander checks test them. The singular names are what
   /// the styles are built from (NavView.ToTreeFilter); each is the union of the bits it shows.
   /// </summary>
   /// <remarks>
   /// Every style is Datacenter|Folder plus its own names, so a bit that only one style may show
   /// must come from a name only that style has: the datacenter's host folder comes with Host and
   /// Cluster (Hosts style only), its virtual machine folder with VirtualApp (VmTemplateFolders
   /// only; VirtualMachine and Template must stay single bits, because ShowType clears one bit and
   /// ShowingVMs/ShowingTemplates then test the singular name).
   /// </remarks>
   [Flags]
   public enum TreeFilters
   {
      None = 0,

      /// <summary>Folders that hold datacenters, the root folder among them.</summary>
      VCs = 0x1,
      Datacenters = 0x2,
      /// <summary>Folders of virtual machines, templates and vApps.</summary>
      VMFolders = 0x4,
      /// <summary>Folders of hosts and clusters.</summary>
      HostFolders = 0x8,
      /// <summary>Folders of datastores and datastore clusters.</summary>
      OtherFolders = 0x10,
      NetworkFolders = 0x20,
      /// <summary>Clusters and the compute resources of standalone hosts.</summary>
      Hosts = 0x40,
      /// <summary>The hosts of a cluster, shown under it.</summary>
      ClusterHosts = 0x80,
      ResourcePools = 0x100,
      vApps = 0x200,
      VMs = 0x400,
      Templates = 0x800,
      Datastores = 0x1000,
      StoragePods = 0x2000,
      Networks = 0x4000,
      Dvs = 0x8000,
      DvPortGroups = 0x10000,

      Datacenter = Datacenters,
      Folder = VCs,
      Host = Hosts | ClusterHosts | HostFolders,
      Cluster = Hosts | HostFolders,
      ResourcePool = ResourcePools | vApps,
      VirtualMachine = VMs,
      Template = Templates,
      VirtualApp = vApps | VMFolders,
      Datastore = Datastores | StoragePods | OtherFolders,
      Network = Networks | Dvs | DvPortGroups | NetworkFolders,

      /// <summary>Datastores and their folders: with Datacenter|Folder, a tree to pick a datastore.</summary>
      StorageOnly = Datastore,

      All = ~None,
   }
}
