/*
 * Provides a filter bar that narrows a ListViewData list to the items whose chosen columns contain
 * the typed text. Each edit in the text box restarts a one-second timer. When the timer ticks or
 * Return is pressed, the box text becomes the applied filter text and is handed to the list data
 * with the selected columns; an empty box clears the filter instead. The ListData setter
 * subscribes to the list's FilterItem, ClearFilter and LoadingChanged callbacks, so ListData must
 * be assigned before filtering, menus or the entries button are used. Drop-down and context menus
 * pick the searched columns and, when the list supports it, the hierarchy entry to show.
 */
namespace VpxClientCommon {
   using System;
   using System.Collections;
   using System.ComponentModel;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Reflection;
   using VpxClientCommon;
   using VpxClientCommon.Localization;

   using EvteTo.CustomControls;

   public class FilterControl : ViewEx 
   {
      /// <summary>
      /// Timer interval in milliseconds, so the filter is applied one second after the last edit of
      /// the text box.
      /// </summary>
      private const int INTERVAL = 1000;
      private EvteTo.CustomControls.LabelEx m_filterLabel;
      private EvteTo.CustomControls.ButtonEx m_columnSelectionButton;
      private System.Windows.Forms.TextBox m_filterTextBox;
      private EvteTo.CustomControls.ColumnHeaderCollection m_filterColumns;
      private ListViewData m_listData;
      private EvteTo.CustomControls.ButtonEx m_showEntriesBtn;
      private EvteTo.CustomControls.ButtonEx m_clearButton;
      /// <summary>
      /// Filter text actually applied to the list; it lags behind the text box until DoFilterA
      /// copies it, and an empty string means no filter is in force.
      /// </summary>
      private string m_filterText = String.Empty;

      /// <summary>
      /// When false, ShowFilterContextMenu leaves out the separator and the Hide item.
      /// </summary>
      private bool m_canHide = true;
      private System.Windows.Forms.Timer m_timer; 

      /// <summary>
      ///  Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components;
           
      public FilterControl()
      {
         // Must run first, because it creates the buttons and the timer that the following lines
         // and InitializeTimer use.
         InitializeComponent();
          
         m_columnSelectionButton.Tooltip = VpxClientCommonStrings.VpxClientCommon_FilterControl_ToolTip_FilterOn;
         m_clearButton.Tooltip = VpxClientCommonStrings.VpxClientCommon_FilterControl_ClearFilter;
         // Clear starts disabled because no filter is applied yet; DoFilter and
         // OnFilterTextBoxEnabledChanged enable it later.
         m_clearButton.State =  EvteTo.CustomControls.ButtonState.Disabled;
         m_clearButton.SetTextOptions();
         
         // Centres the clear button vertically, e.g. control height 30 and button height 20 give Y
         // = (30 - 20) / 2 = 5.
         m_clearButton.Location = new Point(m_clearButton.Location.X, (Height-m_clearButton.Height)/2);

         m_filterColumns = new ColumnHeaderCollection();
         InitializeTimer();  
      }
                          
