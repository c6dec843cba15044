/*
 * Declares a tree view contract that adds inventories, from inventory data or a managed entity
 * root, returning their tree nodes.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Vmomi;

namespace VpxClientCommon.Interfaces
{
   public interface InventoryTreeView
   {
      TreeNode AddInventory(VmomiSupport.InventoryData inventory);
      TreeNode AddInventory(ManagedEntity root);
      List<VmomiSupport.InventoryData> Inventories { get; }
   }

}
