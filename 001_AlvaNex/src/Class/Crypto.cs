/*
 * Encrypts strings with Windows DPAPI in current-user scope, so only the same Windows account can
 * decrypt them. A fixed extra entropy value must match on both sides.
 */
using System.Security.Cryptography;
using System.Text;

namespace AlvaNex.Class
{
    internal static class Crypto
    {
        private static readonly byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        public static byte[] Protect(string data)
        {
            // Strings are encoded as UTF-16 before protection, and Unprotect decodes them the same
            // way.
            var bytes = Encoding.Unicode.GetBytes(data);
            return ProtectedData.Protect(bytes, entropy, DataProtectionScope.CurrentUser);
        }

        public static string Unprotect(byte[] data)
        {
            byte[] bytes = ProtectedData.Unprotect(data, entropy, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(bytes);
        }

        public static string Base64Protect(string data)
        {
            if (data == null)
                return null;
            return System.Convert.ToBase64String(Protect(data));
        }

        /// <summary>
        /// Returns null for null input and for any failure, such as invalid Base64 or data that
        /// does not decrypt.
        /// </summary>
        public static string Base64Unprotect(string data)
        {
            if (data == null)
                return null;
            try
            {
                return Unprotect(System.Convert.FromBase64String(data));

            }
            catch
            {
                return null;
            }

        }
    }
}
