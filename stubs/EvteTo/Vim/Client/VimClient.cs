// Stand-in for the client's connection library (EvteTo.Vim.Client): the description of this
// client that a new server connection is made with.
using System;
using System.Reflection;

namespace EvteTo.Vim.Client
{
   public static class VimClient
   {
      /// <summary>A new client description for ServiceManager.NewVcService, named after the running program.</summary>
      public static VmomiSupport.ClientSpec CreateClientSpec()
      {
         Assembly program = Assembly.GetEntryAssembly();
         VmomiSupport.ClientSpec spec = new VmomiSupport.ClientSpec();
         spec.ClientName = program != null ? program.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
         return spec;
      }
   }
}
