/*
 * Shows modal dialogs that let a user pick an ISO image, a floppy image, a virtual disk, a folder
 * or any file on a datastore, and checks whether a bracketed datastore path names an existing
 * item. Each public Browse method sets instance flags and then calls the BrowserHelper overloads.
 * These fill in defaults and end in one method that builds the query list, attaches an adapter to
 * the stored browser and datastore list, shows a DatastoreBrowserForm and copies the chosen path
 * back. CheckFileExists splits the path into parent and last name, lists the parent through an
 * adapter and compares names. The service is held in a static field, so every instance uses the
 * service passed to the most recently constructed one.
 */
namespace VpxClientCommon.DatastoreBrowserClient
{
  using System;
  using System.Windows.Forms;
  public class DatastoreBrowserUserInterface : IDatastoreBrowserUI
  {
    private Vmomi.Host.DatastoreBrowser mDatastoreBrowser;
    private Vmomi.Vm.DatastoreInfoArray mDatastoreInfoArray;
    /// <summary>
    /// Starts as true and is only read and written through the BrowsePrivilege property.
    /// </summary>
    private bool mBrowsePrivilege = true;
    /// <summary>
    /// Static, and overwritten by both constructors, so VIService on any instance returns the
    /// service given to the last instance created.
    /// </summary>
    private static VmomiSupport.VcService mService;
    /// <summary>
    /// Set through the write-only BrowsingDRSVM property; when true, ShowsVMImages returns false.
    /// </summary>
    private bool _browsingDRSVM;
    /// <summary>
    /// Each Browse method sets this before calling BrowserHelper, which copies it onto the form.
    /// Only the ISO and existing-floppy browses clear it, since those files are only read; the
    /// others set it.
    /// </summary>
    private bool _skipReadonlyDataStores;
    /// <summary>
    /// True only while BrowseForFolders is running; BrowserHelper copies it onto the form's
    /// ReturnFolderOnDblClick.
    /// </summary>
    private bool _returnFolderOnDblClick;

    /// <summary>
    /// Leaves mDatastoreInfoArray null, so BrowserHelper attaches the adapter with no datastore
    /// list for an instance built this way.
    /// </summary>
    private DatastoreBrowserUserInterface(VmomiSupport.VcService service,
      Vmomi.Host.DatastoreBrowser datastoreBrowser)
    {
      this.mDatastoreBrowser = datastoreBrowser;
      DatastoreBrowserUserInterface.mService = service;
      this._browsingDRSVM = false;
    }

    /// <summary>
    /// _browsingDRSVM keeps the bool default of false here, the same value the private constructor
    /// sets explicitly.
    /// </summary>
    public DatastoreBrowserUserInterface(VmomiSupport.VcService service,
       Vmomi.Vm.DatastoreInfoArray datastoreInfoArray,
       Vmomi.Host.DatastoreBrowser datastoreBrowser)
    {
      this.mDatastoreInfoArray = datastoreInfoArray;
      this.mDatastoreBrowser = datastoreBrowser;
      DatastoreBrowserUserInterface.mService = service;
    }

    /// <summary>
    /// Returns the static service, which may have been replaced by a later instance's constructor.
    /// </summary>
    public VmomiSupport.VcService VIService
    {
      get
      {
        return DatastoreBrowserUserInterface.mService;
      }
    }

    public bool BrowsingDRSVM
    {
      set
      {
        this._browsingDRSVM = value;
      }
    }

    #region Help invocation

    // Create an event handler for listening to the OnMoveToDialogHelp event in case someone has registered for this event
    // and we might want to fire an event indicating that help was requested
    public static event EventHandler OnMoveToDialogHelp;

    // We get this method hook up with the onHelpRequested event of the
    // relocate dialog. This method signals to the plugin writer 
    // that onHelpRequested event occurred 
    internal static void MoveToDialogHelpInvoked(object sender, EventArgs e)
    {
      // The delegate is copied to a local before the null test, so a subscriber removed between
      // the test and the call cannot leave a null handler being invoked.
      EventHandler handler = OnMoveToDialogHelp;
      if (handler != null)
        handler(sender, e);
    }

