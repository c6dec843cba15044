/*
 * Renders an HTML template into a temp file and shows it in an EvteToBrowser window. Its Save As
 * writes HTML plus resource files, or hands any other format to the subclass. Subclasses fill
 * Template and supply BeforeDisplay and FileNamePrefix, and Show calls BeforeDisplay before each
 * render. Closing the window deletes the temp file, so the next Show renders again.
 */
using System;
using System.IO;
using VmomiSupport;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using VpxClientCommon.Localization;
using System.Windows.Forms;
using VpxClientCommon.Forms;

namespace VpxClientCommon.RAS
{
   public abstract class TemplatePage
   {
      public TemplatePage( string templateHtml, Service service, Logger logger )
      {
         Service = (VcService)service;
         Logger = logger;
         Debug = new Diagnostics(logger);
         Template = new Util.HtmlTemplate(logger, templateHtml);
      }

      protected readonly VcService Service;
      protected readonly Util.HtmlTemplate Template;
      protected readonly Logger Logger;
      protected readonly Diagnostics Debug;

      private string _webPage;
      private EvteToBrowser _browserForm;
      private string _fileName;

      /// <summary>
      /// The timestamp has one-second precision in "yyyyMMdd_HHmmss" form, so two pages made within
      /// the same second get the same name; Show adds a suffix when that file already exists.
      /// </summary>
      protected virtual string FileID
      {
         get
         {
            string id = DateTime.Now.ToString( "yyyyMMdd_HHmmss" );
            return id;
         }
      }

      public string FileName
      {
         get
         {
            // The name is computed once and cached, so the timestamp is fixed at the first read
            // and later Save As dialogs propose the same name.
            if ( _fileName == null )
            {
               // The X format has no effect on a string argument, so the id is inserted as is,
               // e.g. "SubmitToEvteTo_20240101_120000.html".
               _fileName = string.Format( "{0}_{1:X}.html", FileNamePrefix, FileID );
            }

            return _fileName;
         }
      }

      public void Show()
      {
         // Only the first Show after construction, or after the window has closed, renders and
         // writes the page. Later calls just show the existing window.
         if ( _webPage == null ) {
            BeforeDisplay();
            _webPage = Path.Combine(Path.GetTempPath(), FileName);
            // Appends a counter starting at 2 until the name is free: if "X.html" exists,
            // "X_2.html" is tried, then "X_3.html".
            if (File.Exists( _webPage ))
            {
               string filename_begin = Path.Combine(Path.GetDirectoryName(_webPage), Path.GetFileNameWithoutExtension(_webPage));
               string extension = Path.GetExtension(_webPage);
               int unique = 1;
               while (File.Exists(_webPage))
               {
                  _webPage = string.Format( "{0}_{1}{2}", filename_begin, ++unique, extension );
               }
            }
            File.WriteAllText( _webPage, Template.ToString() );
            _browserForm = new EvteToBrowser();
            _browserForm.ScrollBarsEnabled = ScrollBarsEnabled;
            _browserForm.FormClosed += new FormClosedEventHandler( Browser_FormClosed );
            _browserForm.SubscribeToSaveAs(new MethodInvoker(SaveAs));
            _browserForm.NavigateTo( _webPage );
         }

         _browserForm.Show();
      }

      /// <summary>
      /// Deletes the temp page and drops the form, so a later Show builds both again.
      /// </summary>
      void Browser_FormClosed( object sender, FormClosedEventArgs e )
      {
         Cleanup();
         _browserForm = null;
      }

      void Cleanup()
      {
         if ( _webPage != null )
         {
            System.IO.File.Delete( _webPage );
            _webPage = null;
         }
      }

      public bool ScrollBarsEnabled
      {
         get 
         { 
            return _scrollBarsEnabled; 
         }
         set
         {
            _scrollBarsEnabled = value;
         }
      }

      private bool _scrollBarsEnabled = true;

      protected virtual string SaveAsFilter
      {
         get
         {
            return RASStrings.TemplatePage_SaveAsFilter;
         }
      }

      /// <summary>
      /// Offers the file name without extension. An .html choice in any letter case is written by
      /// SaveAsHtml; any other extension goes to SaveAsOther, which does nothing in this class.
      /// Cancelling writes nothing.
      /// </summary>
      private void SaveAs()
      {
         SaveFileDialog saveAs = new SaveFileDialog();
         saveAs.AddExtension = true;
         saveAs.FileName = Path.GetFileNameWithoutExtension(FileName );
         saveAs.Filter = SaveAsFilter;
         saveAs.OverwritePrompt = true;
         saveAs.ValidateNames = true;
         saveAs.CheckPathExists = true;
         DialogResult result = saveAs.ShowDialog();
          
         if (DialogResult.OK == result)
         {
            string ext = Path.GetExtension( saveAs.FileName);
            if (ext.ToLower() == ".html")
            {

               SaveAsHtml( saveAs.FileName);
            }
            else
            {
               SaveAsOther( saveAs.FileName );
            }
         }
      }

      protected virtual void SaveAsOther( string fileName )
      {
      }

      /// <summary>
      /// Temporarily turns the header on and points ResourcePath at a sibling folder, e.g.
      /// "report.html" gets "report_files", copies the resources there and writes the HTML. The
      /// finally block restores both values, so the displayed page keeps its settings even if the
      /// write fails.
      /// </summary>
      private void SaveAsHtml( string fileName )
      {
         string header = Template.RootGroupItem[ "ShowHeader" ];
         string path = Template.RootGroupItem[ "ResourcePath" ];
         try
         {
            Template.RootGroupItem[ "ShowHeader" ] = "True";
            string dest_path = Path.GetFileNameWithoutExtension(fileName) + "_files";
            Template.RootGroupItem[ "ResourcePath" ] = dest_path;
            SaveResources(Path.Combine(Path.GetDirectoryName(fileName), dest_path));
            string html = Template.ToString();
            File.WriteAllText(fileName, html);
         }
         finally
         {
            Template.RootGroupItem[ "ShowHeader" ] = header;
            Template.RootGroupItem[ "ResourcePath" ] = path;
         }
      }

      protected virtual void OnSaveResources( string destPath )
      {
      }

      /// <summary>
      /// Creates the folder if needed, writes the two style sheets and two header images, then
      /// calls OnSaveResources for the subclass's files.
      /// </summary>
      public void SaveResources( string destPath )
      {
         if ( !Directory.Exists( destPath ) )
            Directory.CreateDirectory( destPath );
         File.WriteAllText( Path.Combine( destPath, "askvmwareprint.css" ), RASStrings.askvmwareprint_css );
         File.WriteAllText( Path.Combine( destPath, "askvmwaremain.css" ), RASStrings.askvmwaremain_css );
         RASStrings.HeaderBackground.Save( Path.Combine( destPath, "header_bkgnd_727x47.png" ) );
         RASStrings.HeaderLogo.Save( Path.Combine( destPath, "header_logo_153x47.png" ) );

         OnSaveResources( destPath );
      }

      /// <summary>
      /// Every read rewrites the resources into the temp "SubmitToEvteToRES" folder before
      /// returning its path.
      /// </summary>
      public string DefaultResourcePath
      {
         get
         {
            string path = Path.Combine( Path.GetTempPath(), "SubmitToEvteToRES" );
            SaveResources(path);

            return path;
         }
      }

      /// <summary>
      /// Show calls this before each render, before the template is written out.
      /// </summary>
      protected abstract void BeforeDisplay();

        protected abstract string FileNamePrefix
        {
            get;
        }
   }
}
