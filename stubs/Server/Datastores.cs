// The stand-in server's datastores: each keeps its files in a local folder. A datastore browser's
// search lists that folder, filtered by the spec's queries, name patterns and details; the file
// manager makes folders in it and moves, copies and deletes its files, as tasks. A datastore path
// reads "[name] dir/file"; "[] /vmimages/dir" or "<vmimages>/dir" names the server's vmimages
// folder, when it has one. A datastore whose folder is missing is inaccessible. A storage pod is a
// folder of datastores.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VirtualInfrastructure;
using Vmomi;
using Vmomi.Fault;
using Browser = Vmomi.Host.DatastoreBrowser;
using HostInfo = Vmomi.Host;

namespace StandInServer
{
   public partial class Server
   {
      /// <summary>What the server keeps of a datastore besides its properties.</summary>
      private class Store
      {
         public Datastore Datastore;
         public Datacenter Datacenter;
         public string Name;
         public string Folder;
         public long Capacity;
         public bool ReadOnly;
         public string Type;
         public bool Offline;
         public bool? Ssd;
         public HostInfo.FileSystemMountInfo.VStorageSupportStatus VStorageSupport;
         public readonly List<HostSystem> Hosts = new List<HostSystem>();
         public bool Accessible { get { return !Offline && Directory.Exists(Folder); } }
      }

      /// <summary>A datastore path taken apart: its store (null for vmimages), local root and names below it.</summary>
      private class Location
      {
         public Store Store;
         public string Root;
         public string[] Parts;

         public string Local { get { return Parts.Length == 0 ? Root : Path.Combine(Root, Path.Combine(Parts)); } }
         public string Name { get { return Parts.Length == 0 ? "" : Parts[Parts.Length - 1]; } }
         public Location Parent { get { return Below(Parts.Take(Math.Max(0, Parts.Length - 1))); } }
         public Location Child(string name) { return Below(Parts.Concat(new[] { name })); }
         private Location Below(IEnumerable<string> parts)
         {
            return new Location { Store = Store, Root = Root, Parts = parts.ToArray() };
         }

         public string DatastorePath
         {
            get
            {
               string below = string.Join("/", Parts);
               if (Store == null) {
                  return "[] /vmimages" + (below.Length == 0 ? "" : "/" + below);
               }
               return "[" + Store.Name + "]" + (below.Length == 0 ? "" : " " + below);
            }
         }
      }

      /// <summary>A virtual disk as its descriptor tells it: the files holding its data and its make.</summary>
      private class Disk
      {
         public bool Descriptor;
         public readonly List<string> Extents = new List<string>();
         public long CapacityKb;
         public string CreateType = "";
         public int? HardwareVersion;
         public string Adapter;
         public bool Thin;

         public Type BackingType
         {
            get
            {
               string type = CreateType.ToLowerInvariant();
               bool flat = !Descriptor || type.Contains("flat") ||
                           (type.StartsWith("vmfs") && !type.Contains("sparse") && !type.Contains("raw"));
               return flat ? typeof(Vmomi.Vm.Device.VirtualDisk.FlatVer2BackingInfo) : null;
            }
         }
      }

      private static readonly Dictionary<string, Type> sKinds = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase) {
         { ".flp", typeof(Browser.FloppyImageQuery) }, { ".iso", typeof(Browser.IsoImageQuery) },
         { ".vmx", typeof(Browser.VmConfigQuery) }, { ".vmtx", typeof(Browser.TemplateVmConfigQuery) },
         { ".vmdk", typeof(Browser.VmDiskQuery) }, { ".vmsn", typeof(Browser.VmSnapshotQuery) },
         { ".nvram", typeof(Browser.VmNvramQuery) }, { ".log", typeof(Browser.VmLogQuery) }
      };

      private static readonly Dictionary<Type, Type> sInfos = new Dictionary<Type, Type> {
         { typeof(Browser.FolderQuery), typeof(Browser.FolderInfo) },
         { typeof(Browser.FloppyImageQuery), typeof(Browser.FloppyImageInfo) },
         { typeof(Browser.IsoImageQuery), typeof(Browser.IsoImageInfo) },
         { typeof(Browser.VmConfigQuery), typeof(Browser.VmConfigInfo) },
         { typeof(Browser.TemplateVmConfigQuery), typeof(Browser.TemplateVmConfigInfo) },
         { typeof(Browser.VmDiskQuery), typeof(Browser.VmDiskInfo) },
         { typeof(Browser.VmSnapshotQuery), typeof(Browser.VmSnapshotInfo) },
         { typeof(Browser.VmNvramQuery), typeof(Browser.VmNvramInfo) },
         { typeof(Browser.VmLogQuery), typeof(Browser.VmLogInfo) },
         { typeof(Browser.Query), typeof(Browser.FileInfo) }
      };

      private static readonly Regex sExtentLine =
         new Regex("^(RW|RDONLY|NOACCESS)\\s+(\\d+)\\s+\\w+(?:\\s+\"([^\"]*)\")?", RegexOptions.IgnoreCase);
      private static readonly Regex sSetting = new Regex("^([\\w.]+)\\s*=\\s*\"?([^\"]*)\"?$");

