/*
 * Item types for the datastore browser views. One wraps a query and resolves a localized display
 * name for it. One describes a real datastore from its summary and optional VM datastore info. The
 * last is a fixed vmimages pseudo-datastore. Both datastore items report themselves as containers
 * whose parent is a static root item of their class, so tree code can treat them alike. The real
 * item reads its name, sizes and accessibility from the summary and checks privileges on the
 * datastore that summary refers to. The vmimages item returns constants, with -1 for both sizes,
 * and grants browsing without any check.
 */
using System;
using System.Text;
using VirtualInfrastructure.Utils;
using System.Reflection;
using VmomiSupport;
using AppUtil;
using System.Windows.Forms;

namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   /// <summary>
   /// Holds info about current query to use with IDatastoreBrowser.
   /// For example user can select what file types to display.
   /// </summary>
   class FileTypesQueryItem
   {
      private Vmomi.Host.DatastoreBrowser.Query mQuery = null;

      public FileTypesQueryItem(Vmomi.Host.DatastoreBrowser.Query query)
      {
         mQuery = query;
         // The display name is computed once here; mQuery is assigned only in this constructor, so
         // the name stays in step with it.
         mDisplayName = BuildDisplayName();
      }

      private string mDisplayName = string.Empty;

      public Vmomi.Host.DatastoreBrowser.Query Query
      {
         get
         {
            return mQuery;
         }
      }

      public string DisplayName
      {
         get
         {
            return mDisplayName;
         }
      }

      public override string ToString()
      {
         return DisplayName;
      }

      private string BuildDisplayName()
      {
         string displayName = string.Empty;
         if (mQuery != null)
         {
            // The resource key is "DatastoreBrowser." plus the query's runtime type name; a query
            // of type FooQuery, say, looks up "DatastoreBrowser.FooQuery", and a missing string
            // falls back to "FooQuery".
            string resourceString = string.Format("DatastoreBrowser.{0}", mQuery.GetType().Name);
            StringResourceRepository repository = 
               new StringResourceRepository("VpxClientCommon.VpxClientCommonStrings", Assembly.GetExecutingAssembly());
            displayName = repository.GetString(resourceString);
            if (displayName == null)
            {
               displayName = mQuery.GetType().Name;
            }
         }
         else
         {
            // A null query gets the files-and-folders string.
            displayName = VpxClientCommonStrings.Private_FileTypesQueryItem_FilesAndFolders;
         }

         return displayName;
      }
   }

 
   /// <summary>
   /// Represents folder details in the folder view.
   /// </summary>
   class IDatastoreInfoItemImpl : IDatastoreInfoItem
   {
      Vmomi.Datastore.Summary mDatastoreSummary = null;
      /// <summary>
      /// Shared by all instances as the parent that GetParent returns.
      /// </summary>
      private static IRootInfoItem root = new IRootInfoItemImpl();

      /// <summary>
      /// Full path starting from root folder.
      /// </summary>
      private string mFullPath;

      public IDatastoreInfoItemImpl(
            VmomiSupport.Service service,
            Vmomi.Datastore.Summary datastoreSummary, 
                                    Vmomi.Vm.DatastoreInfo datastoreInfo)
      {
         VpxDebug.Assert(null != datastoreSummary);

         mDatastoreSummary = datastoreSummary;
         mDatastoreInfo = datastoreInfo;
          _service = service;

         if (mDatastoreSummary != null)
         {
            // The datastore comes from the summary and, when present, is used to look up its
            // datacenter in the service inventory.
            mDatastore = mDatastoreSummary.Datastore;
         }

         if (mDatastore != null)
         {
            mDatacenter = service.Inventory.DatacenterFor[mDatastoreSummary.Datastore];
         }
       
         // A summary named ds1, for example, gives "[ds1]".
         mFullPath = string.Format("[{0}]", mDatastoreSummary.Name);
      }

      public bool ReadOnly 
      {
         get 
         {
            if (mDatastoreInfo == null)
            {
               return false;
            }
            // The mode is compared case-insensitively to "readonly"; without DatastoreInfo the
            // item counts as writable.
            return ("readonly" == mDatastoreInfo.Mode.ToLower());
         }
      }

      public IStorageItemInfo GetParent()
      {
         return root;
      }

      public string DatastoreName 
      {
         get 
         {
            return mDatastoreSummary.Name;
         }
      }

      public bool IsContainer()
      {
         return true;
      }

      public string DisplayName
      {
         get
         {
            return mDatastoreSummary.Name;
         }
      }

      public string Path
      {
         get
         {
            // Path is "[name]" only when the summary has a URL and empty otherwise, while FullPath
            // is set in the constructor regardless of the URL.
            if ((mDatastoreSummary != null) && (mDatastoreSummary.Url != null))
            {
               return string.Format("[{0}]", mDatastoreSummary.Name);
            }
            return string.Empty;
         }
      }

      public override string ToString()
      {
         return DisplayName;
      }

      public long Capacity 
      {
         get 
         {
            // Capacity and free space come straight from the summary, with 0 when there is none.
            if (mDatastoreSummary != null)
            {
               return mDatastoreSummary.Capacity;
            }
            return 0;
         }
      }

      public long Freespace 
      {
         get 
         {
            if (mDatastoreSummary != null)
            {
               return mDatastoreSummary.FreeSpace;
            }
            return 0;
         }
      }

      private VmomiSupport.Service _service;
      private Vmomi.Vm.DatastoreInfo mDatastoreInfo;
      public Vmomi.Vm.DatastoreInfo DatastoreInfo 
      {
         get
         {
            return mDatastoreInfo;
         }
      }

      
      public bool Accessible 
      {
         get 
         {
            // True only when a summary exists and its Accessible flag is true.
            return ((mDatastoreSummary != null) && (mDatastoreSummary.Accessible == true ));
         }
      }

      public void Delete()
      {

      }

      public string Name
      {
         get
         {
            return mDatastoreSummary.Name;
         }
      }

      public string GetTypeName()
      {
         return VpxClientCommonStrings.Private_IDatastoreInfoItemImpl_Datastore;
      }

      public string FullPath
      {
         get
         {
            return mFullPath;
         }
      }

      Vmomi.Datastore mDatastore = null;
      Vmomi.Datacenter mDatacenter = null;

      public bool CheckDeleteFilePermission()
      {
         // mDatastore is null when the summary held no datastore; both privilege checks pass it to
         // Helper.CheckPrivilegeOnEntity as it is.
         bool bHasPermission = 
              VpxClientCommon.Util.Helper.CheckPrivilegeOnEntity(mDatastore, VmomiSupport.PrivilegeIds.Datastore.DeleteFile);
         return bHasPermission;
      }

      public bool CheckBrowsePermission()
      {
         bool bHasPermission =
                     VpxClientCommon.Util.Helper.CheckPrivilegeOnEntity(mDatastore, VmomiSupport.PrivilegeIds.Datastore.Browse);
         return bHasPermission;
      }
   }

   class VmimagesDatastore : IDatastoreInfoItem
   {
      private static IRootInfoItem root = new IRootInfoItemImpl();

      #region IDatastoreInfoItem Members

      public long Capacity
      {
         // A fixed -1, unlike the real datastore item, which returns 0 when it has no summary.
         get { return -1; }
      }

      public long Freespace
      {
         get { return -1; }
      }

      public bool Accessible
      {
         get { return true; }
      }

      public bool ReadOnly
      {
         get { return false; }
      }

      public Vmomi.Vm.DatastoreInfo DatastoreInfo
      {
         get { return null; }
      }

      public bool CheckBrowsePermission()
      {
         // Browsing is allowed and deletion refused here without any privilege lookup.
         return true;
      }

      public bool CheckDeleteFilePermission()
      {
         return false;
      }

      #endregion

      #region IStorageItemInfo Members

      public bool IsContainer()
      {
         return true;
      }

      public IStorageItemInfo GetParent()
      {
         return root;
      }

      #endregion

      #region IStorageItemInfoDetails Members

      public string DisplayName
      {
         get { return "vmimages"; }
      }

      public string Path
      {
         // Path and FullPath are the same literal rather than the "[name]" form that real
         // datastores use.
         get { return "<vmimages>"; }
      }

      public string FullPath
      {
         get { return "<vmimages>"; }
      }

      public string Name
      {
         get { return "vmimages"; }
      }

      public string GetTypeName()
      {
         return VpxClientCommonStrings.Private_IDatastoreInfoItemImpl_VmImages;
      }

      #endregion

      public override string ToString()
      {
         return DisplayName;
      }
   }
}
