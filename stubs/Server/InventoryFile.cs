// The stand-in server's inventory file: an XML file naming what the server manages. Elements are
// named after the kinds of entity, attributes carry their values:
//
//   <inventory name= uuid= host= singleHost= vmimages=>  the server (uuid: its instance uuid, by default
//                                                  one made from the file's full path; host: its host
//                                                  name, default localhost; vmimages: the local folder
//                                                  of its vmimages store)
//     <about name= fullName= version= build= productLineId= apiType= apiVersion= osType=/>
//     <endpoint key= protocol= url=/>              a service of the service directory
//     <customField name= type= key=/>              a custom attribute (type: entity kind, e.g. VirtualMachine)
//     <extension key= label= summary= version=>    a plug-in, and the entities it manages with their icons
//       <managedEntity type= icon= smallIconUrl= description=/>   icon: a local image the server serves over HTTP
//     <withhold privilege=/>                       a privilege withheld everywhere
//     <folder name=> ... </folder>                 a folder of datacenters
//     <datacenter name=>
//       <hostFolder>, <vmFolder>, <datastoreFolder>, <networkFolder>   optional: the datacenter's folders;
//                                                  entities may also stand directly in the datacenter
//       <folder name= type="vm|host|datastore|network"> ... </folder>  (inside a folder element the type is inherited)
//       <cluster name= drs=> <host .../> <resourcePool .../> </cluster>
//       <host name= connectionState= maintenance= powerState= product= version= build= productLineId=>
//         <resourcePool name=> ... </resourcePool>   (standalone host: its own compute resource)
//       </host>
//       <vApp name= pool=> <vm .../> </vApp>       pool: "computeResource/pool/..." path in the datacenter
//       <vm name= host= pool= template= powerState= connectionState= guestId= guestFullName= hostName=
//           cpus= memoryMB= ftRole="primary|secondary" ftPrimary= ftState= question= managedBy="key:type"
//           datastores= networks=>
//         <nic mac= ip= network=/>  <disk label= file="[ds] dir/x.vmdk" capacityKB= thin= eagerlyScrub=/>
//       </vm>
//       <datastore name= folder= capacity= readOnly= type="VMFS|NFS|local" hosts= accessible= iorm=
//                  ssd= vStorageSupport="vStorageSupported|vStorageUnsupported|vStorageUnknown" alarmActions=/>
//                                                  folder: a local folder, relative to the inventory file;
//                                                  ssd: a VMFS volume's drive (default: not known);
//                                                  vStorageSupport: hardware acceleration (default:
//                                                  unsupported); alarmActions default true
//       <network name= hosts=/>
//       <dvSwitch name= hosts= dvsOperations= portgroupOperations= portOperations=>
//         <portgroup name= uplink= ports= type=/>  <port key= portgroup= connected= active= uplink= vm=/>
//       </dvSwitch>
//     </datacenter>
//   </inventory>
//
// Every entity element may carry status= (gray|green|yellow|red), tags= and disabledMethods= (comma
// lists), and hold <value field= value=/> (a custom attribute's value), <withhold privilege=/>
// (withheld on it and everything under it) and <alarm name= status="red|yellow"/> (an alarm
// triggered on it; without status= it also raises the entity's status to its own). hosts= lists
// default to every host of the datacenter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VirtualInfrastructure;
using Vmomi;
using Vmomi.Dvs;

namespace StandInServer
{
   public partial class Server
   {
      /// <summary>Starts a server with the inventory the file names.</summary>
      public static Server Load(string path)
      {
         XDocument doc = XDocument.Load(path);
         XElement root = doc.Root;
         if (root == null || root.Name.LocalName != "inventory") {
            throw new FormatException(path + ": the root element must be <inventory>.");
         }
         Server server = new Server(Text(root, "name") ?? Path.GetFileNameWithoutExtension(path),
                                   Text(root, "uuid") ?? new Guid(IdOf(Path.GetFullPath(path))).ToString());
         new InventoryReader(server, Path.GetDirectoryName(Path.GetFullPath(path))).Read(root);
         return server;
      }

      private static string Text(XElement e, string attribute)
      {
         XAttribute a = e.Attribute(attribute);
         return a == null ? null : a.Value;
      }

