// Stand-in for the server's object model (Vmomi): the values the inventory's entities and the
// service instance carry (about info, service content, runtime states of machines and hosts,
// cluster, switch and port group configuration, extensions and server settings). The stand-in
// server (stubs/Server) fills them in from its inventory file.
using System;
using VirtualInfrastructure;

namespace Vmomi
{
   /// <summary>What a server or host says about itself.</summary>
   public class AboutInfo : DataObject
   {
      public string Name { get; set; }
      public string FullName { get; set; }
      public string Version { get; set; }
      public string Build { get; set; }
      public string OsType { get; set; }
      /// <summary>The kind of product: "vpx" for a management server, other ids for hosts.</summary>
      public string ProductLineId { get; set; }
      public string ApiType { get; set; }
      public string ApiVersion { get; set; }
      public string InstanceUuid { get; set; }
   }

   /// <summary>The service instance's managers and root folder, as the server hands them out.</summary>
   public class ServiceInstanceContent : DataObject
   {
      public Folder RootFolder { get; set; }
      public AboutInfo About { get; set; }
      public Option.OptionManager Setting { get; set; }
      public FileManager FileManager { get; set; }
      public CustomFieldsManager CustomFieldsManager { get; set; }
      public ExtensionManager ExtensionManager { get; set; }
      public Core.PropertyCollector PropertyCollector { get; set; }
      public Event.EventManager EventManager { get; set; }
      public View.ViewManager ViewManager { get; set; }
      public TaskManager TaskManager { get; set; }
      public StorageResourceManager StorageResourceManager { get; set; }
   }

   public class NetworkArray : ArrayObject<Network>
   {
      public NetworkArray() { }
   }

   /// <summary>A label and a summary for the user.</summary>
   public class Description : DataObject
   {
      public string Label { get; set; }
      public string Summary { get; set; }
   }

   /// <summary>A plug-in registered with the server, and the entities it manages.</summary>
   public class Extension : DataObject
   {
      public string Key { get; set; }
      public string Version { get; set; }
      public Description Description { get; set; }
      public Ext.ManagedEntityInfoArray ManagedEntityInfo { get; set; }
   }

   public class ExtensionArray : ArrayObject<Extension>
   {
      public ExtensionArray() { }
   }

   /// <summary>The server's list of extensions (property "extensionList").</summary>
   public class ExtensionManager : ManagedObject
   {
      public ExtensionArray GetExtensionList() { return Get<ExtensionArray>("extensionList"); }
   }
}

namespace Vmomi.Ext
{
   using VirtualInfrastructure;

   /// <summary>Which extension manages an entity, and as what type of its own.</summary>
   public class ManagedByInfo : DataObject
   {
      public string ExtensionKey { get; set; }
      public string Type { get; set; }
   }

   /// <summary>A type of entity an extension manages, with its icon.</summary>
   public class ManagedEntityInfo : DataObject
   {
      public string Type { get; set; }
      public string SmallIconUrl { get; set; }
      public string Description { get; set; }
   }

   public class ManagedEntityInfoArray : ArrayObject<ManagedEntityInfo>
   {
      public ManagedEntityInfoArray() { }
   }
}

namespace Vmomi.Option
{
   using System.Linq;
   using VirtualInfrastructure;

   public class OptionValue : DataObject
   {
      public string Key { get; set; }
      public object Value { get; set; }
   }

   public class OptionValueArray : ArrayObject<OptionValue>
   {
      public OptionValueArray() { }
   }

   /// <summary>The server's settings (property "setting"); changing them needs Global.Settings on the root folder.</summary>
   public class OptionManager : ManagedObject
   {
      public OptionValueArray GetSetting() { return Get<OptionValueArray>("setting"); }

