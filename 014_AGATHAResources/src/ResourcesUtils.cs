using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace AGATHA_Resources
{
    /// <summary>
    /// Shared helpers for files, folders, keyboard state, colours and brushes. Most of them can be
    /// called as extension methods too. The file and folder helpers touch no WPF type.
    /// </summary>
    public static class ResourcesUtils
    {
        /// <summary>
        /// The characters Windows does not allow in a file or folder name.
        /// </summary>
        private static readonly char[] IllegalNameCharacters = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        #region Keyboard

        public static bool IsControlPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }

        public static bool IsShiftPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift; }
        }

        #endregion

        #region Files and folders

        public static void OpenFolderInExplorer(string path)
        {
            Process.Start(new ProcessStartInfo("explorer.exe", "\"" + path + "\"") { UseShellExecute = true });
        }

        /// <summary>
        /// A file is shown selected in its folder; a folder is opened. Nothing happens when the
        /// path does not exist.
        /// </summary>
        public static void OpenFileOrFolderInExplorer(this string path)
        {
            if (File.Exists(path))
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true });
            }
            else if (Directory.Exists(path))
            {
                OpenFolderInExplorer(path);
            }
        }

        /// <summary>
        /// Writes text to a file named after title in the temp folder and opens it in Notepad.
        /// Returns false when the file could not be written or Notepad not started.
        /// </summary>
        public static bool OpenTextInNotepad(this string text, string title)
        {
            try
            {
                var name = new string((title ?? "Text").Select(c => IllegalNameCharacters.Contains(c) || c < 32 ? '_' : c).ToArray());
                var path = Path.Combine(Path.GetTempPath(), name + ".txt");
                File.WriteAllText(path, text ?? string.Empty);
                Process.Start(new ProcessStartInfo("notepad.exe", "\"" + path + "\"") { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when every character is plain ASCII.
        /// </summary>
        public static bool IsEnglish(string text)
        {
            return text == null || text.All(c => c <= 127);
        }

        /// <summary>
        /// Returns false, with the first offending character, when name holds a character that
        /// Windows does not allow in a file or folder name.
        /// </summary>
        public static bool CheckForIllegalCharacter(string name, out char illegalChar)
        {
            illegalChar = default(char);
            if (name == null) return true;
            foreach (var c in name)
            {
                if (c < 32 || IllegalNameCharacters.Contains(c))
                {
                    illegalChar = c;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that a file can be created and deleted in the folder.
        /// </summary>
        public static bool CheckWriteAccess(string path, out string error)
        {
            error = null;
            try
            {
                if (!Directory.Exists(path))
                {
                    error = "The folder '" + path + "' does not exist.";
                    return false;
                }
                var testFile = Path.Combine(path, Guid.NewGuid().ToString() + ".tmp");
                using (File.Create(testFile, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                error = "Unable to write to the folder '" + path + "'." + Environment.NewLine + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks that the content of the folder can be listed.
        /// </summary>
        public static bool CheckReadAccess(string path, out string error)
        {
            error = null;
            try
            {
                if (!Directory.Exists(path))
                {
                    error = "The folder '" + path + "' does not exist.";
                    return false;
                }
                Directory.EnumerateFileSystemEntries(path).FirstOrDefault();
                return true;
            }
            catch (Exception ex)
            {
                error = "Unable to read the folder '" + path + "'." + Environment.NewLine + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the folder exists or could be created.
        /// </summary>
        public static bool TryCreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Collections and numbers

        /// <summary>
        /// Removes the items one by one, last first, so that listeners get a Remove notice for
        /// each item instead of a Reset.
        /// </summary>
        public static void ClearObservableCollection<T>(this ObservableCollection<T> collection)
        {
            if (collection == null) return;
            while (collection.Count > 0)
            {
                collection.RemoveAt(collection.Count - 1);
            }
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static int FastRound(this double value)
        {
            return DataAccess.Utils.FastRound(value);
        }

        public static bool IsMinOrMax(this double value)
        {
            return DataAccess.Utils.IsMinOrMax(value);
        }

        #endregion

        #region Colours, brushes and text

        public static double GetPixelsPerDip(this System.Windows.Media.Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual).PixelsPerDip;
        }

        /// <summary>
        /// A frozen brush, so it can be used from any thread.
        /// </summary>
        public static Brush ToBrush(this Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        public static Pen ToPen(this Brush brush, double thickness = 1.0)
        {
            var pen = new Pen(brush, thickness);
            if (pen.CanFreeze) pen.Freeze();
            return pen;
        }

        /// <summary>
        /// The same colour with the given opacity (0 to 1).
        /// </summary>
        public static Color GetAlphaColor(this Color color, double alpha)
        {
            return Color.FromArgb(ToByte(alpha * 255), color.R, color.G, color.B);
        }

        /// <summary>
        /// The opaque colour seen when the colour is drawn with the given opacity over white.
        /// </summary>
        public static Color GetAlphaBlendedColor(this Color color, double alpha)
        {
            return Color.FromRgb(ToByte(color.R * alpha + 255 * (1 - alpha)),
                ToByte(color.G * alpha + 255 * (1 - alpha)),
                ToByte(color.B * alpha + 255 * (1 - alpha)));
        }

        /// <summary>
        /// A negative correction (down to -1) darkens the colour, a positive one (up to 1)
        /// lightens it; the alpha is kept.
        /// </summary>
        public static Color ChangeColorBrightness(this Color color, float correctionFactor)
        {
            double red = color.R;
            double green = color.G;
            double blue = color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, ToByte(red), ToByte(green), ToByte(blue));
        }

        public static System.Drawing.Color ToDrawingColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Reads "#AARRGGBB", "#RRGGBB" or a colour name; ColorToString writes "#AARRGGBB".
        /// </summary>
        public static Color StringToColor(string text)
        {
            return (Color)ColorConverter.ConvertFromString(text);
        }

        public static string ColorToString(Color color)
        {
            return color.ToString();
        }

        public static Typeface DefaultTypeface
        {
            get { return Typefaces.Normal; }
        }

        public static Typeface DefaultTypefaceBold
        {
            get { return Typefaces.Bold; }
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }

        /// <summary>
        /// Kept in a class of their own so that they are only made when first asked for.
        /// </summary>
        private static class Typefaces
        {
            public static readonly Typeface Normal = new Typeface(new FontFamily("Segoe UI"), System.Windows.FontStyles.Normal,
                System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);

            public static readonly Typeface Bold = new Typeface(new FontFamily("Segoe UI"), System.Windows.FontStyles.Normal,
                System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
        }

        #endregion
    }
}
