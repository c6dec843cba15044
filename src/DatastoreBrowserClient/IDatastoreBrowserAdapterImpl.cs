/*
 * Wraps a host datastore browser so a Windows Forms UI can list datastores, browse and search
 * folders and files, and test whether a file exists, returning the results as datastore, folder
 * and file info items. Attach, or the DatastoreBrowser setter, supplies the browser and datastore
 * list that every later call reads. The browse and search entry points build query arrays and pass
 * them to the private Search, which runs a server task on a fresh AsyncDatastoreBrowser and turns
 * each result into items through ConvertSearchResults. Folder items are cached by full path in a
 * table shared with GetFolder, so repeated searches hand back the same folder objects. The Async
 * variants run the synchronous calls on a worker thread and raise their completion events through
 * MarshalInvoke on the thread of the ExecuteOnObject form.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Collections;
using System.Diagnostics;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

using VpxClientCommon.Util;
using VirtualInfrastructure;
using VpxClientCommon.DatastoreBrowserClient.Private;

namespace VpxClientCommon.DatastoreBrowserClient
{

   internal class IDatastoreBrowserAdapterImpl : IDatastoreBrowserAdapterInit, IDatastoreBrowserAdapter
   {
      /// <summary>
      /// Raised with the datastore collection once GetDatastoresAsync finishes, and with null if
      /// GetDatastores threw. It is only raised when ExecuteOnObject is set.
      /// </summary>
      public event ProcessCollectionDelegate GetDatastoresAsyncCompletedHandler;

      /// <summary>
      /// Raised with the folder and file items once GetDatastoreViewAsync finishes, and with null
      /// if the view call threw.
      /// </summary>
      public event ProcessCollectionDelegate GetDatastoreViewAsyncCompletedHandler;
      /// <summary>
      /// Form whose thread runs the completion events. While it is null, async results are dropped,
      /// and MarshalInvoke clears it once the form is disposing or disposed.
      /// </summary>
      public Form ExecuteOnObject;
 
      /// <summary>
      /// Keeps the service so each IDatastoreInfoItemImpl built later can be given it.
      /// </summary>
      public IDatastoreBrowserAdapterImpl(VmomiSupport.Service service)
      {
         _service = service;
      }

      /// <summary>
      /// Write-only. Unlike Attach, it does not refresh mSupportedFileTypes, so
      /// CreateKnownFilesQuery keeps whatever list was last loaded.
      /// </summary>
      public Vmomi.Host.DatastoreBrowser DatastoreBrowser
      {
         set { mDatastoreBrowser = value; }
      }

      /// <summary>
      /// Register browser object with ui
      /// </summary>
      /// <param name="datastoreBrowser"></param>
      void IDatastoreBrowserAdapterInit.Attach(Vmomi.Host.DatastoreBrowser datastoreBrowser, Vmomi.Vm.DatastoreInfoArray datastoreInfoArray)
      {
         // Both fields are overwritten on every call, so a second Attach fully replaces the
         // earlier browser and datastore list.
         mDatastoreBrowser = datastoreBrowser;
         mDatastoreInfoArray = datastoreInfoArray;

         if (null == datastoreBrowser)
         {
            // Borrows the browser of the first listed datastore. The remaining entries are not
            // consulted.
            if(mDatastoreInfoArray.Count > 0)
            //we may not have a datastorebrowser object, but one of our datastore objects may have one
            {
               mDatastoreBrowser = mDatastoreInfoArray[0].Datastore.Datastore.GetBrowser();
            }
         }
         if (null != mDatastoreBrowser)
         {
            // Caches the file types the host reports. CreateKnownFilesQuery prefers this list
            // whenever it is non-empty.
            mSupportedFileTypes = mDatastoreBrowser.GetSupportedType();
         }
      }

      Vmomi.Host.DatastoreBrowser IDatastoreBrowserAdapter.GetDSBrowser()
      {
         return mDatastoreBrowser;
      }

      /// <summary>
      /// Wraps each DatastoreInfo as an item, passing both its summary and the info itself, so
      /// these items carry more than those built from the browser alone.
      /// </summary>
      private ICollection GetDatastoresFromInfos()
      {
         ArrayList list = new ArrayList();

         foreach( Vmomi.Vm.DatastoreInfo singleInfo in mDatastoreInfoArray )
         {
            Vmomi.Datastore.Summary summary = singleInfo.Datastore;
            IDatastoreInfoItem datastoreInfoItem = new IDatastoreInfoItemImpl(  _service, summary, singleInfo );
            list.Add( datastoreInfoItem );
         }
         return list;
      }

      /// <returns>ICollection of IDatastoreInfoItems</returns>
      ICollection IDatastoreBrowserAdapter.GetDatastores()
      {
         ArrayList list = new ArrayList();
         // The datastore info array takes priority. The browser is asked only when no info array
         // was attached, and with neither set the list comes back empty.
         if (null != mDatastoreInfoArray)
         {
            //fill from datastoreInfoArray first
            list.AddRange(GetDatastoresFromInfos());
         }
         else if (null != mDatastoreBrowser)
         {
            list.AddRange(GetDatastoresFromBrowser());
         }
         
         return list;
      }

      /// <summary>
      /// Builds items from the datastores the browser reports, with no DatastoreInfo attached to
      /// them.
      /// </summary>
      private ICollection GetDatastoresFromBrowser()
      {
         ArrayList list = new ArrayList();
         Vmomi.DatastoreArray dsarray = new Vmomi.DatastoreArray();
         try
         {
            // The starting empty array is kept if this call throws, so the loop below simply adds
            // nothing.
            dsarray = mDatastoreBrowser.GetDatastore();
         }
         catch (Vmomi.Fault.NoPermission p)
         {
            // On a NoPermission fault, the list holds the fault's message string instead of items,
            // so callers can receive a plain string element.
            list.Add(p.Message);
         }

         foreach (Vmomi.Datastore ds in dsarray)
         {
            Vmomi.Datastore.Summary summary = ds.GetSummary();
            IDatastoreInfoItem datastoreInfoItem = new IDatastoreInfoItemImpl(_service, summary, null);
            list.Add(datastoreInfoItem);
         }
         return list;
      }

      /// <summary>
      /// Completion callback handed to TaskMonitor.Watch in CheckIfFileExists. It does nothing,
      /// because the caller reads the result from the returned monitor.
      /// </summary>
      private void OnSearchDatastoreEnded(TaskMonitor tm)
      {
      }

      /// <summary>
      /// Given a query string, determines if the file exists
      /// </summary>
      /// <param name="filePath"></param>
      /// <returns>true if file exists</returns>
      bool IDatastoreBrowserAdapter.CheckIfFileExists(string filePath, Vmomi.Host.DatastoreBrowser.QueryArray query)
      {
         // A null path is not caught here and throws when the first character is read below.
         if(filePath == string.Empty)
         {
            return false;
         }

         // The path must have the "[store] rest" form, meaning it starts with '[' and contains a
         // ']' somewhere.
         if (filePath[0] != '[' )
         {
            return false;
         }

         if (filePath.LastIndexOf(']') == -1)
         {
            return false;
         }

         string storeInformation; 
         string searchPattern;

         // Splits the path into a folder to search and a name to match. For "[ds1] vm/a.vmdk", the
         // folder is "[ds1] vm" and the pattern is "a.vmdk". For "[ds1] a.iso", the split falls at
         // ']', giving "[ds1]" and " a.iso", which is trimmed to "a.iso".
         int lastSlash = filePath.LastIndexOf('/');
         if(lastSlash == -1)
         {
            lastSlash = filePath.LastIndexOf(']');
            storeInformation = filePath.Substring(0, lastSlash + 1);
            searchPattern = filePath.Substring(lastSlash + 1);
            searchPattern = searchPattern.Trim();
         }
         else
         {
            // In the slash branch the pattern is not trimmed, so spaces around the name after the
            // last '/' stay in the match pattern.
            storeInformation = filePath.Substring(0, lastSlash );
            searchPattern = filePath.Substring(lastSlash + 1);
         }

         // A path that ends in '/' or ']' leaves an empty pattern, and the result is false without
         // asking the server.
         if (storeInformation == string.Empty || searchPattern == string.Empty)
         {
            return false;
         }
         Vmomi.Host.DatastoreBrowser.SearchSpec searchSpec = new Vmomi.Host.DatastoreBrowser.SearchSpec();
         searchSpec.Query = query;
         searchSpec.MatchPattern = new StringArray();
         searchSpec.MatchPattern.Append(searchPattern);
         // Searches case-insensitively and requests no file details, so only the number of matches
         // decides the result.
         searchSpec.SearchCaseInsensitive = true;
         searchSpec.SortFoldersFirst = false;
         // Runs on the attached browser itself, not on a per-call AsyncDatastoreBrowser, and the
         // search is not registered for StopRunningTasks.
         Vmomi.Task task = mDatastoreBrowser.Search(storeInformation, searchSpec);
         TaskMonitor tm = TaskMonitor.Watch(task, new TaskMonitor.TaskCompletionHandler(this.OnSearchDatastoreEnded),
                  TaskMonitor.Options.WaitForCompletion);
         // The result is read straight from the monitor that Watch returns, with WaitForCompletion
         // requested.
         Vmomi.TaskInfo taskInfo = tm.TaskInfo;
         Vmomi.Host.DatastoreBrowser.SearchResults searchResults = taskInfo.Result as Vmomi.Host.DatastoreBrowser.SearchResults;
         if (null == searchResults)
         {
            return false;
         }
         if (null == searchResults.File)
         {
            return false;
         }
         // True only when the task returned SearchResults holding at least one file entry. A null
         // result, a null file list or an empty file list all give false.
         if (1 > searchResults.File.Count)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Get the underlying datastore browser object, returns ICollection of IFolderInfoItems,IFileInfoItems
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      ICollection IDatastoreBrowserAdapter.GetDatastoreView(string path, Vmomi.Host.DatastoreBrowser.QueryArray queryArray, StringArray matchExtension)
      {
         // matchExtension is not used. The view searches only the given folder and applies no name
         // pattern.
         return Search(path, queryArray, false);
      }

      private void OnSearchCompletion(MethodInvocation method)
      {
      }

      ICollection IDatastoreBrowserAdapter.SearchFiles(string path, Vmomi.Host.DatastoreBrowser.QueryArray query)
      {
         // Searches the folder and its subfolders with the given queries and no name pattern.
         return Search(path, query, true);
      }
      
      /// <summary>
      /// Search with specified query, using specified folder and pattern
      /// returns ICollection of IFolderInfoItems,IFileInfoItems
      /// </summary>
      /// <param name="path">String</param>
      /// <param name="query">Vmomi.Host.DatastoreBrowser.Query</param>
      /// <param name="pattern">String</param>
      /// <param name="subfolders">Boolean</param>
      /// <returns>ICollection of IFolderInfoItems, IFileInfoItems</returns>
      ICollection IDatastoreBrowserAdapter.SearchFiles(string path, Vmomi.Host.DatastoreBrowser.QueryArray query, 
                                    string pattern, bool subfolders)
      {
         return Search(path, query, subfolders, pattern);
      }


      /// <summary>
      /// Search with specified query, using specified folder
      /// returns ICollection of IFolderInfoItems, IFileInfoItems
      /// </summary>
      /// <param name="path">String</param>
      /// <param name="query">Vmomi.Host.DatastoreBrowser.Query</param>
      /// <param name="subFolders">Boolean</param>
      /// <returns>ICollection of IFolderInfoItems, IFileInfoItems</returns>
      private ICollection Search(string path, Vmomi.Host.DatastoreBrowser.QueryArray queryArray, bool subFolders)
      {
         // An empty pattern makes the full overload leave MatchPattern as an empty array.
         return Search(path, queryArray, subFolders, string.Empty);
      }

      /// <summary>
      /// Search with specified query, using specified folder and pattern
      /// returns ICollection of IFolderInfoItems, IFileInfoItems
      /// </summary>
      /// <param name="path">String</param>
      /// <param name="query">Vmomi.Host.DatastoreBrowser.Query</param>
      /// <param name="subfolders">Boolean</param>
      /// <param name="pattern">String</param>
      /// <returns>ICollection of IFolderInfoItems, IFileInfoItems</returns>
      private ICollection Search(string path, Vmomi.Host.DatastoreBrowser.QueryArray queryArray, bool subFolders, string pattern)
      {
         // Every search asks for owner, size, type and modification time, and lists folders first.
         Vmomi.Host.DatastoreBrowser.SearchSpec searchSpec = Vmomi.Host.DatastoreBrowser.SearchSpec.NewInstance();
         searchSpec.Query = queryArray;
         searchSpec.MatchPattern = new StringArray();
         searchSpec.SearchCaseInsensitive = true;
         searchSpec.SortFoldersFirst = true;
         Vmomi.Host.DatastoreBrowser.FileInfo.Details details = Vmomi.Host.DatastoreBrowser.FileInfo.Details.NewInstance();
         details.FileOwner = true;
         details.FileSize = true;
         details.FileType = true;
         details.Modification = true;
         searchSpec.Details = details;
         if (pattern != string.Empty)
         {
            searchSpec.MatchPattern = new StringArray();
            searchSpec.MatchPattern.Append(pattern);
         }

         ArrayList infoType = new ArrayList();
         
         // We need to create a new instance of AsyncDSBrowser as VSP doesn't allow for multiple search tasks on the same DS Browser instance.
         // Failing to address using individual instance will end into VSI throwing an ConcurrentAccessFault, where queuing of operations is not supported.
         AsyncDatastoreBrowser asyncDsBrowser = new AsyncDatastoreBrowser(mDatastoreBrowser);
         lock (mAsyncDSBrowsers)
            mAsyncDSBrowsers.Add(asyncDsBrowser.GetHashCode(), asyncDsBrowser);
         try
         {
            if (subFolders == false)
            {
               Vmomi.Host.DatastoreBrowser.SearchResults searchResults = null;
               // A null task adds nothing, and an empty collection is returned.
               Vmomi.Task task = asyncDsBrowser.Search(path, searchSpec);
               if (task != null)
               {
                  TaskMonitor tm = new TaskMonitor();
                  tm.Settings = TaskMonitor.Options.WaitForCompletion;
                  
                  // The monitor is listed by task Suid only for the duration of the Task
                  // assignment. That is the window in which StopRunningTasks can disable it.
                  lock (mRunningTasks)
                  mRunningTasks.Add(task.Suid, tm);
                  tm.Task = task;
                  lock (mRunningTasks)
                  mRunningTasks.Remove(task.Suid);
                  // A null TaskInfo also returns an empty collection. This is the cancelled-task
                  // case that the existing comment in the subfolder branch describes.
                  if (tm.TaskInfo != null)
                  {
                     searchResults = tm.TaskInfo.Result as Vmomi.Host.DatastoreBrowser.SearchResults;
                     if (searchResults != null)
                     {
                        infoType.AddRange(ConvertSearchResults(path, searchResults));                                    
                     }
                  
                  }
               }
            }
            else
            {
               Vmomi.Host.DatastoreBrowser.SearchResultsArray searchResults = null;
               // The subfolder search returns one SearchResults per folder visited, and their
               // converted items are added in the order returned.
               Vmomi.Task task = asyncDsBrowser.SearchSubFolders(path, searchSpec);
               if (task != null)
               {
                  TaskMonitor tm = new TaskMonitor();
                  tm.Settings = TaskMonitor.Options.WaitForCompletion;
                  lock (mRunningTasks)
                  mRunningTasks.Add(task.Suid, tm);
                  
                  tm.Task = task;
                  
                  lock (mRunningTasks)
                  mRunningTasks.Remove(task.Suid);
                  // If the task is cancelled while running, we need to respond to TaskInfo return NULL
                  if (tm.TaskInfo != null)
                  {
                  searchResults = tm.TaskInfo.Result as Vmomi.Host.DatastoreBrowser.SearchResultsArray;
                  if (searchResults != null)
                  {
                     foreach (Vmomi.Host.DatastoreBrowser.SearchResults sr in searchResults)
                     {
                        infoType.AddRange(ConvertSearchResults(path, sr));
                     }

                  }
               }
            }
         }
            
         }
         catch (System.Exception ex)
         {
            // Logs the exception, then rethrows it, so callers see the failure. The finally block
            // still unregisters the browser.
            VirtualInfrastructure.Utils.Log.Trace(ex);
            throw ex;
         }
         finally
         {
            //always remove it from the list
            lock (mAsyncDSBrowsers)
            mAsyncDSBrowsers.Remove(asyncDsBrowser.GetHashCode());
         }

         return infoType;
      }
      
      /// <summary>
      /// Disables every monitor currently registered and sends a user interrupt to every
      /// AsyncDatastoreBrowser still running a search. Searches that have already finished are
      /// unaffected, because Search removes both entries.
      /// </summary>
      public void StopRunningTasks()
      {
         lock (mRunningTasks)
         {
            foreach (TaskMonitor tm in mRunningTasks.Values)
            {
               tm.Enabled = false;
            }
         }

         lock (mAsyncDSBrowsers)
         {
            foreach (AsyncDatastoreBrowser asyncDsBrowser in mAsyncDSBrowsers.Values)
            {
               asyncDsBrowser.SendUserInterrupt();
            }
         }
      }
      
      public void AddFolderToTable(string key, IFolderInfoItem folder)
      {
         // Hashtable.Add throws if the key is already cached, so a caller must not add a path
         // twice.
         mFolderTable.Add(key, folder);
      }
      public void RemoveFolderFromTable(string fullPath)
      {
         mFolderTable.Remove(fullPath);
      }

      /// <summary>
      /// Converts one folder's results into items, using that result's FolderPath as the parent
      /// path for each entry. searchPath is not used.
      /// </summary>
      private ArrayList ConvertSearchResults(string searchPath, Vmomi.Host.DatastoreBrowser.SearchResults searchResults)
      {
         ArrayList infoType = new ArrayList();
         string sFolderPath = searchResults.FolderPath;
         if (searchResults != null && searchResults.File != null)
         foreach (Vmomi.Host.DatastoreBrowser.FileInfo fileInfo in searchResults.File)
         {
            // Folder entries are deduplicated by FullPath through mFolderTable. The first item
            // built for a path is kept and returned on later searches, while the newly built one
            // is discarded. Files are always new items.
            if (fileInfo is Vmomi.Host.DatastoreBrowser.FolderInfo)
            {
               IFolderInfoItemImpl folder = new IFolderInfoItemImpl(fileInfo.Path, sFolderPath, fileInfo);
               // Each item keeps a reference back to this adapter.
               folder.Browser = this;

               string key = folder.FullPath;
               if (!mFolderTable.ContainsKey(key))
               {
                  mFolderTable.Add(key, folder);
               }
               else
               {
                  folder = mFolderTable[key] as IFolderInfoItemImpl;
               }
               infoType.Add(folder);
            }
            else
            {
               IFileInfoItemImpl fileInfoItem = new IFileInfoItemImpl(fileInfo.Path, sFolderPath, fileInfo);
               fileInfoItem.Browser = this;
               infoType.Add(fileInfoItem);
            }
         }
         return infoType;
      }

      ICollection IDatastoreBrowserAdapter.GetFolders(string path)
      {
         //just get the folder
         Vmomi.Host.DatastoreBrowser.QueryArray queryArray = new Vmomi.Host.DatastoreBrowser.QueryArray();
         //add folders
         Vmomi.Host.DatastoreBrowser.FolderQuery folder = new Vmomi.Host.DatastoreBrowser.FolderQuery();
         // Only folders are queried, so the view returns just subfolders of the path.
         queryArray.Append(folder);                  
               
         return ((IDatastoreBrowserAdapter)this).GetDatastoreView(path,queryArray, null);
      }

      ICollection IDatastoreBrowserAdapter.GetFiles(string path)
      {
         // Asks for folders and each listed VM-related file type. Disk entries request capacity in
         // KB.
         Vmomi.Host.DatastoreBrowser.QueryArray queryArray = new Vmomi.Host.DatastoreBrowser.QueryArray();
         //add folders
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.FolderQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.FloppyImageQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.IsoImageQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmConfigQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.TemplateVmConfigQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmLogQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmNvramQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmSnapshotQuery());
         Vmomi.Host.DatastoreBrowser.VmDiskQuery queryVmDisk = new Vmomi.Host.DatastoreBrowser.VmDiskQuery();
         queryVmDisk.Details_ = Vmomi.Host.DatastoreBrowser.VmDiskQuery.Details.NewInstance();
         queryVmDisk.Details_.CapacityKb = true;
         queryArray.Append(queryVmDisk);
         //This enables directory search
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.Query());
         ICollection items = ((IDatastoreBrowserAdapter)this).GetDatastoreView(path, queryArray, null);
         return items;
      }

      ICollection IDatastoreBrowserAdapter.SearchFiles(string path, Vmomi.Host.DatastoreBrowser.QueryArray query, string pattern)
      {
         // Passes the caller's queries through unchanged, so a null query reaches Search as null.
         Vmomi.Host.DatastoreBrowser.QueryArray queryArray = null;
         if (query != null)
            queryArray = query;

         return Search(path, queryArray, true, pattern);
      }

      ICollection IDatastoreBrowserAdapter.SearchFiles(string path, string pattern)
      {
         // Uses the host-reported types when available, otherwise the fixed list, and searches
         // subfolders for the pattern.
         Vmomi.Host.DatastoreBrowser.QueryArray queryArray = CreateKnownFilesQuery();
         return Search(path, queryArray, true, pattern);
      }

      /// <summary>
      /// Get and Create a specific Folder Info Item
      /// </summary>
      /// <param name="fullPath"></param>
      /// <returns>IFolderInfoItem</returns>
      IFolderInfoItem IDatastoreBrowserAdapter.GetFolder(string fullPath)
      {
         // Only the final trailing slash is removed, so "[ds1] vm/" becomes "[ds1] vm", and "a//"
         // becomes "a/".
         if (fullPath.EndsWith("/"))
         {
            fullPath = fullPath.Remove(fullPath.LastIndexOf("/"), 1);
         }
         string key = fullPath;
         IFolderInfoItem folderInfoItem = null;
         // A cached item for the path is returned as is, without contacting the server.
         if (mFolderTable.ContainsKey(fullPath))
         {
            folderInfoItem = mFolderTable[fullPath] as IFolderInfoItem;
         }
         else
         {
            // Builds a new item from the helper's name part and folder part, after dropping one
            // trailing slash from the folder part.
            string name = DatastorePathHelper.StripPath(fullPath);
            string folderPath = DatastorePathHelper.StripName(fullPath);
            if (folderPath.EndsWith("/"))
            {
               folderPath = folderPath.Remove(folderPath.LastIndexOf("/"), 1);
            }
            folderInfoItem = new IFolderInfoItemImpl(name, folderPath);
            (folderInfoItem as IFolderInfoItemImpl).Browser = this;
            // The new item is cached under the incoming path. If its computed FullPath is already
            // cached, the cached item is returned and the new one is dropped.
            if (!mFolderTable.ContainsKey(folderInfoItem.FullPath))
            {
               mFolderTable.Add(key, folderInfoItem);
            }
            else
            {
               folderInfoItem = mFolderTable[folderInfoItem.FullPath] as IFolderInfoItem;
            }
         }
         return folderInfoItem;
      }

      /// <summary>
      /// Looks the path up only in the cache, after removing one trailing slash. It returns null
      /// for any folder not yet seen or added, and never contacts the server.
      /// </summary>
      IFolderInfoItem IDatastoreBrowserAdapter.GetFolderIfExists(string fullPath)
      {
         if (fullPath.EndsWith("/"))
         {
            fullPath = fullPath.Remove(fullPath.LastIndexOf("/"), 1);
         }
         IFolderInfoItem folderInfoItem = null;
         if (mFolderTable.ContainsKey(fullPath))
         {
            folderInfoItem = mFolderTable[fullPath] as IFolderInfoItem;
            return folderInfoItem;
         }
         return null;
      }


      private Vmomi.Host.DatastoreBrowser.QueryArray CreateKnownFilesQuery()
      {
         // A non-empty host-reported list is returned as the same instance, not as a copy.
         if (mSupportedFileTypes != null && mSupportedFileTypes.Count > 0)
         {
            return mSupportedFileTypes;
         }

         // Fallback list of folders and common VM file types, used when the host reported none.
         Vmomi.Host.DatastoreBrowser.QueryArray queryArray = new Vmomi.Host.DatastoreBrowser.QueryArray();
         //add all VM files
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.FolderQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.FloppyImageQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.IsoImageQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmConfigQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmDiskQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmLogQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmNvramQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.VmSnapshotQuery());
         queryArray.Append(new Vmomi.Host.DatastoreBrowser.TemplateVmConfigQuery());

         return queryArray;
      }

      void IDatastoreBrowserAdapter.GetDatastoresAsync()
      {
         AsyncCallback callback = new AsyncCallback(this.GetDatastoresAsyncCompleted);
         GetDatastoresAsyncDelegate greetDelegate = new GetDatastoresAsyncDelegate(this.DoGetDatastoresAsync);
         // Runs GetDatastores on a worker thread and returns immediately. The callback below
         // receives the result on that thread.
         greetDelegate.BeginInvoke(callback, null);
      }

      delegate ICollection GetDatastoresAsyncDelegate();
      private ICollection DoGetDatastoresAsync()
      {
         try
         {
            return ((IDatastoreBrowserAdapter)this).GetDatastores();
         }
         catch (System.Exception ex)
         {
            // On failure the exception dialog is shown from the worker thread, and null becomes
            // the result passed to the event.
            VpxClientCommon.Util.Dialogs.ShowException(ex);
            return null;
         }
      }

      /// <summary>
      /// Call back function, given a completion result, uses the AsyncResult to retrieve the datastore object
      /// and sends an event with the result
      /// </summary>
      /// <param name="result"></param>
      private void GetDatastoresAsyncCompleted(IAsyncResult result)
      {
         // The cast is valid because BeginInvoke on a delegate hands back an AsyncResult, and its
         // AsyncDelegate is the delegate that was invoked.
         AsyncResult asyncResult = (AsyncResult)result;
         GetDatastoresAsyncDelegate del = (GetDatastoresAsyncDelegate)asyncResult.AsyncDelegate;
         // EndInvoke yields the collection that DoGetDatastoresAsync returned, or null if it
         // caught an exception.
         ICollection coll = (ICollection)del.EndInvoke(asyncResult);
         //fire event
         if (GetDatastoresAsyncCompletedHandler != null)
         {
            MarshalInvoke(GetDatastoresAsyncCompletedHandler, coll);
         }
      }

      void IDatastoreBrowserAdapter.GetDatastoreViewAsync(string path,
      Vmomi.Host.DatastoreBrowser.QueryArray queryArray, 
      StringArray MatchExtension1)
      {
          AsyncCallback callback = new AsyncCallback(this.GetDatastoreViewAsyncCompleted);
          GetDatastoreViewAsyncDelegate greetDelegate = new GetDatastoreViewAsyncDelegate(this.DoGetDatastoreViewAsync);
          // Runs GetDatastoreView on a worker thread. Completion is reported only through
          // GetDatastoreViewAsyncCompletedHandler.
          greetDelegate.BeginInvoke(path, queryArray, MatchExtension1, callback, null);
      }

      delegate ICollection GetDatastoreViewAsyncDelegate(string path,
      Vmomi.Host.DatastoreBrowser.QueryArray queryArray, StringArray MatchExtension1);
      private ICollection DoGetDatastoreViewAsync(string path, Vmomi.Host.DatastoreBrowser.QueryArray queryArray,
         StringArray MatchExtension1)
      {
         try
         {
            return ((IDatastoreBrowserAdapter)this).GetDatastoreView(path, queryArray, MatchExtension1);
         }
         catch (System.Exception ex)
         {
            // Shows the exception dialog on the form's thread through MarshalInvoke, so nothing is
            // shown when ExecuteOnObject is null. The anonymous delegate ignores the collection it
            // is passed.
            this.MarshalInvoke(delegate(ICollection coll)
            {
               VpxClientCommon.Util.Dialogs.ShowException(ex);
            }
            , null);
            // A null result still reaches GetDatastoreViewAsyncCompleted, which forwards it to the
            // event.
            return null;
         }
      }

      /// <summary>
      /// Call back function, given a completion result, uses the AsyncResult to retrieve the datastore object
      /// and sends an event with the result
      /// </summary>
      /// <param name="result"></param>
      private void GetDatastoreViewAsyncCompleted(IAsyncResult result)
      {
         AsyncResult asyncResult = (AsyncResult)result;
         GetDatastoreViewAsyncDelegate del = (GetDatastoreViewAsyncDelegate)asyncResult.AsyncDelegate;
         // EndInvoke rethrows nothing here, because DoGetDatastoreViewAsync already catches all
         // exceptions.
         ICollection coll = (ICollection)del.EndInvoke(asyncResult);
         //fire event
         if (GetDatastoreViewAsyncCompletedHandler != null)
         {
            MarshalInvoke(GetDatastoreViewAsyncCompletedHandler, coll);
         }
      }

      /// <summary>
      /// Runs the delegate on the form's thread. Invoke is a blocking call, so the worker waits
      /// until the handler returns. When the caller is already on that thread, the delegate runs
      /// directly.
      /// </summary>
      private void MarshalInvoke(ProcessCollectionDelegate dlgt, ICollection coll)
      {
         if (ExecuteOnObject != null)
         {
            try
            {
               if (!ExecuteOnObject.Disposing && !ExecuteOnObject.IsDisposed)
               {
                  if (ExecuteOnObject.InvokeRequired)
                  {
                     SafeInvokeDelegate d = new SafeInvokeDelegate(SafeInvokeUICode);
                     ExecuteOnObject.Invoke(d, new object[] { dlgt, coll });
                  }
                  else
                     SafeInvokeUICode(dlgt, coll);
               }
               else
                  ExecuteOnObject = null;
            }

            catch (Exception ex)
            {
               // Exceptions from Invoke or from the handler itself are logged and not propagated
               // to the worker thread.
               VirtualInfrastructure.Utils.Log.Trace(ex);
            }
         }
      }
      delegate void SafeInvokeDelegate(ProcessCollectionDelegate dlgt, ICollection coll);

      private void SafeInvokeUICode(ProcessCollectionDelegate dlgt, ICollection coll)
      {
         dlgt(coll);
      }

      Vmomi.Host.DatastoreBrowser mDatastoreBrowser;
      Vmomi.Vm.DatastoreInfoArray mDatastoreInfoArray;
      /// <summary>
      /// Starts empty, so CreateKnownFilesQuery falls back to its fixed list until Attach loads
      /// host-reported types.
      /// </summary>
      Vmomi.Host.DatastoreBrowser.QueryArray mSupportedFileTypes = new Vmomi.Host.DatastoreBrowser.QueryArray();

      /// <summary>
      /// Cache of folder items keyed by full path, shared by ConvertSearchResults, GetFolder,
      /// GetFolderIfExists and the add and remove methods. It is accessed without a lock.
      /// </summary>
      Hashtable mFolderTable = new Hashtable();

      /// <summary>
      /// TaskMonitors of in-flight searches keyed by task Suid. It is locked on every access,
      /// because StopRunningTasks may run on another thread.
      /// </summary>
      Hashtable mRunningTasks = new Hashtable();
      /// <summary>
      /// AsyncDatastoreBrowsers of in-flight searches keyed by hash code. StopRunningTasks reads
      /// them, and entries are removed in Search's finally block.
      /// </summary>
      Hashtable mAsyncDSBrowsers = new Hashtable();
      VmomiSupport.Service _service;
   }
}
