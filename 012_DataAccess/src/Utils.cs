/*
 * Static helpers shared across the data layer: parsing and formatting of numbers, booleans, enums
 * and colors with the fixed EnglishCulture, so results do not depend on the machine's locale. The
 * generic TryParse picks a typed parser by T and falls back to ConvertValue for any other type.
 * Text-file helpers read header lines, split quoted fields and match wildcard patterns.
 * EncodeHashSet and DecodeHashSet form a pair that must keep the same layout: a count, then
 * strings, gzip-compressed and base-64 encoded. The color members share two palette arrays built
 * on first use, and the last methods check sex counts in a reference model file and compare lists
 * of file names.
 */
using DataAccess.Constants;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media;
using DataAccess.Hdf5;
using Zensaro.Data.Hdf5;
using DataAccess.Interfaces;

namespace DataAccess
{
    public static class Utils
    {
        /// <summary>
        /// Default count used by the rounding methods: decimal places for values of magnitude 1 or
        /// more, significant digits below 1.
        /// </summary>
        public const int PRECISION = 3;

        /// <summary>
        /// The second argument (useUserOverride = false) stops the user's regional settings from
        /// changing separators, so "1.5" always parses with '.' as the decimal point.
        /// </summary>
        public static readonly CultureInfo EnglishCulture = new CultureInfo("en-US", false);

        #region Numeric Conversion

        public static bool TryParseFloat(string s, out float f)
        {
            return TryParseFloat(s, out f, false);
        }

        /// <summary>
        /// Empty or null input returns false with f = 0 before float.TryParse is called. The length
        /// check runs only when checkFloatLength is true.
        /// </summary>
        public static bool TryParseFloat(string s, out float f, bool checkFloatLength)
        {
            if (string.IsNullOrEmpty(s) || (checkFloatLength && !CheckFloatLength(s)))
            {
                f = 0;
                return false;
            }

            return float.TryParse(s, NumberStyles.Float, EnglishCulture, out f);
        }

        //CN string table exceeds float limit for mantissa: expectation is 7.
        //String s variable needs to be at most 7 characters when '-' random characters are removed.
        //For example -2.138639e-008 must be converted to 2.138639e-08
        private static bool CheckFloatLength(string s)
        {
            // Digits, the exponent letter and exponent digits all count; only '-', '.' and spaces
            // are skipped. For example "-1.5" counts 2 and passes, while "12345.678" counts 8 and
            // fails.
            return s.Count(c => c != '-' && c != '.' && c != ' ') <= 7;
        }

        /// <summary>
        /// NumberStyles.Number allows thousands separators, so "1,234" parses as 1234 under the
        /// en-US culture.
        /// </summary>
        public static bool TryParseLong(string s, out long l)
        {
            if (string.IsNullOrEmpty(s))
            {
                l = 0;
                return false;
            }

            return long.TryParse(s, NumberStyles.Number, EnglishCulture, out l);
        }

        public static bool TryParseDouble(string s, out double d)
        {
            if (string.IsNullOrEmpty(s))
            {
                d = 0;
                return false;
            }

            return double.TryParse(s, NumberStyles.Float, EnglishCulture, out d);
        }

        /// <summary>
        /// Same rules as TryParseLong but limited to the int range; an out-of-range value makes
        /// int.TryParse return false.
        /// </summary>
        public static bool TryParseInt(string s, out int i)
        {
            if (string.IsNullOrEmpty(s))
            {
                i = 0;
                return false;
            }

            return int.TryParse(s, NumberStyles.Number, EnglishCulture, out i);
        }

