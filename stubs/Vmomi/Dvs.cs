// Stand-in for the server's distributed switches (Vmomi.Dvs): ports, port criteria and the
// port-fetching calls, answered from the ports the stand-in server holds for each switch.
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;

namespace Vmomi.Dvs
{
   public class DistributedVirtualPort : DataObject
   {
      public string Key { get; set; }
      public string PortgroupKey { get; set; }
      public bool Connected { get; set; }
      public bool Active { get; set; }
      public bool UplinkPort { get; set; }
      public ManagedEntity ConnectedEntity { get; set; }
   }

   public class DistributedVirtualPortArray : ArrayObject<DistributedVirtualPort>
   {
      public DistributedVirtualPortArray() { }
      public DistributedVirtualPortArray(int capacity) : base(capacity) { }
   }

   /// <summary>Which ports a fetch answers: every set field must match.</summary>
   public class PortCriteria : DataObject
   {
      public bool? Connected { get; set; }
      public bool? Active { get; set; }
      public bool? UplinkPort { get; set; }
      public StringArray PortgroupKey { get; set; }
      public StringArray PortKey { get; set; }

      public bool Matches(DistributedVirtualPort port)
      {
         return (Connected == null || Connected == port.Connected)
            && (Active == null || Active == port.Active)
            && (UplinkPort == null || UplinkPort == port.UplinkPort)
            && (PortgroupKey == null || PortgroupKey.Contains(port.PortgroupKey))
            && (PortKey == null || PortKey.Contains(port.Key));
      }
   }

   public class DistributedVirtualPortgroupArray : ArrayObject<DistributedVirtualPortgroup>
   {
      public DistributedVirtualPortgroupArray() { }
   }
}

namespace Vmomi
{
   using Vmomi.Dvs;

   public partial class DistributedVirtualSwitch
   {
      /// <summary>The most ports one FetchPorts call answers.</summary>
      public const int MaxFetchedPorts = 3000;

      private IEnumerable<DistributedVirtualPort> Matching(PortCriteria criteria)
      {
         DistributedVirtualPortArray ports = Get<DistributedVirtualPortArray>("port") ?? new DistributedVirtualPortArray();
         return ports.Cast<DistributedVirtualPort>().Where(p => criteria == null || criteria.Matches(p));
      }

      /// <summary>The keys of the ports that match.</summary>
      public MethodInvocation FetchPortKeys(PortCriteria criteria, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "FetchPortKeys", new object[] { criteria }, handler,
            () => new StringArray(Matching(criteria).Select(p => p.Key)));
      }

      /// <summary>The ports that match; more than MaxFetchedPorts is refused.</summary>
      public MethodInvocation FetchPorts(PortCriteria criteria, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "FetchPorts", new object[] { criteria }, handler, delegate {
            DistributedVirtualPort[] ports = Matching(criteria).ToArray();
            if (ports.Length > MaxFetchedPorts) {
               throw new Fault.InvalidArgument("Too many ports: " + ports.Length) { InvalidProperty = "criteria" };
            }
            DistributedVirtualPortArray result = new DistributedVirtualPortArray(ports.Length);
            foreach (DistributedVirtualPort p in ports) {
               result.Append((DistributedVirtualPort)p.ValueClone());
            }
            return result;
         });
      }
   }
}
