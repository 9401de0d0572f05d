using DataAccess.CommonEventArgs;
using DataAccess.CommonEventArgs.EventHandlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Media;

namespace DataAccess
{
    /// <summary>
    /// This class was introduced for user colors. 
    /// Otherwise, user colors were cross-referenced individually to all files in the system, consuming more memory and taking longer to execute.
    /// </summary>
    public class UserColorManager : IDisposable
    {
        /// <summary>
        ///   String of color name. 
        /// </summary>
        public string UserColorsListName { get; set; }

        /// <summary>
        ///   String of file directory. 
        /// </summary>
        public string UserColorFilePath { get; set; }

        /// <summary>
        /// Add to user color list.
        /// </summary>
        /// <param name="userColorFilePath">This is the user color file path.</param>
        /// <param name="userColorsListName">This is the user color list name.</param>
        /// <param name="values">This is the value that will be assigned to the user color.</param>
        /// <param name="color">This is the color that will be displayed.</param>
        public void AddToUserColorsList(string userColorFilePath, string userColorsListName, IEnumerable<string> values, Color color)
        {
            // Eviction saves to the file path the list was loaded for.
            var userColorsList = GetOrCreateUserColorsList(userColorFilePath, userColorsListName);
            // Entries for these samples are removed first. Equality includes the colour, so adding
            // the same sample with a new colour would otherwise leave two entries.
            userColorsList.Values.RemoveWhere((a) => values.Contains(a.SampleName));
            
            foreach (var item in values)
            {
                var userColors = new UserColors() { SampleName = item, UserColor = color, };
                userColorsList.Values.Add(userColors);
            }
            userColorsList.IsDirty = true;
            // Setting the entry again also restarts its sliding expiry.
            SetCache(userColorsList);
        }

        /// <summary>
        /// Remove from user color list.
        /// </summary>
        /// <param name="userColorFilePath">This is the user color file path.</param>
        /// <param name="userColorsListName">This is the user color list name.</param>
        /// <param name="values">This is the value that will be assigned to the user color.</param>
        public void RemoveFromUserColorList(string userColorFilePath, string userColorsListName, IEnumerable<string> values)
        {
            var userColorsList = GetOrCreateUserColorsList(userColorFilePath, userColorsListName);
            userColorsList.Values.RemoveWhere((a) => values.Contains(a.SampleName));
            userColorsList.IsDirty = true;
            SetCache(userColorsList);
        }

        private void SetCache(UserColorsList userColorsList)
        {
            // Entries are keyed by file path and list name, so lists with the same name but
            // different files have separate entries. When an entry is evicted or removed after 5
            // idle minutes, the callback saves it if it is dirty.
            MemoryCache.Default.Set(CacheKey(userColorsList.FilePath, userColorsList.Name), userColorsList, new CacheItemPolicy()
            {
                RemovedCallback = OnUserColorUnloaded,
                SlidingExpiration = TimeSpan.FromMinutes(5),
            });
        }

        private static string CacheKey(string filePath, string listName)
        {
            return filePath + "|" + listName;
        }

        /// <summary>
        /// Method to create user color list.
        /// </summary>
        /// <param name="userColorFilePath">This is the user color file path.</param>
        /// <param name="userColorsListName">This is the user color list name.</param>
        /// <returns>Retuns a user color list.</returns>
        public UserColorsList GetOrCreateUserColorsList(string userColorFilePath, string userColorsListName)
        {
            this.UserColorsListName = userColorsListName;
            UserColorFilePath = userColorFilePath;

            UserColorsList userColorsList;
            if ((userColorsList = MemoryCache.Default.Get(CacheKey(UserColorFilePath, UserColorsListName)) as UserColorsList) == null)
            {
                if (File.Exists(UserColorFilePath))
                {
                    // Load closes the stream. If the file cannot be read, it gives an empty list
                    // that is not marked dirty.
                    userColorsList = UserColorsList.Load(UserColorsListName, File.OpenRead(UserColorFilePath));
                    userColorsList.IsDirty = false;
                }
                else
                {
                    userColorsList = new UserColorsList(UserColorsListName, new HashSet<UserColors>());
                    // A list with no file is marked dirty, so the file is created on the next save
                    // or eviction.
                    userColorsList.IsDirty = true;
                }
                userColorsList.FilePath = UserColorFilePath;
                this.SetCache(userColorsList);
            }
            return userColorsList;
        }