    #endregion

    #region Show All File Types


    /// <summary>
    /// On a single-host connection whose product line id is neither "esx" nor "embeddedEsx", this
    /// returns false whatever the DRS flag. Otherwise it returns the inverse of _browsingDRSVM.
    /// Example: single host "esx" with the flag false gives true; any host type with the flag true
    /// gives false.
    /// </summary>
    private bool ShowsVMImages
    {
      get
      {
        if (mService != null && mService.Inventory.IsSingleHost)
        {

          VmomiSupport.HostSystemNode host = Util.Helper.GetHostSystemNode(
            mService, mService.Inventory.SingleHost);
          if (host.AboutInfo.ProductLineId != "esx" &&
            host.AboutInfo.ProductLineId != "embeddedEsx")
            return false;

        }
        return (!_browsingDRSVM);
      }
    }
    #endregion Show All File Types

    /// <summary>
    /// These overloads pass String.Empty as the existing path, so the dialog opens with no path
    /// preselected.
    /// </summary>
    public bool BrowseForIsoImage(out string filePath)
    {
      return this.BrowseForIsoImage(String.Empty, out filePath);
    }

    public bool BrowseForFloppyImage(out string filePath)
    {
      return this.BrowseForFloppyImage(String.Empty, out filePath);
    }

    public bool BrowseNewFloppyImage(out string filePath)
    {
      return this.BrowseNewFloppyImage(String.Empty, out filePath);
    }

    public bool BrowseForFolders(out string filePath)
    {
      return this.BrowseForFolders(String.Empty, out filePath);
    }

    public bool BrowseForFiles(out string filePath)
    {
      return this.BrowseForFiles(String.Empty, out filePath);
    }

    public bool BrowseForExistingOrNewFile(out string filePath)
    {
      return this.BrowseForExistingOrNewFile(String.Empty, out filePath);
    }

    public bool BrowseForVmDisk(out string filePath, VirtualInfrastructure.TypeArray diskType)
    {
      return this.BrowseForVmDisk(String.Empty, out filePath, diskType);
    }

    public bool BrowseForVmDisk(out string filePath, VirtualInfrastructure.TypeArray diskType,
      out Vmomi.Host.DatastoreBrowser.VmDiskInfo vmDiskInfo,
      out Vmomi.Vm.DatastoreInfo datastoreInfo)
    {
      return this.BrowseForVmDisk(String.Empty, out filePath, diskType, out vmDiskInfo, out datastoreInfo);
    }

    public bool BrowseForIsoImage(string existingPath, out string filePath)
    {
      string selectedPath = existingPath;

      _skipReadonlyDataStores = false;
      // ISO and existing-floppy browsing are the only calls that pass ShowsVMImages. The others
      // leave showVmimages at the chain's default of false.
      bool IsSelected = BrowserHelper(new Vmomi.Host.DatastoreBrowser.IsoImageQuery(), ref selectedPath, false, ShowsVMImages);

      filePath = selectedPath;
      return IsSelected;
    }

    public bool BrowseForFloppyImage(string existingPath, out string filePath)
    {
      string selectedPath = existingPath;

      _skipReadonlyDataStores = false;
      bool IsSelected = BrowserHelper(new Vmomi.Host.DatastoreBrowser.FloppyImageQuery(), ref selectedPath, false, ShowsVMImages);

      filePath = selectedPath;
      return IsSelected;
    }

    public bool BrowseNewFloppyImage(string existingPath, out string filePath)
    {
      string selectedPath = existingPath;

      // createFileMode lets the user name a floppy image that does not yet exist. Read-only
      // datastores are skipped because the file will be created there.
      _skipReadonlyDataStores = true;
      bool IsSelected = BrowserHelper(new Vmomi.Host.DatastoreBrowser.FloppyImageQuery(), ref selectedPath, true);

      filePath = selectedPath;
      return IsSelected;
    }