      /// <summary>Reads an inventory element into a server, in three passes: structure, machines, then references.</summary>
      private class InventoryReader
      {
         private readonly Server mServer;
         private readonly string mBase;
         private readonly Dictionary<XElement, ManagedEntity> mEntities = new Dictionary<XElement, ManagedEntity>();
         private readonly List<KeyValuePair<XElement, Datacenter>> mVmElements = new List<KeyValuePair<XElement, Datacenter>>();
         private readonly List<KeyValuePair<XElement, DistributedVirtualSwitch>> mPortElements = new List<KeyValuePair<XElement, DistributedVirtualSwitch>>();
         private int mNextField = 100;

         public InventoryReader(Server server, string baseFolder)
         {
            mServer = server;
            mBase = baseFolder;
         }

         public void Read(XElement root)
         {
            mServer.Host = Text(root, "host") ?? mServer.Host;
            mServer.IsSingleHost = Bool(root, "singleHost", false);
            string vmimages = Text(root, "vmimages");
            mServer.VmimagesFolder = vmimages == null ? null : Path.Combine(mBase, vmimages);
            mServer.Service.InstanceName = mServer.Name;
            SetOption("VirtualCenter.InstanceName", mServer.Name);
            foreach (XElement e in root.Elements()) {
               switch (e.Name.LocalName) {
                  case "about": mServer.About = ReadAbout(e, mServer.About); break;
                  case "endpoint":
                     mServer.AddServiceEndpoint(new Vmomi.ServiceDirectory.ServiceEndpoint {
                        Key = Text(e, "key"), Protocol = Text(e, "protocol"), Url = Text(e, "url")
                     });
                     break;
                  case "customField": DefineField(e); break;
                  case "extension": mServer.AddExtension(ReadExtension(e, mServer, mBase)); break;
                  case "withhold": mServer.WithholdPrivilege(Required(e, "privilege")); break;
                  case "folder":
                  case "datacenter": ReadDatacenterLevel(e, mServer.RootFolder); break;
                  default: throw Unknown(e);
               }
            }
            foreach (KeyValuePair<XElement, Datacenter> vm in mVmElements) {
               ReadVmLevel(vm.Key, vm.Value);
            }
            foreach (KeyValuePair<XElement, DistributedVirtualSwitch> port in mPortElements) {
               ReadPort(port.Key, port.Value);
            }
            foreach (KeyValuePair<XElement, ManagedEntity> entry in mEntities) {
               ReadCommon(entry.Key, entry.Value);
            }
            foreach (ComputeResource cr in mServer.Objects.OfType<ComputeResource>().ToList()) {
               mServer.GatherOnComputeResource(cr);
            }
         }

         private void ReadDatacenterLevel(XElement e, Folder parent)
         {
            if (e.Name.LocalName == "folder") {
               Folder folder = Note(e, mServer.AddFolder(parent, Required(e, "name"), typeof(Datacenter)));
               foreach (XElement child in e.Elements().Where(IsEntity)) {
                  ReadDatacenterLevel(child, folder);
               }
               return;
            }
            if (e.Name.LocalName != "datacenter") {
               throw Unknown(e);
            }
            Datacenter dc = Note(e, mServer.AddDatacenter(parent, Required(e, "name")));
            foreach (XElement child in e.Elements().Where(IsEntity)) {
               ReadInDatacenter(child, dc, null);
            }
         }