      public override void Init(Form main, Control parent,  long styleEx)
      {
      }
      
      
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }
      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() 
      { 
        this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager ( typeof ( FilterControl ) );
         this.m_filterLabel = new EvteTo.CustomControls.LabelEx();
         this.m_columnSelectionButton = new EvteTo.CustomControls.ButtonEx();
         this.m_filterTextBox = new System.Windows.Forms.TextBox();
         this.m_clearButton = new EvteTo.CustomControls.ButtonEx();
         this.m_timer = new System.Windows.Forms.Timer( this.components );
         this.SuspendLayout();

         resources.ApplyResources (this.m_filterLabel, "m_filterLabel" );
         this.m_filterLabel.AntiAliasedText = false;
         this.m_filterLabel.Name = "m_filterLabel";

         this.m_columnSelectionButton.AcceptButton = true;
         resources.ApplyResources (this.m_columnSelectionButton, "m_columnSelectionButton" );
         this.m_columnSelectionButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
         this.m_columnSelectionButton.AntiAliasedText = false;
         this.m_columnSelectionButton.AutoArrange = false;
         this.m_columnSelectionButton.BackgroundImageEx = ((System.Drawing.Bitmap)(null));
         this.m_columnSelectionButton.BorderColor = System.Drawing.SystemColors.ControlDark; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.BorderColor
         this.m_columnSelectionButton.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.Left;
         this.m_columnSelectionButton.DownArrowImage = ( resources.GetObject ( "m_columnSelectionButton.DownArrowImage") as System.Drawing.Bitmap );
         this.m_columnSelectionButton.DownStateColor = System.Drawing.SystemColors.Control; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.DownStateColor
         this.m_columnSelectionButton.DropDownHitTestAll = false;
         this.m_columnSelectionButton.DXRgn = 0;
         this.m_columnSelectionButton.GapBorder = 4;
         this.m_columnSelectionButton.GapEx = 0;
         this.m_columnSelectionButton.GapParent = 0;
         this.m_columnSelectionButton.GroupID = 0;
         this.m_columnSelectionButton.HasBorder = true;
         this.m_columnSelectionButton.HasRaisedBorder = false;
         this.m_columnSelectionButton.HasSeparator = false;
         this.m_columnSelectionButton.HasText = true;
         this.m_columnSelectionButton.ID = "ColumnSelection";
         this.m_columnSelectionButton.ImageCount = 0;
         this.m_columnSelectionButton.ImageResid = ((string)(null));
         this.m_columnSelectionButton.Name = "m_columnSelectionButton";
         this.m_columnSelectionButton.NormalStateColor = System.Drawing.SystemColors.ControlDark; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.NormalStateColor
         this.m_columnSelectionButton.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.None;
         this.m_columnSelectionButton.State = EvteTo.CustomControls.ButtonState.Up;
         this.m_columnSelectionButton.Style = EvteTo.CustomControls.ButtonStyle.Shadow;
         this.m_columnSelectionButton.StyleEx = 0L;
         this.m_columnSelectionButton.TabStyleButton = false;
         this.m_columnSelectionButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextDisableStateColor
         this.m_columnSelectionButton.TextDownStateColor = System.Drawing.SystemColors.ControlText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextDownStateColor
         this.m_columnSelectionButton.TextOnRight = false;
         this.m_columnSelectionButton.TextOverStateColor = System.Drawing.SystemColors.ControlText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextOverStateColor
         this.m_columnSelectionButton.Tooltip = "Filter on";
         this.m_columnSelectionButton.TransparentColor = System.Drawing.Color.Empty; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TransparentColor
         this.m_columnSelectionButton.UseAlphaOnMouseOver = false;
         
         resources.ApplyResources (this.m_filterTextBox, "m_filterTextBox" );

         this.m_filterTextBox.Name = "m_filterTextBox";

         this.m_filterTextBox.TextChanged += new EventHandler(OnFilterTextChanged);
         this.m_filterTextBox.KeyUp += new KeyEventHandler(OnFilterTextBoxKeyUp);
         this.m_filterTextBox.EnabledChanged += new EventHandler(OnFilterTextBoxEnabledChanged);

         this.m_clearButton.AcceptButton = true;
         resources.ApplyResources (this.m_clearButton, "m_clearButton" );

         this.m_clearButton.AntiAliasedText = false;
         this.m_clearButton.AutoArrange = false;
         this.m_clearButton.BackgroundImageEx = ((System.Drawing.Bitmap)(null));
         this.m_clearButton.BorderColor = System.Drawing.SystemColors.ControlDark; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.BorderColor
         this.m_clearButton.ButtonTextOptions = ((EvteTo.CustomControls.ButtonTextOptions) (EvteTo.CustomControls.ButtonTextOptions.Left | EvteTo.CustomControls.ButtonTextOptions.ResizeButton));
         this.m_clearButton.DownArrowImage = ((System.Drawing.Bitmap)(null));
         this.m_clearButton.DownStateColor = System.Drawing.SystemColors.Control; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.DownStateColor
         this.m_clearButton.DropDownHitTestAll = false;
         this.m_clearButton.DXRgn = 0;
         this.m_clearButton.GapBorder = 4;
         this.m_clearButton.GapEx = 0;
         this.m_clearButton.GapParent = 0;
         this.m_clearButton.GroupID = 0;
         this.m_clearButton.HasBorder = true;
         this.m_clearButton.HasRaisedBorder = false;
         this.m_clearButton.HasSeparator = false;
         this.m_clearButton.HasText = true;
         this.m_clearButton.ID = "Clear";
         this.m_clearButton.ImageCount = 0;
         this.m_clearButton.ImageResid = ((string)(null));
         this.m_clearButton.Name = "m_clearButton";
         this.m_clearButton.NormalStateColor = System.Drawing.SystemColors.ControlDark; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.NormalStateColor
         this.m_clearButton.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.None;
         this.m_clearButton.State = EvteTo.CustomControls.ButtonState.Up;
         this.m_clearButton.Style = EvteTo.CustomControls.ButtonStyle.Sunken;
         this.m_clearButton.StyleEx = 0L;
         this.m_clearButton.TabStyleButton = false;
         this.m_clearButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextDisableStateColor
         this.m_clearButton.TextDownStateColor = System.Drawing.SystemColors.ControlText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextDownStateColor
         this.m_clearButton.TextOnRight = false;
         this.m_clearButton.TextOverStateColor = System.Drawing.SystemColors.ControlText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextOverStateColor
         this.m_clearButton.Tooltip = "Clear filtering";
         this.m_clearButton.TransparentColor = System.Drawing.Color.Empty; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TransparentColor
         this.m_clearButton.UseAlphaOnMouseOver = false;
         
         this.Buttons.Add( this.m_columnSelectionButton );
         this.Buttons.Add( this.m_clearButton );
         this.Controls.Add ( this.m_filterLabel );
         this.Controls.Add ( this.m_filterTextBox );
         this.Controls.Add ( this.m_columnSelectionButton );
         this.Controls.Add ( this.m_clearButton );
         this.Name = "FilterControl";
         resources.ApplyResources (this, "$this" );
         this.ResumeLayout(false);
         PerformLayout();
      }
      #endregion
      public TextBox FilterTextBox
      {
         get
         {
            return m_filterTextBox;
         }
      }


