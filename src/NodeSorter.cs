using VirtualInfrastructure;
using VmomiSupport;

namespace VpxClientCommon {

internal class NodeSorter : System.Collections.IComparer
{
   /*
    * Container for sorting tree nodes
    */
   public int Compare(object x, object y)
   {
      // Every node handed to this comparer must carry a NodeInfo in its Tag, or the casts throw.
      var tx = (System.Windows.Forms.TreeNode)x;
      var ty = (System.Windows.Forms.TreeNode)y;
      var n1 = (((NodeInfo)tx.Tag).Node);
      var n2 = (((NodeInfo)ty.Tag).Node);

      // Nodes without a topology node compare as equal, so they keep no fixed place among the
      // others.
      if(n1 == null || n2 == null) {
         return 0;
      }

      // Only the exact runtime type counts here, so a cluster and a plain compute resource get
      // ranked by type, not by name.
      if(n1.Entity.GetType() == n2.Entity.GetType()) {
         // we are comparing objects of the same type
         // so what we do now depends on the type
         if (n1.Entity is Vmomi.Dvs.DistributedVirtualPortgroup) {
            // since n1 and n2 are objects of the same type,
            // this cast is OK
            Vmomi.Dvs.DistributedVirtualPortgroup pg1 = (n1.Entity as Vmomi.Dvs.DistributedVirtualPortgroup);
            // Both casts succeed because the exact types were already found equal.
            Vmomi.Dvs.DistributedVirtualPortgroup pg2 = (n2.Entity as Vmomi.Dvs.DistributedVirtualPortgroup);

            // is this an ordinary DV port group or the DV uplink port group?
            if (VpxClientCommon.Util.Helper.IsUplinkPortGroup(pg1) != VpxClientCommon.Util.Helper.IsUplinkPortGroup(pg2)) {
               // n1 and n2 are of same type but they are not either both regular port groups
               // or both uplink ports -- do a type-wise comparison
               int r1 = GetNodeOrdinalByType(n1.Entity);
               int r2 = GetNodeOrdinalByType(n2.Entity);
               // With the ranks below, an uplink group (10) sorts before an ordinary port group
               // (11) of the same switch.
               return r1.CompareTo(r2);
            }
         }
         // Names compare with the current culture and case rules, so the order can differ between
         // user locales.
         return tx.Text.CompareTo(ty.Text);
      }

      // we get here if n1 and n2 are objects of different types
      // at this point we can't compare two names :(
      int rank1 = GetNodeOrdinalByType(n1.Entity);
      // Different kinds sort by fixed rank, for example a folder (1) before a host (5) before a
      // virtual machine (7).
      int rank2 = GetNodeOrdinalByType(n2.Entity);
      return rank1.CompareTo(rank2);
   }

