// The stand-in server's small web server for extension icons: an extension of the inventory file
// may name a local image for a type of entity it manages; the server hands it out over HTTP on
// this machine (the loopback address), at a URL whose host is "*" (the client puts the server's
// host name there). One thread answers the requests one by one, with blocking sockets, so that
// serving needs nothing from the thread pool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServer
{
   public partial class Server
   {
      private readonly Dictionary<string, string> mIconFiles = new Dictionary<string, string>();
      private TcpListener mIconListener;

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
         return "http://*:" + ((IPEndPoint)mIconListener.LocalEndpoint).Port + path;
      }

      private void StartIconListener()
      {
         if (mIconListener != null) {
            return;
         }
         mIconListener = new TcpListener(IPAddress.Loopback, 0);
         mIconListener.Start();
         Thread thread = new Thread(ServeIcons) { IsBackground = true, Name = "Icons of " + Name };
         thread.Start();
      }

      private void ServeIcons()
      {
         while (true) {
            TcpClient client;
            try {
               client = mIconListener.AcceptTcpClient();
            } catch (SocketException) {
               return;
            } catch (ObjectDisposedException) {
               return;
            }
            try {
               using (client)
               using (NetworkStream stream = client.GetStream()) {
                  client.ReceiveTimeout = 10000;
                  Answer(stream, RequestedPath(stream));
               }
            } catch (IOException) {
               // The client went away; the next one is served.
            }
         }
      }

      /// <summary>The path of the request's first line ("GET /path HTTP/1.x"); the headers are read and dropped.</summary>
      private static string RequestedPath(NetworkStream stream)
      {
         StringBuilder head = new StringBuilder();
         while (!head.ToString().EndsWith("\r\n\r\n")) {
            int b = stream.ReadByte();
            if (b < 0) {
               break;
            }
            head.Append((char)b);
         }
         string[] request = head.ToString().Split('\r')[0].Split(' ');
         return request.Length > 1 && request[0] == "GET" ? request[1].Split('?')[0] : null;
      }

      private void Answer(NetworkStream stream, string path)
      {
         string file = null;
         if (path != null) {
            lock (mIconFiles) {
               mIconFiles.TryGetValue(path, out file);
            }
         }
         byte[] data = file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
         string head = data == null ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n" :
            "HTTP/1.0 200 OK\r\nContent-Type: image/" + Path.GetExtension(file).TrimStart('.').ToLowerInvariant() +
            "\r\nContent-Length: " + data.Length + "\r\n\r\n";
         byte[] bytes = Encoding.ASCII.GetBytes(head);
         stream.Write(bytes, 0, bytes.Length);
         if (data != null) {
            stream.Write(data, 0, data.Length);
         }
      }
   }
}