         /// <summary>An element inside a datacenter; folder is the folder it stands in (null: the datacenter's own, by kind).</summary>
         private void ReadInDatacenter(XElement e, Datacenter dc, Folder folder)
         {
            switch (e.Name.LocalName) {
               case "vmFolder":
               case "hostFolder":
               case "datastoreFolder":
               case "networkFolder": {
                  Folder own = (Folder)mServer.Read(dc, e.Name.LocalName);
                  Note(e, own);
                  foreach (XElement child in e.Elements().Where(IsEntity)) {
                     ReadInDatacenter(child, dc, own);
                  }
                  break;
               }
               case "folder": {
                  Folder parentFolder = folder ?? (Folder)mServer.Read(dc, FolderProperty(Required(e, "type")));
                  Folder created = Note(e, mServer.AddFolder(parentFolder, Required(e, "name"), (Type)mServer.Read(parentFolder, "childType")));
                  foreach (XElement child in e.Elements().Where(IsEntity)) {
                     ReadInDatacenter(child, dc, created);
                  }
                  break;
               }
               case "cluster": {
                  ClusterComputeResource cluster = Note(e, mServer.AddCluster(folder ?? HostFolder(dc), Required(e, "name"), Bool(e, "drs", false)));
                  foreach (XElement child in e.Elements().Where(IsEntity)) {
                     if (child.Name.LocalName == "host") {
                        ReadHost(child, cluster);
                     } else if (child.Name.LocalName == "resourcePool") {
                        ReadPool(child, cluster.GetResourcePool());
                     } else {
                        throw Unknown(child);
                     }
                  }
                  break;
               }
               case "host": {
                  HostSystem host = ReadHost(e, folder ?? HostFolder(dc));
                  ComputeResource cr = (ComputeResource)mServer.Read(host, "parent");
                  foreach (XElement child in e.Elements("resourcePool")) {
                     ReadPool(child, cr.GetResourcePool());
                  }
                  break;
               }
               case "vm":
               case "vApp":
                  mVmElements.Add(new KeyValuePair<XElement, Datacenter>(e, dc));
                  break;
               case "datastore": ReadDatastore(e, dc, folder); break;
               case "network": {
                  Network network = mServer.AddNetwork(dc, folder, Required(e, "name"), HostsOf(e, dc));
                  Note(e, network);
                  break;
               }
               case "dvSwitch": ReadSwitch(e, dc, folder); break;
               default: throw Unknown(e);
            }
         }

         private HostSystem ReadHost(XElement e, ManagedEntity parent)
         {
            // Each host's boot time is fixed at one day before the inventory loads, whereas a real
            // host reports the time it actually booted.
            Vmomi.Host.RuntimeInfo runtime = new Vmomi.Host.RuntimeInfo {
               ConnectionState = Enum<HostSystem.ConnectionState>(e, "connectionState", HostSystem.ConnectionState.connected),
               InMaintenanceMode = Bool(e, "maintenance", false),
               PowerState = Enum<HostSystem.PowerState>(e, "powerState", HostSystem.PowerState.poweredOn),
               BootTime = DateTime.Now.AddDays(-1)
            };
            string product = Text(e, "product") ?? "Host Server";
            string version = Text(e, "version") ?? "1.0.0";
            string build = Text(e, "build") ?? "1";
            AboutInfo about = new AboutInfo {
               Name = product, FullName = product + " " + version + " build-" + build, Version = version, Build = build,
               ProductLineId = Text(e, "productLineId"), ApiType = "HostAgent", ApiVersion = mServer.About.ApiVersion,
               OsType = mServer.About.OsType
            };
            return Note(e, mServer.AddHost(parent, Required(e, "name"), runtime, about));
         }

         private void ReadPool(XElement e, ResourcePool parent)
         {
            ResourcePool pool = Note(e, mServer.AddResourcePool(parent, Required(e, "name")));
            foreach (XElement child in e.Elements("resourcePool")) {
               ReadPool(child, pool);
            }
         }

         private void ReadDatastore(XElement e, Datacenter dc, Folder folder)
         {
            string name = Required(e, "name");
            string local = Text(e, "folder") ?? Path.Combine("datastores", name);
            Datastore ds = mServer.AddDatastore(dc, name, Path.Combine(mBase, local), Size(Text(e, "capacity") ?? "10GB"),
                                                Bool(e, "readOnly", false), Text(e, "type") ?? "VMFS", OptionalBool(e, "ssd"),
                                                Enum<Vmomi.Host.FileSystemMountInfo.VStorageSupportStatus>(e, "vStorageSupport",
                                                   Vmomi.Host.FileSystemMountInfo.VStorageSupportStatus.vStorageUnsupported),
                                                Bool(e, "alarmActions", true));
            Note(e, ds);
            if (folder != null && folder != mServer.Read(dc, "datastoreFolder")) {
               mServer.Set(ds, "parent", folder);
            }
            foreach (HostSystem host in HostsOf(e, dc)) {
               mServer.MountDatastore(ds, host);
            }
            if (Text(e, "iorm") != null) {
               mServer.SetIormSupported(ds, Bool(e, "iorm", false));
            }
            if (!Bool(e, "accessible", true)) {
               mServer.SetDatastoreAccessible(ds, false);
            }
         }

