// Stand-in for the maker's WinForms control library, utility part (EvteTo.CustomControls.Util):
// IPv6 address checks used when displaying host addresses.
using System.Net;
using System.Net.Sockets;

namespace EvteTo.CustomControls.Util
{
   public static class NetworkAddress
   {
      /// <summary>
      /// True for a textual IPv6 address. A zone suffix ("%eth0", "%3") is accepted only when
      /// allowScope is true.
      /// </summary>
      public static bool ValidateIPv6Address(string address, bool allowScope)
      {
         if (string.IsNullOrEmpty(address) || address.IndexOf(':') < 0)
         {
            return false;
         }
         if (!allowScope && address.IndexOf('%') >= 0)
         {
            return false;
         }
         IPAddress parsed;
         return IPAddress.TryParse(address, out parsed) && parsed.AddressFamily == AddressFamily.InterNetworkV6;
      }

      /// <summary>The shortest form of an IPv6 address ("fe80:0:0:0:0:0:0:1" gives "fe80::1").</summary>
      public static string CompressIPv6Address(string address)
      {
         return IPAddress.Parse(address).ToString();
      }
   }
}
