/*
 * Static helpers for virtual machines reached through the Vmomi service layer. One path compares
 * this computer's network adapters with a VM's virtual Ethernet cards and guest-reported NIC
 * addresses, read in one property-collector call, to decide whether the client is running inside
 * that VM. The other helpers classify fault-tolerance pairs. Integer role tests underpin the
 * per-VM primary and secondary checks, which read role and state from the service's FT data
 * manager, while the partner lookups read the inventory node instead. The remaining methods test a
 * fault's type, a VM's disk backings, and arrays of VMs using those checks.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using Vmomi;
using Vmomi.Core;
using Vmomi.Fault;
using Vmomi.Vm;
using Vmomi.Vm.Device;
using VmomiSupport;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;

namespace VpxClientCommon.Util
{
   public static class VmHelper
   {
      /// <summary>
      /// Snapshot of this computer's non-loopback adapters, taken once at construction. It maps
      /// each lowercase colon-separated MAC to the sorted text of the unicast addresses bound to
      /// it. Adapter changes after construction are not seen.
      /// </summary>
      private class LocalNetInfo
      {
         /// <summary>
         /// Keyed by lowercase MAC so lookups in Contains match whatever case the server reports.
         /// </summary>
         private Map<string, string[]> _mac2Ip = new Map<string, string[]>();

         public LocalNetInfo() {
            NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
            foreach( NetworkInterface n in nic ) {
               if( n.NetworkInterfaceType == NetworkInterfaceType.Loopback )
                  continue;
               byte[] mac = n.GetPhysicalAddress().GetAddressBytes();
               // Renders each byte as two uppercase hex digits joined by colons, then lowercases
               // the result; bytes 0x0A, 0x1B, 0x2C give "0a:1b:2c".
               StringBuilder sb = new StringBuilder( mac.Length * 3 );
               for( int i = 0; i < mac.Length; i++ ) {
                  sb.AppendFormat( "{0:X2}", mac[i] );
                  if( i < mac.Length - 1 )
                     sb.AppendFormat( ":", mac[i] );
               }
               string strMac = sb.ToString().ToLower();
               // Adapters without a hardware address produce an empty string and are left out of
               // the map.
               if( string.IsNullOrEmpty( strMac ) )
                  continue;

               UnicastIPAddressInformationCollection colladr = n.GetIPProperties().UnicastAddresses;

               List<string> ips = new List<string>();
               foreach( UnicastIPAddressInformation in_ip in colladr ) {
                  string ip = in_ip.Address.ToString();
                  if( string.IsNullOrEmpty( ip ) )
                     continue;


                  ips.Add( ip );
               }
               // Sorting is required because Contains looks addresses up with Array.BinarySearch,
               // which uses the same default string comparer as this sort.
               ips.Sort();
               // Assigning through the indexer means a later adapter with the same MAC replaces
               // the earlier entry.
               _mac2Ip[strMac] = ips.ToArray();
            }
         }

         /// <summary>
         /// True when the MAC belongs to a local adapter and every non-empty address in ips is
         /// bound to that adapter. An empty ips array reduces the test to MAC presence only, which
         /// the fallback in IsVIClientVM relies on.
         /// </summary>
         public bool Contains( string mac, string[] ips ) {
            string[] lips =  _mac2Ip[mac.ToLower()];
            
            // A null lookup result is treated as a MAC with no local adapter.
            if( lips == null )
               return false;

            foreach( string ip in ips ) {
               if( string.IsNullOrEmpty( ip ) )
                  continue;

               // A negative result means the address is absent, so a single missing address fails
               // the whole match.
               int found = Array.BinarySearch<string>( lips, ip );
               if( found < 0 )
                  return false;
            }

            return true;
         }

         /// <summary>
         /// One line per adapter in the form "mac - ip ip", used in the trace written when a match
         /// is found.
         /// </summary>
         public override string ToString() {
            StringBuilder sb = new StringBuilder();
            foreach( KeyValuePair<string,string[]> kvp in _mac2Ip ) {
               sb.AppendFormat( "{0} - {1}", kvp.Key, String.Join(" ", kvp.Value ) );
               sb.AppendLine();
            }
            return sb.ToString();
         }
         
      }

      /// <summary>
      /// Returns true when some VM NIC is judged to be one of this computer's adapters. The local
      /// snapshot is taken first, then both properties are fetched in one RetrieveContents call.
      /// The result is then read in three passes, and the guest pass depends on the MAC set built
      /// by the first pass.
      /// </summary>
      public static bool IsVIClientVM( VmomiSupport.Service service, Vmomi.VirtualMachine vm ) {
         System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
         
         try {
            
            sw.Start();

            LocalNetInfo lni = new LocalNetInfo();
            

            // A missing collector fails fast; the finally block still logs the elapsed time.
            PropertyCollector pc = service.UpdatesManager.PropertyCollector;
            if( null == pc )
               throw new ArgumentNullException( "service.UpdatesManager.PropertyCollector" );

            PropertyCollector.ObjectSpec os = new PropertyCollector.ObjectSpec();
            os.Obj = vm;
            // Skip is false so the properties of vm itself are returned.
            os.Skip = false;

            PropertyCollector.PropertySpec ps = new PropertyCollector.PropertySpec();
            ps.Type = typeof( VirtualMachine );

            // Only the device list and the guest NIC list are requested, the two properties the
            // passes below inspect.
            ps.PathSet = new PropertyPathArray();
            ps.PathSet.Append( MetaTypes.Vmomi.VirtualMachine.PropertyPath.Config.Hardware.Device );
            ps.PathSet.Append( MetaTypes.Vmomi.VirtualMachine.PropertyPath.Guest.Net );

            PropertyCollector.FilterSpec fs = new PropertyCollector.FilterSpec();
            fs.ObjectSet = new PropertyCollector.ObjectSpecArray();
            fs.ObjectSet.Append( os );

            fs.PropSet = new PropertyCollector.PropertySpecArray();
            fs.PropSet.Append( ps );

            PropertyCollector.FilterSpecArray fsa = new PropertyCollector.FilterSpecArray();
            fsa.Append( fs );

            PropertyCollector.ObjectContentArray pca = pc.RetrieveContents( fsa );

            bool hasMatch = false;
            
            // mac address avaliable as soon as the VM is powered on
            Set<string> vmmac = new Set<string>();
            // First pass: gathers the lowercase MACs of every virtual Ethernet card; other device
            // kinds are skipped.
            foreach( PropertyCollector.ObjectContent oc in pca )
               foreach( DynamicProperty dp in oc.PropSet ) {
                  if( dp.Name == MetaTypes.Vmomi.VirtualMachine.PropertyPath.Config.Hardware.Device ) {
                     Vmomi.Vm.Device.VirtualDeviceArray vda = dp.Val as Vmomi.Vm.Device.VirtualDeviceArray;
                     foreach( VirtualDevice vd in vda ) {
                        VirtualEthernetCard vec = vd as VirtualEthernetCard;
                        if( vec == null )
                           continue;
                        vmmac.Add( vec.MacAddress.ToLower() );
                     }
                  }
               }

            // macs subset of the info returned by guest tools - users can have multiple NICs, some off
            List<string> ips = new List<string>();
            bool hasInfo = false;
            // Second pass: only guest NICs whose MAC is also a configured card are tested, and
            // each must match a local adapter with all of its reported addresses. Any one success
            // sets hasMatch, and the loops keep running.
            foreach ( PropertyCollector.ObjectContent oc in pca )
               foreach( DynamicProperty dp in oc.PropSet ) {
                  if( dp.Name == MetaTypes.Vmomi.VirtualMachine.PropertyPath.Guest.Net ) {
                     Vmomi.Vm.GuestInfo.NicInfoArray nic2mgr = dp.Val as Vmomi.Vm.GuestInfo.NicInfoArray;

                     if( nic2mgr != null ) {
                        // hasInfo records whether guest tools reported any NIC at all, including
                        // NICs that fail the MAC filter below.
                        if( nic2mgr.Count > 0 )
                           hasInfo = true;
                        foreach( Vmomi.Vm.GuestInfo.NicInfo nicInfo in nic2mgr ) {
                           // A null guest MAC becomes empty before lowercasing so the set lookup
                           // can run.
                           string mac = ( nicInfo.MacAddress ?? string.Empty ).ToLower();

                           // The list is reused across NICs, so it is emptied before each one.
                           ips.Clear();

                           if( vmmac.Contains( mac ) ) {
                              foreach( string ip in nicInfo.IpAddress ) {
                                 if( string.IsNullOrEmpty( ip ) )
                                    continue;
                                 ips.Add( ip );
                              }

                              if( lni.Contains( mac, ips.ToArray() ) )
                                 hasMatch = true;
                           }
                        }
                     }
                  }
               }

            // fallback - look through mac addresses only
            if( hasInfo == false ) {
               // Without any guest NIC data, a VM card MAC found among the local adapters is
               // enough; the empty array skips the address test.
               foreach( string mac in vmmac ) {
                  if( lni.Contains( mac, new string[] {} ) )
                     hasMatch = true;
               }
            }


            // Details are built only on a match: the local snapshot, each guest NIC with its
            // addresses, and the card MACs.
            if( hasMatch ) {
               // if it is a client VM  - print debug
               StringBuilder sb = new StringBuilder( "Is client VM - true\r\n" );
               sb.AppendLine( "vSphere Client Machine Net Info:" );
               sb.AppendLine( lni.ToString() );
               sb.AppendLine( "VM Net Info:" );
               foreach( PropertyCollector.ObjectContent oc in pca )
                  foreach( DynamicProperty dp in oc.PropSet ) {
                     if( dp.Name == MetaTypes.Vmomi.VirtualMachine.PropertyPath.Guest.Net ) {
                        Vmomi.Vm.GuestInfo.NicInfoArray nic2mgr = dp.Val as Vmomi.Vm.GuestInfo.NicInfoArray;

                        if( nic2mgr != null ) {
                           foreach( Vmomi.Vm.GuestInfo.NicInfo nicInfo in nic2mgr ) {
                              string mac = nicInfo.MacAddress;
                              if( !string.IsNullOrEmpty( mac ) )
                                 sb.AppendFormat( "{0} - ", mac );
                              foreach( string ip in nicInfo.IpAddress ) {
                                 if( string.IsNullOrEmpty( ip ) )
                                    continue;
                                 sb.AppendFormat( "{0} ", ip );
                              }

                              sb.AppendLine();
                           }
                        }
                     }

                  }
               sb.AppendLine( "Solo MACs:" );
               foreach( string mac in vmmac )
                  sb.AppendLine( mac );

               Log.Trace( sb.ToString() );
            }

            return hasMatch;

         } finally  {
            // Runs on both return and exception, so every call logs its duration as a performance
            // trace.
            sw.Stop();
            service.Log.Trace( string.Format( "VmHelper.IsVIClientVM completed in {0}", sw.Elapsed ), Log.TraceType.PERFORMANCE );
         }
      }

      /// <summary>
      /// Checks the FT role and state of the VM. Is VM reported in Secondary role.
      /// </summary>
      public static bool IsSecondaryVm( VirtualMachine vm ) {
         if( vm == null )
            return false;

         VMFTConfigDataManager provider = vm.Service.VMFTConfigDataManager;
         if( provider == null )
            return false;

         FaultToleranceConfigInfo ftInfo = provider.FTConfigInfoFor( vm );
         VirtualMachine.FaultToleranceState? ftState = provider.FTStateFor( vm );
         // All four conditions must hold; a missing config, a missing state, or the state
         // notConfigured yields false even when the role says secondary.
         if ( ftInfo != null 
            && ftState.HasValue 
            && IsSecondaryVm( ftInfo.Role ) 
            && ftState.Value != VirtualMachine.FaultToleranceState.notConfigured
            // can be unknown while VC is trying to determine the state
            ) 
            return true;

         return false;

      }

      /// <summary>
      /// Checks if the ftRole is the expected one reported for a secondary.
      /// </summary>
      public static bool IsSecondaryVm( int ftRole ) {
         // Roles above 1 are secondary: 2 or 3 is secondary, 1 is primary, and 0 or less is
         // neither.
         return ftRole > 1;
      }

      /// <summary>
      /// Checks the FT role and state of the VM. Is VM reported in Primary role.
      /// </summary>
      public static bool IsPrimaryVm( VirtualMachine vm ) {
         if( vm == null )
            return false;

         VMFTConfigDataManager provider = vm.Service.VMFTConfigDataManager;
         if( provider == null )
            return false;

         FaultToleranceConfigInfo ftInfo = provider.FTConfigInfoFor( vm );
         VirtualMachine.FaultToleranceState? ftState = provider.FTStateFor( vm );
         // Same four conditions as IsSecondaryVm(VirtualMachine), with the primary role test
         // instead.
         if( ftInfo != null
            && ftState.HasValue
            && IsPrimaryVm( ftInfo.Role )
            && ftState.Value != VirtualMachine.FaultToleranceState.notConfigured
            // can be unknown while VC is trying to determine the state
            )
            return true;

         return false;
      }

      /// <summary>
      /// Check if the vm is in the specified ft state.
      /// </summary>
      public static bool IsVmInFtState( VirtualMachine vm, VirtualMachine.FaultToleranceState state ) {
         if ( vm == null)
            return false;
         
         VMFTConfigDataManager provider = vm.Service.VMFTConfigDataManager;
         if ( provider == null)
            return false;

         VirtualMachine.FaultToleranceState? ftState = provider.FTStateFor(vm);
         // A state with no value never equals the requested one, so such VMs report false.
         if (ftState.HasValue)
            return ftState.Value == state; 

          return false;
         
      }
      /// <summary>
      /// Checks if the ftRole is the expected one reported for a primary.
      /// </summary>
      public static bool IsPrimaryVm( int ftRole ) {
         return ftRole == 1;
      }

      /// <summary>
      /// Convenience wrapper around field ftRole discriminating between primary and secondary.
      /// </summary>
      public static bool IsFtVm( int role ) {
         // Any role of 1 or more counts: 0 returns false, while 1 and 2 return true.
         return IsPrimaryVm(role) || IsSecondaryVm(role);
      }

      public static bool IsFtVm( VirtualMachine vm ) {
         // True when the FT data manager reports the VM as primary or secondary under the
         // conditions those two checks apply.
         return IsPrimaryVm( vm ) || IsSecondaryVm( vm );
      }

      /// <summary>
      /// Reads the partner from the inventory node's FaultToleranceInfo rather than from the FT
      /// data manager. Returns null unless that role is primary and at least one secondary is
      /// listed, and in that case returns only the first secondary.
      /// </summary>
      public static VirtualMachine GetSecondaryVm( VirtualMachine primaryVm ) {
         VirtualMachine secondaryVm = null;

         if ( primaryVm != null ) {
            VirtualMachineNode vmNode = primaryVm.Service.Inventory.GetNode( primaryVm ) as VirtualMachineNode;
            if ( vmNode != null ) {
               FaultToleranceInfo ftInfo = vmNode.FaultToleranceInfo;
               if ( ftInfo != null && IsPrimaryVm( ftInfo.Role ) ) {
                  if ( ftInfo.SecondaryVMs != null && ftInfo.SecondaryVMs.Count > 0 ) {
                     secondaryVm = ftInfo.SecondaryVMs[0];
                  }
               }
            }
         }

         return secondaryVm;
      }

      /// <summary>
      /// Mirror of GetSecondaryVm: returns null unless the node's role is secondary, otherwise
      /// whatever PrimaryVM holds.
      /// </summary>
      public static VirtualMachine GetPrimaryVm( VirtualMachine secondaryVm ) {
         VirtualMachine primaryVm = null;

         if ( secondaryVm != null ) {
            VirtualMachineNode vmNode = secondaryVm.Service.Inventory.GetNode( secondaryVm ) as VirtualMachineNode;
            if ( vmNode != null ) {
               FaultToleranceInfo ftInfo = vmNode.FaultToleranceInfo;
               if ( ftInfo != null && IsSecondaryVm(ftInfo.Role) ) {
                  primaryVm = ftInfo.PrimaryVM;
               }
            }
         }

         return primaryVm;
      }

         /// <summary>
      /// Validates if the operation error is caused by dredded FT operational issues.
      /// </summary>
      public static bool IsFtMutiFault( MethodFault fault ) {
         bool multiFault = false;

         // Only these two fault types count; any other fault, or null, gives false.
         if( fault is VmFaultToleranceOpIssuesList ||
            fault is PowerOnFtSecondaryFailed ) {
            multiFault = true;
         }

         return multiFault;
      }

      /// <summary>
      /// Validates if vm is ft compliant i.e. does not have a snapshot and has none of the disks with unsupported characteristics.
      /// </summary>
      /// <param name="virtualMachine">Virtual machine to be checked</param> 
      /// <returns>bool</returns>
      public static bool CheckIfVmIsFtCompliant(VirtualMachine virtualMachine) {
         // Starts false, so a VM with no config, no hardware or no disks is reported
         // non-compliant. Each disk first sets true and keeps that value only if its backing
         // passes.
         bool ftCompliant = false;
         if (virtualMachine != null) {
            Vmomi.Vm.ConfigInfo config = virtualMachine.GetConfig();
            if (config != null) {
               VirtualHardware virtualHardware = config.Hardware;

               if (virtualHardware != null) {
                  VirtualDeviceArray virtuaDeviceArray = virtualHardware.Device;
                  foreach(VirtualDevice virtualDevice in virtuaDeviceArray) {
                     if (virtualDevice is VirtualDisk) {
                        ftCompliant = true;
                        VirtualDisk virtualDisk = (VirtualDisk)virtualDevice;
                        VirtualDisk.FlatVer2BackingInfo backInfo = virtualDisk.Backing as VirtualDisk.FlatVer2BackingInfo;
                        if (backInfo != null) {
                           // A disk passes only with FlatVer2 backing whose flags are both set,
                           // with thin provisioning false and eager scrub true. Any other backing
                           // type or unset flag reaches the break, and the method returns false.
                           if (backInfo.ThinProvisioned != null
                              && backInfo.EagerlyScrub != null
                              && backInfo.ThinProvisioned == false
                              && backInfo.EagerlyScrub == true)
                              continue;
                        }
                        ftCompliant = false;
                        break;
                     }
                  }
               }
            }
         }
         return ftCompliant;
      }

      /// <summary>
      /// Verifies if the virtual machine array has a valid FT VM in the specified state
      /// </summary>
      /// <param name="primary">true checks for FT Primary VM</param> 
      /// <param name="secondary">true checks for FT Secondary VM</param> 
      public static bool CheckForFtEnabledMachine(VirtualMachineArray vmArray, bool primary, bool secondary) {
         bool retVal = false;
         bool primaryPresent = false;
         bool secondaryPresent = false;
         if (vmArray != null) {
            if (primary || secondary) {
               // The result turns true on the first VM that matches a requested role and stays
               // true. With both flags false or a null array it is false. Because of the else-if,
               // a VM already counted as primary is not tested as secondary.
               foreach (VirtualMachine vm in vmArray) {
                  if (primary && IsPrimaryVm(vm)) {
                     primaryPresent = true;
                  }
                  else if (secondary && IsSecondaryVm(vm)) {
                     secondaryPresent = true;
                  }
                  if (primaryPresent || secondaryPresent)
                     retVal = true;
               }
            }
         }
         return retVal;
      }

      /// <summary>
      /// Checks if the primary VM in the virtual machine array is in the specified state
      /// </summary>
      /// <param name="vmArray">Virtual machine array to be checked</param> 
      /// <param name="state">FT state to be validated</param> 
      /// <returns>bool</returns>
      public static bool CheckForPrimaryMachineInDifferentState(VirtualMachineArray vmArray, VirtualMachine.FaultToleranceState state) {
         bool ret = false;
         if (vmArray != null) {
            foreach (VirtualMachine vm in vmArray) {
               // True as soon as one primary is found whose FT state differs from the given state.
               // This includes a primary whose state is unknown, since IsVmInFtState returns false
               // then. An array with no primary gives false.
               if (IsPrimaryVm(vm) && !IsVmInFtState(vm, state)) {
                  ret = true;
                  break;
               }
            }
         }

         return ret;
      }
   }
}
