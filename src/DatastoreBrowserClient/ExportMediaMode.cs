namespace VpxClientCommon.DatastoreBrowserClient
{
   /// <summary>
   /// The export mode
   /// </summary>
   public enum ExportMediaMode
   {
      /// <summary>
      /// Selects how media is exported; these are the only two modes.
      /// </summary>
      Upload,
      Publish
   }
}
