using System;

namespace VpxClientCommon
{
   /// <summary>
   /// Tells which tree nodes are active, that is visible in the tree, whenever that changes.
   /// </summary>
   public interface ActiveNodesManager : IDisposable
   {
      event EventHandler<ActiveNodesChangedEventArgs> ActiveNodesChanged;
   }
}
