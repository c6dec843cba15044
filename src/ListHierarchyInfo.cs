/*
 * Pairs a display text with a ListHierarchy value through plain read-write properties with no
 * checks.
 */
namespace VpxClientCommon
{
   public class ListHierarchyInfo
   {
      private ListHierarchy m_listHierarchy;
      /// <summary>
      /// Starts empty rather than null, so after the parameterless constructor Text reads as an
      /// empty string while ListHierarchy stays null.
      /// </summary>
      private string m_text = string.Empty;

      public ListHierarchyInfo() { }

      public ListHierarchyInfo(string text, ListHierarchy listHierarchy)
      {
         m_text = text;
         m_listHierarchy = listHierarchy;
      }

      public string Text
      {
         get
         {
            return m_text;
         }

         set
         {
            m_text = value;
         }
      }

      public ListHierarchy ListHierarchy
      {
         get
         {
            return m_listHierarchy;
         }

         set
         {
            m_listHierarchy = value;
         }
      }

   }
}
