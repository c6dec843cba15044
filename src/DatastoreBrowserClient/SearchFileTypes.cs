/*
 * Flags choosing which image file types a search covers; values combine bitwise.
 */
using System;

namespace VpxClientCommon.DatastoreBrowserClient
{
   [Flags]
   public enum SearchFileTypes
   {
      FLOPPY_IMAGE_FILE = 0x01,
      ISO_IMAGE_FILE = 0x02
   }
}
