using System;

using VmomiSupport.Inventory;

namespace VpxClientCommon
{
   /// <summary>
   /// What the navigation tree keeps in each TreeNode.Tag: the inventory or topology node the
   /// tree node shows, whether it is shown as connected (greyed when not), and the text shown
   /// after its name.
   /// </summary>
   public interface NodeInfo
   {
      /// <summary>
      /// The node shown; null for the placeholder child that makes a node expandable.
      /// </summary>
      TopologyNode Node { get; set; }
      bool IsConnected { get; set; }
      /// <summary>
      /// Never null; empty when there is nothing to add to the name.
      /// </summary>
      string SupplementalText { get; set; }
   }

   /// <summary>
   /// A tree node's NodeInfo. It starts connected and without supplemental text.
   /// </summary>
   public class NodeInfoImpl : NodeInfo
   {
      private TopologyNode mNode;
      private bool mIsConnected = true;
      private string mSupplementalText = String.Empty;

      public TopologyNode Node
      {
         get { return mNode; }
         set { mNode = value; }
      }

      public bool IsConnected
      {
         get { return mIsConnected; }
         set { mIsConnected = value; }
      }

      public string SupplementalText
      {
         get { return mSupplementalText; }
         // Callers compare the text with String.Empty, so null is kept as empty.
         set { mSupplementalText = (value == null) ? String.Empty : value; }
      }
   }
}