         private void ReadSwitch(XElement e, Datacenter dc, Folder folder)
         {
            DVSCapability capability = new DVSCapability {
               DvsOperationSupported = Bool(e, "dvsOperations", true),
               DvPortGroupOperationSupported = Bool(e, "portgroupOperations", true),
               DvPortOperationSupported = Bool(e, "portOperations", true)
            };
            DistributedVirtualSwitch dvs = Note(e, mServer.AddDistributedSwitch(dc, folder, Required(e, "name"), HostsOf(e, dc), capability));
            foreach (XElement child in e.Elements().Where(IsEntity)) {
               if (child.Name.LocalName == "portgroup") {
                  Note(child, mServer.AddPortgroup(dvs, Required(child, "name"), Bool(child, "uplink", false),
                                                   Int(child, "ports", 8), Text(child, "type")));
               } else if (child.Name.LocalName == "port") {
                  mPortElements.Add(new KeyValuePair<XElement, DistributedVirtualSwitch>(child, dvs));
               } else {
                  throw Unknown(child);
               }
            }
         }

         private void ReadPort(XElement e, DistributedVirtualSwitch dvs)
         {
            string pgName = Text(e, "portgroup");
            DistributedVirtualPortgroup pg = pgName == null ? null :
               mServer.ChildrenOf((ManagedEntity)mServer.Read(dvs, "parent")).OfType<DistributedVirtualPortgroup>()
                  .FirstOrDefault(p => mServer.Read(p, "name") as string == pgName && ((DVPortgroupConfigInfo)mServer.Read(p, "config")).DistributedVirtualSwitch == dvs);
            if (pgName != null && pg == null) {
               throw new FormatException("Port " + Text(e, "key") + ": no port group '" + pgName + "' on its switch.");
            }
            VirtualMachine vm = Text(e, "vm") == null ? null : Vm(mServer.DatacenterOf(dvs), Text(e, "vm"));
            mServer.AddPort(dvs, new DistributedVirtualPort {
               Key = Required(e, "key"), PortgroupKey = pg == null ? null : (string)mServer.Read(pg, "key"),
               Connected = Bool(e, "connected", vm != null), Active = Bool(e, "active", vm != null),
               UplinkPort = Bool(e, "uplink", false), ConnectedEntity = vm
            });
            if (vm != null && pg != null) {
               mServer.ConnectVm(vm, pg);
            }
         }

         /// <summary>A vApp or virtual machine of the datacenter's vm folders.</summary>
         private void ReadVmLevel(XElement e, Datacenter dc)
         {
            Folder folder = VmFolderOf(e, dc);
            if (e.Name.LocalName == "vApp") {
               ResourcePool pool = Pool(dc, Required(e, "pool"));
               VirtualApp vApp = Note(e, mServer.AddVApp(pool, folder, Required(e, "name")));
               if (Text(e, "managedBy") != null) {
                  vApp.Properties["managedBy"] = ManagedBy(Text(e, "managedBy"));
               }
               foreach (XElement vm in e.Elements("vm")) {
                  ReadVm(vm, dc, vApp);
               }
            } else {
               ReadVm(e, dc, folder);
            }
         }

         /// <summary>The vm folder an element stands in: the nearest folder element above it, or the datacenter's.</summary>
         private Folder VmFolderOf(XElement e, Datacenter dc)
         {
            for (XElement p = e.Parent; p != null && p.Name.LocalName != "datacenter"; p = p.Parent) {
               ManagedEntity entity;
               if (mEntities.TryGetValue(p, out entity) && entity is Folder) {
                  return (Folder)entity;
               }
            }
            return (Folder)mServer.Read(dc, "vmFolder");
         }