        /// <summary>
        /// bool.TryParse accepts "true" and "false" in any case with surrounding white space, but
        /// not "1" or "yes".
        /// </summary>
        public static bool TryParseBool(string s, out bool b)
        {
            if (string.IsNullOrEmpty(s))
            {
                b = false;
                return false;
            }
            return bool.TryParse(s, out b);
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings such as "2", even when no member has that
        /// value.
        /// </summary>
        public static bool TryParseEnum<T>(string s, out T value, bool ignoreCase = true) where T : struct
        {
            if (string.IsNullOrEmpty(s))
            {
                value = default(T);
                return false;
            }
            return Enum.TryParse<T>(s, ignoreCase, out value);
        }

        /// <summary>
        /// Only FormatException is turned into false; other exceptions from the converter reach the
        /// caller.
        /// </summary>
        public static bool TryParseColor(string input, out Color value)
        {
            value = default(Color);
            if (string.IsNullOrEmpty(input)) return false;
            object o;
            try
            {
                // ColorConverter accepts both named colors such as "Red" and hex forms such as
                // "#FFFF0000".
                o = ColorConverter.ConvertFromString(input);
            }
            catch (FormatException)
            {
                return false;
            }
            if (o == null) return false;
            value = (Color)o;
            return true;
        }

        /// <summary>
        /// Dispatches on typeof(T) to the typed parsers above, then boxes the result back into T
        /// with Convert.ChangeType. Any other type goes to ConvertValue, which turns null into
        /// default(T) and returns true.
        /// </summary>
        public static bool TryParse<T>(string input, out T value)
        {
            value = default(T);
            // The string branch always succeeds, even for null input.
            if (typeof(T) == typeof(string))
            {
                value = (T)Convert.ChangeType(input, typeof(T));
                return true;
            }
            else if (typeof(T) == typeof(bool))
            {
                bool b;
                if (!TryParseBool(input, out b)) return false;
                value = (T)Convert.ChangeType(b, typeof(T));
                return true;
            }
            else if (typeof(T) == typeof(int))
            {
                int i;
                if (!TryParseInt(input, out i)) return false;
                value = (T)Convert.ChangeType(i, typeof(T));
                return true;
            }
            else if (typeof(T) == typeof(long))
            {
                long l;
                if (!TryParseLong(input, out l)) return false;
                value = (T)Convert.ChangeType(l, typeof(T));
                return true;
            }
            else if (typeof(T) == typeof(float))
            {
                float f;
                if (!TryParseFloat(input, out f)) return false;
                value = (T)Convert.ChangeType(f, typeof(T));
                return true;
            }
            else if (typeof(T) == typeof(double))
            {
                double d;
                if (!TryParseDouble(input, out d)) return false;
                value = (T)Convert.ChangeType(d, typeof(T));
                return true;
            }
            else if (typeof(T) == typeof(Color))
            {
                Color c;
                if (!TryParseColor(input, out c)) return false;
                value = (T)Convert.ChangeType(c, typeof(T));
                return true;
            }
            else if (typeof(T).IsEnum)
            {
                // Enum.Parse ignores case here; every exception is caught and reported as false,
                // so invalid or undefined names never throw.
                if (string.IsNullOrEmpty(input)) return false;
                try
                {
                    var e = Enum.Parse(typeof(T), input, true);
                    value = (T)Convert.ChangeType(e, typeof(T));
                    return true;
                }
                catch (ArgumentNullException) { }
                catch (ArgumentException) { }
                catch (Exception) { }
                return false;
            }
            else
            {
                // The string itself is the source object, so ConvertValue may succeed through a
                // direct cast, IConvertible or the string's TypeConverter.
                return ConvertValue(input, out value);
            }
        }

        /// <summary>
        /// Tries three routes in order: a direct cast when the object already is a T, then
        /// Convert.ChangeType for IConvertible types, then a TypeConverter for the source object's
        /// type. Null input counts as success with default(T).
        /// </summary>
        public static bool ConvertValue<T>(object objValue, out T value)
        {
            if (objValue == null)
            {
                value = default(T);
                return true;
            }
            if (objValue is T)
            {
                value = (T)objValue;
                return true;
            }
            try
            {
                // Catches only the three exceptions ChangeType raises for unsupported or bad
                // values; anything else propagates.
                value = (T)Convert.ChangeType(objValue, typeof(T));
                return true;
            }
            catch (InvalidCastException) { }
            catch (FormatException) { }
            catch (OverflowException) { }
            try
            {
                // The converter is looked up for the source value, not for T, so CanConvertTo asks
                // whether the source type can produce T.
                TypeConverter tc = TypeDescriptor.GetConverter(objValue);
                if (tc.CanConvertTo(typeof(T)))
                {
                    value = (T)tc.ConvertTo(objValue, typeof(T));
                    return true;
                }
            }
            catch (NotSupportedException) { }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Strings are returned as they are; bool, int, long, float and double are formatted with
        /// EnglishCulture, and any other type uses its own ToString under the current culture.
        /// </summary>
        public static string ConvertToString(object obj)
        {
            if (obj==null) return null;
            if (obj is string) return (string)obj;
            if (obj is bool) return ((bool)obj).ToString(EnglishCulture);
            if (obj is int) return ((int)obj).ToString(EnglishCulture);
            if (obj is long) return ((long)obj).ToString(EnglishCulture);
            if (obj is float) return ((float)obj).ToString(EnglishCulture);
            if (obj is double) return ((double)obj).ToString(EnglishCulture);
            return obj.ToString();
        }        

        /// <summary>
        /// All exceptions, including access and sharing errors, are swallowed, so the caller cannot
        /// tell whether the file was removed.
        /// </summary>
        public static void TryDeleteFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                }
            }
            catch { }
        }

