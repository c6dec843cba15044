namespace VpxClientCommon.Util
{
   using System;

   using VirtualInfrastructure;
   using VmomiSupport;

   using Vmomi.ServiceDirectory;

   /// <summary>
   /// Utility function to help code that needs to work on independent mode
   /// vs mgmt server mode.
   /// </summary>
   public class ILHelper
   {
      /// <summary>
      /// Given a service return the number of linked management servers that
      /// are in its library.
      /// </summary>
      public static Int32 GetLibraryCount(Service service)
      {
         // The service is cast to VcService; any other service type has no linked
         // management servers in its library.
         VcService vcService = service as VcService;
         if (vcService == null)
            return 0;

         ServiceEndpointArray endPoints = vcService.InternalContent.ServiceDirectory.QueryServiceEndpointList();
         int retVal = 0;
         foreach (ServiceEndpoint endPoint in endPoints)
         {
            // Only endpoints whose protocol matches vpx are counted, ignoring case.
            if (String.Compare(endPoint.Protocol, ServiceProtocol.vpx.ToString(), true) == 0)
               retVal++;
         }

         return retVal;
      }
   }
}
