// The stand-in server's inventory: how datacenters, folders, clusters, hosts, resource pools,
// vApps, virtual machines, networks and distributed switches are put into the model, each with
// the properties the client reads and the lists (host.vm, pool.vm, network.vm, ...) kept in step.
// The inventory file loader (InventoryFile.cs) builds its model with these.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;
using Vmomi;
using Vmomi.Dvs;

namespace StandInServer
{
   public partial class Server
   {
      private T NewEntity<T>(string name, ManagedEntity parent) where T : ManagedEntity, new()
      {
         T e = Create<T>();
         e.Properties["name"] = name;
         e.Properties["overallStatus"] = ManagedEntity.Status.green;
         e.Properties["alarmActionsEnabled"] = true;
         Set(e, "parent", parent);
         return e;
      }

      /// <summary>Appends item to the array property of mo (made when missing), unless it is there.</summary>
      private void Add<T>(ManagedObject mo, string name, T item) where T : ManagedObject
      {
         if (item != null) {
            AppendTo(mo, name, item);
         }
      }

      private static A ArrayOf<T, A>(IEnumerable<T> items, A array) where A : ArrayObject<T>
      {
         foreach (T item in items) {
            array.Append(item);
         }
         return array;
      }

      /// <summary>A folder under parent holding entities of childType (Datacenter, VirtualMachine, ComputeResource, Datastore, Network).</summary>
      public Folder AddFolder(ManagedEntity parent, string name, Type childType)
      {
         Folder folder = Create<Folder>("group-" + (++mNextId));
         folder.Properties["childType"] = childType;
         folder.Properties["name"] = name;
         folder.Properties["overallStatus"] = ManagedEntity.Status.green;
         Set(folder, "parent", parent);
         return folder;
      }

      /// <summary>A datacenter with its four folders: vm, host, datastore and network.</summary>
      public Datacenter AddDatacenter(Folder parent, string name)
      {
         Datacenter dc = Create<Datacenter>("datacenter-" + (++mNextId));
         dc.Properties["name"] = name;
         dc.Properties["overallStatus"] = ManagedEntity.Status.green;
         dc.Properties["datastore"] = new DatastoreArray();
         dc.Properties["network"] = new NetworkArray();
         dc.Properties["vmFolder"] = AddFolder(dc, "vm", typeof(VirtualMachine));
         dc.Properties["hostFolder"] = AddFolder(dc, "host", typeof(ComputeResource));
         dc.Properties["datastoreFolder"] = AddFolder(dc, "datastore", typeof(Datastore));
         dc.Properties["networkFolder"] = AddFolder(dc, "network", typeof(Network));
         Set(dc, "parent", parent ?? RootFolder);
         return dc;
      }

      private ResourcePool AddRootPool(ComputeResource cr)
      {
         ResourcePool pool = Create<ResourcePool>("resgroup-" + (++mNextId));
         pool.Properties["name"] = "Resources";
         pool.Properties["overallStatus"] = ManagedEntity.Status.green;
         pool.Properties["owner"] = cr;
         pool.Properties["vm"] = new VirtualMachineArray();
         pool.Properties["resourcePool"] = new ResourcePoolArray();
         Set(pool, "parent", cr);
         Set(cr, "resourcePool", pool);
         return pool;
      }

      /// <summary>A cluster in a host folder, with its root resource pool; drs says whether DRS is on.</summary>
      public ClusterComputeResource AddCluster(Folder hostFolder, string name, bool drs)
      {
         ClusterComputeResource cluster = Create<ClusterComputeResource>("domain-c" + (++mNextId));
         cluster.Properties["name"] = name;
         cluster.Properties["overallStatus"] = ManagedEntity.Status.green;
         cluster.Properties["host"] = new HostSystemArray();
         cluster.Properties["datastore"] = new DatastoreArray();
         cluster.Properties["network"] = new NetworkArray();
         cluster.Properties["configurationEx"] = new Vmomi.Cluster.ConfigInfoEx {
            DrsConfig = new Vmomi.Cluster.DrsConfigInfo { Enabled = drs, DefaultVmBehavior = "fullyAutomated" }
         };
         Set(cluster, "parent", hostFolder);
         AddRootPool(cluster);
         return cluster;
      }

