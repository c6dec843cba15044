/*
 * Thin wrapper over SharpZipLib's FastZip that extracts an archive into a directory or builds an
 * archive from a directory tree. Each public call creates a fresh worker, so a captured failure is
 * never shared between calls. The worker hooks the file and directory failure events, which stop
 * the scan and record the exception. After FastZip returns, the recorded exception is thrown to
 * the caller.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace VpxClientCommon.Util
{
   public static class ZipHelper
   {
      private class ZipHelperImpl
      {
         private readonly string _filePath;
         private readonly string _dir;
         /// <summary>
         /// Holds the last failure reported by the event handlers; null means no failure was
         /// reported during the run.
         /// </summary>
         private Exception _exception;

         public ZipHelperImpl( string filePath, string dir ) {
            _filePath = filePath;
            _dir = dir;
            _exception = null;

         }

         public void Unzip() {
            FastZipEvents events = new FastZipEvents();
            events.DirectoryFailure = DirectoryFailure;
            events.FileFailure = FileFailure;

            FastZip zip = new FastZip( events );
            zip.ExtractZip( _filePath, _dir, null );

            if ( _exception != null)
               throw _exception;
         }

         public void CreateZip() {
            FastZipEvents events = new FastZipEvents();
            events.DirectoryFailure = DirectoryFailure;
            events.FileFailure = FileFailure;

            FastZip zip = new FastZip(events);

            // Recurses into subdirectories with no file filter; _filePath is the archive written
            // and _dir is the source tree.
            zip.CreateZip( _filePath, _dir, true, null);
            if (_exception != null)
               throw _exception;
         }

         public void FileFailure( object sender, ScanFailureEventArgs e ) {
            // Stopping the scan makes FastZip end after this failure, and Unzip or CreateZip then
            // throws the stored exception.
            e.ContinueRunning = false;
            _exception = e.Exception;
         }

         public void DirectoryFailure( object sender, ScanFailureEventArgs e ) {
            e.ContinueRunning = false;
            _exception = e.Exception;
         }
      }

      public static void Unzip( string filePath, string dir ) {
         ZipHelperImpl impl = new ZipHelperImpl( filePath, dir );
         impl.Unzip();
      }

      public static void CreateZip( string filePath, string dir ) {
         ZipHelperImpl impl = new ZipHelperImpl( filePath, dir );
         impl.CreateZip();
      }
   }
}