      /// <summary>
      /// Attaches OnTimer to Tick, so it should run once only; the constructor already calls it,
      /// and each further call adds another handler, making every tick filter again.
      /// </summary>
      public void InitializeTimer()
      {
         m_timer.Interval = INTERVAL;      
         m_timer.Tick += new EventHandler( OnTimer );
      }   
     
      public void ResetTimer()
      {
         // Stopping before starting restarts the countdown, so keystrokes less than a second apart
         // keep postponing the filter until typing pauses.
         if ( m_timer.Enabled )
         {
            StopTimer();
         }   
         StartTimer();
      }
          
      private void StartTimer()
      {
         m_timer.Start();
      }
      
      private void StopTimer()
      {
         m_timer.Stop();           
      }
            
      /// <summary>
      /// Raised by the Hide menu item; the owner decides what hiding means.
      /// </summary>
      public event FilterControlHide HideControl;
      /// <summary>
      /// Raised after the user picks a different hierarchy entry, passing the list data's status
      /// info for the new entry.
      /// </summary>
      public event ListHierarchyChanged HierarchyChanged;
      
      public EvteTo.CustomControls.ButtonEx ShowEntriesButton
      {
         get
         {
            return m_showEntriesBtn;
         }
      }
      
      /// <summary>
      /// Only creates the entries button when list data is set and supports hierarchy filtering,
      /// otherwise ShowEntriesButton stays null. The button is sized to the current hierarchy text,
      /// placed at x = 4 and centred vertically, and the left dock padding reserves its width plus
      /// 10, e.g. width 60 gives padding 70.
      /// </summary>
      public void DoCreateShowEntriesBtn()
      {
         if ( m_listData != null
            && m_listData.  CanFilterHierarchy)
         {
            CreateShowEntriesBtn();
            m_showEntriesBtn.Text = m_listData.GetCurrListHierarchyInfo();
            m_showEntriesBtn.SetTextOptions();            
            m_showEntriesBtn.Location = new Point(4, (Height - m_showEntriesBtn.Height)/2);
            DockPadding.Left = m_showEntriesBtn.Width + 10;
         }   
      }
           
