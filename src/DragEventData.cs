/*
 * Carries an array of dragged objects as the payload of a drag-and-drop operation.
 */
using System;

namespace VpxClientCommon {
   public class DragEventData {
      private Object[] _data;
      public DragEventData( Object[] data ) {
         _data = data;
      }
      public Object[] Data {
         get { return _data; }
         set { _data = value; }
      }
   }
}
