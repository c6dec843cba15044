/*
 * Base storage item that keeps a name and a datastore path and builds the full path from them. The
 * constructor strips one trailing slash from the path. GetAbsolutePath joins path and name with a
 * separator chosen by the path's last character. The virtual members default to an item that is
 * not a container, has no parent and has an empty type name; subclasses may override them.
 */
using System;
using Vmomi;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VmomiSupport;

namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   internal class IStorageInfoItemImpl : IStorageItemInfo
   {
      public IStorageInfoItemImpl(string name, string path)
      {
         // A null path throws here. Only the final "/" is removed, so "[ds] vm/" becomes "[ds]
         // vm".
         if (path.EndsWith("/"))
         {
             path = path.Remove(path.LastIndexOf("/"), 1);
         }
         mDatastorePath = path;
         mName = name;
      }

      public virtual string DisplayName
      {
         get
         {
            return mName;
         }
      }

      public virtual bool IsContainer()
      {
         return false;
      }

      public override string ToString()
      {
         return DisplayName;
      }

      public virtual IStorageItemInfo GetParent()
      {
          return null;
      }

      public string Path
      {
         get
         {
            return mDatastorePath;
         }
      }

      protected string mName = "";
      protected string mDatastorePath;
      /// <summary>
      /// Set and read only through the Browser property.
      /// </summary>
      protected IDatastoreBrowserAdapter mBrowser;

      public string DatastorePath
      {
         get
         {
            return mDatastorePath;
         }
      }

      public virtual string GetTypeName()
      {
         return string.Empty;
      }

      public string Name
      {
         get
         {
            return mName;
         }
      }

      public string FullPath
      {
         get
         {
            return GetAbsolutePath();
         }
      }

      /// <summary>
      /// Concatenates datastore path and file name.
      /// </summary>
      protected string GetAbsolutePath()
      {
         string strServer = string.Empty;

         string relativePath = Path;
         string fileName = Name;

         // Examples with the name "a.vmx": path "[ds] vm" gives "[ds] vm/a.vmx", path "[ds]" gives
         // "[ds] a.vmx", and a path ending in "/" or a space gets no separator.
         if (!relativePath.EndsWith("]"))
         {
            if (!relativePath.EndsWith("/") && !relativePath.EndsWith(" ") )
            {
               strServer = "/";
            }
         }
         else
         {
            strServer = " ";
         }

         // An empty name drops the separator, so the result is just the path.
         if (string.Empty == fileName)
         {
            strServer = string.Empty;
         }

         string absolutePath = string.Format("{0}{1}{2}", relativePath, strServer, fileName);
         return absolutePath;
      }

      public IDatastoreBrowserAdapter Browser
      {
         set
         {
            mBrowser = value;
         }

         get
         {
            return mBrowser;
         }
      }
   }
}