      protected void CreateShowEntriesBtn()
      {
         // 
         // m_showEntriesBtn
         // 
         this.m_showEntriesBtn = new EvteTo.CustomControls.ButtonEx();
         this.m_showEntriesBtn.AntiAliasedText = false;
         this.m_showEntriesBtn.AutoArrange = true;
         this.m_showEntriesBtn.BorderColor = System.Drawing.SystemColors.ControlDark; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.BorderColor
         this.m_showEntriesBtn.ButtonTextOptions = ((EvteTo.CustomControls.ButtonTextOptions) (EvteTo.CustomControls.ButtonTextOptions.Left | EvteTo.CustomControls.ButtonTextOptions.ResizeButton));
         this.m_showEntriesBtn.DownArrowImage = Resource.GetImage("downarrow").Clone() as System.Drawing.Bitmap;
         this.m_showEntriesBtn.DownStateColor = System.Drawing.SystemColors.Control; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.DownStateColor
         this.m_showEntriesBtn.DropDownHitTestAll = true;
         this.m_showEntriesBtn.DXRgn = 0;
         this.m_showEntriesBtn.GapBorder = 0;
         this.m_showEntriesBtn.GapEx = 0;
         this.m_showEntriesBtn.GapParent = 0;
         this.m_showEntriesBtn.GroupID = 0;
         this.m_showEntriesBtn.HasBorder = true;
         this.m_showEntriesBtn.HasSeparator = false;
         this.m_showEntriesBtn.HasText = true;
         this.m_showEntriesBtn.ID = "ShowEntries";
         this.m_showEntriesBtn.ImageCount = 4;
         this.m_showEntriesBtn.Location = new System.Drawing.Point(4, 2);
         this.m_showEntriesBtn.Name = "m_showEntriesBtn";
         this.m_showEntriesBtn.NormalStateColor = System.Drawing.SystemColors.ControlDark; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.NormalStateColor
         this.m_showEntriesBtn.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.None;
         this.m_showEntriesBtn.Size = new System.Drawing.Size(35, 24);
         this.m_showEntriesBtn.State = EvteTo.CustomControls.ButtonState.Up;
         this.m_showEntriesBtn.Style = EvteTo.CustomControls.ButtonStyle.Shadow;
         this.m_showEntriesBtn.StyleEx = 0L;
         this.m_showEntriesBtn.TabIndex = 0;
         this.m_showEntriesBtn.TabStyleButton = false;
         this.m_showEntriesBtn.Text = "";
         this.m_showEntriesBtn.TextDisableStateColor = System.Drawing.SystemColors.GrayText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextDisableStateColor
         this.m_showEntriesBtn.TextDownStateColor = System.Drawing.SystemColors.ControlText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextDownStateColor
         this.m_showEntriesBtn.TextOverStateColor = System.Drawing.SystemColors.ControlText; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TextOverStateColor
         this.m_showEntriesBtn.Tooltip = VpxClientCommonStrings.VpxClientCommon_FilterControl_Show;
         this.m_showEntriesBtn.TransparentColor = System.Drawing.Color.Empty; // Missing TypeConverter for EvteTo.CustomControls.ButtonEx.TransparentColor
         this.m_showEntriesBtn.UseAlphaOnMouseOver = false;
          
         // Adding it to Buttons as well as Controls routes its drop-down to OnDropDownButton,
         // where the ID "ShowEntries" selects the entries menu.
         this.Controls.Add ( this.m_showEntriesBtn );
         this.Buttons.Add( this.m_showEntriesBtn );      
         
      }
                     
      public ListViewData ListData
      { 
         get
         {
            return m_listData;
         }
         set
         {  
            // A null value is ignored and the current list is kept; a non-null one gets the three
            // callbacks this control needs for per-item filtering, clearing and loading state.
            if ( value != null )
            {  
               m_listData = value;
               m_listData.FilterItem += new ListViewExFilterItem(OnFilterItem);
               m_listData.ClearFilter += new ListViewExClearFilter(OnClearFilter);
               m_listData.LoadingChanged += new ListViewLoadingChanged(OnLoadingChanged);
            }   
         }
      }
      
