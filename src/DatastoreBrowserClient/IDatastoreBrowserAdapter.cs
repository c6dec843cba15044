using System;
using System.Collections;

using Vmomi.Host;

using VpxClientCommon.DatastoreBrowserClient.Private;

using VmomiSupport;

using VirtualInfrastructure;

using QueryArray = Vmomi.Host.DatastoreBrowser.QueryArray;

namespace VpxClientCommon.DatastoreBrowserClient
{
   /// <summary>
   /// Delegate to invoke upon completion of tasks which return
   /// collections
   /// </summary>
   /// <param name="coll">Collection of objects, results of the task</param>
   public delegate void ProcessCollectionDelegate(ICollection coll);

   /// <summary>
   /// A class which adapts the dynamic data
   /// to an existing PC view/data exposed
   /// to Images controls.
   /// </summary>
   internal interface IDatastoreBrowserAdapter
   {
      /// <summary>
      /// Builds a datastore view containing files/folders
      /// Only the one-level is built at any time
      /// eventhough some other cookies are there
      /// </summary>
      /// <param name="path"></param>
      /// <param name="queryArray"></param>
      /// <param name="MatchExtension1"></param>
      /// <returns></returns>
      ICollection GetDatastoreView(
         string path,
         QueryArray queryArray,
         StringArray MatchExtension1
      );
                                
      /// <summary>
      /// Gets the list of datastores available 
      /// </summary>
      /// <returns>A collection of datastores</returns>
      ICollection GetDatastores();

      /// <summary>
      /// Gets the folder at given path
      /// If invoked multiple times for same path
      /// returns back the same cached folder
      /// </summary>
      /// <param name="datastorePath">cur, >: could be ds:/// path</param>      
      /// <returns>A folder object at the end of the path</returns>
      IFolderInfoItem GetFolder(string datastorePath);

      /// <summary>
      /// returns folder if exists already in the table based on path
      /// else returns null
      /// </summary>
      /// <param name="path">this is normalized path</param>
      /// <returns>folder</returns>
      IFolderInfoItem GetFolderIfExists (string path);

      /// <summary>
      /// Adds the folder to table
      /// The reason we need to do it is:
      /// We may create a folder out of parent's cache,
      /// in that case, we do not wish to create it for
      /// every phrase of change notification
      /// </summary>
      /// <param name="key">key for this folder in table</param>
      /// <param name="folder">actual folder object</param>
      void AddFolderToTable(string key, IFolderInfoItem folder);

      /// <summary>
      /// Removed the folder object from table
      /// </summary>
      /// <param name="key">folder object to be removed</param>
      void RemoveFolderFromTable(string key);

      /// <summary>
      /// Gets the subfolders collection of
      /// the given folder
      /// </summary>
      /// <param name="path">path</param>
      /// <returns>list of folders</returns>
      ICollection GetFolders(string path);

      /// <summary>
      /// Gets the files collection of
      /// the given folder
      /// </summary>
      /// <param name="path">path</param>
      /// <returns>list of files</returns>
      ICollection GetFiles(string path);

      /// <summary>
      /// Checks if the given file exists or not
      /// </summary>
      /// <param name="filePath">path of file w.r.t to datastore</param>
      /// <param name="query">query of vms/isomedias</param>
      /// <returns>true, if file exists</returns>
      bool CheckIfFileExists(
         String filePath, 
         QueryArray query
      );

      /// <summary>
      /// Searches the files in the given folder
      /// </summary>
      /// <param name="path">ds path</param>
      /// <param name="query">query of vms.isomedia</param>
      /// <returns>collection of file</returns>
      ICollection SearchFiles(
         string path,
         QueryArray query
      );

      /// <summary>
      /// Searches in the given folder
      /// </summary>
      /// <param name="path">ds path</param>
      /// <param name="query">query of vms/isomedia</param>
      /// <param name="pattern">pattern</param>
      /// <returns>collection of files</returns>
      ICollection SearchFiles(
         string path,
         QueryArray query,
         string pattern
      );

      /// <summary>
      /// This searches the files in given folder
      /// </summary>
      /// <param name="path">ds path</param>
      /// <param name="query">query of vms/isomedia</param>
      /// <param name="pattern">search patter</param>
      /// <param name="subfolders">whether to include subfolders or not</param>
      /// <returns>collection of files</returns>
      ICollection SearchFiles(
         string path,
         QueryArray query,
         string pattern,
         bool subfolders
      );

      /// <summary>
      /// Searches in the given folder
      /// </summary>
      /// <param name="path">ds path</param>
      /// <param name="pattern">search pattern</param>
      /// <returns>collection of files</returns>
      ICollection SearchFiles(
         string path,
         string pattern
      );

      /// <summary>
      /// Stops all running background tasks
      /// </summary>
      void StopRunningTasks();

      /// <summary>
      /// Gives the underlying browser to callers that need more than the adapter offers.
      /// </summary>
      Vmomi.Host.DatastoreBrowser GetDSBrowser();

      #region async methods
      /// <summary>
      /// Result arrives through GetDatastoreViewAsyncCompletedHandler rather than a return value,
      /// so subscribe before calling.
      /// </summary>
      void GetDatastoreViewAsync(
         string path,
         QueryArray queryArray,
         StringArray MatchExtension1
      );
      /// <summary>
      /// Result arrives through GetDatastoresAsyncCompletedHandler; subscribe before calling so the
      /// completion is not missed.
      /// </summary>
      void GetDatastoresAsync();
               
      /// <summary>
      /// Fires when GetDatastoresAsync finishes, with the same kind of collection that
      /// GetDatastores returns.
      /// </summary>
      event ProcessCollectionDelegate GetDatastoresAsyncCompletedHandler;
      /// <summary>
      /// Fires when GetDatastoreViewAsync finishes, with the one-level view of files and folders.
      /// </summary>
      event ProcessCollectionDelegate GetDatastoreViewAsyncCompletedHandler;
      #endregion      
   }
}