         private void ReadVm(XElement e, Datacenter dc, ManagedEntity parent)
         {
            bool template = Bool(e, "template", false);
            HostSystem host = Text(e, "host") == null ? null : Host(dc, Text(e, "host"));
            ResourcePool pool = parent is VirtualApp ? (ResourcePool)parent : Text(e, "pool") == null ? null : Pool(dc, Text(e, "pool"));
            if (pool == null && !template && !(parent is VirtualApp)) {
               throw new FormatException("Machine '" + Text(e, "name") + "' needs pool= (only a template may go without).");
            }
            if (host == null && pool != null) {
               host = mServer.ChildrenOf((ManagedEntity)mServer.Read(pool, "owner")).OfType<HostSystem>().FirstOrDefault();
            }

            Vmomi.Vm.Device.VirtualDeviceArray devices = new Vmomi.Vm.Device.VirtualDeviceArray();
            Vmomi.Vm.GuestInfo.NicInfoArray nics = new Vmomi.Vm.GuestInfo.NicInfoArray();
            List<string> networks = List(e, "networks").ToList();
            int index = 0;
            foreach (XElement nic in e.Elements("nic")) {
               string mac = Text(nic, "mac") ?? string.Format("02:00:00:00:{0:x2}:{1:x2}", mEntities.Count % 256, index);
               devices.Append(new Vmomi.Vm.Device.VirtualEthernetCard { Key = 4000 + index, Label = "Network adapter " + (index + 1), MacAddress = mac });
               nics.Append(new Vmomi.Vm.GuestInfo.NicInfo {
                  MacAddress = mac, Network = Text(nic, "network"), IpAddress = new StringArray(List(nic, "ip"))
               });
               if (Text(nic, "network") != null) {
                  networks.Add(Text(nic, "network"));
               }
               index++;
            }
            List<string> datastores = List(e, "datastores").ToList();
            index = 0;
            foreach (XElement disk in e.Elements("disk")) {
               string file = Required(disk, "file");
               devices.Append(new Vmomi.Vm.Device.VirtualDisk {
                  Key = 2000 + index, Label = Text(disk, "label") ?? "Hard disk " + (index + 1),
                  CapacityInKB = (long)Int(disk, "capacityKB", 1048576),
                  Backing = new Vmomi.Vm.Device.VirtualDisk.FlatVer2BackingInfo {
                     FileName = file, ThinProvisioned = Bool(disk, "thin", false), EagerlyScrub = OptionalBool(disk, "eagerlyScrub")
                  }
               });
               if (file.StartsWith("[") && file.IndexOf(']') > 1) {
                  datastores.Add(file.Substring(1, file.IndexOf(']') - 1));
               }
               index++;
            }

            Vmomi.Vm.ConfigInfo config = new Vmomi.Vm.ConfigInfo {
               GuestId = Text(e, "guestId") ?? "otherGuest", GuestFullName = Text(e, "guestFullName") ?? "Other (32-bit)",
               Template = template,
               Hardware = new Vmomi.Vm.VirtualHardware { NumCPU = Int(e, "cpus", 1), MemoryMB = Int(e, "memoryMB", 512), Device = devices }
            };
            Vmomi.VirtualMachine.PowerState power = template ? Vmomi.VirtualMachine.PowerState.poweredOff :
               Enum<Vmomi.VirtualMachine.PowerState>(e, "powerState", Vmomi.VirtualMachine.PowerState.poweredOff);
            // A powered-on machine's boot time is fixed at two hours before loading, whereas a
            // real machine reports the time it actually powered on.
            Vmomi.Vm.RuntimeInfo runtime = new Vmomi.Vm.RuntimeInfo {
               PowerState = power,
               ConnectionState = Enum<Vmomi.VirtualMachine.ConnectionState>(e, "connectionState", Vmomi.VirtualMachine.ConnectionState.connected),
               FaultToleranceState = Enum<Vmomi.VirtualMachine.FaultToleranceState>(e, "ftState",
                  Text(e, "ftRole") == null ? Vmomi.VirtualMachine.FaultToleranceState.notConfigured : Vmomi.VirtualMachine.FaultToleranceState.running),
               BootTime = power == Vmomi.VirtualMachine.PowerState.poweredOn ? DateTime.Now.AddHours(-2) : (DateTime?)null,
               Question = Text(e, "question") == null ? null : new Vmomi.Vm.QuestionInfo {
                  Id = "question-" + Text(e, "name"), Text = Text(e, "question"), Message = new Vmomi.Vm.MessageArray()
               }
            };
            string[] ips = nics.SelectMany(n => n.IpAddress ?? new StringArray()).ToArray();
            Vmomi.Vm.GuestInfo guest = new Vmomi.Vm.GuestInfo {
               HostName = power == Vmomi.VirtualMachine.PowerState.poweredOn ? Text(e, "hostName") : null,
               IpAddress = power == Vmomi.VirtualMachine.PowerState.poweredOn ? ips.FirstOrDefault() : null,
               Net = nics
            };
            VirtualMachine vm = Note(e, mServer.AddVm(parent, Required(e, "name"), pool, host, config, runtime, guest));
            if (Text(e, "managedBy") != null) {
               vm.Properties["managedBy"] = ManagedBy(Text(e, "managedBy"));
            }
            foreach (string name in datastores.Distinct()) {
               mServer.PlaceVmOn(vm, Datastore(dc, name));
            }
            foreach (string name in networks.Distinct()) {
               mServer.ConnectVm(vm, Network(dc, name));
            }
            if (Text(e, "ftRole") != null) {
               ReadFaultTolerance(e, dc, vm);
            }
         }

