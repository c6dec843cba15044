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
      }
      public class LongArray : ArrayObject<long> { }
      /// <summary>One counter's values, one a sample.</summary>
      public class IntSeries : DataObject
      {
         public LongArray Value { get; set; }
      }
   }
}
