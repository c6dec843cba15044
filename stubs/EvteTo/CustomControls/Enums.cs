// Stand-in for the maker's WinForms control library (EvteTo.CustomControls): the enums its
// controls and their callers share (view ids and kinds, button states and styles, column and
// item styles).
using System;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// Identifies a view (tab) of a ViewEx. Values can be cast to and from int; 0 means none, and
   /// values from VIEW_EXTENSION_0 up are handed to plug-in views. Names are also parsed from
   /// navigation URLs (navHelper.GetViClientViewId).
   /// </summary>
   public enum ViewID
   {
      None = 0,
      GettingStarted = 1,
      Triggered = 2,
      VM = 3,
      VIEW_EXTENSION_0 = 1000
   }

   /// <summary>What a ViewEx is: content pane, tab page, toolbar, or one of the list layouts.</summary>
   public enum ViewType
   {
      None,
      Content,
      Tab,
      Toolbar,
      VM,
      List,
      Tile,
      MultiView
   }

   /// <summary>
   /// Drawing state of a ButtonEx. The disabled states also disable the control, so a disabled
   /// button raises no clicks.
   /// </summary>
   public enum ButtonState
   {
      Normal,
      Up,
      Down,
      Over,
      Disabled,
      NoFocusNormal,
      NoFocusDisabled
   }

   /// <summary>Frame of a ButtonEx. DownArrow buttons show their DownArrowImage on the right.</summary>
   public enum ButtonStyle
   {
      Normal,
      Shadow,
      Sunken,
      DownArrow,
      RoundRect,
      RectShd
   }

   /// <summary>How a ButtonEx lays out its text next to its image (SetTextOptions).</summary>
   [Flags]
   public enum ButtonTextOptions
   {
      None = 0,
      Left = 1,
      ResizeButton = 2,
      ButtonBitmap = 4,
      IfSpace = 8,
      NormalCondensedText = 16,
      ShowTextOnRightSideOfIcon = 32
   }

   /// <summary>Outline of a ButtonEx; Trapezoid gives tab buttons slanted sides of DXRgn pixels.</summary>
   public enum ButtonRgnStyle
   {
      None,
      Rect,
      Trapezoid
   }

   /// <summary>
   /// Content of a list column: drives the cell alignment, the sort comparison and the export
   /// format. Values combine with | (TextLeft | ImagesOffset).
   /// </summary>
   [Flags]
   public enum ColumnStyle
   {
      Generic = 0,
      Text = 1,
      SingleLine = 2,
      TextLeft = 4,
      RightText = 8,
      AlignRight = 16,
      Numeric = 32,
      Storage = 64,
      DateTime = 128,
      Meter = 256,
      StorageMeter = 512,
      ImagesOffset = 1024
   }

   /// <summary>Look of a list header or column header.</summary>
   public enum HeaderDrawStyle
   {
      Default,
      Normal,
      Standard,
      XPSilver
   }

   /// <summary>State of a column header check box.</summary>
   public enum CheckBoxState
   {
      Uninitialized,
      Unchecked,
      Checked,
      Indeterminate
   }

   /// <summary>When link cells are underlined.</summary>
   public enum LinkBehavior
   {
      DefaultControlOptions,
      AlwaysUnderline,
      HoverUnderline
   }

   /// <summary>Inline editor of a column: a text box, a digits-only box, or none (not editable).</summary>
   public enum TextBoxType
   {
      None,
      Normal,
      Numeric,
      NoTextbox
   }

   /// <summary>Style of a list row kept in its ItemInfo: Disabled rows are greyed, Unselectable rows cannot be selected.</summary>
   [Flags]
   public enum ItemStyle
   {
      Normal = 0,
      Disabled = 1,
      Unselectable = 2
   }
}
