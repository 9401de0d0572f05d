/*
 * Declares the application's configuration contract: paths for logs, temp files, the library,
 * profiles, workflows and output, plus string settings read and written at current-profile, global
 * and temp scope. It also lists profiles and looks up analysis and threshold configurations per
 * profile, package or array type. LibraryPath is settable and is paired with the
 * LibraryPathChanged event and FireLibraryFolderChange. Several getters, such as the timeouts and
 * host name, take a default value as a parameter.
 */
using DataAccess.Configuration;
using System;
using System.Collections.Generic;
namespace DataAccess.Services
{
    public interface IConfigurationService
    {
        string LogPath { get; }

        string LogDirectory { get; }

        string TempDirectory { get; }

        string GetNewTempFilePath();

        string LibraryPath { get; set; }

        string ProfilePath { get; }

        string WorkflowPath { get; }

        string ApplicationDirectory { get; }

        string DefaultOutputPath { get; }

        IList<string> GetProfiles();

        string CurrentProfile { get; set; }

        IConfigurationFile GetCurrentProfileConfiguration();

        /// <summary>
        /// Category defaults to null, so a key can be used without one; the Set and Remove
        /// overloads follow the same pattern.
        /// </summary>
        string GetCurrentProfileSetting(string settingKey, string category = null);

        void SetCurrentProfileSetting(string settingKey, string value, string category = null);

        void RemoveCurrentProfileSetting(string settingKey, string category = null);

        IEnumerable<KeyValuePair<string, string>> GetCurrentProfileSettingsByCategory(string category);

        Dictionary<string, string> GetConfiguration();

        string GetGlobalSetting(string settingKey, string category = null);

        void SetGlobalSetting(string settingKey, string value, string category = null);

        /// <summary>
        /// Action carries no arguments, so handlers must read LibraryPath themselves to see the new
        /// value.
        /// </summary>
        event Action LibraryPathChanged;

        void FireLibraryFolderChange();

        string ExportPath { get; set; }

        string AnalysisSetupInitFilePath { get; }

        void CleanUpTempFolder(bool forceCleanTempSettings = false);

        string GetProfileAnalysisConfigsDir();

        string GetProfileThresholdConfigsDir();

        string GetDefaultThresholdConfigsDir();

        IEnumerable<AnalysisConfiguration> GetProfileAnalysisConfigs(IArrayType arrayType);

        // Use the information from the individual package dir to determine which thresholds belongs to.
        IEnumerable<ThresholdConfiguration> GetAllThresholdConfigs(string pkgName);

        string GetJalbeLixUrl(string defaultValue);

        string GetHostName(string defaultValue);

        int GetConnectionTimeout(int defaultValue);

        int GetDownloadTimeout(int defaultValue);

        bool DeleteRefModelBatch { get; }
        bool DiskCleanup { get; }
        bool DumpPCAPoints { get; }

        string GetTempSetting(string settingKey);

        void SetTempSetting(string settingKey, string value);

        IDictionary<string, string> GetTempSettings();
        /// <summary>
        /// Cached values use their own get/set pair, apart from the temp settings above, and take
        /// no category.
        /// </summary>
        void SetCachedValue(string key, string value);
        string GetCachedValue(string key);

        WorkflowSettings GetWorkflowSettings(IWorkflowInfo workflow);
    }
}
