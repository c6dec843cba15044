namespace VpxClientCommon.NGC
{
   using System;

   /// <summary>
   /// This is the ngc progress monitor
   /// </summary>
   /// <param name="uri">uri</param>
   /// <param name="exp">any exception, if not, null</param>
   public delegate void UriDelegate(Uri uri, Exception exp);
}
