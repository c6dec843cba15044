/*
 * Declares a CustomDisplaySpecPublisher that combines other publishers, with add, remove and
 * disposal.
 */
using System;

using VirtualInfrastructure.Utils;

namespace VpxClientCommon
{
   public interface JointCustomDisplaySpecPublisher : CustomDisplaySpecPublisher, IDisposable
   {
      ReadOnlyList<CustomDisplaySpecPublisher> Publishers { get; }
      void Add(CustomDisplaySpecPublisher publisher);
      bool Remove(CustomDisplaySpecPublisher publisher);
   }
}
