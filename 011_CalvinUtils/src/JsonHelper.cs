using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace CalvinUtils
{
    public class ZensaroGuid
    {
        private ZensaroGuid()
        {
        }

        public static string GenerateGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }

    public class IOUtils
    {
        private IOUtils()
        {
        }

        private static readonly char[] PATH_SEPS = new char[] { '\\', '/' };
        private static readonly string PATH_SEP = Path.DirectorySeparatorChar.ToString();

        public static string GetFullPath(string path)
        {
            return GetFullPath(path, false);
        }

        public static string GetFullPath(string path, bool upperCase)
        {
            string fullPath = String.Empty;

            if (!string.IsNullOrEmpty(path))
            {
                // Trailing separators are trimmed so that paths with and without a final "\"
                // compare equal. For a drive root this turns "C:\" into "C:".
                fullPath = Path.GetFullPath(path.Trim()).TrimEnd(PATH_SEPS);

                if (upperCase)
                {
                    fullPath = fullPath.ToUpper();
                }
            }

            return fullPath;
        }

        /// <summary>
        /// Finds out whether subDir is subdirectory of parentDir.
        /// </summary>
        public static bool IsSubdirectory(string subDir, string parentDir)
        {
            if (parentDir == null || subDir == null)
            {
                return false;
            }

            AppendPathSeparator(ref parentDir);
            AppendPathSeparator(ref subDir);

            // A separator is appended to both paths before comparing, so "C:\data" does not count
            // as a parent of "C:\database". A path also counts as a subdirectory of itself. The
            // comparison is a plain string match: neither path is normalised, and "/" is not
            // treated as equivalent to "\".
            return subDir.StartsWith(parentDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Starting from startingDirectory method walks up the directory tree until
        /// it finds cousin directory that matches filter in its parent directory or returns null of
        /// no such directory exits.
        /// </summary>
        public static DirectoryInfo FindCousinDirectory(string startingDirectory, string directoryToFind)
        {
            DirectoryInfo di = new DirectoryInfo(startingDirectory);
            // The starting directory is searched first. The loop below runs only when it has no
            // match, and then moves one level up each time. The method returns null after the
            // drive root's parent, which is null.
            DirectoryInfo[] sdi = di.GetDirectories(directoryToFind);
            if (sdi.Length > 0)
            {
                return sdi[0];
            }
            
            // GetDirectories returns an empty array, not null, when nothing matches, so the loop
            // condition depends on the Length test.
            while (di != null && (sdi == null || sdi.Length == 0))
            {
                di = di.Parent;

                if (di != null)
                {
                    sdi = di.GetDirectories(directoryToFind);

                    if (sdi.Length > 0)
                    {
                        return sdi[0];
                    }
                }
            }

            return null;
        }

        public static void CopyFilesFromOneDirToAnother(string sourceDir, string destDir, string fileFilter, string filesToExcludeFilter, bool overwriteIfExist)
        {
            List<String> listOfFilesToExclude = new List<string>();

            // Populate the exclude list.
            if (!String.IsNullOrEmpty(filesToExcludeFilter))
            {
                // The exclude list holds full paths from the source directory, so the exclusion
                // test below compares fileInfo.FullName, which uses the same form.
                listOfFilesToExclude.AddRange(Directory.GetFiles(sourceDir, filesToExcludeFilter));
            }

            DirectoryInfo dirInfo = new DirectoryInfo(sourceDir);
            FileInfo[] fileInfos = dirInfo.GetFiles(fileFilter);

            foreach (FileInfo fileInfo in fileInfos)
            {
                string destFilePath = System.IO.Path.Combine(destDir, fileInfo.Name);

                // Skip destination files that already exist and whose overwrite flag is set to false.
                if (true == overwriteIfExist || false == File.Exists(destFilePath))
                {
                    // Skip files that need to be excluded.
                    if (false == listOfFilesToExclude.Contains(fileInfo.FullName))
                    {
                        // The overwrite flag passed here is always true. Whether a file is skipped
                        // has already been decided above.
                        fileInfo.CopyTo(destFilePath, true);
                    }
                }
            }
        }

        public static List<string> CollectFilesInsideDirIgnoringErrors(string dirToSearch, string fileFilter)
        {
            List<string> listOfFiles;

            try
            {
                // An empty filter means all files. Directory.GetFiles would return nothing for an
                // empty pattern.
                if (String.IsNullOrEmpty(fileFilter))
                {
                    return new List<string>(Directory.GetFiles(dirToSearch, "*", SearchOption.AllDirectories));
                }
                else
                {
                    return new List<string>(Directory.GetFiles(dirToSearch, fileFilter, SearchOption.AllDirectories));
                }
            }
            catch (Exception)
            {
                // Do it recursively.
                listOfFiles = new List<string>();
                // This path applies the same null/empty handling as above.
                CollectFilesInsideDirRecursively(listOfFiles, dirToSearch, String.IsNullOrEmpty(fileFilter) ? "*" : fileFilter);
                return listOfFiles;
            }
        }

        private static void CollectFilesInsideDirRecursively(List<String> listOfFiles, string currentDir,
            string fileFilter)
        {
            try
            {
                // The file and subdirectory listings are guarded separately. A folder whose files
                // cannot be listed is still descended into when its subfolders can be.
                listOfFiles.AddRange(Directory.GetFiles(currentDir, fileFilter));
            }
            catch (Exception)
            {
            }

            string[] subDirs = new string[0];

            try
            {
                subDirs = Directory.GetDirectories(currentDir);
            }
            catch (Exception)
            { 
            }

            foreach (string subDir in subDirs)
            {
                try
                {
                    CollectFilesInsideDirRecursively(listOfFiles, subDir, fileFilter);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Walks through directory tree starting from dirToSearch trying to find files
        /// that match fileFilter. Then it accumulates all files' length and returns it
        /// as a result.
        /// </summary>
        public static long GetTotalBytesForFiles(string dirToSearch, string fileFilter)
        {
            // Only the top directory is summed, with no recursion. Missing directories or access
            // errors propagate as exceptions.
            DirectoryInfo dirInfo = new DirectoryInfo(dirToSearch);

            FileInfo[] fileInfos;

            // Extract file names.
            if (String.IsNullOrEmpty(fileFilter))
            {
                fileInfos = dirInfo.GetFiles("*");
            }
            else
            {
                fileInfos = dirInfo.GetFiles(fileFilter);
            }

            long totalByteCount = 0;

            foreach (FileInfo fileInfo in fileInfos)
            {
                // Sizes accumulate in a long, so totals above 2 GB do not overflow the way an int
                // would.
                totalByteCount += fileInfo.Length;
            }

            return totalByteCount;
        }

        public static string GetVal(string val)
        {
            return GetVal(val, true);
        }

        public static string GetVal(string val, bool trim)
        {
            return GetVal(val, String.Empty, trim);
        }

        public static string GetVal(string val, string defaultVal, bool trim)
        {
            // The default is returned only for null or empty input. Whitespace-only input with
            // trim set returns an empty string, not defaultVal.
            if (String.IsNullOrEmpty(val))
            {
                return defaultVal;
            }

            if (trim)
            {
                return val.Trim();
            }

            return val;
        }

        public static System.Xml.XmlWriterSettings GetXmlWriterSettings()
        {
            System.Xml.XmlWriterSettings xmlWriterSettings = new System.Xml.XmlWriterSettings();
            // Encoding.Unicode is UTF-16 little-endian. The XML declaration and byte order mark
            // will reflect that when the writer targets a stream.
            xmlWriterSettings.Encoding = System.Text.Encoding.Unicode;
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.NewLineOnAttributes = true;
            return xmlWriterSettings;
        }

        public static void AppendPathSeparator(ref string p)
        {
            // Throws if p is null. IsSubdirectory guards against null before calling this.
            if (!p.EndsWith(PATH_SEP))
            {
                p = p + PATH_SEP;
            }
        }

        /// <summary>
        /// Group 1 is the digits after the last underscore. An optional A-D letter and then the
        /// extension must follow, and the match is anchored at the end. So "C_4B.DAT" yields 4,
        /// while "C_2ReadOnly.DAT" fails because more than one letter sits before the dot.
        /// </summary>
        private static Regex numericSuffixRegex = new Regex(@"_([0-9]+)([A-D]?\.\w+)$", RegexOptions.Compiled);

        /// <summary>
        /// Returns -1 if no numeric suffix, or if its invalid.
        /// Else it returns a suffix. For instance, 
        /// c:\temp\A_1.CEL -> 1
        /// c:\temp\B_2C.DAT -> 2
        /// c:\temp\A0A1A2\C_4B.DAT -> 4
        /// c:\temp\A0A1A2\C_2ReadOnly.DAT -> -1
        /// A0A1A2_Scan_08132014.0004.lid -> -1
        /// </summary>
        public static int ExtractNumericSuffix(string filepath)
        {
            int result = -1;

            Match m = numericSuffixRegex.Match(filepath);
            if (m.Success)
            {
                int groupNum = 1;
                string numSuffix = m.Groups[groupNum].Value;
                // Parse can throw OverflowException when the digit run exceeds Int32.MaxValue,
                // e.g. "_99999999999.CEL". The regex only guarantees that the characters are
                // digits.
                result = Int32.Parse(numSuffix);
            }

            return result;
        }

        /// <summary>
        /// If file with name  origFilename is already present,
        /// tries new names by appending a numeric suffix, 
        /// retaining original file extension.
        /// 
        /// If such a file exists 
        /// e.g. A0A1A2.CEL -> A0A1A2_1.CEL, A0A1A2_2.CEL. 
        /// 
        /// To avoid numeric subffix without a seperator, you can always
        /// set separatorFromSuffix = "_" and then origFilename "ANYPREFIX"
        /// yield suffixed files "ANYPREFIX_1" instead of "ANYPREFIX1".
        /// 
        /// Returns origFilename if no such file already exists.
        /// </summary>
        /// <param name="origFilename">Filepath to consider.</param>
        /// <param name="separatorFromSuffix">Set to null if you dont want a separator.</param>
        /// <param name="startingSuffix">Values less than zero are ignored.</param>
        /// <returns>origFilename only if a file with such a name does not exist.</returns>
        public static string GetNewFilenameWithNumericSuffix(string origFilename, string separatorFromSuffix, int startingSuffix)
        {
            if (!System.IO.File.Exists(origFilename))
            {
                return origFilename;
            }

            if (null == separatorFromSuffix)
            {
                separatorFromSuffix = String.Empty;
            }
            if (startingSuffix < 0)
            {
                startingSuffix = 0;
            }           

            string extension = System.IO.Path.GetExtension(origFilename);
            // With no extension, GetExtension returns an empty string and the whole name becomes
            // the prefix, giving names like "ANYPREFIX_1".
            string prefix = origFilename.Substring(0, origFilename.Length - extension.Length)
                + separatorFromSuffix;
            string newFilename;

            // The starting suffix is tried first and the count rises until a name is free. For
            // example, "A.CEL" with "_" and 1, when A_1.CEL exists, returns A_2.CEL. The existence
            // check and any later file creation are separate steps, so the returned name may
            // already be taken by the time the caller uses it.
            do
            {
                newFilename = prefix + startingSuffix + extension;
                startingSuffix++;
            }
            while (System.IO.File.Exists(newFilename));

            return newFilename;
        }
    }

    #region PathValidator
    public class PathValidator
    {
        // Additional valid characters  for file name only or full path
        private static string additionalValidCharactersFileNameOnly = " !#$%&'()+,-.;=@[]^_`{}~";
        private static string additionalValidCharactersFullPath = " !#$%&'()+,-.;=@[]^_`{}~\\";

        // Valid format message for both file name only or full path
        private static string validPathMessageHTML = "For a local or mapped drive path must start with drive letter followed "
                + "by a colon (:),<br/>backslash (\\), and then at least one character: <b>D:\\f</b>"
                + "<br/>UNC path must start with two backslashes followed by at least one character"
                + "<br/>then a backslash and then at least one character: <b>\\\\s\\f\\</b><br/>";

        // Valid format message for both file name only or full path

        private static string validPathMessage = "For a local or mapped drive path must start with drive letter followed "
                + "by a colon (:), backslash (\\), and then at least one character: D:\\f. "
                + "UNC path must start with two backslashes followed by at least one character "
                + "then a backslash and then at least one character: \\\\s\\f\\.";

        public static bool ValidatePath(string path, out string errorMessage)
        {
            // Call former version with extra argument false
            return ValidatePath(path, false, false, out errorMessage);
        }

        /// <summary>
        /// The error text is thrown away here. Only the pass/fail result reaches the caller, and
        /// plain text is used.
        /// </summary>
        public static bool ValidatePath(string path, bool ValidateFullPath)
        {
            // will not be used
            string trashString = "";

            // Call later version
            if (ValidateFullPath == true)
            {
                return ValidatePath(path, ValidateFullPath,
                    additionalValidCharactersFullPath, false, out trashString);
            }
            else
            {
                return ValidatePath(path, ValidateFullPath,
                    additionalValidCharactersFileNameOnly, false, out trashString);
            }
        }


        public static bool ValidatePath(string path, bool ValidateFullPath,
             bool  useHTMLErrorMessage, out string ErrorMessage)
        {
            // Call later version
            if (ValidateFullPath == true)
            {
                return ValidatePath(path, ValidateFullPath,
                    additionalValidCharactersFullPath,  useHTMLErrorMessage, out ErrorMessage);
            }
            else
            {
                return ValidatePath(path, ValidateFullPath,
                    additionalValidCharactersFileNameOnly, useHTMLErrorMessage, out ErrorMessage);
            }
        }

        public static bool ValidatePath(string path, bool ValidateFullPath, string AdditionalValidCharacters,
             bool useHTMLErrorMessage, out string ErrorMessage)
        {
            // Initialize output error message to be empty
            ErrorMessage = "";

            // Initialize invalid character list and invalid counter
            string invalidChars = "";
            int invalidCount = 0;

            // For invalid character list, initialize invalid position list
            string invalidPos = "";
            // Position counter is 1-based and runs alongside j, so reported positions are j+1. In
            // full-path mode i > 2 skips the first two characters (drive letter and colon, or the
            // two UNC backslashes), which the format checks above have already accepted.
            int i = 1;

            // Initialize path valid flag
            bool ValidPath = true;

            // If full path is specified, check its length and format
            if (ValidateFullPath == true)
            {
                // Four characters is the shortest form either branch accepts, e.g. "D:\f" or
                // "\\s\f". This check also keeps the path[1] and path[2] reads below in range.
                if (path.Length < 4)
                {
                    ValidPath = false;
                    ErrorMessage = (useHTMLErrorMessage==true) ? validPathMessageHTML : validPathMessage;
                    return ValidPath;
                }

                if (path[0] == '\\')
                {
                    // Second character has to be another backslash
                    if (path[1] != '\\')
                    {
                        ValidPath = false;
                        ErrorMessage = (useHTMLErrorMessage == true) ? validPathMessageHTML : validPathMessage;
                        return ValidPath;
                    }
                }
                else
                {
                    // First character has to be a letter from A to Z (upper or lower case)
                    // by itself or with colon both of which followed by backslash
                    if ((('A' <= path[0] && path[0] <= 'Z') || ('a' <= path[0] && path[0] <= 'z')) &&
                        (path[1] == ':' && path[2] == '\\')) { }
                    else
                    {
                        ValidPath = false;
                        ErrorMessage = (useHTMLErrorMessage == true) ? validPathMessageHTML : validPathMessage;
                        return ValidPath;
                    }
                }
            }

            for (int j = 0; j < path.Length; ++j, ++i)
            {
                // Validate each character unless it is the part of required beginning of full path
                if (false == ValidateFullPath || i > 2)
                    // Check whether the characters is not a digit
                    if (path[j] < '0' || path[j] > '9')

                        // Check whether the characters is not a capital letter
                        if (path[j] < 'A' || path[j] > 'Z')

                            // Check whether the characters is one of the valid special characters
                            if (AdditionalValidCharacters.IndexOf(path[j]) == -1)
    
                                // Check whether the characters is not a small letter
                                if (path[j] < 'a' || path[j] > 'z')

                                {
                                    // Set path valid flag to false and build invalid character list
                                    // with position list
                                    ValidPath = false;
                                    // The list is capped once it reaches 40 characters; each entry
                                    // such as 'é'-(Unicode 00E9) takes about 20 characters, so
                                    // roughly two or three invalid characters are listed before
                                    // the loop appends " and in other positions" and stops
                                    // scanning.
                                    if (invalidChars.Length < 40)
                                    {
                                        // First invalid character, no comma needed
                                        if (invalidChars == "")
                                            invalidChars += "'";
                                        else
                                            invalidChars += ", '";
                                        invalidChars += path[j];
                                        invalidCount += 1;
                                        invalidChars += "'-(Unicode ";
                                        invalidChars += string.Format("{0:X4}", (int)(path[j]));
                                        invalidChars += ")";

                                        if (invalidPos != "")
                                            invalidPos += ", ";
                                        invalidPos += i;
                                    }
                                    else
                                    {
                                        invalidPos += " and in other positions";
                                        break;
                                    }
                                }
            }

            // If path is not valid, set error message
            if (false == ValidPath)
            {
                string ErrorMessageTemplateMultipleInvalids = "Invalid characters {0} at positions {1}.";
                string ErrorMessageTemplateOneInvalid = "Invalid character {0} at position {1}.";
                
                string messageTail = "";

                if (useHTMLErrorMessage == true)
                {
                    messageTail =
                        "<br />Only Basic Latin letters (A-Z, a-z), digits, spaces and <span style=\"font-size:larger; font-weight:bolder\">{2}</span> characters are allowed.";
                }
                else
                {
                    messageTail = " Only Basic Latin letters (A-Z, a-z), digits, spaces and {2}"
                       + " characters are allowed.";
                }
                

                string messageTemplate;
                // invalidCount counts only the listed characters, not every invalid one, so the
                // plural template is chosen from what the message actually shows.
                if (invalidCount > 1)
                {
                    messageTemplate = ErrorMessageTemplateMultipleInvalids + messageTail;
                }
                else
                {
                    messageTemplate = ErrorMessageTemplateOneInvalid + messageTail;
                }

                // The {2} placeholder in the tail prints the whole allowed-character set. In
                // full-path mode that set includes the backslash.
                ErrorMessage = String.Format(messageTemplate, invalidChars,
                    invalidPos, AdditionalValidCharacters);
            }

            return ValidPath;
        }
    }

    #endregion PathValidator

    public static class SoapExceptionHelper
    {
        public static System.Web.Services.Protocols.SoapException NewApplicationException(
            string OriginalMessage)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The message is carried in the standard SOAP detail element. GetUserMessage reads it
            // back through Detail.InnerText.
            System.Xml.XmlNode node = doc.CreateNode(System.Xml.XmlNodeType.Element,
                System.Web.Services.Protocols.SoapException.DetailElementName.Name,
                System.Web.Services.Protocols.SoapException.DetailElementName.Namespace);
            node.InnerText = OriginalMessage;
            // The fault uses the Client fault code, which IsClientException tests, to mark it as a
            // user-facing error rather than a server failure.
            return new System.Web.Services.Protocols.SoapException(string.Empty,
                System.Web.Services.Protocols.SoapException.ClientFaultCode,
                string.Empty, node);
        }

        public static bool IsClientException(System.Web.Services.Protocols.SoapException se)
        {
            if (se.Code == System.Web.Services.Protocols.SoapException.ClientFaultCode)
                return true;
            return false;
        }

        public static string GetUserMessage(System.Web.Services.Protocols.SoapException se)
        {
            // Detail is null for faults not built by NewApplicationException, and this line would
            // then throw.
            return se.Detail.InnerText;
        }

    }

}
