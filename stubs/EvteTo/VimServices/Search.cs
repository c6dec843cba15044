// Stand-in for the client's search-service library (EvteTo.VimServices.Search): the filter and
// ordering criteria a list sends to an object-set provider, and what the services framework knows
// about a connected server.
using System;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;

namespace EvteTo.VimServices.Search
{
   public enum ComparisonOperator
   {
      /// <summary>The property's text contains the value (ignoring case).</summary>
      Contains
   }

   /// <summary>One filter condition: property, operator, value.</summary>
   public class FilterCriterion
   {
      public PropertyPath Property { get; set; }
      public ComparisonOperator ComparisonOperator { get; set; }
      public string Value { get; set; }
   }

   public enum OrderingType
   {
      Ascending,
      Descending
   }

   /// <summary>The properties a result set is sorted by, and the direction.</summary>
   public class OrderingCriteria
   {
      private ReadOnlySet<PropertyPath> mApplicableProperties = ImmutableSet<PropertyPath>.Empty;

      public ReadOnlySet<PropertyPath> ApplicableProperties
      {
         get { return mApplicableProperties; }
         set { mApplicableProperties = value ?? ImmutableSet<PropertyPath>.Empty; }
      }

      public OrderingType Type { get; set; }
   }

   /// <summary>What the services framework knows about a server: its name.</summary>
   public class VimServerInfo
   {
      private readonly string mName;

      public VimServerInfo(string name)
      {
         mName = name;
      }

      public string Name
      {
         get { return mName; }
      }
   }
}
