// Stand-in for the maker's JD library (not available here): SecureString conversions.
using System.Net;
using System.Security;

namespace JD.Util.Helpers
{
    public static class SecureStringHelper
    {
        public static SecureString ToSecureString(this string texto)
        {
            return new NetworkCredential(string.Empty, texto).SecurePassword;
        }

        public static string ToPlainString(this SecureString texto)
        {
            return new NetworkCredential(string.Empty, texto).Password;
        }
    }
}
