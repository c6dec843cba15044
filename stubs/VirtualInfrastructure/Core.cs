// Stand-in for the client runtime (VirtualInfrastructure): data objects, arrays, property paths,
// method names, asynchronous invocations and faults as the server's object model hands them out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace VirtualInfrastructure
{
   /// <summary>Marks a value that the server sends by value.</summary>
   public interface IDataObject { }

   public interface IValueEssential
   {
      bool IsEquivalent(object other);
   }

   /// <summary>A value sent by the server; clones and compares itself field by field.</summary>
   public class DataObject : IDataObject, IValueEssential
   {
      public virtual object ValueClone()
      {
         DataObject copy = (DataObject)MemberwiseClone();
         foreach (PropertyInfo p in GetType().GetProperties()) {
            if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) {
               ArrayObject array = p.GetValue(this, null) as ArrayObject;
               if (array != null) {
                  p.SetValue(copy, array.ValueClone(), null);
               }
            }
         }
         return copy;
      }

      public virtual bool IsEquivalent(object other)
      {
         if (other == null || other.GetType() != GetType()) {
            return false;
         }
         foreach (PropertyInfo p in GetType().GetProperties()) {
            if (p.GetIndexParameters().Length == 0 && !Equivalent(p.GetValue(this, null), p.GetValue(other, null))) {
               return false;
            }
         }
         return true;
      }

      internal static bool Equivalent(object a, object b)
      {
         if (a == null || b == null) {
            return a == null && b == null;
         }
         IValueEssential v = a as IValueEssential;
         return v != null ? v.IsEquivalent(b) : a.Equals(b);
      }
   }

   /// <summary>An array of values sent by the server.</summary>
   public abstract class ArrayObject : IEnumerable, IValueEssential
   {
      protected readonly ArrayList mItems = new ArrayList();

      public abstract Type ElementType { get; }
      public int Count { get { return mItems.Count; } }
      public IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }

      public object ValueClone()
      {
         ArrayObject copy = (ArrayObject)Activator.CreateInstance(GetType());
         foreach (object item in mItems) {
            DataObject d = item as DataObject;
            copy.mItems.Add(d != null ? d.ValueClone() : item);
         }
         return copy;
      }

      public bool IsEquivalent(object other)
      {
         ArrayObject o = other as ArrayObject;
         if (o == null || o.Count != Count) {
            return false;
         }
         for (int i = 0; i < Count; i++) {
            if (!DataObject.Equivalent(mItems[i], o.mItems[i])) {
               return false;
            }
         }
         return true;
      }
   }

   public class ArrayObject<T> : ArrayObject, IEnumerable<T>
   {
      public ArrayObject() { }
      public ArrayObject(int capacity) { mItems.Capacity = capacity; }
      public ArrayObject(IEnumerable<T> items) { foreach (T item in items) { mItems.Add(item); } }

      public override Type ElementType { get { return typeof(T); } }
      public T this[int index] { get { return (T)mItems[index]; } }
      public void Append(T item) { mItems.Add(item); }
      public bool Contains(T item) { return mItems.Contains(item); }
      public T[] ToArray() { return mItems.Cast<T>().ToArray(); }
      IEnumerator<T> IEnumerable<T>.GetEnumerator() { return mItems.Cast<T>().GetEnumerator(); }
   }

   public class StringArray : ArrayObject<string>
   {
      public StringArray() { }
      public StringArray(IEnumerable<string> items) : base(items) { }
   }

   public class TypeArray : ArrayObject<Type>
   {
      public TypeArray() { }
   }

   /// <summary>
   /// A dotted path to a property of a managed object or data object, e.g. "config.hardware.device".
   /// A part may name one element of an array property by its key: customValue[3], triggeredAlarmState["alarm-1"].
   /// </summary>
   public class PropertyPath
   {
      private const string MetaPrefix = "VmomiSupport.MetaTypes.Vmomi.";
      private static readonly Lazy<Dictionary<string, Type>> sServerTypes = new Lazy<Dictionary<string, Type>>(
         () => typeof(PropertyPath).Assembly.GetTypes()
                  .Where(t => t.Namespace != null && (t.Namespace == "Vmomi" || t.Namespace.StartsWith("Vmomi.")))
                  .GroupBy(t => t.FullName.Replace('+', '.'))
                  .ToDictionary(g => g.Key, g => g.First()));

      public readonly string Path;
      /// <summary>The server type whose property the path starts at; null for a path made from text alone.</summary>
      public readonly Type DeclaringType;

      /// <summary>A path of one of MetaTypes' path classes takes the server type its class is named after.</summary>
      public PropertyPath(string path) { Path = path; DeclaringType = TypeOfPathClass(GetType()); }
      public PropertyPath(string path, Type declaringType) { Path = path; DeclaringType = declaringType; }

      public PropertyPath Child(string name) { return new PropertyPath(Path.Length == 0 ? name : Path + "." + name, DeclaringType); }

      /// <summary>The path to the element of this array property whose key is given, or whose Key property is.</summary>
      public PropertyPath this[object element]
      {
         get { return new PropertyPath(Path + "[" + KeyText(element) + "]", DeclaringType); }
      }

      /// <summary>The first part, e.g. customValue[3] of customValue[3].value.</summary>
      public PropertyPath Top
      {
         get { return new PropertyPath(Segments()[0], DeclaringType); }
      }

      /// <summary>The rest after the first part; the path itself when it has one part only.</summary>
      public PropertyPath NestedProperty
      {
         get
         {
            List<string> segments = Segments();
            return segments.Count < 2 ? this : new PropertyPath(string.Join(".", segments.Skip(1).ToArray()), null);
         }
      }

      /// <summary>The key of the array element the path ends at, without quotes; null when it ends at no element.</summary>
      public string ArrayKey
      {
         get
         {
            List<string> segments = Segments();
            string last = segments[segments.Count - 1];
            int open = last.IndexOf('[');
            if (open < 0 || !last.EndsWith("]")) {
               return null;
            }
            string key = last.Substring(open + 1, last.Length - open - 2);
            return key.Length >= 2 && key[0] == '"' && key[key.Length - 1] == '"'
               ? key.Substring(1, key.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\") : key;
         }
      }

      /// <summary>True when this path is the other one or lies beneath it (a property or an element of it).</summary>
      public bool IsSubPropertyOf(PropertyPath other)
      {
         if (other == null) {
            return false;
         }
         return other.Path.Length == 0 || Path == other.Path ||
                Path.StartsWith(other.Path + ".") || Path.StartsWith(other.Path + "[");
      }

      /// <summary>The parts, split at dots outside keys.</summary>
      private List<string> Segments()
      {
         List<string> segments = new List<string>();
         int start = 0;
         bool inKey = false, inQuotes = false;
         for (int i = 0; i < Path.Length; i++) {
            char c = Path[i];
            if (inQuotes) {
               if (c == '\\') {
                  i++;
               } else if (c == '"') {
                  inQuotes = false;
               }
            } else if (c == '"' && inKey) {
               inQuotes = true;
            } else if (c == '[') {
               inKey = true;
            } else if (c == ']') {
               inKey = false;
            } else if (c == '.' && !inKey) {
               segments.Add(Path.Substring(start, i - start));
               start = i + 1;
            }
         }
         segments.Add(Path.Substring(start));
         return segments;
      }

      /// <summary>Whole numbers as they are; any other key quoted; a data object by its Key property.</summary>
      private static string KeyText(object element)
      {
         if (element == null) {
            throw new ArgumentNullException("element");
         }
         if (element is int || element is long || element is short) {
            return Convert.ToString(element);
         }
         if (element is string || element.GetType().IsPrimitive || element is Enum) {
            return "\"" + Convert.ToString(element).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
         }
         PropertyInfo key = element.GetType().GetProperty("Key", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
         if (key == null) {
            throw new ArgumentException(element.GetType().Name + " has no key to name an array element by");
         }
         return KeyText(key.GetValue(element, null));
      }

      /// <summary>The server type a MetaTypes path class (or the class it is nested in) is named after.</summary>
      private static Type TypeOfPathClass(Type pathClass)
      {
         for (Type t = pathClass; t != null; t = t.DeclaringType) {
            string name = t.FullName.Replace('+', '.');
            if (!name.StartsWith(MetaPrefix)) {
               return null;
            }
            Type serverType;
            if (sServerTypes.Value.TryGetValue("Vmomi." + name.Substring(MetaPrefix.Length), out serverType)) {
               return serverType;
            }
         }
         return null;
      }

      public override string ToString() { return Path; }
      public override bool Equals(object obj) { PropertyPath p = obj as PropertyPath; return p != null && p.Path == Path; }
      public override int GetHashCode() { return Path.GetHashCode(); }
      public static bool operator ==(PropertyPath a, PropertyPath b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
      public static bool operator !=(PropertyPath a, PropertyPath b) { return !(a == b); }
   }

   /// <summary>A server method: the managed type that declares it and its name.</summary>
   public class MethodName
   {
      public readonly Type Type;
      public readonly string Name;
      public MethodName(Type type, string name) { Type = type; Name = name; }
      /// <summary>The stand-in's client method of that name, if any.</summary>
      public MethodInfo MethodInfo
      {
         get { return Type == null ? null : Type.GetMethods().FirstOrDefault(m => m.Name == Name); }
      }
      /// <summary>The method's name.</summary>
      public string Value { get { return Name; } }
      public override string ToString() { return Name; }
      /// <summary>Two names are equal when their method names are: a method keeps its name in every type that has it.</summary>
      public override bool Equals(object obj) { MethodName m = obj as MethodName; return m != null && m.Name == Name; }
      public override int GetHashCode() { return Name.GetHashCode(); }
      public static bool operator ==(MethodName a, MethodName b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
      public static bool operator !=(MethodName a, MethodName b) { return !(a == b); }
   }

   /// <summary>A call that may be cancelled.</summary>
   public interface Invocation
   {
      void Cancel();
      bool IsCanceled { get; }
      StackTrace StackTrace { get; }
   }

   /// <summary>An asynchronous call to the server and, once it returns, its result or error.</summary>
   public interface MethodInvocation
   {
      ManagedObject Target { get; }
      MethodName MethodName { get; }
      string ActionName { get; }
      object[] Args { get; set; }
      object ReturnValue { get; set; }
      Type ReturnType { get; }
      Exception Error { get; set; }
      bool ReturnNotificationEnabled { get; set; }
      bool IsCanceled { get; }
   }

   public delegate void MethodInvocationReturnHandler(MethodInvocation mi);

   /// <summary>What was called when a fault was raised.</summary>
   public class MethodInvocationInfo
   {
      public ManagedObject Target { get; set; }
      public MethodName MethodName { get; set; }
      public object[] Args { get; set; }
   }

   /// <summary>An error raised by the server, with its localizable messages.</summary>
   public class FaultObject : Exception, IDataObject
   {
      public FaultObject() { }
      public FaultObject(string message) : base(message) { }

      public VmomiSupport.Service Service { get; set; }
      public MethodInvocationInfo InvocationInfo { get; set; }
      public Vmomi.LocalizableMessageArray FaultMessage { get; set; }

      /// <summary>The faults this one holds: each fault-typed property, or element of an array property.</summary>
      public List<FaultObject> GetNestedFaultList()
      {
         List<FaultObject> list = new List<FaultObject>();
         foreach (PropertyInfo p in GetType().GetProperties()) {
            if (p.DeclaringType == typeof(Exception) || p.GetIndexParameters().Length > 0) {
               continue;
            }
            object value = p.GetValue(this, null);
            if (value is FaultObject) {
               list.Add((FaultObject)value);
            } else if (value is ArrayObject) {
               list.AddRange(((ArrayObject)value).OfType<FaultObject>());
            }
         }
         return list;
      }
   }

   /// <summary>The server's message catalog: keys to localized texts with "{name}" arguments.</summary>
   public class CatalogManager
   {
      protected readonly Dictionary<string, string> mMessages = new Dictionary<string, string>();

      public void Add(string key, string text) { mMessages[key] = text; }

      public virtual string LocalizedMessageFor(string key, Vmomi.KeyAnyValueArray args)
      {
         string text;
         if (key == null || !mMessages.TryGetValue(key, out text)) {
            return "XXX " + key + " Common-localizedException";
         }
         if (args != null) {
            foreach (Vmomi.KeyAnyValue kv in args) {
               string name = kv.Key.StartsWith("$") ? kv.Key : "$" + kv.Key;
               text = text.Replace("{" + name + "}", Convert.ToString(kv.Value));
            }
         }
         return text;
      }
   }

   public class CatalogManager2 : CatalogManager
   {
      public bool HasKey(string key) { return key != null && mMessages.ContainsKey(key); }
   }
}
