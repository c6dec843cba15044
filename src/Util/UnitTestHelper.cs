/*
 * Builds a string of the requested length by cycling through three characters; for example, length
 * 5 gives " ab a", and zero gives "".
 */
using System.Text;

namespace VpxClientCommon.Util
{
   public static class UnitTestHelper
   {
      public static string GenerateLenString(int len)
      {
         StringBuilder result = new StringBuilder(len);
         for (int i = 0; i < len; i++)
         {
            char ch = GEN_LEN_CHARS[i % GEN_LEN_CHARS.Length];
            result.Append(ch);
         }
         return result.ToString();
      }

      private static char[] GEN_LEN_CHARS = new char[] { ' ', 'a', 'b' };
   }
}
