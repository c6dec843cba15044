namespace VpxClientCommon
{
   /// <summary>
   /// The styles of the navigation tree: which part of the inventory it shows. NavView derives
   /// each style's default filter from it (NavView.ToTreeFilter) and keeps the per-style settings
   /// under it. Some callers spell a style otherwise; those spellings are aliases, the same value.
   /// </summary>
   public enum TreeStyles
   {
      /// <summary>
      /// No particular style; every type is shown. Also the value of a style not yet set, which
      /// is why Hosts is not zero: NavView's constructor must see a change when it sets Hosts.
      /// </summary>
      Unnamed = 0,
      /// <summary>Hosts and clusters, with their resource pools and virtual machines.</summary>
      Hosts = 1,
      /// <summary>Virtual machines and templates in their folders.</summary>
      VmTemplateFolders = 2,
      /// <summary>Datastores in their folders.</summary>
      Datastores = 3,
      /// <summary>Networks and distributed switches in their folders.</summary>
      Networks = 4,
      /// <summary>A filter set by the caller (NavView.TreeFilter).</summary>
      Custom = 5,
      DatastoresAndClusters = 6,
      NetworksAndClusters = 7,
      Datacenters = 8,
      VMandHosts = 9,

      Host = Hosts,
      HostsAndClusters = Hosts,
      VMAndTemplate = VmTemplateFolders,
      VMsAndTemplates = VmTemplateFolders,
      Datastore = Datastores,
      Network = Networks,
   }
}