      /// <summary>
      /// A host in a cluster, or (parent a host folder) a standalone host with a compute resource of
      /// its name and a root resource pool. product is what the host says about itself.
      /// </summary>
      public HostSystem AddHost(ManagedEntity parent, string name, Vmomi.Host.RuntimeInfo runtime, AboutInfo product)
      {
         ComputeResource cr = parent as ComputeResource;
         if (cr == null) {
            cr = Create<ComputeResource>("domain-s" + (++mNextId));
            cr.Properties["name"] = name;
            cr.Properties["overallStatus"] = ManagedEntity.Status.green;
            cr.Properties["host"] = new HostSystemArray();
            cr.Properties["datastore"] = new DatastoreArray();
            cr.Properties["network"] = new NetworkArray();
            Set(cr, "parent", parent);
            AddRootPool(cr);
         }
         HostSystem host = Create<HostSystem>("host-" + (++mNextId));
         host.Properties["name"] = name;
         host.Properties["overallStatus"] = runtime.ConnectionState == HostSystem.ConnectionState.connected
            ? ManagedEntity.Status.green : ManagedEntity.Status.gray;
         host.Properties["runtime"] = runtime;
         host.Properties["config"] = new Vmomi.Host.ConfigInfo { Name = name, Product = product };
         host.Properties["vm"] = new VirtualMachineArray();
         host.Properties["datastore"] = new DatastoreArray();
         host.Properties["network"] = new NetworkArray();
         host.Properties["configManager"] = new Vmomi.Host.ConfigManager { StorageSystem = StorageSystemOf(host) };
         Set(host, "parent", cr);
         Add(cr, "host", host);
         return host;
      }

      /// <summary>A resource pool under a pool (for a compute resource's top pools, under its root pool).</summary>
      public ResourcePool AddResourcePool(ResourcePool parent, string name)
      {
         ResourcePool pool = NewEntity<ResourcePool>(name, null);
         pool.Properties["owner"] = parent.Properties["owner"];
         pool.Properties["vm"] = new VirtualMachineArray();
         pool.Properties["resourcePool"] = new ResourcePoolArray();
         Set(pool, "parent", parent);
         Add(parent, "resourcePool", pool);
         return pool;
      }

      /// <summary>A vApp: a resource pool under parent that a vm folder lists.</summary>
      public VirtualApp AddVApp(ResourcePool parent, Folder folder, string name)
      {
         VirtualApp vApp = NewEntity<VirtualApp>(name, null);
         vApp.Properties["owner"] = parent.Properties["owner"];
         vApp.Properties["vm"] = new VirtualMachineArray();
         vApp.Properties["resourcePool"] = new ResourcePoolArray();
         vApp.Properties["datastore"] = new DatastoreArray();
         vApp.Properties["network"] = new NetworkArray();
         vApp.Properties["parentFolder"] = folder;
         Set(vApp, "parent", parent);
         Add(parent, "resourcePool", vApp);
         return vApp;
      }

      /// <summary>
      /// A virtual machine in a vm folder or a vApp (parent), run by pool (null for a template; a
      /// vApp parent is its pool) on host, with its configuration and runtime.
      /// </summary>
      public VirtualMachine AddVm(ManagedEntity parent, string name, ResourcePool pool, HostSystem host,
                                  Vmomi.Vm.ConfigInfo config, Vmomi.Vm.RuntimeInfo runtime, Vmomi.Vm.GuestInfo guest)
      {
         if (parent is VirtualApp) {
            pool = (VirtualApp)parent;
         }
         VirtualMachine vm = NewEntity<VirtualMachine>(name, null);
         config.Name = name;
         runtime.Host = host;
         vm.Properties["config"] = config;
         vm.Properties["runtime"] = runtime;
         vm.Properties["guest"] = guest ?? new Vmomi.Vm.GuestInfo { Net = new Vmomi.Vm.GuestInfo.NicInfoArray() };
         vm.Properties["resourcePool"] = config.Template ? null : pool;
         vm.Properties["datastore"] = new DatastoreArray();
         vm.Properties["network"] = new NetworkArray();
         Set(vm, "parent", parent);
         if (host != null) {
            Add(host, "vm", vm);
         }
         if (pool != null && !config.Template) {
            Add(pool, "vm", vm);
         }
         return vm;
      }