    public bool BrowseForFolders(string existingPath, out string filePath)
    {
      string selectedPath = existingPath;

      _skipReadonlyDataStores = true;
      // _returnFolderOnDblClick is set only for the folder browse and cleared when it returns, so
      // later browses on this instance open folders on double click.
      _returnFolderOnDblClick = true;

      // Runs through the chain with createFileMode false, showVmimages false and showAllFileTypes
      // true.
      bool IsSelected = BrowserHelper(new Vmomi.Host.DatastoreBrowser.FolderQuery(), ref selectedPath);
      _returnFolderOnDblClick = false;

      filePath = selectedPath;
      return IsSelected;
    }

    public bool BrowseForFiles(string existingPath, out string filePath)
    {
      string selectedPath = existingPath;

      _skipReadonlyDataStores = true;
      // A null query makes BrowserHelper add disk, floppy and ISO queries itself, so the common
      // image and disk types are recognised.
      bool IsSelected = BrowserHelper(null, ref selectedPath);

      filePath = selectedPath;
      return IsSelected;
    }

    public bool BrowseForExistingOrNewFile(string existingPath, out string filePath)
    {
      string selectedPath = existingPath;

      _skipReadonlyDataStores = true;
      // Same as BrowseForFiles but in create mode, so the user may pick an existing file or type a
      // new name.
      bool IsSelected = BrowserHelper(null, ref selectedPath, true);

      filePath = selectedPath;
      return IsSelected;
    }

    public bool BrowseForVmDisk(string existingPath, out string filePath, VirtualInfrastructure.TypeArray diskType)
    {
      Vmomi.Host.DatastoreBrowser.VmDiskInfo vmDiskInfo;
      Vmomi.Vm.DatastoreInfo datastoreInfo;
      return this.BrowseForVmDisk(existingPath, out filePath, diskType, out vmDiskInfo, out datastoreInfo);
    }

    public bool BrowseForVmDisk(string existingPath, out string filePath, VirtualInfrastructure.TypeArray diskType,
      out Vmomi.Host.DatastoreBrowser.VmDiskInfo vmDiskInfo,
      out Vmomi.Vm.DatastoreInfo datastoreInfo)
    {
      string selectedPath = existingPath;

      _skipReadonlyDataStores = true;
      // Asks the host for hardware version, disk type, capacity, controller type and thin flag for
      // each disk. The filter limits results to the caller's disk types.
      Vmomi.Host.DatastoreBrowser.VmDiskQuery vmDiskQuery = Vmomi.Host.DatastoreBrowser.VmDiskQuery.NewInstance();
      vmDiskQuery.Details_ = Vmomi.Host.DatastoreBrowser.VmDiskQuery.Details.NewInstance();
      vmDiskQuery.Details_.HardwareVersion = true;
      vmDiskQuery.Details_.DiskType = true;
      vmDiskQuery.Details_.CapacityKb = true;
      vmDiskQuery.Details_.ControllerType = true;
      vmDiskQuery.Details_.Thin = true;
      vmDiskQuery.Filter_ = Vmomi.Host.DatastoreBrowser.VmDiskQuery.Filter.NewInstance();
      vmDiskQuery.Filter_.DiskType = diskType;
      Vmomi.Host.DatastoreBrowser.FileInfo fileInfo=null;
      // Passes showVmimages and showAllFileTypes as false, so the form lists only what the disk
      // query returns. The out fileInfo carries the selected item's details back.
      bool IsSelected = BrowserHelper(vmDiskQuery, ref selectedPath, false, false, false, out fileInfo,out datastoreInfo);

      if (IsSelected)
      {
        // The as-cast yields null if the selected item is not a VmDiskInfo, so vmDiskInfo can be
        // null even when true is returned.
        vmDiskInfo = fileInfo as Vmomi.Host.DatastoreBrowser.VmDiskInfo;
        filePath = selectedPath;
      }
      else
      {
        vmDiskInfo = null;
        // On cancel or error BrowserHelper has already emptied selectedPath; this makes the empty
        // result explicit for the out parameters.
        filePath = String.Empty;
      }
      return IsSelected;
    }

