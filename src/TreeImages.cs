/*
 * Gives each tree icon a fixed integer index. Static field initializers run in the order they are
 * written, so each field takes the next value of the counter, from 0 for Blank up to 98 for
 * StoragePodYellow. An image list looked up with these fields has to hold its images in exactly
 * this order. Most object kinds come as a set of variants (plain, transparent, red, yellow and so
 * on) that sit next to each other. Adding, removing or moving a field changes the index of every
 * field after it.
 */
namespace VpxClientCommon {
   using System.Windows.Forms;

   using VpxClientCommon.Util;

   using VirtualInfrastructure;

   public class TreeImages {
      /// <summary>
      /// Declared first so that it is already 0 when the first initializer below reads it; after
      /// the last field it holds 99, the number of indices given out.
      /// </summary>
      static int sIndex = 0;

      /// <summary>
      /// The fields are public, static and not readonly, so any code can overwrite an index after
      /// startup.
      /// </summary>
      public static int Blank = sIndex++;
      /// <summary>
      /// Counting along: ComputeResource is 1, its transparent, red and yellow variants are 2 to 4,
      /// and Datacenter is 5.
      /// </summary>
      public static int ComputeResource = sIndex++;
      public static int ComputeResourceTransparent = sIndex++;
      public static int ComputeResourceRed = sIndex++;
      public static int ComputeResourceYellow = sIndex++;
      public static int Datacenter = sIndex++;
      public static int DatacenterTransparent = sIndex++;
      public static int DatacenterRed = sIndex++;
      public static int DatacenterYellow = sIndex++;
      public static int Datastore = sIndex++;
      public static int DatastoreTransparent = sIndex++;
      public static int DatastoreRed = sIndex++;
      public static int DatastoreYellow = sIndex++;
      /// <summary>
      /// Datastore starts at 9 and has more variants than most kinds: maintenance and SVA forms
      /// follow its four colour forms, up to 17.
      /// </summary>
      public static int DatastoreMaintenance = sIndex++;
      public static int DatastoreSVA = sIndex++;
      public static int DatastoreMaintenanceSVA = sIndex++;
      public static int DatastoreRedSVA = sIndex++;
      public static int DatastoreYellowSVA = sIndex++;
      /// <summary>
      /// Folder is 18 and its open forms are 20 and 21, so Host lands at 22.
      /// </summary>
      public static int Folder = sIndex++;
      public static int FolderTransparent = sIndex++;
      public static int FolderOpen = sIndex++;
      public static int FolderOpenTransparent = sIndex++;
      public static int Host = sIndex++;
      public static int HostTransparent = sIndex++;
      public static int HostDisconnected = sIndex++;
      public static int HostMaintenanceMode = sIndex++;
      public static int HostStandBy = sIndex++;
      public static int HostRed = sIndex++;
      public static int HostYellow = sIndex++;
      public static int ResourcePool = sIndex++;
      public static int ResourcePoolTransparent = sIndex++;
      public static int ResourcePoolRed = sIndex++;
      public static int ResourcePoolYellow = sIndex++;
      public static int Network = sIndex++;
      public static int NetworkTransparent = sIndex++;
      public static int NetworkRed = sIndex++;
      public static int NetworkYellow = sIndex++;
      /// <summary>
      /// Virtual machine icons fill the largest block, one index for each combination of power
      /// state, fault tolerance role and SVA that is listed.
      /// </summary>
      public static int VirtualMachine = sIndex++;
      public static int VirtualMachineTransparent = sIndex++;
      public static int VirtualMachineFolder = sIndex++;
      public static int VirtualMachineFolderTransparent = sIndex++;
      public static int VirtualMachineFolderOpen = sIndex++;
      public static int VirtualMachineFolderOpenTransparent = sIndex++;
      public static int VirtualMachineOn = sIndex++;
      public static int VirtualMachineStuck = sIndex++;
      public static int VirtualMachineRed = sIndex++;
      public static int VirtualMachineTemplate = sIndex++;
      public static int VirtualMachineYellow = sIndex++;
      public static int VirtualMachineSuspended = sIndex++;
      public static int VirtualMachinePrimaryFT = sIndex++;
      public static int VirtualMachineOnPrimaryFT = sIndex++;
      public static int VirtualMachineStuckPrimaryFT = sIndex++;
      public static int VirtualMachineRedPrimaryFT = sIndex++;
      public static int VirtualMachineYellowPrimaryFT = sIndex++;
      public static int VirtualMachineSuspendedPrimaryFT = sIndex++;
      /// <summary>
      /// The secondary fault tolerance set has no Stuck or Suspended entry but adds Restart, so it
      /// is shorter than the primary set.
      /// </summary>
      public static int VirtualMachineSecondaryFT = sIndex++;
      public static int VirtualMachineOnSecondaryFT = sIndex++;
      public static int VirtualMachineRedSecondaryFT = sIndex++;
      public static int VirtualMachineYellowSecondaryFT = sIndex++;
      public static int VirtualMachineRestartSecondaryFT = sIndex++;
      /// <summary>
      /// The SVA forms repeat the virtual machine list above in the same order, one index each.
      /// </summary>
      public static int VirtualMachineSVA = sIndex++;
      public static int VirtualMachineOnSVA = sIndex++;
      public static int VirtualMachineStuckSVA = sIndex++;
      public static int VirtualMachineRedSVA = sIndex++;
      public static int VirtualMachineTemplateSVA = sIndex++;
      public static int VirtualMachineYellowSVA = sIndex++;
      public static int VirtualMachineSuspendedSVA = sIndex++;
      public static int VirtualMachinePrimaryFTSVA = sIndex++;
      public static int VirtualMachineOnPrimaryFTSVA = sIndex++;
      public static int VirtualMachineStuckPrimaryFTSVA = sIndex++;
      public static int VirtualMachineRedPrimaryFTSVA = sIndex++;
      public static int VirtualMachineYellowPrimaryFTSVA = sIndex++;
      public static int VirtualMachineSuspendedPrimaryFTSVA = sIndex++;
      public static int VirtualMachineSecondaryFTSVA = sIndex++;
      public static int VirtualMachineOnSecondaryFTSVA = sIndex++;
      public static int VirtualMachineRedSecondaryFTSVA = sIndex++;
      public static int VirtualMachineYellowSecondaryFTSVA = sIndex++;
      public static int VirtualMachineRestartSecondaryFTSVA = sIndex++;
      /// <summary>
      /// The vApp, distributed switch and port group icons follow the same pattern of next-in-line
      /// indices.
      /// </summary>
      public static int VAppIcon = sIndex++;
      public static int VAppIconTransparent = sIndex++;
      public static int VAppRunningIcon = sIndex++;
      public static int VAppSuspendedIcon = sIndex++;
      public static int DistributedVirtualSwitch = sIndex++;
      public static int DistributedVirtualSwitchTransparent = sIndex++;
      public static int DistributedVirtualSwitchRed = sIndex++;
      public static int DistributedVirtualSwitchYellow = sIndex++;
      public static int DVPortGroup = sIndex++;
      public static int DVPortGroupTransparent = sIndex++;
      public static int DVPortGroupRed = sIndex++;
      public static int DVPortGroupYellow = sIndex++;
      public static int VirtualCenter = sIndex++;
      public static int UplinkPortGroup = sIndex++;
      public static int UplinkPortGroupTransparent = sIndex++;
      public static int UplinkPortGroupRed = sIndex++;
      public static int UplinkPortGroupYellow = sIndex++;
      public static int StoragePod = sIndex++;
      public static int StoragePodTransparent = sIndex++;
      public static int StoragePodRed = sIndex++;
      /// <summary>
      /// Last index handed out, 98; a new icon added after it gets 99.
      /// </summary>
      public static int StoragePodYellow = sIndex++;
   }
}
