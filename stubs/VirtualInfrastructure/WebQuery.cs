// Stand-in for the client runtime's web helper (VirtualInfrastructure.Utils.WebQuery): fetches
// images (extension icons) over HTTP. It asks with a plain HTTP/1.0 request on a blocking socket,
// so that a fetch made on a thread-pool thread needs no other pool thread to finish.
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace VirtualInfrastructure.Utils
{
   public static class WebQuery
   {
      /// <summary>The image at the url; null, with the reason logged, when it cannot be fetched or read.</summary>
      public static Image GetHttpImage(string url)
      {
         try {
            Uri uri = new Uri(url);
            if (uri.Scheme != Uri.UriSchemeHttp) {
               Log.Trace("WebQuery: not an http address: " + url);
               return null;
            }
            byte[] answer;
            using (TcpClient client = new TcpClient(uri.Host, uri.Port))
            using (NetworkStream stream = client.GetStream())
            using (MemoryStream received = new MemoryStream()) {
               client.ReceiveTimeout = 10000;
               byte[] request = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Authority + "\r\n\r\n");
               stream.Write(request, 0, request.Length);
               stream.CopyTo(received);
               answer = received.ToArray();
            }
            string text = Encoding.ASCII.GetString(answer);
            int body = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string status = text.Split('\r')[0];
            if (body < 0 || status.Split(' ').Length < 2 || status.Split(' ')[1] != "200") {
               Log.Trace("WebQuery: cannot fetch " + url + ": " + status);
               return null;
            }
            using (MemoryStream stream = new MemoryStream(answer, body + 4, answer.Length - body - 4))
            using (Image image = Image.FromStream(stream)) {
               return new Bitmap(image);
            }
         } catch (SocketException e) {
            Log.Trace("WebQuery: cannot fetch " + url, e);
         } catch (IOException e) {
            Log.Trace("WebQuery: cannot fetch " + url, e);
         } catch (UriFormatException e) {
            Log.Trace("WebQuery: cannot fetch " + url, e);
         } catch (ArgumentException e) {
            Log.Trace("WebQuery: no image at " + url, e);
         }
         return null;
      }
   }
}
