// Stand-in for the server's performance statistics (Vmomi.PerformanceManager): sampled series
// as plain values.
using System;
using VirtualInfrastructure;

namespace Vmomi
{
   public class PerformanceManager : ManagedObject
   {
      public class SampleInfo : DataObject
      {
         public DateTime Timestamp { get; set; }
         public int Interval { get; set; }
      }
      public class SampleInfoArray : ArrayObject<SampleInfo>
      {
         public SampleInfoArray() { }
         public SampleInfoArray(int capacity) : base(capacity) { }
      }
      public class LongArray : ArrayObject<long>
      {
         public LongArray() { }
         public LongArray(int capacity) : base(capacity) { }
      }
      /// <summary>One counter's values, one a sample.</summary>
      public class IntSeries : DataObject
      {
         public LongArray Value { get; set; }
      }
   }
}
