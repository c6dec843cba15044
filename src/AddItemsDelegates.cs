namespace VpxClientCommon
{
   /// <summary>
   /// Raised by ListViewData before the first item of a property-collector update is added, so that
   /// a listener can hold back work (such as resizing) until the whole batch is in.
   /// </summary>
   public delegate void BeforeAddItemsDelegate();

   /// <summary>
   /// Raised by ListViewData after the items of a property-collector update were added; it pairs
   /// with BeforeAddItemsDelegate.
   /// </summary>
   public delegate void AfterAddItemsDelegate();
}
