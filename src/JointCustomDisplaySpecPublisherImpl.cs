/*
 * Combines several display-spec publishers into one. SpecFor merges their per-item specs, and
 * ViServices and IntendedSubscriberViewTypes join their lists without duplicates. A change
 * reported by any member publisher is recomputed against the whole set before it is passed on to
 * this object's Listeners. Access to the publisher list inside the lock blocks is guarded by
 * locking the instance.
 */
using System;
using System.Collections.Generic;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VmomiSupport;

namespace VpxClientCommon
{
   public class JointCustomDisplaySpecPublisherImpl : JointCustomDisplaySpecPublisher
   {
      /// <summary>
      /// Member publishers in the order they were added; list capacity starts at one.
      /// </summary>
      private readonly IList<CustomDisplaySpecPublisher> _publishers;

      public JointCustomDisplaySpecPublisherImpl()
      {
         _publishers = new List<CustomDisplaySpecPublisher>(1);
      }

      public event CustomDisplaySpecsListener Listeners;

      /// <summary>
      /// Services appear in first-seen order, and duplicates are dropped by equality through
      /// Contains; the caller gets an immutable snapshot built under the lock.
      /// </summary>
      public ReadOnlyList<Service> ViServices
      {
         get
         {
            IList<Service> services = new List<Service>();
            lock (this)
            {
               foreach (CustomDisplaySpecPublisher publisher in _publishers)
               {
                  foreach (Service service in publisher.ViServices)
                  {
                     if (!services.Contains(service))
                        services.Add(service);
                  }
               }
            }
            return new ImmutableList<Service>(services);
         }
      }
      public ReadOnlyList<CustomDisplaySpecPublisher> Publishers
      {
         get
         {
            lock (this)
            {
               return new ImmutableList<CustomDisplaySpecPublisher>(_publishers);
            }
         }
      }

      /// <summary>
      /// Without publishers the result is visible, enabled and has empty text; with exactly one,
      /// that publisher's spec is returned unchanged.
      /// </summary>
      public CustomDisplaySpec SpecFor(Object displayItem)
      {
         CustomDisplaySpecImpl cust = new CustomDisplaySpecImpl();
         cust.Visible = true;
         cust.Enabled = true;
         cust.SupplementalText = string.Empty;

         lock (this)
         {
            if (_publishers.Count == 0)
               return cust;

            if (_publishers.Count == 1)
               return _publishers[0].SpecFor(displayItem);

            // Null specs are skipped; for example, specs (visible, enabled, "") and (visible,
            // disabled, "x") merge to visible, disabled, "x".
            foreach (CustomDisplaySpecPublisher publisher in _publishers)
            {
               CustomDisplaySpec spec = publisher.SpecFor(displayItem);
               if (spec != null)
               {
                  cust.Visible &= spec.Visible;
                  cust.Enabled &= spec.Enabled;
                  // Text is taken from a publisher only while the merged text is still empty.
                  if (cust.SupplementalText == string.Empty)
                     cust.SupplementalText = spec.SupplementalText;
               }
            }
         }

         return cust;
      }

      public ReadOnlyList<Type> IntendedSubscriberViewTypes
      {
         get
         {
            IList<Type> types = new List<Type>();
            lock (this)
            {
               foreach (CustomDisplaySpecPublisher publisher in _publishers)
               {
                  foreach (Type type in publisher.IntendedSubscriberViewTypes)
                  {
                     if (!types.Contains(type))
                        types.Add(type);
                  }
               }
            }
            return new ImmutableList<Type>(types);
         }
      }

      public void Add(CustomDisplaySpecPublisher publisher)
      {
         if (null != publisher)
         {
            // Does not check for duplicates, so adding the same publisher twice subscribes twice.
            lock (this)
            {
               _publishers.Add(publisher);
               publisher.Listeners += OnPublisherChanged;
            }
         }
      }
      /// <summary>
      /// The handler is detached even when the publisher is not in the list; the return value tells
      /// whether it was removed.
      /// </summary>
      public bool Remove(CustomDisplaySpecPublisher publisher)
      {
         bool retVal;
         lock (this)
         {
            publisher.Listeners -= OnPublisherChanged;
            retVal = _publishers.Remove(publisher);
         }
         return retVal;
      }
      /// <summary>
      /// Every publisher is offered the service with no short-circuit, so the result is true if any
      /// accepted it and false when there are none.
      /// </summary>
      public bool AddService(Service service)
      {
         bool retVal = false;
         lock (this)
         {
            foreach (CustomDisplaySpecPublisher publisher in _publishers)
            {
               retVal |= publisher.AddService(service);
            }
         }
         return retVal;
      }

      private void OnPublisherChanged(ReadOnlyMap<object, CustomDisplaySpec> specsForDisplayItems)
      {
         IDictionary<object, CustomDisplaySpec> myspecs = new Dictionary<object, CustomDisplaySpec>();
         foreach (object displayItem in specsForDisplayItems.Keys)
         {
            // Merging through SpecFor means listeners see the combined spec, not only the changing
            // publisher's view.
            myspecs[displayItem] = SpecFor(displayItem);
         }

         // Reading the event into a local first keeps a concurrent unsubscribe from nulling it
         // between the check and the call.
         CustomDisplaySpecsListener listeners = Listeners;
         if (null != listeners)
            listeners(new ImmutableMap<object, CustomDisplaySpec>(myspecs));
      }
      public void Dispose()
      {
         foreach (CustomDisplaySpecPublisher publisher in _publishers)
         {
            // Detaching before disposal stops the publisher's own change events from reaching this
            // object while it is torn down.
            publisher.Listeners -= OnPublisherChanged;
            publisher.Dispose();
         }
      }
   }
}