      public ColumnHeaderCollection FilterColumns
      {
         get
         {
            return m_filterColumns;
         }
      }
      
      public string FilterText
      {
         get
         {
            return m_filterText;
         }
      }
      
      public bool CanHide
      {
         get
         {
            return m_canHide;
         } 
         set
         {
            m_canHide = value;
         }  
      }
      
      /// <summary>
      /// Replaces the selection with only the columns marked CanShowHide, in their given order, and
      /// then rebuilds the label.
      /// </summary>
      public void SetFilterLabelText( ColumnHeaderCollection filterColumns )
      {
         m_filterColumns.Clear();
         for ( int i = 0; i < filterColumns.Count; ++i )
         {
            if ( filterColumns[i].CanShowHide )
            {
               m_filterColumns.Add( filterColumns[i] );
            }   
         }   
         SetFilterLabelText();
      }    
      
      /// <summary>
      /// With one column the label uses the Contains format. For columns A, B, C the loop builds A
      /// plus the comma string, then appends B without a comma because that index is Count - 2,
      /// then wraps that prefix and C in the OrContains format. With two columns no comma is added,
      /// and with none the label is empty.
      /// </summary>
      private void SetFilterLabelText()
      {
         if ( m_filterColumns.Count == 1 )
         {
            m_filterLabel.Text = String.Format(VpxClientCommonStrings.VpxClientCommon_FilterControl_Contains, m_filterColumns[0].Text );
         }
         else
         {
            m_filterLabel.Text = "";
            for ( int i = 0; i < m_filterColumns.Count; ++i )
            {
                if ( i == m_filterColumns.Count - 1)
                {
                   m_filterLabel.Text = String.Format(VpxClientCommonStrings.VpxClientCommon_FilterControl_OrContains, m_filterLabel.Text, m_filterColumns[i].Text );
                }   
                else
                {
                   m_filterLabel.Text = m_filterLabel.Text + m_filterColumns[i].Text;
                   if (i != m_filterColumns.Count - 2)
                   {
                      m_filterLabel.Text = m_filterLabel.Text + VpxClientCommonStrings.VpxClientCommon_FilterControl_Comma;
                   }
                }   
            }   
         }   
      }
      
      private void DoFilter()
      {
         // An empty applied text means nothing to filter, so the list is left as it is.
         if ( m_filterText != "" )
         {
            m_listData.DoFilter( m_filterColumns, m_filterText );
            // While the list is still loading, Clear stays as it is; OnFilterTextBoxEnabledChanged
            // enables it once loading ends and the box holds text.
            if (!m_listData.Loading )
            {
               m_clearButton.State = EvteTo.CustomControls.ButtonState.Up;   
            }   
         }   
      }
      
      // click on Clear button
      private void DoFilterClearButton() 
      {
         // Stopping first keeps a pending tick from reapplying the old text. Setting Text to empty
         // raises TextChanged, which restarts the timer; if the box held text, the next tick finds
         // it empty and returns here, where the timer stops and, with no applied filter left, no
         // second reset happens.
         StopTimer();
         m_clearButton.State = EvteTo.CustomControls.ButtonState.Disabled;
         m_filterTextBox.Text = "";
         // Compared before m_filterText is cleared below, so the items are reset only when a
         // filter had actually been applied.
         if ( m_filterText != "" )
         {
            m_listData.ResetItems();
         }      
         m_filterText = "";
      }
       
      
      // call when FilterControl is activated
      private void DoFilterA()
      {
         // Stopping makes the timer one-shot: each run applies the text once, and only further
         // typing restarts the countdown.
         StopTimer();
         if ( m_filterTextBox.Text.Length > 0 )
         {
            m_filterText = m_filterTextBox.Text;
            DoFilter();
         }
         else
         {
            DoFilterClearButton();
         }      
      }
      
