// Stand-in for the server's property collector (Vmomi.Core.PropertyCollector): it follows object,
// traversal and selection specs over the stand-in server's model and returns the asked properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VirtualInfrastructure;

namespace Vmomi.Core
{
   public class PropertyCollector : ManagedObject
   {
      public class SelectionSpec : DataObject
      {
         public string Name { get; set; }
         public static SelectionSpec NewInstance() { return new SelectionSpec(); }
      }
      public class SelectionSpecArray : ArrayObject<SelectionSpec>
      {
         public SelectionSpecArray() { }
      }
      /// <summary>From an object of Type, go on to the objects in its property Path.</summary>
      public class TraversalSpec : SelectionSpec
      {
         public Type Type { get; set; }
         public PropertyPath Path { get; set; }
         public bool Skip { get; set; }
         public SelectionSpecArray SelectSet { get; set; }
         public static new TraversalSpec NewInstance() { return new TraversalSpec { SelectSet = new SelectionSpecArray() }; }
      }
      public class ObjectSpec : DataObject
      {
         public ManagedObject Obj { get; set; }
         public bool Skip { get; set; }
         public SelectionSpecArray SelectSet { get; set; }
         public static ObjectSpec NewInstance() { return new ObjectSpec { SelectSet = new SelectionSpecArray() }; }
      }
      public class ObjectSpecArray : ArrayObject<ObjectSpec>
      {
         public ObjectSpecArray() { }
      }
      public class PropertySpec : DataObject
      {
         public Type Type { get; set; }
         public bool All { get; set; }
         public PropertyPathArray PathSet { get; set; }
         public static PropertySpec NewInstance() { return new PropertySpec { PathSet = new PropertyPathArray() }; }
      }
      public class PropertySpecArray : ArrayObject<PropertySpec>
      {
         public PropertySpecArray() { }
      }
      public class FilterSpec : DataObject
      {
         public ObjectSpecArray ObjectSet { get; set; }
         public PropertySpecArray PropSet { get; set; }
         public static FilterSpec NewInstance() { return new FilterSpec { ObjectSet = new ObjectSpecArray(), PropSet = new PropertySpecArray() }; }
      }
      public class FilterSpecArray : ArrayObject<FilterSpec>
      {
         public FilterSpecArray() { }
      }
      public class ObjectContent : DataObject
      {
         public ManagedObject Obj { get; set; }
         public DynamicPropertyArray PropSet { get; set; }
      }
      public class ObjectContentArray : ArrayObject<ObjectContent>
      {
         public ObjectContentArray() { }
      }

      /// <summary>One property's change; an object's changes; a filter's updates.</summary>
      public class Change : DataObject
      {
         public enum Op { add, remove, assign, indirectRemove, Add = add, Remove = remove, Assign = assign, Delete = indirectRemove }
         public PropertyPath Name { get; set; }
         public Op Op_ { get; set; }
         public object Val { get; set; }
      }
      public class ChangeArray : ArrayObject<Change>
      {
         public ChangeArray() { }
      }
      public class ObjectUpdate : DataObject
      {
         public enum Kind { modify, enter, leave }
         public Kind Kind_ { get; set; }
         public ManagedObject Obj { get; set; }
         public ChangeArray ChangeSet { get; set; }
      }
      public class ObjectUpdateArray : ArrayObject<ObjectUpdate>
      {
         public ObjectUpdateArray() { }
      }
      public class FilterUpdate : DataObject
      {
         public ObjectUpdateArray ObjectSet { get; set; }
      }
      public class FilterUpdateArray : ArrayObject<FilterUpdate>
      {
         public FilterUpdateArray() { }
      }

      /// <summary>The properties the specs ask for, of every object they reach.</summary>
      public ObjectContentArray RetrieveContents(FilterSpecArray specSet)
      {
         ObjectContentArray result = new ObjectContentArray();
         foreach (FilterSpec spec in specSet) {
            foreach (ManagedObject mo in Select(spec)) {
               ObjectContent content = Contents(mo, spec.PropSet);
               if (content != null) {
                  result.Append(content);
               }
            }
         }
         return result;
      }

      /// <summary>The same, asynchronously: the handler gets the ObjectContentArray as the return value.</summary>
      public MethodInvocation RetrieveContents(FilterSpecArray specSet, MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "RetrieveContents", new object[] { specSet }, handler,
                                      () => RetrieveContents(specSet));
      }

      /// <summary>The objects a filter spec reaches, each once, in the order they are reached.</summary>
      internal static List<ManagedObject> Select(FilterSpec spec)
      {
         List<ManagedObject> found = new List<ManagedObject>();
         foreach (ObjectSpec os in spec.ObjectSet) {
            Dictionary<string, TraversalSpec> named = new Dictionary<string, TraversalSpec>();
            Collect(os.SelectSet, named);
            Visit(os.Obj, os.Skip, os.SelectSet, named, found, new HashSet<string>());
         }
         return found;
      }

      private static void Collect(SelectionSpecArray set, Dictionary<string, TraversalSpec> named)
      {
         if (set == null) {
            return;
         }
         foreach (SelectionSpec s in set) {
            TraversalSpec ts = s as TraversalSpec;
            if (ts != null && !string.IsNullOrEmpty(ts.Name) && !named.ContainsKey(ts.Name)) {
               named[ts.Name] = ts;
               Collect(ts.SelectSet, named);
            }
         }
      }

      private static void Visit(ManagedObject mo, bool skip, SelectionSpecArray selectSet,
                                Dictionary<string, TraversalSpec> named, List<ManagedObject> found,
                                HashSet<string> walked)
      {
         if (mo == null) {
            return;
         }
         if (!skip && !found.Contains(mo)) {
            found.Add(mo);
         }
         if (selectSet == null) {
            return;
         }
         foreach (SelectionSpec s in selectSet) {
            TraversalSpec ts = s as TraversalSpec;
            if (ts == null && s.Name != null) {
               named.TryGetValue(s.Name, out ts);
            }
            if (ts == null || !ts.Type.IsInstanceOfType(mo) || !walked.Add(mo.Id + "|" + ts.Name + "|" + ts.Path)) {
               continue;
            }
            object value = mo.GetPropertyValue(ts.Path.Path);
            IEnumerable next = value as IEnumerable;
            if (value is ManagedObject) {
               next = new[] { value };
            }
            if (next == null) {
               continue;
            }
            foreach (ManagedObject child in next.OfType<ManagedObject>()) {
               Visit(child, ts.Skip, ts.SelectSet, named, found, walked);
            }
         }
      }

      internal static ObjectContent Contents(ManagedObject mo, PropertySpecArray propSet)
      {
         PropertySpec[] specs = propSet.Where(ps => ps.Type.IsInstanceOfType(mo)).ToArray();
         if (specs.Length == 0) {
            return null;
         }
         DynamicPropertyArray props = new DynamicPropertyArray();
         foreach (PropertySpec ps in specs) {
            // A null PathSet with All false reads every property of the object in this stub, while
            // the vSphere API treats an unset pathSet as empty and then returns the object with no
            // properties.
            IEnumerable<PropertyPath> paths = ps.All || ps.PathSet == null
               ? mo.Properties.Keys.Select(k => new PropertyPath(k)).ToArray()
               : (IEnumerable<PropertyPath>)ps.PathSet;
            foreach (PropertyPath path in paths) {
               if (!props.Any(p => p.Name == path)) {
                  props.Append(new DynamicProperty { Name = path, Val = mo.GetPropertyValue(path.Path) });
               }
            }
         }
         return new ObjectContent { Obj = mo, PropSet = props };
      }
   }
}
