namespace VpxClientCommon.WizardFramework
{
   using System;

   /// <summary>
   /// Arguments of a <see cref="ValidatePageDataEventHandler"/>: the page to validate and the
   /// handler to call with the result. A handler that returns true takes the validation over and
   /// reports its result later through <see cref="Complete"/>.
   /// </summary>
   public class ValidatePageDataArgs : EventArgs
   {
      private TocWzPage mPage;
      private PageValidationCompletedHandler mCompletedHandler;

      /// <summary>
      /// Constructs the arguments for one validation of the page.
      /// </summary>
      /// <param name="page">the page whose data is validated</param>
      /// <param name="completedHandler">the handler waiting for the result</param>
      public ValidatePageDataArgs(TocWzPage page, PageValidationCompletedHandler completedHandler)
      {
         mPage = page;
         mCompletedHandler = completedHandler;
      }

      /// <summary>
      /// The page whose data is validated
      /// </summary>
      public TocWzPage Page
      {
         get
         {
            return mPage;
         }
      }

      /// <summary>
      /// The handler waiting for the result
      /// </summary>
      public PageValidationCompletedHandler CompletedHandler
      {
         get
         {
            return mCompletedHandler;
         }
      }

      /// <summary>
      /// Reports the result of the validation to the waiting handler.
      /// </summary>
      /// <param name="result">validation result</param>
      public void Complete(PageValidationResult result)
      {
         mCompletedHandler(mPage, result);
      }
   }
}
