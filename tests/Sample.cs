using System;
using System.IO;
using System.Linq;
using StandInServer;
using VirtualInfrastructure;

namespace Tests
{
   /// <summary>The example's sample inventory, loaded into a new stand-in server over a copy of its datastores.</summary>
   internal static class Sample
   {
      internal static string ExampleDir
      {
         get
         {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "example", "inventory.xml"))) {
               dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(dir, "example");
         }
      }

      public static Server Load()
      {
         return Server.Load(NewCopy());
      }

      /// <summary>The inventory file of a new copy of the sample.</summary>
      public static string NewCopy()
      {
         string dir = Path.Combine(Path.GetTempPath(), "vpxsample-" + Guid.NewGuid().ToString("N"));
         Copy(ExampleDir, dir);
         return Path.Combine(dir, "inventory.xml");
      }

      private static void Copy(string from, string to)
      {
         Directory.CreateDirectory(to);
         foreach (string file in Directory.GetFiles(from)) {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
         }
         foreach (string sub in Directory.GetDirectories(from).Where(d => !new[] { "bin", "obj" }.Contains(Path.GetFileName(d)))) {
            Copy(sub, Path.Combine(to, Path.GetFileName(sub)));
         }
      }

      /// <summary>The entity of type T with the name.</summary>
      public static T Find<T>(this Server server, string name) where T : Vmomi.ManagedEntity
      {
         return server.Objects.OfType<T>().First(e => (string)e.GetPropertyValue("name") == name);
      }
   }
}
