// Stand-in for the client runtime's property-collector helpers (VirtualInfrastructure.Utils.PropertyCollectorOps):
// property and traversal specs built from property paths, for Vmomi.Core.PropertyCollector.
using System;
using System.Collections.Generic;
using System.Linq;
using Vmomi;
using Vmomi.Core;

namespace VirtualInfrastructure.Utils
{
   public static class PropertyCollectorOps
   {
      /// <summary>
      /// One property spec per server type the paths start at, in the order the types first appear,
      /// each asking for its paths. A path made from text alone (no declaring type) is asked of every object.
      /// </summary>
      public static PropertyCollector.PropertySpecArray ToPropSpecs(params PropertyPath[] paths)
      {
         PropertyCollector.PropertySpecArray specs = new PropertyCollector.PropertySpecArray();
         foreach (PropertyPath path in paths) {
            Merge2ndInto1st(specs, ToPropertySpec(path));
         }
         return specs;
      }

      /// <summary>A spec asking for the one path of the type it starts at.</summary>
      public static PropertyCollector.PropertySpec ToPropertySpec(PropertyPath path)
      {
         PropertyCollector.PropertySpec spec = PropertyCollector.PropertySpec.NewInstance();
         spec.Type = TypeOf(path);
         spec.PathSet.Append(path);
         return spec;
      }

      /// <summary>A traversal from objects of the path's type to the objects the path holds; it selects nothing further yet.</summary>
      public static PropertyCollector.TraversalSpec ToTraversalSpec(PropertyPath path)
      {
         PropertyCollector.TraversalSpec spec = PropertyCollector.TraversalSpec.NewInstance();
         spec.Type = TypeOf(path);
         spec.Path = path;
         spec.Skip = false;
         return spec;
      }

      /// <summary>
      /// Adds the spec's paths to the spec of the same type in the array, or appends a copy of the
      /// spec when the array has none of that type. The array never shares a path set with the spec.
      /// </summary>
      public static void Merge2ndInto1st(PropertyCollector.PropertySpecArray specs, PropertyCollector.PropertySpec spec)
      {
         PropertyCollector.PropertySpec same = specs.FirstOrDefault(s => s.Type == spec.Type);
         if (same == null) {
            same = PropertyCollector.PropertySpec.NewInstance();
            same.Type = spec.Type;
            specs.Append(same);
         }
         if (same.PathSet == null) {
            same.PathSet = new PropertyPathArray();
         }
         same.All = same.All || spec.All;
         if (spec.PathSet != null) {
            foreach (PropertyPath path in spec.PathSet.ToArray()) {
               if (!same.PathSet.Contains(path)) {
                  same.PathSet.Append(path);
               }
            }
         }
      }

      private static Type TypeOf(PropertyPath path)
      {
         return path.DeclaringType ?? typeof(ManagedObject);
      }
   }
}