        /// <summary>
        /// With recursive false, a directory that is not empty makes Directory.Delete throw, which
        /// is swallowed, and the folder stays.
        /// </summary>
        public static void TryDeleteFolder(string path, bool recursive = false)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, recursive);
                }
            }
            catch { }
        }

        /// <summary>
        /// Splits on separator only outside double quotes; each quote character toggles the quoted
        /// state. For a,"b,c",d with ',' the result is a, b,c and d. Quotes are dropped unless
        /// keepQuotes is true. A null line throws on line.Length.
        /// </summary>
        public static List<string> ParseLine(string line, char separator, bool keepQuotes = false)
        {
            List<string> list = new List<string>();
            // Each input character adds at most one buffer entry, so line.Length is always large
            // enough.
            char[] tempBuffer = new char[line.Length];
            int tempBufferCount = 0;
            bool inQuotes = false;

            foreach (var c in line)
            {
                // A pair "" toggles twice and, without keepQuotes, adds nothing to the field.
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    if (keepQuotes)
                        tempBuffer[tempBufferCount++] = c;
                }
                else if (!inQuotes && c == separator)
                {
                    list.Add(new string(tempBuffer, 0, tempBufferCount));
                    tempBufferCount = 0;
                }
                else
                {
                    tempBuffer[tempBufferCount++] = c;
                }
            }

            // The last field has no trailing separator, so it is added after the loop; an empty
            // line gives a list with one empty string.
            list.Add(new string(tempBuffer, 0, tempBufferCount));
            return list;
        }

        /// <summary>
        /// Returns an empty string when the file could be opened for writing, otherwise an error
        /// message. A probe file that did not exist before the call is then deleted, and delete
        /// errors are ignored; an existing file is kept.
        /// </summary>
        public static string TryToWrite(string FilePath)
        {
            string message = string.Format("File '{0} cannot be created!'", FilePath);
            // Checked before opening, because File.OpenWrite creates the file and would make it
            // look as if it had existed.
            bool existed = File.Exists(FilePath);

            FileStream output = null;

            try
            {
                // Succeeds for an existing file without truncating it, and creates the file when
                // it is missing.
                output = File.OpenWrite(FilePath);
                message = string.Empty;
            }
            catch (Exception e)
            {
                message += " " + e.Message;
            }
            finally
            {
                try
                {
                    if (output != null)
                        output.Close();

                    // Runs whether or not the open succeeded; deletes only a file this call may
                    // have created.
                    if (!existed && !string.IsNullOrEmpty(FilePath))
                        File.Delete(FilePath);
                }
                catch { }
            }
            return message;
        }

        /// <summary>
        /// Reads lines while they start with '#' or are empty and returns the first other line, so
        /// the caller gets the first data row already read. If the stream ends first, the last line
        /// read is returned, or string.Empty when the stream is empty.
        /// </summary>
        public static string SkipHeaders(StreamReader reader, out Dictionary<string, string> headers)
        {
            string line = string.Empty;
            headers = new Dictionary<string, string>();

            while (!reader.EndOfStream)
            {
                line = reader.ReadLine();

                if (!line.StartsWith("#") && line != string.Empty) { break; }
                else if (line.StartsWith("#%") && line.Length > 2)
                {
                    // Only "#%key=value" lines are kept. SplitString cuts at the first '=', so the
                    // value may contain '='; a later duplicate key overwrites the earlier one.
                    string[] parameter = SplitString(line.Substring(2), '=');
                    if (parameter.Length == 2) headers[parameter[0]] = parameter[1];
                }
            }
            return line;
        }

        /// <summary>
        /// Same loop as SkipHeaders, adding "##" lines to comments with the two marks removed.
        /// Blank or white-space comments are skipped.
        /// </summary>
        public static string SkipHeadersWithComments(StreamReader reader, out Dictionary<string, string> headers,
            out List<string> comments)
        {
            string line = string.Empty;
            headers = new Dictionary<string, string>();
            comments = new List<string>();

            while (!reader.EndOfStream)
            {
                line = reader.ReadLine();

                if (!line.StartsWith("#") && line != string.Empty)
                    break;

                // "#%" is checked first, so a "##" line can never be read as a parameter.
                if (line.StartsWith("#%") && line.Length > 2)
                {
                    string[] parameter = SplitString(line.Substring(2), '=');
                    if (parameter.Length == 2) 
                        headers[parameter[0]] = parameter[1];
                }
                else if(line.StartsWith("##")) //this is end user comment
                {
                    var comment = line.Substring(2);
                    if(!string.IsNullOrWhiteSpace(comment))
                    {
                        comments.Add(comment);
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// Returns one element when c is absent and at most two otherwise; for "a=b=c" with '=' the
        /// result is "a" and "b=c".
        /// </summary>
        public static string[] SplitString(string s, char c)
        {
            var index = s.IndexOf(c);
            return index < 0
                ? new[] { s }
                : new[] { s.Substring(0, index), s.Substring(index + 1, s.Length - index - 1) };
        }

        /// <summary>
        /// Returns true on the first pattern that matches the whole value, ignoring case; with no
        /// patterns it returns false. Example: "*.cel" matches "A.CEL".
        /// </summary>
        public static bool PassSearchPattern(string value, params string[] searchPatterns)
        {
            foreach (string searchPattern in searchPatterns)
            {
                // Escape first, then turn the escaped "\*" and "\?" back into ".*" and ".", so
                // other regex characters in the pattern match literally.
                var regex = new Regex(
                  "^" + Regex.Escape(searchPattern).
                  Replace("\\*", ".*").
                  Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                if (regex.IsMatch(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a case-insensitive whole-string matcher for a wildcard pattern, using plain
        /// string tests for the common shapes and a regex otherwise. A null or empty pattern
        /// matches only null or empty strings.
        /// </summary>
        public static Predicate<string> GetStringPredicate(string pattern)
        {
            if(string.IsNullOrEmpty(pattern))
            {
                return s => string.IsNullOrEmpty(s);
            }

            // Collapsing repeated stars keeps the star count below meaningful; "**abc" becomes
            // "*abc" and takes the EndsWith path.
            while (pattern.Contains("**"))
            {
                pattern = pattern.Replace("**", "*");
            }

            // A single star in the middle, such as "a*b", fits none of the branches below and
            // falls through to the regex.
            var starCount = pattern.Count(c => c == '*');
            if (starCount==0)
            {
                return s => pattern.Equals(s, StringComparison.OrdinalIgnoreCase);
            }
            else if (starCount==1)
            {
                if(pattern=="*")
                {
                    return s => true;
                }
                else if (pattern.StartsWith("*"))
                {
                    string searchPattern = pattern.Substring(1, pattern.Length - 1);
                    return s => s.EndsWith(searchPattern, StringComparison.OrdinalIgnoreCase);
                }
                else if (pattern.EndsWith("*"))
                {
                    string searchPattern = pattern.Substring(0, pattern.Length - 1);
                    return s => s.StartsWith(searchPattern, StringComparison.OrdinalIgnoreCase);
                }
            }
            else if(starCount==2 && pattern.Length > 2)
            {
                if(pattern.StartsWith("*") && pattern.EndsWith("*"))
                {
                    // Removes the first and last star; "*abc*" becomes "abc" and the predicate
                    // tests containment.
                    string searchPattern = pattern.Substring(1, pattern.Length - 1);
                    searchPattern = searchPattern.Substring(0, searchPattern.Length - 1);
                    return s => s.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }

            // Same wildcard-to-regex translation as PassSearchPattern, built once and captured by
            // the returned predicate.
            var regex = new Regex(
                 "^" + Regex.Escape(pattern).
                 Replace("\\*", ".*").
                 Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            return s => regex.IsMatch(s);
        }

        /// <summary>
        /// NaN becomes an empty string. Magnitudes from 0.001 up, and exact zero (the only value
        /// below Single.Epsilon), use the default current-culture format.
        /// </summary>
        public static string FloatToString(float value)
        {
            if (float.IsNaN(value)) 
                return string.Empty;

            float level = Math.Abs(value);

            if (level >= 0.001 || level < Single.Epsilon)
                return value.ToString();

            // Small nonzero values use scientific notation with two decimals: 0.000123f gives
            // "1.23E-04".
            return value.ToString("0.00E-00");
        }

        public static string RoundDoubleToString(double value)
        {
            if (double.IsNaN(value))
                return string.Empty;
            return RoundDouble(value).ToString();
        }

        public static string RoundFloatToString(this float value)
        {
            if (float.IsNaN(value)) 
                return string.Empty;
            return RoundFloat(value).ToString();
        }

        public static string RoundFloatToStringEnglishCulture(float value)
        {
            if (float.IsNaN(value)) return string.Empty;
            return RoundFloat(value).ToString(DataAccess.Utils.EnglishCulture);
        }

        /// <summary>
        /// For |value| &lt; 1, precision means significant digits; otherwise it means decimal
        /// places. With 3, 12.34567 becomes 12.346 and 0.0012345 becomes 0.00123.
        /// </summary>
        public static float RoundFloat(this float value, int precision = Utils.PRECISION)
        {
            if (Math.Abs(value) < 1)
            {
                return (float)RoundToSignificantDigits(value, precision);
            }
            return (float)Math.Round(value, precision);
        }

        /// <summary>
        /// Scales d to a fraction in [0.1, 1), rounds it, then scales back. For 0.0012345, Log10 is
        /// about -2.9, floor plus one gives -2, the scale is 0.01, 0.12345 rounds to 0.123 and the
        /// result is 0.00123.
        /// </summary>
        private static double RoundToSignificantDigits(double d, int precision = Utils.PRECISION)
        {
            // Needed because Log10(0) is negative infinity, which would turn the result into NaN.
            if (d == 0) return 0;
            double leftSideDigits = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return leftSideDigits * Math.Round(d / leftSideDigits, precision);
        }

        public static double RoundDouble(double value, int precision = Utils.PRECISION)
        {
            if (Math.Abs(value) < 1)
            {
                return RoundToSignificantDigits(value, precision);
            }
            return Math.Round(value, precision);
        }

        /// <summary>
        /// Rounds halves away from zero by adding or subtracting 0.5 and then truncating: 2.5 gives
        /// 3 and -2.5 gives -3, unlike Math.Round's default, which gives 2 and -2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastRound(double value)
        {
            if (value >= 0.0)
                return (int)(((value) + 0.5));
            else
                return (int)(((value) - 0.5));
        } 

        /// <summary>
        /// Unlike TryParseInt, this uses int.TryParse without a culture, so the current culture
        /// applies, and failure returns defaultValue instead of false.
        /// </summary>
        public static int StringToInt(string s, int defaultValue = 0)
        {
            int i;
            if (!string.IsNullOrWhiteSpace(s) && int.TryParse(s, out i))
                return i;
            return defaultValue;
        }

        public static bool StringToBool(string s, bool defaultValue = false)
        {
            bool b;
            if (!string.IsNullOrWhiteSpace(s) && bool.TryParse(s, out b))
                return b;
            return defaultValue;
        }

        /// <summary>
        /// Tries to open the file for exclusive read-write access and closes it at once.
        /// </summary>
        public static bool IsFileLocked(string filePath)
        {
            bool isLocked = false;

            FileStream stream = null;

            try
            {
                stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                isLocked = false;
            }
            catch (IOException)
            {
                // Every IOException counts as locked, including FileNotFoundException for a
                // missing file; UnauthorizedAccessException is not caught and reaches the caller.
                isLocked = true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return isLocked;
        }

        #endregion

        public delegate void SetCancellable(bool allowCancel);

        /// <summary>
        /// Runs action while holding a named system mutex, so callers in other processes using the
        /// same name are serialized. Any exception from waiting, the action or the release counts
        /// as a failed attempt, and the action may run again; the maxRetryCount-th failure is
        /// rethrown, so the default allows three attempts.
        /// </summary>
        public static void MutexLock(Action action, string mutexName, int maxRetryCount = 3)
        {
            int numRetried = 0;
            while (true)
            {
                try
                {
                    using (Mutex mutex = new Mutex(false, mutexName))
                    {
                        // Blocks without a timeout until the mutex is free.
                        mutex.WaitOne();
                        try
                        {
                            action();
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A maxRetryCount of 1 or less rethrows the first failure.
                    numRetried++;
                    if (numRetried >= maxRetryCount)
                        throw e;
                }
            }
        }

        /// <summary>
        /// Decodes a zipped base-64 encoded HashSet
        /// </summary>
        /// <param name="zipBase64String"></param>
        /// <param name="decodeIntoUpperCase"></param>
        /// <returns></returns>
        public static HashSet<string> DecodeHashSet(string zipBase64String, bool decodeIntoUpperCase)
        {
            // Reverses EncodeHashSet: base-64 decode, gunzip, read an Int32 count and then that
            // many length-prefixed strings. Null or white-space input gives an empty set, which
            // also matches the string.Empty that EncodeHashSet returns for an empty set.
            var hash = new HashSet<string>();

            if (!string.IsNullOrWhiteSpace(zipBase64String))
            {
                byte[] fileBytes = Convert.FromBase64String(zipBase64String);
                using (var stream = new MemoryStream(fileBytes))
                using (var gZipDecompress = new GZipStream(stream, CompressionMode.Decompress))
                using (var bufferedStream = new BufferedStream(gZipDecompress))
                using (var reader = new BinaryReader(bufferedStream))
                {
                    // A truncated or corrupt stream makes BinaryReader throw rather than return a
                    // partial set.
                    int hashSetSize = reader.ReadInt32();
                    for (int i = 0; i < hashSetSize; i++)
                    {
                        hash.Add(decodeIntoUpperCase ? reader.ReadString().ToUpper() : reader.ReadString());
                    }
                    // Duplicates shrink the set below the stored count, for example "a" and "A"
                    // when decodeIntoUpperCase is true, and then this throws.
                    if (hashSetSize != hash.Count)
                    {
                        throw new Exception("count doesn't match the expected number of count");
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// Return a zipped base-64 encoded version of the passed in HashSet
        /// </summary>
        /// <param name="hashset"></param>
        /// <returns></returns>
        public static string EncodeHashSet(HashSet<string> hashset)
        {
            // An empty set is encoded as string.Empty rather than a compressed zero count; a null
            // set throws.
            if (hashset.Count == 0)
                return string.Empty;

            using (var ms = new MemoryStream())
            {
                // These writers must be disposed before ms.ToArray, because disposing flushes the
                // buffer and writes the gzip trailer; ToArray still works on the closed
                // MemoryStream.
                using (var gZipCompress = new GZipStream(ms, CompressionMode.Compress))
                using (var bufferedStream = new BufferedStream(gZipCompress))
                using (var writer = new BinaryWriter(bufferedStream))
                {
                    writer.Write(hashset.Count);
                    foreach (var item in hashset)
                    {
                        writer.Write(item);
                    }
                }
                // Item order follows the set's enumeration order, which DecodeHashSet does not
                // depend on.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string EncodeBytes(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static byte[] DecodeBytes(string encodedBase64String)
        {
            return Convert.FromBase64String(encodedBase64String);
        }

        /// <summary>
        /// Exact comparison with the two extreme doubles only; nearby values and infinities return
        /// false.
        /// </summary>
        public static bool IsMinOrMax(double value)
        {
            return value == Double.MinValue || value == Double.MaxValue ? true : false;
        }

        /// <summary>
        /// Removes startWith from the front of source only when it is there, ignoring case by
        /// default, and reports whether source changed. Null or empty source returns false without
        /// change.
        /// </summary>
        public static bool TrimStart(string startWith, ref string source, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            if (!string.IsNullOrEmpty(source) && source.StartsWith(startWith, comparison))
            {
                source = source.Substring(startWith.Length, source.Length - startWith.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of TrimStart for the end of source: with "CEL" and "a.cel", source becomes "a."
        /// and the method returns true.
        /// </summary>
        public static bool TrimEnd(string endWith, ref string source, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {

            if (!string.IsNullOrEmpty(source) && source.EndsWith(endWith, comparison))
            {
                source = source.Substring(0, source.Length - endWith.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns input unchanged when either argument is null or the suffix does not match.
        /// EndsWith here is case-sensitive and uses the current culture.
        /// </summary>
        public static string TrimEnd(string input, string suffixToRemove)
        {
            if (input != null && suffixToRemove != null && input.EndsWith(suffixToRemove))
            {
                return input.Substring(0, input.Length - suffixToRemove.Length);
            }

            return input;
        }

        /// <summary>
        /// A fixed 2.5 units per character, so "abcd" estimates to 10.
        /// </summary>
        public static double EstimateStringWidth(string s)
        {
            return s.Length * 2.5;
        }

        // Version support utils
        public static bool IsVersionSupported(string version)
        {
            // The version is lowercased before lookup; a null version throws.
            return AppConstants.CURRENT_SUPPORTED_VERSIONS.Contains(version.ToLower());
        }

        // Color Utils
        // Built on first use, so using Utils does not load WPF where it is not available.
        private static Color[] _supportedColors;
        /// <summary>
        /// The ??= below has no lock, so two threads on first use may each build an array; both
        /// hold the same colors.
        /// </summary>
        private static Color[] _supportedTextColors;

        /// <summary>
        /// Sixteen colors, in the order callers index them; CreateSupportedColorList and
        /// SupportedColorsInHex keep this order.
        /// </summary>
        public static Color[]
            SupportedColors => _supportedColors ??= new[] {
                Colors.Red, 
                Colors.Gold, 
                Colors.Blue, 
                Colors.Aquamarine, 
                Colors.Gray, 
                Colors.LightGray, 
                Colors.Green, 
                Colors.RoyalBlue, 
                Colors.Orange, 
                Colors.LawnGreen, 
                Colors.Magenta, 
                Colors.Brown, 
                Colors.Yellow, 
                Colors.Purple, 
                Colors.White, 
                Colors.Black
            };

        /// <summary>
        /// Fourteen colors, cycled through by IndexToTextColor.
        /// </summary>
        public static Color[] SupportedTextColors => _supportedTextColors ??= new[]
                {
                Colors.Red, 
                Colors.YellowGreen, 
                Colors.Blue, 
                Colors.Aquamarine, 
                Colors.Gray, 
                Colors.DarkSalmon, 
                Colors.Green, 
                Colors.RoyalBlue, 
                Colors.Orange, 
                Colors.LawnGreen, 
                Colors.Magenta, 
                Colors.Brown, 
                Colors.Purple,
                Colors.Black
         };

        /// <summary>
        /// Color.ToString gives the "#AARRGGBB" form, for example "#FFFF0000" for Red.
        /// </summary>
        public static List<string> SupportedColorsInHex()
        {
            return SupportedColors.Select(color => color.ToString()).ToList();
        }

        /// <summary>
        /// Accepts only '#' followed by exactly eight hex digits after trimming, so six-digit
        /// colors and names return false. Null input throws inside the try and yields false.
        /// </summary>
        public static bool IsValidHexColor(string inputColor)
        {
            bool valid = false;

            try
            {
                Regex check = new Regex("^#([A-Fa-f0-9]{8})$");
                Match match = check.Match(inputColor.Trim());
                
                if (match.Success)
                {
                    var convertFromString = ColorConverter.ConvertFromString(inputColor);
                    if (convertFromString != null)
                        new SolidColorBrush((Color)convertFromString);

                    valid = true;
                }
            }
            catch
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Unlike TryParseColor, a string the converter rejects throws FormatException to the
        /// caller.
        /// </summary>
        public static Color GetColorByHexValue(string hexColor)
        {
            var convertFromString = ColorConverter.ConvertFromString(hexColor);
            if (convertFromString != null)
                return (Color)convertFromString;

            return Colors.Transparent;
        }

        /// <summary>Gets the color name.</summary>
        /// <param name="color">The color.</param>
        /// <returns>The name of the color.</returns>
        public static string GetColorName(this System.Windows.Media.Color color)
        {
            var mediaColorType = typeof(System.Windows.Media.Colors);

            //found a special case, call this out so it will appear as Magenta instead of Fuchsia
            if (color.Equals(System.Windows.Media.Colors.Fuchsia))
                return "Magenta";

            // Scans the public static properties of Colors by reflection on every call and returns
            // the first whose value equals color. Several names can share a value, such as Aqua
            // and Cyan.
            foreach (var prop in mediaColorType.GetProperties().Where(prop => (System.Windows.Media.Color)prop.GetValue(null, null) == color))
                return prop.Name;

            throw new Exception("The provided Color is not named.");
        }

        /// <summary>
        /// Comparison is exact and case-sensitive against the uppercase "#AARRGGBB" strings, so
        /// "#ffff0000" is not found.
        /// </summary>
        public static bool IsSupportedColor(string inputColor)
        {
            List<string> supportedHexColorList = SupportedColorsInHex();

            return supportedHexColorList.Contains(inputColor);
        }

        /// <summary>
        /// Accepts a name or hex string and returns its "#AARRGGBB" form only for one of the
        /// sixteen SupportedColors. For example "red" gives "#FFFF0000", while "Pink" or an
        /// unparsable string gives string.Empty.
        /// </summary>
        public static string ConvertColorNameToHex(string colorName)
        {
            string hexColor = string.Empty;

            try
            {
                var convertFromString = ColorConverter.ConvertFromString(colorName);

                if (convertFromString != null && IsSupportedColor(convertFromString.ToString()))
                    hexColor = convertFromString.ToString();

                return hexColor;
            }
            catch (Exception)
            {
                return hexColor;
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file.
        /// </summary>
        public static void CreateUserColorFile(string path)
        {
            using (FileStream fs = File.Open(path, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                // The serialized string record goes straight to fs. The StreamWriter's text
                // reaches fs only when the writer flushes on disposal, so it lands after that
                // record; DeserializeStream reads that leading record.
                var binaryFormatter = new BinaryFormatter();
                
                binaryFormatter.Serialize(fs, "cel_files\tuser_color");

                sw.Write("cel_files\tuser_color");
            }
        }

        /// <summary>
        /// Returns the supported colors first, in their order, followed by any additional colors
        /// not already present. Null gives a copy of the supported list.
        /// </summary>
        public static IReadOnlyList<Color> CreateSupportedColorList(IEnumerable<Color> additionalColors)
        {
            if (additionalColors == null)
            {
                return SupportedColors.ToList();
            }

            return SupportedColors
                .Union(additionalColors)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Non-negative indexes wrap around the fourteen text colors: 15 gives index 1,
        /// YellowGreen. Negative indexes give Transparent.
        /// </summary>
        public static Color IndexToTextColor(int index)
        {
            if (index >= 0)
            {
                return index >= SupportedTextColors.Length ? SupportedTextColors[index % SupportedTextColors.Length] : SupportedTextColors[index];
            }
            return Colors.Transparent;
        }

        /// <summary>Deserializes/Reads Serialized Memory Stream.</summary>
        /// <param name="inputStream">The input stream.</param>
        /// <returns>MemoryStream After Deserialization</returns>
        public static Stream DeserializeStream(Stream inputStream)
        {
            try
            {
                // leaveOpen is true, so the caller's stream stays open; any read failure returns
                // an empty MemoryStream.
                using (var reader = new BinaryReader(inputStream, Encoding.UTF8, true))
                {
                    // serialization header record, then a single string record and the end record
                    if (reader.ReadByte() != 0)
                        return new MemoryStream();
                    // Skips the four Int32 fields that follow the header's record-type byte.
                    reader.ReadBytes(16);
                    if (reader.ReadByte() != 6)
                        return new MemoryStream();
                    // Object id of the string record, not needed here.
                    reader.ReadInt32();

                    // BinaryReader.ReadString reads the same 7-bit length prefix used by this
                    // record, so the string comes back whole.
                    string str = reader.ReadString();
                    // Consumes the end record byte without checking it.
                    reader.ReadByte();

                    return new MemoryStream(Encoding.UTF8.GetBytes(str));
                }
            }
            catch (Exception)
            {
                return new MemoryStream();
            }
        }

        /// <summary>
        /// Returns null when nothing exists at path, true for a directory and false for a file.
        /// </summary>
        public static bool? IsDirFile(this string path)
        {
            if (!Directory.Exists(path) && !File.Exists(path))
                return null;

            FileAttributes attr = File.GetAttributes(path);
            return attr.HasFlag(FileAttributes.Directory); // directory
        }

        /// <summary>
        /// Only absolute paths are tried: "\\server\share\x" gives true, a local drive path false,
        /// and a relative path false.
        /// </summary>
        public static bool IsUncPath(this string path)
        {
            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri))
                return uri.IsUnc;
            return false;
        }

        /// <summary>
        /// Result of ReferenceModelGenderCheck: counts read from the file and a message, filled
        /// only when the check fails.
        /// </summary>
        public class ReferenceModelGenderInfo
        {
            public int Males { get; set; }
            public int Females { get; set; }
            public int Unknown { get; set; }
            public int Blank { get; set; }
            /// <summary>
            /// Start at the WorkflowInfoConstants minimums; ReferenceModelGenderCheck does not set
            /// these two fields.
            /// </summary>
            public int MinMales = WorkflowInfoConstants.minSampleForRefCreation_Male;
            public int MinFemales = WorkflowInfoConstants.minSampleForRefCreation_Female;
            public string Message { get; set; }
        }

        /// <summary>
        /// Check gender information within Reference model file
        /// </summary>
        /// <param name="file">Reference model file path</param>
        /// <param name="info">Information about message, male,female, unknown and blank (if exists) only if minimum requirement is not satisfied</param>
        /// <returns></returns>
        public static bool ReferenceModelGenderCheck(string file, out ReferenceModelGenderInfo info, int minMale = WorkflowInfoConstants.minSampleForRefCreation_Male, int minFemale = WorkflowInfoConstants.minSampleForRefCreation_Female)
        {
            // The header parameters are read and the reader is closed before any checks, so a
            // parse failure below leaves no open file.
            var reader = new Hdf5RefModelReader();
            reader.Open(file);
                var headers = reader.GetAllParameters("Header")?.ToList(); // a copy: Close clears the reader's list
            reader.Close();
            reader.Dispose();

            // Find returns a default pair with a null Key when no header matches, which the test
            // below treats as a missing key.
            var parameterBlankCount = headers.Find(n => n.Key.Equals("blank-gender-cel-count", StringComparison.OrdinalIgnoreCase));
            if (parameterBlankCount.Key == null || parameterBlankCount.Value == null)
            {
                info = new ReferenceModelGenderInfo { Message = "Reference files is improperly formatted - missing necessary sex information." };
                return false;
            }

            var blankCount = int.Parse(parameterBlankCount.Value);
            // Any blank-sex count passes at once, before male and female counts are read.
            if (blankCount > 0)
            {
                info = null;
                return true;
            }

            var parameterMaleCount = headers.Find(n => n.Key.Equals("male-cel-count", StringComparison.OrdinalIgnoreCase));
            var parameterFemaleCount = headers.Find(n => n.Key.Equals("female-cel-count", StringComparison.OrdinalIgnoreCase));
            var parameterUnknownCount = headers.Find(n => n.Key.Equals("unknown-gender-cel-count", StringComparison.OrdinalIgnoreCase));

            // int.Parse throws when one of these keys is absent or not a whole number.
            var maleCount = int.Parse(parameterMaleCount.Value);
            var femaleCount = int.Parse(parameterFemaleCount.Value);
            var unknownCount = int.Parse(parameterUnknownCount.Value);

            // Both minimums must be met. With minMale = 5 and minFemale = 5, 10 males and 3
            // females fail and return info holding the counts.
            if (maleCount >= minMale && femaleCount >= minFemale)
            {
                info = null;
                return true;
            }

            info = new ReferenceModelGenderInfo { Males = maleCount, Females = femaleCount, Unknown = unknownCount, Blank = blankCount };
            return false;
        }

        /// <summary>
        /// Returns the entries of celList, reduced to lowercase file names, that do not appear
        /// among the IDs in the given table file. For example "C:\d\A.CEL" and "b.cel" against a
        /// file listing "a.cel" give {"b.cel"}.
        /// </summary>
        public static HashSet<string> FixedCnRegionCallsFileCheck(string file, HashSet<string> celList)
        {
            HashSet<string> fixedCnRegionCallsFileCelFiles = new HashSet<string>();
            // The reader comes from Bootstrapper.Resolve and is fed the open file stream.
            using (var input = new FileStream(file, FileMode.Open))
            {
                using (ICelFilesTextTableReader creader = Bootstrapper.Resolve<ICelFilesTextTableReader>())
                {
                    creader.Initialize(input);
                    while (creader.MoveNext())
                    {
                        string celId = creader?.Current?.ID;
                        if (!string.IsNullOrEmpty(celId))
                        {
                            // IDs are reduced to lowercase file names so that the comparison
                            // ignores folders and case.
                            fixedCnRegionCallsFileCelFiles.Add(Path.GetFileName(celId).ToLower());
                        }
                    }
                }
            }

            // Reassigning the parameter builds a new set, so the caller's set is not modified.
            celList = new HashSet<string>(celList.ToList().ConvertAll<string>((c) => Path.GetFileName(c).ToLower()));
            celList.ExceptWith(fixedCnRegionCallsFileCelFiles);
            return celList;
        }

        //https://stackoverflow.com/questions/15464440/string-contains-in-c-sharp
        public static bool CaseInsensitiveContains(this string text, string value, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
        {
            // IndexOf with an empty value returns 0, so an empty value always counts as contained;
            // a null text throws.
            return text.IndexOf(value, stringComparison) >= 0;
        }

        /// <summary>
        /// Replace is ordinal and case-sensitive, so "Gender" stays unchanged, and "genders"
        /// becomes "sexs".
        /// </summary>
        public static string ReplaceGenderText(this string s)
        {
            return s.Replace("gender", "sex");
        }
    }
}