      /// <summary>Notes that the machine keeps files on the datastore (the vApp holding it lists it too).</summary>
      public void PlaceVmOn(VirtualMachine vm, Datastore ds)
      {
         AddVmToDatastore(vm, ds);
         VirtualApp vApp = Read(vm, "parent") as VirtualApp;
         if (vApp != null) {
            Add(vApp, "datastore", ds);
         }
      }

      /// <summary>A network of the datacenter that the hosts reach.</summary>
      public Network AddNetwork(Datacenter dc, Folder folder, string name, IEnumerable<HostSystem> hosts)
      {
         Network network = NewEntity<Network>(name, null);
         network.Properties["host"] = ArrayOf<HostSystem, HostSystemArray>(hosts, new HostSystemArray());
         network.Properties["vm"] = new VirtualMachineArray();
         Set(network, "parent", folder ?? (ManagedEntity)Read(dc, "networkFolder"));
         Add(dc, "network", network);
         foreach (HostSystem host in hosts) {
            Add(host, "network", network);
         }
         return network;
      }

      /// <summary>Connects the machine to a network (a port group included).</summary>
      public void ConnectVm(VirtualMachine vm, Network network)
      {
         Add(vm, "network", network);
         Add(network, "vm", vm);
         VirtualApp vApp = Read(vm, "parent") as VirtualApp;
         if (vApp != null) {
            Add(vApp, "network", network);
         }
      }

      /// <summary>A distributed switch of the datacenter; capability null values mean "not known".</summary>
      public DistributedVirtualSwitch AddDistributedSwitch(Datacenter dc, Folder folder, string name,
                                                          IEnumerable<HostSystem> hosts, DVSCapability capability)
      {
         DistributedVirtualSwitch dvs = NewEntity<EvtetoDistributedVirtualSwitch>(name, null);
         dvs.Properties["uuid"] = Guid.NewGuid().ToString();
         dvs.Properties["capability"] = capability;
         dvs.Properties["portgroup"] = new DistributedVirtualPortgroupArray();
         dvs.Properties["port"] = new DistributedVirtualPortArray();
         dvs.Properties["summary"] = new DVSSummary { Name = name, Uuid = (string)dvs.Properties["uuid"], HostMember = ArrayOf<HostSystem, HostSystemArray>(hosts, new HostSystemArray()) };
         dvs.Properties["config"] = new DVSConfigInfo { Name = name, UplinkPortgroup = new DistributedVirtualPortgroupArray() };
         Set(dvs, "parent", folder ?? (ManagedEntity)Read(dc, "networkFolder"));
         return dvs;
      }

      /// <summary>A port group of the switch, in the folder that holds the switch; an uplink one is tagged as such.</summary>
      public DistributedVirtualPortgroup AddPortgroup(DistributedVirtualSwitch dvs, string name, bool uplink, int numPorts, string type)
      {
         Datacenter dc = DatacenterOf(dvs);
         DistributedVirtualPortgroup pg = NewEntity<DistributedVirtualPortgroup>(name, null);
         string key = "dvportgroup-" + (++mNextId);
         pg.Properties["key"] = key;
         pg.Properties["config"] = new DVPortgroupConfigInfo {
            Key = key, Name = name, NumPorts = numPorts, Type = type ?? "earlyBinding", DistributedVirtualSwitch = dvs, Uplink = uplink
         };
         HostSystemArray hosts = ((DVSSummary)Read(dvs, "summary")).HostMember;
         pg.Properties["host"] = ArrayOf<HostSystem, HostSystemArray>(hosts, new HostSystemArray());
         pg.Properties["vm"] = new VirtualMachineArray();
         if (uplink) {
            Vmomi.TagArray tags = new Vmomi.TagArray();
            tags.Append(new Vmomi.Tag { Key = "system/dvs.uplinkPG" });
            pg.Properties["tag"] = tags;
            DVSConfigInfo config = (DVSConfigInfo)((DVSConfigInfo)Read(dvs, "config")).ValueClone();
            config.UplinkPortgroup.Append(pg);
            Set(dvs, "config", config);
         }
         Set(pg, "parent", Read(dvs, "parent"));
         Add(dvs, "portgroup", pg);
         if (dc != null) {
            Add(dc, "network", pg);
         }
         foreach (HostSystem host in hosts) {
            Add(host, "network", pg);
         }
         return pg;
      }

