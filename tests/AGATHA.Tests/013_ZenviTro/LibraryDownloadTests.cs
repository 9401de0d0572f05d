using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AGATHA.Tests.AGATHAServicesTests;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_Services;
using DataAccess.Services;
using Xunit;
using ZenviTro;

namespace AGATHA.Tests.ZenviTroTests
{
    /// <summary>
    /// The "update library" job against the JalbeLix stand-in server (stubs/JalbeLixServer) on a
    /// free loopback port, its address stored as setting url.2. The list dialog and the download
    /// loop report through IDialogService, which names a WPF type and so does not load here: the
    /// list is read and checked through LibraryListVM and ArrayTypeInteragator, and the files are
    /// fetched with the client that LibraryListVM.DoDownload uses.
    /// </summary>
    [Collection(ApplicationFolderCollection.Name)]
    public class LibraryDownloadTests : IDisposable
    {
        private readonly ServicesFixture _f = new ServicesFixture();

        public void Dispose()
        {
            _f.RemoveGlobalSetting("url.2", "jalbelix");
            foreach (var key in new[] { "proxy.enabled", "proxy.address", "proxy.port", "proxy.user", "proxy.pass" })
                _f.RemoveGlobalSetting(key, "proxy");
            _f.Dispose();
        }

        [Fact]
        public void ListIsReadCheckedAgainstTheLibraryAndFilesLandInIt()
        {
            // Server: an update of an installed array, an installed array in its current version,
            // and an array not installed.
            var served = _f.MakeDir("server");
            var s1 = _f.MakeDir("server", "arr1");
            ServicesFixture.WritePackage(s1, "Chip_1", "Chip_1_pkg", "r2");
            File.WriteAllText(Path.Combine(s1, "Chip_1.r2.AxiomGT1.apt2.xml"), "chip 1 release 2");
            var s2 = _f.MakeDir("server", "arr2");
            ServicesFixture.WritePackage(s2, "Chip_2", "Chip_2_pkg", "r1");
            File.WriteAllText(Path.Combine(s2, "Chip_2.r1.specialSNPs"), "special");
            File.WriteAllText(Path.Combine(s2, "Chip_2.r1.annot.db"), "annotation");
            var s3 = _f.MakeDir("server", "arr3");
            ServicesFixture.WritePackage(s3, "Chip_3", "Chip_3_pkg", "r1");

            // Library: Chip_1 at r1; Chip_2 at r1 with one file changed and one missing.
            var library = _f.MakeDir("library");
            ServicesFixture.WritePackage(_f.MakeDir("library", "chip1"), "Chip_1", "Chip_1_pkg", "r1");
            var l2 = _f.MakeDir("library", "chip2");
            File.Copy(Path.Combine(s2, "Chip_2_pkg.ax_package"), Path.Combine(l2, "Chip_2_pkg.ax_package"));
            File.WriteAllText(Path.Combine(l2, "Chip_2.r1.specialSNPs"), "changed");
            _f.Config.LibraryPath = library;

            using (var server = new JalbeLixServer.JalbeLixServer(served))
            {
                server.Start();
                _f.Config.SetGlobalSetting("url.2", server.ListUrl, "jalbelix");
                var libraryService = new LibraryService(_f.Config);
                var logging = Fake<ILoggingService>.Create(out _);

                Assert.True(JalbeLixClient.CheckForConnection(_f.Config, null, out var message), message);

                var vm = new LibraryListVM(_f.Config, null, logging, libraryService);
                vm.Initialize();
                var checker = new ArrayTypeInteragator(_f.Config, libraryService, logging) { Arrays = vm.ArrayTypes, ShowAllArrays = true };
                double progress = 0;
                checker.ProgressUpdated += p => progress = p;
                Assert.Same(vm, checker.CheckArrays(vm));
                vm.Update(null);

                Assert.Null(checker.ErrorMsg);
                Assert.Equal(1.0, progress);
                Assert.Equal(new[] { "Chip_1 array", "Chip_2 array", "Chip_3 array" }, vm.Arrays.Select(r => r.Name));
                var chip1 = vm.Arrays[0];
                var chip2 = vm.Arrays[1];
                var chip3 = vm.Arrays[2];
                Assert.True(chip1.IsLocal && chip1.Update);
                Assert.Contains("r2", chip1.Comments);
                Assert.Equal(2, chip1.ArrayData.UpdatableFiles.Count);
                Assert.True(chip2.IsLocal && chip2.Update);
                Assert.Equal(new[] { "Chip_2.r1.annot.db", "Chip_2.r1.specialSNPs" }, chip2.ArrayData.UpdatableFiles.OrderBy(n => n));
                Assert.True(chip3.IsCatelog && !chip3.Update && string.IsNullOrEmpty(chip3.Comments));
                Assert.True(vm.AnyCheckedForUpdate());

                // Updates go to the array's own folder, a new array to the library folder.
                using (var client = new JalbeLixClient(_f.Config))
                {
                    foreach (var file in chip2.ArrayData.Files.Where(f => f.RequiresUpdate))
                        client.DownloadFile(file, l2);
                    foreach (var file in chip3.ArrayData.Files)
                        client.DownloadFile(file, library);
                }
                Assert.Equal("special", File.ReadAllText(Path.Combine(l2, "Chip_2.r1.specialSNPs")));
                Assert.Equal("annotation", File.ReadAllText(Path.Combine(l2, "Chip_2.r1.annot.db")));
                Assert.Equal(new[] { "Chip_1", "Chip_2", "Chip_3" }, libraryService.GetArrayTypes().Select(a => a.ArrayTypeName).OrderBy(n => n));

                // Checked again, the repaired array needs nothing.
                checker.CheckArrays(null);
                Assert.Empty(vm.ArrayTypes.Single(a => a.PackageName == "Chip_2_pkg").UpdatableFiles);
                Assert.True(vm.ArrayTypes.Single(a => a.PackageName == "Chip_3_pkg").IsLocal);
            }
        }

