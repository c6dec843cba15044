// Stand-in for the client runtime's web helper (VirtualInfrastructure.Utils.WebQuery): fetches
// images (extension icons) over HTTP.
using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace VirtualInfrastructure.Utils
{
   public static class WebQuery
   {
      /// <summary>The image at the url; null, with the reason logged, when it cannot be fetched or read.</summary>
      public static Image GetHttpImage(string url)
      {
         try {
            byte[] data;
            using (WebClient client = new WebClient()) {
               data = client.DownloadData(url);
            }
            using (MemoryStream stream = new MemoryStream(data))
            using (Image image = Image.FromStream(stream)) {
               return new Bitmap(image);
            }
         } catch (WebException e) {
            Log.Trace("WebQuery: cannot fetch " + url, e);
         } catch (ArgumentException e) {
            Log.Trace("WebQuery: no image at " + url, e);
         } catch (NotSupportedException e) {
            Log.Trace("WebQuery: cannot fetch " + url, e);
         }
         return null;
      }
   }
}
