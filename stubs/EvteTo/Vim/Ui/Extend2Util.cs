// Stand-in for the client's extension helpers (EvteTo.Vim.Ui.Framework.Extend2.Util): the plain
// notification delegate.
using System;

namespace EvteTo.Vim.Ui.Framework.Extend2.Util
{
   /// <summary>A notification without arguments.</summary>
   public delegate void SimpleDelegate();
}