      /// <summary>Adds a port to the switch; the switch's config counts its ports.</summary>
      public void AddPort(DistributedVirtualSwitch dvs, DistributedVirtualPort port)
      {
         DistributedVirtualPortArray ports = (DistributedVirtualPortArray)((DistributedVirtualPortArray)Read(dvs, "port")).ValueClone();
         ports.Append(port);
         Set(dvs, "port", ports);
         DVSConfigInfo config = (DVSConfigInfo)((DVSConfigInfo)Read(dvs, "config")).ValueClone();
         config.NumPorts = ports.Count;
         Set(dvs, "config", config);
      }

      /// <summary>The datacenter above the entity, following the parent links (and a vApp's folder).</summary>
      public Datacenter DatacenterOf(ManagedEntity e)
      {
         for (int depth = 0; e != null && depth < 1000; depth++) {
            if (e is Datacenter) {
               return (Datacenter)e;
            }
            e = Read(e, "parent") as ManagedEntity;
         }
         return null;
      }

      /// <summary>Puts a tag on the entity.</summary>
      public void AddTag(ManagedEntity entity, string key)
      {
         Vmomi.TagArray tags = new Vmomi.TagArray();
         foreach (Vmomi.Tag t in (Read(entity, "tag") as Vmomi.TagArray ?? new Vmomi.TagArray())) {
            tags.Append(t);
         }
         if (!tags.Any(t => t.Key == key)) {
            tags.Append(new Vmomi.Tag { Key = key });
            Set(entity, "tag", tags);
         }
      }

      /// <summary>Registers an extension, replacing one with the same key.</summary>
      public void AddExtension(Extension extension)
      {
         ExtensionArray list = new ExtensionArray();
         foreach (Extension e in ExtensionManager.GetExtensionList().Where(e => e.Key != extension.Key)) {
            list.Append(e);
         }
         list.Append(extension);
         Set(ExtensionManager, "extensionList", list);
      }

      /// <summary>Lists another service in the server's service directory.</summary>
      public void AddServiceEndpoint(Vmomi.ServiceDirectory.ServiceEndpoint endpoint)
      {
         Vmomi.ServiceDirectory.ServiceEndpointArray list = new Vmomi.ServiceDirectory.ServiceEndpointArray();
         foreach (Vmomi.ServiceDirectory.ServiceEndpoint e in ServiceDirectory.QueryServiceEndpointList()) {
            list.Append(e);
         }
         list.Append(endpoint);
         Set(ServiceDirectory, "serviceEndpointList", list);
      }

      /// <summary>Gathers the datastores and networks of a compute resource's hosts onto it.</summary>
      private void GatherOnComputeResource(ComputeResource cr)
      {
         foreach (HostSystem host in ChildrenOf(cr).OfType<HostSystem>()) {
            foreach (Datastore ds in (Read(host, "datastore") as DatastoreArray ?? new DatastoreArray())) {
               Add(cr, "datastore", ds);
            }
            foreach (Network n in (Read(host, "network") as NetworkArray ?? new NetworkArray())) {
               Add(cr, "network", n);
            }
         }
      }

      #region Connection

      /// <summary>The connection to the client drops: it is marked disconnected and told so.</summary>
      public void Disconnect()
      {
         Service.SetConnected(false, VmomiSupport.ServiceEventType.ServiceConnectionLost);
      }

      /// <summary>The connection comes back.</summary>
      public void Reconnect()
      {
         Service.SetConnected(true, VmomiSupport.ServiceEventType.ServiceConnected);
      }

      #endregion
   }
}
