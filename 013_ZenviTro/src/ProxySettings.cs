/*
 * Loads, saves and migrates proxy settings kept under the "proxy" section of an
 * IConfigurationService, and builds an IWebProxy from them. The constructor reads the stored
 * values at once. SaveProxySettings updates the fields and writes them back, with the password
 * protected by DPAPI at machine scope and Base64-encoded under "proxy.pass". A legacy "proxy.pwd"
 * value, read through the TripleDES path in DecryptOld, is used only when "proxy.pass" is empty,
 * and UpdateProxyPassword moves it into the new form.
 */
namespace ZenviTro
{
    using DataAccess.Services;

    using System;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Gives callers read-only access; ProxySettings adds public setters under the same names.
    /// </summary>
    internal interface IProxySettings
    {
        void GetStoredProxyInfo(IConfigurationService configService, out string msg);
        string proxyAddr { get; }
        bool proxyEnabled { get; }
        string proxyPassword { get; }
        string proxyPort { get; }
        string proxyUser { get; }
        bool SaveProxySettings(IConfigurationService configService, string port, string addr, string user, string password, bool enabled);
    }

    public class ProxySettings : IProxySettings
    {
        public string proxyAddr { get; set; }

        public string proxyPort { get; set; }

        public bool proxyEnabled { get; set; }

        public string proxyUser { get; set; }

        public string proxyPassword { get; set; }

        /// <summary>
        /// Loading here means a new instance already reflects the stored configuration; the message
        /// is discarded.
        /// </summary>
        public ProxySettings(IConfigurationService configService)
        {
            string msg = string.Empty;
            this.GetStoredProxyInfo(configService, out msg);
        }

        /// <summary>
        /// Returns null when the address is empty or the proxy is disabled. The port is added only
        /// if present: "host" with "8080" gives "host:8080", and with an empty port just "host".
        /// Credentials are attached only when both user and password are non-empty.
        /// </summary>
        public IWebProxy GetProxy()
        {
            if (string.IsNullOrEmpty(this.proxyAddr)) return null;
            if (!this.proxyEnabled) return null;

            var proxy = new WebProxy(this.proxyAddr + (string.IsNullOrEmpty(this.proxyPort) ? null : (":" + this.proxyPort)), false);
            proxy.Credentials = (string.IsNullOrEmpty(this.proxyUser) || string.IsNullOrEmpty(this.proxyPassword)) ? null : new NetworkCredential(this.proxyUser, this.proxyPassword);
            return proxy;
        }

        public void GetStoredProxyInfo(IConfigurationService configService, out string msg)
        {
            // msg is set to null on every path through this method.
            msg = null;

            // proxyEnabled and proxyPassword keep these defaults when their keys come back empty.
            // Address, user and port are replaced by whatever the service returns.
            this.proxyEnabled = false;
            this.proxyAddr = string.Empty;
            this.proxyPort = string.Empty;
            this.proxyUser = string.Empty;
            this.proxyPassword = string.Empty;

            var enabled = configService.GetGlobalSetting("proxy.enabled", "proxy");
            if (!string.IsNullOrEmpty(enabled))
            {
                // Only a case-insensitive "true" enables the proxy; SaveProxySettings writes
                // bool.ToString(), which is "True" or "False", and both are matched correctly.
                this.proxyEnabled = enabled.Equals("true", StringComparison.OrdinalIgnoreCase);
            }

            this.proxyAddr = configService.GetGlobalSetting("proxy.address", "proxy");

            var oldV1Password = configService.GetGlobalSetting("proxy.pwd", "proxy");
            var currentPassword = configService.GetGlobalSetting("proxy.pass", "proxy");
            // The current key wins; the legacy key is read only when "proxy.pass" is empty.
            if (!string.IsNullOrEmpty(currentPassword))
            {
                this.proxyPassword = Decrypt(currentPassword);
            }
            else if (!string.IsNullOrEmpty(oldV1Password))
            {
                this.proxyPassword = DecryptOld(oldV1Password, true);
            }

            this.proxyUser = configService.GetGlobalSetting("proxy.user", "proxy");
            this.proxyPort = configService.GetGlobalSetting("proxy.port", "proxy");
        }

        /// <summary>
        /// Assigns the fields, then writes each key, and returns true whenever no call throws. A
        /// null or empty password is stored as "" rather than encrypted.
        /// </summary>
        public bool SaveProxySettings(IConfigurationService configService, string port, string addr, string user, string password, bool enabled)
        {
            this.proxyPort = port;
            this.proxyAddr = addr;
            this.proxyUser = user;
            this.proxyPassword = password;
            this.proxyEnabled = enabled;

            configService.SetGlobalSetting("proxy.enabled", this.proxyEnabled.ToString(), "proxy");
            configService.SetGlobalSetting("proxy.address", this.proxyAddr, "proxy");
            configService.SetGlobalSetting("proxy.port", this.proxyPort, "proxy");
            configService.SetGlobalSetting("proxy.pass", string.IsNullOrEmpty(this.proxyPassword) ? "" : Encrypt(this.proxyPassword), "proxy");
            configService.SetGlobalSetting("proxy.user", this.proxyUser, "proxy");

            return true;
        }

        /// <summary>
        /// Moves a legacy password into the DPAPI form and blanks "proxy.pwd", so later loads take
        /// the current branch. The new value is written before the old one is cleared. Nothing
        /// happens if there is no legacy value.
        /// </summary>
        internal static void UpdateProxyPassword(IConfigurationService configurationService)
        {
            var oldV1Password = configurationService.GetGlobalSetting("proxy.pwd", "proxy");

            if (!string.IsNullOrEmpty(oldV1Password))
            {
                var oldPwd = DecryptOld(oldV1Password, true);

                configurationService.SetGlobalSetting("proxy.pass", Encrypt(oldPwd), "proxy");
                configurationService.SetGlobalSetting("proxy.pwd", "", "proxy");
            }
        }

        private static string Encrypt(string toEncrypt)
        {
            // LocalMachine scope with no entropy: any account on this machine can unprotect the
            // value, and another machine cannot.
            var resultsArray = ProtectedData.Protect(Encoding.UTF8.GetBytes(toEncrypt), null, DataProtectionScope.LocalMachine);

            return Convert.ToBase64String(resultsArray, 0, resultsArray.Length);
        }

        private static string Decrypt(string password)
        {
            if (string.IsNullOrEmpty(password)) return password;

            // Unprotect throws CryptographicException for data protected elsewhere, and
            // FromBase64String throws FormatException on bad text.
            var valueArray = ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.LocalMachine);

            return Encoding.UTF8.GetString(valueArray);
        }

        /// <summary>
        /// Reverses the legacy format. The text is Base64-decoded and decrypted with TripleDES in
        /// ECB mode, which uses no IV. With useHashing, the 16-byte MD5 digest of the fixed key
        /// string serves as a two-key TripleDES key. TransformFinalBlock removes the PKCS7 padding
        /// and throws if that padding is invalid. Both callers pass true.
        /// </summary>
        private static string DecryptOld(string password, bool useHashing)
        {
            if (string.IsNullOrEmpty(password)) return password;

            byte[] keyArray;
            var toDecryptArray = Convert.FromBase64String(password);

            var key = "<LEGACY_PROXY_KEY>";
            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(key);

            var tdes = new TripleDESCryptoServiceProvider {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            var cTransform = tdes.CreateDecryptor();
            var resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();
            return Encoding.UTF8.GetString(resultArray);
        }

    }
}
