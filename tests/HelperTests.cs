/*
 * Tests the client helpers on the sample server. They cover naming entities and task targets,
 * event categories, the server summary, the rules that allow rename and remove, fault-tolerance
 * roles and disk compliance, finding the machine the client runs in, and formatting and validating
 * values. Tests change the server with Set, WithholdPrivilege or real tasks, then check that the
 * helpers follow the change. Tasks run to completion through Finish, which pumps callbacks until
 * the task succeeds or fails.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using StandInServer;
using VirtualInfrastructure;
using VmomiSupport;
using VpxClientCommon;
using VpxClientCommon.Util;
using Xunit;
using Ev = Vmomi.Event;

namespace Tests
{
   /// <summary>The helpers: describing, allowing, fault tolerance and the client's own VM, formatting and validating.</summary>
   public class HelperTests
   {
      /// <summary>Runs the task to its end, pumping the server's callbacks; its final info.</summary>
      private static Vmomi.TaskInfo Finish(Vmomi.Task task)
      {
         // Waits for either end state, so callers that need a failure check State_ themselves; a
         // task that never ends times out and fails the assert.
         Assert.True(Ui.PumpUntil(() => task.GetInfo().State_ == Vmomi.TaskInfo.State.success ||
                                        task.GetInfo().State_ == Vmomi.TaskInfo.State.error));
         return task.GetInfo();
      }

      #region 8. Describe objects, tasks and events

      [Fact]
      public void EntityTextNamesAnObjectOrTheParentThatStandsForIt()
      {
         Server server = Sample.Load();
         Vmomi.Datacenter lab = server.Find<Vmomi.Datacenter>("Lab");
         Vmomi.ClusterComputeResource cluster = server.Find<Vmomi.ClusterComputeResource>("Cluster-A");
         string name, type;

         // Ordinary entities give their own name and a readable type name.
         EntityHelper.GetEntityText(server.Find<Vmomi.VirtualMachine>("web-01"), out name, out type);
         Assert.Equal(new[] { "web-01", "Virtual Machine" }, new[] { name, type });
         EntityHelper.GetEntityText(server.Find<Vmomi.Folder>("Web"), out name, out type);
         Assert.Equal(new[] { "Web", "Folder" }, new[] { name, type });
         EntityHelper.GetEntityText(server.Find<Vmomi.Dvs.DistributedVirtualPortgroup>("dv-prod"), out name, out type);
         Assert.Equal(new[] { "dv-prod", "Distributed Port Group" }, new[] { name, type });

         // The hidden folders of a datacenter and the root pool of a cluster are named by their parent.
         EntityHelper.GetEntityText((Vmomi.Folder)server.Read(lab, "vmFolder"), out name, out type);
         Assert.Equal(new[] { "Lab", "Datacenter" }, new[] { name, type });
         EntityHelper.GetEntityText(cluster.GetResourcePool(), out name, out type);
         Assert.Equal(new[] { "Cluster-A", "Cluster" }, new[] { name, type });
         // Null gives two empty strings rather than throwing.
         EntityHelper.GetEntityText(null, out name, out type);
         Assert.Equal(new[] { "", "" }, new[] { name, type });
      }

      [Fact]
      public void TaskTargetFollowsMaskedSecondaryAndRemovedEntities()
      {
         Server server = Sample.Load();
         Vmomi.ClusterComputeResource cluster = server.Find<Vmomi.ClusterComputeResource>("Cluster-A");
         Vmomi.VirtualMachine secondary = server.Find<Vmomi.VirtualMachine>("db-01 (secondary)");
         Vmomi.VirtualMachine web02 = server.Find<Vmomi.VirtualMachine>("web-02");

         // A task on the cluster's hidden root pool links to the cluster.
         Vmomi.TaskInfo renamePool = Finish(cluster.GetResourcePool().Rename("Root"));
         // GetTaskTarget returns a nullable; .Value throws when it is null, so this also asserts
         // that a target was found.
         EventHelper.TaskTargetResult target = EventHelper.GetTaskTarget(renamePool).Value;
         Assert.Same(cluster, target.Entity);
         Assert.Equal("Cluster-A", target.DisplayName);
         Assert.True(target.EntityExists);
         Assert.Equal("Rename", EventHelper.GetTaskDescription(renamePool));

         // A failed task on a secondary machine names it as the secondary.
         Vmomi.TaskInfo renameSecondary = Finish(secondary.Rename("db-01"));
         Assert.Equal(Vmomi.TaskInfo.State.error, renameSecondary.State_);
         target = EventHelper.GetTaskTarget(renameSecondary).Value;
         Assert.Same(secondary, target.Entity);
         // The display name is the secondary's own name put into the EventHelper_SecondaryVm
         // template.
         Assert.Equal(string.Format(VpxClientCommonStrings.EventHelper_SecondaryVm, "db-01 (secondary)"), target.DisplayName);

         // The target of a destroy is gone afterwards but keeps its name.
         Vmomi.TaskInfo destroy = Finish(web02.Destroy());
         target = EventHelper.GetTaskTarget(destroy).Value;
         Assert.Same(web02, target.Entity);
         Assert.False(target.EntityExists);
         Assert.Equal("web-02", target.DisplayName);
         Assert.Equal("Destroy", EventHelper.GetTaskDescription(destroy));
      }

      [Fact]
      public void EventCategoryComesFromTheServerOrTheEventsOwnSeverity()
      {
         Server server = Sample.Load();
         // The first rename succeeds and records a VmRenamedEvent; the second fails because web-02
         // exists, which records a task.failed EventEx.
         Finish(server.Find<Vmomi.VirtualMachine>("build-01").Rename("build-02"));
         Finish(server.Find<Vmomi.VirtualMachine>("web-01").Rename("web-02"));
         // Single below asserts exactly one event of each kind among the first 100 collected.
         Ev.Event[] events = server.EventManager.CreateCollector(new Ev.EventFilterSpec()).ReadNext(100).ToArray();

         EventHelper.EventCategoryResult renamed = EventHelper.GetEventCategory(server.Service, events.OfType<Ev.VmRenamedEvent>().Single());
         // The renamed event's category and its lowercase label come from the server's event
         // description.
         Assert.Equal(Ev.EventDescription.EventCategory.info, renamed.ID);
         Assert.Equal("info", renamed.Label);

         // The failed task's EventEx gets its category from its severity, with the label "Error".
         EventHelper.EventCategoryResult failed = EventHelper.GetEventCategory(server.Service, events.OfType<Ev.EventEx>().Single(e => e.EventTypeId == "task.failed"));
         Assert.Equal(Ev.EventDescription.EventCategory.error, failed.ID);
         Assert.Equal("Error", failed.Label);

         // An unrecognized severity maps to the unknown category.
         EventHelper.EventCategoryResult odd = EventHelper.GetEventCategory(server.Service, new Ev.EventEx { Severity = "critical" });
         Assert.Equal(Ev.EventDescription.EventCategory.unknown, odd.ID);
         Assert.Equal("Unknown", odd.Label);
      }

      [Fact]
      public void VirtualCenterSummaryNamesTheServerItsAddressAndVersion()
      {
         Server server = Sample.Load();
         Assert.Equal("mgmt-server", Helper.GetRootDisplayableName(server.RootFolder));
         // The summary joins the root's name, the host with the product name, the version and the
         // build.
         Assert.Equal("mgmt-server, localhost Management Server, 1.0.0, 1001", Helper.GetVirtualCenterSummary(server.Service));

         // A single host is named by its address; a bracketed IPv6 address is shown compressed, once.
         server.IsSingleHost = true;
         // The brackets are dropped and the zero groups compressed, so "[fd00:0:0:0:0:0:0:2]"
         // shows as "fd00::2".
         server.Host = "[fd00:0:0:0:0:0:0:2]";
         Assert.Equal("fd00::2", Helper.GetRootDisplayableName(server.Service));
         // For a single host the address already names the root, so it appears once, with no
         // separate root name before it.
         Assert.Equal("fd00::2 Management Server, 1.0.0, 1001", Helper.GetVirtualCenterSummary(server.Service));
         // A null service gives an empty summary.
         Assert.Equal("", Helper.GetVirtualCenterSummary(null));
      }

      #endregion

      #region 9. Whether a command is allowed

      [Fact]
      public void RenameAndRemoveFollowTheGrantedPrivilegesAndDisabledMethods()
      {
         Server server = Sample.Load();
         Service service = server.Service;
         Vmomi.VirtualMachine web01 = server.Find<Vmomi.VirtualMachine>("web-01");
         Vmomi.VirtualMachine web02 = server.Find<Vmomi.VirtualMachine>("web-02");
         Vmomi.VirtualMachine build01 = server.Find<Vmomi.VirtualMachine>("build-01");

         // The sample withholds the delete privilege on build-01 only.
         Assert.False(Helper.HasRemoveEnabled(service, build01));
         // Remove is refused on build-01 because the sample withholds its delete privilege, while
         // rename there is still allowed.
         Assert.False(Helper.CheckPrivilegeOnEntity(build01, PrivilegeIds.VirtualMachine.Inventory.Delete));
         Assert.True(Helper.HasRenameEnabled(build01));
         Assert.True(Helper.HasRemoveEnabled(service, web02));
         Assert.True(Helper.CheckPrivilegeOnEntity(web02, PrivilegeIds.VirtualMachine.Inventory.Delete));

         // A privilege withheld on a folder holds for what is in it.
         server.WithholdPrivilege("VirtualMachine.Config.Rename", server.Find<Vmomi.Folder>("Web"));
         Assert.False(Helper.HasRenameEnabled(web01));
         Assert.True(Helper.HasRenameEnabled(build01));

         // A method the entity disables refuses the command though the privilege is granted.
         server.Set(web02, "disabledMethod", new StringArray(new[] { "Unregister" }));
         Assert.False(Helper.HasRemoveEnabled(service, web02));
         // Disabling the Rename method refuses rename the same way.
         server.Set(build01, "disabledMethod", new StringArray(new[] { "Rename" }));
         Assert.False(Helper.HasRenameEnabled(build01));
      }

      [Fact]
      public void HostsAndTheRootFolderHaveTheirOwnRules()
      {
         Server server = Sample.Load();
         Vmomi.HostSystem host = server.Find<Vmomi.HostSystem>("host-01.lab.local");
         Vmomi.Folder web = server.Find<Vmomi.Folder>("Web");

         // A host cannot be renamed but can be removed; the root folder can be renamed but never
         // removed.
         Assert.False(Helper.HasRenameEnabled(host));
         Assert.True(Helper.HasRemoveEnabled(server.Service, host));
         Assert.False(Helper.HasRemoveEnabled(server.Service, server.RootFolder));
         Assert.True(Helper.HasRenameEnabled(server.RootFolder));

         // Renaming the root folder takes the global settings privilege, not the folder one.
         server.WithholdPrivilege("Global.Settings");
         Assert.False(Helper.HasRenameEnabled(server.RootFolder));
         Assert.True(Helper.HasRenameEnabled(web));
         // Withholding Folder.Rename, here with no entity given, now refuses renaming an ordinary
         // folder.
         server.WithholdPrivilege("Folder.Rename");
         Assert.False(Helper.HasRenameEnabled(web));
      }

      [Fact]
      public void DistributedSwitchCommandsFollowPrivilegesUplinksAndCapability()
      {
         Server server = Sample.Load();
         Vmomi.DistributedVirtualSwitch dvs = server.Find<Vmomi.DistributedVirtualSwitch>("dvSwitch-1");
         Vmomi.Dvs.DistributedVirtualPortgroup prod = server.Find<Vmomi.Dvs.DistributedVirtualPortgroup>("dv-prod");
         Vmomi.Dvs.DistributedVirtualPortgroup uplinks = server.Find<Vmomi.Dvs.DistributedVirtualPortgroup>("dvSwitch-1-uplinks");

         Assert.True(Helper.ShowRemoveCommandInDVS(dvs));
         Assert.True(Helper.ShowRenameCommandInDVS(dvs));
         Assert.True(Helper.ShowRemoveCommandInDVPortGroup(prod));
         Assert.True(Helper.ShowRenameCommandInDVPg(prod));
         // The uplink portgroup cannot be removed even though dv-prod, with the same privileges,
         // can.
         Assert.True(Helper.IsUplinkPortGroup(uplinks));
         Assert.False(Helper.ShowRemoveCommandInDVPortGroup(uplinks));

         // Withholding delete on dv-prod refuses its remove only; rename is still allowed.
         server.WithholdPrivilege("DVPortgroup.Delete", prod);
         Assert.False(Helper.ShowRemoveCommandInDVPortGroup(prod));
         Assert.True(Helper.ShowRenameCommandInDVPg(prod));

         // A switch that says it does not support the operations refuses them whatever the privileges.
         server.Set(dvs, "capability", new Vmomi.Dvs.DVSCapability { DvsOperationSupported = false, DvPortGroupOperationSupported = false });
         Assert.False(Helper.ShowRemoveCommandInDVS(dvs));
         Assert.False(Helper.ShowRenameCommandInDVS(dvs));
         Assert.False(Helper.ShowRenameCommandInDVPg(prod));
         // Port operations are judged apart from the two capability flags set to false, so they
         // are still reported as supported.
         Assert.True(Helper.IsDvPortOperationsSupported(dvs));
      }

      #endregion

      #region 10. Fault tolerance and the client's own machine

      [Fact]
      public void FaultToleranceRolesAndStatesOfTheSampleMachines()
      {
         Server server = Sample.Load();
         Vmomi.VirtualMachine primary = server.Find<Vmomi.VirtualMachine>("db-01");
         Vmomi.VirtualMachine secondary = server.Find<Vmomi.VirtualMachine>("db-01 (secondary)");
         Vmomi.VirtualMachine web01 = server.Find<Vmomi.VirtualMachine>("web-01");

         Assert.True(VmHelper.IsPrimaryVm(primary));
         Assert.False(VmHelper.IsSecondaryVm(primary));
         Assert.True(VmHelper.IsSecondaryVm(secondary));
         Assert.False(VmHelper.IsFtVm(web01));
         // Primary and secondary each resolve to the other; a secondary has no secondary of its
         // own, so null.
         Assert.Same(secondary, VmHelper.GetSecondaryVm(primary));
         Assert.Same(primary, VmHelper.GetPrimaryVm(secondary));
         Assert.Null(VmHelper.GetSecondaryVm(secondary));
         Assert.True(VmHelper.IsVmInFtState(primary, Vmomi.VirtualMachine.FaultToleranceState.running));

         Vmomi.VirtualMachineArray machines = new Vmomi.VirtualMachineArray();
         machines.Append(web01);
         machines.Append(secondary);
         // With web-01 and a secondary listed, the call with only the second flag set finds a
         // fault-tolerant machine and the one with only the first set does not.
         Assert.False(VmHelper.CheckForFtEnabledMachine(machines, true, false));
         Assert.True(VmHelper.CheckForFtEnabledMachine(machines, false, true));
         machines.Append(primary);
         // The primary is running, so no primary differs from running, while one does differ from
         // needSecondary.
         Assert.False(VmHelper.CheckForPrimaryMachineInDifferentState(machines, Vmomi.VirtualMachine.FaultToleranceState.running));
         Assert.True(VmHelper.CheckForPrimaryMachineInDifferentState(machines, Vmomi.VirtualMachine.FaultToleranceState.needSecondary));

         // A role whose state says fault tolerance is not configured does not count.
         Vmomi.Vm.RuntimeInfo runtime = (Vmomi.Vm.RuntimeInfo)((Vmomi.Vm.RuntimeInfo)server.Read(primary, "runtime")).ValueClone();
         runtime.FaultToleranceState = Vmomi.VirtualMachine.FaultToleranceState.notConfigured;
         server.Set(primary, "runtime", runtime);
         Assert.False(VmHelper.IsPrimaryVm(primary));
         Assert.False(VmHelper.IsFtVm(primary));

         // The multi-issue fault-tolerance fault is recognized, while an unrelated NoPermission
         // fault is not.
         Assert.True(VmHelper.IsFtMutiFault(new Vmomi.Fault.VmFaultToleranceOpIssuesList()));
         Assert.False(VmHelper.IsFtMutiFault(new Vmomi.Fault.NoPermission()));
      }

      [Fact]
      public void OnlyThickEagerlyScrubbedDisksAreFaultToleranceCompliant()
      {
         Server server = Sample.Load();
         Vmomi.VirtualMachine build01 = server.Find<Vmomi.VirtualMachine>("build-01");

         Assert.False(VmHelper.CheckIfVmIsFtCompliant(server.Find<Vmomi.VirtualMachine>("web-01")));   // thin disk
         Assert.False(VmHelper.CheckIfVmIsFtCompliant(server.Find<Vmomi.VirtualMachine>("db-01")));    // no disk
         Assert.True(VmHelper.CheckIfVmIsFtCompliant(build01));                                           // thick, scrubbed (the file says)

         Vmomi.Vm.ConfigInfo config = (Vmomi.Vm.ConfigInfo)build01.GetConfig().ValueClone();
         // Clears the eager-scrub flag on every disk of build-01, leaving them thick but not
         // scrubbed.
         foreach (Vmomi.Vm.Device.VirtualDisk disk in config.Hardware.Device.OfType<Vmomi.Vm.Device.VirtualDisk>()) {
            ((Vmomi.Vm.Device.VirtualDisk.FlatVer2BackingInfo)disk.Backing).EagerlyScrub = false;
         }
         server.Set(build01, "config", config);
         Assert.False(VmHelper.CheckIfVmIsFtCompliant(build01));                                          // thick, not scrubbed
      }

      /// <summary>Gives the machine one network card with the MAC, and the guest's report of it with the addresses (none: no report).</summary>
      private static void SetNic(Server server, Vmomi.VirtualMachine vm, string mac, params string[] guestIps)
      {
         // Keeps every device except network cards and adds a single card, so the machine ends
         // with exactly one MAC.
         Vmomi.Vm.ConfigInfo config = (Vmomi.Vm.ConfigInfo)vm.GetConfig().ValueClone();
         Vmomi.Vm.Device.VirtualDeviceArray devices = new Vmomi.Vm.Device.VirtualDeviceArray();
         foreach (Vmomi.Vm.Device.VirtualDevice d in config.Hardware.Device.Where(d => !(d is Vmomi.Vm.Device.VirtualEthernetCard))) {
            devices.Append(d);
         }
         // The card's MAC keeps the caller's case, uppercase in the test, while the guest report
         // below lowercases it; the helper has to match them regardless of case.
         devices.Append(new Vmomi.Vm.Device.VirtualEthernetCard { Key = 4000, Label = "Network adapter 1", MacAddress = mac });
         config.Hardware.Device = devices;
         server.Set(vm, "config", config);

         // With no addresses, the guest's Net list is left empty rather than null.
         Vmomi.Vm.GuestInfo guest = new Vmomi.Vm.GuestInfo { Net = new Vmomi.Vm.GuestInfo.NicInfoArray() };
         if (guestIps.Length > 0) {
            guest.Net.Append(new Vmomi.Vm.GuestInfo.NicInfo { MacAddress = mac.ToLowerInvariant(), IpAddress = new StringArray(guestIps) });
         }
         server.Set(vm, "guest", guest);
      }

      [Fact]
      public void ClientRunsInTheMachineWhoseCardIsThisComputersOwn()
      {
         // Picks this computer's first non-loopback card with a six-byte MAC and an IPv4 address;
         // First throws if there is none.
         NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().First(n =>
            n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6 &&
            n.GetIPProperties().UnicastAddresses.Cast<UnicastIPAddressInformation>().Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
         // Formats the MAC as colon-separated uppercase hex pairs, as the server stores a card's
         // address.
         string mac = string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
         string ip = nic.GetIPProperties().UnicastAddresses.Cast<UnicastIPAddressInformation>()
            .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();

         Server server = Sample.Load();
         Vmomi.VirtualMachine web02 = server.Find<Vmomi.VirtualMachine>("web-02");
         // web-01 has no card with this computer's MAC.
         Assert.False(VmHelper.IsVIClientVM(server.Service, server.Find<Vmomi.VirtualMachine>("web-01")));

         SetNic(server, web02, mac, ip);
         Assert.True(VmHelper.IsVIClientVM(server.Service, web02));

         // The guest reports an address this computer does not have on that card.
         SetNic(server, web02, mac, "198.51.100.77");
         Assert.False(VmHelper.IsVIClientVM(server.Service, web02));

         // Without a report from the guest the card's MAC alone decides.
         SetNic(server, web02, mac);
         Assert.True(VmHelper.IsVIClientVM(server.Service, web02));
         // A MAC that is not this computer's fails once there is no guest report.
         SetNic(server, web02, "02:00:00:bb:00:99");
         Assert.False(VmHelper.IsVIClientVM(server.Service, web02));
      }

      #endregion

      #region 11. Format and validate

      [Fact]
      public void StorageAndMegabytesAreFormattedInTheirUnits()
      {
         CultureInfo culture = Thread.CurrentThread.CurrentCulture;
         // Invariant culture makes the decimal separator "."; the finally block restores the
         // thread's culture.
         Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
         try {
            // 2048 MB at base 1024 climbs to 2 GB and shows one decimal: "2.0 GB".
            Assert.Equal("2.0 GB", Helper.Format.Storage(2048, 1, "m", null, "B", 1024));
            // With "m" as the target prefix, 1.5 GB is held at megabytes: 1.5 × 1024 = 1536, shown
            // with two decimals.
            Assert.Equal("1536.00 MB", Helper.Format.Storage(1.5f, 2, "g", "m", "B", 1024));
            Assert.Equal("512 B", Helper.Format.Storage(512, 0, null, null, "B", 1024));
            // Passing false drops the unit and leaves only the number.
            Assert.Equal("2.0", Helper.Format.Storage(2048, 1, "m", null, "B", 1024, false));
            // At base 1000, 1500 kbps climbs to 1.5 Mbps, written with no space before the unit.
            Assert.Equal("1.5Mbps", Helper.Format.Storage(1500, 1, "k", null, "bps", 1000));

            // 2097152 / 1048576 = 2 MB with the unit; 1572864 / 1048576 = 1.5, shown as "1.50"
            // with no unit.
            Assert.Equal("2 MB", Helper.ByteToMByte(2097152, true));
            Assert.Equal("1.50", Helper.ByteToMByte(1572864, false));
         } finally {
            Thread.CurrentThread.CurrentCulture = culture;
         }
      }

      [Fact]
      public void CompareVersionsOrdersVersionsSectionBySection()
      {
         Assert.Equal(0, Helper.CompareVersions("4.1", "4.1"));
         Assert.Equal(-1, Helper.CompareVersions("4.0", "4.1"));
         Assert.Equal(1, Helper.CompareVersions("5.0", "4.1"));
         // A missing section compares as zero, so "2.5.0" equals "2.5".
         Assert.Equal(0, Helper.CompareVersions("2.5.0", "2.5"));
         Assert.Equal(-1, Helper.CompareVersions("2.5", "2.5.1"));
         // A null version compares as greater than "2.5", giving -1.
         Assert.Equal(-1, Helper.CompareVersions("2.5", null));

         // The first section that differs decides; sections past the shorter one count when above zero.
         Assert.Equal(1, Helper.CompareVersions("4.1", "4.0.1"));
         Assert.Equal(1, Helper.CompareVersions("2.5.1", "2.5"));
      }

      [Fact]
      public void EntityNameIsRefusedWhenEmptyTooLongOrTaken()
      {
         Server server = Sample.Load();
         Vmomi.VirtualMachine web01 = server.Find<Vmomi.VirtualMachine>("web-01");
         Vmomi.VirtualMachine build01 = server.Find<Vmomi.VirtualMachine>("build-01");
         Type vmType = typeof(Vmomi.VirtualMachine);
         string msg = null;

         // The name is trimmed before checking, and a machine may keep its own name.
         Assert.True(Helper.ValidateEntityName(" web-03 ", vmType, web01, ref msg));
         Assert.True(Helper.ValidateEntityName("web-01", vmType, web01, ref msg));

         Assert.False(Helper.ValidateEntityName("  ", vmType, web01, ref msg));
         Assert.Equal(VpxClientCommonStrings.NavView_BlankItemName, msg);
         // 81 characters is one over the 80-character limit for a virtual machine.
         Assert.False(Helper.ValidateEntityName(new string('a', 81), vmType, web01, ref msg));
         Assert.Equal(string.Format(VpxClientCommonStrings.NavView_InvalidItemNameLength, 80), msg);
         // A datastore refuses a 43-character name that a virtual machine would take.
         Assert.False(Helper.ValidateEntityName(new string('d', 43), typeof(Vmomi.Datastore), server.Find<Vmomi.Datastore>("datastore1"), ref msg));

         // Taken by a sibling, whatever the case; a vApp listed in the same folder takes its name too.
         Assert.False(Helper.ValidateEntityName("WEB-02", vmType, web01, ref msg));
         Assert.Equal(string.Format(VpxClientCommonStrings.NavView_DuplicateItemName, "WEB-02"), msg);
         // "shop" is a vApp listed in build-01's folder, so the machine cannot take that name.
         Assert.False(Helper.ValidateEntityName("shop", vmType, build01, ref msg));
      }

      [Fact]
      public void HostNameOrIpMustBeANameOrAValidAddress()
      {
         Assert.True(Helper.ValidateHostNameOrIp("host-01.lab.local"));
         // Surrounding spaces are trimmed before checking.
         Assert.True(Helper.ValidateHostNameOrIp(" 192.0.2.10 "));
         Assert.True(Helper.ValidateHostNameOrIp("fd00::2"));
         Assert.False(Helper.ValidateHostNameOrIp("   "));
         Assert.False(Helper.ValidateHostNameOrIp("host name"));
         // Five dotted parts, the all-zero address and an octet of 300 are all refused as
         // addresses.
         Assert.False(Helper.ValidateHostNameOrIp("1.2.3.4.5"));
         Assert.False(Helper.ValidateHostNameOrIp("0.0.0.0"));
         Assert.False(Helper.ValidateHostNameOrIp("192.0.2.300"));
      }

      [Fact]
      public void InventoryTimesAndGuestSystemsAreShownReadably()
      {
         // FormatTime reads the text as seconds since the Unix epoch in UTC: 86400 is one day, so
         // 2 January 1970 in local time.
         DateTime local = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
         Assert.Equal(local.ToShortDateString() + " " + local.ToShortTimeString(), InventoryCommon.FormatTime("86400"));
         // "-1" comes back unchanged, while text that is not a number throws FormatException.
         Assert.Equal("-1", InventoryCommon.FormatTime("-1"));
         Assert.Throws<FormatException>(() => InventoryCommon.FormatTime("soon"));

         Assert.Equal(VpxClientCommonStrings.Common_Inventory_WINXPPro, InventoryCommon.PrettyPrintGuestOS("winXPPro"));
         // "solaris9" maps to the localized x86 Solaris name.
         Assert.Equal(VpxClientCommonStrings.Common_Inventory_SunSolarx86, InventoryCommon.PrettyPrintGuestOS("solaris9"));
         Assert.Equal("OS/2", InventoryCommon.PrettyPrintGuestOS("os2"));
         // An id with no mapping comes back as it is, and null gives an empty string.
         Assert.Equal("otherLinux64Guest", InventoryCommon.PrettyPrintGuestOS("otherLinux64Guest"));
         Assert.Equal("", InventoryCommon.PrettyPrintGuestOS(null));
      }

      #endregion
   }
}