         /// <summary>A primary lists its secondaries and they name it; the role number is 1 for the primary, 2 on for secondaries.</summary>
         private void ReadFaultTolerance(XElement e, Datacenter dc, VirtualMachine vm)
         {
            string role = Required(e, "ftRole");
            VirtualMachine primary = role == "primary" ? vm : Vm(dc, Required(e, "ftPrimary"));
            if (role != "primary" && role != "secondary") {
               throw new FormatException("ftRole must be primary or secondary, not '" + role + "'.");
            }
            FaultToleranceInfo primaryInfo = ((Vmomi.Vm.ConfigInfo)mServer.Read(primary, "config")).FtInfo as FaultToleranceInfo;
            if (primaryInfo == null) {
               primaryInfo = new FaultToleranceInfo { Role = 1, PrimaryVM = primary, SecondaryVMs = new VirtualMachineArray() };
               SetFtInfo(primary, primaryInfo);
            }
            if (role == "secondary") {
               primaryInfo.SecondaryVMs.Append(vm);
               SetFtInfo(vm, new FaultToleranceInfo { Role = primaryInfo.SecondaryVMs.Count + 1, PrimaryVM = primary, SecondaryVMs = primaryInfo.SecondaryVMs });
               SetFtInfo(primary, primaryInfo);
            }
         }

         private void SetFtInfo(VirtualMachine vm, FaultToleranceInfo info)
         {
            Vmomi.Vm.ConfigInfo config = (Vmomi.Vm.ConfigInfo)((Vmomi.Vm.ConfigInfo)mServer.Read(vm, "config")).ValueClone();
            config.FtInfo = info;
            mServer.Set(vm, "config", config);
         }

         /// <summary>status=, tags=, disabledMethods=, and the &lt;value&gt;, &lt;withhold&gt; and &lt;alarm&gt; children of an entity element.</summary>
         private void ReadCommon(XElement e, ManagedEntity entity)
         {
            if (Text(e, "status") != null) {
               mServer.Set(entity, "overallStatus", Enum<ManagedEntity.Status>(e, "status", ManagedEntity.Status.green));
            }
            foreach (string tag in List(e, "tags")) {
               mServer.AddTag(entity, tag);
            }
            if (Text(e, "disabledMethods") != null) {
               mServer.Set(entity, "disabledMethod", new StringArray(List(e, "disabledMethods")));
            }
            foreach (XElement value in e.Elements("value")) {
               SetFieldValue(entity, Required(value, "field"), Required(value, "value"));
            }
            foreach (XElement w in e.Elements("withhold")) {
               mServer.WithholdPrivilege(Required(w, "privilege"), entity);
            }
            foreach (XElement alarm in e.Elements("alarm")) {
               ManagedEntity.Status status = Enum<ManagedEntity.Status>(alarm, "status", ManagedEntity.Status.gray);
               if (status != ManagedEntity.Status.red && status != ManagedEntity.Status.yellow) {
                  throw new FormatException("<alarm> needs status=\"red\" or status=\"yellow\".");
               }
               mServer.TriggerAlarm(entity, Required(alarm, "name"), status);
               // Without status= the alarm raises the entity's status (the values run from gray to red).
               if (Text(e, "status") == null && status > (mServer.Read(entity, "overallStatus") as ManagedEntity.Status? ?? ManagedEntity.Status.gray)) {
                  mServer.Set(entity, "overallStatus", status);
               }
            }
         }

         private void DefineField(XElement e)
         {
            CustomFieldsManager.FieldDefArray fields = new CustomFieldsManager.FieldDefArray();
            foreach (CustomFieldsManager.FieldDef f in (CustomFieldsManager.FieldDefArray)mServer.Read(mServer.CustomFieldsManager, "field")) {
               fields.Append(f);
            }
            string type = Text(e, "type");
            fields.Append(new CustomFieldsManager.FieldDef {
               Key = Int(e, "key", ++mNextField), Name = Required(e, "name"),
               ManagedObjectType = type == null ? null : typeof(ManagedEntity).Assembly.GetType("Vmomi." + type, true)
            });
            mServer.Set(mServer.CustomFieldsManager, "field", fields);
         }