        /// <summary>
        /// Runs for expiry and for explicit removal alike, which makes MemoryCache.Remove act as a
        /// save.
        /// </summary>
        private void OnUserColorUnloaded(CacheEntryRemovedArguments arg)
        {
            var value = arg.CacheItem.Value as UserColorsList;
            if (value != null)
            {
                if (value.IsDirty)
                {
                    SaveUserColorsList(value);
                }
            }
        }

        private void SaveUserColorsList(UserColorsList userColorsList)
        {
            if (userColorsList == null || userColorsList.LoadFailed) return;
            var filePath = userColorsList.FilePath ?? UserColorFilePath;
            // FileMode.Create replaces the whole file with the current set.
            using (var userColorsStream = File.Open(filePath, FileMode.Create))
            {
                userColorsList.WriteToStream(userColorsStream, userColorsList.Values, filePath);
                userColorsList.IsDirty = false;
            }
        }

        /// <summary>
        /// Method to save user color changes.
        /// </summary>
        public void SaveAllChanges()
        {
            if (UserColorsListName == null)
            {
                return;
            }
            var userColorsList = MemoryCache.Default.Get(CacheKey(UserColorFilePath, UserColorsListName)) as UserColorsList;
            if (userColorsList != null)
            {
                if (userColorsList.IsDirty)
                {
                    SaveUserColorsList(userColorsList);
                }
            }
        }

        public void Dispose()
        {
            if(UserColorsListName==null)
            {
                return;
            }
            // Removing the entry fires OnUserColorUnloaded, which saves a dirty list.
            // SaveAllChanges then finds no cached entry.
            MemoryCache.Default.Remove(CacheKey(UserColorFilePath, UserColorsListName));
            this.SaveAllChanges();
        }
    }


    /// <summary>
    /// Class blue print for color object.
    /// </summary>
    public class UserColors
    {
        /// <summary>
        ///   File name of CEL file of the current analysis session. 
        /// </summary>
        public string SampleName { get; set; }

        /// <summary>
        ///   User-Assigned color of the CEL file to be used in analysis. 
        /// </summary>
        public Color UserColor { get; set; }

        /// <summary>
        ///   String of user-assigned color value of the CEL file to be used in analyzing. 
        /// </summary>
        public string ColorHex { get; set; }

        /// <summary>
        ///   String of user-assigned color name of the CEL file to be used in analyzing. 
        /// </summary>
        public string ColorName { get; set; }

        /// <summary>
        ///   True if color assigned is valid, False if invalid for analysis. 
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// This overrides the object class method.
        /// </summary>
        /// <param name="obj">Object variable.</param>
        /// <returns>Return a boolean of comparison.</returns>
        public override bool Equals(object obj)
        {
            var color = obj as UserColors;
            return color != null && color.SampleName == SampleName &&
                   color.UserColor == UserColor;
        }

        /// <summary>
        /// This overrides the object class method.
        /// </summary>
        /// <returns>Return an int of color hash code.</returns>
        public override int GetHashCode()
        {
            // Consistent with Equals because it uses the same two fields. A null SampleName throws
            // here.
            return SampleName.GetHashCode() ^ UserColor.GetHashCode();
        }
    }

    /// <summary>
    /// Class blue print for color list object.
    /// </summary>
    public class UserColorsList
    {
        /// <summary>
        /// The Color List Name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///   User-Assigned color list. 
        /// </summary>
        public HashSet<UserColors> Values { get; internal set; }

        /// <summary>
        /// Property to check if it's a dirty transaction.
        /// </summary>
        internal bool IsDirty { get; set; }

