#region

using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace DataAccess.Configuration
{
    /// <summary>
    ///     This class handles reading and writing to the analysis_configuration.apt_config file, in xml format.
    /// </summary>
    public interface IConfigurationFile : IDisposable
    {
        /// <summary>
        /// Reads a setting. As in SetSetting and RemoveSetting, the category is optional. Use the
        /// Changed property to see whether edits are still waiting for Save or SaveAs.
        /// </summary>
        string GetSetting(string key, string category = null);
        /// <summary>
        /// Set the given key in the configuration.
        /// </summary>
        /// <param name="key">key in the config setting to change</param>
        /// <param name="value">the value to assign</param>
        void SetSetting(string key, string value, string category = null);

        /// <summary>
        /// Delete the given key in the configuration.
        /// </summary>
        /// <param name="key"></param>
        void RemoveSetting(string key, string category = null);

        /// <summary>
        /// Gets an enumerable of all settings in a given category.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        IEnumerable<KeyValuePair<string, string>> GetSettingsByCategory(string category);

        /// <summary>
        /// Save the configuration over the same file it was read from.
        /// </summary>
        void Save();

        /// <summary>
        /// Save the configuration to the specified stream.  The stream will not be closed.
        /// </summary>
        void SaveAs(Stream stream);

        /// <summary>
        /// Return a bool indicating whether the configuration file has changes since it was last saved.
        /// </summary>
        bool Changed { get; }

        /// <summary>
        /// Return the configuration as a simple series of key/value pairs.
        /// </summary>
        Dictionary<string, string> GetConfiguration();
    }
}
