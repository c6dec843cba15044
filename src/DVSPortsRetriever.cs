/*
 * Fetches the ports of a distributed virtual switch asynchronously. It uses either a single
 * FetchPorts call or, when many keys match, first fetches the port keys and then requests the
 * ports in successive buckets. A static FetchPorts builds a retriever whose DoInvoke starts the
 * chain and returns a private invocation object at once. The callbacks OnPortKeysFetched and
 * OnPortsFetched then issue each next request, sharing the pending-key queue and the accumulated
 * port array. Every path ends in NotifyCaller, which puts the result or error on that same
 * invocation object and passes it to the caller's handler unless it was canceled.
 */
namespace VpxClientCommon
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Windows.Forms;

   using VirtualInfrastructure;

   /// <summary>
   /// <para>Retrieves DVS ports in buckets of size BUCKET_SIZE. It is expected to be used for all dvs operations which have dvport criteria.</para>
   /// </summary>
   public class DVSPortsRetriever
   {
      /// <summary>
      /// Largest expected or returned key count served by one FetchPorts call; above it the keys
      /// are split into buckets.
      /// </summary>
      private const int PORTS_COUNT_THRESHOLD = 3000;
      /// <summary>
      /// Number of keys placed in each bucketed FetchPorts request.
      /// </summary>
      private const int BUCKET_SIZE = 2000;

      private readonly Vmomi.DistributedVirtualSwitch mDvs;
      private readonly Vmomi.Dvs.PortCriteria mPortCriteria;
      private readonly int mExpectedPortCount;
      private readonly MethodInvocationReturnHandler mReturnHandler;
      /// <summary>
      /// Keys still to be requested; it stays empty on single-call paths, and when it is empty
      /// after a callback, the last request has returned.
      /// </summary>
      private readonly Queue<string> mPendingPortKeys = new Queue<string>();

      /// <summary>
      /// Null until the first FetchPorts result; in bucketed mode it is created empty on the first
      /// bucket, and every bucket is appended to it.
      /// </summary>
      private Vmomi.Dvs.DistributedVirtualPortArray mReturnedPorts;
      /// <summary>
      /// The invocation handed back to the caller; it carries the cancel flag checked by the
      /// callbacks, and the final error or port array.
      /// </summary>
      private FetchPortsMethodInvocation mFetchPortsMI;

      /// <summary>
      /// <para>Makes one or more <c>FetchPorts</c> invocation on dvs target after some <c>FetchPortKeys</c> depending upon the value of expected port count.</para>
      /// <para>It is more convenient to use this method for fetching ports.</para>
      /// </summary>
      public static MethodInvocation FetchPorts(
         Vmomi.DistributedVirtualSwitch dvs,
         Vmomi.Dvs.PortCriteria portCriteria,
         MethodInvocationReturnHandler handler)
      {
         // An expected count of 0 makes DoInvoke take the key-fetching path, so the actual key
         // count decides whether buckets are used.
         DVSPortsRetriever retriever = new DVSPortsRetriever(dvs, portCriteria, 0, handler);
         return retriever.DoInvoke();
      }

      /// <summary>
      /// <para>Makes one or more <c>FetchPorts</c> invocation on dvs target after some <c>FetchPortKeys</c> depending upon the value of expected port count.</para>
      /// </summary>
      /// <param name="expectedPortCount">
      /// <para>It is used to decide whether keys have to be fetched through <c>FetchPortKeys</c> method. If expected port count is larger than 3000, <c>FetchPortKeys</c> is made followed by fetching ports in chunks of 2000 keys.
      /// Otherwise keys are not fetched and  directly <c>FetchPorts</c> method is used to fetch dvports. If there are more keys then specified key filter is ignored.
      /// Currently <c>FetchPorts</c> throws exception on more than 3000 keys and hence this count is used as threshold for fetching keys.</para>
      /// <para>Pass 0 if not sure about port count.</para>
      /// </param>
      public static MethodInvocation FetchPorts(
         Vmomi.DistributedVirtualSwitch dvs,
         Vmomi.Dvs.PortCriteria portCriteria,
         int expectedPortCount,
         MethodInvocationReturnHandler handler)
      {

         if (dvs == null)
         {
            throw new ArgumentNullException("dvs");
         }

         if (portCriteria == null)
         {
            throw new ArgumentNullException("portCriteria");
         }

         DVSPortsRetriever retriever =
            new DVSPortsRetriever(dvs, portCriteria, expectedPortCount, handler);
         return retriever.DoInvoke();
      }

      private DVSPortsRetriever(
         Vmomi.DistributedVirtualSwitch dvs,
         Vmomi.Dvs.PortCriteria portCriteria,
         int expectedPortCount,
         MethodInvocationReturnHandler returnHandler)
      {
         mDvs = dvs;
         mPortCriteria = portCriteria;
         mReturnHandler = returnHandler;
         mExpectedPortCount = expectedPortCount;
      }

      private MethodInvocation DoInvoke()
      {
         mFetchPortsMI = new FetchPortsMethodInvocation();
         mFetchPortsMI.Args = new object[] { mPortCriteria };

         try
         {
            // Only a count from 1 to 3000 skips the key lookup; 0, negative values and anything
            // above 3000 fetch keys first. For example, 2500 goes straight to FetchPorts and 5000
            // to FetchPortKeys.
            if (mExpectedPortCount > 0 && mExpectedPortCount <= PORTS_COUNT_THRESHOLD)
            {
               mDvs.FetchPorts(mPortCriteria, OnPortsFetched);
            }
            else
            {
               mDvs.FetchPortKeys(mPortCriteria, OnPortKeysFetched);
            }
         }
         catch (Exception e)
         {
            // A synchronous failure is reported through the handler before DoInvoke returns, so
            // the handler can run before the caller holds the returned invocation.
            mFetchPortsMI.Error = e;
            NotifyCaller();
         }

         return mFetchPortsMI;
      }

      private void OnPortKeysFetched(MethodInvocation mi)
      {
         // After cancellation the chain stops silently: there is no further request and no handler
         // call.
         if (mFetchPortsMI.IsCanceled)
         {
            return;
         }

         if (mi.Error != null)
         {
            mFetchPortsMI.Error = mi.Error;
            NotifyCaller();
            return;
         }

         if (mi.ReturnValue is StringArray &&
             ((mi.ReturnValue as StringArray)).Count > 0)
         {
            StringArray portKeys = ((StringArray)(mi.ReturnValue));
            // At 3000 keys or fewer the queue stays empty, so FetchPorts below sends the unchanged
            // criteria in one call.
            if (portKeys.Count > PORTS_COUNT_THRESHOLD)
            {
               foreach (string portKey in portKeys)
               {
                  mPendingPortKeys.Enqueue(portKey);
               }
            }

            FetchPorts();
         }
         else
         {
            // No keys, or a result that is not a StringArray, means no ports; NotifyCaller then
            // returns an empty array.
            NotifyCaller();
         }
      }

      private void FetchPorts()
      {
         try
         {
            // Each request uses a clone, so replacing PortKey with a bucket never changes the
            // caller's criteria or the Args recorded on the returned invocation.
            Vmomi.Dvs.PortCriteria criteria =
               mPortCriteria.ValueClone() as Vmomi.Dvs.PortCriteria;

            if (mPendingPortKeys.Count > 0)
            {
               int count = 0;
               criteria.PortKey = new StringArray();
               // The post-increment lets exactly BUCKET_SIZE keys through: counts 0 to 1999 pass
               // and 2000 stops. With 4500 keys the requests carry 2000, 2000 and 500 keys.
               while (mPendingPortKeys.Count > 0 && (count++) < BUCKET_SIZE)
               {
                  string portKey = mPendingPortKeys.Dequeue();
                  criteria.PortKey.Append(portKey);
               }
            }

            mDvs.FetchPorts(criteria, OnPortsFetched);
         }
         catch (Exception e)
         {
            mFetchPortsMI.Error = e;
            NotifyCaller();
         }
      }

      private void OnPortsFetched(MethodInvocation mi)
      {
         if (mFetchPortsMI.IsCanceled)
         {
            return;
         }

         if (mi.Error != null)
         {
            mFetchPortsMI.Error = mi.Error;
            NotifyCaller();
            return;
         }

         Vmomi.Dvs.DistributedVirtualPortArray ports =
            mi.ReturnValue as Vmomi.Dvs.DistributedVirtualPortArray;

         // In bucketed mode the first bucket always leaves keys pending, because more than 3000
         // were queued. This creates the accumulator once, and later buckets find it non-null and
         // append.
         if (mReturnedPorts == null && mPendingPortKeys.Count > 0)
         {
            mReturnedPorts = new Vmomi.Dvs.DistributedVirtualPortArray();
         }

         if (mReturnedPorts != null)
         {
            if (ports != null)
            {
               foreach (Vmomi.Dvs.DistributedVirtualPort dvport in ports)
               {
                  mReturnedPorts.Append(dvport);
               }
            }
         }
         else
         {
            // Single-call path: the result is kept as is, possibly null, which NotifyCaller turns
            // into an empty array.
            mReturnedPorts = ports;
         }

         // An empty queue means the last bucket or the only call has returned; otherwise the next
         // bucket is requested from inside this callback.
         if (mPendingPortKeys.Count == 0)
         {
            NotifyCaller();
         }
         else
         {
            FetchPorts();
         }
      }

      private void NotifyCaller()
      {
         // With no handler, or after cancellation, nothing is delivered and the caller only has
         // the invocation object.
         if (mReturnHandler != null && !mFetchPortsMI.IsCanceled)
         {
            // On error ReturnValue is left unset, and only Error carries the outcome.
            if (mFetchPortsMI.Error == null)
            {
               if (mReturnedPorts == null)
               {
                  mFetchPortsMI.ReturnValue =
                     new Vmomi.Dvs.DistributedVirtualPortArray();
               }
               else
               {
                  mFetchPortsMI.ReturnValue = mReturnedPorts;
               }
            }

            mReturnHandler(mFetchPortsMI);
         }
      }

      /// <summary>
      /// The invocation returned to the caller in place of a single server call. It stores args,
      /// result and error in plain fields and reports its method as FetchPorts, while Target,
      /// StackTrace and ActionName carry no data.
      /// </summary>
      private class FetchPortsMethodInvocation : MethodInvocation, Invocation
      {
         public void Cancel()
         {
            // Only sets the flag; the callbacks read it and then stop requesting buckets and
            // notifying, but nothing here recalls a request already sent.
            mIsCanceled = true;
         }

         public StackTrace StackTrace
         {
            get
            {
               return null;
            }
         }

         public string ActionName
         {
            get
            {
               return String.Empty;
            }
         }

         public bool IsCanceled
         {
            get
            {
               return mIsCanceled;
            }
         }

         public Type ReturnType
         {
            get
            {
               return typeof(Vmomi.Dvs.DistributedVirtualPortArray);
            }
         }

         public bool ReturnNotificationEnabled
         {
            get
            {
               return false;
            }
            set
            {}
         }

         public ManagedObject Target
         {
            get
            {
               return null;
            }
         }

         public object[] Args
         {
            get
            {
               return mArgs;
            }
            set
            {
               mArgs = value;
            }
         }

         public object ReturnValue
         {
            get
            {
               return mReturnValue;
            }
            set
            {
               mReturnValue = value;
            }
         }

         public Exception Error
         {
            get
            {
               return mError;
            }
            set
            {
               mError = value;
            }
         }

         public MethodName MethodName
         {
            get
            {
               return VmomiSupport.MetaTypes.Vmomi.DistributedVirtualSwitch.FetchPorts;
            }
         }

         private Exception mError;
         private object mReturnValue;
         private bool mIsCanceled;
         private object[] mArgs;
      }
   }

}
