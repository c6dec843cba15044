// Stand-in for the server's service directory (Vmomi.ServiceDirectory): the other services the
// management server knows of, as listed in the stand-in server's inventory.
using VirtualInfrastructure;

namespace Vmomi.ServiceDirectory
{
   public enum ServiceProtocol { vpx, vimApi, http }

   public class ServiceEndpoint : DataObject
   {
      public string Key { get; set; }
      public string Protocol { get; set; }
      public string Url { get; set; }
   }

   public class ServiceEndpointArray : ArrayObject<ServiceEndpoint>
   {
      public ServiceEndpointArray() { }
   }

   public class ServiceDirectory : ManagedObject
   {
      public ServiceEndpointArray QueryServiceEndpointList()
      {
         return Get<ServiceEndpointArray>("serviceEndpointList");
      }
   }
}
