using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Vmomi;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Util;

namespace VpxClientCommon
{
   /// <summary>
   /// What a navigation tree remembers for its user: its style, each style's filter, the nodes
   /// the user expanded (per style and server) and named values such as the selected node.
   /// Values live in memory; while PersistSettings is set they are also written to the client's
   /// UI preferences key, under names that start with KeyPrefix, and a value not yet in memory
   /// is read from there.
   /// </summary>
   public class NavViewSettings
   {
      private const string TREE_STYLE = "TreeStyle";
      private const string FILTER = "Filter.";
      private const string EXPANDED = "ExpandedNodes.";

      /// <summary>
      /// Values by their full name (prefix and name). A null value is a name known to be unset.
      /// </summary>
      private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
      private bool mPersistSettings;
      private string mKeyPrefix = String.Empty;

      public bool PersistSettings
      {
         get { return mPersistSettings; }
         set { mPersistSettings = value; }
      }

      /// <summary>
      /// Put in front of every name, so that several trees keep their settings apart (NavView
      /// uses its control name and a dot).
      /// </summary>
      public string KeyPrefix
      {
         get { return mKeyPrefix; }
         set { mKeyPrefix = (value == null) ? String.Empty : value; }
      }

      /// <summary>
      /// The tree style last stored; Hosts when none is.
      /// </summary>
      public TreeStyles TreeStyle
      {
         get
         {
            int? style = ToInt(Read(TREE_STYLE));
            if (style.HasValue && Enum.IsDefined(typeof(TreeStyles), style.Value))
               return (TreeStyles)style.Value;
            return TreeStyles.Hosts;
         }
         set { Write(TREE_STYLE, (int)value); }
      }

      /// <summary>
      /// A named value, or null when it was never set. Setting null forgets it.
      /// </summary>
      public object this[string name]
      {
         get { return Read(name); }
         set { Write(name, value); }
      }

      /// <summary>
      /// The filter stored for the style, or None when there is none (the style's own filter
      /// then applies).
      /// </summary>
      public TreeFilters GetFilterSettingForTreeStyle(TreeStyles treeStyle)
      {
         int? filter = ToInt(Read(FILTER + StyleName(treeStyle)));
         return filter.HasValue ? (TreeFilters)filter.Value : TreeFilters.None;
      }

      public void SaveFilterSettingForTreeStyle(TreeFilters treeFilter, TreeStyles treeStyle)
      {
         Write(FILTER + StyleName(treeStyle), (int)treeFilter);
      }

      /// <summary>
      /// The Guids of the entities of the server that the user left expanded in the style. The
      /// set is a copy: changing it changes nothing stored, and the Update methods may be called
      /// while it is being enumerated.
      /// </summary>
      public Set<string> GetUserExpandedNodeState(TreeStyles treeStyle, string serverUuid)
      {
         Set<string> guids = new Set<string>();
         foreach (string guid in ReadExpandedNodes(treeStyle, serverUuid))
         {
            guids.Add(guid);
         }
         return guids;
      }

      /// <summary>
      /// Records the entity as expanded, or as no longer expanded, in the style.
      /// </summary>
      public void UpdateUserExpandedNodeState(ManagedEntity entity, TreeStyles treeStyle, bool expanded)
      {
         if (entity == null)
            return;

         List<string> guids = ReadExpandedNodes(treeStyle, entity.ServerUuid);
         bool known = guids.Contains(entity.Guid);
         if (expanded == known)
            return;

         if (expanded)
            guids.Insert(IndexForExpandedNode(guids, entity), entity.Guid);
         else
            guids.Remove(entity.Guid);
         Write(ExpandedName(treeStyle, entity.ServerUuid), guids.ToArray());
      }

      /// <summary>
      /// Where a newly expanded entity goes among the Guids: before the first entity below it, so
      /// that a tree restoring them in order opens each node after its parent. A tree showing a
      /// selected node opens the node's ancestors from the bottom up.
      /// </summary>
      private static int IndexForExpandedNode(List<string> guids, ManagedEntity entity)
      {
         VmomiSupport.Inventory.Topology topology = entity.Service.Inventory.Topology;
         for (int i = 0; i < guids.Count; i++)
         {
            ManagedEntity below = entity.Service.ManagedObjects[guids[i]] as ManagedEntity;
            for (int depth = 0; below != null && depth < 1000; depth++)
            {
               below = topology.ParentOf(below);
               if (below == entity)
                  return i;
            }
         }
         return guids.Count;
      }

      /// <summary>
      /// Records the entity that the tree node shows; placeholder nodes, which show none, are
      /// ignored.
      /// </summary>
      public void UpdateUserExpandedNodeState(TreeNode treeNode, TreeStyles treeStyle, bool expanded)
      {
         if (treeNode == null)
            return;

         NodeInfo info = treeNode.Tag as NodeInfo;
         if (info == null || info.Node == null)
            return;

         UpdateUserExpandedNodeState(info.Node.Entity, treeStyle, expanded);
      }

      /// <summary>
      /// Records whether the tree node is expanded now.
      /// </summary>
      public void UpdateUserExpandedNodeState(TreeNode treeNode, TreeStyles treeStyle)
      {
         if (treeNode == null)
            return;

         UpdateUserExpandedNodeState(treeNode, treeStyle, treeNode.IsExpanded);
      }

      private List<string> ReadExpandedNodes(TreeStyles treeStyle, string serverUuid)
      {
         string[] guids = Read(ExpandedName(treeStyle, serverUuid)) as string[];
         return (guids == null) ? new List<string>() : new List<string>(guids);
      }

      private static string ExpandedName(TreeStyles treeStyle, string serverUuid)
      {
         return EXPANDED + StyleName(treeStyle) + "." + serverUuid;
      }

      /// <summary>
      /// The style's number: some styles have two names, so the name would not be one text.
      /// </summary>
      private static string StyleName(TreeStyles treeStyle)
      {
         return ((int)treeStyle).ToString();
      }

      private static int? ToInt(object value)
      {
         if (value is int)
            return (int)value;

         int result;
         if (value is string && Int32.TryParse((string)value, out result))
            return result;
         return null;
      }

      private object Read(string name)
      {
         string fullName = mKeyPrefix + name;
         object value;
         if (mValues.TryGetValue(fullName, out value))
            return value;

         if (mPersistSettings)
         {
            try
            {
               RegKey.GetProp(RegKey.ClientKeys.PREFERENCES_UI, fullName, ref value);
            }
            catch (Exception e)
            {
               Log.Trace("Could not read the navigation setting " + fullName, e);
            }
            // A forgotten value is stored as an empty string, as RegKey does for its own values.
            if (String.Empty.Equals(value))
               value = null;
            mValues[fullName] = value;
         }
         return value;
      }

      private void Write(string name, object value)
      {
         string fullName = mKeyPrefix + name;
         mValues[fullName] = value;

         if (! mPersistSettings)
            return;

         try
         {
            RegKey.SaveProp(RegKey.ClientKeys.PREFERENCES_UI, fullName, (value == null) ? String.Empty : value);
         }
         catch (Exception e)
         {
            // The setting still holds for this session.
            Log.Trace("Could not store the navigation setting " + fullName, e);
         }
      }
   }
}
