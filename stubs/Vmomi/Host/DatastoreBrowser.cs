// Stand-in for the server's datastore browser (Vmomi.Host.DatastoreBrowser): a managed object that
// searches the folders of its datastores, with the queries, search specs and file descriptions it
// takes and gives back. The stand-in server (stubs/Server/Datastores.cs) does the searching.
using System;
using VirtualInfrastructure;

namespace Vmomi.Host
{
   public class DatastoreBrowser : ManagedObject
   {
      /// <summary>Asks for any file; each subclass asks for one kind of file and describes it.</summary>
      public class Query : DataObject { }

      public class QueryArray : ArrayObject<Query>
      {
         public QueryArray() { }
      }

      public class FolderQuery : Query { }
      public class FloppyImageQuery : Query { }
      public class IsoImageQuery : Query { }
      public class VmConfigQuery : Query { }
      public class TemplateVmConfigQuery : Query { }
      public class VmSnapshotQuery : Query { }
      public class VmNvramQuery : Query { }
      public class VmLogQuery : Query { }

      /// <summary>Asks for virtual disk descriptors, with the details wanted and the disk types kept.</summary>
      public class VmDiskQuery : Query
      {
         public class Details : DataObject
         {
            public bool DiskType { get; set; }
            public bool CapacityKb { get; set; }
            public bool HardwareVersion { get; set; }
            public bool ControllerType { get; set; }
            public bool Thin { get; set; }
            public bool DiskExtents { get; set; }
            public static Details NewInstance() { return new Details(); }
         }

         public class Filter : DataObject
         {
            /// <summary>The backing types kept; empty keeps every disk.</summary>
            public TypeArray DiskType { get; set; }
            public static Filter NewInstance() { return new Filter(); }
         }

         public Details Details_ { get; set; }
         public Filter Filter_ { get; set; }
         public static VmDiskQuery NewInstance() { return new VmDiskQuery(); }
      }

      /// <summary>A file found: its name in its folder, and the details the search asked for.</summary>
      public class FileInfo : DataObject
      {
         /// <summary>Which details a search fills in; FileType gives the typed *Info of each kind.</summary>
         public class Details : DataObject
         {
            public bool FileType { get; set; }
            public bool FileSize { get; set; }
            public bool Modification { get; set; }
            public bool FileOwner { get; set; }
            public static Details NewInstance() { return new Details(); }
         }

         public string Path { get; set; }
         public long? FileSize { get; set; }
         public DateTime? Modification { get; set; }
         public string Owner { get; set; }
      }

      public class FileInfoArray : ArrayObject<FileInfo>
      {
         public FileInfoArray() { }
      }

      public class FolderInfo : FileInfo { }
      public class FloppyImageInfo : FileInfo { }
      public class IsoImageInfo : FileInfo { }
      public class VmConfigInfo : FileInfo { }
      public class TemplateVmConfigInfo : FileInfo { }
      public class VmSnapshotInfo : FileInfo { }
      public class VmNvramInfo : FileInfo { }
      public class VmLogInfo : FileInfo { }

      /// <summary>A virtual disk descriptor, with what its VmDiskQuery asked for.</summary>
      public class VmDiskInfo : FileInfo
      {
         /// <summary>The backing type of the disk, e.g. Vm.Device.VirtualDisk.FlatVer2BackingInfo.</summary>
         public Type DiskType { get; set; }
         public long? CapacityKb { get; set; }
         public int? HardwareVersion { get; set; }
         /// <summary>The adapter the disk was made for, as its descriptor names it.</summary>
         public string ControllerType { get; set; }
         public bool? Thin { get; set; }
         /// <summary>The datastore paths of the files that hold the disk's data.</summary>
         public StringArray DiskExtents { get; set; }
      }

      public class SearchSpec : DataObject
      {
         /// <summary>The kinds of file wanted; empty gives every file, typed by its kind.</summary>
         public QueryArray Query { get; set; }
         public FileInfo.Details Details { get; set; }
         public bool SearchCaseInsensitive { get; set; }
         /// <summary>Names to match, with * and ? wildcards; empty matches every name.</summary>
         public StringArray MatchPattern { get; set; }
         public bool SortFoldersFirst { get; set; }
         public static SearchSpec NewInstance() { return new SearchSpec { Query = new QueryArray(), MatchPattern = new StringArray() }; }
      }

      /// <summary>The files found in one folder.</summary>
      public class SearchResults : DataObject
      {
         public Datastore Datastore { get; set; }
         /// <summary>The folder's datastore path, "[ds]" or "[ds] dir/sub".</summary>
         public string FolderPath { get; set; }
         public FileInfoArray File { get; set; }
      }

      public class SearchResultsArray : ArrayObject<SearchResults>
      {
         public SearchResultsArray() { }
      }

      /// <summary>The kinds of query this browser answers.</summary>
      public QueryArray GetSupportedType() { return Get<QueryArray>("supportedType"); }

      /// <summary>The datastores this browser searches.</summary>
      public DatastoreArray GetDatastore() { return Get<DatastoreArray>("datastore"); }

      /// <summary>Starts a search of one folder; the task's result is a SearchResults.</summary>
      public Task Search(string datastorePath, SearchSpec searchSpec)
      {
         return Service.Server.SearchDatastore(this, datastorePath, searchSpec, false);
      }

      /// <summary>As Search, called asynchronously: the invocation's return value is the task.</summary>
      public MethodInvocation Search(string datastorePath, SearchSpec searchSpec, MethodInvocationReturnHandler handler)
      {
         return Service.Server.SearchDatastoreAsync(this, datastorePath, searchSpec, false, handler);
      }

      /// <summary>Starts a search of a folder and all below it; the task's result is a SearchResultsArray.</summary>
      public Task SearchSubFolders(string datastorePath, SearchSpec searchSpec)
      {
         return Service.Server.SearchDatastore(this, datastorePath, searchSpec, true);
      }

      public MethodInvocation SearchSubFolders(string datastorePath, SearchSpec searchSpec, MethodInvocationReturnHandler handler)
      {
         return Service.Server.SearchDatastoreAsync(this, datastorePath, searchSpec, true, handler);
      }
   }
}
