// Stand-in for the client's common utility and logging namespaces (EvteTo.Vim.Client.Common.Util,
// EvteTo.Vim.Client.Common.Logging). The library imports them but uses nothing from them; the one
// type in each only makes the namespace exist in the stand-in assembly.
namespace EvteTo.Vim.Client.Common.Util
{
   public static class ClientUtilNamespace
   {
      public const string Name = "EvteTo.Vim.Client.Common.Util";
   }
}

namespace EvteTo.Vim.Client.Common.Logging
{
   public static class ClientLoggingNamespace
   {
      public const string Name = "EvteTo.Vim.Client.Common.Logging";
   }
}