         private void SetFieldValue(ManagedEntity entity, string fieldName, string value)
         {
            CustomFieldsManager.FieldDef field = ((CustomFieldsManager.FieldDefArray)mServer.Read(mServer.CustomFieldsManager, "field"))
               .FirstOrDefault(f => f.Name == fieldName);
            if (field == null) {
               throw new FormatException("No <customField name=\"" + fieldName + "\"/> for the value on '" + mServer.Read(entity, "name") + "'.");
            }
            CustomFieldsManager.ValueArray values = new CustomFieldsManager.ValueArray();
            foreach (CustomFieldsManager.Value v in (mServer.Read(entity, "customValue") as CustomFieldsManager.ValueArray ?? new CustomFieldsManager.ValueArray())) {
               if (v.Key != field.Key) {
                  values.Append(v);
               }
            }
            values.Append(new CustomFieldsManager.StringValue { Key = field.Key, Value = value });
            mServer.Set(entity, "customValue", values);
         }

         private void SetOption(string key, object value)
         {
            Vmomi.Option.OptionValueArray options = new Vmomi.Option.OptionValueArray();
            foreach (Vmomi.Option.OptionValue v in mServer.Setting.GetSetting().Where(v => v.Key != key)) {
               options.Append(v);
            }
            options.Append(new Vmomi.Option.OptionValue { Key = key, Value = value });
            mServer.Set(mServer.Setting, "setting", options);
         }

         private static AboutInfo ReadAbout(XElement e, AboutInfo old)
         {
            AboutInfo about = (AboutInfo)old.ValueClone();
            about.Name = Text(e, "name") ?? about.Name;
            about.Version = Text(e, "version") ?? about.Version;
            about.Build = Text(e, "build") ?? about.Build;
            about.FullName = Text(e, "fullName") ?? (about.Name + " " + about.Version + " build-" + about.Build);
            about.ProductLineId = Text(e, "productLineId") ?? about.ProductLineId;
            about.ApiType = Text(e, "apiType") ?? about.ApiType;
            about.ApiVersion = Text(e, "apiVersion") ?? about.ApiVersion;
            about.OsType = Text(e, "osType") ?? about.OsType;
            return about;
         }

         /// <summary>An extension; a managed entity's icon= (a local image) is served by the server, smallIconUrl= is taken as it is.</summary>
         private static Extension ReadExtension(XElement e, Server server, string baseFolder)
         {
            Vmomi.Ext.ManagedEntityInfoArray infos = new Vmomi.Ext.ManagedEntityInfoArray();
            foreach (XElement m in e.Elements("managedEntity")) {
               string icon = Text(m, "icon");
               infos.Append(new Vmomi.Ext.ManagedEntityInfo {
                  Type = Required(m, "type"), Description = Text(m, "description"),
                  SmallIconUrl = icon != null ? server.ServeIcon(Required(e, "key"), Path.Combine(baseFolder, icon)) : Text(m, "smallIconUrl")
               });
            }
            return new Extension {
               Key = Required(e, "key"), Version = Text(e, "version") ?? "1.0",
               Description = new Description { Label = Text(e, "label") ?? Text(e, "key"), Summary = Text(e, "summary") ?? "" },
               ManagedEntityInfo = infos
            };
         }

         private static Vmomi.Ext.ManagedByInfo ManagedBy(string text)
         {
            int colon = text.IndexOf(':');
            return new Vmomi.Ext.ManagedByInfo {
               ExtensionKey = colon < 0 ? text : text.Substring(0, colon), Type = colon < 0 ? null : text.Substring(colon + 1)
            };
         }

         #region Looking up by name

         private Folder HostFolder(Datacenter dc) { return (Folder)mServer.Read(dc, "hostFolder"); }

         private IEnumerable<T> InDatacenter<T>(Datacenter dc) where T : ManagedEntity
         {
            return mServer.Descendants(dc).OfType<T>();
         }

         private T Named<T>(Datacenter dc, string name, string kind) where T : ManagedEntity
         {
            T found = InDatacenter<T>(dc).FirstOrDefault(x => mServer.Read(x, "name") as string == name);
            if (found == null) {
               throw new FormatException("No " + kind + " '" + name + "' in datacenter '" + mServer.Read(dc, "name") + "'.");
            }
            return found;
         }