      /// <summary>Sets the given values, replacing those with the same key.</summary>
      public void UpdateValues(OptionValueArray changedValue)
      {
         StandInServer.Server server = Service.Server;
         server.CheckPrivilege(server.RootFolder, "Global.Settings");
         OptionValueArray updated = new OptionValueArray();
         OptionValueArray old = GetSetting() ?? new OptionValueArray();
         foreach (OptionValue v in old.Where(o => !changedValue.Any(c => c.Key == o.Key))) {
            updated.Append(v);
         }
         foreach (OptionValue v in changedValue) {
            updated.Append((OptionValue)v.ValueClone());
         }
         server.Set(this, "setting", updated);
      }
   }
}

namespace Vmomi.Vm
{
   using VirtualInfrastructure;

   /// <summary>A virtual machine's running state (property "runtime").</summary>
   public class RuntimeInfo : DataObject
   {
      public VirtualMachine.PowerState PowerState { get; set; }
      public VirtualMachine.ConnectionState ConnectionState { get; set; }
      public VirtualMachine.FaultToleranceState FaultToleranceState { get; set; }
      public HostSystem Host { get; set; }
      public QuestionInfo Question { get; set; }
      public DateTime? BootTime { get; set; }
   }

   /// <summary>A question the virtual machine waits on the user to answer.</summary>
   public class QuestionInfo : DataObject
   {
      public string Id { get; set; }
      public string Text { get; set; }
      public MessageArray Message { get; set; }
   }
}

namespace Vmomi.Host
{
   using VirtualInfrastructure;

   /// <summary>A host's connection, maintenance and power state (property "runtime").</summary>
   public class RuntimeInfo : DataObject
   {
      public HostSystem.ConnectionState ConnectionState { get; set; }
      public bool InMaintenanceMode { get; set; }
      public HostSystem.PowerState PowerState { get; set; }
      public DateTime? BootTime { get; set; }
   }

   /// <summary>A host's configuration (property "config"): its product.</summary>
   public class ConfigInfo : DataObject
   {
      public string Name { get; set; }
      public AboutInfo Product { get; set; }
   }

   /// <summary>The host's managers (property "configManager").</summary>
   public class ConfigManager : DataObject
   {
      public StorageSystem StorageSystem { get; set; }
   }
}

namespace Vmomi.Cluster
{
   using VirtualInfrastructure;

   public class DrsConfigInfo : DataObject
   {
      public bool? Enabled { get; set; }
      public string DefaultVmBehavior { get; set; }
   }

   /// <summary>A cluster's configuration (property "configurationEx").</summary>
   public class ConfigInfoEx : DataObject
   {
      public DrsConfigInfo DrsConfig { get; set; }
   }
}

namespace Vmomi.Dvs
{
   using VirtualInfrastructure;

   /// <summary>What a switch lets the client do (property "capability"); null is unknown.</summary>
   public class DVSCapability : DataObject
   {
      public bool? DvsOperationSupported { get; set; }
      public bool? DvPortGroupOperationSupported { get; set; }
      public bool? DvPortOperationSupported { get; set; }
   }

   /// <summary>A switch's summary (property "summary"): its hosts.</summary>
   public class DVSSummary : DataObject
   {
      public string Name { get; set; }
      public string Uuid { get; set; }
      public HostSystemArray HostMember { get; set; }
   }

   /// <summary>A switch's configuration (property "config").</summary>
   public class DVSConfigInfo : DataObject
   {
      public string Name { get; set; }
      public int NumPorts { get; set; }
      public DistributedVirtualPortgroupArray UplinkPortgroup { get; set; }
   }

   /// <summary>A port group's configuration (property "config").</summary>
   public class DVPortgroupConfigInfo : DataObject
   {
      public string Key { get; set; }
      public string Name { get; set; }
      public int NumPorts { get; set; }
      /// <summary>"earlyBinding", "lateBinding" or "ephemeral".</summary>
      public string Type { get; set; }
      public DistributedVirtualSwitch DistributedVirtualSwitch { get; set; }
      public bool Uplink { get; set; }
   }
}
