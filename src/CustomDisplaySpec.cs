using System;

using VirtualInfrastructure.Utils;
using VmomiSupport;

namespace VpxClientCommon
{
   /// <summary>
   /// How a display item (an inventory object) is shown: whether it is visible, enabled, and the
   /// text shown beside its name.
   /// </summary>
   public interface CustomDisplaySpec
   {
      bool Visible { get; }
      bool Enabled { get; }
      string SupplementalText { get; }
   }

   /// <summary>
   /// Receives the new display specs of the display items whose specs changed.
   /// </summary>
   public delegate void CustomDisplaySpecsListener(ReadOnlyMap<object, CustomDisplaySpec> specsForDisplayItems);

   /// <summary>
   /// Supplies display specs for the objects of the services it was given, and tells its
   /// listeners when they change.
   /// </summary>
   public interface CustomDisplaySpecPublisher : IDisposable
   {
      event CustomDisplaySpecsListener Listeners;
      ReadOnlyList<Service> ViServices { get; }
      /// <summary>
      /// The types of views for which objects can be described.
      /// </summary>
      ReadOnlyList<Type> IntendedSubscriberViewTypes { get; }
      CustomDisplaySpec SpecFor(object displayItem);
      /// <summary>
      /// Returns whether the service was added.
      /// </summary>
      bool AddService(Service service);
   }
}
