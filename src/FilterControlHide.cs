namespace VpxClientCommon
{
   /// <summary>
   /// Raised by FilterControl when the user asks to hide the filter bar; it carries no arguments.
   /// </summary>
   public delegate void FilterControlHide();
}