    /// <summary>
    /// Defaults createFileMode to false.
    /// </summary>
    private bool BrowserHelper(Vmomi.Host.DatastoreBrowser.Query fileTypesQuery, ref string filePath)
    {
      return BrowserHelper(fileTypesQuery, ref filePath, false);
    }

    /// <summary>
    /// Defaults showVmimages to false.
    /// </summary>
    private bool BrowserHelper(Vmomi.Host.DatastoreBrowser.Query fileTypesQuery, ref string filePath, bool createFileMode)
    {
      return BrowserHelper(fileTypesQuery, ref filePath, createFileMode, false);
    }


    /// <summary>
    /// Defaults showAllFileTypes to true, so every browse except the disk browse shows all file
    /// types.
    /// </summary>
    private bool BrowserHelper(Vmomi.Host.DatastoreBrowser.Query fileTypesQuery, ref string filePath, 
      bool createFileMode,bool showVmimages)
    {
      return BrowserHelper(fileTypesQuery, ref filePath, createFileMode, showVmimages, true);
    }

    /// <summary>
    /// Discards the selected item's details and datastore info, which only the disk browse needs.
    /// </summary>
    private bool BrowserHelper(Vmomi.Host.DatastoreBrowser.Query fileTypesQuery, ref string filePath, 
      bool createFileMode, bool showVmimages, bool showAllFileTypes)
    {
      Vmomi.Host.DatastoreBrowser.FileInfo fileInfo;
      Vmomi.Vm.DatastoreInfo datastoreInfo;
      return BrowserHelper(fileTypesQuery, ref filePath, createFileMode, showVmimages, showAllFileTypes, out fileInfo, out datastoreInfo);
    }

    /// <summary>
    /// Every browse ends here. It returns true only when the dialog closes with OK. On any other
    /// result the ref path is empty, not the starting path.
    /// </summary>
    private bool BrowserHelper(Vmomi.Host.DatastoreBrowser.Query fileTypesQuery, ref string filePath,
      bool createFileMode, bool showVmimages, bool showAllFileTypes, out Vmomi.Host.DatastoreBrowser.FileInfo fileInfo, out Vmomi.Vm.DatastoreInfo datastoreInfo)
    {
      // The starting path is saved before filePath is cleared. A cancel or a caught exception
      // therefore leaves filePath empty, and fileInfo and datastoreInfo null.
      string inPath = filePath;
      filePath = String.Empty;
      fileInfo = null;
      datastoreInfo = null;

      try
      {
        // Create the query for the types of item should be returned
        Vmomi.Host.DatastoreBrowser.QueryArray queries = new Vmomi.Host.DatastoreBrowser.QueryArray();
        queries.Append(fileTypesQuery);

        // With no caller query, a disk query (hardware version, disk type, capacity) plus floppy
        // and ISO queries are added after the null entry.
        if (fileTypesQuery == null)
        {
          Vmomi.Host.DatastoreBrowser.VmDiskQuery vmDiskQuery = Vmomi.Host.DatastoreBrowser.VmDiskQuery.NewInstance();
          vmDiskQuery.Details_ = Vmomi.Host.DatastoreBrowser.VmDiskQuery.Details.NewInstance();
          vmDiskQuery.Details_.HardwareVersion = true;
          vmDiskQuery.Details_.DiskType = true;
          vmDiskQuery.Details_.CapacityKb = true;
          queries.Append(vmDiskQuery);
          queries.Append(new Vmomi.Host.DatastoreBrowser.FloppyImageQuery());
          queries.Append(new Vmomi.Host.DatastoreBrowser.IsoImageQuery());
        }

        // Create and initialize the forms dialog.
        using (DatastoreBrowserForm pickPathForm = new DatastoreBrowserForm())
        {
          // A new adapter is built for each dialog on the current VIService and attached to this
          // instance's browser and datastore list. The same object is then used through its
          // IDatastoreBrowserAdapter interface.
          IDatastoreBrowserAdapterInit dbAdapterInit = new IDatastoreBrowserAdapterImpl(VIService);
          dbAdapterInit.Attach(this.mDatastoreBrowser, this.mDatastoreInfoArray);
          IDatastoreBrowserAdapter adapter = dbAdapterInit as IDatastoreBrowserAdapter;

          // The instance flags and the arguments are copied onto the form before Initialize
          // receives the adapter, the queries and the starting path.
          pickPathForm.SkipReadOnlyDatastores = this._skipReadonlyDataStores;
          pickPathForm.ShowVmimages = showVmimages;
          pickPathForm.CreateFileMode = createFileMode;
          pickPathForm.ShowAllFileTypes = showAllFileTypes;
          pickPathForm.ReturnFolderOnDblClick = this._returnFolderOnDblClick;

          // Initialize the browse state
          pickPathForm.Initialize(adapter, queries, inPath);

          // ShowDialog blocks until the form closes. The result is then read from the form before
          // the using block disposes it.
          pickPathForm.ShowDialog();

          if (DialogResult.OK == pickPathForm.DialogResult)
          {
            filePath = pickPathForm.UserSelectedPath;
            fileInfo = pickPathForm.FileInfo;
            datastoreInfo = pickPathForm.GetSelectedDatastoreInfo();
            return true;
          }
          else
          {
            return false;
          }
        }     
      }
      catch (Exception ex)
      {
        // Any exception during setup or display is shown to the user in a dialog and reported as
        // false, with filePath left empty.
        Util.Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_DSBrowser);
        return false;
      }
    }



