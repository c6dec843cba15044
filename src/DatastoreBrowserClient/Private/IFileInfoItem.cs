using System;
using System.Windows.Forms;

using Vmomi.Host;
using VirtualInfrastructure;

using FileInfo = Vmomi.Host.DatastoreBrowser.FileInfo;

namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   /// <summary>
   /// This interface retrives info for file items
   /// </summary>
   internal interface IFileInfoItem : IStorageItemInfo
   {      
      /// <summary>
      /// FileSize and ProvisionedSize are separate values and can differ for the same file.
      /// </summary>
      Int64 FileSize { get; }

      Int64 ProvisionedSize { get; }

      /// <summary>
      /// Nullable because a modification time may be absent.
      /// </summary>
      DateTime? Modification { get; }

      bool TreatAsObject { get; set; }
      /// <summary>
      /// This is the datastore browser FileInfo
      /// type. Must not be confused with system.IO.FileInfo
      /// </summary>
      FileInfo FileInfo { get; }
   }
}
