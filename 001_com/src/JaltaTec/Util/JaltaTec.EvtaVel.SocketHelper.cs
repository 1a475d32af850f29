/*
 * Tests a string against a regular expression fetched from ResourceStrings2 and reports whether it
 * matches.
 */
namespace JaltaTec.Util {
    public sealed class SocketHelper
    {
        public static bool IsValidIPAddress(string ipAddr)
        {
            string pattern = ResourceStrings2.Lookup(15023);
            return System.Text.RegularExpressions.Regex.IsMatch(ipAddr, pattern);
        }
    }
}
