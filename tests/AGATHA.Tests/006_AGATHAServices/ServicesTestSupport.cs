using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using AGATHA_Resources;
using AGATHA_Services;
using Xunit;

namespace AGATHA.Tests.AGATHAServicesTests
{
    /// <summary>
    /// Tests that go through ConfigurationService share its application folder (the
    /// "AxiomAnalysisSuite" folder, relative to the working directory here since Linux has no
    /// common documents folder) and its single application.settings file, so they run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ApplicationFolderCollection
    {
        public const string Name = "AGATHA application folder";
    }

    /// <summary>
    /// A configuration service on a new profile, and a temp folder; both are removed at the end.
    /// </summary>
    public class ServicesFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "agatha-services-" + Guid.NewGuid().ToString("N"));
        public readonly string Profile = "test-" + Guid.NewGuid().ToString("N");
        public readonly ConfigurationService Config;

        public ServicesFixture()
        {
            Directory.CreateDirectory(Dir);
            Config = NewConfigurationService();
            Config.CurrentProfile = Profile;
        }

        /// <summary>
        /// ConfigurationService's constructor only makes its DialogService, a WPF type that does
        /// not load here; the settings code touches no WPF type, so the service is made without
        /// running the constructor (the dialog is shown only for an inaccessible folder).
        /// </summary>
        public static ConfigurationService NewConfigurationService()
        {
            return (ConfigurationService)RuntimeHelpers.GetUninitializedObject(typeof(ConfigurationService));
        }

        public string MakeDir(params string[] parts)
        {
            var path = Path.Combine(Dir, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Writes the .ax_package of an array type into folder.
        /// </summary>
        public static void WritePackage(string folder, string arrayName, string packageName, string version)
        {
            File.WriteAllText(Path.Combine(folder, packageName + ".ax_package"),
                "{\"array_name\":\"" + arrayName + "\",\"display_name\":\"" + arrayName + " array\",\"pkg_name\":\"" + packageName
                + "\",\"version\":\"" + version + "\",\"analysis_category\":\"gt\"}");
        }

        /// <summary>
        /// Removes a global setting, as if it had never been stored.
        /// </summary>
        public void RemoveGlobalSetting(string key, string category)
        {
            using (var file = new XMLConfigurationFile(Path.Combine(Config.ApplicationDirectory, "application.settings")))
                file.RemoveSetting(key, category);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path.Combine(Config.ProfilePath, Profile), true); } catch (IOException) { }
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Holds the callbacks posted to it until the test runs them, so work that completes on the
    /// caller's context (TaskHelper) completes only when the test says so.
    /// </summary>
    public class HeldSynchronizationContext : SynchronizationContext
    {
        private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> _posted = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            _posted.Add(Tuple.Create(d, state));
        }

        /// <summary>
        /// Runs posted callbacks on this thread until done() holds or the time runs out.
        /// </summary>
        public bool RunUntil(Func<bool> done, int timeoutMs = 60000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                if (_posted.TryTake(out var item, 100)) item.Item1(item.Item2);
            }
            return true;
        }
    }
}
