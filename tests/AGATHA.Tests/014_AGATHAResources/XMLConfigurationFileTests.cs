/*
 * Runs one XMLConfigurationFile through three open-and-dispose sessions on the same file. It
 * checks that global and category settings set in one session are read back in the next, and that
 * a removal and an overwrite also persist. Each test instance works in its own temporary folder,
 * named with a fresh GUID and deleted with its contents afterwards.
 */
using System;
using System.IO;
using System.Linq;
using AGATHA_Resources;
using Xunit;

namespace AGATHA.Tests.AGATHAResources
{
    public class XMLConfigurationFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-settings-" + Guid.NewGuid().ToString("N"));

        public XMLConfigurationFileTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void GlobalAndCategorySettingsSurviveReopen()
        {
            var path = Path.Combine(_dir, "application.settings");
            using (var config = new XMLConfigurationFile(path))
            {
                config.SetSetting("last.profile", "Default");
                config.SetSetting("dump.pcapoints", "False", "debug");
                config.SetSetting("hostname", "h1", "jalbelix");
                config.SetSetting("conntimeout", "30", "jalbelix");
                // Same key in another category is a separate setting.
                config.SetSetting("hostname", "global-host");
            }

            using (var config = new XMLConfigurationFile(path))
            {
                // A file that has just been loaded reports no pending changes.
                Assert.False(config.Changed);
                Assert.Equal("Default", config.GetSetting("last.profile"));
                Assert.Equal("global-host", config.GetSetting("hostname"));
                Assert.Equal("h1", config.GetSetting("hostname", "jalbelix"));
                Assert.Equal("False", config.GetSetting("dump.pcapoints", "debug"));
                // The key exists only under "debug", so the lookup without a category finds
                // nothing.
                Assert.Null(config.GetSetting("dump.pcapoints"));
                // The category's entries come back in the order they were set.
                Assert.Equal(new[] { "hostname=h1", "conntimeout=30" },
                    config.GetSettingsByCategory("jalbelix").Select(kv => kv.Key + "=" + kv.Value));
                // GetConfiguration holds only the settings without a category.
                Assert.Equal(new[] { "hostname", "last.profile" }, config.GetConfiguration().Keys.OrderBy(k => k));

                // Removing the "jalbelix" entry leaves the global "hostname" intact, as the third
                // session confirms.
                config.RemoveSetting("hostname", "jalbelix");
                config.SetSetting("last.profile", "Second");
            }

            // The second session's removal and overwrite were persisted by the time that instance
            // was disposed.
            using (var config = new XMLConfigurationFile(path))
            {
                Assert.Null(config.GetSetting("hostname", "jalbelix"));
                Assert.Equal("global-host", config.GetSetting("hostname"));
                Assert.Equal("Second", config.GetSetting("last.profile"));
            }
        }
    }
}
