// Stand-in for the vendor's client library: the current user, security configs and password encryption.
using System.IO;
using System.Security.Cryptography;
using Codice.Client.Common;

namespace Codice.Client.Common
{
    /// <summary>
    /// The current user is the OS user (user/password working mode, no single sign-on). Names and
    /// SEIDs map one to one: a SEID's data is the user or group name.
    /// </summary>
    public class UserInfo
    {
        public static UserInfo Get()
        {
            return mInstance;
        }

        /// <summary>The user of the client configuration; the system user when it names none.</summary>
        public string GetCurrentUserName()
        {
            string user = GetUserFromSecurityConfig(ClientConfig.Get().GetClientConfigData().SecurityConfig);
            return string.IsNullOrEmpty(user) ? Environment.UserName : user;
        }

        public SEID GetCurrentSEID()
        {
            return new SEID(GetCurrentUserName(), false, null);
        }

        public string GetNameFromSeidOnDefaultServer(SEID seid)
        {
            return seid == null ? string.Empty : seid.Data;
        }

        public string GetNameFromSeidOnServer(string server, SEID seid)
        {
            return GetNameFromSeidOnDefaultServer(seid);
        }

        public bool TryGetNameFromSeidOnServer(string server, SEID seid, out string name)
        {
            name = seid == null ? null : seid.Data;
            return !string.IsNullOrEmpty(name);
        }

        /// <summary>The SEID of a user or group the server knows; null for an unknown name.</summary>
        public SEID GetSeidFromNameOnDefaultServer(string name, bool isGroup)
        {
            return GetSeidFromNameOnServer(ClientConfig.Get().GetWorkspaceServer(), name, isGroup);
        }

        public SEID GetSeidFromNameOnServer(string server, string name, bool isGroup)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetSEIDFromName(name, isGroup);
        }

        /// <summary>"user:&lt;encrypted password&gt;" ("" for modes without credentials).</summary>
        public static string GetSecurityConfigStr(SEIDWorkingMode workingMode, string user, string password)
        {
            if (string.IsNullOrEmpty(user))
                return string.Empty;
            if (password == null)
                return user;
            return user + SEPARATOR + Codice.Utils.CryptoServices.GetEncryptedPassword(password);
        }

        /// <summary>"user:token:&lt;encrypted token&gt;".</summary>
        public static string GetSecurityConfigStrUsingToken(SEIDWorkingMode workingMode, string user, string token)
        {
            return (user ?? string.Empty) + SEPARATOR + TOKEN_MARK + SEPARATOR +
                Codice.Utils.CryptoServices.GetEncryptedPassword(token ?? string.Empty);
        }

        public static string GetUserFromSecurityConfig(string securityConfig)
        {
            if (string.IsNullOrEmpty(securityConfig))
                return null;
            int sep = securityConfig.IndexOf(SEPARATOR);
            return sep < 0 ? securityConfig : securityConfig.Substring(0, sep);
        }

        /// <summary>The decrypted password (or token) of a security config, or null.</summary>
        public static string GetPasswordFromSecurityConfig(string securityConfig)
        {
            if (string.IsNullOrEmpty(securityConfig))
                return null;
            string[] parts = securityConfig.Split(SEPARATOR);
            string encrypted = parts.Length == 3 && parts[1] == TOKEN_MARK ? parts[2]
                : parts.Length >= 2 ? parts[1] : null;
            return encrypted == null ? null : Codice.Utils.CryptoServices.GetDecryptedPassword(encrypted);
        }

        const char SEPARATOR = ':';
        const string TOKEN_MARK = "token";
        static readonly UserInfo mInstance = new UserInfo();
    }

    public static class CmEnvironment
    {
        public static string UserName { get { return Environment.UserName; } }
    }
}

namespace Codice.Utils
{
    /// <summary>
    /// Reversible encryption of stored passwords: AES-256-CBC with a key derived from a constant
    /// passphrase and salt, a random IV per value, printed as base64 of IV + cipher text.
    /// </summary>
    public static class CryptoServices
    {
        public static string GetEncryptedPassword(string password)
        {
            if (password == null)
                return null;

            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(password);
                byte[] cipher = aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>The clear text of an encrypted password; throws FormatException on text that is not one.</summary>
        public static string GetDecryptedPassword(string encrypted)
        {
            if (encrypted == null)
                return null;

            byte[] data;
            try
            {
                data = Convert.FromBase64String(encrypted);
            }
            catch (FormatException)
            {
                throw new FormatException("The text is not an encrypted password: " + encrypted);
            }

            if (data.Length < 32 || (data.Length - 16) % 16 != 0)
                throw new FormatException("The text is not an encrypted password: " + encrypted);

            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                byte[] iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, 16);
                byte[] cipher = new byte[data.Length - 16];
                Buffer.BlockCopy(data, 16, cipher, 0, cipher.Length);
                try
                {
                    return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7));
                }
                catch (CryptographicException)
                {
                    throw new FormatException("The text is not an encrypted password: " + encrypted);
                }
            }
        }

        static byte[] GetKey()
        {
            if (mKey == null)
                mKey = Rfc2898DeriveBytes.Pbkdf2(
                    Encoding.UTF8.GetBytes("cm-client-stand-in-passphrase"),
                    Encoding.UTF8.GetBytes("cm.client.salt.v1"),
                    10000, HashAlgorithmName.SHA256, 32);
            return mKey;
        }

        static byte[] mKey;
    }

    public static class ConsoleUtils
    {
        /// <summary>The console width minus margin (80 columns when the output is not a terminal).</summary>
        public static int GetMaxConsoleWidth(int margin)
        {
            int width = 80;
            try
            {
                if (!Console.IsOutputRedirected && Console.WindowWidth > 0)
                    width = Console.WindowWidth;
            }
            catch (IOException) { }
            catch (InvalidOperationException) { }
            return Math.Max(1, width - margin);
        }

        /// <summary>Reads a line without echo when stdin is a terminal, else a plain ReadLine.</summary>
        public static string ReadPassword()
        {
            if (Console.IsInputRedirected)
                return Console.ReadLine();

            StringBuilder sb = new StringBuilder();
            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter)
                    break;
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (sb.Length > 0)
                        sb.Length--;
                    continue;
                }
                if (key.KeyChar != '\0')
                    sb.Append(key.KeyChar);
            }
            Console.WriteLine();
            return sb.ToString();
        }
    }
}
