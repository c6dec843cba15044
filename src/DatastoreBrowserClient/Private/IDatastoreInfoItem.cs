/*
 * Describes a datastore entry in the storage item tree, adding capacity, free space, access state,
 * its DatastoreInfo and checks for browse and delete-file permission.
 */
using System;
using System.Windows.Forms;
using Vmomi.Vm;
using Vmomi.Host;

using VmomiSupport;
using VirtualInfrastructure;

namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   interface IDatastoreInfoItem : IStorageItemInfo
   {
      Int64   Capacity { get; }

      Int64   Freespace { get; }

      bool    Accessible { get; }

      bool    ReadOnly { get; }

      DatastoreInfo DatastoreInfo { get; }

      bool CheckBrowsePermission();

      bool CheckDeleteFilePermission();
   }
}
