/*
 * Holds shared helpers and state for inventory screens: name-length limits, two static pending
 * objects, a formatter for epoch-second timestamps, and a mapping from guest OS identifiers to
 * display names. It also has a test for tasks that change the inventory, and a walk up the
 * inventory tree that decides whether an entity is under a DRS-enabled cluster. The pending expand
 * object is the only state with change notification: its setter normalizes the value, stores it
 * only when it differs, and then raises PendingExpandObjectChanged.
 */
namespace VpxClientCommon.Util
{
   using System;
   using System.Resources;
   using VmomiSupport;
   using VirtualInfrastructure;
   using VirtualInfrastructure.Exceptions;
   using VirtualInfrastructure.Xml;
   using VpxClientCommon.Util;

   /// <summary>
	/// Common functions shared by Inventory screens
	/// </summary>
	public class InventoryCommon
	{
      /// <summary>The limit on Datastore name length.  This limit is defined by
      /// <c>const int VPX_VOL_NAME_LENGTH=42</c>.</summary>
      public const int DATASTORE_NAME_LIMIT = 42;

        /// <summary>The limit on virtual machine name length.  This limit is defined by
        /// <c>const int MAX_NAME_LENGTH=80</c>.</summary>
        public const int VM_NAME_LIMIT = 80;

        /// <summary>The limit on folder name length.  This limit is defined by
        /// <c>Inventory::Folder::nameLimit</c>.</summary>
        public const int FOLDER_NAME_LIMIT = 80;

        /// <summary>The limit on inventory object name length.  This limit is
        /// defined by <c>const int MAX_NAME_LENGTH=80</c>.</summary>
        public const int DEFAULT_NAME_LIMIT = 80;

        /// <summary>
        /// Shared, publicly writable slot with no change notification, unlike PendingExpandObject.
        /// </summary>
        public static ManagedObject PendingEditObject = null;

        private static ManagedObject sPendingExpandObject = null;

        /// <summary>
        /// Backing delegate for the PendingExpandObjectChanged event; the explicit accessors let
        /// NotifyPendingExpandObjectChanged test and invoke it directly.
        /// </summary>
        private static PendingExpandObjectChangedHandler sPendingExpandObjectChanged = null;

        public static event PendingExpandObjectChangedHandler PendingExpandObjectChanged
        {
            add { sPendingExpandObjectChanged += value; }
            remove { sPendingExpandObjectChanged -= value; }
        }

        /// <summary>
        /// Setting this property is the only path that raises PendingExpandObjectChanged; reads
        /// return the normalized value, which can differ from what was assigned.
        /// </summary>
        public static ManagedObject PendingExpandObject
        {
            get {
                return sPendingExpandObject;
            }
            set {
                ManagedObject newPendingExpandObject;

                // When NavViewUtils returns a non-masked ancestor for the value, that ancestor is
                // stored instead of the value itself.
                ManagedObject nonMaskedAncestor = NavViewUtils.NonMaskedAncestorIfMaskedEntity(value);
                if (nonMaskedAncestor != null) {
                    newPendingExpandObject = nonMaskedAncestor;
                } else {
                    newPendingExpandObject = value;
                }
                // Reference comparison: assigning the same object again, or an entity that maps to
                // the already stored ancestor, raises no event.
                if (newPendingExpandObject != sPendingExpandObject) { 
                    sPendingExpandObject = newPendingExpandObject;
                    NotifyPendingExpandObjectChanged();
                }
            }
        }

