// Stand-in for the client runtime's utility library (VirtualInfrastructure.Utils): logging,
// assertions, tree options, string helpers, and the read-only/immutable collection
// types the library passes around.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace VirtualInfrastructure.Utils
{
   /// <summary>The client's trace log: one text file under the temp folder.</summary>
   public static class Log
   {
      [Flags]
      public enum TraceType
      {
         Trace = 1, Information = 2, Warning = 4, Error = 8, Errors = 8, Dialog = 16, Silent = 32,
         PERFORMANCE = 64, Inconsistant = 128, NavView = 256
      }

      private static readonly object sLock = new object();
      public static string FileName = Path.Combine(Path.GetTempPath(), "VpxClientCommon.log");

      public static string[] ImportantFileNames
      {
         get { return File.Exists(FileName) ? new[] { FileName } : new string[0]; }
      }

      public static void OperateOnLogFile(Action action)
      {
         lock (sLock) { action(); }
      }

      public static void Trace(string message, TraceType type)
      {
         lock (sLock) {
            File.AppendAllText(FileName, string.Format("{0:u} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine));
         }
      }
      public static void Trace(string message) { Trace(message, TraceType.Trace); }
      public static void Trace(Exception e) { Trace(e.ToString(), TraceType.Error); }
      public static void Trace(string message, Exception e) { Trace(message + ": " + e, TraceType.Error); }
      public static void Trace(string message, Exception e, string category) { Trace(category + ": " + message + ": " + e, TraceType.Error); }
      public static void Trace(string message, string category, TraceType type) { Trace(category + ": " + message, type); }
      public static void Trace(string message, string category) { Trace(category + ": " + message, TraceType.Trace); }

      public static void WriteStackTrace(TextWriter writer, StackTrace trace, bool withFileInfo)
      {
         writer.Write(trace.ToString());
      }
   }

   /// <summary>A named log; it writes to the one trace log with its name in front.</summary>
   public class Logger
   {
      public static readonly Logger Unknown = new Logger("Unknown");
      public readonly string Name;
      public Logger(string name) { Name = name; }
      public void Trace(string message) { Log.Trace(Name + ": " + message); }
      public void Trace(string message, Log.TraceType type) { Log.Trace(Name + ": " + message, type); }
      public void Trace(Exception e) { Log.Trace(Name, e); }
      public void Trace(Exception e, string message) { Log.Trace(Name + ": " + message, e); }
      public void Trace(string message, Exception e) { Log.Trace(Name + ": " + message, e); }
   }

   /// <summary>Assertions that log a failure to their logger.</summary>
   public class Diagnostics
   {
      public static readonly Diagnostics Unknown = new Diagnostics(Logger.Unknown);
      private readonly Logger mLogger;
      public Diagnostics(Logger logger) { mLogger = logger ?? Logger.Unknown; }
      public Logger Log { get { return mLogger; } }
      public void Assert(bool condition) { Assert(condition, "(no message)"); }
      public void Assert(bool condition, string message)
      {
         if (!condition) {
            mLogger.Trace("Assertion failed: " + message + Environment.NewLine + new StackTrace(1, true),
                          VirtualInfrastructure.Utils.Log.TraceType.Error);
         }
      }
   }

   /// <summary>How the inventory tree behaves: follow finished tasks, show several servers.</summary>
   [Flags]
   public enum Options
   {
      Default = 0,
      AutoRefreshOnTaskCompletion = 1,
      SupportMultipleServices = 2
   }

   /// <summary>Text helpers for what the server sends and the client saves.</summary>
   public static class StringOps
   {
      /// <summary>Undoes the server's escapes in names: %2f is '/', %5c is '\\', %25 is '%'.</summary>
      public static string ReformatWebCode(string text)
      {
         if (string.IsNullOrEmpty(text)) {
            return text;
         }
         System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
         for (int i = 0; i < text.Length; i++) {
            string code = i + 3 <= text.Length ? text.Substring(i, 3).ToLowerInvariant() : null;
            if (code == "%2f" || code == "%5c" || code == "%25") {
               sb.Append(code == "%2f" ? '/' : code == "%5c" ? '\\' : '%');
               i += 2;
            } else {
               sb.Append(text[i]);
            }
         }
         return sb.ToString();
      }

      /// <summary>The text with every line ending made CR LF.</summary>
      public static string ToCrLf(string text)
      {
         if (text == null) {
            return null;
         }
         return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
      }
   }

   /// <summary>A dictionary whose indexer answers default(V) for a missing key.</summary>
   public class Map<K, V> : Dictionary<K, V>
   {
      public Map() { }
      public new V this[K key]
      {
         get { V v; return TryGetValue(key, out v) ? v : default(V); }
         set { base[key] = value; }
      }
      public bool Contains(K key) { return ContainsKey(key); }
      public void Add(KeyValuePair<K, V> item) { Add(item.Key, item.Value); }
   }

   public class ReadOnlyMap<K, V> : IEnumerable<KeyValuePair<K, V>>
   {
      protected readonly Dictionary<K, V> mItems;
      protected ReadOnlyMap(IDictionary<K, V> items) { mItems = new Dictionary<K, V>(items); }
      public V this[K key] { get { V v; return mItems.TryGetValue(key, out v) ? v : default(V); } }
      public ICollection<K> Keys { get { return mItems.Keys; } }
      public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { return mItems.GetEnumerator(); }
      IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }

   public class ImmutableMap<K, V> : ReadOnlyMap<K, V>
   {
      public ImmutableMap(IDictionary<K, V> items) : base(items) { }
   }

   public class ReadOnlyList<T> : IEnumerable<T>
   {
      protected readonly List<T> mItems;
      protected ReadOnlyList(IEnumerable<T> items) { mItems = new List<T>(items ?? new T[0]); }
      public T this[int index] { get { return mItems[index]; } }
      public int Count { get { return mItems.Count; } }
      public bool Contains(T item) { return mItems.Contains(item); }
      public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }
      IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }

   public class ImmutableList<T> : ReadOnlyList<T>
   {
      public ImmutableList(IEnumerable<T> items) : base(items) { }
   }

   public class ReadOnlySet<T> : IEnumerable<T>
   {
      protected readonly HashSet<T> mItems;
      protected ReadOnlySet(IEnumerable<T> items) { mItems = new HashSet<T>(items ?? new T[0]); }
      public bool Contains(T item) { return mItems.Contains(item); }
      public int Count { get { return mItems.Count; } }
      public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }
      IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }

   public class ImmutableSet<T> : ReadOnlySet<T>
   {
      public static readonly ImmutableSet<T> Empty = new ImmutableSet<T>(new T[0]);
      public ImmutableSet(IEnumerable<T> items) : base(items) { }
   }

   /// <summary>A modifiable set.</summary>
   public class Set<T> : ReadOnlySet<T>, ICollection<T>
   {
      public Set() : base(null) { }
      public Set(int capacity) : base(null) { }
      public Set(IEnumerable<T> items) : base(items) { }
      public void Add(T item) { mItems.Add(item); }
      public bool Remove(T item) { return mItems.Remove(item); }
      public void Clear() { mItems.Clear(); }
      public void CopyTo(T[] array, int index) { mItems.CopyTo(array, index); }
      public bool IsReadOnly { get { return false; } }
   }
}
