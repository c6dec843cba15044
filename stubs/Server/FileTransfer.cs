// The stand-in server's file transfer: what the server's file access over HTTP does for a client
// that gets a datastore file's bytes or puts them. A datastore path ("[ds] dir/file") of a
// datacenter names a file in the datastore's local folder; reading it gives its bytes, writing it
// replaces them, and the datastore's summary (free space) follows once the written file is closed.
using System;
using System.IO;
using Vmomi;
using Vmomi.Fault;

namespace StandInServer
{
   public partial class Server
   {
      /// <summary>
      /// Opens the file a datastore path of dc names (dc null: any datacenter) over the connection:
      /// FileMode.Open reads it (vmimages too), any other mode writes it (Create replaces it, CreateNew
      /// refuses an existing file, Append and OpenOrCreate keep what is there). Faults as the server
      /// raises them: InvalidDatastorePath, InaccessibleDatastore, FileNotFound (no such file, or no
      /// folder to write it in), FileAlreadyExists, and FileFault for a read-only datastore or a file
      /// the server cannot open.
      /// </summary>
      public static Stream OpenDatastoreFile(VmomiSupport.Service service, Datacenter dc, string datastorePath, FileMode mode)
      {
         Server server = service.Server;
         bool read = mode == FileMode.Open;
         Location at = server.Resolve(datastorePath, server.StoresOf(dc), read);
         if (at.Parts.Length == 0 || Directory.Exists(at.Local)) {
            throw server.NotFound(at.DatastorePath);
         }
         if (read && !File.Exists(at.Local)) {
            throw server.NotFound(at.DatastorePath);
         }
         if (!read) {
            server.CheckWritable(at);
            if (!Directory.Exists(at.Parent.Local)) {
               throw server.NotFound(at.Parent.DatastorePath);
            }
            if (mode == FileMode.CreateNew && File.Exists(at.Local)) {
               throw server.Exists(at.DatastorePath);
            }
         }
         try {
            if (read) {
               return new FileStream(at.Local, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            Store store = at.Store;
            return new WrittenFile(at.Local, mode, delegate { service.Post(() => server.Refresh(store)); });
         } catch (IOException e) {
            throw server.NewFault(new FileFault(e.Message) { File = at.DatastorePath });
         } catch (UnauthorizedAccessException e) {
            throw server.NewFault(new FileFault(e.Message) { File = at.DatastorePath });
         }
      }

      /// <summary>A datastore file open for writing; closing it has the server count its datastore again.</summary>
      private class WrittenFile : FileStream
      {
         private Action mClosed;

         public WrittenFile(string path, FileMode mode, Action closed)
            : base(path, mode, FileAccess.Write, FileShare.None)
         {
            mClosed = closed;
         }

         protected override void Dispose(bool disposing)
         {
            base.Dispose(disposing);
            Action closed = mClosed;
            mClosed = null;
            if (closed != null) {
               closed();
            }
         }
      }
   }
}
