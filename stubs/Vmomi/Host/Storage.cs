// Stand-in for the server's description of a host's storage (Vmomi.Host): what kind of volume
// backs a datastore, how each host mounts it, and the host's storage system with its volumes and
// disks. The stand-in server (stubs/Server/Datastores.cs) fills them in from each datastore.
using VirtualInfrastructure;

namespace Vmomi.Host
{
   /// <summary>A datastore kept in a folder of the host's own file system.</summary>
   public class LocalDatastoreInfo : Datastore.Info
   {
      public string Path { get; set; }
   }

   public class VmfsDatastoreInfo : Datastore.Info
   {
      public VmfsVolume Vmfs { get; set; }
   }

   public class NasDatastoreInfo : Datastore.Info
   {
      public NasVolume Nas { get; set; }
   }

   public class FileSystemVolume : DataObject
   {
      /// <summary>"VMFS", "NFS" or "local".</summary>
      public string Type { get; set; }
      public string Name { get; set; }
      public long Capacity { get; set; }
   }

   public class VmfsVolume : FileSystemVolume
   {
      public string Uuid { get; set; }
      public int MajorVersion { get; set; }
      /// <summary>The disk partitions the volume spans.</summary>
      public ScsiDisk.PartitionArray Extent { get; set; }
      /// <summary>Whether the volume sits on solid-state disks; null when unknown.</summary>
      public bool? Ssd { get; set; }
   }

   public class NasVolume : FileSystemVolume
   {
      public string RemoteHost { get; set; }
      public string RemotePath { get; set; }
   }

   /// <summary>How a host mounts a volume.</summary>
   public class MountInfo : DataObject
   {
      public enum AccessMode { readWrite, readOnly }

      public string Path { get; set; }
      /// <summary>The AccessMode's name.</summary>
      public string AccessMode_ { get; set; }
      public bool? Mounted { get; set; }
      public bool? Accessible { get; set; }
   }

   public class FileSystemMountInfo : DataObject
   {
      public enum VStorageSupportStatus { vStorageSupported, vStorageUnsupported, vStorageUnknown }

      public MountInfo MountInfo { get; set; }
      public FileSystemVolume Volume { get; set; }
      /// <summary>The VStorageSupportStatus's name.</summary>
      public string VStorageSupport { get; set; }
   }

   public class FileSystemMountInfoArray : ArrayObject<FileSystemMountInfo>
   {
      public FileSystemMountInfoArray() { }
   }

   /// <summary>The volumes a host has mounted.</summary>
   public class FileSystemVolumeInfo : DataObject
   {
      public FileSystemMountInfoArray MountInfo { get; set; }
   }

   /// <summary>A logical unit of storage a host sees.</summary>
   public class ScsiLun : DataObject
   {
      public enum VStorageSupportStatus { vStorageSupported, vStorageUnsupported, vStorageUnknown }

      public string CanonicalName { get; set; }
      public string DisplayName { get; set; }
      /// <summary>The VStorageSupportStatus's name.</summary>
      public string VStorageSupport { get; set; }
   }

   public class ScsiLunArray : ArrayObject<ScsiLun>
   {
      public ScsiLunArray() { }
   }

   public class ScsiDisk : ScsiLun
   {
      /// <summary>A partition of a disk, by the disk's canonical name and the partition's number.</summary>
      public class Partition : DataObject
      {
         public string DiskName { get; set; }
         public int Partition_ { get; set; }
      }

      public class PartitionArray : ArrayObject<Partition>
      {
         public PartitionArray() { }
      }
   }

   /// <summary>The partitions of a disk, as the host describes them.</summary>
   public class DiskPartitionInfo : DataObject { }

   public class DiskPartitionInfoArray : ArrayObject<DiskPartitionInfo> { }

   /// <summary>The disks a host sees.</summary>
   public class StorageDeviceInfo : DataObject
   {
      public ScsiLunArray ScsiLun { get; set; }
   }

   /// <summary>A host's storage system; its properties "fileSystemVolumeInfo" and "storageDeviceInfo"
   /// are kept by the stand-in server as datastores are mounted on the host.</summary>
   public class StorageSystem : ManagedObject { }
}
