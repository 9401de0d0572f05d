namespace ZenviTro
{
    using DataAccess.Services;

    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Xml.Linq;

    /// <summary>
    /// Talks to the JalbeLix Download Center: checks the connection, reads the list of arrays and
    /// their library files, and downloads single files. The address is the "url.2" setting of
    /// section "jalbelix"; requests go through the stored proxy settings.
    /// </summary>
    /// <remarks>
    /// The list is XML: a root element holding one Array element per array type (attributes
    /// DisplayName, ArrayName, PackageName, Version, VersionDate), each holding one File element
    /// per library file (attributes FileName, FileType, UrlPath, ActualSize, CompressedSize,
    /// CompressedType, CreatedDate, FileChecksum, ZipChecksum, Description, Comment). UrlPath is
    /// relative to the list address. Checksums are MD5 in hex; a file whose CompressedType is
    /// "zip" is served as a zip archive holding the file.
    /// </remarks>
    public class JalbeLixClient : IDisposable
    {
        /// <summary>
        /// Stored as "url.2" on first use when the setting is absent.
        /// </summary>
        public const string DefaultUrl = "https://download.jalbelix.example/library/arrays";

        private const int DefaultConnectionTimeout = 30000;

        private const int DefaultDownloadTimeout = 600000;

        private readonly IConfigurationService _configurationService;

        private WebDownload _client;

        public JalbeLixClient(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
            Url = configurationService.GetJalbeLixUrl(DefaultUrl);
        }

        /// <summary>
        /// The address of the array list.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Sends a HEAD request to the list address. On failure the message tells why.
        /// </summary>
        public static bool CheckForConnection(IConfigurationService configService, IDialogService dialogService, out string message)
        {
            message = null;
            try
            {
                var url = configService.GetJalbeLixUrl(DefaultUrl);
                using (var client = CreateWebClient(configService, configService.GetConnectionTimeout(DefaultConnectionTimeout)))
                {
                    client.HeadOnly = true;
                    client.DownloadData(url);
                }
                return true;
            }
            catch (Exception ex)
            {
                message = "Unable to connect to the JalbeLix Download Center.\n\n" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads the arrays offered by the JalbeLix Download Center.
        /// </summary>
        public static JalbeLixArrayCollection ApplicationConnectionArrays(IConfigurationService configService)
        {
            using (var client = new JalbeLixClient(configService))
            {
                return client.GetArrays();
            }
        }

        /// <summary>
        /// Moves a proxy password kept under the legacy key into the current one.
        /// </summary>
        public static void UpdateJalbeLixProxyPassword(IConfigurationService configService)
        {
            ProxySettings.UpdateProxyPassword(configService);
        }

        public JalbeLixArrayCollection GetArrays()
        {
            string xml;
            using (var client = CreateWebClient(_configurationService, _configurationService.GetConnectionTimeout(DefaultConnectionTimeout)))
            {
                xml = client.DownloadString(Url);
            }
            return ParseArrays(xml);
        }

        /// <summary>
        /// Downloads one file into the folder, unpacking it when it is zipped, and checks its
        /// checksums. The file is fetched into the temp folder first, so a failed download leaves
        /// the library file as it was.
        /// </summary>
        public void DownloadFile(JalbeLixFile file, string folder)
        {
            if (_client == null)
            {
                _client = CreateWebClient(_configurationService, _configurationService.GetDownloadTimeout(DefaultDownloadTimeout));
            }

            var tempPath = _configurationService.GetNewTempFilePath();
            var targetPath = Path.Combine(folder, file.FileName);
            try
            {
                _client.DownloadFile(new Uri(new Uri(Url), file.UrlPath), tempPath);

                var isZip = "zip".Equals(file.CompressedType, StringComparison.OrdinalIgnoreCase);
                CheckChecksum(tempPath, isZip ? file.ZipChecksum : file.FileChecksum, file.FileName);
                if (isZip)
                {
                    using (var archive = ZipFile.OpenRead(tempPath))
                    {
                        var entry = archive.Entries.FirstOrDefault(e => e.Name.Equals(file.FileName, StringComparison.OrdinalIgnoreCase)) ?? archive.Entries.First();
                        entry.ExtractToFile(targetPath + ".part", true);
                    }
                    CheckChecksum(targetPath + ".part", file.FileChecksum, file.FileName);
                    File.Copy(targetPath + ".part", targetPath, true);
                    File.Delete(targetPath + ".part");
                }
                else
                {
                    File.Copy(tempPath, targetPath, true);
                }
            }
            finally
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
                if (File.Exists(targetPath + ".part")) File.Delete(targetPath + ".part");
            }
        }

        /// <summary>
        /// MD5 of a file as lower-case hex.
        /// </summary>
        public static string GetChecksum(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        internal static JalbeLixArrayCollection ParseArrays(string xml)
        {
            var arrays = new JalbeLixArrayCollection(DateTime.Now);
            var doc = XDocument.Parse(xml);
            foreach (var a in doc.Root.Elements("Array"))
            {
                var array = new JalbeLixArray
                {
                    DisplayName = (string)a.Attribute("DisplayName"),
                    ArrayName = (string)a.Attribute("ArrayName"),
                    PackageName = (string)a.Attribute("PackageName"),
                    Version = (string)a.Attribute("Version"),
                    VersionDate = (string)a.Attribute("VersionDate"),
                    Files = new JalbeLixFileCollection()
                };
                foreach (var f in a.Elements("File"))
                {
                    array.Files.Add(new JalbeLixFile
                    {
                        FileName = (string)f.Attribute("FileName"),
                        FileType = (string)f.Attribute("FileType"),
                        UrlPath = (string)f.Attribute("UrlPath"),
                        ActualSize = (long?)f.Attribute("ActualSize") ?? 0,
                        CompressedSize = (long?)f.Attribute("CompressedSize") ?? 0,
                        CompressedType = (string)f.Attribute("CompressedType"),
                        CreatedDate = DateTime.Parse((string)f.Attribute("CreatedDate") ?? DateTime.MinValue.ToString("o"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        FileChecksum = (string)f.Attribute("FileChecksum"),
                        ZipChecksum = (string)f.Attribute("ZipChecksum"),
                        Description = (string)f.Attribute("Description"),
                        Comment = (string)f.Attribute("Comment")
                    });
                }
                arrays.Add(array);
            }
            arrays.Sort();
            return arrays;
        }

        private static void CheckChecksum(string path, string checksum, string fileName)
        {
            if (!string.IsNullOrEmpty(checksum) && !checksum.Equals(GetChecksum(path), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The file \"" + fileName + "\" was not received intact.");
        }

        private static WebDownload CreateWebClient(IConfigurationService configService, int timeout)
        {
            return new WebDownload(timeout)
            {
                // No proxy stored or the proxy disabled gives null, a direct connection.
                Proxy = new ProxySettings(configService).GetProxy()
            };
        }

        public void Dispose()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}
