namespace VpxClientCommon
{
   /// <summary>
   /// Enums describing the different hierarci levels in a Librarian item hitory
   /// </summary>
   public enum ListHierarchy
   {
      /// <summary>        
      /// Represents root hierarchy in Librarian item history
      /// </summary>
      All,
      /// <summary>        
      /// Represents Self hierarchy in Librarian Item Hitory 
      /// </summary>
      Self,
      /// <summary>
      /// Represents Children hierarchy in Librarian Item Hitory 
      /// </summary>
      Children,
   }

   /// <summary>
   /// Event raised when inventory list hierarchy drop down is changed with specific text
   /// </summary>
   public delegate void ListHierarchyChanged(object sender, string text);
}
