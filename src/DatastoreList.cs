/*
 * Lists datastores, and for some containers storage pods, as rows of a list view for whatever
 * inventory object is set as ManagedObject, and keeps the rows current from property-collector
 * updates. TraversalSpecs, PropertySpecs and ObjectSpecs decide which objects and properties the
 * base list watches. OnUpdate records host-wide storage data and the hosts seen in mount arrays
 * before handing the batch to the base class, and UpdateItem applies single changes by caching
 * per-datastore data in DatastoreItemInfo records keyed by the datastore and redrawing the
 * affected cells. AddItem and AddSubItems build a row and its thirteen cells before any change is
 * applied to it, and rename and Storage I/O Control edits start asynchronous server calls whose
 * results return through callbacks. Loading mode is cleared by node listeners hooked in
 * SetManagedObject or by a cluster datastore-count query when there is nothing to load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

using EvteTo.CustomControls;
using Vmomi;
using static Vmomi.Core.PropertyCollector;
using Vmomi.Fault;
using Vmomi.Host;
using VmomiSupport;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VpxClient.Common;
using VpxClientCommon.Util;
using Meta = VmomiSupport.MetaTypes.Vmomi;

namespace VpxClientCommon
{
   /// <summary>
   /// List of datastores for a host.
   /// </summary>
   public class DatastoreList : ListViewData
   {
      /// <summary>
      /// Column positions. AddSubItems creates the cells in exactly this order, and every update
      /// method reaches a cell through these indexes, so the two must stay in step.
      /// </summary>
      public const int NAME_COLUMN_INDEX = 0;
      public const int STATUS_COLUMN_INDEX = 1;
      public const int HOST_CONNECTION_STATUS_INDEX = 2;
      public const int DEVICE_COLUMN_INDEX = 3;
      public const int DRIVE_TYPE_COLUMN_INDEX = 4;
      public const int CAPACITY_COLUMN_INDEX = 5;
      public const int FREE_SPACE_COLUMN_INDEX = 6;
      public const int FILE_SYSTEM_COLUMN_INDEX = 7;
      public const int LAST_UPDATED_COLUMN_INDEX = 8;
      public const int ALARM_ACTIONS_COLUMN_INDEX = 9;
      public const int STORAGE_IO_CONTROL_COLUMN_INDEX = 10;
      public const int CONGESTION_THRESHOLD_COLUMN_INDEX = 11;
      public const int HARDWARE_ACCELERATION_COLUMN_INDEX = 12;

      /// <summary>
      /// Columns by role: ID is the name column, which identifies a datastore.
      /// </summary>
      public enum ColumnIndex
      {
         ID = NAME_COLUMN_INDEX,
         Status = STATUS_COLUMN_INDEX
      }


      /// <summary>
      /// Image indexes written to the name cell's ImageIndex: the SVA image comes from
      /// DoCustomDisplayItemBasedOnTags, the pod image from a pod's name change, and the
      /// maintenance image from a summary whose MaintenanceMode equals DS_MAINTENANCE_MODE.
      /// </summary>
      public const int DATASTORE_NORMAL_IMAGE = 0;
      public const int DATASTORE_SVA_IMAGE = 1;
      public const int DATASTORE_POD_IMAGE = 2;
      public const int DATASTORE_MAINTENANCE_MODE_IMAGE = 3;

      // column definition
      const string COLUMN_NAME = "name";
      /// <summary>
      /// Tag of the Storage I/O Control column; OnBeginEdit and OnEndEdit compare an edited cell's
      /// tag with this and with COLUMN_NAME to pick the kind of edit.
      /// </summary>
      const string COLUMN_STORAGE_IO_CONTROL = "storageIOControl";

      // Filesystem properties
      const string FILESYSTEM_VMFS = "vmfs";
      /// <summary>
      /// File-system labels for the file system column; UpdateItemInfoUsingData appends the VMFS
      /// major version to the vmfs label and upper-cases the result, so version 5 shows as VMFS5.
      /// </summary>
      const string FILESYSTEM_NFS = "nfs";
      /// <summary>
      /// Summary maintenance-mode value that switches the name cell to the maintenance image.
      /// </summary>
      const string DS_MAINTENANCE_MODE = "inMaintenance";

      /// <summary>
      /// Per-datastore cache of DatastoreItemInfo, keyed by the Datastore object that is the row's
      /// tag; UpdateItem creates an entry the first time a datastore row sees any change, and
      /// storage pod rows never get one.
      /// </summary>
      Hashtable mHashDatastoreInfo;
      Font mItalicFont;     // Used to render inactive Datastores in italics.

      protected bool mSuppressContextMenu;

      /// <summary>
      /// Datastore array last reported by a host, VM or vApp node listener; reset to null when the
      /// managed object changes.
      /// </summary>
      DatastoreArray mDatastores;
      /// <summary>
      /// Host-wide storage data from the most recent update that carried it, shared by every row
      /// for device display names, drive types and hardware acceleration; null until such an update
      /// arrives.
      /// </summary>
      StorageDeviceInfo mStorageDeviceInfo = null;
      FileSystemVolumeInfo mVolumeInfo = null;
      /// <summary>
      /// The two Storage I/O Control choices, enabled first and disabled second;
      /// UpdateIormConfigInfo selects the cell's line by position in this list, and OnEndEdit reads
      /// the old value back from it by that position.
      /// </summary>
      StringCollection mStorageIOControlCollection = null;
      /// <summary>
      /// Checked in OnBeginEdit to allow or refuse editing the Storage I/O Control cell; this class
      /// only reads it, and it is set through CanEditStorageIOControl.
      /// </summary>
      bool mCanEditStorageIOControl;

      public bool CanEditStorageIOControl
      {
         get { return mCanEditStorageIOControl; }
         set { mCanEditStorageIOControl = value; }
      }
      /// <summary>
      /// Hosts gathered from every HostMountArray in the current update batch; OnUpdate rebuilds it
      /// per batch, and UpdateItem compares its count with a datastore's mount count to work out
      /// missing hosts in storage pod context.
      /// </summary>
      HostSystemArray mStoragePodHosts;
      /// <summary>
      /// True while AddItem builds a row, so a Parent change applied during creation does not add
      /// or remove the half-built row; AddItem does the pod-membership check itself afterwards.
      /// </summary>
      bool mCreatingItem = false;

      /// <summary>
      /// True for containers that list datastores broadly: VMs, vApps, datacenters and folders
      /// other than storage pods. In those views datastores whose parent is a storage pod are kept
      /// out of the list.
      /// </summary>
      private bool ShouldHideDatastoresInPODs
      {
         get
         {
            // In the case where we show all datastores, hide the ones that are also 
            // present in SPODs our of cleanliness.
            return ManagedObject is VirtualMachine ||
                   ManagedObject is VirtualApp ||
                   ManagedObject is Datacenter ||
                   (ManagedObject is Folder && !(ManagedObject is StoragePod));
         }
      }

      /// <summary>
      /// Optional explicit set of datastores; when it has entries, ObjectSpecs watches only these
      /// instead of the base object set. FilterDatastores returns this same list object, so callers
      /// fill it in place.
      /// </summary>
      private List<Datastore> mFilterDatastores = new List<Datastore>();
      public List<Datastore> FilterDatastores
      {
         get { return this.mFilterDatastores; }
      }

      /// <summary>
      /// Signature of DatastorePropertyChanged, raised after a batch of changes has been applied to
      /// a row, with the row and this list.
      /// </summary>
      public delegate void DatastoreProperty(ListViewItem item, object sender);
      // This event is triggered when some property of teh datastore has changed
      // like capacity, free space, accessibility etc.

      public delegate void OnItemAdded(
          object sender,
          ListViewItem item);

      public event OnItemAdded ItemAdded;

      public event DatastoreProperty DatastorePropertyChanged;

      public delegate void OnContextMenuActivate(
          DatastoreList datastoreList,
          Point pt,
          DiskPartitionInfoArray diskInfoArray);

      /// <summary>
      /// Raised by DoContextMenu; the disk partition argument is always passed as null.
      /// </summary>
      public event OnContextMenuActivate OnContextMenuActivated;

      /// <summary>
      /// Sets up the pod host list, an italic variant of the control's current font for inactive
      /// rows, and the two Storage I/O Control choices in enabled, disabled order.
      /// </summary>
      public DatastoreList()
      {
         mHashDatastoreInfo = new Hashtable();
         //List of hosts accessible to a storage pod 
         mStoragePodHosts = new HostSystemArray();

         mItalicFont = new Font(this.Font, FontStyle.Italic);
         // Restricts the base list to Datastore objects.
         ListedTypes = new System.Type[] { typeof(Datastore) };
         mStorageIOControlCollection = new StringCollection();
         mStorageIOControlCollection.AddRange(new string[] {
            VpxClientCommonStrings.Datastore_StorageIorm_Enabled,
            VpxClientCommonStrings.Datastore_StorageIorm_Disabled });
      }

      /// <summary>
      /// Returns the cached record for a row, or null when the row's tag is not a Datastore, such
      /// as a storage pod row, or when no change has reached that datastore yet.
      /// </summary>
      public DatastoreItemInfo GetDatastoreItemInfo(ListViewItem item)
      {
         Datastore ds = GetItemTag(item) as Datastore;
         if (ds != null)
         {
            return (DatastoreItemInfo)mHashDatastoreInfo[ds];
         }
         return null;
      }

      /// <summary>
      /// Per-datastore state assembled from separate property changes, so a later change such as a
      /// mount array can redraw cells that depend on data from an earlier one such as the summary.
      /// </summary>
      public class DatastoreItemInfo
      {
         public string hostConnectionState = string.Empty;
         public Datastore datastore;
         public Datastore.Summary summary;
         public Datastore.Info info;
         public FileSystemVolume fsv;
         public MountInfo mountInfo;
         public HostSystem host;             // set when we are in host context
         public bool storageIormSupported;
         public StorageResourceManager.IORMConfigInfo iormConfigInfo;
         public bool isInStoragePod;
      }

      /// <summary>
      /// Builds the selection specs that lead the property collector from the managed object to its
      /// datastores. A standalone compute resource is swapped for its host and handled like one.
      /// Hosts and VMs also reach the host storage system for volume and device info, a VM through
      /// its runtime host. VMs, vApps and datacenters also follow each datastore's Parent so pod
      /// membership is known; a storage pod follows its child entities.
      /// </summary>
      protected override SelectionSpecArray TraversalSpecs
      {
         get
         {
            // check the properties that the list need to traverse
            PropertyPath propertyPath;
            // if it is a host we traverse the datastore collection
            ManagedObject mo = ManagedObject;
            if (mo is ComputeResource && !(mo is ClusterComputeResource))
            {
               // A non-cluster compute resource has a single host node, and that host's managed
               // object replaces mo for the rest of the getter.
               ComputeResourceNode node = (ComputeResourceNode)VIService.Inventory.GetNode(mo);
               mo = node.HostSystemNode.ManagedObject;
            }

            TraversalSpec resultSpec = null;
            TraversalSpec storageSystemSpec =
                PropertyCollectorOps.ToTraversalSpec(
                Meta.HostSystem.PropertyPath.ConfigManager.StorageSystem);
            if (mo is HostSystem)
            {
               propertyPath = Meta.HostSystem.PropertyPath.Datastore;
               resultSpec = storageSystemSpec;
            }
            // if it is a VM, we have to traverse the datastore list and the
            // host property of the VM
            else if (mo is VirtualMachine)
            {
               propertyPath = Meta.VirtualMachine.PropertyPath.Datastore;
               TraversalSpec resourceSpec =
                   PropertyCollectorOps.ToTraversalSpec(
                   Meta.VirtualMachine.PropertyPath.Runtime.Host);
               resourceSpec.SelectSet.Append(storageSystemSpec);
               resultSpec = resourceSpec;
            }
            else if (mo is Datacenter)
            {
               propertyPath = Meta.Datacenter.PropertyPath.Datastore;
            }
            else if (mo is Folder)
            {
               // For folders, recurse into the child entities and collect their datastores
               TraversalSpec folderSpec =
                   TraversalSpec.NewInstance();
               // The folder spec walks child entities and appends a selection spec carrying its
               // own name, subfolders, so nested folders are walked to any depth; at each
               // datacenter it reaches, it takes the datastores and their parents.
               SelectionSpec subfolderSpec = SelectionSpec.NewInstance();
               TraversalSpec dcDatastoreSpec =
                   TraversalSpec.NewInstance();

               folderSpec =
                   PropertyCollectorOps.ToTraversalSpec(
                   Meta.Folder.PropertyPath.ChildEntity);
               folderSpec.Name = "subfolders";

               subfolderSpec.Name = folderSpec.Name;
               folderSpec.SelectSet.Append(subfolderSpec);
               dcDatastoreSpec = PropertyCollectorOps.ToTraversalSpec(Meta.Datacenter.PropertyPath.Datastore);
               dcDatastoreSpec.SelectSet.Append(
                   PropertyCollectorOps.ToTraversalSpec(Meta.Datastore.PropertyPath.Parent));

               folderSpec.SelectSet.Append(dcDatastoreSpec);
               SelectionSpecArray folderSpecs =
                   new SelectionSpecArray();
               folderSpecs.Append(folderSpec);
               return folderSpecs;
            }
            else if (mo is VirtualApp)
            {
               propertyPath = Meta.VirtualApp.PropertyPath.Datastore;
            }
            else if (mo is ResourcePool)
            {
               // Resource pools use the base specs unchanged.
               return base.TraversalSpecs;
            }
            else if (mo is ClusterComputeResource)
            {
               propertyPath = Meta.ClusterComputeResource.PropertyPath.Datastore;
            }
            else if (mo is StoragePod)
            {
               propertyPath = Meta.StoragePod.PropertyPath.ChildEntity;
            }
            else
            {
               // Any other container type is unsupported; the debug assert flags it and the base
               // specs are used.
               this.VpxDebug.Assert(false,
                   "Tried to create a datastore list for an unsupported container type.");
               return base.TraversalSpecs;
            }

            TraversalSpec datastoreSpec =
                PropertyCollectorOps.ToTraversalSpec(propertyPath);

            if (mo is VirtualMachine ||
                mo is VirtualApp ||
                mo is Datacenter)
            {
               datastoreSpec.SelectSet.Append(
                   PropertyCollectorOps.ToTraversalSpec(
                   Meta.Datastore.PropertyPath.Parent));
            }
            SelectionSpecArray selSpecArray =
                new SelectionSpecArray();
            selSpecArray.Append(datastoreSpec);

            // Only hosts and VMs add the storage-system path, so other containers get no host-wide
            // volume or device info from these specs.
            if (resultSpec != null)
            {
               selSpecArray.Append(resultSpec);
            }
            return selSpecArray;
         }
      }

      /// <summary>
      /// Lists the datastore, host storage-system and, outside single-host mode, storage pod
      /// properties to fetch. The pod properties let pod rows show status, alarm actions, capacity
      /// and name, and Parent feeds the pod-membership check in UpdateItem.
      /// </summary>
      protected override PropertySpecArray PropertySpecs
      {
         get
         {
            PropertySpecArray result =
                PropertyCollectorOps.ToPropSpecs(new PropertyPath[] {
                    Meta.Datastore.PropertyPath.Summary_,
                    Meta.Datastore.PropertyPath.Info_,
                    Meta.Datastore.PropertyPath.Host,
                    Meta.Datastore.PropertyPath.OverallStatus,
                    Meta.Host.StorageSystem.PropertyPath.FileSystemVolumeInfo,
                    Meta.Host.StorageSystem.PropertyPath.StorageDeviceInfo });

            // Alarm actions, capability, IORM configuration and pod data are requested only when
            // VimContext exists and the inventory is not a single host; OnFirstVimContext hides
            // the matching columns in single-host mode.
            if (VimContext != null && !VimContext.Service.Inventory.IsSingleHost)
            {
               result.Append(PropertyCollectorOps.ToPropertySpec(
                   Meta.Datastore.PropertyPath.AlarmActionsEnabled));
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.Datastore.PropertyPath.Capability_));
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.Datastore.PropertyPath.IormConfiguration));

               //These are the additional properties required 
               //for display info of datastore inside storagePods 
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.Datastore.PropertyPath.Parent));
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.StoragePod.PropertyPath.Summary_));
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.StoragePod.PropertyPath.AlarmActionsEnabled));
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.StoragePod.PropertyPath.OverallStatus));
               result.Append(PropertyCollectorOps.ToPropertySpec(Meta.StoragePod.PropertyPath.Name));
            }

            return result;

         }

      }
      /// <summary>
      /// In single-host mode the alarm actions, congestion threshold and Storage I/O Control
      /// columns are hidden and cannot be shown again, matching the properties PropertySpecs leaves
      /// out there.
      /// </summary>
      public override void OnFirstVimContext()
      {
         if (mVimContext.Service.Inventory.IsSingleHost)
         {
            this.SetCanShowHide(ALARM_ACTIONS_COLUMN_INDEX, false);
            this.SetCanShowHide(CONGESTION_THRESHOLD_COLUMN_INDEX, false);
            this.SetCanShowHide(STORAGE_IO_CONTROL_COLUMN_INDEX, false);
            this.HideColumn(ALARM_ACTIONS_COLUMN_INDEX, true);
            this.HideColumn(CONGESTION_THRESHOLD_COLUMN_INDEX, true);
            this.HideColumn(STORAGE_IO_CONTROL_COLUMN_INDEX, true);
         }
         base.OnFirstVimContext();
      }

      /// <summary>
      /// With a non-empty FilterDatastores list only those datastores are watched; otherwise the
      /// base object set is used.
      /// </summary>
      protected override ObjectSpecArray ObjectSpecs
      {
         get
         {
            if ((mFilterDatastores != null) && (mFilterDatastores.Count > 0))
            {
               return BuildObjectSpecs();
            }
            else
            {
               return base.ObjectSpecs;
            }
         }
      }

      /// <summary>
      /// Becoming visible may mark the data as needing a refresh before the base handler runs.
      /// </summary>
      protected override void OnVisibleChanged(EventArgs e)
      {
         if (this.Visible)
         {
            this.SetDataRefreshNeeded();
         }
         base.OnVisibleChanged(e);
      }

      /// <summary>
      /// An already set refresh flag is left alone. Otherwise the flag becomes true only when the
      /// application's active property view sits inside a PropViewBase whose VimContext is
      /// equivalent to this list's; in every other case it stays false.
      /// </summary>
      private void SetDataRefreshNeeded()
      {
         if (base.m_dataRefreshNeeded == true)
            return;

         if (Globals.TheApp != null)
         {
            ViewEx view = Globals.TheApp.GetActivePropView() as ViewEx;
            if (view != null && view.Parent != null && view.Parent is PropViewBase)
            {
               PropViewBase parentView = (PropViewBase)view.Parent;
               m_dataRefreshNeeded = Helper.AreEquivalent(VimContext, parentView.VimContext);
            }
         }
      }

      /// <summary>
      /// One object spec per filtered datastore, not skipped, each using the base class
      /// TraversalSpecs rather than this class's container-based override.
      /// </summary>
      private ObjectSpecArray BuildObjectSpecs()
      {
         ObjectSpecArray specs = new ObjectSpecArray();
         foreach (Datastore datastore in mFilterDatastores)
         {
            ObjectSpec objSpec = ObjectSpec.NewInstance();
            objSpec.Obj = datastore;
            objSpec.Skip = false;
            objSpec.SelectSet = base.TraversalSpecs;
            specs.Append(objSpec);
         }

         return specs;
      }

      /// <summary>
      /// Enters loading mode before the base adds items, unless already loading. Folders,
      /// datacenters and vApps load only if they contain a datastore; a cluster starts loading and
      /// asks the server for its datastore count; every other container starts loading and relies
      /// on a node listener to leave it. Any exception turns loading off and is swallowed.
      /// </summary>
      public override void AddItems()
      {
         try
         {
            if (!this.Loading)
            {
               if (ManagedObject is Folder || ManagedObject is Datacenter || ManagedObject is VirtualApp)
               {
                  // Counts datastores contained under the entity; with a count of 0 loading stays
                  // off and the empty list shows at once.
                  int childDatastoreCount = VmomiSupport.Inventory.Utils.ChildCountOfType<Datastore>((ManagedEntity)ManagedObject, VmomiSupport.Inventory.ContainmentType.Contains);
                  this.Loading = childDatastoreCount > 0;
               }
               else if (ManagedObject is ClusterComputeResource)
               {
                  // Stay in loading mode until the datastore count of the cluster is known.
                  this.Loading = true;

                  ClusterComputeResource clusterObject = (ClusterComputeResource)this.ManagedObject;
                  ObjectSpec objSpec = ObjectSpec.NewInstance();
                  objSpec.Obj = clusterObject;

                  PropertySpec typeSpec = PropertySpec.NewInstance();
                  // Requests the Length path of the cluster's datastore property, which
                  // OnClusterDatastoreCountRetrieved reads back as an int.
                  typeSpec.PathSet.Append(Meta.ClusterComputeResource.PropertyPath.Datastore.Length);
                  typeSpec.Type = typeof(ClusterComputeResource);

                  FilterSpec filterSpec = FilterSpec.NewInstance();
                  filterSpec.ObjectSet.Append(objSpec);
                  filterSpec.PropSet.Append(typeSpec);


                  FilterSpecArray filterSpecArray = new FilterSpecArray();
                  filterSpecArray.Append(filterSpec);

                  // The reply comes back asynchronously to OnClusterDatastoreCountRetrieved, while
                  // base.AddItems below runs without waiting for it.
                  clusterObject.Service.UpdatesManager.PropertyCollector.RetrieveContents(
                     filterSpecArray,
                     new MethodInvocationReturnHandler(this.OnClusterDatastoreCountRetrieved)
                     );
               }
               else
               {
                  this.Loading = true;
               }

            }

            base.AddItems();
         }
         catch
         {
            if (this.Loading)
            {
               this.Loading = false;
            }
         }
      }

      /// <summary>
      /// Handles the cluster datastore count reply: an error is logged and leaves loading mode on,
      /// a missing result is ignored, a count of 0 turns loading off, and a positive count leaves
      /// it unchanged.
      /// </summary>
      private void OnClusterDatastoreCountRetrieved(MethodInvocation mi)
      {
         if (mi.Error != null)
         {
            this.VpxDebug.Log.Trace(mi.Error);
            return;
         }

         ObjectContentArray oca = mi.ReturnValue as ObjectContentArray;

         if (oca == null)
            return;

         foreach (ObjectContent oc in oca)
         {
            foreach (DynamicProperty dp in oc.PropSet)
            {
               if (dp.Name == Meta.ClusterComputeResource.PropertyPath.Datastore.Length)
               {
                  int datastoreCount = (int)dp.Val;
                  if (this.Loading && datastoreCount == 0)
                     this.Loading = false;
               }
            }
         }
      }

      /// <summary>
      /// Applies one property change to a row. Storage pod rows go to UpdateStoragePodItem. For
      /// datastore rows the cached record is created on first use, then the change is dispatched on
      /// the type of its value, or on its name for alarm actions and Parent. Only handled changes
      /// reach base.UpdateItem; unknown ones return early.
      /// </summary>
      protected override void UpdateItem(ListViewItem item, Change change)
      {
         // the tag may not be a data store if the container is a host
         object tag = this.GetItemTag(item);
         if (tag is StoragePod)
         {
            UpdateStoragePodItem(item, change);
            base.UpdateItem(item, change);
            return;
         }

         // Initialize the dsInfo to current cached info, if available
         DatastoreItemInfo info = (DatastoreItemInfo)mHashDatastoreInfo[tag];
         // First change for this datastore: the record is created and stored even when the change
         // value turns out null, so GetDatastoreItemInfo finds it afterwards.
         if (info == null)
         {
            info = new DatastoreItemInfo();
            Datastore ds = (Datastore)tag;
            info.datastore = ds;
            mHashDatastoreInfo[tag] = info;
         }

         // Buggers - Dot Net changes don't show nulls, just missing values
         if (change.Val == null)
            return;

         if (change.Val is Datastore.Info)
         {
            Datastore.Info dsInfo = (Datastore.Info)change.Val;
            UpdateItemInfoUsingData(item, info, dsInfo);
         }
         else if (change.Val is Datastore.Summary)
         {
            Datastore.Summary summary = (Datastore.Summary)change.Val;
            UpdateItemInfoUsingData(item, info, summary);
         }
         else if (change.Val is Datastore.HostMountArray)
         {
            // In host context only the mount whose key is the viewed host is kept, giving the row
            // that host's access mode, accessibility and mount state; in other contexts the cached
            // mountInfo stays as it was.
            Datastore.HostMountArray hostMounts = (Datastore.HostMountArray)change.Val;
            // Host context - Fill information for the current host
            foreach (Datastore.HostMount hostMount in hostMounts)
            {
               HostSystem host = hostMount.Key;
               if (ManagedObject == host)
               {
                  info.mountInfo = hostMount.MountInfo;
                  info.host = host;
               }
            }

            // StoragePod context - there might be missing hosts in which case
            // the host connection status will be updated accordingly.
            if (ManagedObject != null && ManagedObject is StoragePod)
            {
               // Example: 4 pod hosts and this datastore mounted on 3 gives missingHosts 1; with
               // either count 0 it stays -1, which UpdateHostConnectionStatus treats the same as
               // no missing hosts.
               int missingHosts = -1;

               if (hostMounts.Count > 0 && mStoragePodHosts.Count > 0)
               {
                  missingHosts = mStoragePodHosts.Count - hostMounts.Count;
               }
               info.hostConnectionState = Helper.GetDsHostConnectionsStatus(missingHosts);

               UpdateHostConnectionStatus(item, info, missingHosts);
            }

            // Redraws name, style and capacity from the cached summary now that mount info may
            // have changed; does nothing if no summary has arrived yet.
            UpdateItemInfoUsingData(item, info, info.summary);
         }
         else if (change.Val is StorageDeviceInfo)
         {
            // Host-wide storage data affects every row, not only this one, so all display names
            // and drive types are recomputed.
            mStorageDeviceInfo = (StorageDeviceInfo)change.Val;
            UpdateDisplayNames();
            UpdateDriveTypes();
         }
         else if (change.Val is FileSystemVolumeInfo)
         {
            mVolumeInfo = (FileSystemVolumeInfo)change.Val;
            UpdateDisplayNames();
            UpdateDriveTypes();
            UpdateHardwareAccelerationValues();
         }
         else if (change.Val is ManagedEntity.Status)
         {
            UpdateStatusSubitem(item, STATUS_COLUMN_INDEX, (ManagedEntity.Status)change.Val);
         }
         else if (change.Name == Meta.Datastore.PropertyPath.AlarmActionsEnabled)
         {
            this.UpdateTextSubitem(item, ALARM_ACTIONS_COLUMN_INDEX, Helper.GetAlarmActionsColumnText((bool)change.Val));
         }
         else if (change.Val is StorageResourceManager.IORMConfigInfo)
         {
            StorageResourceManager.IORMConfigInfo iormConfigInfo = (StorageResourceManager.IORMConfigInfo)change.Val;
            info.iormConfigInfo = iormConfigInfo;
            this.UpdateIormConfigInfo(item);
         }
         else if (change.Val is Datastore.Capability)
         {
            Datastore.Capability dsCap = (Datastore.Capability)change.Val;
            // Capability and IORM configuration arrive as separate changes; each is cached and the
            // Storage I/O Control cells redrawn, and the two-choice cell appears only once both
            // say IORM is available.
            info.storageIormSupported = dsCap.StorageIORMSupported;
            this.UpdateIormConfigInfo(item);
         }
         else if (change.Name == (PropertyPath)Meta.Datastore.PropertyPath.Parent)
         {
            // A change in pod membership moves the row in or out of the list in views that hide
            // pod members; while AddItem is creating the row the new state is only recorded.
            bool inStoragePod = (change.Val is StoragePod);
            if (inStoragePod != info.isInStoragePod)
            {
               if (!mCreatingItem)
               {
                  if (this.ShouldHideDatastoresInPODs)
                  {
                     if (inStoragePod)
                     {
                        this.Items.Remove(item);
                     }
                     else
                     {
                        this.Items.Add(item);
                     }
                  }
               }
            }
            info.isInStoragePod = inStoragePod;
         }
         else /* we only update things if we know how*/
         {
            return;
         }
         base.UpdateItem(item, change);
      }

      /// <summary>
      /// Pod rows show status, alarm actions, capacity, free space and name from pod properties;
      /// capacity of 0 shows blank while free space is always formatted. Whatever the change, the
      /// Storage I/O Control cell ends up set to N/A.
      /// </summary>
      private void UpdateStoragePodItem(ListViewItem item, Change change)
      {
         if (change.Val is ManagedEntity.Status)
         {
            UpdateStatusSubitem(item, STATUS_COLUMN_INDEX, (ManagedEntity.Status)change.Val);
         }
         else if (change.Name == Meta.StoragePod.PropertyPath.AlarmActionsEnabled)
         {
            this.UpdateTextSubitem(item, ALARM_ACTIONS_COLUMN_INDEX, Helper.GetAlarmActionsColumnText((bool)change.Val));
         }
         else if (change.Name == (PropertyPath)Meta.StoragePod.PropertyPath.Summary_)
         {
            StoragePod.Summary spSummary = (StoragePod.Summary)change.Val;
            string capacity = (spSummary.Capacity > 0) ?
                Format.Storage((float)spSummary.Capacity, 2, null, null, "B", 1024) :
                "";
            this.UpdateTextSubitem(item, CAPACITY_COLUMN_INDEX, capacity);
            string freeSpace = Format.Storage((float)spSummary.FreeSpace, 2, null, null, "B", 1024);
            this.UpdateTextSubitem(item, FREE_SPACE_COLUMN_INDEX, freeSpace);
         }
         else if (change.Name == Meta.StoragePod.PropertyPath.Name)
         {
            // The unescaped pod name goes into both the drawn text object and the subitem's Text,
            // and the pod image replaces the datastore image.
            TextObject nameText = (TextObject)GetObject(item.SubItems[NAME_COLUMN_INDEX]);
            nameText.TextList[0] = Helper.UnescapeSpecialCharacters((string)change.Val);
            item.SubItems[NAME_COLUMN_INDEX].Text = nameText.TextList[0];

            nameText.ImageIndex = DATASTORE_POD_IMAGE;
            nameText.Invalidate();
         }

         //always displaying N/A for these persistent columns
         this.UpdateTextSubitem(item, STORAGE_IO_CONTROL_COLUMN_INDEX, VpxClientCommonStrings.vpxClient_DatastoreList_NA);
      }

      /// <summary>
      /// Recomputes the drive type cell of every row after host storage data changes.
      /// </summary>
      private void UpdateDriveTypes()
      {
         foreach (ListViewItem item in this.Items)
         {
            UpdateDriveType(item);
         }
      }

      /// <summary>
      /// Drive type is SSD or non-SSD only for a VMFS datastore whose VmfsVolume reports the Ssd
      /// flag; missing info, other datastore kinds, another volume type or a null flag all give the
      /// unknown-backing text. Rows tagged with anything but a datastore or pod are skipped.
      /// </summary>
      private void UpdateDriveType(ListViewItem item)
      {
         if (!(this.GetItemTag(item) is Datastore) &&
            !(this.GetItemTag(item) is StoragePod))
         {
            return;
         }

         string drvType = VpxClientCommonStrings.DatastoreList_UnknownDatastoreBacking;

         DatastoreItemInfo listItemInfo = this.GetDatastoreItemInfo(item);
         if (listItemInfo == null ||
            !(listItemInfo.info is VmfsDatastoreInfo))
         {
            drvType = VpxClientCommonStrings.DatastoreList_UnknownDatastoreBacking;
         }
         else
         {
            FileSystemVolume vmfsFS = ((VmfsDatastoreInfo)listItemInfo.info).Vmfs;
            if (vmfsFS is VmfsVolume)
            {
               VmfsVolume volume = (VmfsVolume)vmfsFS;
               if (volume.Ssd == null)
               {
                  drvType = VpxClientCommonStrings.DatastoreList_UnknownDatastoreBacking;
               }
               else
               {
                  drvType = (volume.Ssd.Value) ?
                      VpxClientCommonStrings.DatastoreList_SSDBackedDatastore :
                      VpxClientCommonStrings.DatastoreList_NonSSDBackedDatastore;
               }
            }
            else
            {
               drvType = VpxClientCommonStrings.DatastoreList_UnknownDatastoreBacking;
            }
         }
         TextObject drvTypeText = UpdateTextSubitem(item, DRIVE_TYPE_COLUMN_INDEX, drvType);
         drvTypeText.Invalidate();
      }

      /// <summary>
      /// Matches each mount in the host volume info to a row by mount path and, on a match, stores
      /// that mount and redraws the row from its summary. Expects mVolumeInfo to be set, as
      /// OnUpdate does just before calling it.
      /// </summary>
      private void UpdateItemsUsingFileSystemData()
      {
         FileSystemMountInfoArray mountInfoArray = mVolumeInfo.MountInfo;
         if (mountInfoArray != null)
         {
            foreach (FileSystemMountInfo mountInfoItem in mountInfoArray)
            {
               ListViewItem matchingItem = null;
               DatastoreItemInfo dsItemInfo = null;
               if (FindDatastoreItemInfoForPath(mountInfoItem.MountInfo.Path, out matchingItem, out dsItemInfo))
               {
                  dsItemInfo.mountInfo = mountInfoItem.MountInfo;
                  UpdateItemInfoUsingData(matchingItem, dsItemInfo, dsItemInfo.summary);
               }
            }
         }
      }

      /// <summary>
      /// Linear search for the first row whose cached mount path equals path exactly; rows without
      /// cached info or a mount path are skipped, and a null path finds nothing.
      /// </summary>
      private bool FindDatastoreItemInfoForPath(string path,
          out ListViewItem listViewItem,
          out DatastoreItemInfo dsItemInfo)
      {
         listViewItem = null;
         dsItemInfo = null;
         bool result = false;
         if (path != null)
         {
            foreach (ListViewItem item in Items)
            {
               DatastoreItemInfo info = GetDatastoreItemInfo(item);
               if (info != null &&
                   info.mountInfo != null && info.mountInfo.Path != null &&
                   path == info.mountInfo.Path)
               {
                  listViewItem = item;
                  dsItemInfo = info;
                  result = true;
                  break;
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Calls the base single-change update directly, bypassing this class's dispatch.
      /// </summary>
      private void BaseUpdateItem(ListViewItem item, Change change)
      {
         base.UpdateItem(item, change);
      }

      /// <summary>
      /// Applies a batch through the base and then raises DatastorePropertyChanged when the batch
      /// had changes; exceptions from handlers are logged, not rethrown.
      /// </summary>
      protected override void UpdateItem(ListViewItem item, ChangeArray changeSet)
      {
         base.UpdateItem(item, changeSet);

         try
         {
            if (changeSet.Count > 0)
               if (DatastorePropertyChanged != null)
                  DatastorePropertyChanged(item, this);
         }
         catch (Exception ex)
         {
            this.Log.Trace(ex, "listerror");
         }
      }

      /// <summary>
      /// used when some event that may cause all lun display names to become stale happens.
      /// Does a simple loop over the list and updates the display name for VMFS datastores.
      /// </summary>
      public void UpdateDisplayNames()
      {
         // Rows whose cached info is not VMFS keep their device text; NAS and local device names
         // come only from UpdateItemInfoUsingData.
         foreach (ListViewItem item in Items)
         {
            DatastoreItemInfo info = GetDatastoreItemInfo(item);
            if (info != null && info.info is VmfsDatastoreInfo)
            {
               FileSystemVolume fsv = ((VmfsDatastoreInfo)info.info).Vmfs;

               string displayname = GetDisplayName(fsv, item);

               TextObject devicenameText = GetObject(item.SubItems[DEVICE_COLUMN_INDEX])
                   as TextObject;

               // The new name goes into both the text object and the subitem's Text so the two
               // stay the same.
               devicenameText.TextList[0] = displayname;
               item.SubItems[DEVICE_COLUMN_INDEX].Text = devicenameText.TextList[0];

               devicenameText.Invalidate();
            }
         }
      }




      /// <summary>
      /// Builds device:partition from the first extent of a VMFS volume. When host volume info
      /// exists, the volume is looked up there by UUID and that volume's extents are used. The
      /// disk's canonical name is replaced by the matching SCSI LUN display name when that is not
      /// empty. Example: first extent on diskA, partition 1, LUN display name Local Disk gives
      /// Local Disk:1; no extents or no volume gives an empty string.
      /// </summary>
      private string GetDisplayName(FileSystemVolume fsv, ListViewItem item)
      {

         if (fsv == null)
            return String.Empty;

         string deviceName = String.Empty;

         VmfsVolume vmfs = (mVolumeInfo != null) ?
             Helper.FindVmfsVolume(((VmfsVolume)fsv).Uuid, mVolumeInfo) :
             (VmfsVolume)fsv;
         //handle slightly broken arrays that have an empty DiskPartition array measuriing 1.
         if (vmfs != null && vmfs.Extent != null && vmfs.Extent.Count > 0)
         {
            ScsiDisk.Partition diskPartition = vmfs.Extent[0];
            deviceName = diskPartition.DiskName;
            if (mStorageDeviceInfo != null && mStorageDeviceInfo.ScsiLun != null)
            {
               foreach (ScsiLun scsiLun in mStorageDeviceInfo.ScsiLun)
               {
                  if (scsiLun.CanonicalName == diskPartition.DiskName)
                  {
                     if (String.IsNullOrEmpty(scsiLun.DisplayName))
                     {
                        break;
                     }
                     deviceName = scsiLun.DisplayName;
                     break;
                  }
               }
            }
            deviceName = String.Format("{0}:{1}", deviceName, diskPartition.Partition_);
         }
         return deviceName;
      }

      /// <summary>
      /// Redraws device, file system, last-updated and Storage I/O Control cells from
      /// Datastore.Info. VMFS shows the first extent as device and vmfs plus the major version; NAS
      /// shows host:path with the NAS type, falling back to nfs when the volume is missing; local
      /// shows the URL. The new info and volume are cached after drawing.
      /// </summary>
      private void UpdateItemInfoUsingData(ListViewItem item, DatastoreItemInfo info, Datastore.Info dsInfo)
      {
         if (info == null || dsInfo == null)
         {
            return;
         }

         string uuid = "";
         string deviceName = "";

         string filesystem = "";

         FileSystemVolume fsv = null;

         if (dsInfo is VmfsDatastoreInfo)
         {
            fsv = ((VmfsDatastoreInfo)dsInfo).Vmfs;

            if (fsv != null)
            {
               // A VMFS volume with no extents is reported by the debug assert and the row is left
               // as it was.
               int extentCount = ((VmfsVolume)fsv).Extent.Count;
               this.VpxDebug.Assert(extentCount != 0, VpxClientCommonStrings.Vmfs_Extent_Error);
               if (extentCount == 0)
               {
                  return;
               }
               // get the display name of the device
               deviceName = GetDisplayName(fsv, item);
               filesystem = FILESYSTEM_VMFS + ((VmfsVolume)fsv).MajorVersion;
            }
         }
         else if (dsInfo is NasDatastoreInfo)
         {
            NasVolume nasStore = ((NasDatastoreInfo)dsInfo).Nas;

            filesystem = FILESYSTEM_NFS;

            if (nasStore != null)
            {
               deviceName = nasStore.RemoteHost + ':' + nasStore.RemotePath;
               filesystem = nasStore.Type;
            }
            fsv = nasStore;
         }
         else if (dsInfo is LocalDatastoreInfo)
         {
            deviceName = dsInfo.Url;
         }


         TextObject device = UpdateTextSubitem(item, DEVICE_COLUMN_INDEX, deviceName);
         device.Invalidate();

         // When mount info says mounted, or has no Mounted value, the file system text is written
         // even if empty; otherwise empty text becomes N/A. Example: a local datastore (empty
         // text) with no mount info shows N/A, while a VMFS 6 volume shows VMFS6 either way.
         if (info.mountInfo != null && info.mountInfo.Mounted.GetValueOrDefault(true))
         {
            if (!String.IsNullOrEmpty(filesystem))
               filesystem = filesystem.ToUpper();
            device = UpdateTextSubitem(item, FILE_SYSTEM_COLUMN_INDEX, filesystem);
         }
         else
         {
            if (!String.IsNullOrEmpty(filesystem))
            {
               filesystem = filesystem.ToUpper();
               device = UpdateTextSubitem(item, FILE_SYSTEM_COLUMN_INDEX, filesystem);
            }
            else
            {
               device = UpdateTextSubitem(item, FILE_SYSTEM_COLUMN_INDEX, VpxClientCommonStrings.vpxClient_DatastoreList_NA);
            }
         }
         device.Invalidate();

         // Last updated shows the info timestamp, or N/A when it has none.
         device = UpdateTextSubitem(item, LAST_UPDATED_COLUMN_INDEX, GetTimeStampAsString(dsInfo));
         device.Invalidate();

         // Grab the StorageIOControl value
         UpdateIormConfigInfo(item);

         if (info.info != dsInfo)
         {
            info.info = dsInfo;
            info.fsv = fsv;
         }
      }

      /// <summary>
      /// Redraws name, style, image, capacity, free space and Storage I/O Control cells from a
      /// summary. The name gets a read-only suffix for read-only mounts. Accessibility and mount
      /// state from mount info count only when the viewed object is a host and Accessible has a
      /// value; otherwise both default to true.
      /// </summary>
      private void UpdateItemInfoUsingData(ListViewItem item, DatastoreItemInfo info, Datastore.Summary summary)
      {
         if (info == null || summary == null)
         {
            return;
         }

         TextObject atext = GetObject(item.SubItems[0]) as TextObject;
         atext.TextList[0] = Helper.UnescapeSpecialCharacters(summary.Name);

         bool accessible = true;
         bool mounted = true;

         if (info.mountInfo != null)
         {
            if (info.mountInfo.AccessMode_ == TypeOps.ServerGivenEnumName(MountInfo.AccessMode.readOnly))
            {
               atext.TextList[0] += " " + VpxClientCommonStrings.Datastore_Readonly;
            }

            if ((ManagedObject is HostSystem) &&
                info.mountInfo.Accessible.HasValue)
            {
               accessible = info.mountInfo.Accessible.Value;
               mounted = info.mountInfo.Mounted.GetValueOrDefault(true);
            }
         }

         item.SubItems[NAME_COLUMN_INDEX].Text = atext.TextList[0];

         // Active only when the summary is accessible and, in host context, the mount is
         // accessible and mounted. Otherwise the row turns gray italic with the Disabled style,
         // and the name gets the inactive text, the unmounted postfix, or both; an accessible but
         // unmounted datastore gets only the postfix.
         if (summary.Accessible == true && accessible != false && mounted != false)
         {
            item.ForeColor = this.ForeColor;
            item.Font = this.Font;
            ((ItemInfo)item.Tag).Style = ItemStyle.Normal;
         }
         else
         {
            if (summary.Accessible == false || accessible == false)
            {
               atext.TextList[0] = String.Format(
                   VpxClientCommonStrings.vpxClient_DatastoreList_Inactive,
                   atext.TextList[0]);
            }
            if (mounted == false)
            {
               atext.TextList[0] = String.Format(
                  VpxClientCommonStrings.DatastoreList_UnmountedPostfix, atext.TextList[0]);
            }
            item.ForeColor = SystemColors.GrayText;
            item.Font = mItalicFont;
            ((ItemInfo)item.Tag).Style = ItemStyle.Normal | ItemStyle.Disabled;
         }

         if (summary.MaintenanceMode == DS_MAINTENANCE_MODE)
         {
            atext.ImageIndex = DATASTORE_MAINTENANCE_MODE_IMAGE;
         }
         else
         {
            atext.ImageIndex = DATASTORE_NORMAL_IMAGE;
         }
         atext.Invalidate();

         // The tooltip timestamp comes from the cached info, which may come from an earlier Info
         // change, or be missing and show N/A.
         string strTimestamp = GetTimeStampAsString(info.info);
         string strTimeUnavailable = VpxClientCommonStrings.vpxClient_DatastoreList_LastUpdate;

         // Unmounted datastores show N/A for capacity, free space and file system; mounted ones
         // show sizes formatted by Format.Storage with 1024 and B, capacity blank when 0.
         if (mounted)
         {
            string capacity = (summary.Capacity > 0) ?
                Format.Storage((float)summary.Capacity, 2, null, null, "B", 1024) :
                "";

            atext = UpdateTextSubitem(item, CAPACITY_COLUMN_INDEX, capacity);
            atext.CustomToolTipText = string.Format(strTimeUnavailable, strTimestamp);
            atext.Invalidate();

            string freeSpace = Format.Storage((float)summary.FreeSpace, 2, null, null, "B", 1024);

            atext = UpdateTextSubitem(item, FREE_SPACE_COLUMN_INDEX, freeSpace);
            atext.CustomToolTipText = string.Format(strTimeUnavailable, strTimestamp);
            atext.Invalidate();

            // For a local datastore the file system cell takes the summary type as it is, without
            // upper-casing.
            if (summary.Type == "local")
            {
               atext = UpdateTextSubitem(item, FILE_SYSTEM_COLUMN_INDEX, summary.Type);
               atext.Invalidate();
            }
         }
         else
         {
            atext = UpdateTextSubitem(item, CAPACITY_COLUMN_INDEX, VpxClientCommonStrings.vpxClient_DatastoreList_NA);
            atext.CustomToolTipText = string.Format(strTimeUnavailable, strTimestamp);
            atext.Invalidate();

            atext = UpdateTextSubitem(item, FREE_SPACE_COLUMN_INDEX, VpxClientCommonStrings.vpxClient_DatastoreList_NA);
            atext.CustomToolTipText = string.Format(strTimeUnavailable, strTimestamp);
            atext.Invalidate();

            atext = UpdateTextSubitem(item, FILE_SYSTEM_COLUMN_INDEX, VpxClientCommonStrings.vpxClient_DatastoreList_NA);
            atext.Invalidate();
         }

         // Update datastore iorm config info
         this.UpdateIormConfigInfo(item);

         // Caches the summary and takes the datastore reference from it.
         if (info.summary != summary)
         {
            info.summary = summary;
            info.datastore = summary.Datastore;
         }
      }

      /// <summary>
      /// Chooses the name image from the tag: SVA entities get the SVA image, everything else the
      /// normal image.
      /// </summary>
      protected override void DoCustomDisplayItemBasedOnTags(
         ListViewItem item
         )
      {
         ManagedEntity entity = this.GetItemTag(item) as ManagedEntity;
         bool isSvaEntity = EntityHelper.IsSvaEntity(entity);
         TextObject atext = GetObject(item.SubItems[0]) as TextObject;
         if (isSvaEntity)
         {
            atext.ImageIndex = DATASTORE_SVA_IMAGE;
         }
         else
         {
            atext.ImageIndex = DATASTORE_NORMAL_IMAGE;
         }
         atext.Invalidate();
      }

      /// <summary>
      /// Uses the timestamp's default string form; null info or a missing timestamp gives N/A.
      /// </summary>
      private string GetTimeStampAsString(Datastore.Info dsInfo)
      {
         if (dsInfo == null || !dsInfo.Timestamp.HasValue)
         {
            return VpxClientCommonStrings.vpxClient_DatastoreList_NA;
         }

         return dsInfo.Timestamp.ToString();
      }

      /// <summary>
      /// Writes the host connection text into a link cell; missingHosts of 0 or less selects image
      /// 2 and more selects image 1. The link carries the datastore, which OnLinkLabelClicked
      /// navigates to.
      /// </summary>
      private void UpdateHostConnectionStatus(ListViewItem item, DatastoreItemInfo info, int missingHosts)
      {
         TextObject hostsState = UpdateTextSubitem(item, HOST_CONNECTION_STATUS_INDEX, info.hostConnectionState);
         if (missingHosts <= 0)
         {
            hostsState.ImageIndex = 2;
         }
         else
         {
            hostsState.ImageIndex = 1;
         }
         hostsState.LinkLabelText = hostsState.LinkLabelTextEx = info.hostConnectionState;
         hostsState.LinkLabelClicked += this.OnLinkLabelClicked;
         hostsState.LinkData = info.datastore;
         hostsState.Invalidate();
      }

      /// <summary>
      /// Redraws the congestion threshold and Storage I/O Control cells from the cached capability
      /// and IORM configuration. When IORM is supported, configured and the datastore mounted, the
      /// cell offers both choices with the current one selected; otherwise it shows one line, the
      /// not-supported text or, for an unmounted datastore, the current enabled or disabled text.
      /// The congestion cell shows the threshold or N/A.
      /// </summary>
      private void UpdateIormConfigInfo(ListViewItem item)
      {
         DatastoreItemInfo info = GetDatastoreItemInfo(item);

         if (info == null)
         {
            return;
         }

         string stringControl = VpxClientCommonStrings.vpxClient_DatastoreList_NA;
         string iormSettings = VpxClientCommonStrings.Datastore_StorageIorm_NotSupported;

         StorageResourceManager.IORMConfigInfo iormConfigInfo = info.iormConfigInfo;

         if (info.storageIormSupported && iormConfigInfo != null)
         {
            stringControl = string.Format(VpxClientCommonStrings.Datastore_StorageIorm_CongestionThreshold,
                iormConfigInfo.CongestionThreshold.ToString());
            iormSettings = (iormConfigInfo.Enabled) ?
                VpxClientCommonStrings.Datastore_StorageIorm_Enabled : VpxClientCommonStrings.Datastore_StorageIorm_Disabled;
         }

         // An item with no mount info yet counts as mounted here, as in the summary path; a null
         // Mounted flag counts as mounted in both places.
         bool mounted = (info.mountInfo != null) ? info.mountInfo.Mounted.GetValueOrDefault(true) : true;

         int iormIndex;

         this.UpdateTextSubitem(item, CONGESTION_THRESHOLD_COLUMN_INDEX, stringControl);

         TextObject SIOCText = (TextObject)GetObject(item.SubItems[STORAGE_IO_CONTROL_COLUMN_INDEX]);
         if (info.storageIormSupported && iormConfigInfo != null && mounted != false)
         {
            // Example: an enabled configuration gives index 0 and a disabled one index 1, their
            // positions in mStorageIOControlCollection.
            iormIndex = mStorageIOControlCollection.IndexOf(iormSettings);

            SIOCText.TextList.Clear();
            foreach (string iormStatus in mStorageIOControlCollection)
            {
               SIOCText.TextList.Add(iormStatus);
            }
         }
         else
         {
            // The one-line list is rebuilt only when it lacks the text or the datastore is
            // unmounted; the selected line is then position 0.
            if (!SIOCText.TextList.Contains(iormSettings) || !mounted)
            {
               // only clear and add back if list does not already contains the value to be added
               SIOCText.TextList.Clear();
               SIOCText.TextList.Add(iormSettings);
            }

            iormIndex = 0;
         }

         this.VpxDebug.Assert(iormIndex >= 0 && iormIndex < SIOCText.TextList.Count, "DatastoreList::UpdateIormConfigInfo -- invalid index!");

         // The selection is written only when the index is within the list, so an index of -1
         // leaves the previous selection.
         if (iormIndex >= 0 && iormIndex < SIOCText.TextList.Count)
         {
            SIOCText.MultiLineIndex = iormIndex;
            item.SubItems[STORAGE_IO_CONTROL_COLUMN_INDEX].Text = SIOCText.TextList[iormIndex];
         }

         SIOCText.Invalidate();
      }

      /// <summary>
      /// Creates the thirteen cells in column order with their tags, the Storage I/O Control cell
      /// as a choice between the two IORM texts starting at position 0, then applies obj, which
      /// must be a Change or ChangeArray. Returns false after logging if anything throws.
      /// </summary>
      public override bool AddSubItems(ListViewItem item, object obj)
      {
         try
         {
            AddTextSubItem(item, COLUMN_NAME, NAME_COLUMN_INDEX, "");
            AddTextSubItem(item, "state", STATUS_COLUMN_INDEX, "");
            AddTextSubItem(item, "hostConnState", HOST_CONNECTION_STATUS_INDEX, "");
            AddTextSubItem(item, "device", DEVICE_COLUMN_INDEX, "");
            AddTextSubItem(item, "driveType", DRIVE_TYPE_COLUMN_INDEX, "");
            AddTextSubItem(item, "capacity", CAPACITY_COLUMN_INDEX, "");
            AddTextSubItem(item, "freeSpace", FREE_SPACE_COLUMN_INDEX, "");
            AddTextSubItem(item, "fileSystem", FILE_SYSTEM_COLUMN_INDEX, "");
            AddTextSubItem(item, "lastUpdated", LAST_UPDATED_COLUMN_INDEX, "");
            AddTextSubItem(item, Meta.Datastore.PropertyPath.AlarmActionsEnabled, ALARM_ACTIONS_COLUMN_INDEX, string.Empty);
            AddTextSubItem(item, mStorageIOControlCollection, 0, COLUMN_STORAGE_IO_CONTROL, STORAGE_IO_CONTROL_COLUMN_INDEX);
            AddTextSubItem(item, "configurationThreshold", CONGESTION_THRESHOLD_COLUMN_INDEX, "");
            AddTextSubItem(item, "hardwareAcceleration", HARDWARE_ACCELERATION_COLUMN_INDEX, "");


            this.VpxDebug.Assert(obj is ChangeArray || obj is Change,
                "obj should be Change or ChangeArray");
            if (obj is ChangeArray)
            {
               UpdateItem(item, (ChangeArray)obj);
            }
            else
            {
               UpdateItem(item, (Change)obj);
            }
            return true;
         }
         catch (Exception ex)
         {
            this.Log.Trace(ex, "listerror");
         }
         return false;
      }

      /// <summary>
      /// Adds a row for a datastore or storage pod; any other tag returns null. mCreatingItem stops
      /// Parent changes from moving the row while the base builds it. A datastore found to be a pod
      /// member is removed again in views that hide pod members, and only kept rows notify the
      /// parent DatastoreView and raise ItemAdded. The parent control must be a DatastoreView.
      /// </summary>
      public override ListViewItem AddItem(object tag, object obj)
      {

         ListViewItem listitem = null;

         mCreatingItem = true;
         if (tag is Datastore)
         {
            listitem = base.AddItem(tag, obj);
            // Drive type and hardware acceleration depend on host data that may have been stored
            // before this row existed, so they are computed for the new row now.
            UpdateDriveType(listitem);
            UpdateHardwareAccelerationColumn(listitem);
            DatastoreItemInfo info = GetDatastoreItemInfo(listitem);
            if (info != null && info.isInStoragePod && this.ShouldHideDatastoresInPODs)
            {
               this.Items.Remove(listitem);
            }
            else
            {
               ((DatastoreView)this.Parent).OnItemAdded();
               if (this.ItemAdded != null)
                  this.ItemAdded(this, listitem);
            }
         }
         else if (tag is StoragePod)
         {
            listitem = base.AddItem(tag, obj);
            ((DatastoreView)this.Parent).OnItemAdded();
            if (ItemAdded != null)
               ItemAdded(this, listitem);
         }
         mCreatingItem = false;
         return listitem;
      }

      /// <summary>
      /// Shows the hardware acceleration status of the host volume whose mount path matches the
      /// row's cached mount; rows without mount info or a match are left unchanged.
      /// </summary>
      private void UpdateHardwareAccelerationColumn(ListViewItem item)
      {
         DatastoreItemInfo info = this.GetDatastoreItemInfo(item);
         if (info != null && info.mountInfo != null)
         {
            FileSystemMountInfo volumeInfo = GetFileSystemMountInfoForPath(info.mountInfo.Path);
            if (volumeInfo != null)
            {
               string hwAccStatusString = VpxClientCommon.Util.Helper.GetHardwareAccelerationStatus(volumeInfo);
               TextObject hardwareAccText = GetObject(item.SubItems[HARDWARE_ACCELERATION_COLUMN_INDEX]) as TextObject;
               hardwareAccText.TextList[0] = hwAccStatusString;
               item.SubItems[HARDWARE_ACCELERATION_COLUMN_INDEX].Text = hardwareAccText.TextList[0];
               hardwareAccText.Invalidate();
            }
         }
      }

      private void UpdateHardwareAccelerationValues()
      {
         foreach (ListViewItem item in this.Items)
         {
            UpdateHardwareAccelerationColumn(item);
         }
      }

      /// <summary>
      /// Returns the first host mount whose path equals path exactly, or null when the path or host
      /// volume info is missing.
      /// </summary>
      private FileSystemMountInfo GetFileSystemMountInfoForPath(string path)
      {
         if ((path == null) || (mVolumeInfo == null) || (mVolumeInfo.MountInfo == null))
         {
            return null;
         }

         foreach (FileSystemMountInfo volume in mVolumeInfo.MountInfo)
         {
            if (volume.MountInfo != null && volume.MountInfo.Path != null && volume.MountInfo.Path.Equals(path))
            {
               return volume;
            }
         }
         return null;
      }

      /// <summary>
      /// Scans the whole batch before passing it on. Host storage device or volume info is stored,
      /// and volume info also refreshes row mounts by path; hosts in every mount array are gathered
      /// without duplicates for the pod missing-host count. If host storage data changed, display
      /// names, drive types and hardware acceleration are recomputed once for all rows, then the
      /// base handles the batch.
      /// </summary>
      protected override void OnUpdate(FilterUpdateArray fUpdates)
      {

         bool hostFSInfoChanged = false;
         // Cleared per batch, so the host set reflects only the mount arrays in this batch.
         mStoragePodHosts.Clear();
         foreach (FilterUpdate fUpdate in fUpdates)
         {
            ObjectUpdateArray objectSet = fUpdate.ObjectSet;
            foreach (ObjectUpdate objUpdate in objectSet)
            {
               ChangeArray changeSet = objUpdate.ChangeSet;
               foreach (Change change in changeSet)
               {
                  if (change.Val != null)
                  {
                     if (change.Val is StorageDeviceInfo)
                     {
                        mStorageDeviceInfo = (StorageDeviceInfo)change.Val;
                        hostFSInfoChanged = true;
                     }
                     else if (change.Val is FileSystemVolumeInfo)
                     {
                        mVolumeInfo = (FileSystemVolumeInfo)change.Val;
                        UpdateItemsUsingFileSystemData();
                        hostFSInfoChanged = true;
                     }
                     else if (change.Val is Datastore.HostMountArray)
                     {
                        Datastore.HostMountArray hostMounts = (Datastore.HostMountArray)change.Val;
                        foreach (Datastore.HostMount hostMount in hostMounts)
                        {
                           HostSystem host = hostMount.Key;
                           if (!mStoragePodHosts.Contains(host))
                           {
                              mStoragePodHosts.Append(host);
                           }
                        }
                     }
                  }
               }
            }
         }
         if (hostFSInfoChanged)
         {
            UpdateDisplayNames();
            UpdateDriveTypes();
            UpdateHardwareAccelerationValues();
         }
         base.OnUpdate(fUpdates);
      }

      /// <summary>
      /// Tells the parent DatastoreView before the base removes the row.
      /// </summary>
      protected override void RemoveItem(object tag)
      {
         ((DatastoreView)this.Parent).OnItemRemoved();
         base.RemoveItem(tag);
      }

      public void SuppressContextMenu(bool suppress)
      {
         mSuppressContextMenu = suppress;
      }

      /// <summary>
      /// Raises OnContextMenuActivated when a selection list exists and menus are not suppressed;
      /// the clicked item is not passed on and the disk partition argument is null.
      /// </summary>
      public override void DoContextMenu(ListViewItem item, Point pt)
      {
         ArrayList selection = GetSelection();
         if (selection != null &&
             !mSuppressContextMenu && OnContextMenuActivated != null)
         {
            OnContextMenuActivated(this, pt,
                null);
         }
      }

      /// <summary>
      /// Shows a new context menu filled with the default entries at pt.
      /// </summary>
      public override void DoDefaultContextMenu(Point pt)
      {
         ContextMenuStrip cm = new EvteTo.CustomControls.ContextMenuStripEx();
         AddDefaultContextMenu(cm);
         cm.Show(this, pt);
      }

      /// <summary>
      /// Renaming applies only to the name column: datastores need the datastore rename privilege
      /// and storage pods the folder rename privilege; anything else cannot be renamed.
      /// </summary>
      private bool CanRename(ListViewItem item, object tag)
      {
         bool value = false;

         if ((string)tag == COLUMN_NAME)
         {
            ManagedEntity entity = (ManagedEntity)((ItemInfo)item.Tag).Tag;

            if (entity is Datastore)
            {
               value = Helper.CheckPrivilegeOnEntity(entity, PrivilegeIds.Datastore.Rename);
            }
            else if (entity is StoragePod)
            {
               value = Helper.CheckPrivilegeOnEntity(entity, PrivilegeIds.Folder.Rename);
            }
         }

         return value;
      }

      /// <summary>
      /// Name edits depend on privileges, Storage I/O Control edits on CanEditStorageIOControl, and
      /// every other column refuses editing.
      /// </summary>
      public override bool OnBeginEdit(ListViewItem item, ListViewItem.ListViewSubItem subItem, object tag)
      {

         if ((string)tag == COLUMN_NAME)
         {
            return CanRename(item, tag);
         }
         else if ((string)tag == COLUMN_STORAGE_IO_CONTROL)
         {
            return mCanEditStorageIOControl;
         }

         return false;
      }

      /// <summary>
      /// Finishes an edit. EscapeEdit starts true and becomes false only when a rename task was
      /// started. Empty text shows a message. A name edit compares with the displayed name stripped
      /// of read-only and inactive markers and renames only when it differs; a Storage I/O Control
      /// edit reconfigures IORM only when the chosen text differs from the current selection.
      /// Errors show their message, and every path returns true.
      /// </summary>
      public override bool OnEndEdit(ListViewItem item, string text, object tag)
      {
         EscapeEdit = true;

         text = text.Trim();
         if (text == "")
         {
            DoDisplayMessage(VpxClientCommonStrings.vpxClient_NameMustBeSpecified);
         }
         else
         {
            try
            {
               if ((string)tag == COLUMN_NAME)
               {
                  TextObject textObj = GetObject(item.SubItems[0]) as TextObject;
                  string oldName = textObj.TextList[0];
                  GetEditDisplayText(((ColumnHeader)ColumnsEx[0]).Tag, ref oldName);
                  if (oldName.Trim() != text)
                  {

                     object tempTag = ((ItemInfo)item.Tag).Tag;
                     if (tempTag is Datastore)
                     {
                        Datastore ds = (Datastore)((ItemInfo)item.Tag).Tag;

                        Task t = ds.Rename(text);
                        TaskMonitor.Watch(t, new TaskMonitor.TaskCompletionHandler(OnDatastoreRenameCompleted),
                            TaskMonitor.Options.None);

                        EscapeEdit = false;
                     }
                     else if (tempTag is StoragePod)
                     {
                        StoragePod sp = (StoragePod)((ItemInfo)item.Tag).Tag;
                        Task t = sp.Rename(text);
                        TaskMonitor.Watch(t, new TaskMonitor.TaskCompletionHandler(OnStoragePodRenameCompleted),
                            TaskMonitor.Options.None);
                        EscapeEdit = false;
                     }
                     else
                     {
                        this.VpxDebug.Log.Trace("DatastoreList::OnEndEdit -- invalid tag!");
                     }
                  }
               }
               else if ((string)tag == COLUMN_STORAGE_IO_CONTROL)
               {
                  TextObject textObj = GetObject(item.SubItems[STORAGE_IO_CONTROL_COLUMN_INDEX]) as TextObject;
                  // The current value is read by the cell's selected position in the two-choice
                  // list.
                  string oldValue = mStorageIOControlCollection[textObj.MultiLineIndex];

                  if (oldValue == text)
                  {
                     return true;
                  }

                  DatastoreItemInfo info = GetDatastoreItemInfo(item);
                  if (info != null)
                  {
                     bool enabled = false;
                     // Text matching neither choice leaves enabled false.
                     if (text == VpxClientCommonStrings.Datastore_StorageIorm_Enabled)
                     {
                        enabled = true;
                     }
                     else if (text == VpxClientCommonStrings.Datastore_StorageIorm_Disabled)
                     {
                        enabled = false;
                     }
                     ReconfigureDatastoreIorm(info, enabled);
                  }
               }
            }
            catch (Exception ex)
            {
               DoDisplayMessage(ex.Message);
            }
         }
         return true;
      }

      /// <summary>
      /// Sends an IORM reconfiguration that sets the enabled flag and keeps the congestion
      /// threshold from the cached configuration. The call is asynchronous: on success the returned
      /// task is watched, on failure the error is shown, and exceptions while starting it are shown
      /// too. A missing datastore does nothing.
      /// </summary>
      private void ReconfigureDatastoreIorm(DatastoreItemInfo info, bool enabled)
      {
         try
         {
            Datastore datastore = info.datastore;
            if (datastore == null)
            {
               return;
            }

            StorageResourceManager.IORMConfigSpec sioc = new StorageResourceManager.IORMConfigSpec();
            sioc.Enabled = enabled;
            sioc.CongestionThreshold = info.iormConfigInfo.CongestionThreshold;

            StorageResourceManager storageResourceManager = datastore.Service.ServiceInstanceContent.StorageResourceManager;
            storageResourceManager.ConfigureDatastoreIORM(
                datastore,
                sioc,
                delegate(MethodInvocation mi)
                {
                   if (mi.Error == null)
                   {
                      TaskMonitor.Watch((Task)mi.ReturnValue, mi);
                   }
                   else
                   {
                      Dialogs.ShowException(mi.Error);
                   }
                }
            );
         }
         catch (Exception ex)
         {
            Dialogs.ShowException(ex);
         }
      }

      /// <summary>
      /// On a failed datastore rename, shows a duplicate-name or general message, then redraws that
      /// datastore's row from its cached summary so the name cell shows the cached name again.
      /// Errors while redrawing are logged.
      /// </summary>
      private void OnDatastoreRenameCompleted(TaskMonitor tm)
      {
         TaskInfo tInfo = tm.TaskInfo;

         if (tInfo.Error != null)
         {
            if (tInfo.Error is DuplicateName)
            {
               DuplicateName dn = tInfo.Error as DuplicateName;
               this.DoDisplayMessage(String.Format(
                   VpxClientCommonStrings.Datastore_DuplicateName, dn.Name)
                   );
            }
            else
            {
               this.DoDisplayMessage(tInfo.Error.Message);
            }
            try
            {
               foreach (ListViewItem item in this.Items)
               {
                  Datastore ds = ((ItemInfo)item.Tag).Tag as Datastore;

                  if (ds == (tInfo.Entity as Datastore))
                  {
                     DatastoreItemInfo info = this.GetDatastoreItemInfo(item);
                     if (info != null)
                     {
                        this.UpdateItemInfoUsingData(item, info, info.summary);
                     }
                  }
               }
            }
            catch (Exception e)
            {
               VirtualInfrastructure.Utils.Log.Trace(e);
            }
         }
      }

      /// <summary>
      /// On a failed storage pod rename, shows a duplicate-name or general message.
      /// </summary>
      private void OnStoragePodRenameCompleted(TaskMonitor tm)
      {
         TaskInfo tInfo = tm.TaskInfo;

         if (tInfo.Error != null)
         {
            if (tInfo.Error is DuplicateName)
            {
               DuplicateName dn = (DuplicateName)tInfo.Error;
               this.DoDisplayMessage(String.Format(
                   VpxClientCommonStrings.Datastore_DuplicateName, dn.Name)
                   );
            }
            else
            {
               this.DoDisplayMessage(tInfo.Error.Message);
            }
         }
      }

      /// <summary>
      /// Returns true and shows a message when a row other than the first selected one has the
      /// given name in column index, after markers are removed and whitespace trimmed.
      /// </summary>
      public override bool DuplicateText(string name, int index)
      {
         for (int i = 0; i < this.Items.Count; i++)
         {
            ListViewItem li = this.Items[i];
            if (li != this.SelectedItems[0])
            {
               ListViewItem.ListViewSubItem sitem = li.SubItems[index];
               TextObject sitext = GetObject(sitem) as TextObject;

               string subname = sitext.TextList[0];
               GetEditDisplayText(((ColumnHeader)ColumnsEx[0]).Tag, ref subname);

               if (subname.Trim() == name)
               {
                  DoDisplayMessage(String.Format(
                     VpxClientCommonStrings.Datastore_DuplicateName, name));
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Name edits are limited to 42 characters; other columns use the base limit.
      /// </summary>
      public override int GetEditTextMaxLength(object tag)
      {
         if ((tag is string) && ((string)tag == COLUMN_NAME))
         {
            return 42;
         }
         else
         {
            return base.GetEditTextMaxLength(tag);
         }
      }

      /// <summary>
      /// Navigates to the managed object stored in a host connection link. The link is disabled
      /// instead when there is no application, the link data is not a managed object, or the entity
      /// no longer exists in the inventory topology.
      /// </summary>
      private void OnLinkLabelClicked(object sender, LinkLabelClickedEventArgs e)
      {
         LinkObject linkObject = e.LinkObject as LinkObject;

         if (Globals.TheApp == null || !(linkObject.LinkData is ManagedObject))
         {
            linkObject.Disabled = true;
            return;
         }

         ManagedObject mo = (ManagedObject)linkObject.LinkData;
         if (mo is ManagedEntity && !mo.Service.Inventory.Topology.Exists(mo as ManagedEntity))
         {
            linkObject.Disabled = true;
            return;
         }

         Globals.TheApp.NavigateTo(mo, EvteTo.CustomControls.ViewID.VM, linkObject.LinkLabelTextEx);
      }

      /// <summary>
      /// Removes the read-only suffix and the inactive decoration, found by formatting the inactive
      /// text with an empty name, before the base processing, so edits start from the bare name.
      /// </summary>
      public override void GetEditDisplayText(object tag, ref string text)
      {
         text = text.Replace(VpxClientCommonStrings.Datastore_Readonly, "");
         text = text.Replace(String.Format(VpxClientCommonStrings.vpxClient_DatastoreList_Inactive, ""), "");
         base.GetEditDisplayText(tag, ref text);
      }

      /// <summary>
      /// Starts editing the name column of the first selected row.
      /// </summary>
      private void OnRename(object sender, EventArgs e)
      {
         CreateTextBox(SelectedItems[0], 0);
      }

      /// <summary>
      /// Ignores the same object. Otherwise sets column visibility for the new object, unhooks node
      /// listeners from the old one and clears mDatastores, hooks listeners to the new one, and
      /// only then lets the base switch ManagedObject. Unhooking runs first because it reads the
      /// current ManagedObject.
      /// </summary>
      protected override void SetManagedObject(ManagedObject mo)
      {
         if (mo == this.ManagedObject)
         {
            return;
         }

         this.UpdateHardwareAccelerationColumnVisibility(mo);
         this.UpdateHostConnectionStatusColumnVisibility(mo);

         this.UnhookNodeChangeListeners(this.ManagedObject);
         this.mDatastores = null;

         this.HookupNodeChangeListeners(mo);
         base.SetManagedObject(mo);

      }

      /// <summary>
      /// Hardware acceleration is shown and can be toggled only in host context, where host volume
      /// data is fetched.
      /// </summary>
      private void UpdateHardwareAccelerationColumnVisibility(ManagedObject mo)
      {
         bool show = mo is HostSystem;
         this.SetCanShowHide(HARDWARE_ACCELERATION_COLUMN_INDEX, show);
         this.HideColumn(HARDWARE_ACCELERATION_COLUMN_INDEX, !show);
      }

      /// <summary>
      /// Host connection status is shown and can be toggled only in storage pod context, where
      /// missing hosts are counted.
      /// </summary>
      private void UpdateHostConnectionStatusColumnVisibility(ManagedObject mo)
      {
         bool show = mo is StoragePod;
         this.SetCanShowHide(HOST_CONNECTION_STATUS_INDEX, show);
         this.HideColumn(HOST_CONNECTION_STATUS_INDEX, !show);
      }

      /// <summary>
      /// The node lookup is asynchronous; OnGetNode subscribes once the node arrives.
      /// </summary>
      private void HookupNodeChangeListeners(ManagedObject mo)
      {
         if (mo == null)
         {
            return;
         }

         mo.Service.Inventory.GetNode(
            mo,
            new NotifyHandler<InventoryTreeNode>(this.OnGetNode)
            );
      }

      /// <summary>
      /// Ignores nodes arriving after disposal; subscribes to datastore changes on host, VM and
      /// vApp nodes, and other node types get no listener.
      /// </summary>
      private void OnGetNode(InventoryTreeNode node)
      {
         if (base.IsDisposed)
         {
            return;
         }
         if (node is HostSystemNode)
         {
            ((HostSystemNode)node).DatastoresChangeListeners += this.hNode_DatastoresChangeListeners;
         }
         else if (node is VirtualMachineNode)
         {
            ((VirtualMachineNode)node).DatastoresChangeListeners += this.vNode_DatastoresChangeListeners;
            return;
         }
         else if (node is VirtualAppNode)
         {
            ((VirtualAppNode)node).DatastoresChangeListeners += this.vaNode_DatastoresChangeListeners;
         }
      }

      /// <summary>
      /// A null or empty datastore list ends loading mode so the empty list is shown; the array is
      /// stored either way.
      /// </summary>
      private void hNode_DatastoresChangeListeners(
          HostSystemNode node,
          DatastoreArray datastores)
      {
         if (datastores == null || datastores.Count == 0)
         {
            this.Loading = false;
         }

         this.mDatastores = datastores;
      }

      private void vNode_DatastoresChangeListeners(
          VirtualMachineNode node,
          DatastoreArray datastores)
      {
         // get out of loading mode so that the items are added to the list now.
         if (datastores == null || datastores.Count == 0)
         {
            this.Loading = false;
         }

         this.mDatastores = datastores;
      }

      private void vaNode_DatastoresChangeListeners(
          VirtualAppNode node,
          DatastoreArray datastores)
      {
         // get out of loading mode so that the items are added to the list now.
         if (datastores == null || datastores.Count == 0)
         {
            this.Loading = false;
         }

         this.mDatastores = datastores;
      }

      /// <summary>
      /// Removes the listener that matches the entity type; a null entity or one missing from the
      /// inventory has nothing to remove.
      /// </summary>
      private void UnhookNodeChangeListeners(ManagedObject entity)
      {
         if (entity == null)
         {
            return;
         }

         Service service = entity.Service;

         // Nothing to unhook if the entity is not in the inventory.
         if (!service.Inventory.Contains(entity))
         {
            return;
         }

         if (entity is HostSystem)
         {
            HostSystemNode node = (HostSystemNode)service.Inventory.GetNode(entity);
            if (node != null)
            {
               node.DatastoresChangeListeners -=
                   this.hNode_DatastoresChangeListeners;
               return;
            }
         }
         else if (entity is VirtualMachine)
         {
            VirtualMachineNode node = (VirtualMachineNode)service.Inventory.GetNode(entity);
            if (node != null)
            {
               node.DatastoresChangeListeners -=
                   this.vNode_DatastoresChangeListeners;
               return;
            }
         }
         else if (entity is VirtualApp)
         {
            VirtualAppNode vaNode = (VirtualAppNode)service.Inventory.GetNode(this.ManagedObject);
            if (vaNode != null)
            {
               vaNode.DatastoresChangeListeners -= this.vaNode_DatastoresChangeListeners;
            }
         }
      }

      /// <summary>
      /// Unhooks node listeners on explicit disposal so inventory nodes stop calling back into this
      /// list.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            UnhookNodeChangeListeners(ManagedObject);
         }
         base.Dispose(disposing);
      }
   }
}
