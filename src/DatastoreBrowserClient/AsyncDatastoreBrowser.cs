/*
 * Turns the callback-based Search and SearchSubFolders calls on a datastore browser into blocking
 * calls that return the resulting task. Each method clears its own completion flag and starts the
 * call with a handler that does nothing but set that flag. It then sleeps in 50 ms steps, pumping
 * Windows Forms messages, until the flag is set. After that, an error recorded on the invocation
 * is rethrown; otherwise its return value is cast to a task. Search alone also gives up and
 * returns null once SendUserInterrupt has been called.
 */
using VirtualInfrastructure;

namespace VpxClientCommon.DatastoreBrowserClient
{
   /// <summary>
   /// Perfrom asyncronous searching throug the datastore browser.
   /// </summary>
   class AsyncDatastoreBrowser
   {
      /// <summary>
      /// Browser that both searches go through; the constructor asserts it is non-null.
      /// </summary>
      private Vmomi.Host.DatastoreBrowser mBrowser;
      /// <summary>
      /// Set only by OnSearchCompletion; Search clears it before starting a call and polls it
      /// afterwards.
      /// </summary>
      bool             mSearchCompelte;
      bool             mSearchSubFoldersCompelte;
      /// <summary>
      /// Checked only in Search's wait loop, after each sleep and message pump.
      /// </summary>
      bool             mUserInterrupt;

      public AsyncDatastoreBrowser(Vmomi.Host.DatastoreBrowser browser)
      {
         VpxDebug.Assert(null != browser);
         mBrowser = browser;
      }

      /// <summary>
      /// Search pumps messages while it waits, so a UI handler that runs during that pumping can
      /// call this to end the wait.
      /// </summary>
      public void  SendUserInterrupt()
      {
         mUserInterrupt = true;
      }

      public Vmomi.Task Search(string path, Vmomi.Host.DatastoreBrowser.SearchSpec searchSpec) 
      {
         // Cleared before the call starts so that a flag left from an earlier search cannot end
         // this wait at once.
         mSearchCompelte = false;
         MethodInvocationReturnHandler retHandler = 
            new MethodInvocationReturnHandler(OnSearchCompletion);
         MethodInvocation method = mBrowser.Search(path, searchSpec, retHandler);
         // DoEvents after each sleep keeps the window responsive and lets queued UI messages run,
         // including one that calls SendUserInterrupt.
         while (!mSearchCompelte) 
         {
            System.Threading.Thread.Sleep(50);
            System.Windows.Forms.Application.DoEvents();
            if (mUserInterrupt)
            {
               // On interrupt the started invocation is left as it is and the caller gets null.
               return null;
            }
         }

         VpxDebug.Assert(null != method);
         if (method != null) 
         {
            if (method.Error != null) 
            {
               throw method.Error;
            } 
            else 
            {
               // A ReturnValue of any other type than Vmomi.Task raises InvalidCastException here.
               return (Vmomi.Task)method.ReturnValue;
            }
         }
         return null;
      }

      public Vmomi.Task SearchSubFolders(string path, Vmomi.Host.DatastoreBrowser.SearchSpec searchSpec) 
      {
         mSearchSubFoldersCompelte = false;
         MethodInvocationReturnHandler retHandler = 
            new MethodInvocationReturnHandler(OnSearchSubFoldersCompletion);
         MethodInvocation method = mBrowser.SearchSubFolders(path, searchSpec, retHandler);
         // Unlike Search, this loop does not look at mUserInterrupt, so it ends only when
         // OnSearchSubFoldersCompletion runs.
         while (!mSearchSubFoldersCompelte) 
         {
            System.Threading.Thread.Sleep(50);
            System.Windows.Forms.Application.DoEvents();
         }

         VpxDebug.Assert(null != method);
         if (method != null) 
         {
            if (method.Error != null) 
            {
               throw method.Error;
            } 
            else 
            {
               return (Vmomi.Task)method.ReturnValue;
            }
         }
         return null;
      }

      /// <summary>
      /// The argument is ignored; Search reads the outcome from the MethodInvocation it got back
      /// when it started the call.
      /// </summary>
      private void OnSearchCompletion(MethodInvocation method) 
      {
         mSearchCompelte = true;
      }

      private void OnSearchSubFoldersCompletion(MethodInvocation method) 
      {
         mSearchSubFoldersCompelte = true;
      }
   }
}