   /// <summary>
   /// Compare between a DVS and another entity
   /// </summary>
   /// <param name="tn1"></param>
   /// <param name="tn2"></param>
   /// <returns></returns>
   private int CompareDVSEntities(VmomiSupport.Inventory.TopologyNode tn1, VmomiSupport.Inventory.TopologyNode tn2)
   {
      // Only one of each switch/port group pair is set from the nodes; the other is looked up
      // through the topology further down.
      Vmomi.DistributedVirtualSwitch dvs1 = null, dvs2 = null;
      Vmomi.Dvs.DistributedVirtualPortgroup dvpg1 = null, dvpg2 = null;
      VmomiSupport.Inventory.Topology tplgy = tn1.Entity.Service.Inventory.Topology;

      if(tn1.Entity is Vmomi.DistributedVirtualSwitch) {
         dvs1 = (tn1.Entity as Vmomi.DistributedVirtualSwitch);
      }
      else
      {
         dvpg1 = (tn1.Entity as Vmomi.Dvs.DistributedVirtualPortgroup);
      }

      if(tn2.Entity is Vmomi.DistributedVirtualSwitch) {
         dvs2 = (tn2.Entity as Vmomi.DistributedVirtualSwitch);
      }
      else
      {
         dvpg2 = (tn2.Entity as Vmomi.Dvs.DistributedVirtualPortgroup);
      }

      if(dvs1 != null && dvs2 != null) {
         return tn1.Name.CompareTo(tn2.Name);
      }
      else if(dvs1 != null && dvpg2 != null) {
         // A port group is placed by the name of its owning switch, so it sorts next to that
         // switch rather than by its own name.
         dvs2 = tplgy.DvsOf(dvpg2);
         if(dvs2 != null) {
            if(dvs2 == dvs1) {
               // Second should be DV uplink group
               int r1 = GetNodeOrdinalByType(tn1.Entity);
               int r2 = GetNodeOrdinalByType(tn2.Entity);
               // The switch (9) sorts ahead of its own ordinary port groups (11) but behind its
               // uplink group (10).
               return r1.CompareTo(r2);
            }
            else
            {
               string name2 = tplgy.NameOf(dvs2);
               return tn1.Name.CompareTo(name2);
            }
         }
         else
         {
            // A port group with no known switch compares as equal to any switch.
            return 0;
         }
      }
      else if(dvpg1 != null && dvs2 != null) {
         dvs1 = tplgy.DvsOf(dvpg1);
         if(dvs1 != null) {
            if(dvs1 == dvs2) {
               int r1 = GetNodeOrdinalByType(tn1.Entity);
               int r2 = GetNodeOrdinalByType(tn2.Entity);
               return r1.CompareTo(r2);
            }
            else {
               string name1 = tplgy.NameOf(dvs1);
               return name1.CompareTo(tn2.Name);
            }
         } else
         {
            return 0;
         }
      }
      else if(dvpg1 != null && dvpg2 != null) {
         dvs1 = tplgy.DvsOf(dvpg1);
         dvs2 = tplgy.DvsOf(dvpg2);
         // NameOf is called before the null check below, so it may be handed a null switch.
         string name1 = tplgy.NameOf(dvs1);
         string name2 = tplgy.NameOf(dvs2);

         if(dvs1 != null && dvs2 != null) {
            if(dvs1 == dvs2) {
               if(VpxClientCommon.Util.Helper.IsUplinkPortGroup(dvpg1) != VpxClientCommon.Util.Helper.IsUplinkPortGroup(dvpg2)) {
                  int r1 = GetNodeOrdinalByType(dvpg1);
                  int r2 = GetNodeOrdinalByType(dvpg2);
                  return r1.CompareTo(r2);
               }
               else
               {
                  return tn1.Name.CompareTo(tn2.Name);
               }
            }
            else
            {
               // Port groups on different switches keep the order of their switches' names.
               return name1.CompareTo(name2);
            }
         }
      }

      // Pairs that match no case, such as a port group without a switch, compare as equal.
      return 0;
   }

   private int GetNodeOrdinalByType(VirtualInfrastructure.ManagedObject obj)
   {
      if (obj is Vmomi.Folder)   {
         return 1;
      }
      if(obj is Vmomi.Datacenter) {
         return 2;
      }
      if (obj is Vmomi.ClusterComputeResource)   {
         return 3;
      }
      // Must come after the cluster check, since a cluster also matches this type test.
      if (obj is Vmomi.ComputeResource)   {
         return 4;
      }
      if (obj is Vmomi.HostSystem)   {
         return 5;
      }
      if(obj is Vmomi.ResourcePool) {
         return 6;
      }
      if(obj is Vmomi.VirtualMachine) {
         return 7;
      }
      // Must come before the Network check below, since a port group also matches that test and
      // would otherwise get rank 8.
      if(obj is Vmomi.Dvs.DistributedVirtualPortgroup) {
         if(VpxClientCommon.Util.Helper.IsUplinkPortGroup(obj as Vmomi.Dvs.DistributedVirtualPortgroup)) {
            return 10;   // show uplink groups before normal port groups
         }
         else {
            return 11;   // show port groups after all regular nodes
         }
      }
      if(obj is Vmomi.Network) {
         return 8;
      }
      if(obj is Vmomi.DistributedVirtualSwitch) {
         return 9;
      }
      // Types not listed share rank 10 with uplink port groups.
      return 10;
   }
}
}
