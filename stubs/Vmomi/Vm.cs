// Stand-in for the server's object model (Vmomi.Vm): a virtual machine's configuration, devices
// and guest information, as plain values.
using VirtualInfrastructure;

namespace Vmomi.Vm
{
   public class ConfigInfo : DataObject
   {
      public string Name { get; set; }
      public string GuestId { get; set; }
      public string GuestFullName { get; set; }
      public bool Template { get; set; }
      public VirtualHardware Hardware { get; set; }
      public FaultToleranceConfigInfo FtInfo { get; set; }
   }

   public class VirtualHardware : DataObject
   {
      public int NumCPU { get; set; }
      public int MemoryMB { get; set; }
      public Device.VirtualDeviceArray Device { get; set; }
   }

   /// <summary>What the guest operating system reports.</summary>
   public class GuestInfo : DataObject
   {
      public class NicInfo : DataObject
      {
         public string MacAddress { get; set; }
         public StringArray IpAddress { get; set; }
         public string Network { get; set; }
      }
      public class NicInfoArray : ArrayObject<NicInfo>
      {
         public NicInfoArray() { }
      }
      public string HostName { get; set; }
      public string IpAddress { get; set; }
      public NicInfoArray Net { get; set; }
   }
}

namespace Vmomi.Vm.Device
{
   using VirtualInfrastructure;

   public class VirtualDevice : DataObject
   {
      public int Key { get; set; }
      /// <summary>
      /// The label is a plain string on the device in this stub, while in the vSphere API it sits
      /// in the device's deviceInfo description.
      /// </summary>
      public string Label { get; set; }
      public DataObject Backing { get; set; }
   }

   public class VirtualDeviceArray : ArrayObject<VirtualDevice>
   {
      public VirtualDeviceArray() { }
   }

   public class VirtualEthernetCard : VirtualDevice
   {
      public string MacAddress { get; set; }
   }

   public class VirtualDisk : VirtualDevice
   {
      public class FlatVer2BackingInfo : DataObject
      {
         public string FileName { get; set; }
         public bool? ThinProvisioned { get; set; }
         public bool? EagerlyScrub { get; set; }
      }
      public long CapacityInKB { get; set; }
   }
}