        /// <summary>
        /// Reads s as whole seconds since 1970-01-01 and returns the local short date plus short
        /// time; for example "3600" is one hour after that instant, shifted to the local zone. A
        /// null s converts to 0, and a non-numeric s makes Convert throw.
        /// </summary>
        public static string FormatTime(string s)
        {
            // Note this conditional is needed because if the DB doesn't contain the field 
            // we get "-1".  Convert doesn't handle -1 very well as drops it to -2147483648
            if (s == "-1") return "-1";

            int epoch = Convert.ToInt32(s);
            if (epoch != -1)
            {
                // This DateTime has unspecified kind, which ToLocalTime treats as UTC, so the
                // epoch is read as UTC before conversion.
                DateTime epochTime = new DateTime(1970, 1, 1);
                epochTime = epochTime.AddSeconds(epoch).ToLocalTime();
                s = epochTime.ToShortDateString() + " " + epochTime.ToShortTimeString();
            }
            else
            {
                // Reached by strings that parse to -1 but are not exactly "-1", such as "-01",
                // which become an empty string, while "-1" itself is returned unchanged above.
                s = "";
            }
            return s;
        }

        /// <summary>
        /// Maps a guest OS identifier to a display string, matching case-insensitively; null gives
        /// an empty string.
        /// </summary>
        public static string PrettyPrintGuestOS(string os)
        {
            if (os == null)
            {
                return "";
            }
            else
            {
                switch (os.ToLower())
                {
                    case "dos":
                        return VpxClientCommonStrings.Common_Inventory_DOS;
                    case "win31":
                        return VpxClientCommonStrings.Common_Inventory_WIN31;
                    case "win95":
                        return VpxClientCommonStrings.Common_Inventory_WIN95;
                    case "win98":
                        return VpxClientCommonStrings.Common_Inventory_WIN98;
                    case "winme":
                        return VpxClientCommonStrings.Common_Inventory_WINME;
                    case "winnt":
                        return VpxClientCommonStrings.Common_Inventory_WINNT;
                    case "nt4":
                        return VpxClientCommonStrings.Common_Inventory_WINNT40;
                    case "win2000pro":
                        return VpxClientCommonStrings.Common_Inventory_WIN2000Pro;
                    case "win2000":
                        return VpxClientCommonStrings.Common_Inventory_WIN2000;
                    case "win2000serv":
                        return VpxClientCommonStrings.Common_Inventory_WIN2000Ser;
                    case "win2000advserv":
                        return VpxClientCommonStrings.Common_Inventory_WIN2000AdvSer;
                    case "winxphome":
                        return VpxClientCommonStrings.Common_Inventory_WINXPHome;
                    case "winxppro":
                        return VpxClientCommonStrings.Common_Inventory_WINXPPro;
                    case "winnetweb":
                        return VpxClientCommonStrings.Common_Inventory_Win2003Web;
                    case "winnetstandard":
                        return VpxClientCommonStrings.Common_Inventory_Win2003Std;
                    case "winnetenterprise":
                        return VpxClientCommonStrings.Common_Inventory_Win2003Enter;
                    case "longhorn":
                        return VpxClientCommonStrings.Common_Inventory_LongHorn;
                    case "freebsd":
                        return VpxClientCommonStrings.Common_Inventory_FreeBSD;
                    case "redhat":
                        return VpxClientCommonStrings.Common_Inventory_RedHat;
                    case "rhel2":
                        return VpxClientCommonStrings.Common_Inventory_RedHatEnterLin2;
                    case "rhel3":
                        return VpxClientCommonStrings.Common_Inventory_RedHatEnterLin3;
                    case "suse":
                        return VpxClientCommonStrings.Common_Inventory_SuseLinux;
                    case "sles":
                        return VpxClientCommonStrings.Common_Inventory_SuseLinuxEnt;
                    case "mandrake":
                        return VpxClientCommonStrings.Common_Inventory_MandrakeLinux;
                    case "turbolinux":
                        return VpxClientCommonStrings.Common_Inventory_TurboLinux;
                    case "other":
                        return VpxClientCommonStrings.Common_Inventory_Other;
                    case "other24xlinux":
                        return VpxClientCommonStrings.Common_Inventory_Linux24x;
                    case "other26xlinux":
                        return VpxClientCommonStrings.Common_Inventory_Linux26;
                    case "otherlinux":
                        return VpxClientCommonStrings.Common_Inventory_OtherLinux;
                    case "linux":
                        return VpxClientCommonStrings.Common_Inventory_GNULinux;
                    case "netware4":
                        return VpxClientCommonStrings.Common_Inventory_NovellNet4;
                    case "netware5":
                        return VpxClientCommonStrings.Common_Inventory_NovellNet5;
                    case "netware6":
                        return VpxClientCommonStrings.Common_Inventory_NovellNet6;
                    // Every Solaris identifier listed here shares one display string.
                    case "solaris":
                    case "solaris6":
                    case "solaris7":
                    case "solaris8":
                    case "solaris9":
                    case "solaris10":
                        return VpxClientCommonStrings.Common_Inventory_SunSolarx86;
                    case "os2":
                        // The only entry returned as a literal rather than from the localized
                        // string table.
                        return "OS/2";
                    case "os2experimental":
                        return VpxClientCommonStrings.Common_Inventory_OSExpermintal;
                    default:
                        // An unknown identifier comes back as passed in, keeping its original
                        // casing.
                        return os;
                }
            }
        }

