/*
 * Reads an activation key from the registry. The ActivationToken binary value under the app's
 * SOFTWARE key is checked first in the current user's hive, then in the machine hive. It is
 * decrypted with DPAPI in the matching scope, and the text before the first '|' is returned, so
 * "KEY|data" gives "KEY".
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;

using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Store
{
    internal class CAMDMLicenseManager
    {
        public static string? GetActivationKey()
        {
            // Try CurrentUser first, then LocalMachine
            var sources = new[]
            {
                (Registry.CurrentUser,  DataProtectionScope.CurrentUser),
                (Registry.LocalMachine, DataProtectionScope.LocalMachine)
            };

            foreach (var (hive, scope) in sources)
            {
                // Any error in one hive, such as a blob that will not decrypt, moves on to the
                // next hive. The method returns null when neither hive yields a token.
                try
                {
                    using var key = hive.OpenSubKey(@"SOFTWARE\Calvirix\StopMotionStudio");
                    // A value of any type other than byte[] is ignored.
                    if (key?.GetValue("ActivationToken") is byte[] protectedBlob)
                    {
                        byte[] plain = ProtectedData.Unprotect(protectedBlob, null, scope);
                        return Encoding.UTF8.GetString(plain).Split('|')[0];
                    }
                }
                catch { }
            }
            return null;
        }
    }
}
