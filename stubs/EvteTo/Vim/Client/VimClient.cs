// Stand-in for the client's connection library (EvteTo.Vim.Client): the description of this
// client that a new server connection is made with.

namespace EvteTo.Vim.Client
{
   public static class VimClient
   {
      /// <summary>A new client description for ServiceManager.NewVcService.</summary>
      public static VmomiSupport.ClientSpec CreateClientSpec()
      {
         return new VmomiSupport.ClientSpec();
      }
   }
}
