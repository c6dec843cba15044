namespace VpxClientCommon.WizardFramework
{
   /// <summary>
   /// Validate page data event handler
   /// </summary>
   /// <param name="e">args</param>
   /// <returns>true, to launch the wizard, else false</returns>
   public delegate bool ValidatePageDataEventHandler(
      ValidatePageDataArgs e
   );
   
}
