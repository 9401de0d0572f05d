/*
 * Checks ConfigurationService settings and LibraryService lookups through a ServicesFixture, which
 * gives each test a service on a new profile and a temp folder and removes both in Dispose. The
 * class joins the application-folder collection, so its tests run one at a time with the other
 * users of the shared settings file. Each test removes the global settings it stored.
 */
using System;
using System.IO;
using System.Linq;
using AGATHA_Services;
using Xunit;

namespace AGATHA.Tests.AGATHAServicesTests
{
    [Collection(ApplicationFolderCollection.Name)]
    public class ConfigurationAndLibraryTests : IDisposable
    {
        private readonly ServicesFixture _f = new ServicesFixture();

        public void Dispose() { _f.Dispose(); }

        [Fact]
        public void GlobalAndProfileSettingsSurviveARestart()
        {
            // A fresh key per run, so a value left from an earlier run cannot satisfy the asserts.
            var key = "key-" + Guid.NewGuid().ToString("N");
            _f.Config.SetGlobalSetting(key, "global value", "tests");
            _f.Config.SetCurrentProfileSetting(key, "profile value");

            // A new service reads the files anew; the profile it offers is the last one set.
            var restarted = ServicesFixture.NewConfigurationService();
            Assert.Equal("global value", restarted.GetGlobalSetting(key, "tests"));
            // The global setting is found only under its category; asked for without one, the
            // service returns null.
            Assert.Null(restarted.GetGlobalSetting(key));
            // The profile is taken from "last.profile", which holds the profile the fixture set.
            restarted.CurrentProfile = restarted.GetGlobalSetting("last.profile");
            Assert.Equal(_f.Profile, restarted.CurrentProfile);
            Assert.Equal("profile value", restarted.GetCurrentProfileSetting(key));
            Assert.Contains(_f.Profile, restarted.GetProfiles());

            _f.RemoveGlobalSetting(key, "tests");
        }

        [Fact]
        public void JalbeLixUrlDefaultIsStoredOnlyWhenAbsent()
        {
            // Removed first, so the test starts with no stored URL.
            _f.RemoveGlobalSetting("url.2", "jalbelix");

            // With nothing stored, the default passed in is returned and stored.
            Assert.Equal("http://first.example/list", _f.Config.GetJalbeLixUrl("http://first.example/list"));
            // Once stored, the setting wins over any default passed in.
            Assert.Equal("http://first.example/list", ServicesFixture.NewConfigurationService().GetJalbeLixUrl("http://other.example/list"));

            _f.RemoveGlobalSetting("url.2", "jalbelix");
        }

        [Fact]
        public void LibraryServiceFindsTheArrayTypesOfTheLibraryFolder()
        {
            var library = _f.MakeDir("library");
            ServicesFixture.WritePackage(_f.MakeDir("library", "a"), "Chip_A", "Chip_A_pkg", "r1");
            // A package two folders deep is found too, not only one directly in the library
            // folder.
            var b = _f.MakeDir("library", "sub", "b");
            ServicesFixture.WritePackage(b, "Chip_B", "Chip_B_pkg", "r2");
            // An unreadable package is passed over in the list of array types and in the lookups.
            File.WriteAllText(Path.Combine(library, "broken.ax_package"), "{ not json");
            // Analysis files: only those naming the array type and without "-ref." count.
            File.WriteAllText(Path.Combine(b, "Chip_B.r2.AxiomGT1.apt2.xml"), "<x><Parameter name=\"chip-type\" currentValue=\"Chip_B\"/></x>");
            File.WriteAllText(Path.Combine(b, "Chip_B.r2-ref.AxiomGT1.apt2.xml"), "<x><Parameter name=\"chip-type\" currentValue=\"Chip_B\"/></x>");
            File.WriteAllText(Path.Combine(b, "Other.AxiomGT1.apt2.xml"), "<x><Parameter name=\"chip-type\" currentValue=\"Other\"/></x>");
            _f.Config.LibraryPath = library;

            var service = new LibraryService(_f.Config);

            Assert.Equal(new[] { "Chip_A", "Chip_B" }, service.GetArrayTypes().Select(a => a.ArrayTypeName).OrderBy(n => n));
            // Package lookup by GetArrayByPackage ignores case.
            var chipB = service.GetArrayByPackage("chip_b_PKG");
            Assert.Equal("r2", chipB.Version);
            Assert.Equal(b, chipB.Path);
            // GetPathByPackage needs the exact case: the lower-case name gives an empty string,
            // not null.
            Assert.Equal(b, service.GetPathByPackage("Chip_B_pkg"));
            Assert.Equal(string.Empty, service.GetPathByPackage("chip_b_pkg"));
            Assert.Equal("gt", service.GetArrayCategoryByArrayName("chip_a"));
            // Only the analysis file that names Chip_B and lacks "-ref." is returned.
            Assert.Equal(new[] { "Chip_B.r2.AxiomGT1.apt2.xml" }, service.GetAnalysisXMLs(chipB, "*.AxiomGT1.apt2.xml").Select(x => Path.GetFileName(x.FilePath)));
        }
    }
}