        /// <summary>
        /// True only when the task name equals one of four Folder methods: adding a standalone
        /// host, creating or registering a VM, or moving entities into a folder; ti must not be
        /// null.
        /// </summary>
        public static bool IsInventoryModifyingTask(Vmomi.TaskInfo ti)
        {
            return ti.Name == MetaTypes.Vmomi.Folder.AddStandaloneHost ||
                ti.Name == MetaTypes.Vmomi.Folder.CreateVm ||
                ti.Name == MetaTypes.Vmomi.Folder.RegisterVm ||
                ti.Name == MetaTypes.Vmomi.Folder.MoveInto;
        }

        /// <summary>
        /// Checks whether the given <paramref name="entity"/> is part of a DRS-enabled
        /// cluster.  Tests that the hierarchy tree above <paramref name="entity"/> 
        /// contains a <see cref="ClusterComputeResource"/> that has DRS enabled.
        /// </summary>
        /// <param name="entity">
        /// An inventory entity (an instance of a class that inherits
        /// <see cref="ManagedObject"/>).
        /// </param>
        /// <returns>
        /// True if cluster is DRS-enabled, false otherwise.
        /// </returns>
        public static bool IsInDrsCluster(Vmomi.ManagedEntity entity)
        {
            // Stays false for a null entity, when no cluster is found up to the root, or when the
            // nearest cluster has no inventory node or no DRS config.
            bool isInDrsCluster = false;

            // Walk up the inventory tree for this entity until we find a cluster
            for (Vmomi.ManagedEntity parent = entity; parent != null;
                parent = parent.Service.Inventory.Topology.ParentOf(parent))
            {                
                // The loop starts at entity itself, so a cluster passed in is checked directly;
                // the break after the first cluster means outer clusters are never consulted.
                if (parent is Vmomi.ClusterComputeResource)
                {
                    Vmomi.ClusterComputeResource parentCluster = parent as Vmomi.ClusterComputeResource;

                    VmomiSupport.ClusterNode clusterNode = parentCluster.Service.Inventory.GetNode(parentCluster) as VmomiSupport.ClusterNode;

                    if ((clusterNode != null) && (clusterNode.DrsConfig != null))
                    {
                        // An unset Enabled value counts as false.
                        isInDrsCluster = clusterNode.DrsConfig.Enabled.GetValueOrDefault();
                    }

                    break;
                }
            }
            
            return isInDrsCluster;
        }

        /// <summary>
        /// Handlers are invoked only with a non-null object, so setting PendingExpandObject to null
        /// clears it without notifying anyone.
        /// </summary>
        private static void NotifyPendingExpandObjectChanged()
        {
            if ((sPendingExpandObjectChanged != null) &&
                (sPendingExpandObject != null)) {

                sPendingExpandObjectChanged(sPendingExpandObject);
            }
        }
   }
}
