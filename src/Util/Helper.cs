/*
 * Static helpers for an inventory client UI that format sizes and percentages through localized
 * resources, validate entity names, build display names and summaries for connected services, and
 * decide whether rename and remove commands are enabled from privileges and disabled methods. The
 * removal flows share one pattern: filter the selection with a privilege check, screen the
 * survivors through their inventory nodes (host maintenance state, VM power state, attached hosts
 * or VMs), build the confirmation text with GetWarningCaption, then issue Destroy calls and return
 * true once they are issued. File-dialog helpers chain together: OnDlgFileOk takes the default
 * extension from the filter with GetFileDlgFilter, then normalizes the name with
 * ValidateFileExtension, which uses ValidFilterExtension and HasExtension. The only shared state
 * is the public static page-size, map-limit and preference-key fields, read by the settings
 * readers near the end, which clamp stored values to those ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

using EvteTo.VimServices.Search;
using VpxClientCommon;
using static VpxClientCommon.UiCommands;
using VpxClientCommon.Util;

using Vim = Vmomi;

using VirtualInfrastructure;
using VirtualInfrastructure.Utils;

using VmomiSupport;
using VmomiSupport.Inventory;

using ICSharpCode.SharpZipLib.Zip;
using VpxClientCommon.Localization;

using EvteTo.CustomControls;
using EvteTo.CustomControls.Win32;
using AppUtil;

namespace VpxClientCommon.Util
{
   /// <summary>
   /// Every member shown is static, so callers use the class directly and nothing here keeps
   /// per-instance state.
   /// </summary>
   public class Helper
   {
      #region Public Fields
      /// <summary>
      /// Tag key that IsUplinkPortGroup compares case-insensitively against each tag on a
      /// portgroup.
      /// </summary>
      public const string UPLINK_PG_TAG = "system/dvs.uplinkPG";
      public const int MaxPortsPerPortGroup = 8192;

      /// <summary>
      /// Upper bound for the stored tasks/events page size; GetTasksEventsPageSize replaces values
      /// above it with the default. These fields are static and writable, so changing them at
      /// runtime changes the clamping range.
      /// </summary>
      public static int TasksEventsGlobalPageSize = 1000;
      /// <summary>
      /// Value GetTasksEventsPageSize returns when the preference is missing, unparsable or outside
      /// [TasksEventsMinPageSize, TasksEventsGlobalPageSize].
      /// </summary>
      public static int TasksEventsDefaultPageSize = 100;
      /// <summary>
      /// Lower bound for the stored page size; a stored 5 is below it and yields 100, while 500 is
      /// kept as is.
      /// </summary>
      public static int TasksEventsMinPageSize = 10;
      /// <summary>
      /// Returned by GetMapsMaxDiplayedObjects when the preference is missing, unparsable or
      /// outside [MapsMaxObjectsMin, MapsMaxObjectsMax].
      /// </summary>
      public static int MapsMaxObjectsDefault = 300;
      public static int MapsMaxObjectsMin = 2;
      public static int MapsMaxObjectsMax = 1000000;
      /// <summary>
      /// Preference keys handed to RegKey.GetPreferencesProp by the settings readers in the
      /// Settings region.
      /// </summary>
      public static string TasksEventsPageSizeKey = "TasksEventsPageSize";
      public static string RetrieveContentsKey = "RetrieveContents";
      public static string MapsMaxObjectsKey = "MapsMaxObjects";
      #endregion

      // some element (network or portgroup) names cannot contain '/','\','[',']','.', '%' so '-' cannot appear at the begin of the network name
      // national code symbols need to be supported.
      public static string NETWORK_LABEL = @"^(([A-Za-z0-9\u0080-\uFFFF][\w\-]*)[\.\s]*)*$";
      // dvportgroup names can only not contain '/','%' so '-' cannot appear at the begin of the network name
      // national code symbols need to be supported.
      public static string PORTGROUP_LABEL = @"^(([A-Za-z0-9\u0080-\uFFFF][\w\-]*)[/\.\s]*)*$";

      /// <summary>
      /// Custom field name values; IsSmbInstaceService compares SMB_VC_INSTANCE_CUSTOM_FIELD
      /// case-insensitively with each field definition name.
      /// </summary>
      public static string LAB_MANAGER_CUSTOM_FIELDS_SPACE = "system.service.vmware";
      public static string SMB_VC_INSTANCE_CUSTOM_FIELD = "system.service.vmware.smb";

      /// <summary>
      /// Number-to-text formatters; results use the current culture's number format because
      /// ToString is called without a culture.
      /// </summary>
      public class Format
      {
         /// <summary>
         /// Treats value as tenths of a percent: 235 with precision 1 divides to 23.5 and formats
         /// as "23.5%".
         /// </summary>
         public static string Mil(float value, int precision)
         {
            string strPrecision = "F" + precision;
            return (value / 10).ToString(strPrecision) + "%";
         }

         /// <summary>
         /// Converts value from unitsIn into base units, picks the output prefix and formats
         /// through a localized resource. kb is the step between prefixes, so with kb = 1024 the
         /// thresholds are 1048576 for M, 1073741824 for G and 1099511627776 for T. Example: value
         /// 2048, unitsIn "m", unitsOut null, kb 1024 gives 2147483648 base units, which reaches
         /// gb, so value becomes 2 and the key is "VpxClientCommon.Util.G" + unitsBase + "Var".
         /// </summary>
         public static string Storage(float value, int precision, string unitsIn, string unitsOut, string unitsBase, long kb)
         {
            // The thresholds are powers of kb computed in long, so each step multiplies by kb once
            // more.
            long mb = kb * kb;
            long gb = mb * kb;
            long tb = gb * kb;
            // Any unitsIn other than k, m, g or t leaves value as already being in base units.
            switch (unitsIn)
            {
               case "k":
                  value *= kb;
                  break;
               case "m":
                  value *= mb;
                  break;
               case "g":
                  value *= gb;
                  break;
               case "t":
                  value *= tb;
                  break;
               default:
                  break;
            }

            string strPrecision = "F" + precision;
            string unitsStr = "";
            // A null unitsOut lets the magnitude choose the largest prefix the value reaches; a
            // non-null unitsOut forces that prefix whatever the magnitude, and an unrecognized
            // unitsOut ends with no prefix.
            if ((value >= tb && unitsOut == null) || unitsOut == "t")
            {
               value = value / tb;
               unitsStr = "T";
            }
            else if ((value >= gb && unitsOut == null) || unitsOut == "g")
            {
               value = value / gb;
               unitsStr = "G";
            }
            else if ((value >= mb && unitsOut == null) || unitsOut == "m")
            {
               value = value / mb;
               unitsStr = "M";
            }
            else if ((value >= kb && unitsOut == null) || unitsOut == "k")
            {
               value = value / kb;
               unitsStr = "K";
            }
            else if (unitsBase != "")
            {
               unitsStr = "";
            }
            // Only the unitsBase "bps" uses the "Var2" key suffix; every other base uses "Var".
            string strVarWord = unitsBase == "bps" ? "Var2" : "Var";
            string resKey = "VpxClientCommon.Util." + unitsStr + unitsBase + strVarWord;

            // A new repository is built on each call over the executing assembly's string
            // resources, and the looked-up text is used as a format string whose {0} receives the
            // number.
            StringResourceRepository rm = new StringResourceRepository("VpxClientCommon.VpxClientCommonStrings", Assembly.GetExecutingAssembly());
            return string.Format(rm.GetString(resKey), value.ToString(strPrecision));
         }

         /// <summary>
         /// Formats through the overload above and, when showLabel is false, cuts from two
         /// characters before the last occurrence of unitsBase to the end. For "2.00 GB" with
         /// unitsBase "B" the match is at index 6, so five characters from index 4... the remove
         /// starts at 4 and yields "2.00".
         /// </summary>
         public static string Storage(float value, int precision, string unitsIn, string unitsOut, string unitsBase, long kb, bool showLabel)
         {
            string s = Storage(value, precision, unitsIn, unitsOut, unitsBase, kb);
            if (!showLabel && unitsBase != null && unitsBase.Length > 0)
            {
               // The cut only happens when unitsBase is found after index 2, so very short results
               // are returned whole.
               int unitsStart = s.LastIndexOf(unitsBase);
               if (unitsStart != -1 && unitsStart > 2)
               {
                  s = s.Remove(unitsStart - 2, s.Length - unitsStart + 2); // -2 removes the space and the first letter of the unit base
               }
            }
            return s;
         }
      }

      #region Validate Entity Name
      /// <summary>
      /// Finds the entity's parent in the service topology and validates against it; entity must be
      /// non-null because its Service is read before anything else.
      /// </summary>
      public static bool ValidateEntityName(string name, Type entityType, Vim.ManagedEntity entity, ref string msg)
      {
         VpxDebug.Assert(null != entity, "entity is null");
         Vim.ManagedEntity parent = entity.Service.Inventory.Topology.ParentOf(entity);
         return ValidateEntityName(name, entityType, entity, parent, ref msg);

      }

      /// <summary>
      /// Runs three checks in order, blank, length, then sibling uniqueness, and stops at the first
      /// failure with msg describing it. The name is trimmed after the blank check, so "  abc  " is
      /// measured and compared as "abc".
      /// </summary>
      public static bool ValidateEntityName(string name, Type entityType, Vim.ManagedEntity entity, Vim.ManagedEntity parent, ref string msg)
      {
         VpxDebug.Assert(null != entityType, "entityType is null");
         
         // msg is assigned before any check and keeps this generic text even when the method
         // returns true, so callers must rely on the return value rather than msg.
         msg = VpxClientCommonStrings.NavView_InvalidItemName;
         if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
         {
            msg = VpxClientCommonStrings.NavView_BlankItemName;
            return false;
         }
         
         name = name.Trim();
         
         if (!ValidateEntityNameLength(name, entityType, ref msg))
         {
            return false;
         }
         
         // Bug# 345568 - Validate UNIQUE name only when the entity has a Folder parent
         if (!ValidateEntityNameUniqueness(name, entityType, entity, parent, ref msg))
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Fails when the trimmed name exceeds GetEntityNameLengthLimit for the type and formats that
      /// limit into msg.
      /// </summary>
      private static bool ValidateEntityNameLength(string name, Type type, ref string msg)
      {
         // Bug# 337698
         // Checking for maximum name length
         int maxlength = GetEntityNameLengthLimit(type);
         if (name.Length > maxlength)
         {
            msg = string.Format(VpxClientCommonStrings.NavView_InvalidItemNameLength, maxlength);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Exact type equality, so only Vim.Datastore itself gets 42 characters; every other type,
      /// including any subclass of Datastore, gets 80.
      /// </summary>
      private static int GetEntityNameLengthLimit(Type type)
      {
         if (typeof(Vim.Datastore) == type)
         {
            return 42;
         }

         // The naming restrictions are same for all enitites
         return 80;
      }

      /// <summary>
      /// Checks only when the parent is a Folder; any other parent passes. The name clashes with a
      /// sibling when the names match case-insensitively, the sibling is not the entity itself, and
      /// ValidateTypesForNameDuplication rejects the type pair. A second pass under a VM folder
      /// also rejects a vApp child with the exact same name.
      /// </summary>
      public static bool ValidateEntityNameUniqueness(string name, Type entityType, Vim.ManagedEntity entity,
         Vim.ManagedEntity parent, ref string msg)
      {
         VpxDebug.Assert(null != entityType, "entityType is null");
         
         if (!(parent is Vim.Folder))
         {
            return true;
         }

         IList<Vim.ManagedEntity> children = null;
         
         // The switch type is compared exactly; for it the candidate siblings are every
         // DistributedVirtualSwitch under the inventory root folder rather than the children of
         // the given parent.
         if (entityType == typeof(Vim.Dvs.EvtetoDistributedVirtualSwitch))
         {
            // Bug#608145 DVS names must be unique across datacenters
            // localized topology only cares about one DC, so work off the global inventory
            Vim.ManagedEntity root = parent.Service.Inventory.RootFolder;
            ICollection<Vim.DistributedVirtualSwitch> dvsList = Utils.AllDescendentsOfType<Vim.DistributedVirtualSwitch>(root);
            children = new List<Vim.ManagedEntity>();
            foreach (Vim.DistributedVirtualSwitch dvs in dvsList)
            {
               children.Add(dvs);
            }
         }
         else
         {
            // Can use localized topology            
            children = parent.Service.Inventory.Topology.ChildrenOf(parent);
         }


         string msgfmt;

         // ChildrenOf may return null, in which case the first pass finds no clash and only the
         // vApp pass can fail.
         if (children != null)
         {
            foreach (Vim.ManagedEntity child in children)
            {
               string childName = child.Service.Inventory.Topology.NameOf(child);
               
               if (child != entity &&
                  string.Compare(childName, name, true) == 0 &&
                  !ValidateTypesForNameDuplication(entityType, child.GetType()))
               {
                  // With a null entity there is nothing to exclude by reference, so any matching
                  // sibling clashes and the trace names only that sibling.
                  if (entity != null)
                  {
                     msgfmt = string.Format("Both have the same name '{0}': {1}, {2}", name, child, entity);
                  }
                  else
                  {
                     msgfmt = string.Format("A sibling with the name '{0}' already exists: {1}", name, child);
                  }

                  // The trace text is logged for diagnosis while msg gets the localized
                  // duplicate-name text.
                  parent.Service.VIDebug.Log.Trace(msgfmt);
                  msg = string.Format(VpxClientCommonStrings.NavView_DuplicateItemName, name);
                  return false;
               }
            }
         }

         // Bug#600761 vApps are stored as folders on hosts.
         // Ensure there is no sibling vApp.
         if (parent is Vim.Folder && ((Vim.Folder)parent).Service.Inventory.Topology.ChildTypeOf((Vim.Folder)parent) == typeof(Vim.VirtualMachine))
         {
            TopologyNode pNode = parent.Service.Inventory.Topology.GetNode(parent);
            
            if (pNode != null)
            {
               foreach (TopologyNode child in pNode.Children)
               {
                  if (child.Entity is Vim.VirtualApp && child.Name == name)
                  {
                     msg = string.Format(VpxClientCommonStrings.NavView_DuplicateItemName, name);
                     return false;
                  }
               }
            }
         }
         
         return true;
      }

      /// <summary>
      /// Returns false when a shared name is an error: both types equal, or either one is Folder.
      /// Any other pair, such as VirtualMachine and VirtualApp, returns true and may share a name.
      /// </summary>
      public static bool ValidateTypesForNameDuplication(Type t1, Type t2)
      {
         VpxDebug.Assert(null != t1, "t1 is null");
         VpxDebug.Assert(null != t2, "t2 is null");

         if (t1 == t2)
         {  // same type => list error
            return false;
         }

         if (t1 == typeof(Vim.Folder) ||
            t2 == typeof(Vim.Folder))
         {  // one diff type is Folder => list error
            return false;
         }

         // all other cases -> no list error
         return true;
      }
      #endregion //Validate Entity Name

      #region // HTML Summary

      /// <summary>
      /// treeStyle and treeFilter are ignored; the name comes from the node's service alone.
      /// </summary>
      public static string GetRootDisplayableName(TreeStyles treeStyle, TreeFilters treeFilter, InventoryTreeNode node)
      {
         return GetRootDisplayableName(node);
      }

      public static string GetVirtualCenterSummary(Service service)
      {
         if (service == null)
         {
            return String.Empty;
         }

         StringBuilder buf = new StringBuilder();
         string rdName = GetRootDisplayableName(service);
         buf.Append(rdName);

         try
         {
            // The host goes through the same IPv6 normalization as the root name, so when the root
            // name fell back to the host the case-insensitive compare matches and the address is
            // not printed twice.
            string ip = GetIpOrDnsDisplayableString(service.ConnectionInfo.Url.Host);
            if (string.Compare(rdName, ip, true) != 0)
            {
               buf.Append(", ").Append(ip);
            }
         }
         catch (SocketException ex)
         {
            // A SocketException while reading the URL host is only traced, and the summary
            // continues without the address part.
            Log.Trace("SocketException in GetVirtualCenterSummary:", ex);
         }

         Vim.AboutInfo info = service.ServiceInstanceContent.About;
         buf.AppendFormat(" {0}, {1}, {2}", info.Name, info.Version, info.Build);
         return buf.ToString();
      }

      /// <summary>
      /// Resolves node to its managed object and then to its service; each step dereferences
      /// without a null check.
      /// </summary>
      public static string GetRootDisplayableName(InventoryTreeNode node)
      {
         return GetRootDisplayableName(node.ManagedObject);
      }

      public static string GetRootDisplayableName(ManagedObject root)
      {
         return GetRootDisplayableName(root.Service);
      }

      /// <summary>
      /// Only a VcService with loaded content supplies AboutInfo; any other service passes null on,
      /// which yields the generic ServerType_Any label.
      /// </summary>
      public static string GetServerTypeName(Service service)
      {
         Vim.AboutInfo about = null;
         VcService vcService = service as VcService;
         if (vcService != null && vcService.ServiceInstanceContent != null)
         {
            about = vcService.ServiceInstanceContent.About;
         }
         return GetServerTypeName(about);
      }

      /// <summary>
      /// Maps four known ProductLineId strings to localized labels; an unknown id asserts in debug
      /// builds and keeps ServerType_Any.
      /// </summary>
      public static string GetServerTypeName(Vim.AboutInfo about)
      {
         string serverType = VpxClientCommonStrings.ServerType_Any;
         if (about != null)
         {
            switch (about.ProductLineId)
            {
               case "gsx":
                  serverType = VpxClientCommonStrings.ServerType_EvteToServer;
                  break;
               case "embeddedEsx":
                  serverType = VpxClientCommonStrings.ServerType_ESXi;
                  break;
               case "esx":
                  serverType = VpxClientCommonStrings.ServerType_ESX;
                  break;
               case "vpx":
                  serverType = VpxClientCommonStrings.ServerType_VirtualCenter;
                  break;
               default:
                  VpxDebug.Assert(false, "Unknown ProductLineId: " + about.ProductLineId);
                  break;
            }
         }
         return serverType;
      }

      /// <summary>
      /// Picks a display name in order: for a multi-host inventory the service InstanceName, then
      /// the name from ServiceManager.VimServerInfoFor; if neither gave one, the connection URL
      /// host. The result goes through GetIpOrDnsDisplayableString, and if every source failed the
      /// method returns null.
      /// </summary>
      public static string GetRootDisplayableName(Service service)
      {
         VpxDebug.Assert(null != service);

         string dname = null;
         bool isInstanceName = false;

         if (service.Inventory != null && !service.Inventory.IsSingleHost)
         {
            // assumes the service is a VMON one
            if (service.InstanceName != null)
            {
               dname = service.InstanceName;
               isInstanceName = true;
            }
            else
            {
               // the service is not of the type we know : try using the info about it
               // provided by the VIM services framework 
               VimServerInfo info = ServiceManager.VimServerInfoFor(service);
               if (info != null)
               {
                  dname = info.Name;
                  isInstanceName = true;
               }
            }
         }

         if (!isInstanceName)
         {
            // instance does not have a name (as ESX Portal Server).
            // instance is ESX Server
            // or name was not returned by the vim framework
            try
            {
               dname = service.ConnectionInfo.Url.Host;
               isInstanceName = true;
            }
            catch (SocketException ex)
            {
               Log.Trace("SocketException in GetRootDisplayableName:", ex);
            }
         }

         dname = GetIpOrDnsDisplayableString(dname);
         return dname;
      }

      #region Datastore summary

      /// <summary>
      /// -1 means no hosts connected and 0 means all are connected; any other value, including
      /// other negatives, is formatted into the missing-hosts message as the count.
      /// </summary>
      public static string GetDsHostConnectionsStatus(int missingHosts)
      {
         string str;
         switch (missingHosts)
         {
            case -1:
               str = VpxClientCommonStrings.VpxClientCommon_Util_NoHostsConnected;
               break;
            case 0:
               str = VpxClientCommonStrings.VpxClientCommon_Util_AllHostConnected;
               break;
            default:
               str = string.Format(VpxClientCommonStrings.VpxClientCommon_Util_HostConnectionsMissing, missingHosts);
               break;
         }
         return str;
      }

      #endregion //Datastore summary

      /// <summary>
      /// Validates and reformats IPv6 address string that is surrounded by square brackets, 
      /// accepts Strings and IPV6 addreses, if an IPv6 address is passed in the compressed 
      /// format will be returned
      /// </summary>
      /// <param name="ipOrDns">Strings like Server/root, Cluster1/Master -4 or IPv6 address surrounded by square brackets</param>
      /// <returns>Reformatted IPv6 address or original string</returns>
      public static string GetIpOrDnsDisplayableString(string ipOrDns)
      {
         string result = ipOrDns;
         if (ipOrDns == null)
         {
            return result;
         }

         // works with a potential IPv6 address
         // need to remove the '[' in the beginning and ']' in the end
         if (ipOrDns.StartsWith("[") && ipOrDns.EndsWith("]"))
         {
            ipOrDns = ipOrDns.Substring(1, ipOrDns.Length - 2);
         }
         if (EvteTo.CustomControls.Util.NetworkAddress.ValidateIPv6Address(ipOrDns, true))
         {
            result = EvteTo.CustomControls.Util.NetworkAddress.CompressIPv6Address(ipOrDns);
         }

         return result;
      }

      /// <summary>
      /// Compares 2 versions, if the first version is smaller (older) returns -1
      /// if they are equal - 0 and if it is bigger returns 1; 
      /// The only valid case when the second string is empty or null and the first one is empty
      /// than the functions does not compared the string - considered that the "passed the test"
      /// </summary>
      public static int CompareVersions(string version, string comparison)
      {
         // A null comparison yields -1, so the version counts as older. The first section that
         // differs decides, so "4.1" against "4.0.1" gives 1. Every section must parse as an
         // Int32, or Convert.ToInt32 throws.
         if (comparison == null)
         {
            return -1;
         }

         // compare versions
         int equal = 0;
         string[] versionArr = version.Split('.');
         string[] comparisonArr = comparison.Split('.');
         // The loop runs over the longer section list but exits as soon as equal becomes non-zero,
         // so the first differing section decides.
         for (int i = 0; i < Math.Max(versionArr.Length, comparisonArr.Length) && equal == 0; i++)
         {
            int iVersion = -1;
            if (i < versionArr.Length)
            {
               iVersion = System.Convert.ToInt32(versionArr[i]);
            }
            int iComparison = -1;
            if (i < comparisonArr.Length)
            {
               iComparison = System.Convert.ToInt32(comparisonArr[i]);
            }

            // Version from description: 2.5 is longer than 2.5.0; 
            // 2.5 = 2.5.0.0; So if 2.5.0 is our version compared to 2.5, they are equal
            if (iComparison == -1) // comparison ran out
            {
               if (iVersion > 0) // the version is bigger because it has a >0 number on next section
               {
                  equal = 1; // the version is bigger
               }
            }
            else if (iVersion == -1) // version ran out
            {
               if (iComparison > 0) // comparison is bigger because it has a >0 number on next section
               {
                  equal = -1;
               }
            }
            else if (iVersion == iComparison) // versions are equal; continue with checking the next section
            {
               equal = 0;
            }
            else if (iVersion > iComparison) // the version is bigger
            {
               equal = 1;
            }
            else if (iVersion < iComparison) // previous version is bigger
            {
               equal = -1;
            }
         }

         return equal;
      }

      #endregion
      
      #region Compare Context
      /// <summary>
      /// Two contexts are equivalent when both are null, or they share the same Service reference
      /// and their Data sets compare equivalent through the DynamicPropertySet overload.
      /// </summary>
      public static bool AreEquivalent(EvteTo.Vim.Ui.Framework.VimContext oldContext, EvteTo.Vim.Ui.Framework.VimContext newContext)
      {
         if (oldContext == newContext)
         {  // the same object or both null
            return true;
         }

         if (oldContext == null || newContext == null)
         {  // one null the other non-null
            return false;
         }

         if (oldContext.Service != newContext.Service)
         {  // different services
            return false;
         }

         if (!AreEquivalent(oldContext.Data, newContext.Data))
         {  // different data props
            return false;
         }            

         // checked everything
         return true;
      }

      /// <summary>
      /// Compares Values position by position, so the same values in another order are not
      /// equivalent. Value types use object.Equals, which also requires the same boxed type, so int
      /// 1 against long 1 is unequal; IValueEssential values use IsEquivalent; every other
      /// reference, including strings, must be the same instance. A null old value equals only a
      /// null new value.
      /// </summary>
      public static bool AreEquivalent(EvteTo.Vim.Ui.Framework.DynamicPropertySet oldData, EvteTo.Vim.Ui.Framework.DynamicPropertySet newData)
      {
         if (oldData == newData)
         {  // the same object or both null
            return true;
         }

         if (oldData == null || newData == null)
         {  // one null the other non-null
            return false;
         }

         if (oldData.Values == newData.Values)
         {  // the same object or both null
            return true;
         }

         if (oldData.Values == null || newData.Values == null)
         {  // one null the other non-null
            return false;
         }

         if (oldData.Values.Length != newData.Values.Length)
         {  // different lengths
            return false;
         }

         for (int i = 0; i < oldData.Values.Length; i++)
         {
            object oValue = oldData.Values[i];
            object nValue = newData.Values[i];

            if (oValue is System.ValueType)
            {  // value types handled this way
               if (object.Equals(oValue, nValue) == false) // .Equals will unbox and compare properly
               {  // not equal
                  return false;
               }
            }
            else if (oValue is IValueEssential)
            {  // use the specialized method if provided
               if (((IValueEssential)oValue).IsEquivalent(nValue) == false)
               {  // not equal
                  return false;
               }
            }
            else if (oValue != nValue)
            {  // default case for remaining objects
               return false;
            }
         }

         // all values are equal
         return true;
      }
      #endregion

      /// <summary>
      /// True when both references are the same (including both null) or left is non-null and
      /// IsEquivalent accepts right; a null left with a non-null right is false.
      /// </summary>
      public static bool CompareArrays(ArrayObject left, ArrayObject right)
      {
         return (left == right) || ((left != null) && left.IsEquivalent(right));
      }
      
      /// <summary>
      /// Element-wise, order-sensitive comparison; String.Compare without options is case-sensitive
      /// and uses the current culture.
      /// </summary>
      public static bool CompareStringArrays(StringArray left, StringArray right)
      {
         if(left == right)
         {
            return true;   
         }

         if(left == null || 
            right == null || 
            left.Count != right.Count)
         {
            return false;
         }
         
         for(int i = 0; i < left.Count; i++)
         {
            if(String.Compare(left[i], right[i]) != 0)   
            {
               return false;
            }
         }

         return true;
      }
      
      /// <summary>
      /// Check whether the given object represents a host system or not. 
      /// A host system can be either Vim.HostSTystem or Vim.ComputeResource but not Vim.ClusterComputeResource
      /// </summary>
      /// <param name="obj">The object that needs to be checked for host system</param>
      /// <returns>true,if the given object is of type HostSystem or ComputeResource but not ClusterComputeResource.
      /// false,otherwise</returns>
      public static bool IsHostSystem(object obj)
      {
         if ((obj is Vim.HostSystem) || ((obj is Vim.ComputeResource) && !(obj is Vim.ClusterComputeResource)))
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Grants only when the entity is non-null, the privilege is granted on it, and the method is
      /// not in disabledMethods. Passing null for disabledMethods skips the method check, which is
      /// how the folder branches test privilege alone.
      /// </summary>
      public static bool HasPrivilege(Vim.ManagedEntity entity, ReadOnlySet<MethodName> disabledMethods,
         MethodName method, PrivilegeId privId)
      {
         if (null == entity)
         {
            return false;
         }

         Service service = entity.Service;

         return CheckPrivilegeOnEntity(entity, privId) &&
            CheckDisabledMethods(disabledMethods, method);
      }

      /// <summary>
      /// A null set disables nothing, so the method counts as enabled.
      /// </summary>
      public static bool CheckDisabledMethods(ReadOnlySet<MethodName> disabledMethods, MethodName method)
      {
         if (disabledMethods != null && disabledMethods.Contains(method))
         {  // disabled
            return false;
         }
         else
         {  // not disabled
            return true;
         }
      }

      /// <summary>
      /// Reference comparison with the managed object of the inventory root; service.Inventory must
      /// be non-null.
      /// </summary>
      public static bool IsRootNode(Service service, ManagedObject mo)
      {
         return (mo == service.Inventory.Root.ManagedObject);
      }

      /// <summary>
      /// Builds each resource key by stripping spaces, parentheses and hyphens from the item's
      /// text, so "Very High (2)" becomes resPrefix + "VeryHigh2". The original item objects are
      /// replaced by the localized strings in the same order.
      /// </summary>
      public static void localizeComboValues(ComboBox cmb, string resPrefix)
      {
         string[] localizedItems = new string[cmb.Items.Count];
         for (int i = 0; i < cmb.Items.Count; i++)
         {
            string itemKey = cmb.Items[i].ToString().Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "");
            localizedItems[i] = Resource.GetStringDepricated(resPrefix + itemKey);
         }
         cmb.Items.Clear();
         cmb.Items.AddRange(localizedItems);
      }

      /// <summary>
      /// Returns false for a null entity, a disconnected service, and hosts; other types map to
      /// their own rename privilege. Type tests run in order and the first match decides, so a type
      /// matching both Folder and StoragePod takes the folder path. Folder checks ignore disabled
      /// methods, and the root folder needs the global settings privilege instead of folder rename.
      /// Unlisted types return false.
      /// </summary>
      public static bool HasRenameEnabled(Vim.ManagedEntity entity)
      {
         if (null == entity || !entity.Service.Connected)
         {
            return false;
         }

         Service service = entity.Service;
         PermissionsManager pMgr = service.PermissionsManager;

         //get all disabled commands across the service
         ReadOnlySet<MethodName> disabledMethods = pMgr.MethodsDisabledOnEntity(entity);

         if (entity is Vim.VirtualMachine)
         {  // VM or Template
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.VirtualMachine.Config.Rename);
         }

         if (IsHostSystem(entity))
         {  // hosts cannot be renamed
            return false;
         }

         if (entity is Vim.ClusterComputeResource)
         {  // Cluster
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.Host.Inventory.RenameCluster);
         }

         if (entity is Vim.Datacenter)
         {  // Datacenter
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.Datacenter.Rename);
         }

         if (entity is Vim.DistributedVirtualSwitch)
         {  // Distributed Virtual Switch
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.DVSwitch.Modify);
         }

         if (entity is Vim.Dvs.DistributedVirtualPortgroup)
         {  // Distributed Virtual Portgroup
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.DVPortgroup.Modify);
         }

         if (entity is Vim.VirtualApp)
         {  // vApp
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.VApp.Rename);
         }

         if (entity is Vim.ResourcePool)
         {  // Resource Pool
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.Resource.RenamePool);
         }

         if (entity is Vim.Folder)
         {
            if (IsRootNode(entity.Service, entity))
            {  // root folder requires global settings privilege
               return HasPrivilege(entity, null, null,
                  PrivilegeIds.Global.Settings);
            }
            return HasPrivilege(entity, null, null,
               PrivilegeIds.Folder.Rename);
         }

         if (entity is Vim.StoragePod)
         {  // StoragePod
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Rename,
               PrivilegeIds.Folder.Rename);
         }

         return false;
      }

      /// <summary>
      /// Decodes only the lowercase forms "%5c" and "%2f" before "%25", so one layer of escaping is
      /// undone: "%252f" has no "%2f" in it at first, then "%25" becomes "%" and the result is the
      /// literal "%2f".
      /// </summary>
      public static string ReformatWebCode(string original)
      {
         string result = original;
         result = result.Replace("%5c", "\\");
         result = result.Replace("%2f", "/");
         result = result.Replace("%25", "%");
         return result;
      }

      /// <summary>
      /// Index of childView in parent.Views by reference, or -1 when absent.
      /// </summary>
      public static int ChildViewIndex(ViewEx parent, ViewEx childView)
      {
         for (int i = 0; i < parent.Views.Count; i++)
         {
            if (parent.Views[i] == childView)
            {
               return i;
            }
         }
         return -1;
      }

      /// <summary>
      /// Counts come from the MultiServiceGroup holding the service; with no group the answer is 0.
      /// </summary>
      public static int GetNumberOfConnectedServices(Service service)
      {
         MultiServiceGroup group = ServiceManager.MultiServiceGroupFor(service);
         if (group == null)
         {
            return 0;
         }
         return group.ConnectedServices.Length;
      }

      public static int GetNumberOfDisconnectedServices(Service service)
      {
         MultiServiceGroup group = ServiceManager.MultiServiceGroupFor(service);
         if (group == null)
         {
            return 0;
         }
         return group.DisconnectedServices.Length;
      }

      /// <summary>
      /// First entry of the group's connected services, or null when there is no group or none is
      /// connected.
      /// </summary>
      public static Service GetFirstConnectedService(Service service)
      {
         MultiServiceGroup group = ServiceManager.MultiServiceGroupFor(service);
         if (group == null)
         {
            return null;
         }
         if (group.ConnectedServices.Length <= 0)
         {
            return null;
         }
         return group.ConnectedServices[0];
      }

      /// <summary>
      /// Only the first ViewIDs entry of each button is compared; returns -1 when no button
      /// matches.
      /// </summary>
      public static int TabButtonIndex(ViewEx view, ViewID viewId)
      {
         for (int i = 0; i < view.Buttons.Count; i++)
         {
            ViewID buttonViewId = view.Buttons[i].ViewIDs[0].ViewID;
            if (buttonViewId == viewId)
            {
               return i;
            }
         }
         return -1;
      }

      /// <summary>
      /// Matches the view's ViewID against the first ViewIDs entry of each button; null inputs or
      /// no match give null.
      /// </summary>
      public static ButtonEx LookupAssociatedTabButton(ViewEx view, ButtonExCollection buttons)
      {
         if (buttons == null || view == null)
         {
            return null;
         }

         ViewID viewId = view.ViewID;
         foreach (ButtonEx button in buttons)
         {
            ViewID buttonViewId = button.ViewIDs[0].ViewID;
            if (buttonViewId == viewId)
            {
               return button;
            }
         }
         return null;
      }

      /// <summary>
      /// Button IDs are compared with ordinal, case-sensitive equality.
      /// </summary>
      public static ButtonEx ButtonWithName(string btnName, ButtonExCollection buttons)
      {
         if (buttons == null || btnName == null)
         {
            return null;
         }

         foreach (ButtonEx button in buttons)
         {
            if (button.ID == btnName)
            {
               return button;
            }
         }
         return null;
      }

      /// <summary>
      /// Reverse of LookupAssociatedTabButton: uses the button's first ViewIDs entry to find the
      /// view.
      /// </summary>
      public static ViewEx LookupAssociatedTabView(ButtonEx tabBtn, ViewExCollection views)
      {
         if (views == null || tabBtn == null)
         {
            return null;
         }

         ViewID buttonViewId = tabBtn.ViewIDs[0].ViewID;
         foreach (ViewEx view in views)
         {
            if (view.ViewID == buttonViewId)
            {
               return view;
            }
         }
         return null;
      }

      /// <summary>
      /// Each pattern is cut to the text after its last dot and compared exactly, so {"*.vmx",
      /// "*.txt"} contains "txt" but not "TXT".
      /// </summary>
      public static bool HasExtension(string[] split, string extension)
      {
         for (int i = 0; i < split.Length; i++)
         {
            string pattern = split[i];
            int dotIndex = pattern.LastIndexOf(".");
            VpxDebug.Assert(dotIndex != -1);
            pattern = pattern.Substring(dotIndex + 1, pattern.Length - dotIndex - 1);
            if (pattern == extension)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Returns everything up to and including the last backslash, so "C:\a\b.txt" gives "C:\a\"
      /// and a name without a backslash gives "".
      /// </summary>
      public static string Location(string name)
      {
         return name.Substring(0, name.LastIndexOf("\\") + 1);
      }

      // returns 0 when the extension is not in the filter, 1 when it is and
      // its filter group lacks the type extension, 2 when the group has it
      public static int ValidFilterExtension(string filter, string fileExtension, string typeExtension)
      {
         if (fileExtension != null && fileExtension.Length > 0)
         {
            string[] filterParts = filter.Split('|');
            VpxDebug.Assert(filterParts.Length > 1);
            for (int i = 1; i < filterParts.Length; i += 2)
            {
               string[] patterns = filterParts[i].Split(';');
               for (int j = 0; j < patterns.Length; j++)
               {
                  string pattern = patterns[j];
                  int dotIndex = pattern.LastIndexOf(".");
                  VpxDebug.Assert(dotIndex != -1);
                  pattern = pattern.Substring(dotIndex + 1, pattern.Length - dotIndex - 1);
                  if (pattern == fileExtension)
                  {
                     if (HasExtension(patterns, typeExtension))
                     {
                        return 2;
                     }
                     return 1;
                  }
               }
            }
         }
         return 0;
      }

      /// <summary>
      /// FilterIndex is 1-based, so index i maps to pattern slot (i - 1) * 2 + 1 and the first
      /// pattern's extension is returned. With "A|*.ova;*.ovf|B|*.zip", index 1 gives "ova" and
      /// index 2 gives "zip".
      /// </summary>
      public static string GetFileDlgFilter(string filter, int index)
      {
         string extension = string.Empty;
         string[] parts = filter.Split('|');
         index = (index - 1) * 2 + 1;
         VpxDebug.Assert(index < parts.Length);
         extension = parts[index];
         parts = extension.Split(';');
         VpxDebug.Assert(parts.Length > 0);
         extension = parts[0];
         index = extension.LastIndexOf(".");
         VpxDebug.Assert(index != -1);
         extension = extension.Substring(index + 1, extension.Length - index - 1);
         return extension;
      }

      /// <summary>
      /// FileOk handler for a SaveFileDialog; setting e.Cancel keeps the dialog open. Steps run in
      /// order: trim the name part, normalize the extension against the chosen filter, write the
      /// name back, confirm overwriting an existing file, then check that it can be written.
      /// </summary>
      public static void OnDlgFileOk(object sender, CancelEventArgs e)
      {
         SaveFileDialog dlg = (SaveFileDialog)sender;
         string fileName = dlg.FileName;

         // strip leading spaces from the file name part
         int slashIndex = fileName.LastIndexOf('\\');
         // Only fires when the name part after the last backslash starts with a space; Trim then
         // removes spaces at both ends, so "C:\d\  a.txt " becomes "C:\d\a.txt".
         if (slashIndex != -1 && slashIndex != fileName.Length - 1 &&
            fileName.Substring(slashIndex + 1)[0] == ' ')
         {
            StringBuilder trimmedName = new StringBuilder(fileName.Substring(0, slashIndex + 1));
            trimmedName.Append(fileName.Substring(slashIndex + 1).Trim());
            fileName = trimmedName.ToString();
         }

         string typeExtension = GetFileDlgFilter(dlg.Filter, dlg.FilterIndex);
         if (!ValidateFileExtension(ref fileName, typeExtension, dlg.Filter))
         {
            e.Cancel = true;
            return;
         }

         // The dialog's FileName is reassigned only when normalization changed it, and later steps
         // read it back from the dialog.
         if (fileName != dlg.FileName)
         {
            dlg.FileName = fileName;
         }

         // The overwrite prompt defaults to the second button (No); any answer but Yes cancels.
         if (File.Exists(dlg.FileName) &&
            Dialogs.ShowWarning(string.Format(VpxClientCommonStrings.VpxClientCommon_Util_AlreadyExists, dlg.FileName),
               VpxClientCommonStrings.VpxClientCommon_Util_SaveAs,
               MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
         {
            e.Cancel = true;
            return;
         }

         if (!CanAccessFile(dlg.FileName))
         {
            e.Cancel = true;
         }
      }

      /// <summary>
      /// Text after the last dot, so "a.b.txt" gives "txt"; no dot gives "".
      /// </summary>
      public static string FileExtension(string fileName)
      {
         int length = fileName.Length;
         int dotIndex = fileName.LastIndexOf(".");
         if (dotIndex != -1)
         {
            return fileName.Substring(dotIndex + 1, length - dotIndex - 1);
         }
         return "";
      }

      /// <summary>
      /// Rejects null or empty names, a name part that starts with a dot, and a path ending in a
      /// backslash: "C:\d\.cfg" and "C:\d\" are false, "a.txt" is true.
      /// </summary>
      public static bool ValidFileName(string fileName)
      {
         if (fileName == "" || fileName == null)
         {
            return false;
         }

         int slashIndex = fileName.LastIndexOf('\\');
         if (slashIndex == -1 && fileName[0] == '.')
         {  // name starts with a dot
            return false;
         }

         if (slashIndex != -1)
         {
            if (slashIndex != fileName.Length - 1 && fileName.Substring(slashIndex + 1)[0] == '.')
            {  // name part starts with a dot
               return false;
            }
            if (slashIndex == fileName.Length - 1)
            {  // no name part
               return false;
            }
         }
         return true;
      }

      public static bool ValidateHostNameOrIp(string host)
      {
         string trimmedHost = host.Trim();
         if (trimmedHost.Length == 0)
         {
            return false;
         }

         UriHostNameType hostType = Uri.CheckHostName(trimmedHost);
         if (hostType == UriHostNameType.Unknown)
         {
            return false;
         }

         if (hostType == UriHostNameType.Dns)
         {
            // a dns name made only of numbers is an invalid ip address
            string[] labels = trimmedHost.Split('.');
            bool allNumeric = true;
            foreach (string label in labels)
            {
               int number = -1;
               if (!int.TryParse(label, out number))
               {
                  allNumeric = false;
                  break;
               }
            }
            if (allNumeric)
            {
               return false;
            }
         }
         else if (hostType == UriHostNameType.IPv4)
         {
            string[] quads = trimmedHost.Split('.');
            bool allZeroes = true;
            foreach (string quad in quads)
            {
               if (!ValidateQuad(quad, ref allZeroes))
               {
                  return false;
               }
            }
            if (allZeroes)
            {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// A non-zero parse clears bAllZeroes even when the value is out of range; the return value
      /// is the 0..255 range test, and text that does not parse returns false.
      /// </summary>
      private static bool ValidateQuad(string sValue, ref bool bAllZeroes)
      {
         int quad = -1;
         if (int.TryParse(sValue, out quad))
         {
            if (quad != 0)
            {
               bAllZeroes = false;
            }
            if (quad >= 0 && quad <= 255)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// An empty name or a file that does not exist passes without being touched. For an existing
      /// file, opening a StreamWriter on the path truncates it; in OnDlgFileOk this runs after the
      /// overwrite prompt was accepted. Any failure shows its message and returns false.
      /// </summary>
      public static bool CanAccessFile(string fileName)
      {
         if (fileName != "" && File.Exists(fileName))
         {
            try
            {
               StreamWriter writer = new StreamWriter(fileName);
               writer.Close();
            }
            catch (Exception ex)
            {
               Dialogs.ShowError(ex.Message);
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Uses the user's Personal folder, falls back to the startup path if that call throws, and
      /// appends a trailing backslash to any non-empty result.
      /// </summary>
      public static string GetFileStartupPath()
      {
         string path = string.Empty;
         try
         {
            path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
         }
         catch
         {
            path = Application.StartupPath;
         }

         if (path.Length > 0 && path[path.Length - 1] != '\\')
         {
            path = path + '\\';
         }
         return path;
      }

      /// <summary>
      /// False only when the last dot sits right after the last backslash, so the name part is
      /// empty: in "C:\d\.txt" both indexes are 5.
      /// </summary>
      public static bool FileNameExists(string fileName, int extensionIndex)
      {
         int nameStart = fileName.LastIndexOf("\\") + 1;
         if (nameStart == extensionIndex)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Normalizes fileName to end with typeExtension where needed, with typeExtension "ova" and
      /// filter "A|*.ova;*.ovf|B|*.zip": "vm" and "vm." become "vm.ova", "vm.ovf" is kept because
      /// its group also lists ova, "vm.zip" becomes "vm.ova", and "vm.1" becomes "vm.1.ova". An
      /// empty name returns false.
      /// </summary>
      public static bool ValidateFileExtension(ref string fileName, string typeExtension, string filter)
      {
         if (fileName.Length < 1)
         {
            return false;
         }

         int dotIndex = fileName.LastIndexOf(".");
         if (dotIndex != -1)
         {
            if (dotIndex == fileName.Length - 1)
            {  // name ends with a dot
               fileName = fileName + typeExtension;
            }
            else
            {
               string extension = fileName.Substring(dotIndex + 1, fileName.Length - dotIndex - 1);
               if (extension != typeExtension)
               {
                  int validExtension = ValidFilterExtension(filter, extension, typeExtension);
                  if (validExtension == 1)
                  {  // replace the extension
                     extension = fileName.Substring(0, dotIndex + 1);
                     fileName = extension + typeExtension;
                  }
                  else if (validExtension == 0)
                  {  // append the extension
                     fileName = fileName + "." + typeExtension;
                  }
               }
            }

            // dotIndex still refers to the original string; every rewrite above keeps the text
            // before that dot, so the check for an empty name part stays valid. ".ova" fails here
            // and shows the need-file-name error.
            if (!FileNameExists(fileName, dotIndex))
            {
               Dialogs.ShowError(VpxClientCommonStrings.VpxClientCommon_Util_NeedFileName,
                  VpxClientCommonStrings.VpxClientCommon_Util_Error);
               return false;
            }
         }
         else
         {
            fileName = fileName + "." + typeExtension;
         }
         return true;
      }

      /// <summary>
      /// A trailing dot gets the extension appended directly; anything else gets "." plus the
      /// extension, even when it already has one, so "a.txt" becomes "a.txt.ext".
      /// </summary>
      public static void AddFileExtension(ref string fileName, string extension)
      {
         int dotIndex = fileName.LastIndexOf(".");
         if (dotIndex != -1 && dotIndex == fileName.Length - 1)
         {
            fileName = fileName + extension;
            return;
         }
         fileName = fileName + "." + extension;
      }

      /// <summary>
      /// Measures with a Graphics created for the control and disposed afterwards, using the
      /// control's font.
      /// </summary>
      public static SizeF GetTextExtent(Control c, string text, bool antiAliasedText)
      {
         using (Graphics g = c.CreateGraphics())
         {
            return GetTextExtent(g, c.Font, text, antiAliasedText);
         }
      }

      /// <summary>
      /// Measures with text wrapped to width and rounds both dimensions up with Size.Ceiling; the
      /// anti-alias hint affects only the temporary Graphics.
      /// </summary>
      public static SizeF GetTextExtent(Control c, string text, bool antiAliasedText, int width)
      {
         using (Graphics g = c.CreateGraphics())
         {
            using (StringFormat format = new StringFormat())
            {
               format.Alignment = StringAlignment.Near;
               if (antiAliasedText)
               {
                  g.TextRenderingHint = TextRenderingHint.AntiAlias;
               }
               SizeF size = g.MeasureString(text, c.Font, width, format);
               return Size.Ceiling(size);
            }
         }
      }

      /// <summary>
      /// Measures without a layout bound and rounds up. With antiAliasedText the hint is set on the
      /// caller's Graphics and stays set after the call.
      /// </summary>
      public static SizeF GetTextExtent(Graphics g, Font font, string text, bool antiAliasedText)
      {
         using (StringFormat format = new StringFormat())
         {
            format.Alignment = StringAlignment.Near;
            if (antiAliasedText)
            {
               g.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
            SizeF size = g.MeasureString(text, font, PointF.Empty, format);
            return Size.Ceiling(size);
         }
      }

      /// <summary>
      /// Each call allocates a new 8.25-point Font, which belongs to the caller.
      /// </summary>
      public static Font CreateDefaultFont(FontStyle fs)
      {
         return new Font("Tahoma", 8.25f, fs);
      }

      /// <summary>
      /// AntiAliasedText is turned off before CalcSize, so the label's size is measured the way it
      /// is drawn; the label is added to c.Controls and returned.
      /// </summary>
      public static LabelEx AddLabel(Control c, int x, int y, string text, FontStyle fs, bool useDefaultFont)
      {
         LabelEx label = new LabelEx();
         label.Text = text;
         if (useDefaultFont)
         {
            label.Font = CreateDefaultFont(fs);
         }
         else
         {
            label.Font = new Font(label.Font, fs);
         }
         label.AntiAliasedText = false;
         label.Location = new Point(x, y);
         CalcSize(label, false, false);
         c.Controls.Add(label);
         return label;
      }

      /// <summary>
      /// Width is fixed by the caller and the height is one measured line of "A", so longer text is
      /// not given more lines.
      /// </summary>
      public static LabelEx AddLabel(Control c, int x, int y, string text, FontStyle fs, int width, bool useDefaultFont)
      {
         LabelEx label = new LabelEx();
         label.Text = text;
         if (useDefaultFont)
         {
            label.Font = CreateDefaultFont(fs);
         }
         else
         {
            label.Font = new Font(label.Font, fs);
         }
         label.AntiAliasedText = false;
         label.Location = new Point(x, y);
         SizeF lineSize = GetTextExtent(label, "A", false);
         label.Size = new Size(width, (int)lineSize.Height);
         c.Controls.Add(label);
         return label;
      }

      /// <summary>
      /// AutoSize makes the box take the loaded image's size.
      /// </summary>
      public static PictureBox CreatePictureBox(Control c, int x, int y, string imageName)
      {
         PictureBox pictureBox = new PictureBox();
         pictureBox.Image = Resource.GetImage(imageName);
         pictureBox.Location = new Point(x, y);
         pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
         c.Controls.Add(pictureBox);
         return pictureBox;
      }

      /// <summary>
      /// Only location, font and click handler are set; the caller supplies text and link ranges.
      /// The replacement font keeps the link label's existing style.
      /// </summary>
      public static LinkLabel CreateLinkLabel(Control c, int x, int y, LinkLabelLinkClickedEventHandler eventHandler)
      {
         LinkLabel linkLabel = new LinkLabel();
         linkLabel.Location = new Point(x, y);
         linkLabel.Font = CreateDefaultFont(linkLabel.Font.Style);
         linkLabel.LinkClicked += eventHandler;
         c.Controls.Add(linkLabel);
         return linkLabel;
      }

      /// <summary>
      /// extendText adds the width of one "A" as padding; the float size from GetTextExtent is cast
      /// to int.
      /// </summary>
      public static void CalcSize(Control c, bool antiAliasedText, bool extendText)
      {
         SizeF size = GetTextExtent(c, c.Text + (extendText ? "A" : ""), antiAliasedText);
         c.Size = new Size((int)size.Width, (int)size.Height);
      }

      /// <summary>
      /// A redraw of 0 suspends painting of the window and a non-zero value resumes it.
      /// </summary>
      public static void SetRedraw(IntPtr hWnd, uint redraw)
      {
         // 11 is WM_SETREDRAW
         WinUserCall.SendMessage(hWnd, 11, redraw, 0);
      }

      /// <summary>
      /// Replaces only '\n', so "a\r\nb" with ' ' becomes "a\r b"; null is left as is.
      /// </summary>
      public static void ReplaceNewLine(ref string s, char c)
      {
         if (s != null)
         {
            int newLineIndex = s.IndexOf('\n');
            if (newLineIndex != -1)
            {
               s = s.Replace('\n', c);
            }
         }
      }

      /// <summary>
      /// A null Tag gives null; any other tag must be a ColumnInfo, since the assert only fires in
      /// debug builds and the cast then throws.
      /// </summary>
      public static ColumnInfo GetColumnMetaData(ColumnHeader column)
      {
         if (column.Tag == null)
         {
            return null;
         }

         object tag = column.Tag;
         VpxDebug.Assert(tag is ColumnInfo, "header.Tag must be of type 'ColumnInfo'.");
         return (ColumnInfo)tag;
      }

      /// <summary>
      /// Reads s as seconds after 1/1/1970 in local time, converts to UTC and writes the seconds
      /// back. In a zone two hours ahead of UTC, "3600" becomes "-3600"; unparsable text is treated
      /// as 0 seconds, and an empty string is left unchanged.
      /// </summary>
      public static void ConvertToUniversalTime(ref string s)
      {
         if (s.Length > 0)
         {
            DateTime epoch = Convert.ToDateTime("1/1/1970");
            DateTime localTime;
            try
            {
               localTime = epoch.AddSeconds(Convert.ToDouble(s));
            }
            catch
            {
               localTime = epoch;
            }
            DateTime universalTime = localTime.ToUniversalTime();
            long seconds = (long)universalTime.Subtract(epoch).TotalSeconds;
            s = Convert.ToString(seconds);
         }
      }

      /// <summary>
      /// Parses with the current culture and NumberStyles.Integer: "  42 " gives 42, while "1,000",
      /// overflow, null or empty give defaultValue.
      /// </summary>
      public static int ConvertToInt32(string s, int defaultValue)
      {
         int value;
         if (!string.IsNullOrEmpty(s) &&
            int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
         {
            return value;
         }
         return defaultValue;
      }

      /// <summary>
      /// Same rules as ConvertToInt32 for a 64-bit result.
      /// </summary>
      public static long ConvertToInt64(string s, long defaultValue)
      {
         long value;
         if (!string.IsNullOrEmpty(s) &&
            long.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
         {
            return value;
         }
         return defaultValue;
      }

      /// <summary>
      /// Whole megabytes print with no decimals and fractions with two: 2097152 gives "2" and
      /// 1572864 gives "1.50"; showLabel wraps the number in the localized MB format.
      /// </summary>
      public static string ByteToMByte(long val, bool showLabel)
      {
         float megaBytes = val / 1024f / 1024f;
         int precision;
         int wholeMegaBytes = (int)megaBytes;
         if (megaBytes - wholeMegaBytes == 0f)
         {
            precision = 0;
         }
         else
         {
            precision = 2;
         }

         if (showLabel)
         {
            return string.Format(VpxClientCommonStrings.VpxClientCommon_Util_MBFormat, megaBytes.ToString("F" + precision));
         }
         return megaBytes.ToString("F" + precision);
      }

      /// <summary>
      /// Truncates toward zero, so 1572864 bytes gives 1.
      /// </summary>
      public static long BToMB(long val)
      {
         float megaBytes = val / 1024f / 1024f;
         return (long)megaBytes;
      }

      public static long MBToB(long val)
      {
         return val * 1024L * 1024L;
      }

      /// <summary>
      /// '%' is escaped first so the escapes added afterwards are not escaped again: "a/b%" becomes
      /// "a%2fb%25".
      /// </summary>
      public static string EscapeSpecialCharacters(string input)
      {
         string result = input.Replace("%", "%25");
         result = result.Replace("/", "%2f");
         result = result.Replace("\\", "%5c");
         return result;
      }

      /// <summary>
      /// Accepts upper- and lowercase hex and reverses EscapeSpecialCharacters: "a%2fb%25" gives
      /// "a%2fb%" and then "a/b%". Null or empty input is returned unchanged.
      /// </summary>
      public static string UnescapeSpecialCharacters(string input)
      {
         string result = input;
         if (!string.IsNullOrEmpty(result))
         {
            result = result.Replace("%25", "%");
            result = result.Replace("%2f", "/");
            result = result.Replace("%2F", "/");
            result = result.Replace("%5c", "\\");
            result = result.Replace("%5C", "\\");
         }
         return result;
      }

      /// <summary>
      /// Only events that carry a VM are changed: a trailing "\p" or "\s" is removed, and for "\s"
      /// the localized secondary label is appended, so "web\s" becomes "web " plus that label and
      /// "web\p" becomes "web". A null or empty name gives "".
      /// </summary>
      public static string ExtractEntityName(string eName, Vim.Event.Event e)
      {
         if (string.IsNullOrEmpty(eName))
         {
            return "";
         }

         string name = eName;
         if (e.Vm != null)
         {
            // strip the fault tolerance primary/secondary suffix
            if (eName.EndsWith("\\p") || eName.EndsWith("\\s"))
            {
               name = eName.Substring(0, eName.Length - 2);
            }
            if (eName.EndsWith("\\s"))
            {
               name = string.Format("{0} {1}", name, VpxClientCommonStrings.FaultTolerance_Inventory_Secondary);
            }
         }
         return name;
      }

      /// <summary>
      /// Intentionally empty; callers pass an exception here to discard it.
      /// </summary>
      public static void ConsumeException(Exception e)
      {
      }

      /// <summary>
      /// Asks the service's PermissionsManager whether privId is granted on the entity; a null
      /// entity is refused.
      /// </summary>
      public static bool CheckPrivilegeOnEntity(Vim.ManagedEntity entity, PrivilegeId privId)
      {
         if (null == entity)
         {
            return false;
         }

         Service service = entity.Service;
         if (!service.PermissionsManager.IsPrivilegeGrantedOnEntity(entity, privId))
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Without an inventory node the datastore counts as removable. Otherwise it is removable
      /// when at least one mounting host qualifies: the datastore is accessible or that host is
      /// connected, and with checkPrivileges the host-storage privilege is granted on that host. A
      /// node with no host mounts gives false.
      /// </summary>
      public static bool CanRemoveDatastore(Vim.Datastore ds, bool checkPrivileges)
      {
         bool canRemove = false;
         DatastoreNode dsNode = (DatastoreNode)ds.Service.Inventory.GetNode(ds);
         if (dsNode != null)
         {
            foreach (Vim.Datastore.HostMount hostMount in dsNode.Hosts)
            {
               Vim.HostSystem host = hostMount.Key;
               canRemove = dsNode.Accessible || IsHostConnected(host);
               if (canRemove)
               {
                  if (checkPrivileges)
                  {
                     canRemove = CheckPrivilegeOnEntity(host, PrivilegeIds.Host.Config.Storage);
                  }
               }
               if (canRemove)
               {
                  break;
               }
            }
         }
         else
         {
            canRemove = true;
         }
         return canRemove;
      }

      /// <summary>
      /// Connected only when the host's inventory node is a HostSystemNode in the connected state;
      /// a null host or missing node gives false.
      /// </summary>
      public static bool IsHostConnected(Vim.HostSystem host)
      {
         bool connected = false;
         if (host != null)
         {
            HostSystemNode hostNode = host.Service.Inventory.GetNode(host) as HostSystemNode;
            if (hostNode != null)
            {
               connected = hostNode.ConnectionState == Vim.HostSystem.ConnectionState.connected;
            }
         }
         return connected;
      }

      /// <summary>
      /// Depth-first search that includes the node itself and needs an exact type match, so
      /// subclasses of type do not count.
      /// </summary>
      public static bool InventoryHasChildOfType(InventoryTreeNode node, Type type)
      {
         if (node.ManagedObject.GetType() == type)
         {
            return true;
         }

         foreach (InventoryTreeNode child in node.childNodes)
         {
            if (InventoryHasChildOfType(child, type))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Point.Empty means "use the cursor", so a caller cannot convert the real point (0,0)
      /// through this helper.
      /// </summary>
      public static Point PointToClient(Control c, Point pt)
      {
         if (pt.IsEmpty)
         {
            pt = c.PointToClient(Cursor.Position);
         }
         else
         {
            pt = c.PointToClient(pt);
         }
         return pt;
      }

      /// <summary>
      /// Removes every space character, not only leading and trailing ones: "a b  c" gives "abc".
      /// The search restarts at the removed index because the next character has shifted into it;
      /// tabs are kept.
      /// </summary>
      public static string TrimSpaces(string text)
      {
         int searchStart = 0;
         int spaceIndex = -1;
         string result = text;
         do
         {
            spaceIndex = result.IndexOf(' ', searchStart);
            if (spaceIndex != -1)
            {
               result = result.Remove(spaceIndex, 1);
               searchStart = spaceIndex;
            }
         }
         while (spaceIndex != -1);
         return result;
      }

      /// <summary>
      /// Negative samples become the string "N/A"; for unit "percent" a sample is divided by 100 as
      /// a double, so 2534 becomes 25.34; other units keep the raw sample, so the list mixes types.
      /// </summary>
      public static ArrayList SeriesToArray(Vim.PerformanceManager.IntSeries series, string unit)
      {
         ArrayList values = new ArrayList(series.Value.Count);
         for (int i = 0; i < series.Value.Count; i++)
         {
            if (series.Value[i] < 0)
            {
               values.Add("N/A");
            }
            else if (unit == "percent")
            {
               values.Add(series.Value[i] / 100d);
            }
            else
            {
               values.Add(series.Value[i]);
            }
         }
         return values;
      }

      /// <summary>
      /// Declares argCount constructor parameters, all typed bool and all set to false.
      /// </summary>
      public static ViewConstructorProp InitMultiViewConstructorArgs(Type type, int argCount)
      {
         ViewConstructorProp prop = new ViewConstructorProp(type, ViewType.MultiView);
         prop.ArgTypes = new Type[argCount];
         prop.Args = new object[argCount];
         for (int i = 0; i < argCount; i++)
         {
            prop.ArgTypes[i] = typeof(bool);
            prop.Args[i] = false;
         }
         return prop;
      }

      #region RemoveCommand handling
      /// <summary>
      /// Checks the remove privilege and the destroy or unregister method for each type; the first
      /// matching type test decides. The root folder can never be removed, and folders check only
      /// the delete privilege. Datastores, networks and portgroups are not listed here and return
      /// false; they have their own removal paths.
      /// </summary>
      public static bool HasRemoveEnabled(Service service, Vim.ManagedEntity entity)
      {
         PermissionsManager pMgr = service.PermissionsManager;

         //get all disabled commands across the service
         ReadOnlySet<MethodName> disabledMethods = pMgr.MethodsDisabledOnEntity(entity);

         if (entity is Vim.VirtualMachine)
         {  // VM or Template
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.VirtualMachine.Unregister,
               PrivilegeIds.VirtualMachine.Inventory.Delete);
         }

         if (IsHostSystem(entity))
         {  // Host or Standalone Host - Bug#117907
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.Host.Inventory.RemoveHostFromCluster);
         }

         if (entity is Vim.ClusterComputeResource)
         {  // Cluster
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.Host.Inventory.DeleteCluster);
         }

         if (entity is Vim.Datacenter)
         {  // Datacenter       
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.Datacenter.Delete);
         }

         if (entity is Vim.VirtualApp)
         {  // vApp
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.VApp.Delete);
         }

         if (entity is Vim.ResourcePool)
         {  // Resource Pool
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.Resource.DeletePool);
         }

         if (entity is Vim.DistributedVirtualSwitch)
         {  // Distributed Virtual Switch
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.DVSwitch.Delete);
         }

         if (entity is Vim.Folder)
         {  //Find View or ManagedEntity Foldeg
            if (IsRootNode(service, entity))
            {  // Can't remove root folder
               return false;
            }
            else
            {
               return HasPrivilege(entity, null, null,
                  PrivilegeIds.Folder.Delete);
            }
         }

         if (entity is Vim.StoragePod)
         {  // Folder or StoragePod
            return HasPrivilege(entity, disabledMethods,
               MetaTypes.Vmomi.ManagedEntity.Destroy,
               PrivilegeIds.Host.Inventory.DeleteCluster);
         }

         // all other cases - we are safe
         return false;
      }

      /// <summary>
      /// Sets the confirmation text and caption for removing mo. Cluster is tested before
      /// ComputeResource and DistributedVirtualPortgroup before Network, so the more specific match
      /// wins. Single hosts and datacenters have their names formatted in, and a VM whose node is a
      /// template gets the template texts. An unrecognised type gets empty strings and asserts in
      /// debug builds.
      /// </summary>
      public static void GetWarningCaption(ManagedObject mo, bool multiple,
          out string warning, out string caption)
      {
         if (mo is Vim.ClusterComputeResource)
         {
            warning = VpxClientCommonStrings.UICommand_ClusterComputeResource_RemoveWarning;
            caption = VpxClientCommonStrings.UICommand_ClusterComputeResource_RemoveCaption;
         }
         else if (mo is Vim.ComputeResource || mo is Vim.HostSystem)
         {
            if (!multiple)
            {
               warning = String.Format(VpxClientCommonStrings.UICommand_HostSystem_RemoveWarning,
                  mo.Service.Inventory.Topology.NameOf((Vim.ManagedEntity)mo));
            }
            else
            {
               warning = VpxClientCommonStrings.UICommand_HostSystem_RemoveWarningMulti;
            }

            caption = VpxClientCommonStrings.UICommand_HostSystem_RemoveCaption;
         }
         else if (mo is Vim.Datacenter)
         {
            warning = VpxClientCommonStrings.UICommand_Datacenter_RemoveWarning;
            warning = String.Format(warning, mo.Service.Inventory.GetName(mo));

            caption = VpxClientCommonStrings.UICommand_Datacenter_RemoveCaption;
         }
         else if (mo is Vim.Datastore)
         {
            warning = VpxClientCommonStrings.UICommand_Datastore_RemoveWarning;

            caption = VpxClientCommonStrings.UICommand_Datastore_RemoveCaption;
         }
         else if (mo is Vim.StoragePod)
         {
            warning = VpxClientCommonStrings.UICommand_StoragePod_RemoveWarning;
            caption = VpxClientCommonStrings.UICommand_StoragePod_RemoveCaption;
         }
         else if (mo is Vim.Folder)
         {
            Vim.Folder folder = mo as Vim.Folder;

            Type childType = folder.Service.Inventory.Topology.ChildTypeOf(folder);

            // Folders of datastores or networks get a separate warning text from other folders.
            if (childType == typeof(Vim.Datastore) ||
               childType == typeof(Vim.Network))
            {
               warning = VpxClientCommonStrings.UICommand_Folder_DatastoreNetwork_RemoveWarning;
            }
            else
            {
               warning = VpxClientCommonStrings.UICommand_Folder_RemoveWarning;
            }

            caption = VpxClientCommonStrings.UICommand_Folder_RemoveCaption;
         }
         else if (mo is Vim.Dvs.DistributedVirtualPortgroup)
         {
            if (multiple)
            {
               warning = VpxClientCommonStrings.UICommand_DistributedVirtualPortgroups_RemoveWarning;
               caption = VpxClientCommonStrings.UICommand_DistributedVirtualPortgroups_RemoveCaption;
            }
            else
            {
               warning = VpxClientCommonStrings.UICommand_DistributedVirtualPortgroup_RemoveWarning;
               caption = VpxClientCommonStrings.UICommand_DistributedVirtualPortgroup_RemoveCaption;
            }
         }
         else if (mo is Vim.Network)
         {
            warning = VpxClientCommonStrings.UICommand_Network_RemoveWarning;
            caption = VpxClientCommonStrings.UICommand_Network_RemoveCaption;
         }
         else if (mo is Vim.VirtualApp)
         {
            warning = VpxClientCommonStrings.UICommand_VirtualApp_RemoveWarning;
            caption = VpxClientCommonStrings.UICommand_VirtualApp_RemoveCaption;
         }
         else if (mo is Vim.ResourcePool)
         {
            warning = VpxClientCommonStrings.UICommand_ResourcePool_RemoveWarning;
            caption = VpxClientCommonStrings.UICommand_ResourcePool_RemoveCaption;
         }
         else if (mo is Vim.DistributedVirtualSwitch)
         {
            warning = VpxClientCommonStrings.UICommand_EvtetoDistributedVirtualSwitch_RemoveWarning;
            caption = VpxClientCommonStrings.UICommand_EvtetoDistributedVirtualSwitch_RemoveCaption;
         }
         else if (mo is Vim.VirtualMachine)
         {  // is VM or Template
            VirtualMachineNode vmNode = mo.Service.Inventory.GetNode(mo) as VirtualMachineNode;
            if (vmNode != null && vmNode.IsTemplate)
            {
               warning = VpxClientCommonStrings.UICommand_Template_RemoveWarning;
               caption = VpxClientCommonStrings.UICommand_Template_RemoveCaption;
            }
            else
            {  // VM
               warning = VpxClientCommonStrings.UICommand_VirtualMachine_RemoveWarning;
               caption = VpxClientCommonStrings.UICommand_VirtualMachine_RemoveCaption;
            }
         }
         else
         {
            // we failed to recognize the managed object type
            warning = caption = "";
            VpxDebug.Assert(false, "No match found for managed object");
         }
      }

      /// <summary>
      /// Wraps the single entity in a list and runs the list overload.
      /// </summary>
      public static bool DestroyManagedEntity(Vim.ManagedEntity obj, CleanUpEntityResourcesDelegate cleanup)
      {
         return DestroyManagedEntity(new ArrayList(1) { obj }, cleanup);
      }

      /// <summary>
      /// Entities the user may not remove are dropped, with an error if none remain. The whole
      /// request stops if a connected cluster-member host is out of maintenance mode or a VM is
      /// powered on. After a confirmation defaulting to No, one batch task per node is issued and
      /// true is returned once they are started, not once they finish. Exceptions are shown and
      /// yield false.
      /// </summary>
      public static bool DestroyManagedEntity(ArrayList list, CleanUpEntityResourcesDelegate cleanup)
      {
         if (list != null && list.Count > 0)
         {
            // The service of the first item is used for the whole list, so every item must be a
            // ManagedObject from that service.
            Service service = ((ManagedObject)list[0]).Service;
            List<Vim.ManagedEntity> objList = new List<Vim.ManagedEntity>();

            // Check permission on selected objects!
            bool hasPriv = true;
            foreach (Vim.ManagedEntity mo in list)
            {
               if (!Helper.HasRemoveEnabled(service, mo))
               {
                  hasPriv = false;
                  continue;
               }

               objList.Add(mo);
            }
            // Okay, now that we have built our stuff, lets verify that it's actually valid
            if (objList.Count == 0)
            {  // no privileges for all selected VMs
               Dialogs.ShowError(VpxClientCommonStrings.Util_DestroyManagedEntity_AllListPrivilegesMissing,
                  VpxClientCommonStrings.NoPrivilege);
               return false;
            }

            // because we will always need to get the node we will just go ahead and get that info now, rather than
            // doing it as many as 3 separate times further down.
            InventoryTreeNode[] nodeArray = service.Inventory.GetNodes(objList.ToArray());

            // Any single failing node aborts the operation before the prompt, so nothing is
            // destroyed.
            foreach (InventoryTreeNode node in nodeArray)
            {
               // check: violation of maintanance mode or not in maintenance mode - Bug#121077
               if (node.Entity is Vim.HostSystem)
               {  // hostsystem
                  HostSystemNode hostNode = (HostSystemNode)node;

                  if (hostNode.ParentNode is ClusterNode)
                  { // cluster member
                     if (hostNode.InMaintenanceMode == false &&
                        hostNode.ConnectionState == Vim.HostSystem.ConnectionState.connected)
                     {  // not in maintenance mode and connected
                        Dialogs.ShowError(VpxClientCommonStrings.Common_Util_HostNotMaintainMode,
                           VpxClientCommonStrings.Common_Util_HostNotMaintainModeTitle);
                        return false;
                     }
                  }

               }

               // check: VM not pwr-off - Bug#115486
               //    (ds,network can't be desected without removing their)
               if (node.Entity is Vim.VirtualMachine)
               {  // VM
                  VirtualMachineNode vmNode = (VirtualMachineNode)node;

                  if (vmNode.PowerState == Vim.VirtualMachine.PowerState.poweredOn)
                  {  // a powered on vm is present in the list
                     Dialogs.ShowError(VpxClientCommonStrings.Common_Util_VmNotPoweredOff,
                        VpxClientCommonStrings.Common_Util_Warning);
                     return false;
                  }
               }
            }

            try
            {
               string caption = "";
               string warning = "";
               // Text comes from the first permitted object, and the plural form is chosen when
               // more than one object remains.
               GetWarningCaption(objList[0], objList.Count > 1, out warning, out caption);
               
               if (!hasPriv)
               {  // if not all VMs selected can be deleted - merge the messages
                  // When some items were dropped for privileges, a note is appended to the warning
                  // so the user knows part of the selection will be skipped.
                  string messageText = VpxClientCommonStrings.Util_DestroyManagedEntity_SomeListPrivilegeMissing;
                  warning += messageText;
               }

               if (Dialogs.ShowWarning(warning, caption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
               {
                  // if not all required privileges are present for all items permission error will be shown
                  TaskBatch tasks = new TaskBatch();
                  tasks.Title = VpxClientCommonStrings.TaskErrorTitle_Delete;

                  foreach (InventoryTreeNode node in nodeArray)
                  {
                     // The cleanup callback runs for each node before its destroy task is issued,
                     // including nodes skipped just after it.
                     if (cleanup != null)
                     {
                        cleanup(node.Entity);
                     }

                     // e_Host & parent_cluster & inmaintanace_mode or disconnected 
                     //    => cannot trigger task - Bug#117907
                     if (node.Entity is Vim.HostSystem && node.Parent is Vim.ClusterComputeResource)
                     {
                        HostSystemNode hostNode = (HostSystemNode)node;
                        if (hostNode.InMaintenanceMode == false &&
                           hostNode.ConnectionState == Vim.HostSystem.ConnectionState.connected)
                        {
                           continue;
                        }
                     }

                     BatchTaskInfo info = tasks.AddAsyncTask(node.Entity);

                     // When Inventory.GetType classifies the entity as Inventory.Types.Host, it is
                     // cast to Folder and UnregisterAndDestroy is used; every other entity gets
                     // Destroy. Both report to the batch through the task info's handler.
                     if (Inventory.GetType(node.Entity) == Inventory.Types.Host)
                     {
                        Vim.Folder folder = (Vim.Folder)node.Entity;
                        folder.UnregisterAndDestroy(new MethodInvocationReturnHandler(
                           info.InvocationHandler));
                     }
                     else
                     {
                        node.Entity.Destroy(new MethodInvocationReturnHandler(
                           info.InvocationHandler));
                     }
                  }

                  // Tells the batch that no more tasks will be added.
                  tasks.DoneAddingTasks();
                  return true;
               }
            }
            catch (Exception ex)
            {
               Dialogs.ShowException(ex);
            }
         }

         return false;
      }

      #endregion RemoveCommand handling

      #region Datastore Removal

      public static bool DestroyDatastore(Vim.Datastore ds)
      {
         return DestroyDatastore(new ArrayList(1) { ds });
      }

      /// <summary>
      /// Drops datastores that CanRemoveDatastore refuses, then drops any that still have hosts or
      /// VMs attached. A single-item request with attached hosts only gets a warning, while a
      /// longer list asks whether to continue. The final confirmation defaults to Yes, and each
      /// remaining datastore is destroyed with a synchronous Destroy call.
      /// </summary>
      public static bool DestroyDatastore(ArrayList list)
      {
         if (list == null || list.Count == 0)
         {
            return false;
         }

         ArrayList dsList = new ArrayList();

         bool hasPriv = true;
         foreach(Vim.Datastore ds in list)
         {
            // Check for host-level delete priv
            if (!Helper.CanRemoveDatastore(ds, true))
            {  // cannot delete
               hasPriv = false;
            }
            else
            {  // add to list
               dsList.Add(ds);
            }
         }

         if (dsList.Count == 0)
         {  // no privileges for all selected Datastores
            Dialogs.ShowError(VpxClientCommonStrings.Util_DestroyManagedEntity_AllListPrivilegesMissing,
               VpxClientCommonStrings.NoPrivilege);
            return false;
         }
         
         {
            bool hasConnectedHosts = false;

            // There is no real notification about whether a Datastore is still 
            // connected to any hosts. Whether an unmount operation will succeed
            // or not depends on the provisioning state of the Datastore.
            // So rely on Browse Datastore to decide whether Datastore may be safely removed
            // Bug#126676
            for (int i = 0; i < dsList.Count; i++)
            {
               // Hosts come from the inventory node when present, otherwise from a direct GetHost
               // call to the server.
               Vim.Datastore ds = (Vim.Datastore)dsList[i];

               Vim.Datastore.HostMountArray hosts = null;
               if (ds.Service.Inventory.Contains(ds))
               {
                  DatastoreNode dsNode = (DatastoreNode)ds.Service.Inventory.GetNode(ds);
                  if (dsNode != null)
                  {
                     hosts = dsNode.Hosts;
                  }
               }
               if (hosts == null)
               {
                  hosts = ds.GetHost(); 
               }

               Vim.VirtualMachineArray vms = ds.GetVm();
               if ((hosts != null && hosts.Count > 0) ||
                  (vms != null && vms.Count > 0))
               {
                  // Removing the current item shifts the rest left, so i is stepped back to
                  // revisit the same index: with [A, B, C] and B removed at 1, the next pass reads
                  // C at 1.
                  dsList.Remove(ds);
                  i--;

                  hasConnectedHosts = true; // disturbing are the hosts, not the vms
               }
            }

            if (hasConnectedHosts)
            {
               // Bug#73196 - shortcut for single local ds
               if (list.Count == 1)
               {  // single ds
                  Dialogs.ShowWarning(VpxClientCommonStrings.Common_Util_DatastoresCannotDelSingle,
                     VpxClientCommonStrings.Common_Util_Warning,
                     MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                  return false;
               }
               else
               {  // list of ds'es
                  DialogResult res = Dialogs.ShowWarning(VpxClientCommonStrings.Common_Util_DatastoresCannotDel,
                     VpxClientCommonStrings.Common_Util_Warning, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2);
                  if (res == DialogResult.No)
                  {  // cancel 
                     return false;
                  }
               }
            }

            // ALL remove conditions are verifed, what is left is our intentionally user steered removal
            try
            {
               string caption = "";
               string warning = "";
               // The caption is built from the first element of the original list, while the
               // plural form follows the filtered count.
               GetWarningCaption(list[0] as ManagedObject, (dsList.Count > 1), out warning, out caption);

               if (!hasPriv)
               {  // if not all VMs selected can be deleted - merge the messages
                  string messageText = VpxClientCommonStrings.Util_DestroyManagedEntity_SomeListPrivilegeMissing;
                  warning += messageText;
               }

               if (Dialogs.ShowWarning(warning, caption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
               {
                  // Bug#73196 - use ManagedEntity.Destroy() because Un/DestroyDatastore always fails
                  foreach (Vim.Datastore ds in dsList)
                  {
                     // The calls are synchronous; an exception stops the loop and is shown,
                     // leaving later datastores untouched.
                     ds.Destroy();
                  }
                  return true;
               }
            }
            catch (Exception ex)
            {
               Dialogs.ShowException(ex);
            }
         }

         return false;
      }
      #endregion //Datastore Removal

      #region Network Removal
      public static bool DestroyNetwork(Service service, Vim.Network obj)
      {
         ArrayList list = new ArrayList(1);
         list.Add(obj);
         return DestroyNetwork(service, list);
      }

      /// <summary>
      /// Same flow as DestroyDatastore, using the network delete privilege: networks with hosts or
      /// VMs are dropped, one warning asks whether to continue whenever any were dropped, and the
      /// remaining networks are destroyed synchronously after a confirmation defaulting to Yes.
      /// </summary>
      public static bool DestroyNetwork(Service service, ArrayList list)
      {
         if (list == null || list.Count == 0)
         {
            return false;
         }
         
         ArrayList nwList = new ArrayList();

         // Check permission on obj!
         bool hasPriv = true;
         foreach (Vim.Network nw in list)
         {
            if (!Helper.CheckPrivilegeOnEntity(nw, PrivilegeIds.Network.Delete))
            {
               hasPriv = false;
            }
            else
            {
               nwList.Add(nw);
            }
         }

         if (nwList.Count == 0)
         {  // no privileges for all selected networks
            Dialogs.ShowError(VpxClientCommonStrings.Util_DestroyManagedEntity_AllListPrivilegesMissing,
               VpxClientCommonStrings.NoPrivilege);
            return false;
         }
         {
            // There is no real notification about whether a network is still 
            // connected to any hosts. RefreshNetwork is not at all decisive about it.
            // Whether an unmount operation will succeed
            // or not depends on the provisioning state of the network.
            // So rely on Browse network to decide whether network may be safely removed
            bool hasConnectedHosts = false;
            for (int i = 0; i < nwList.Count; i++)
            {
               Vim.Network nw = (Vim.Network)nwList[i];

               Vim.HostSystemArray hosts = nw.GetHost();
               Vim.VirtualMachineArray vms = nw.GetVm();
               if ((hosts != null && hosts.Count > 0) ||
                  (vms != null && vms.Count > 0))
               {
                  // Same step-back as in DestroyDatastore, keeping i on the element that moved
                  // into the removed slot.
                  nwList.Remove(nw);
                  i--;
                  hasConnectedHosts = true; // disturbing are the hosts, not the vms
               }
            }

            if (hasConnectedHosts)
            {
               DialogResult res = Dialogs.ShowWarning(VpxClientCommonStrings.Common_Util_NetworksCannotDel,
                  VpxClientCommonStrings.Common_Util_Warning, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2);
               if (res == DialogResult.No)
               {
                  return false;
               }
            }

            // ALL remove conditions are verifed, what is left is the intentionally user steered removal
            try
            {
               string caption = "";
               string warning = "";
               GetWarningCaption(list[0] as ManagedObject, (nwList.Count > 1), out warning, out caption);

               if (!hasPriv)
               {
                  string messageText = VpxClientCommonStrings.Util_DestroyManagedEntity_SomeListPrivilegeMissing;
                  warning += messageText;
               }

               if (Dialogs.ShowWarning(warning, caption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
               {
                  // Should be only regular nw/acl_change issues
                  // Still use ManagedEntity.Destroy()
                  foreach (Vim.Network nw in nwList)
                  {
                     nw.Destroy();
                  }
                  return true;
               }
            }
            catch (Exception ex)
            {
               Dialogs.ShowException(ex);
            }
         }

         return false;
      }
      #endregion Network Removal

      #region Uplink portgroup verfification
      /// <summary>
      /// Alias of IsUplinkPortGroup.
      /// </summary>
      public static bool IsUplinkPort(Vim.Dvs.DistributedVirtualPortgroup sourcePG)
      {
         return IsUplinkPortGroup(sourcePG);
      }

      /// <summary>
      /// True when the portgroup carries UPLINK_PG_TAG (case-insensitive) or is, by reference, one
      /// of the uplink portgroups of its switch in the topology. Any exception is traced and the
      /// answer is false.
      /// </summary>
      public static bool IsUplinkPortGroup(Vim.Dvs.DistributedVirtualPortgroup dvPg)
      {
         if (dvPg != null)
         {
            try
            {
               // uplink portgroups carry a system tag
               Vim.TagArray tags = dvPg.Service.ManagedEntityTagsManager.TagsFor(dvPg);
               if (tags != null)
               {
                  foreach (Vim.Tag tag in tags)
                  {
                     if (tag != null && tag.Key.Equals(UPLINK_PG_TAG, StringComparison.InvariantCultureIgnoreCase))
                     {
                        return true;
                     }
                  }
               }

               // otherwise check the uplink portgroups of the owning switch
               Vim.DistributedVirtualSwitch dvs = dvPg.Service.Inventory.Topology.DvsOf(dvPg);
               if (dvs != null)
               {
                  Vim.Dvs.DistributedVirtualPortgroupArray uplinkPortgroups = dvs.Service.Inventory.Topology.UplinkPortgroupsOf(dvs);
                  if (uplinkPortgroups != null)
                  {
                     foreach (Vim.Dvs.DistributedVirtualPortgroup uplinkPg in uplinkPortgroups)
                     {
                        if (dvPg == uplinkPg)
                        {
                           return true;
                        }
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               Log.Trace(ex);
            }
         }
         return false;
      }
      #endregion // Uplink Verrification

      #region SMB-VC instance check

      /// <summary>
      /// Only a VcService with a multi-host inventory can qualify. The field whose name matches
      /// SMB_VC_INSTANCE_CUSTOM_FIELD case-insensitively is looked up on the root node's custom
      /// values, fetched from the server when the node has none cached. A string value is parsed
      /// with Boolean.TryParse, which ignores case and surrounding whitespace; anything else gives
      /// false.
      /// </summary>
      public static bool IsSmbInstaceService(Service service)
      {
         if (service == null || service.Inventory == null || !(service is VcService) || service.Inventory.IsSingleHost)
         {
            return false;
         }

         VcService vcService = service as VcService;

         InventoryTreeNode node = service.Inventory.Root;

         // retrieve the custom field if present
         if (vcService.CustomFields != null)
         {
            foreach (Vim.CustomFieldsManager.FieldDef fieldDef in vcService.CustomFields)
            {
               if (string.Compare(fieldDef.Name, VpxClientCommon.Util.Helper.SMB_VC_INSTANCE_CUSTOM_FIELD, true) == 0)
               {
                  Vim.CustomFieldsManager.ValueArray values = node.CustomValue;
                  if (values == null)
                  {
                     values = node.Entity.GetCustomValue();
                  }

                  if (values != null)
                  {
                     foreach (Vim.CustomFieldsManager.Value val in values)
                     {
                        if (val.Key == fieldDef.Key)
                        {
                           if (val is Vim.CustomFieldsManager.StringValue)
                           {
                              string isSMBInstance = ((Vim.CustomFieldsManager.StringValue)val).Value;
                              bool retVal = false;
                              if (Boolean.TryParse(isSMBInstance, out retVal))
                              {
                                 return retVal;
                              }
                              else
                              {
                                 return false;
                              }
                           }
                        }
                     }
                  }
                  else
                  {
                     return false;
                  }
               }
            }
         }

         return false;
      }

      #endregion

      #region DVPortGroup and DVS Remove & Rename Command support

      /// <summary>
      /// Every condition must hold, evaluated left to right: the entity has a portgroup node, its
      /// switch supports portgroup operations, it is not an uplink portgroup, and the portgroup
      /// delete privilege is granted.
      /// </summary>
      public static bool ShowRemoveCommandInDVPortGroup(Vim.ManagedEntity mo)
      {
         if (mo == null)
         {
            return false;
         }

         DVPortgroupNode dvpgNode = mo.Service.Inventory.GetNode<DVPortgroupNode>(mo);

         return dvpgNode != null 
            && IsDvPgOperationsSupported(dvpgNode.Dvs) 
            && ! IsUplinkPortGroup(mo as Vim.Dvs.DistributedVirtualPortgroup) 
            &&  CheckPrivilegeOnEntity(mo, PrivilegeIds.DVPortgroup.Delete);
      }

      /// <summary>
      /// A non-switch entity becomes null through the as-cast and is refused by
      /// IsDvsOperationsSupported.
      /// </summary>
      public static bool ShowRemoveCommandInDVS(Vim.ManagedEntity mo)
      {
         if (mo == null)
         {
            return false;
         }

         return IsDvsOperationsSupported(mo as Vim.DistributedVirtualSwitch) 
            && CheckPrivilegeOnEntity(mo, PrivilegeIds.DVSwitch.Delete);
      }

      public static bool ShowRenameCommandInDVS(Vim.ManagedEntity mo)
      {
         if (mo == null)
         {
            return false;
         }

         return IsDvsOperationsSupported(mo as Vim.DistributedVirtualSwitch)
            && CheckPrivilegeOnEntity(mo, PrivilegeIds.DVSwitch.Modify);
      }

      public static bool ShowRenameCommandInDVPg(Vim.ManagedEntity mo)
      {
         if (mo == null)
         {
            return false;
         }

         DVPortgroupNode dvpgNode = mo.Service.Inventory.GetNode<DVPortgroupNode>(mo);

         return dvpgNode != null 
            && IsDvPgOperationsSupported(dvpgNode.Dvs) 
            && CheckPrivilegeOnEntity(mo, PrivilegeIds.DVPortgroup.Modify);
      }

      /// <summary>
      /// Uses the cached capability when the switch node has one; while it is unknown the answer is
      /// true, so commands stay visible until the capability loads. A null switch gives false.
      /// </summary>
      public static bool IsDvsOperationsSupported(Vim.DistributedVirtualSwitch dvs)
      {
         if (dvs == null)
         {
            return false;
         }

         // need to go async from the UI thread, if capability value is still not set
         DVSNode dvsNode = dvs.Service.Inventory.GetNode<DVSNode>(dvs);
         if (dvsNode != null && dvsNode.Capability != null && dvsNode.Capability.DvsOperationSupported != null)
         {  // know the answer already  - no need to call backend host service
            return dvsNode.Capability.DvsOperationSupported.Value;
         }

         return true;
      }

      /// <summary>
      /// Same rule as IsDvsOperationsSupported for the portgroup-operations capability.
      /// </summary>
      public static bool IsDvPgOperationsSupported(Vim.DistributedVirtualSwitch dvs)
      {
         if (dvs == null)
         {
            return false;
         }

         // need to go async from the UI thread, if capability value is still not set
         DVSNode dvsNode = dvs.Service.Inventory.GetNode<DVSNode>(dvs);
         if (dvsNode != null && dvsNode.Capability != null && dvsNode.Capability.DvPortGroupOperationSupported != null)
         {  // know the answer already  - no need to call backend host service
            return dvsNode.Capability.DvPortGroupOperationSupported.Value;
         }

         return true;
      }

      /// <summary>
      /// Same rule for the port-operations capability.
      /// </summary>
      public static bool IsDvPortOperationsSupported(Vim.DistributedVirtualSwitch dvs)
      {
         if (dvs == null)
         {
            return false;
         }

         // need to go async from the UI thread, if capability value is still not set
         DVSNode dvsNode = dvs.Service.Inventory.GetNode<DVSNode>(dvs);
         if (dvsNode != null && dvsNode.Capability != null && dvsNode.Capability.DvPortOperationSupported != null)
         {  // know the answer already  - no need to call backend host service

            return dvsNode.Capability.DvPortOperationSupported.Value;
         }

         return true;
      }

      #region Destroy Command handling

      /// <summary>
      /// Wraps the single portgroup in a list and runs the list overload.
      /// </summary>
      public static bool DestroyDvPortGroup(Vim.Dvs.DistributedVirtualPortgroup dvPg)
      {
         return DestroyDvPortGroups(new List<Vim.Dvs.DistributedVirtualPortgroup> { dvPg });
      }

      /// <summary>
      /// One property-collector request reads the Vm property of every selected portgroup, and any
      /// non-empty VM array marks them as in use. If that read throws, it is traced and treated as
      /// no VMs. After one confirmation, each portgroup is destroyed asynchronously with AsyncError
      /// reporting failures, and true is returned once the calls are issued.
      /// </summary>
      public static bool DestroyDvPortGroups(List<Vim.Dvs.DistributedVirtualPortgroup> portgroups)
      {
         if (portgroups == null || portgroups.Count == 0)
         {
            return false;
         }

         // Check if there are any VMs assigned to selected portgroups         
         // property collector allows to get them all at once
         Vim.Core.PropertyCollector.FilterSpecArray fsa = new Vim.Core.PropertyCollector.FilterSpecArray();
         Vim.Core.PropertyCollector.FilterSpec fSpec = new Vim.Core.PropertyCollector.FilterSpec();
         fsa.Append(fSpec);
         fSpec.ObjectSet = new Vim.Core.PropertyCollector.ObjectSpecArray();
         foreach (Vim.Dvs.DistributedVirtualPortgroup pg in portgroups)
         {
            Vim.Core.PropertyCollector.ObjectSpec oSpec = new Vim.Core.PropertyCollector.ObjectSpec();
            oSpec.Obj = pg;
            fSpec.ObjectSet.Append(oSpec);
         }
         // The Vm property path is reached through the Network meta type, the portgroup's property
         // path being cast to it.
         fSpec.PropSet = PropertyCollectorOps.ToPropSpecs(new PropertyPath[] { 
            ((MetaTypes.Vmomi.Network)MetaTypes.Vmomi.Dvs.DistributedVirtualPortgroup.PropertyPath).Vm });

         bool hasAssignedVMs = false;
         
         // All portgroups are read through the first portgroup's service.
         Service service = portgroups[0].Service;
         Vim.Core.PropertyCollector.ObjectContentArray ocArray = null;

         try
         {
            ocArray = service.UpdatesManager.PropertyCollector.RetrieveContents(fsa);
            foreach (Vim.Core.PropertyCollector.ObjectContent oc in ocArray)
            {
               if (oc.Obj is Vim.Dvs.DistributedVirtualPortgroup && oc.PropSet != null)
               {
                  foreach (Vim.DynamicProperty prop in oc.PropSet)
                  {
                     if (prop.Val is Vim.VirtualMachineArray && (prop.Val as Vim.VirtualMachineArray).Count > 0)
                     {
                        hasAssignedVMs = true;
                        break;
                     }
                  }
                  if (hasAssignedVMs == true)
                     break;
               }
            }
         }
         catch (Exception ex)
         {
            Log.Trace(ex); // retrieveContents does not throw an exception for missing dynamic prop
         }

         if (!WarnUserOnPortgroupDelete(portgroups, hasAssignedVMs))
         {
            return false;
         }

         // go!
         try
         {
            foreach (Vim.Dvs.DistributedVirtualPortgroup mo in portgroups)
            {
               mo.Destroy(new MethodInvocationReturnHandler(AsyncError.Handler));
            }
            return true;
         }
         catch (Exception ex)
         {
            Dialogs.ShowException(ex);
         }

         return false;
      }

      /// <summary>
      /// Shows exactly one prompt, defaulting to No: the in-use warning when VMs are attached,
      /// otherwise the generic text from GetWarningCaption. Only a No answer returns false.
      /// </summary>
      private static bool WarnUserOnPortgroupDelete(List<Vim.Dvs.DistributedVirtualPortgroup> portgroups, bool hasAssignedVMs)
      {
         bool isFirstPrompt = true;
         bool isMultiDelete = portgroups.Count > 1;

         if (hasAssignedVMs)
         {
            // warn about delete when VMs have been assigned
            string caption;
            string warning;

            if (isMultiDelete)
            {
               caption = VpxClientCommonStrings.UICommand_DistributedVirtualPortgroups_RemoveCaption;
               warning = VpxClientCommonStrings.VpxClientCommon_Util_DVPortGroupsInUseWarning;
            }
            else
            {
               caption = VpxClientCommonStrings.UICommand_DistributedVirtualPortgroup_RemoveCaption;
               warning = VpxClientCommonStrings.VpxClientCommon_Util_DVPortGroupInUseWarning;
            }
            
            if (Dialogs.ShowWarning(warning, caption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
               return false;
            }
            isFirstPrompt = false;
         }

         if (isFirstPrompt)
         {
            string caption;
            string warning;

            GetWarningCaption(portgroups[0], isMultiDelete, out warning, out caption);

            if (Dialogs.ShowWarning(warning, caption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
               return false;
            }
         }
         return true;
      }
      #endregion

      #endregion DVPortGroup Command Support

      #region DRS HA PropertyIDs

      /// <summary>
      /// A cluster gives null, a standalone compute resource gives its host node, and any other
      /// node is cast to HostSystemNode, which throws for other node types. An object missing from
      /// the inventory gives null.
      /// </summary>
      public static HostSystemNode GetHostSystemNode(Service service, ManagedObject obj)
      {
         InventoryTreeNode treeNode = service.Inventory.GetNode(obj);
         if (treeNode != null)
         {
            HostSystemNode hostNode;
            if (treeNode.ManagedObject is Vim.ClusterComputeResource)
            {
               hostNode = null;
            }
            else if (treeNode.ManagedObject is Vim.ComputeResource)
            {
               hostNode = ((ComputeResourceNode)treeNode).HostSystemNode;
            }
            else
            {
               hostNode = (HostSystemNode)treeNode;
            }
            return hostNode;
         }
         return null;
      }

      /// <summary>
      /// obj must resolve to a host node, since the result of GetHostSystemNode is read without a
      /// null check.
      /// </summary>
      public static bool HostInMaintenanceMode(Service service, object obj)
      {
         HostSystemNode node = GetHostSystemNode(service, (ManagedObject)obj);
         return (node.InMaintenanceMode);
      }
      #endregion DRS HA PropertyIDs

      #region Settings
      /// <summary>
      /// A stored value outside [TasksEventsMinPageSize, TasksEventsGlobalPageSize] or one
      /// Convert.ToInt32 rejects falls back to the default: "5" and "abc" give 100, while "500"
      /// gives 500.
      /// </summary>
      public static int GetTasksEventsPageSize()
      {
         string result = string.Empty;
         RegKey.GetPreferencesProp(Helper.TasksEventsPageSizeKey, ref result);

         if (result != null && result != string.Empty)
         {
            try
            {
               int value = Convert.ToInt32(result);
               if (value < Helper.TasksEventsMinPageSize || value > Helper.TasksEventsGlobalPageSize)
               {  // leave the default value
                  value = Helper.TasksEventsDefaultPageSize;
               }
               return value;
            }
            catch
            {  // ignore wrong setting
            }
         }

         return Helper.TasksEventsDefaultPageSize;
      }

      /// <summary>
      /// Returns the stored preference text, or an empty string when none is stored.
      /// </summary>
      public static string GetRetrieveContents()
      {
         string initialValue = string.Empty;
         RegKey.GetPreferencesProp(Helper.RetrieveContentsKey, ref initialValue);
         if (initialValue == null)
         {
            initialValue = string.Empty;
         }
         return initialValue;
      }

      /// <summary>
      /// Same clamping as the page size, over [MapsMaxObjectsMin, MapsMaxObjectsMax] with
      /// MapsMaxObjectsDefault as the fallback.
      /// </summary>
      public static int GetMapsMaxDiplayedObjects()
      {
         string result = string.Empty;
         RegKey.GetPreferencesProp(Helper.MapsMaxObjectsKey, ref result);
         int value;
         if (!string.IsNullOrEmpty(result) && int.TryParse(result, out value))
         {
            if (value < Helper.MapsMaxObjectsMin || value > Helper.MapsMaxObjectsMax)
            {  // leave the default value
               return Helper.MapsMaxObjectsDefault;
            }
            return value;
         }
         return Helper.MapsMaxObjectsDefault;
      }
      #endregion

      #region ComboBox and ListBox manipulation

      /// <summary>
      /// Widens the drop-down to the widest measured item and never narrows it. The DisplayMember
      /// property is looked up on the first item's type and read from every item, and a value that
      /// is not a non-empty string falls back to ToString.
      /// </summary>
      public static void ShrinkwrapDropdown(ComboBox cb)
      {
         // shrink wrap the drop down
         int maxWidth = cb.DropDownWidth;
         Graphics g = cb.CreateGraphics();
         PropertyInfo propInfo = null;
         if (!string.IsNullOrEmpty(cb.DisplayMember) &&
            cb.Items.Count > 0)
         {
            propInfo = cb.Items[0].GetType().GetProperty(cb.DisplayMember);
         }
         foreach (object obj in cb.Items)
         {
            string ddSection = string.Empty;
            if (propInfo != null)
            {
               ddSection = (propInfo.GetValue(obj, null)) as String;
            }
            if (string.IsNullOrEmpty(ddSection))
            {
               ddSection = obj.ToString();
            }
            SizeF newSize = g.MeasureString(ddSection, cb.Font);
            if (maxWidth < (int)newSize.Width)
            {
               maxWidth = (int)newSize.Width;
            }
         }
         if (cb.DropDownWidth < maxWidth)
         {
            cb.DropDownWidth = maxWidth;
         }
         g.Dispose();
      }

      /// <summary>
      /// Returns the first VMFS volume whose Uuid equals id exactly, or null; fsvInfo and its
      /// MountInfo must be non-null.
      /// </summary>
      public static Vim.Host.VmfsVolume FindVmfsVolume(string id, Vim.Host.FileSystemVolumeInfo fsvInfo)
      {
         Vim.Host.VmfsVolume vmfsVolume = null;
         foreach (Vim.Host.FileSystemMountInfo fsmi in fsvInfo.MountInfo)
         {
            if(fsmi.Volume is Vim.Host.VmfsVolume)
            {
               Vim.Host.VmfsVolume temp = (Vim.Host.VmfsVolume)fsmi.Volume;
               if(temp.Uuid == id)
               {
                  vmfsVolume = temp;
                  break;
               }
            }
         }
         return vmfsVolume;
      }
      
      /// <summary>
      /// Same match as FindVmfsVolume but returns that mount's MountInfo, and tolerates a null
      /// fsvInfo or MountInfo by returning null.
      /// </summary>
      public static Vim.Host.MountInfo FindMountInfo(string id, Vim.Host.FileSystemVolumeInfo fsvInfo)
      {
         Vim.Host.MountInfo mountInfo = null;
         if(fsvInfo != null && fsvInfo.MountInfo != null) 
         {
            foreach (Vim.Host.FileSystemMountInfo fsmi in fsvInfo.MountInfo)
            {
               if(fsmi.Volume is Vim.Host.VmfsVolume)
               {
                  Vim.Host.VmfsVolume temp = (Vim.Host.VmfsVolume)fsmi.Volume;
                  if(temp.Uuid == id)
                  {
                     mountInfo = fsmi.MountInfo;
                     break;
                  }
               }
            }
         }
         return mountInfo;
      }
      #endregion

      #region Data Store Hardware Acceleration Status

      /**
       * This function returns the hardware acceleration status from a FileSystemMountInfo.
       **/
      public static string GetHardwareAccelerationStatus(Vim.Host.FileSystemMountInfo fsmi)
      {
         if(fsmi.VStorageSupport == null)
         {
            //for existing esx hosts. older than 4.1. This should never happen.
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_NotSupported;
         }
         else if(fsmi.VStorageSupport.ToLower() == Vim.Host.FileSystemMountInfo.VStorageSupportStatus.vStorageSupported.ToString().ToLower())
         {
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_Supported;
         }
         else if(fsmi.VStorageSupport.ToLower() == Vim.Host.FileSystemMountInfo.VStorageSupportStatus.vStorageUnsupported.ToString().ToLower())
         {
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_NotSupported;
         }
         else if(fsmi.VStorageSupport.ToLower() == Vim.Host.FileSystemMountInfo.VStorageSupportStatus.vStorageUnknown.ToString().ToLower())
         {
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_Unknown;
         }
         else
         {
            VpxDebug.Assert(false, "Unknown VStorageSupportStatus");
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_Unknown;
         }
      }

      /**
       * This function returns the hardware acceleration status from a ScsiLun.
       **/
      public static string GetHardwareAccelerationStatus(Vim.Host.ScsiLun scsiLun)
      {
         if (scsiLun.VStorageSupport == null)
         {
            //for existing esx hosts. older than 4.1. This should never happen.
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_NotSupported;
         }
         else if (scsiLun.VStorageSupport.ToLower() == Vim.Host.ScsiLun.VStorageSupportStatus.vStorageSupported.ToString().ToLower())
         {
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_Supported;
         }
         else if (scsiLun.VStorageSupport.ToLower() == Vim.Host.ScsiLun.VStorageSupportStatus.vStorageUnsupported.ToString().ToLower())
         {
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_NotSupported;
         }
         else if (scsiLun.VStorageSupport.ToLower() == Vim.Host.FileSystemMountInfo.VStorageSupportStatus.vStorageUnknown.ToString().ToLower())
         {
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_Unknown;
         }
         else
         {
            VpxDebug.Assert(false, "Unknown VStorageSupportStatus");
            return VpxClientCommonStrings.Datastore_HardwareAccelerationStatus_Unknown;
         }
      }
      #endregion
      
      #region Topology
      /// <summary>
      /// False only when the topology is a Topology2 that is not yet constructed; no inventory or
      /// another topology type counts as constructed.
      /// </summary>
      public static bool IsServiceTopologyConstructed(Service service)
      {
         if (service.Inventory == null)
         {
            return true;
         }

         Topology2 topo = service.Inventory.Topology as Topology2;
         if (topo == null || topo.Constructed)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Requires a topology node that already has both a name and a parent; a null entity gives
      /// false.
      /// </summary>
      public static bool DoesEntityExistsInTopology(Vim.ManagedEntity entity)
      {
         if (null == entity)
         {
            return false;
         }

         TopologyNode node = entity.Service.Inventory.Topology.GetNode(entity);
         if (node != null && node.Name != null &&
             node.Parent != null)
         {  // no need to ask for the parent, it's enough to know
            // it's already constructed in the topo tree
            return true;
         }

         return false;
      }

      // gets true when an entity's node is in toposphere but the name is not queried
      public static bool EntityNameCachedInTopology(Vim.ManagedEntity entity)
      {
         TopologyNode node = entity.Service.Inventory.Topology.GetNode(entity);
         if (node != null && node.Name != null)
         {
            return true;
         }
         return false;
      }

      // returns true when a service with async topo construction has still
      // not added an entity
      public static bool EntityStillNotInTopology(Vim.ManagedEntity entity)
      {
         if (null != entity &&
            !Helper.DoesEntityExistsInTopology(entity) &&
            !Helper.IsServiceTopologyConstructed(entity.Service))
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Tries the cached topology first. Only when none is found and the topology is still being
      /// built does it log and make a blocking GetResourcePool call, taking the first result; with
      /// a constructed topology and no cached child it returns null without asking the server.
      /// </summary>
      public static Vim.ResourcePool GetAnyChildResourcePoolFor(Vim.ResourcePool rp)
      {
         Vim.ResourcePool childResourcePool = Utils.AnyChildOfType<Vim.ResourcePool>(rp);
         if (childResourcePool == null &&
             !Helper.IsServiceTopologyConstructed(rp.Service))
         {
            // the service does not construct the topology as a whole, only nodes individually once needed
            // if no children RP are found in the topo cache, go ask the service
            Utils.LogBlockingTopologyCall(rp.Service);
            Vim.ResourcePoolArray childResourcePools = rp.GetResourcePool();
            if (childResourcePools != null &&
               childResourcePools.Count > 0)
            {
               childResourcePool = childResourcePools[0];
            }
         }
         return childResourcePool;
      }
      #endregion // Topology
            
      #region Alarms
      /// <summary>
      /// Localized enabled or disabled text for an alarm-actions column.
      /// </summary>
      public static string GetAlarmActionsColumnText(bool enabledActions)
      {
         return GetEnabledColumnText(enabledActions);
      }

      private static string GetEnabledColumnText(bool enabled)
      {
         string enabledText = string.Empty;
         if (enabled)
         {
            enabledText = VpxClientCommonStrings.DatastoreList_AlarmState_Enabled;
         }
         else
         {
            enabledText = VpxClientCommonStrings.DatastoreList_AlarmState_Disabled;
         }
         return enabledText;
      }
      #endregion // Alarms

      #region Vm Folder Removal
      /// <summary>
      /// The mode comes from the first folder only. In VM folder mode a custom dialog asks and also
      /// supplies RemoveFiles; otherwise a generic warning defaulting to No is shown.
      /// userCancelsRemove holds true when the dialog returned Yes, and removal proceeds only then.
      /// Tracing the flags: a dialog with RemoveFiles false leads to UnregisterAndDestroy and one
      /// with true leads to Destroy, while non-VM mode always uses Destroy.
      /// </summary>
      public static bool RemoveFolderMulti(ArrayList folders)
      {
         if (folders == null || folders.Count < 1)
         {
            return false;
         }

         try
         {
            //since folders in the Vm folder view all contain the same entity type we can just check the first one
            bool isVmFolderMode = (Inventory.GetType((ManagedObject)folders[0]) == Inventory.Types.Host);

            bool userCancelsRemove = false;
            bool removeFiles = true;
            bool multiSelect = (folders.Count > 1);
            if (isVmFolderMode)
            {
               // Warn use about removing virtual machine files associated with this folder
               using (FormRemoveVmFolder dlg = new FormRemoveVmFolder(multiSelect))
               {
                  userCancelsRemove = ((dlg.ShowDialog() == DialogResult.Yes) ? true : false);
                  removeFiles = !dlg.RemoveFiles;
               }
            }
            else
            {
               string caption;
               string warning;
               GetWarningCaption(folders[0] as ManagedObject, multiSelect, out warning, out caption);

               // Warn user about removing
               userCancelsRemove = (Dialogs.ShowWarning(warning, caption,
                   MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) == DialogResult.Yes);
            }

            if (!userCancelsRemove)
            {
               return false;
            }

            foreach (Vim.Folder folder in folders)
            {
               // If not removeFiles, we must use Folder.Destroy()
               // Otherwise (if removeFiles), use Folder.UnregisterAndDestroy()
               if (isVmFolderMode && removeFiles != false)
               {
                  folder.UnregisterAndDestroy(UiCommands.ReturnHandler.TaskDelegate);
               }
               else
               {
                  folder.Destroy(UiCommands.ReturnHandler.TaskDelegate);
               }
            }

            return true;
         }
         catch (Exception ex)
         {
            Dialogs.ShowException(ex);
         }

         return false;
      }
      #endregion // //Vm Folder Removal

      #region Status
      /// <summary>
      /// Maps the four known statuses to localized list texts; any other value also gives the
      /// Unknown text.
      /// </summary>
      public static string GetStatusText(Vim.ManagedEntity.Status status)
      {
         switch (status)
         {
            case Vim.ManagedEntity.Status.red:
               return VpxClientCommonStrings.VpxClientCommon_ListViewData_Status_Alert;

            case Vim.ManagedEntity.Status.yellow:
               return VpxClientCommonStrings.VpxClientCommon_ListViewData_Status_Warning;

            case Vim.ManagedEntity.Status.green:
               return VpxClientCommonStrings.VpxClientCommon_ListViewData_Status_Normal;

            case Vim.ManagedEntity.Status.gray:
               return VpxClientCommonStrings.VpxClientCommon_ListViewData_Status_Unknown;
         }

         VpxDebug.Assert(true, "The provided status wasn't valid.");
         return VpxClientCommonStrings.VpxClientCommon_ListViewData_Status_Unknown;
      }
      #endregion // Status

      /// <summary>
      /// Callback that DestroyManagedEntity invokes for each entity just before issuing its destroy
      /// task.
      /// </summary>
      public delegate void CleanUpEntityResourcesDelegate(Vim.ManagedEntity entity);
   }
}