        internal string FilePath { get; set; }

        internal bool LoadFailed { get; set; }

        internal UserColorsList(string name, HashSet<UserColors> values)
        {
            Name = name;
            Values = values;
        }

        /// <summary>
        /// File read for user color list.
        /// </summary>
        /// <param name="name">Color name to read.</param>
        /// <param name="stream">File to read stream.</param>
        /// <returns>Returns the read color list.</returns>
        public static UserColorsList Load(string name, Stream stream)
        {
            try
            {
                using (stream)
                {
                    return new UserColorsList(name, LoadValues(stream));
                }
            }
            catch
            {
                return new UserColorsList(name, new HashSet<UserColors>()) { LoadFailed = true };
            }
        }

        /// <summary>
        /// File read for user color list.
        /// </summary>
        /// <param name="stream">File to read stream.</param>
        /// <param name="procChanged">Indicator of the proccesing.</param>
        /// <returns>Returns the read color list.</returns>
        public static HashSet<UserColors> LoadValues(Stream stream, ProgressChangedEventHandler procChanged = null)
        {
            using (var sr = new StreamReader(Utils.DeserializeStream(stream)))
            {
                Dictionary<string, string> headers;
                // The line returned after the skipped headers must be the column header line.
                var line = Utils.SkipHeaders(sr, out headers);
                // Header check 
                var cols = line.Split('\t');
                // There must be exactly two tab-separated columns, and the second must be named
                // user_color in any case. The first column's name is not checked.
                if (cols.Length != 2)
                    throw new Exception("An error occurred while reading user colors list:\nInvalid Columns");
                if (!cols[1].Equals("user_color", StringComparison.OrdinalIgnoreCase))
                    throw new Exception(string.Format("An error occurred while reading user colors list:\nThe column \"{0}\" cannot be found or in wrong order.", "User"));
                var hash = new HashSet<UserColors>();

                while (!sr.EndOfStream)
                {
                    var data = sr.ReadLine();
                    if (!string.IsNullOrEmpty(data))
                    {
                        var row = data.Split('\t');
                        // Rows that do not have exactly two fields are skipped without an error.
                        if (row.Length == 2)
                        {
                            var uc = new UserColors()
                            {
                                SampleName = row[0],
                                UserColor = Utils.GetColorByHexValue(row[1])
                            };
                            hash.Add(uc);
                        }
                    }
                }
                return hash;
            }
        }

        /// <summary>
        /// Method to assign the user color to corresponding CEL file.
        /// </summary>
        /// <param name="stream">Variable that will read the selected file path.</param>
        /// <param name="values">The values will collect from CEL_Files and cross check to Color List.</param>
        /// <param name="filePath">Variable that will read the selected file path.</param>
        /// <param name="procChanged"> utilised by control to show progress bar</param>
        public void WriteToStream(Stream stream, IEnumerable<UserColors> values, string filePath,
            ProgressChangedEventHandler procChanged = null)
        {
            var xRow = new List<UserColors>();

            // A header row goes first so that LoadValues' header check accepts the file.
            var row = new UserColors()
            {
                SampleName = "cel_files",
                ColorHex = "user_color",
                IsValid = true
            };
            xRow.Add(row);

            foreach (var userColor in values)
            {
                row = new UserColors()
                {
                    SampleName = userColor.SampleName,
                    ColorHex = userColor.UserColor.ToString(),
                    IsValid = Utils.IsSupportedColor(userColor.ColorHex),
                };
                xRow.Add(row);
            }

            // Each row becomes "name\tcolour\r\n", with the header row first.
            var serverResponse = xRow.Aggregate(new StringBuilder(), (sb, p) => sb.AppendFormat("{0}\t{1}\r\n",
                                                         p.SampleName,
                                                         p.ColorHex),
                                 sb => sb.ToString());

            using (var sw = new StreamWriter(stream))
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, serverResponse);
                sw.Write(serverResponse);
            }
        }
    }
}