      public void OnTimer(Object sender, EventArgs e)
      {                  
         DoFilterA();
      }
      
      private void OnFilterTextBoxKeyUp(object sender, KeyEventArgs e)
      {
         // Return applies the filter at once, without waiting for the timer.
         if ( e.KeyData == Keys.Return )
         {
            DoFilterA();
         }
      }
                        
      private void OnFilterTextChanged(object sender, EventArgs e)
      {
         ResetTimer(); 
      }
      
      /// <summary>
      /// Per-item predicate called by the list data; with no applied filter every item passes.
      /// </summary>
      private bool OnFilterItem( ListViewItem item )
      {
         if ( m_filterText != "")
         {
            return m_listData.DoFilter( item, m_filterColumns, m_filterText );
         }
         return true;
      }
      
      /// <summary>
      /// A clear request from the list data takes the same path as clicking Clear.
      /// </summary>
      private void OnClearFilter()
      {
         DoFilterClearButton();
      }
      
      private void OnLoadingChanged( bool loading )
      {
         // Disabling the box while loading raises EnabledChanged, whose handler updates the box
         // colour and the Clear button.
         m_filterTextBox.Enabled= !loading;
      }
        
      public override void DoContextMenu( Point p )
      {
         // Uses the current cursor position converted to client coordinates, so the menu opens
         // only when the cursor is over this control.
         Point client = Cursor.Position;
         client = new Point( Cursor.Position.X, Cursor.Position.Y );
         client =  this.PointToClient(client);
         if ( ClientRectangle.Contains( client ) )
         {
            ShowFilterContextMenu();
         }    
      }
                                      
      /// <summary>
      /// Builds a Filter on submenu of the CanShowHide columns whose ids are their column indexes,
      /// a hierarchy submenu whose ids start at ColumnsEx.Count, and optionally Hide. With 5
      /// columns and 3 entries, column items get ids from 0 to 4 and entries get 5, 6 and 7, which
      /// lets FilterMenuOnClick tell them apart.
      /// </summary>
      public void  ShowFilterContextMenu()
      {
         if ( m_listData.ColumnsEx != null )
         {
            System.Windows.Forms.ContextMenuStrip contextMenu = new EvteTo.CustomControls.ContextMenuStripEx();
            // show filter columns
            contextMenu.ShowCheckMargin = true;
            contextMenu.ShowImageMargin = false;
            ToolStripMenuItemEx mi = new ToolStripMenuItemEx();
            mi.Text = VpxClientCommonStrings.VpxClientCommon_FilterControl_FilterOn;
            contextMenu.Items.Add( mi );
            EventHandler handler = new EventHandler ( FilterMenuOnClick );
            for ( int i = 0; i < m_listData.ColumnsEx.Count; ++i )
            {
               if ( m_listData.ColumnsEx[i].CanShowHide)
               {
                  String s = m_listData.ColumnsEx[i].Text;
                  ToolStripMenuItemEx temp = new ToolStripMenuItemEx(s,
                                                                     null,
                                                                     handler,
                                                                     i);
                  // Compares column objects by reference to check the columns already in the
                  // filter.
                  foreach ( ColumnHeaderEx j in m_filterColumns )
                  {
                     if ( j == m_listData.ColumnsEx[i] )
                     {
                        temp.Checked = true;
                     }    
                  }    
                  mi.DropDownItems.Add( temp );
               }   
            }   
            // show list hierarchy entries
            if ( m_listData.CanFilterHierarchy )
            {
               mi = new ToolStripMenuItemEx();
               mi.Text = VpxClientCommonStrings.VpxClientCommon_FilterControl_Entries;
               contextMenu.Items.Add( mi );
               // Entry ids continue after the column indexes so that FilterMenuOnClick sends them
               // to FilterShowMenuOnClick.
               int id = m_listData.ColumnsEx.Count;
               ListHierarchy listHierarchy = m_listData.GetCurrListHierarchy();
               ArrayList arrayList = m_listData.GetListHierarchyInfo();
               for ( int i = 0;  i < arrayList.Count; ++i )
               {
                  ListHierarchyInfo info = (ListHierarchyInfo)arrayList[i];
                  ToolStripMenuItemEx temp = new ToolStripMenuItemEx( info.Text,
                                                                   null,
                                                                   handler,
                                                                   id);  
                  ++id;
                  temp.Tag = info;
                  if ( info.ListHierarchy == listHierarchy )
                  {
                     temp.Checked = true;
                  }
                  mi.DropDownItems.Add( temp );
               }
            }
            // show filter Hide              
            if (m_canHide)
            {
               contextMenu.Items.Add( new ToolStripSeparator() );
               // Hide has its own handler, so its id never passes through FilterMenuOnClick's id
               // check.
               mi = new ToolStripMenuItemEx( VpxClientCommonStrings.VpxClientCommon_FilterControl_Hide,
                                       null,
                                       new EventHandler( HideMenuOnClick ),
                                       3);  
               contextMenu.Items.Add( mi );
            }                        
            contextMenu.Show( this, PointToClient( Cursor.Position ) );
         }   
      }
      