      private readonly List<Store> mStores = new List<Store>();
      private readonly Dictionary<HostSystem, HostInfo.StorageSystem> mStorageSystems =
         new Dictionary<HostSystem, HostInfo.StorageSystem>();
      private Vmomi.FileManager mFileManager;

      /// <summary>The host folder shown as the "vmimages" pseudo-datastore; null when there is none.</summary>
      public string VmimagesFolder { get; set; }

      public Vmomi.FileManager FileManager
      {
         get { return mFileManager ?? (mFileManager = Create<Vmomi.FileManager>("FileManager")); }
      }

      #region Model

      /// <summary>
      /// Makes a datastore of dc whose files are in folder, with its browser, summary, volume
      /// (type "VMFS", "NFS" or "local") and capabilities. Mount it on hosts with MountDatastore.
      /// ssd: whether a VMFS volume is on a solid-state drive (null: not known); vStorageSupport:
      /// its hardware acceleration on the hosts; alarmActions: whether its alarms' actions run.
      /// </summary>
      public Datastore AddDatastore(Datacenter dc, string name, string folder, long capacity, bool readOnly, string type = "VMFS",
         bool? ssd = null, HostInfo.FileSystemMountInfo.VStorageSupportStatus vStorageSupport =
            HostInfo.FileSystemMountInfo.VStorageSupportStatus.vStorageUnsupported, bool alarmActions = true)
      {
         if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '[', ']', '/' }) >= 0) {
            throw NewFault(new InvalidName("The datastore name '" + name + "' is not valid.") { Name = name });
         }
         Store same = mStores.FirstOrDefault(s => s.Datacenter == dc && s.Name == name);
         if (same != null) {
            throw NewFault(new DuplicateName("The name '" + name + "' already exists.") { Name = name, Object = same.Datastore });
         }
         string volumeType = new[] { "VMFS", "NFS", "local" }
            .FirstOrDefault(t => string.Equals(t, type, StringComparison.OrdinalIgnoreCase));
         if (volumeType == null) {
            throw NewFault(new InvalidArgument("Unknown datastore type '" + type + "'.") { InvalidProperty = "type" });
         }
         Datastore ds = Create<Datastore>();
         Store store = new Store {
            Datastore = ds, Datacenter = dc, Name = name, Folder = Path.GetFullPath(folder),
            Capacity = capacity, ReadOnly = readOnly, Type = volumeType, Ssd = ssd, VStorageSupport = vStorageSupport
         };
         mStores.Add(store);

         Browser browser = NewBrowser();
         AppendTo(browser, "datastore", ds);

         Set(ds, "name", name);
         Set(ds, "browser", browser);
         Set(ds, "vm", new VirtualMachineArray());
         // The datastore always reports that storage I/O control is unsupported, whatever its
         // type, unlike the real server, where this capability depends on the datastore.
         Set(ds, "capability", new Datastore.Capability { StorageIORMSupported = false });
         Set(ds, "alarmActionsEnabled", alarmActions);
         Refresh(store);
         Set(ds, "parent", Read(dc, "datastoreFolder") as Folder ?? (ManagedEntity)dc);
         AppendTo(dc, "datastore", ds);
         return ds;
      }

      /// <summary>
      /// Makes a storage pod in the folder: a folder of datastores (move them in with
      /// Folder.MoveInto) whose summary adds up theirs.
      /// </summary>
      public StoragePod AddStoragePod(Folder parent, string name)
      {
         StoragePod pod = NewEntity<StoragePod>(name, parent);
         Set(pod, "childType", typeof(Datastore));
         return pod;
      }

      private StoragePod.Summary PodSummary(StoragePod pod)
      {
         Datastore.Summary[] summaries = ChildrenOf(pod).OfType<Datastore>().Select(d => (Datastore.Summary)Read(d, "summary")).ToArray();
         return new StoragePod.Summary { Capacity = summaries.Sum(s => s.Capacity), FreeSpace = summaries.Sum(s => s.FreeSpace) };
      }

      /// <summary>
      /// Mounts the datastore on a host: the host lists it (and its datastore browser searches it),
      /// and it lists the host with its mount.
      /// </summary>
      public void MountDatastore(Datastore ds, HostSystem host)
      {
         Store store = StoreOf(ds);
         if (!store.Hosts.Contains(host)) {
            store.Hosts.Add(host);
            AppendTo(host, "datastore", ds);
            Browser hostBrowser = Read(host, "datastoreBrowser") as Browser;
            if (hostBrowser == null) {
               hostBrowser = NewBrowser();
               Set(host, "datastoreBrowser", hostBrowser);
            }
            AppendTo(hostBrowser, "datastore", ds);
         }
         Refresh(store);
      }

      /// <summary>A browser that answers every kind of query, for the datastores added to its "datastore".</summary>
      private Browser NewBrowser()
      {
         Browser browser = Create<Browser>();
         Browser.QueryArray supported = new Browser.QueryArray();
         foreach (Type query in sInfos.Keys.Where(q => q != typeof(Browser.Query))) {
            supported.Append((Browser.Query)Activator.CreateInstance(query));
         }
         Set(browser, "supportedType", supported);
         return browser;
      }

      /// <summary>Takes the datastore offline (inaccessible) or brings it back.</summary>
      public void SetDatastoreAccessible(Datastore ds, bool accessible)
      {
         Store store = StoreOf(ds);
         store.Offline = !accessible;
         Refresh(store);
      }

      /// <summary>Notes that a virtual machine keeps files on the datastore.</summary>
      public void AddVmToDatastore(VirtualMachine vm, Datastore ds)
      {
         AppendTo(ds, "vm", vm);
         AppendTo(vm, "datastore", ds);
      }

      /// <summary>The datastores a virtual machine on host may use, with their access modes.</summary>
      public Vmomi.Vm.DatastoreInfoArray DatastoreInfosFor(HostSystem host)
      {
         Vmomi.Vm.DatastoreInfoArray infos = new Vmomi.Vm.DatastoreInfoArray();
         foreach (Store store in mStores.Where(s => s.Hosts.Contains(host))) {
            infos.Append(new Vmomi.Vm.DatastoreInfo {
               Datastore = (Datastore.Summary)Read(store.Datastore, "summary"),
               Mode = ModeOf(store)
            });
         }
         return infos;
      }

      /// <summary>The local file or folder a datastore path of dc names (dc null: any datacenter), for transfers.</summary>
      public string LocalPathOf(Datacenter dc, string datastorePath)
      {
         return Resolve(datastorePath, StoresOf(dc), true).Local;
      }

      /// <summary>The host's storage system, which lists the volumes and disks of its datastores.</summary>
      public HostInfo.StorageSystem StorageSystemOf(HostSystem host)
      {
         HostInfo.StorageSystem system;
         if (!mStorageSystems.TryGetValue(host, out system)) {
            system = Create<HostInfo.StorageSystem>();
            mStorageSystems[host] = system;
            UpdateStorageSystem(host);
         }
         return system;
      }

      private Store StoreOf(Datastore ds)
      {
         Store store = mStores.FirstOrDefault(s => s.Datastore == ds);
         if (store == null) {
            throw NewFault(new InvalidArgument("The datastore " + ds + " is not known.") { InvalidProperty = "datastore" });
         }
         return store;
      }

      private IEnumerable<Store> StoresOf(Datacenter dc)
      {
         return mStores.Where(s => dc == null || s.Datacenter == dc);
      }

      private void AppendTo<T>(ManagedObject mo, string name, T item) where T : ManagedObject
      {
         ArrayObject<T> old = Read(mo, name) as ArrayObject<T>;
         if (old != null && old.Contains(item)) {
            return;
         }
         ArrayObject<T> list = old == null ? NewArrayOf<T>() : (ArrayObject<T>)Activator.CreateInstance(old.GetType());
         if (old != null) {
            foreach (T existing in old.ToArray()) {
               list.Append(existing);
            }
         }
         list.Append(item);
         Set(mo, name, list);
      }

      private static ArrayObject<T> NewArrayOf<T>()
      {
         if (typeof(T) == typeof(Datastore)) {
            return (ArrayObject<T>)(object)new DatastoreArray();
         }
         if (typeof(T) == typeof(VirtualMachine)) {
            return (ArrayObject<T>)(object)new VirtualMachineArray();
         }
         return new ArrayObject<T>();
      }

      /// <summary>Sets a property unless the server already holds an equal value.</summary>
      private void SetChanged(ManagedObject mo, string name, object value)
      {
         object old = Read(mo, name);
         if (!DataObject.Equivalent(old, value)) {
            Set(mo, name, value);
         }
      }

      private void Refresh(Store store)
      {
         bool accessible = store.Accessible;
         long used = accessible ? UsedBytes(new DirectoryInfo(store.Folder)) : 0;
         // Capacity is the configured figure, raised to the bytes already in the folder when those
         // are more. Free space is what remains of that. A real server reads both figures from the
         // volume.
         long capacity = Math.Max(store.Capacity, used);
         string url = new Uri(store.Folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).AbsoluteUri;
         // Maintenance mode is always reported as normal here. The real server reports the
         // datastore's actual maintenance state.
         Datastore.Summary summary = new Datastore.Summary {
            Datastore = store.Datastore, Name = store.Name, Url = url, Capacity = capacity,
            FreeSpace = accessible ? capacity - used : 0, Accessible = accessible, Type = store.Type,
            MaintenanceMode = Datastore.Summary.MaintenanceModeState.normal.ToString()
         };
         if (!DataObject.Equivalent(Read(store.Datastore, "summary"), summary)) {
            Set(store.Datastore, "summary", summary);
            Datastore.Info info = NewVolumeInfo(store, capacity);
            info.Url = url;
            info.Timestamp = DateTime.Now;
            Set(store.Datastore, "info", info);
         }
         SetChanged(store.Datastore, "overallStatus", accessible ? ManagedEntity.Status.green : ManagedEntity.Status.red);

         Datastore.HostMountArray mounts = new Datastore.HostMountArray();
         foreach (HostSystem host in store.Hosts) {
            mounts.Append(new Datastore.HostMount { Key = host, MountInfo = MountOf(store) });
         }
         SetChanged(store.Datastore, "host", mounts);
         foreach (HostSystem host in store.Hosts.Where(h => mStorageSystems.ContainsKey(h))) {
            UpdateStorageSystem(host);
         }
      }

      private static HostInfo.MountInfo MountOf(Store store)
      {
         // Every host that the datastore is listed on is reported as having it mounted. The real
         // server reports each host's actual mount state, which can be unmounted. Accessibility
         // still follows the folder and the offline flag.
         return new HostInfo.MountInfo {
            Path = store.Folder, AccessMode_ = ModeOf(store), Mounted = true, Accessible = store.Accessible
         };
      }

      private static string ModeOf(Store store)
      {
         return (store.ReadOnly ? HostInfo.MountInfo.AccessMode.readOnly : HostInfo.MountInfo.AccessMode.readWrite).ToString();
      }

      private Datastore.Info NewVolumeInfo(Store store, long capacity)
      {
         if (store.Type == "VMFS") {
            return new HostInfo.VmfsDatastoreInfo { Vmfs = (HostInfo.VmfsVolume)VolumeOf(store, capacity) };
         }
         if (store.Type == "NFS") {
            return new HostInfo.NasDatastoreInfo { Nas = (HostInfo.NasVolume)VolumeOf(store, capacity) };
         }
         return new HostInfo.LocalDatastoreInfo { Path = store.Folder };
      }

      private static HostInfo.FileSystemVolume VolumeOf(Store store, long capacity)
      {
         if (store.Type == "VMFS") {
            HostInfo.ScsiDisk.PartitionArray extent = new HostInfo.ScsiDisk.PartitionArray();
            extent.Append(new HostInfo.ScsiDisk.Partition { DiskName = DiskNameOf(store), Partition_ = 1 });
            string id = IdOf(store.Folder);
            // The VMFS major version is always 5 here, and the volume UUID is cut from a hash of
            // the folder path in 8-8-4-12 hex groups. On a real server both come from the volume
            // itself.
            return new HostInfo.VmfsVolume {
               Type = store.Type, Name = store.Name, Capacity = capacity, MajorVersion = 5, Extent = extent, Ssd = store.Ssd,
               Uuid = id.Substring(0, 8) + "-" + id.Substring(8, 8) + "-" + id.Substring(16, 4) + "-" + id.Substring(20, 12)
            };
         }
         if (store.Type == "NFS") {
            return new HostInfo.NasVolume {
               Type = store.Type, Name = store.Name, Capacity = capacity,
               RemoteHost = Environment.MachineName, RemotePath = store.Folder
            };
         }
         return new HostInfo.FileSystemVolume { Type = store.Type, Name = store.Name, Capacity = capacity };
      }

      /// <summary>32 hex digits that stay the same for the same text (a datastore's folder, an inventory file's path).</summary>
      private static string IdOf(string text)
      {
         using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
            return string.Concat(hash.Select(b => b.ToString("x2")));
         }
      }

      private static string DiskNameOf(Store store)
      {
         return "naa." + IdOf(store.Folder);
      }

      /// <summary>Lists the volumes the host mounts and the disks under its VMFS volumes.</summary>
      private void UpdateStorageSystem(HostSystem host)
      {
         HostInfo.FileSystemMountInfoArray volumes = new HostInfo.FileSystemMountInfoArray();
         HostInfo.ScsiLunArray luns = new HostInfo.ScsiLunArray();
         foreach (Store store in mStores.Where(s => s.Hosts.Contains(host))) {
            Datastore.Summary summary = (Datastore.Summary)Read(store.Datastore, "summary");
            volumes.Append(new HostInfo.FileSystemMountInfo {
               MountInfo = MountOf(store), Volume = VolumeOf(store, summary.Capacity),
               VStorageSupport = store.VStorageSupport.ToString()
            });
            if (store.Type == "VMFS") {
               // Each VMFS store gets one made-up SCSI disk whose canonical name is "naa."
               // followed by the folder hash. It is the same disk that the volume's single extent
               // names in VolumeOf.
               luns.Append(new HostInfo.ScsiDisk {
                  CanonicalName = DiskNameOf(store), DisplayName = "Disk of " + store.Name + " (" + DiskNameOf(store) + ")",
                  VStorageSupport = store.VStorageSupport.ToString()
               });
            }
         }
         HostInfo.StorageSystem system = mStorageSystems[host];
         SetChanged(system, "fileSystemVolumeInfo", new HostInfo.FileSystemVolumeInfo { MountInfo = volumes });
         SetChanged(system, "storageDeviceInfo", new HostInfo.StorageDeviceInfo { ScsiLun = luns });
      }

      private static long UsedBytes(DirectoryInfo dir)
      {
         long used = 0;
         foreach (FileSystemInfo entry in dir.GetFileSystemInfos()) {
            if (entry is FileInfo) {
               used += ((FileInfo)entry).Length;
            } else if ((entry.Attributes & FileAttributes.ReparsePoint) == 0) {
               used += UsedBytes((DirectoryInfo)entry);
            }
         }
         return used;
      }

      #endregion

      #region Paths and faults

      private T NewFault<T>(T fault) where T : FaultObject
      {
         fault.Service = Service;
         return fault;
      }

      private InvalidDatastorePath BadPath(string path)
      {
         return NewFault(new InvalidDatastorePath("Invalid datastore path '" + path + "'.") { DatastorePath = path });
      }

      private FileNotFound NotFound(string path)
      {
         return NewFault(new FileNotFound("File " + path + " was not found.") { File = path });
      }

      private FileAlreadyExists Exists(string path)
      {
         return NewFault(new FileAlreadyExists("The file or folder " + path + " already exists.") { File = path });
      }

      private InaccessibleDatastore Inaccessible(Store store, string path)
      {
         string message = "The datastore " + store.Name + " is not accessible.";
         return NewFault(new InaccessibleDatastore(message) { DatastorePath = path });
      }

      /// <summary>
      /// Takes a datastore path apart against the given stores: an unknown datastore, a malformed
      /// path or one leaving the datastore ("..") gives InvalidDatastorePath, an inaccessible
      /// datastore InaccessibleDatastore. Whether the file is there is left to the caller.
      /// </summary>
      private Location Resolve(string path, IEnumerable<Store> stores, bool allowVmimages)
      {
         const string vmimages = "<vmimages>";
         string rest;
         Store store = null;
         string root;
         if (path != null && path.StartsWith(vmimages)) {
            rest = path.Substring(vmimages.Length);
            root = allowVmimages ? VmimagesFolder : null;
         } else {
            int close = path == null ? -1 : path.IndexOf(']');
            if (close < 0 || path[0] != '[') {
               throw BadPath(path);
            }
            string name = path.Substring(1, close - 1);
            rest = path.Substring(close + 1).TrimStart(' ');
            if (name.Length == 0) {
               string below = rest.TrimStart('/');
               if (below != "vmimages" && !below.StartsWith("vmimages/")) {
                  throw BadPath(path);
               }
               rest = below.Substring("vmimages".Length);
               root = allowVmimages ? VmimagesFolder : null;
            } else {
               store = stores.FirstOrDefault(s => s.Name == name);
               root = store == null ? null : store.Folder;
            }
         }
         string[] parts = rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
         if (root == null || parts.Any(p => p == "." || p == "..")) {
            throw BadPath(path);
         }
         if (store != null && !store.Accessible) {
            throw Inaccessible(store, path);
         }
         return new Location { Store = store, Root = root, Parts = parts };
      }

      private void CheckWritable(Location at)
      {
         if (at.Store.ReadOnly) {
            throw NewFault(new FileFault("The datastore " + at.Store.Name + " is read-only.") { File = at.DatastorePath });
         }
      }

      private bool IsVirtualDisk(string fileType)
      {
         if (fileType == null || fileType == Vmomi.FileManager.FileType.File.ToString()) {
            return false;
         }
         if (fileType == Vmomi.FileManager.FileType.VirtualDisk.ToString()) {
            return true;
         }
         throw NewFault(new InvalidArgument("Unknown file type '" + fileType + "'.") { InvalidProperty = "fileType" });
      }

      #endregion

      #region Searching

      internal Task SearchDatastore(Browser browser, string path, Browser.SearchSpec spec, bool subFolders)
      {
         Location at = Resolve(path, BrowsedStores(browser), true);
         spec = spec ?? Browser.SearchSpec.NewInstance();
         return RunTask(browser, subFolders ? "SearchSubFolders" : "Search", at.Store == null ? null : at.Store.Datastore,
            delegate {
               if (!subFolders) {
                  return SearchFolder(at, spec);
               }
               Browser.SearchResultsArray all = new Browser.SearchResultsArray();
               SearchTree(at, spec, all);
               return all;
            });
      }

      /// <summary>As a call over the wire: the search starts on the service's thread after this call,
      /// and the handler gets the invocation, whose return value is the task.</summary>
      internal MethodInvocation SearchDatastoreAsync(Browser browser, string path, Browser.SearchSpec spec, bool subFolders,
                                                     MethodInvocationReturnHandler handler)
      {
         string method = subFolders ? "SearchSubFolders" : "Search";
         Invocation call = new Invocation {
            Target = browser, MethodName = new MethodName(browser.GetType(), method), Args = new object[] { path, spec },
            ReturnType = typeof(Task), ReturnNotificationEnabled = handler != null, StackTrace = new StackTrace()
         };
         Service.Post(delegate {
            Invoke(browser, method, call.Args, delegate(MethodInvocation done) {
               call.ReturnValue = done.ReturnValue;
               call.Error = done.Error;
               if (handler != null && !call.IsCanceled) {
                  handler(call);
               }
            }, () => SearchDatastore(browser, path, spec, subFolders));
         });
         return call;
      }

      private IEnumerable<Store> BrowsedStores(Browser browser)
      {
         DatastoreArray browsed = Read(browser, "datastore") as DatastoreArray;
         return mStores.Where(s => browsed != null && browsed.Contains(s.Datastore));
      }

      private void SearchTree(Location at, Browser.SearchSpec spec, Browser.SearchResultsArray all)
      {
         all.Append(SearchFolder(at, spec));
         DirectoryInfo dir = new DirectoryInfo(at.Local);
         foreach (DirectoryInfo sub in dir.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)) {
            if ((sub.Attributes & FileAttributes.ReparsePoint) == 0) {
               SearchTree(at.Child(sub.Name), spec, all);
            }
         }
      }

      private Browser.SearchResults SearchFolder(Location at, Browser.SearchSpec spec)
      {
         if (at.Store != null && !at.Store.Accessible) {
            throw Inaccessible(at.Store, at.DatastorePath);
         }
         DirectoryInfo dir = new DirectoryInfo(at.Local);
         if (!dir.Exists) {
            throw NotFound(at.DatastorePath);
         }
         HashSet<string> extents = ExtentsIn(dir);
         IEnumerable<FileSystemInfo> entries = dir.GetFileSystemInfos()
            .Where(e => !(e is FileInfo && extents.Contains(e.Name)))
            .OrderBy(e => spec.SortFoldersFirst && !(e is DirectoryInfo))
            .ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase);
         Browser.FileInfoArray found = new Browser.FileInfoArray();
         foreach (FileSystemInfo entry in entries) {
            Browser.FileInfo info = Describe(at, entry, spec);
            if (info != null) {
               found.Append(info);
            }
         }
         return new Browser.SearchResults {
            Datastore = at.Store == null ? null : at.Store.Datastore, FolderPath = at.DatastorePath, File = found
         };
      }

      /// <summary>The entry as the spec wants it, or null when no query or pattern takes it.</summary>
      private Browser.FileInfo Describe(Location folder, FileSystemInfo entry, Browser.SearchSpec spec)
      {
         if (!NameMatches(entry.Name, spec)) {
            return null;
         }
         Type kind = KindOf(entry);
         List<Browser.Query> queries = spec.Query == null ? new List<Browser.Query>() : spec.Query.Where(q => q != null).ToList();
         Disk disk = kind == typeof(Browser.VmDiskQuery) ? ReadDisk((FileInfo)entry) : null;
         Browser.Query match = queries.FirstOrDefault(q =>
            q.GetType() == kind && (disk == null || DiskPasses((Browser.VmDiskQuery)q, disk)));
         if (match == null && queries.Count > 0 && !queries.Any(q => q.GetType() == typeof(Browser.Query))) {
            return null;
         }
         Browser.FileInfo.Details details = spec.Details;
         bool typed = details != null && details.FileType && (match != null || queries.Count == 0);
         Browser.FileInfo info = typed ? (Browser.FileInfo)Activator.CreateInstance(sInfos[kind]) : new Browser.FileInfo();
         info.Path = entry.Name;
         if (details != null && details.FileSize && entry is FileInfo) {
            info.FileSize = disk == null ? ((FileInfo)entry).Length : DiskBytes((FileInfo)entry, disk);
         }
         if (details != null && details.Modification) {
            info.Modification = entry.LastWriteTime;
         }
         if (details != null && details.FileOwner) {
            info.Owner = OwnerOf(entry);
         }
         Browser.VmDiskInfo diskInfo = info as Browser.VmDiskInfo;
         Browser.VmDiskQuery diskQuery = match as Browser.VmDiskQuery;
         if (diskInfo != null && diskQuery != null && diskQuery.Details_ != null) {
            Browser.VmDiskQuery.Details wanted = diskQuery.Details_;
            if (wanted.CapacityKb) {
               diskInfo.CapacityKb = disk.CapacityKb;
            }
            if (wanted.DiskType) {
               diskInfo.DiskType = disk.BackingType;
            }
            if (wanted.HardwareVersion) {
               diskInfo.HardwareVersion = disk.HardwareVersion;
            }
            if (wanted.ControllerType) {
               diskInfo.ControllerType = disk.Adapter;
            }
            if (wanted.Thin) {
               diskInfo.Thin = disk.Thin;
            }
            if (wanted.DiskExtents) {
               diskInfo.DiskExtents = new StringArray(disk.Extents.Select(e => folder.Child(e).DatastorePath));
            }
         }
         return info;
      }

      private static Type KindOf(FileSystemInfo entry)
      {
         if (entry is DirectoryInfo) {
            return typeof(Browser.FolderQuery);
         }
         Type kind;
         return sKinds.TryGetValue(entry.Extension, out kind) ? kind : typeof(Browser.Query);
      }

      private static bool NameMatches(string name, Browser.SearchSpec spec)
      {
         List<string> patterns = spec.MatchPattern == null ? new List<string>()
            : spec.MatchPattern.Where(p => !string.IsNullOrEmpty(p)).ToList();
         RegexOptions options = spec.SearchCaseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;
         return patterns.Count == 0 || patterns.Any(p =>
            Regex.IsMatch(name, "^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$", options));
      }

      private static bool DiskPasses(Browser.VmDiskQuery query, Disk disk)
      {
         if (query.Filter_ == null || query.Filter_.DiskType == null || query.Filter_.DiskType.Count == 0) {
            return true;
         }
         Type backing = disk.BackingType;
         return backing != null && query.Filter_.DiskType.Any(t => t != null && t.IsAssignableFrom(backing));
      }

      /// <summary>The owner's user name: from the file's security on Windows, through Mono.Posix on Unix.</summary>
      private static string OwnerOf(FileSystemInfo entry)
      {
         try {
            System.Security.AccessControl.FileSystemSecurity security = entry is DirectoryInfo
               ? (System.Security.AccessControl.FileSystemSecurity)((DirectoryInfo)entry).GetAccessControl()
               : ((FileInfo)entry).GetAccessControl();
            return security.GetOwner(typeof(System.Security.Principal.NTAccount)).Value;
         } catch (PlatformNotSupportedException) {
            Type unix = Type.GetType("Mono.Unix.UnixFileSystemInfo, Mono.Posix, Version=4.0.0.0, Culture=neutral, " +
                                     "PublicKeyToken=0738eb9f132ed756");
            if (unix == null) {
               return null;
            }
            try {
               object info = unix.GetMethod("GetFileSystemEntry").Invoke(null, new object[] { entry.FullName });
               object user = unix.GetProperty("OwnerUser").GetValue(info, null);
               return (string)user.GetType().GetProperty("UserName").GetValue(user, null);
            } catch (System.Reflection.TargetInvocationException) {
               // The owner's id has no user name on this system.
               return null;
            }
         }
      }

      #endregion

      #region Virtual disks

      /// <summary>Reads a .vmdk: a text descriptor names its extents; any other file is a disk on its own.</summary>
      private static Disk ReadDisk(FileInfo file)
      {
         Disk disk = new Disk();
         string text = file.Length > 0 && file.Length <= 65536 ? File.ReadAllText(file.FullName) : null;
         if (text != null && text.IndexOf('\0') < 0 && text.Contains("createType")) {
            disk.Descriptor = true;
            foreach (string raw in text.Split('\n')) {
               string line = raw.Trim();
               Match extent = sExtentLine.Match(line);
               if (extent.Success) {
                  disk.CapacityKb += long.Parse(extent.Groups[2].Value) / 2;
                  string name = extent.Groups[3].Value;
                  if (name.Length > 0 && name.IndexOf('/') < 0 && !disk.Extents.Contains(name)) {
                     disk.Extents.Add(name);
                  }
                  continue;
               }
               Match setting = sSetting.Match(line);
               if (!setting.Success) {
                  continue;
               }
               string value = setting.Groups[2].Value;
               int version;
               switch (setting.Groups[1].Value) {
               case "createType": disk.CreateType = value; break;
               case "ddb.adapterType": disk.Adapter = value; break;
               case "ddb.thinProvisioned": disk.Thin = value == "1"; break;
               case "ddb.virtualHWVersion":
                  if (int.TryParse(value, out version)) {
                     disk.HardwareVersion = version;
                  }
                  break;
               }
            }
            disk.Thin = disk.Thin || disk.CreateType.Equals("vmfsThin", StringComparison.OrdinalIgnoreCase);
         } else {
            disk.Extents.Add(file.Name);
            disk.CapacityKb = file.Length / 1024;
         }
         return disk;
      }

      /// <summary>The names of the files in dir that hold the data of the disks described there.</summary>
      private static HashSet<string> ExtentsIn(DirectoryInfo dir)
      {
         HashSet<string> extents = new HashSet<string>(StringComparer.Ordinal);
         foreach (FileInfo file in dir.GetFiles().Where(f => f.Extension.Equals(".vmdk", StringComparison.OrdinalIgnoreCase))) {
            foreach (string extent in ReadDisk(file).Extents.Where(e => e != file.Name)) {
               extents.Add(extent);
            }
         }
         return extents;
      }

      /// <summary>The bytes a disk takes: its descriptor and the extents that are there.</summary>
      private static long DiskBytes(FileInfo descriptor, Disk disk)
      {
         long bytes = descriptor.Length;
         foreach (string extent in disk.Extents.Where(e => e != descriptor.Name)) {
            FileInfo file = new FileInfo(Path.Combine(descriptor.DirectoryName, extent));
            bytes += file.Exists ? file.Length : 0;
         }
         return bytes;
      }

      #endregion

      #region File manager

      internal void MakeDirectory(Vmomi.FileManager fileManager, string name, Datacenter dc, bool createParentDirectories)
      {
         Location at = Resolve(name, StoresOf(dc), false);
         CheckWritable(at);
         if (Directory.Exists(at.Local) || File.Exists(at.Local)) {
            throw Exists(at.DatastorePath);
         }
         if (!createParentDirectories && !Directory.Exists(at.Parent.Local)) {
            throw NotFound(at.Parent.DatastorePath);
         }
         try {
            Directory.CreateDirectory(at.Local);
         } catch (IOException e) {
            throw NewFault(new FileFault(e.Message) { File = at.DatastorePath });
         } catch (UnauthorizedAccessException e) {
            throw NewFault(new FileFault(e.Message) { File = at.DatastorePath });
         }
         Refresh(at.Store);
      }

      internal Task MoveOrCopy(Vmomi.FileManager fileManager, string method, Datacenter sourceDc, string source,
                               Datacenter destinationDc, string destination, bool force, string fileType)
      {
         bool move = method == "Move";
         bool disk = IsVirtualDisk(fileType);
         Location from = Resolve(source, StoresOf(sourceDc), false);
         Location to = Resolve(destination, StoresOf(destinationDc), false);
         if (from.Parts.Length == 0 || to.Parts.Length == 0) {
            throw NewFault(new InvalidArgument("A datastore's root folder cannot be " + (move ? "moved" : "copied") + ".") {
               InvalidProperty = from.Parts.Length == 0 ? "sourceName" : "destinationName" });
         }
         if (move) {
            CheckWritable(from);
         }
         CheckWritable(to);
         return RunTask(fileManager, method, from.Store.Datastore, delegate {
            Transfer(from, to, force, disk, move);
            Refresh(from.Store);
            if (to.Store != from.Store) {
               Refresh(to.Store);
            }
            return null;
         });
      }

      internal Task DeleteFile(Vmomi.FileManager fileManager, Datacenter dc, string name, string fileType)
      {
         bool disk = IsVirtualDisk(fileType);
         Location at = Resolve(name, StoresOf(dc), false);
         if (at.Parts.Length == 0) {
            throw NewFault(new CannotDeleteFile("A datastore's root folder cannot be deleted.") { File = at.DatastorePath });
         }
         CheckWritable(at);
         return RunTask(fileManager, "Delete", at.Store.Datastore, delegate {
            foreach (Location file in Files(at, disk)) {
               if (Directory.Exists(file.Local)) {
                  Directory.Delete(file.Local, true);
               } else {
                  File.Delete(file.Local);
               }
            }
            Refresh(at.Store);
            return null;
         });
      }

      /// <summary>The files an operation acts on: the file or folder itself, or a disk's descriptor and extents.</summary>
      private List<Location> Files(Location at, bool disk)
      {
         bool folder = Directory.Exists(at.Local);
         if (!folder && !File.Exists(at.Local)) {
            throw NotFound(at.DatastorePath);
         }
         List<Location> files = new List<Location> { at };
         if (disk) {
            if (folder || !at.Name.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase)) {
               throw NewFault(new InvalidArgument(at.DatastorePath + " is not a virtual disk.") { InvalidProperty = "fileType" });
            }
            foreach (string extent in ReadDisk(new FileInfo(at.Local)).Extents.Where(e => e != at.Name)) {
               Location file = at.Parent.Child(extent);
               if (!File.Exists(file.Local)) {
                  throw NotFound(file.DatastorePath);
               }
               files.Add(file);
            }
         }
         return files;
      }

      /// <summary>
      /// Moves or copies a file or folder, or a disk with its extents (renamed after the new
      /// descriptor's name, which is rewritten to match). An existing target is replaced only with
      /// force; otherwise FileAlreadyExists.
      /// </summary>
      private void Transfer(Location from, Location to, bool force, bool disk, bool move)
      {
         List<Location> sources = Files(from, disk);
         if (!Directory.Exists(to.Parent.Local)) {
            throw NotFound(to.Parent.DatastorePath);
         }
         string fromFull = Path.GetFullPath(from.Local);
         string toFull = Path.GetFullPath(to.Local);
         if (fromFull == toFull) {
            throw Exists(to.DatastorePath);
         }
         if (Directory.Exists(fromFull) && toFull.StartsWith(fromFull + Path.DirectorySeparatorChar)) {
            throw NewFault(new InvalidArgument("A folder cannot be put inside itself.") { InvalidProperty = "destinationName" });
         }
         string oldBase = Path.GetFileNameWithoutExtension(from.Name);
         string newBase = Path.GetFileNameWithoutExtension(to.Name);
         Dictionary<string, string> renamed = new Dictionary<string, string>();
         List<Location> targets = new List<Location> { to };
         foreach (Location extent in sources.Skip(1)) {
            string name = extent.Name.StartsWith(oldBase) ? newBase + extent.Name.Substring(oldBase.Length) : extent.Name;
            renamed[extent.Name] = name;
            targets.Add(to.Parent.Child(name));
         }
         foreach (Location target in targets) {
            if (Directory.Exists(target.Local) || File.Exists(target.Local)) {
               if (!force) {
                  throw Exists(target.DatastorePath);
               }
               if (Directory.Exists(target.Local)) {
                  Directory.Delete(target.Local, true);
               } else {
                  File.Delete(target.Local);
               }
            }
         }
         for (int i = sources.Count - 1; i >= 0; i--) {
            Put(sources[i].Local, targets[i].Local, move);
         }
         if (disk && renamed.Any(r => r.Key != r.Value)) {
            string text = File.ReadAllText(to.Local);
            foreach (KeyValuePair<string, string> r in renamed) {
               text = text.Replace("\"" + r.Key + "\"", "\"" + r.Value + "\"");
            }
            File.WriteAllText(to.Local, text);
         }
      }

      /// <summary>Moves or copies one file or folder; a move across file systems copies, then deletes.</summary>
      private static void Put(string source, string target, bool move)
      {
         bool folder = Directory.Exists(source);
         if (move) {
            try {
               if (folder) {
                  Directory.Move(source, target);
               } else {
                  File.Move(source, target);
               }
               return;
            } catch (IOException) {
               // Not on the same file system: fall back to copying.
            }
         }
         if (folder) {
            CopyFolder(source, target);
         } else {
            File.Copy(source, target);
         }
         if (move) {
            if (folder) {
               Directory.Delete(source, true);
            } else {
               File.Delete(source);
            }
         }
      }

      private static void CopyFolder(string source, string target)
      {
         Directory.CreateDirectory(target);
         foreach (string file in Directory.GetFiles(source)) {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
         }
         foreach (string folder in Directory.GetDirectories(source)) {
            CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
         }
      }

      #endregion
   }
}
