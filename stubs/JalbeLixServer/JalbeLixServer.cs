// Stand-in for the JalbeLix Download Center, the web server from which AGATHA's preferences
// ("update library") list and download library files; the real server can't be had. It serves,
// over HTTP on 127.0.0.1 with the framework's HttpListener, the array list that 013 ZenviTro's
// JalbeLixClient parses and the files it names, built from a folder on disk.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;

namespace JalbeLixServer
{
    /// <summary>
    /// Serves the folder given: each subfolder holding an .ax_package file is one array type
    /// (name, display name, package and version are read from that JSON file) and every file in
    /// it is one of its library files. Any request path that has no "/files/" segment answers
    /// with the array list (XML); "/files/&lt;subfolder&gt;/&lt;file&gt;.zip" answers with the
    /// file zipped.
    /// </summary>
    public sealed class JalbeLixServer : IDisposable
    {
        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, byte[]> _zips = new ConcurrentDictionary<string, byte[]>();
        private Thread _thread;

        /// <summary>
        /// Port 0 picks a free loopback port.
        /// </summary>
        public JalbeLixServer(string rootFolder, int port = 0)
        {
            _root = Path.GetFullPath(rootFolder);
            Port = port == 0 ? GetFreePort() : port;
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        }

        public int Port { get; }

        /// <summary>
        /// The address of the array list: the value for setting "url.2" of section "jalbelix".
        /// </summary>
        public string ListUrl => "http://127.0.0.1:" + Port + "/jalbelix/arrays";

        public static int GetFreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "JalbeLixServer" };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    try
                    {
                        context.Response.StatusCode = 500;
                        var body = Encoding.UTF8.GetBytes(ex.Message);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    catch (Exception) { }
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body;
            var index = path.IndexOf("/files/", StringComparison.Ordinal);
            if (index < 0)
            {
                body = Encoding.UTF8.GetBytes(BuildList());
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            else
            {
                var relative = path.Substring(index + "/files/".Length);
                if (relative.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) relative = relative.Substring(0, relative.Length - 4);
                var file = Path.GetFullPath(Path.Combine(_root, relative));
                if (!file.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = Zip(file);
                context.Response.ContentType = "application/zip";
            }

            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
        }

        private string BuildList()
        {
            var root = new XElement("JalbeLixArrays");
            foreach (var dir in Directory.GetDirectories(_root).OrderBy(d => d, StringComparer.Ordinal))
            {
                var package = Directory.GetFiles(dir, "*.ax_package").FirstOrDefault();
                if (package == null) continue;
                using (var json = JsonDocument.Parse(File.ReadAllText(package)))
                {
                    var array = new XElement("Array",
                        new XAttribute("DisplayName", Read(json, "display_name")),
                        new XAttribute("ArrayName", Read(json, "array_name")),
                        new XAttribute("PackageName", Read(json, "pkg_name")),
                        new XAttribute("Version", Read(json, "version")),
                        new XAttribute("VersionDate", File.GetLastWriteTimeUtc(package).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                    foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var name = Path.GetFileName(file);
                        var zip = Zip(file);
                        array.Add(new XElement("File",
                            new XAttribute("FileName", name),
                            new XAttribute("FileType", Path.GetExtension(name).TrimStart('.')),
                            new XAttribute("UrlPath", "files/" + Uri.EscapeDataString(Path.GetFileName(dir)) + "/" + Uri.EscapeDataString(name) + ".zip"),
                            new XAttribute("ActualSize", new FileInfo(file).Length),
                            new XAttribute("CompressedSize", zip.Length),
                            new XAttribute("CompressedType", "zip"),
                            new XAttribute("CreatedDate", File.GetLastWriteTimeUtc(file).ToString("o", CultureInfo.InvariantCulture)),
                            new XAttribute("FileChecksum", Md5(File.ReadAllBytes(file))),
                            new XAttribute("ZipChecksum", Md5(zip)),
                            new XAttribute("Description", name)));
                    }
                    root.Add(array);
                }
            }
            return new XDocument(root).ToString();
        }

        private static string Read(JsonDocument json, string name)
        {
            return json.RootElement.TryGetProperty(name, out var value) ? value.GetString() ?? "" : "";
        }

        /// <summary>
        /// The zip of a file is made once per content and time stamp, so the list's checksum
        /// matches the bytes served later.
        /// </summary>
        private byte[] Zip(string file)
        {
            var info = new FileInfo(file);
            var key = file + "|" + info.Length + "|" + info.LastWriteTimeUtc.Ticks;
            return _zips.GetOrAdd(key, _ =>
            {
                using (var memory = new MemoryStream())
                {
                    using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                    {
                        var entry = archive.CreateEntry(info.Name);
                        entry.LastWriteTime = info.LastWriteTime;
                        using (var input = File.OpenRead(file))
                        using (var output = entry.Open())
                        {
                            input.CopyTo(output);
                        }
                    }
                    return memory.ToArray();
                }
            });
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }

        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (Exception) { }
            _thread?.Join(2000);
        }
    }
}