        /// <summary>
        /// The Proxy Settings Editor (PreferencesVM.OnProxySettingsEditor) saves the settings, then
        /// checks the connection. The password stays empty: a password is kept with DPAPI
        /// (ProtectedData), which runs on Windows only.
        /// </summary>
        [Fact]
        public void SavedProxySettingsAreReadBackAndCarryTheClientsRequests()
        {
            // The proxy answers the first request it gets; the list's host has no address, so only
            // a request sent through the proxy can succeed.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            try
            {
                var received = Task.Run(() =>
                {
                    using (var client = proxy.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var requestLine = reader.ReadLine();
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                        return requestLine;
                    }
                });
                var port = ((IPEndPoint)proxy.LocalEndpoint).Port.ToString();
                _f.Config.SetGlobalSetting("url.2", "http://jalbelix.invalid/jalbelix/arrays", "jalbelix");

                Assert.True(new ProxySettings(_f.Config).SaveProxySettings(_f.Config, port, "127.0.0.1", "agatha", "", true));
                var read = new ProxySettings(_f.Config);
                Assert.Equal((true, "127.0.0.1", port, "agatha", ""), (read.proxyEnabled, read.proxyAddr, read.proxyPort, read.proxyUser, read.proxyPassword));

                Assert.True(JalbeLixClient.CheckForConnection(_f.Config, null, out var message), message);
                Assert.Equal("HEAD http://jalbelix.invalid/jalbelix/arrays HTTP/1.1", received.Result);
            }
            finally
            {
                proxy.Stop();
            }
        }

        [Fact]
        public void ServerThatDoesNotAnswerGivesTheConnectionMessage()
        {
            _f.Config.SetGlobalSetting("url.2", "http://127.0.0.1:" + JalbeLixServer.JalbeLixServer.GetFreePort() + "/jalbelix/arrays", "jalbelix");

            Assert.False(JalbeLixClient.CheckForConnection(_f.Config, null, out var message));
            Assert.StartsWith("Unable to connect to the JalbeLix Download Center.", message);
            var vm = new LibraryListVM(_f.Config, null, Fake<ILoggingService>.Create(out _), new LibraryService(_f.Config));
            Assert.Throws<WebException>(() => vm.Initialize());
        }
    }
}
