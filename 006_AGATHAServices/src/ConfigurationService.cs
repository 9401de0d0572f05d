/*
 * Resolves the application's folders and reads and writes settings at two levels: a global
 * application.settings file in the application directory and a profile.settings file in the
 * current profile's folder. Each of these files is opened as an XMLConfigurationFile for a single
 * call and then disposed. Profile-level members, including LibraryPath and ExportPath, reach the
 * profile file through GetCurrentProfileSettingPath, so CurrentProfile must be set first or they
 * throw. Several getters write a default into a missing setting the first time they are read.
 * Threshold configurations are merged from the array type's folder, the library folder and the
 * profile folder, and temp settings are kept as JSON in the temp folder.
 */
using AGATHA_Library;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AGATHA_Services
{
    public class ConfigurationService : IConfigurationService
    {
        #region Variables 

        /// <summary>
        /// Cached library folder. Once it is non-null, the getter returns it without rereading the
        /// profile or checking access again.
        /// </summary>
        private string _libraryPath = null;
        private string _exportPath = null;
        /// <summary>
        /// Null means no profile is selected; the setter stores null for null, empty or whitespace
        /// input.
        /// </summary>
        private string _currentProfile = null;

        /// <summary>
        /// Raised only through FireLibraryFolderChange, which the LibraryPath setter calls after it
        /// stores and persists the new path.
        /// </summary>
        public event Action LibraryPathChanged;

        protected IDialogService _dialogService = new DialogService();
        /// <summary>
        /// In-memory store behind SetCachedValue and GetCachedValue. It is never written to disk
        /// and belongs to this instance alone.
        /// </summary>
        protected Dictionary<string, string> cachedValues = new Dictionary<string, string>();

        #endregion


        /// <summary>
        /// Delegates to GlobalConfiguration, so every folder property below resolves its path
        /// through this helper on each access.
        /// </summary>
        public static string GetOrCreateDirectory(string folderName)
        {
            return GlobalConfiguration.GetOrCreateDirectory(folderName);
        }


        /// <summary>
        /// Gets the full path to the root application directory.
        /// </summary>
        public string ApplicationDirectory
        {
            get { return GetOrCreateDirectory("Application"); }
        }

        /// <summary>
        /// Gets the full path to the log file.
        /// </summary>
        public string LogPath
        {
            get
            {
                // LogDirectory is resolved through GetOrCreateDirectory each time this path is
                // built; only the path is combined here, and the log file is not touched.
                return Path.Combine(LogDirectory, "Error.Log");
            }
        }

        /// <summary>
        /// Gets the full path to the log directory.
        /// </summary>
        public string LogDirectory
        {
            get { return GetOrCreateDirectory("Log"); }
        }

        /// <summary>
        /// Gets the full path to the temp directory. This folder is for temporary files and shall
        /// be cleaned up after Axiom closes.
        /// </summary>
        public string TempDirectory
        {
            get { return GetOrCreateDirectory("Temp"); }
        }

        /// <summary>
        /// Gets the full path to the output directory. This folder is for deliverable files and shall
        /// only be cleaned up by the user.
        /// </summary>
        public string DefaultOutputPath
        {
            get { return GetOrCreateDirectory("Output"); }
        }

        /// <summary>
        /// Returns a complete path for a file within the temp folder.
        /// </summary>
        /// <returns></returns>
        public string GetNewTempFilePath()
        {
            // A fresh GUID name makes a clash unlikely; if a file with that name exists anyway,
            // the method recurses until it gets an unused name. Only the path is returned; no file
            // is created.
            var path = Path.Combine(TempDirectory, Guid.NewGuid().ToString() + ".temp");
            if (!File.Exists(path))
            {
                return path;
            }
            else
            {
                return GetNewTempFilePath();
            }
        }


        /// <summary>
        /// Gets the path to the library folder.
        /// </summary>
        public string LibraryPath
        {
            get
            {
                // Validation below runs at most once per instance, on the first read. A value
                // assigned through the setter is returned without any access check.
                if (_libraryPath != null)
                    return _libraryPath;

                // This read throws when CurrentProfile is unset, because the profile settings path
                // requires a profile.
                _libraryPath = GetCurrentProfileSetting("folders.library");
                if (string.IsNullOrEmpty(_libraryPath))
                {
                    // With no stored folder, the getter falls back to the default Library folder
                    // and persists it in the profile, so later sessions read it from there.
                    _libraryPath = GetOrCreateDirectory("Library");
                    SetCurrentProfileSetting("folders.library", _libraryPath);
                }

                // validate the library folder.
                if (!ResourcesUtils.CheckReadAccess(_libraryPath, out _)
                    || !ResourcesUtils.CheckWriteAccess(_libraryPath, out _))
                {
                    // A folder that fails either the read or the write check is replaced by the
                    // default, and the profile is updated so the unusable path is not tried again.
                    // The old path is kept only for the message.
                    var oldPath = _libraryPath;
                    _libraryPath = GetOrCreateDirectory("Library");
                    SetCurrentProfileSetting("folders.library", _libraryPath);

                    var message = string.Format("Unable to access current library folder:{0}"
                                                + "'{1}'" + "{0}Permissions may have changed." + "{0}"
                                                + "Reverting to the default library folder:" + "{0}"
                                                + "'{2}'.",
                                                Environment.NewLine, oldPath, _libraryPath);

                    // The user is told through the dialog service, and the getter still goes on to
                    // return the new default path.
                    _dialogService.ShowMessage(message, title: "Library Folder", buttons: DialogButtons.OK);
                }

                return _libraryPath;
            }
            set
            {
                // No access check here: the value is cached and persisted to the profile as given,
                // and then listeners are notified.
                _libraryPath = value;
                SetCurrentProfileSetting("folders.library", _libraryPath);
                FireLibraryFolderChange();
            }
        }

        public void FireLibraryFolderChange()
        {
            LibraryPathChanged?.Invoke();
        }

        /// <summary>
        /// Gets the path to the export folder.
        /// </summary>
        public string ExportPath
        {
            get
            {
                // Lookup and validation sit inside the null check, so, as with LibraryPath, they
                // run only on the first read.
                if (_exportPath == null)
                {
                    _exportPath = GetCurrentProfileSetting("folders.export");
                    if (string.IsNullOrEmpty(_exportPath))
                    {
                        // The default Export folder is stored in the profile so that later reads
                        // find a setting.
                        _exportPath = GetOrCreateDirectory("Export");
                        SetCurrentProfileSetting("folders.export", _exportPath);
                    }

                    // validate the export folder.
                    if (!ResourcesUtils.CheckReadAccess(_exportPath, out _)
                        || !ResourcesUtils.CheckWriteAccess(_exportPath, out _))
                    {
                        // Same recovery as for the library folder: switch to the default, persist
                        // it, and tell the user which path was dropped.
                        var oldPath = _exportPath;
                        _exportPath = GetOrCreateDirectory("Export");
                        SetCurrentProfileSetting("folders.export", _exportPath);

                        var message = string.Format("Unable to access current export folder:{0}"
                                                    + "'{1}'" + "{0}Permissions may have changed." + "{0}"
                                                    + "Reverting to the default export folder:" + "{0}"
                                                    + "'{2}'.",
                                                    Environment.NewLine, oldPath, _exportPath);

                        _dialogService.ShowMessage(message, title: "Export Folder", buttons: DialogButtons.OK);
                    }
                }

                return _exportPath;
            }
            set
            {
                // Setting the export path persists it but raises no event, unlike LibraryPath.
                _exportPath = value;
                SetCurrentProfileSetting("folders.export", _exportPath);
            }
        }

        public string ProfilePath
        {
            get
            {
                return GetOrCreateDirectory("Profiles");
            }
        }

        /// <summary>
        /// Whether or not to delete the RefModelBatch folder when the user finishes.
        /// </summary>
        public bool DeleteRefModelBatch
        {
            get
            {
                // Global rather than per-profile. A missing or empty value is treated as first
                // use, and true is written back so the file shows the default.
                var setting = GetGlobalSetting("DeleteRefModelBatch");
                if (string.IsNullOrEmpty(setting))
                {
                    SetGlobalSetting("DeleteRefModelBatch", bool.TrueString);
                    return true;
                }

                Utils.TryParseBool(setting, out bool val);

                return val;
            }
        }

        //Whether or not to perform disk cleanup actions (ARR/CNT files)
        public bool DiskCleanup
        {
            get
            {
                // Same write-on-first-read pattern as DeleteRefModelBatch, with true as the
                // default.
                var setting = GetGlobalSetting("DiskCleanup");
                if (string.IsNullOrEmpty(setting))
                {
                    SetGlobalSetting("DiskCleanup", bool.TrueString);
                    return true;
                }

                Utils.TryParseBool(setting, out bool val);

                return val;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether or not to dump out PCA points for the purpose of testing/debugging
        /// by the developers.
        /// </summary>
        public bool DumpPCAPoints
        {
            get
            {
                // Kept in the debug category of the global file and seeded with false, so dumping
                // stays off until the setting is edited.
                var setting = GetGlobalSetting("dump.pcapoints", "debug");
                if (string.IsNullOrEmpty(setting))
                {
                    SetGlobalSetting("dump.pcapoints", bool.FalseString, "debug");
                    return false;
                }

                Utils.TryParseBool(setting, out bool val);

                return val;
            }
        }

        public string WorkflowPath
        {
            get
            {
                // Checked explicitly because the Path.Combine below would otherwise receive a null
                // profile name.
                if (String.IsNullOrEmpty(CurrentProfile))
                    throw new Exception("Current Profile is not set yet.");

                // The trailing separator makes the result a folder path, for example
                // Profiles/Alpha/Workflows/ for profile Alpha; the folder is created if it is
                // absent.
                var path = Path.Combine(ProfilePath, CurrentProfile, "Workflows" + Path.DirectorySeparatorChar);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Gets all profiles.
        /// </summary>
        /// <returns></returns>
        public IList<string> GetProfiles()
        {
            // Every subfolder of the profile folder counts as a profile, whether or not it holds a
            // profile.settings file.
            var profiles = new List<string>(Directory.GetDirectories(ProfilePath));
            for (int i = 0; i < profiles.Count; i++)
            {
                // Reduces each full path to its last segment, so the list holds bare profile names
                // such as Alpha.
                profiles[i] = Path.GetFileName(profiles[i]);
            }
            return profiles;
        }
        /// <summary>
        /// Gets/Sets the current profile.
        /// </summary>
        public string CurrentProfile
        {
            get { return _currentProfile; }
            set
            {
                // NOTE that if you allow null or empty current profile then you must NEVER
                // try to use a setting from the profile without first validating it.
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Clearing the profile leaves last.profile in the global settings unchanged,
                    // so the previous choice stays recorded.
                    _currentProfile = null;
                    return;
                }

                // Resolving the settings path also creates the profile folder through
                // GetProfileRootDirectory; the settings file itself is not written here.
                var profilePath = GetProfileSettingPath(value);
                var profileDirectory = Path.GetDirectoryName(profilePath);
                if (!Directory.Exists(profileDirectory))
                {
                    Directory.CreateDirectory(profileDirectory);
                }

                _currentProfile = value;
                // Recorded globally under last.profile each time a non-blank name is assigned.
                SetGlobalSetting("last.profile", _currentProfile);
            }
        }

        private string GetCurrentProfileSettingPath()
        {
            // Every current-profile setting accessor passes through here, so all of them throw the
            // same exception before a profile is chosen.
            if (string.IsNullOrEmpty(CurrentProfile))
                throw new Exception("Current Profile is not set yet.");

            return GetProfileSettingPath(CurrentProfile);
        }

        public string GetCurrentProfileSetting(string settingKey, string category = null)
        {
            // Each call opens the profile file afresh and disposes it at the end of the using
            // block; nothing is kept between calls.
            using (var config = GetCurrentProfileConfiguration())
            {
                return config.GetSetting(settingKey, category);
            }
        }

        public void SetCurrentProfileSetting(string settingKey, string value, string category = null)
        {
            using (var config = GetCurrentProfileConfiguration())
            {
                // Each write opens its own configuration object, so several settings set in a row
                // reopen the file each time.
                config.SetSetting(settingKey, value, category);
            }
        }

        public Dictionary<string, string> GetConfiguration()
        {
            using (var config = GetCurrentProfileConfiguration())
            {
                return config.GetConfiguration();
            }
        }

        public void RemoveCurrentProfileSetting(string settingKey, string category = null)
        {
            using (var config = GetCurrentProfileConfiguration())
            {
                config.RemoveSetting(settingKey, category);
            }
        }

        public IEnumerable<KeyValuePair<string, string>> GetCurrentProfileSettingsByCategory(string category)
        {
            // A null or empty category is rejected before the profile file is opened.
            if (String.IsNullOrEmpty(category))
                throw new ArgumentNullException("category cannot be null or empty");

            using (var config = GetCurrentProfileConfiguration())
            {
                return config.GetSettingsByCategory(category);
            }
        }

        public IConfigurationFile GetCurrentProfileConfiguration()
        {
            // Returns a new disposable configuration object that the caller owns and must dispose,
            // as the methods above do with using.
            return new XMLConfigurationFile(GetCurrentProfileSettingPath());
        }

        private string GetProfileRootDirectory(string profileName)
        {
            // Path.Combine throws on a null profile name, so callers that pass CurrentProfile need
            // a profile to be set.
            var path = Path.Combine(ProfilePath, profileName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        private string GetProfileSettingPath(string profileName)
        {
            var path = GetProfileRootDirectory(profileName);
            // Each profile keeps its settings in profile.settings directly inside its own folder.
            return Path.Combine(path, "profile.settings");
        }

        #region Global Configuration Access

        public string GetGlobalSetting(string settingKey, string category = null)
        {
            // The global file lives in the application directory and, like the profile file, is
            // opened and disposed on each call.
            using (var config = new XMLConfigurationFile(Path.Combine(ApplicationDirectory, "application.settings")))
            {
                return config.GetSetting(settingKey, category);
            }
        }

        public void SetGlobalSetting(string settingKey, string value, string category = null)
        {
            using (var config = new XMLConfigurationFile(Path.Combine(ApplicationDirectory, "application.settings")))
            {
                config.SetSetting(settingKey, value, category);
            }
        }

        #endregion

        public string AnalysisSetupInitFilePath
        {
            get
            {
                // Only builds the path; nothing checks that the file exists.
                return Path.Combine(ApplicationDirectory, "AnalysisSetupInit.txt");
            }
        }

        public void CleanUpTempFolder(bool forceCleanTempSettings)
        {
            // The forced removal of temp.settings happens before the other-process check, so it
            // runs even when the rest of the cleanup is skipped.
            if (forceCleanTempSettings)
            {
                Utils.TryDeleteFile(Path.Combine(TempDirectory, "temp.settings"));
            }
            
            // While other instances are running, their temp files are left in place.
            if (GlobalConfiguration.AreThereOtherProcessesRunning)
                return;

            //Clean up the temp folder, but don't break if we can't delete any file.
            var files = Directory.GetFiles(TempDirectory);
            // Only top-level files are listed, so subfolders and their contents are left alone.
            foreach (var file in files)
            {
                Utils.TryDeleteFile(file);
            }
        }

        /// <summary>
        /// If there's a problem with creating the directories, the exception will not get logged.
        /// </summary>
        public string GetProfileAnalysisConfigsDir()
        {
            // Needs a current profile: with CurrentProfile null, the Path.Combine inside
            // GetProfileRootDirectory throws.
            var path = Path.Combine(GetProfileRootDirectory(this.CurrentProfile), "AnalysisConfigs");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        public IEnumerable<AnalysisConfiguration> GetProfileAnalysisConfigs(IArrayType arrayType)
        {
            // This is an iterator, so the folder is created and scanned only when the caller
            // starts enumerating, and each new enumeration scans it again.
            foreach (var file in Directory.GetFiles(GetProfileAnalysisConfigsDir(), "*.analysis_settings"))
            {
                // Files that TryRead cannot parse are skipped. The rest are yielded when their
                // ArrayType matches the given array type's name, ignoring case.
                if (AnalysisConfiguration.TryRead(
                        file,
                        out var config) &&
                    arrayType.ArrayTypeName.Equals(config.ArrayType, StringComparison.OrdinalIgnoreCase))
                {
                    yield return config;
                }
            }
        }

        private IEnumerable<ThresholdConfiguration> GetThresholdConfigs(String directoryPath)
        {
            var configs = new List<ThresholdConfiguration>();
            // A missing folder yields an empty list rather than an exception, because the array
            // type's folder may not exist.
            if (!Directory.Exists(directoryPath))
            {
                return configs;
            }

            ThresholdConfiguration config = default(ThresholdConfiguration);
            var files = Directory.GetFiles(directoryPath, "*.ax_thresholds");

            foreach (var t in files)
            {
                // Files that fail to load are skipped without notice; version checks come later in
                // GetSupportedThresholds.
                if (ThresholdConfiguration.TryLoad(t, out config))
                {
                    configs.Add(config);
                }
            }

            return configs;
        }

        public string GetProfileThresholdConfigsDir()
        {
            var path = Path.Combine(GetProfileRootDirectory(CurrentProfile), "ThresholdConfigs");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;

        }




        public string GetDefaultThresholdConfigsDir()
        {
            
            // LibraryPath is read several times here, but it is cached after the first read, so
            // each read returns the same folder.
            if (!Directory.Exists(LibraryPath))
            {
                Directory.CreateDirectory(LibraryPath);
            }
            
            return LibraryPath;
        }

        public IEnumerable<ThresholdConfiguration> GetAllThresholdConfigs(string arrayPkg)
        {
            var configs = new List<ThresholdConfiguration>();

            // A new LibraryService is built around this instance on every call.
            LibraryService ls = new LibraryService(this);
            var arrType = ls.GetArrayByPackage(arrayPkg);


            // When no array type is returned, the array-specific folder is skipped and only the
            // library and profile folders can contribute.
            if (arrType != null)
            {
                foreach (var config in GetThresholdConfigs(arrType.Path))
                {
                    config.IsDefault = true;
                    configs.Add(config);
                }
            }
            
            //array type does not have supported thresholds so fall back to the library folder
            var supThresholds = GetSupportedThresholds(configs).ToList();
            // The library folder is used only when the array folder produced no config with a
            // valid version. Example: with two array files and one of them valid, the count is 1
            // and the fallback is skipped. With both invalid, the count is 0 and the library
            // configs are added, while the two invalid ones stay in the list until the final
            // filter.
            if (supThresholds.Count == 0)
            {
                foreach (var config in GetThresholdConfigs(GetDefaultThresholdConfigsDir()))
                {
                    config.IsDefault = true;
                    configs.Add(config);
                }
            }
            

            // Profile configs are always added and marked non-default, after whichever default set
            // was loaded.
            foreach (var config in GetThresholdConfigs(this.GetProfileThresholdConfigsDir()))
            {            
                config.IsDefault = false;
                configs.Add(config);
            }

            // Filtering again drops invalid versions from every source, including the profile
            // folder.
            return GetSupportedThresholds(configs);

        }

        private IEnumerable<ThresholdConfiguration> GetSupportedThresholds(List<ThresholdConfiguration> configs)
        {
            // LINQ sorting is stable, so the second sort by IsDefault keeps name order within each
            // group. The result lists defaults first and then profile configs, each group in
            // alphabetical order.
            return configs.FindAll(c => ThresholdConfiguration.IsVersionValid(c.Version)).OrderBy(c => c.Name).OrderByDescending(c => c.IsDefault);
        }

        /// <summary>
        /// Gets the JalbeLix URL from the application settings.
        /// </summary>
        /// <param name="url">The default JalbeLix URL.</param>
        /// <returns></returns>
        public string GetJalbeLixUrl(string url)
        {
            // The argument is only a default: the first call writes it to the global file, and
            // later calls return the stored value and ignore the argument.
            var jalbeLixUrl = GetGlobalSetting("url.2", "jalbelix");
            if (!string.IsNullOrEmpty(jalbeLixUrl))
                return jalbeLixUrl;

            SetGlobalSetting("url.2", url, "jalbelix");
            return url;
        }

        /// <summary>
        /// Gets the hostname that should be used when logging into JalbeLix.
        /// </summary>
        /// <param name="host">Default hostname to use.</param>
        /// <returns></returns>
        public string GetHostName(string host)
        {
            // Same write-on-first-read behaviour as GetJalbeLixUrl, using the hostname key.
            var hostName = GetGlobalSetting("hostname", "jalbelix");
            if (!string.IsNullOrEmpty(hostName))
                return hostName;

            SetGlobalSetting("hostname", host, "jalbelix");
            return host;
        }

        /// <summary>
        /// Gets the connection timeout that should be used when connecting to JalbeLix.
        /// </summary>
        /// <param name="defaultVal">Default timeout to use.</param>
        /// <returns></returns>
        public int GetConnectionTimeout(int defaultVal)
        {
            var val = GetGlobalSetting("conntimeout", "jalbelix");
            if (String.IsNullOrEmpty(val))
            {
                // When the setting is empty or missing, the default is stored as text and
                // returned; later reads parse the stored text.
                SetGlobalSetting("conntimeout", defaultVal.ToString(), "jalbelix");
                return defaultVal;
            }

            int.TryParse(val, out defaultVal);

            return defaultVal;
        }


        /// <summary>
        /// Gets the download timeout that should be used when downloading from JalbeLix.
        /// </summary>
        /// <param name="defaultVal">Default timeout to use.</param>
        /// <returns></returns>
        public int GetDownloadTimeout(int defaultVal)
        {
            // Mirrors GetConnectionTimeout, with its own key in the same category.
            var val = GetGlobalSetting("downloadtimeout", "jalbelix");
            if (String.IsNullOrEmpty(val))
            {
                SetGlobalSetting("downloadtimeout", defaultVal.ToString(), "jalbelix");
                return defaultVal;
            }

            int.TryParse(val, out defaultVal);

            return defaultVal;
        }


        /// <summary>
        /// Gets the registration website that should be used when logging into JalbeLix.
        /// </summary>
        /// <param name="url">Default registration URL to use.</param>
        /// <returns></returns>
        public string GetJalbeLixRegistrationUrl(string url)
        {
            // Same pattern with the registration key; once a value is stored, the caller's default
            // is no longer used.
            var jalbeLixUrl = GetGlobalSetting("registration", "jalbelix");
            if (!string.IsNullOrEmpty(jalbeLixUrl))
                return jalbeLixUrl;

            SetGlobalSetting("registration", url, "jalbelix");
            return url;
        }

        /// <summary>
        /// Gets an individual temp setting.
        /// </summary>
        /// <param name="settingKey"></param>
        /// <returns></returns>
        public string GetTempSetting(string settingKey)
        {
            var temp = ReadTempSettingsFile();
            // A missing file and a missing key both yield an empty string, so an unset key looks
            // the same as one set to empty.
            if (temp != null && temp.ContainsKey(settingKey))
                return temp[settingKey];
            return "";
        }

        /// <summary>
        /// Sets an individual temp setting.
        /// </summary>
        /// <param name="settingKey"></param>
        /// <param name="value"></param>
        public void SetTempSetting(string settingKey, string value)
        {
            // Read-modify-write of the whole file: existing entries are loaded, one key is added
            // or replaced, and everything is written back.
            var temp = ReadTempSettingsFile();
            if (temp == null)
            {
                temp = new Dictionary<string, string>();
            }

            temp[settingKey] = value;
            JsonConvert.SerializeObject(temp);
            // File.CreateText truncates any existing file, which is why the full dictionary is
            // written every time.
            using (StreamWriter file = File.CreateText(GetTempSettingsFilename()))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(file, temp);
            }
        }

        /// <summary>
        /// Gets all the temp settings.
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, string> GetTempSettings()
        {
            // Returns null, not an empty dictionary, when no temp settings file exists.
            return ReadTempSettingsFile();
        }

        private Dictionary<string, string> ReadTempSettingsFile()
        {
            var jsonFilename = GetTempSettingsFilename();
            if (File.Exists(jsonFilename))
            {
                // The file holds a flat JSON object that maps string keys to string values.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(jsonFilename));
            }

            return null;
        }

        private string GetTempSettingsFilename()
        {
            return Path.Combine(TempDirectory, "temp.settings");
        }

        /// <summary>
        /// Caches 1 value in memory for access later.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetCachedValue(string key, string value)
        {
            // Dictionary.Add throws ArgumentException if the key is already cached, so this method
            // cannot replace an existing value.
            cachedValues.Add(key, value);
        }

        /// <summary>
        /// Gets a cached value from memory and null if the key does not exist in memory cache.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetCachedValue(string key)
        {
            // A key stored with a null value and a key that was never cached both return null.
            if (cachedValues.ContainsKey(key))
                return cachedValues[key];
            return null;
        }

        public WorkflowSettings GetWorkflowSettings(IWorkflowInfo workflow)
        {
            // Workflow settings come from a single JSON file in the application directory, shared
            // by all profiles, and are loaded for the given workflow.
            return WorkflowSettings.Load(Path.Combine(ApplicationDirectory, "workflowSettings.json"), workflow);
        }
    }
}