      /// <summary>
      /// Toggles a column in the filter selection; mi.Id is the column index. A checked column is
      /// removed only while more than one is selected, so the last one stays checked. The filter is
      /// not rerun here; the new selection is used the next time the filter or the per-item
      /// callback runs.
      /// </summary>
      public void FilterColumnMenuOnClick( ToolStripMenuItemEx mi)
      {
         int i = mi.Id;

         if ( mi.Checked )
         {
            if ( m_filterColumns.Count > 1)
            {
               int j = 0;
               // foreach gives no index, so j counts positions for RemoveAt, and the loop stops
               // right after the removal rather than enumerating the changed collection.
               foreach ( ColumnHeaderEx columnHeaderEx in m_filterColumns )
               {
                  if ( columnHeaderEx == m_listData.ColumnsEx[i] )
                  {
                     m_filterColumns.RemoveAt( j );
                     SetFilterLabelText();
                     mi.Checked = false;
                     break;
                  }
                  ++j;
               }      
            }                           
         }
         else
         {
            m_filterColumns.Add( m_listData.ColumnsEx[i] );
            SetFilterLabelText();
            mi.Checked = true;
         }      
      }    
      
      public void FilterShowMenuOnClick( ToolStripMenuItemEx mi )
      {
         // Choosing the entry already shown does nothing.
         if ( mi.Checked )
         {  // nothing to do
         }
         else
         {
            // Repaints the parent before the hierarchy switch, which may take time.
            Parent.Invalidate();
            Parent.Update();
            // The entry's ListHierarchyInfo was stored in Tag when the menu was built.
            ListHierarchyInfo info = (ListHierarchyInfo)mi.Tag;
            m_listData.SetCurrListHierarchy( info.ListHierarchy );
            m_showEntriesBtn.Text = m_listData.GetCurrListHierarchyInfo();
            m_showEntriesBtn.SetTextOptions(); 
            // The button text changed width, so the left padding is recomputed as in
            // DoCreateShowEntriesBtn.
            DockPadding.Left = m_showEntriesBtn.Width + 10;
            if (HierarchyChanged!=null){
               HierarchyChanged(this, m_listData.GetListHierarchyStatusInfo());
            }
            mi.Checked = true;
         }
      }    
     
      public void HideMenuOnClick(Object sender, EventArgs e)
      {
         if ( HideControl != null )
         {
            HideControl();
         }   
      }
      
      public void FilterMenuOnClick(Object sender, EventArgs e)
      {
         ToolStripMenuItemEx mi;
         mi = (ToolStripMenuItemEx) sender;
         // Ids below the column count are columns; ids at or above it are hierarchy entries.
         if ( mi.Id >= m_listData.ColumnsEx.Count )
         {
            FilterShowMenuOnClick( mi );
         }
         else
         {  
            FilterColumnMenuOnClick( mi );
         }      
      }
      
      /// <summary>
      /// Base handling runs first; only the Clear button gets extra work here.
      /// </summary>
      public override void OnButtonClicked( EvteTo.CustomControls.ButtonEx button)
      {
         base.OnButtonClicked(button);
         if (button.ID == "Clear" )
         {
            DoFilterClearButton();
         }  
      }
               
