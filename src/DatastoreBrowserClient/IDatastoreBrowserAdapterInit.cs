/*
 * Declares one method that binds an adapter to a datastore browser and datastore list.
 */
using Vmomi.Host;

using VpxClientCommon.DatastoreBrowserClient.Private;

namespace VpxClientCommon.DatastoreBrowserClient
{

   internal interface IDatastoreBrowserAdapterInit
   {
      void Attach(DatastoreBrowser datastoreBrowser, Vmomi.Vm.DatastoreInfoArray datastoreInfoArray);
   }
}
