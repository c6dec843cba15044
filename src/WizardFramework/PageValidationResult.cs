namespace VpxClientCommon.WizardFramework
{
   /// <summary>
   /// This is the wizard dialog page data validation method completed handler
   /// </summary>
   /// <param name="page">the toc wizard page</param>
   /// <param name="result">validation result</param>
   public delegate void PageValidationCompletedHandler(
      TocWzPage page, 
      PageValidationResult result
   );

   /// <summary>
   /// This is the wizard dialog page validation result
   /// </summary>   
   public enum PageValidationResult
   {
      OK,
      Invalid,
      /// <summary>
      /// A third result besides OK and Invalid; handlers must deal with it apart from both.
      /// </summary>
      TriggerLoop,
   }
}