      public override void OnDropDownButton( EvteTo.CustomControls.ButtonEx button)
      {
         base.OnDropDownButton(button);
         // Offers the same column items as the context menu, but flat rather than in a submenu,
         // and opens them just below the button, at its X and its Y plus its height.
         if (button.ID == "ColumnSelection" )
         {
            if ( m_listData.ColumnsEx != null )
            {
               System.Windows.Forms.ContextMenuStrip contextMenu = new EvteTo.CustomControls.ContextMenuStripEx();
               // show filter columns
               contextMenu.ShowCheckMargin = true;
               contextMenu.ShowImageMargin = false;
               EventHandler handler = new EventHandler ( FilterMenuOnClick );
               for ( int i = 0; i < m_listData.ColumnsEx.Count; ++i )
               {
                  if ( m_listData.ColumnsEx[i].CanShowHide)
                  {
                     String s = m_listData.ColumnsEx[i].Text;
                     ToolStripMenuItemEx temp = new ToolStripMenuItemEx(s,
                                                                        null,
                                                                        handler,
                                                                        i);
                     foreach ( ColumnHeaderEx j in m_filterColumns )
                     {
                        if ( j == m_listData.ColumnsEx[i] )
                        {
                           temp.Checked = true;
                        }    
                     }    
                     contextMenu.Items.Add( temp );
                  }   
               }   

               Point p = new Point( button.Location.X, button.Location.Y + button.Size.Height);
               contextMenu.Show( this, p );
            }
         }
         else if ( button.ID == "ShowEntries" )
         {
            DoShowEntries( button );
         }         
      } 
      
      /// <summary>
      /// Lists only the hierarchy entries, with ids starting at the column count so that
      /// FilterMenuOnClick treats them as entries, and opens below the clicked button.
      /// </summary>
      private void DoShowEntries( EvteTo.CustomControls.ButtonEx btn )
      {
         System.Windows.Forms.ContextMenuStrip contextMenu = new EvteTo.CustomControls.ContextMenuStripEx();
         // show filter columns
         contextMenu.ShowCheckMargin = true;
         contextMenu.ShowImageMargin = false;
         EventHandler handler = new EventHandler ( FilterMenuOnClick );
         int id = m_listData.ColumnsEx.Count;
         ListHierarchy listHierarchy = m_listData.GetCurrListHierarchy();
         ArrayList arrayList = m_listData.GetListHierarchyInfo();
         for ( int i = 0;  i < arrayList.Count; ++i )
         {
            ListHierarchyInfo info = (ListHierarchyInfo)arrayList[i];
            ToolStripMenuItemEx temp = new ToolStripMenuItemEx( info.Text,
                                                                null,
                                                                handler,
                                                                id);  
            ++id;
            temp.Tag = info;
            if ( info.ListHierarchy == listHierarchy )
            {
               temp.Checked = true;
            }
            contextMenu.Items.Add( temp );
         }
         Point p = new Point( btn.Location.X, btn.Location.Y + btn.Size.Height);
         contextMenu.Show( this, p );
      }

      private void OnFilterTextBoxEnabledChanged(object sender, EventArgs e)
      {
         // When re-enabled, the box gets the normal window background, and Clear is enabled only
         // if the box holds text.
         if (m_filterTextBox.Enabled  == true)
         {
            m_filterTextBox.BackColor = SystemColors.Window;
            if (m_filterTextBox.Text.Length == 0) 
            {
               m_clearButton.State = EvteTo.CustomControls.ButtonState.Disabled;   
            }  
            else
            {
               m_clearButton.State = EvteTo.CustomControls.ButtonState.Up;
            }

         }
         else 
         {
            // When disabled, the box takes the parent's background colour and Clear is disabled;
            // without a parent neither changes.
            if (this.Parent != null) 
            {
               m_filterTextBox.BackColor = this.Parent.BackColor;
               m_clearButton.State = EvteTo.CustomControls.ButtonState.Disabled;   
            }  

         }
      }
    }
}
