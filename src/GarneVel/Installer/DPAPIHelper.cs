/*
 * Encrypts strings with Windows DPAPI in the current user's scope, UTF-8 encoded and with no extra
 * entropy. Decrypt returns the ERROR string instead of throwing when unprotecting fails.
 */
using System.Security.Cryptography;
using System.Text;

namespace GarneVel.Installer
{
    public class DPAPIHelper
    {
        public static readonly string ERROR = "error";

        public static byte[] Encrypt(string str)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(str), null, DataProtectionScope.CurrentUser);
        }
        public static string Decrypt(byte[] data)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
            }
            catch
            {
                return ERROR;
            }
        }
    }
}
