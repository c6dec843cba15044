// The stand-in server's small web server for extension icons: an extension of the inventory file
// may name a local image for a type of entity it manages; the server hands it out over HTTP on
// this machine, at a URL whose host is "*" (the client puts the server's host name there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandInServer
{
   public partial class Server
   {
      private readonly Dictionary<string, string> mIconFiles = new Dictionary<string, string>();
      private HttpListener mIconListener;
      private int mIconPort;

      /// <summary>Serves the local image file; returns its URL, "http://*:port/extensions/...".</summary>
      public string ServeIcon(string extensionKey, string localFile)
      {
         if (!File.Exists(localFile)) {
            throw new FileNotFoundException("No icon file " + localFile, localFile);
         }
         StartIconListener();
         string path = "/extensions/" + Uri.EscapeDataString(extensionKey) + "/" + Uri.EscapeDataString(Path.GetFileName(localFile));
         lock (mIconFiles) {
            mIconFiles[path] = Path.GetFullPath(localFile);
         }
         return "http://*:" + mIconPort + path;
      }

      private void StartIconListener()
      {
         if (mIconListener != null) {
            return;
         }
         TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
         probe.Start();
         mIconPort = ((IPEndPoint)probe.LocalEndpoint).Port;
         probe.Stop();
         mIconListener = new HttpListener();
         mIconListener.Prefixes.Add("http://localhost:" + mIconPort + "/");
         if (!string.Equals(Host, "localhost", StringComparison.OrdinalIgnoreCase)) {
            mIconListener.Prefixes.Add("http://" + Host + ":" + mIconPort + "/");
         }
         mIconListener.Start();
         Thread thread = new Thread(ServeIcons) { IsBackground = true, Name = "Icons of " + Name };
         thread.Start();
      }

      private void ServeIcons()
      {
         while (mIconListener.IsListening) {
            HttpListenerContext context;
            try {
               context = mIconListener.GetContext();
            } catch (HttpListenerException) {
               return;
            } catch (ObjectDisposedException) {
               return;
            }
            string file;
            lock (mIconFiles) {
               mIconFiles.TryGetValue(context.Request.Url.AbsolutePath, out file);
            }
            try {
               if (file == null || !File.Exists(file)) {
                  context.Response.StatusCode = 404;
               } else {
                  byte[] data = File.ReadAllBytes(file);
                  context.Response.ContentType = "image/" + Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                  context.Response.ContentLength64 = data.Length;
                  context.Response.OutputStream.Write(data, 0, data.Length);
               }
            } catch (IOException) {
               context.Response.StatusCode = 500;
            } finally {
               context.Response.Close();
            }
         }
      }
   }
}