    /// <summary>
    /// Sets DatastoreBrowser directly instead of calling Attach, so no datastore list is given.
    /// Queries are added per flag. Example: FLOPPY_IMAGE_FILE | ISO_IMAGE_FILE adds both, and
    /// neither flag sends an empty query array.
    /// </summary>
    public bool CheckIfFileExists(string filePath, SearchFileTypes searchFileTypes)
    {
      IDatastoreBrowserAdapter adapter =
        new IDatastoreBrowserAdapterImpl(VIService);
      ((IDatastoreBrowserAdapterImpl)adapter).DatastoreBrowser = this.mDatastoreBrowser;

      Vmomi.Host.DatastoreBrowser.QueryArray queries = new Vmomi.Host.DatastoreBrowser.QueryArray();
      if ((searchFileTypes & SearchFileTypes.FLOPPY_IMAGE_FILE)
          == SearchFileTypes.FLOPPY_IMAGE_FILE)
        queries.Append(new Vmomi.Host.DatastoreBrowser.FloppyImageQuery());
      if ((searchFileTypes & SearchFileTypes.ISO_IMAGE_FILE)
          == SearchFileTypes.ISO_IMAGE_FILE)
        queries.Append(new Vmomi.Host.DatastoreBrowser.IsoImageQuery());

      return adapter.CheckIfFileExists(filePath, queries);
    }

    /// <summary>
    /// Uses an empty query array and does not fill fileInfo for folders; the details found are
    /// discarded.
    /// </summary>
    public bool CheckFileExists(string filePath)
    {
      Vmomi.Host.DatastoreBrowser.FileInfo fileInfo;
      return CheckFileExists(filePath, out fileInfo, new Vmomi.Host.DatastoreBrowser.QueryArray(), false);
    }

