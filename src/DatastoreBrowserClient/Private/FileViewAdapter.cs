namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   /// <summary>
   /// What a list of storage items shows in its columns.
   /// </summary>
   internal static class FileViewAdapter
   {
      /// <summary>
      /// The columns every file list starts with, by index. A datastore row shows its capacity
      /// under Size and its free space under Date.
      /// </summary>
      public enum PredefinedColumns
      {
         Name = 0,
         Size = 1,
         Date = 2
      }
   }
}
