/*
 * Top node of the storage tree above the datastores: it shows a fixed localized name, has empty
 * path and name strings, has no parent and is always a container.
 */
using static Vmomi.Host.DatastoreBrowser;
using VpxClientCommon;

namespace VpxClientCommon.DatastoreBrowserClient.Private {
   internal class IRootInfoItemImpl : IRootInfoItem {
      private string mDisplayName = string.Empty;

      public IRootInfoItemImpl() {
      }

      #region IStorageItemInfo Members

      /// <summary>
      /// Name would be "Datastores"
      /// </summary>
      public virtual string DisplayName {
         get {
            return VpxClientCommonStrings.IRootInfoItemImpl_DisplayName_Datastores;
         }
      }

      public string Path {
         get { return string.Empty; }
      }

      public string FullPath {
         get { return string.Empty; }
      }

      public string DatastoreName {
         get { return string.Empty; }
      }

      /// <summary>
      /// A null parent marks the top of the tree.
      /// </summary>
      public IStorageItemInfo GetParent() {
         return null;
      }

      public virtual bool IsContainer() { return true; }

      #endregion

      /// <summary>
      /// Shows the same localized name wherever the item is rendered as text.
      /// </summary>
      public override string ToString() {
         return DisplayName;
      }

      public string Name {
         get { return string.Empty; }
      }

      public string GetTypeName() {
         return string.Empty;
      }

      public void _Delete() {
      }
   }
} // namespace