    /*
     * Typical query array used is 
     * Vmomi.Host.DatastoreBrowser.QueryArray queries = new Vmomi.Host.DatastoreBrowser.QueryArray();
     * queries.Append(new Vmomi.Host.DatastoreBrowser.VmDirectoryQuery());
     * 
     * The filePath input should be 
     *      [Datastore]foldername/subdir/filename
     *      
     * Incorrect filepath returns out fileInfo null and bool false, such as:
     *      Datastore/folder
     *      doesnt exist
     *      
    */
    public bool CheckFileExists(string filePath, out Vmomi.Host.DatastoreBrowser.FileInfo fileInfo, Vmomi.Host.DatastoreBrowser.QueryArray queryArray,bool allowFolders)
    {
      // Splits at the last '/'. "[ds1] vm/disk.vmdk" gives parent "[ds1] vm" and name "disk.vmdk".
      // With no '/', "[ds1] disk.vmdk" splits after ']' into "[ds1]" and " disk.vmdk", and one
      // leading space is then removed. A null path throws at filePath[0], which the outer catch
      // shows in a dialog before false is returned.
      fileInfo = null;

      try
      {
        // preliminary checks -  handy to return if incorrect
        if (String.Empty == filePath)
          return false;

        if (filePath[0] != '[')
          return false;

        if (-1 == filePath.LastIndexOf(']'))
          return false;

        string datastorePath;
        string folderName;

        // the folder defines which datastore should be named
        // "[datastore_path]foldername/vm_disk_filename"
        int index = filePath.LastIndexOf('/');

        if (-1 == index)
        {
          index = filePath.LastIndexOf(']');
          datastorePath = filePath.Substring(0, index + 1);
          folderName = filePath.Substring(index + 1);

          // just in case...
          if (folderName.StartsWith(" "))
            folderName = folderName.Remove(0, 1);
        }
        else
        {
          datastorePath = filePath.Substring(0, index);
          folderName = filePath.Substring(index + 1);
        }

        // sanity check...
        if ((String.Empty == datastorePath) || (String.Empty == folderName))
          return false;

        IDatastoreBrowserAdapterInit dbAdapterInit = new IDatastoreBrowserAdapterImpl(VIService);
        // Attached with no datastore list; only the browser is needed to list the parent path.
        dbAdapterInit.Attach(this.mDatastoreBrowser, null);
        IDatastoreBrowserAdapter dbAdapter = dbAdapterInit as IDatastoreBrowserAdapter;

        System.Collections.ICollection dsView;
        try
        {
          // Lists the parent folder's items using the caller's queries.
          dsView = dbAdapter.GetDatastoreView(datastorePath, queryArray, null);
        }
        catch (Vmomi.Fault.InvalidDatastorePath ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          // These four faults mean the path or datastore could not be resolved. They return false
          // without a dialog; any other exception reaches the outer catch, which shows one.
          return false;
        }
        catch (Vmomi.Fault.InaccessibleDatastore ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }
        catch (Vmomi.Fault.InvalidArgument ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }
        catch (Vmomi.Fault.InvalidName ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }



        // Names are compared with string ==, which is exact and case-sensitive. The first match
        // returns true even when fileInfo stays null, for example a folder when allowFolders is
        // false.
        foreach (Private.IStorageItemInfo item in dsView)
        {
          if (item.Name == folderName)
          {
          if (item is VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem)
                fileInfo = (item as VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem).FileInfo;
            else if(allowFolders && item is VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem)
              fileInfo = (item as VpxClientCommon.DatastoreBrowserClient.Private.IFolderInfoItem).FileInfo;
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Util.Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_DSBrowser);
      }

      // Reached when no item matches or after a shown exception.
      return false;
    }

    /*
     * Typical query array used is 
     * Vmomi.Host.DatastoreBrowser.QueryArray queries = new Vmomi.Host.DatastoreBrowser.QueryArray();
     * queries.Append(new Vmomi.Host.DatastoreBrowser.VmDirectoryQuery());
     * 
     * The filePath input should be
     *      [Datastore]foldername/subdir/filename
     * 
     * Incorrect filepath returns out fileInfo null and bool false, such as:
     *      Datastore/folder
     *      doesnt exist    
      */
    public bool CheckFileExists(string filePath, out Vmomi.Host.DatastoreBrowser.FileInfo fileInfo, Vmomi.Host.DatastoreBrowser.QueryArray queryArray)
    {
      // Same parsing and lookup as the overload with allowFolders, except fileInfo is filled only
      // for file items, never for folders.
      fileInfo = null;

      try
      {
        // preliminary checks -  handy to return if incorrect
        if (String.Empty == filePath)
          return false;

        if (filePath[0] != '[')
          return false;

        if (-1 == filePath.LastIndexOf(']'))
          return false;

        string datastorePath;
        string folderName;

        // the folder defines which datastore should be named
        // "[datastore_path]foldername/vm_disk_filename"
        int index = filePath.LastIndexOf('/');

        if (-1 == index)
        {
          index = filePath.LastIndexOf(']');
          datastorePath = filePath.Substring(0, index + 1);
          folderName = filePath.Substring(index + 1);

          // just in case...
          if (folderName.StartsWith(" "))
            folderName = folderName.Remove(0, 1);
        }
        else
        {
          datastorePath = filePath.Substring(0, index);
          folderName = filePath.Substring(index + 1);
        }

        // sanity check...
        if ((String.Empty == datastorePath) || (String.Empty == folderName))
          return false;

        IDatastoreBrowserAdapterInit dbAdapterInit = new IDatastoreBrowserAdapterImpl(VIService);
        dbAdapterInit.Attach(this.mDatastoreBrowser, null);
        IDatastoreBrowserAdapter dbAdapter = dbAdapterInit as IDatastoreBrowserAdapter;

        System.Collections.ICollection dsView;
        try
        {
          dsView = dbAdapter.GetDatastoreView(datastorePath, queryArray, null);
        }
        catch (Vmomi.Fault.InvalidDatastorePath ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }
        catch (Vmomi.Fault.InaccessibleDatastore ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }
        catch (Vmomi.Fault.InvalidArgument ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }
        catch (Vmomi.Fault.InvalidName ex)
        {
          // vCenter doesn't always do this
          string errorMsg = ex.Message;
          return false;
        }



        // A match on a folder still returns true, with fileInfo left null.
        foreach (Private.IStorageItemInfo item in dsView)
        {
          if (item.Name == folderName)
          {
            if (item is VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem)
              fileInfo = (item as VpxClientCommon.DatastoreBrowserClient.Private.IFileInfoItem).FileInfo;
            return true;
          }
        }
      }
      catch (Exception ex)
      {

        Util.Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_DSBrowser);
      }

      return false;
    }
    /// <summary>
    /// Opens a non-modal explorer window for one datastore and returns at once. The window's help
    /// request is routed through MoveToDialogHelpInvoked to OnMoveToDialogHelp subscribers. The
    /// display name comes from the datastore's own service inventory, not the service argument. A
    /// null datastore only triggers a debug assertion, and exceptions are shown in a dialog.
    /// </summary>
    public  static void Explore(VmomiSupport.VcService service, Vmomi.Datastore datastore,DatastoreExplorerControl.RegisterSelectedVMHandler callback,DatastoreExplorerControl.ExportMediaToLibraryHandler exportMediaCallback, DatastoreExplorerControl.ImportMediaFromLibraryHandler importMediaCallback, DatastoreBrowserClipboard clipBoard)
    {
      try
      {
        if (datastore != null)
        {
          string dsName = datastore.Service.Inventory.Topology.NameOf(datastore);
          Vmomi.Host.DatastoreBrowser dsBrowser = datastore.GetBrowser();
          DatastoreExplorerForm form = new DatastoreExplorerForm(service, callback, exportMediaCallback, importMediaCallback, new EventHandler(MoveToDialogHelpInvoked));
          form.AttachDatastoreBrowser(dsBrowser, dsName, datastore, clipBoard);
          form.Show();
        }
        else
        {
          VpxDebug.Assert(false, "Datastore is null");
        }
      }
      catch (Exception ex)
      {
        Util.Dialogs.ShowException(ex, VpxClientCommonStrings.DatastoreBrowserClient_DatastoreBrowserUserInterface_DSBrowser);
      }

    }

    /// <summary>
    /// Read and written only through this property; BrowserHelper does not consult it.
    /// </summary>
    public bool BrowsePrivilege
    {
      get { return mBrowsePrivilege; }
      set { mBrowsePrivilege = value; }
    }
  }
}