         private HostSystem Host(Datacenter dc, string name) { return Named<HostSystem>(dc, name, "host"); }
         private Datastore Datastore(Datacenter dc, string name) { return Named<Datastore>(dc, name, "datastore"); }
         private Network Network(Datacenter dc, string name) { return Named<Network>(dc, name, "network"); }
         private VirtualMachine Vm(Datacenter dc, string name) { return Named<VirtualMachine>(dc, name, "virtual machine"); }

         /// <summary>"computeResource[/pool/...]": the compute resource's root pool, then child pools and vApps by name.</summary>
         private ResourcePool Pool(Datacenter dc, string path)
         {
            string[] parts = path.Split('/');
            ResourcePool pool = Named<ComputeResource>(dc, parts[0], "cluster or host").GetResourcePool();
            foreach (string part in parts.Skip(1)) {
               pool = mServer.ChildrenOf(pool).OfType<ResourcePool>().FirstOrDefault(p => mServer.Read(p, "name") as string == part);
               if (pool == null) {
                  throw new FormatException("No resource pool '" + path + "' in datacenter '" + mServer.Read(dc, "name") + "'.");
               }
            }
            return pool;
         }

         private IEnumerable<HostSystem> HostsOf(XElement e, Datacenter dc)
         {
            string[] names = List(e, "hosts").ToArray();
            return names.Length == 0 ? InDatacenter<HostSystem>(dc).ToList() : names.Select(n => Host(dc, n)).ToList();
         }

         #endregion

         #region Attributes

         private T Note<T>(XElement e, T entity) where T : ManagedEntity
         {
            mEntities[e] = entity;
            return entity;
         }

         private static bool IsEntity(XElement e)
         {
            return e.Name.LocalName != "value" && e.Name.LocalName != "withhold" && e.Name.LocalName != "nic" && e.Name.LocalName != "disk"
               && e.Name.LocalName != "alarm";
         }

         private static string FolderProperty(string type)
         {
            switch (type) {
               case "vm": return "vmFolder";
               case "host": return "hostFolder";
               case "datastore": return "datastoreFolder";
               case "network": return "networkFolder";
               default: throw new FormatException("Folder type must be vm, host, datastore or network, not '" + type + "'.");
            }
         }

         private static string Required(XElement e, string attribute)
         {
            string value = Text(e, attribute);
            if (string.IsNullOrEmpty(value)) {
               throw new FormatException("<" + e.Name.LocalName + "> needs " + attribute + "=.");
            }
            return value;
         }

         private static bool Bool(XElement e, string attribute, bool missing)
         {
            string value = Text(e, attribute);
            return value == null ? missing : bool.Parse(value);
         }

         /// <summary>The attribute's true or false; null when it is missing.</summary>
         private static bool? OptionalBool(XElement e, string attribute)
         {
            return Text(e, attribute) == null ? (bool?)null : Bool(e, attribute, false);
         }

         private static int Int(XElement e, string attribute, int missing)
         {
            string value = Text(e, attribute);
            return value == null ? missing : int.Parse(value, CultureInfo.InvariantCulture);
         }

         private static T Enum<T>(XElement e, string attribute, T missing) where T : struct
         {
            string value = Text(e, attribute);
            if (value == null) {
               return missing;
            }
            T parsed;
            if (!System.Enum.GetNames(typeof(T)).Contains(value) || !System.Enum.TryParse(value, out parsed)) {
               throw new FormatException(attribute + "=\"" + value + "\" is not one of " + string.Join(", ", System.Enum.GetNames(typeof(T))) + ".");
            }
            return parsed;
         }

         private static IEnumerable<string> List(XElement e, string attribute)
         {
            return (Text(e, attribute) ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
         }

         /// <summary>"500MB", "2GB", "1TB" or plain bytes.</summary>
         private static long Size(string text)
         {
            string[] units = { "TB", "GB", "MB", "KB" };
            foreach (string unit in units) {
               if (text.EndsWith(unit, StringComparison.OrdinalIgnoreCase)) {
                  double n = double.Parse(text.Substring(0, text.Length - 2), CultureInfo.InvariantCulture);
                  return (long)(n * Math.Pow(1024, 4 - Array.IndexOf(units, unit)));
               }
            }
            return long.Parse(text, CultureInfo.InvariantCulture);
         }

         private static FormatException Unknown(XElement e)
         {
            return new FormatException("Unexpected <" + e.Name.LocalName + "> in <" + (e.Parent == null ? "" : e.Parent.Name.LocalName) + ">.");
         }

         #endregion
      }
   }
}
