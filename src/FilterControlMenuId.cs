namespace VpxClientCommon
{
   /// <summary>
   /// FilterControlMenuId
   /// This is context menu id for FilterTextbox and its related commands.
   /// </summary>
   public enum FilterControlMenuId
   {
      /// <summary>
      /// Numbering starts at 1, so no member maps to zero and a default-initialized value matches
      /// none of them.
      /// </summary>
      FCMI_FILTERON = 1,
      FCMI_SHOW,
      FCMI_HIDE,
   }
}
