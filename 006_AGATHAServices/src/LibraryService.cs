/*
 * Looks up array-type packages by recursively scanning the configured library folder for
 * .ax_package files and reading each one as JSON. Most lookups deserialize each package into an
 * ArrayType, set its Path to the package's folder, and return the first package whose package name
 * or array type name matches without regard to case. GetPath instead reads one raw JSON key and
 * compares it exactly. Once a package folder is known, other methods list the analysis XML files,
 * analysis settings, annotation databases and allele translation files in that folder, keeping
 * those tied to the same array type. Unreadable packages are skipped, and most folder errors give
 * empty results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Services;
using DataAccess;
using DataAccess.Configuration;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AGATHA_Library.Constants;
using DataAccess.SQLite;

namespace AGATHA_Services
{
    public class LibraryService : ILibraryService
    {		
		/// <summary>
		/// LibraryPath is read again on every scan, and nothing is cached, so each lookup goes back
		/// to disk and sees packages added after construction.
		/// </summary>
		public readonly IConfigurationService _configurationService;
		
		public LibraryService(IConfigurationService srv)
		{
			_configurationService = srv;
		}

        /// <summary>
        /// Compares the raw array_name value exactly, with case, and returns the package folder, or
        /// string.Empty when no package matches.
        /// </summary>
        public string GetPathByName(string name)
        {
            return GetPath("array_name", name);
        }

        /// <summary>
        /// Determines what the ArrayCategory is for the array type defined in a .ax_package
        /// </summary>
        /// <param name="arrayname">The ArrayName defined in an .ax_package</param>
        public string GetArrayCategoryByArrayName(string arrayname)
        {        	
        	// The first package in directory enumeration order whose array name matches wins. A
        	// package that cannot be read or parsed is passed over.
        	var packageFiles = GetACPackageFiles();
            foreach(var p in packageFiles)
            {
            	ArrayType arr = null;
                try
                {
                using (StreamReader reader = new StreamReader(p))
                 {
                     arr = JsonConvert.DeserializeObject<ArrayType>(reader.ReadToEnd());
                     // A file whose JSON deserializes to null makes this assignment throw, so it
                     // is skipped like an unreadable file.
                     arr.Path = Path.GetDirectoryName(p);
                 }
                } catch(Exception) { continue; }

                 // A match with an empty category is passed over, so the search goes on to a later
                 // package that has the same name and a category.
                 if (arr != null
                    && !string.IsNullOrEmpty(arr.ArrayCategory)
                 	&& string.Equals(arr.ArrayTypeName, arrayname, StringComparison.OrdinalIgnoreCase))
                 {
                    return arr.ArrayCategory;
                 }
            }
            
            return null;
        }

        /// <summary>
        /// Searches the library folder for an ax_package file with pkg_name value.
        /// When this is found the folder path is returned.
        /// Returns String.Empty if no match is found.
        /// </summary>
        public string GetPathByPackage(string name)
        {
            return GetPath("pkg_name", name);
        }
        
        /// <summary>
        /// Returns the first readable package whose PackageName matches without regard to case, or
        /// null. The returned object's Path is its folder, which GetLibFilesByExtension and
        /// GetArrayTypeAliases depend on.
        /// </summary>
        public IArrayType GetArrayByPackage(string name)
        {
            var packageFiles = GetACPackageFiles();
            foreach(var p in packageFiles)
            {
            	ArrayType arr = null;
                try
                {
                using (StreamReader reader = new StreamReader(p))
                 {
                     arr = JsonConvert.DeserializeObject<ArrayType>(reader.ReadToEnd());
                     arr.Path = Path.GetDirectoryName(p);
                 }
                } catch(Exception) { continue; }

                 if (arr != null && string.Equals(arr.PackageName, name, StringComparison.OrdinalIgnoreCase))
                 {
                    return arr;
                 }
            }
            
            return null;
        }
        
        /// <summary>
        /// Same scan as GetArrayByPackage, but it matches on ArrayTypeName without regard to case.
        /// Returns null when nothing matches.
        /// </summary>
        public IArrayType GetArrayByArrayName(string name)
        {
        	var packageFiles = GetACPackageFiles();
            foreach(var p in packageFiles)
            {
            	ArrayType arr = null;
                try
                {
                using (StreamReader reader = new StreamReader(p))
                 {
                     arr = JsonConvert.DeserializeObject<ArrayType>(reader.ReadToEnd());
                     arr.Path = Path.GetDirectoryName(p);
                 }
                } catch(Exception) { continue; }

                 if (arr != null && string.Equals(arr.ArrayTypeName, name, StringComparison.OrdinalIgnoreCase))
                 {
                    return arr;
                 }
            }
            
            return null;        	
        }
        
        /// <summary>
        /// Gets an IEnumerable list of all .ax_package ArrayTypes
        /// </summary>
		public IEnumerable<IArrayType> GetArrayTypes()
		{
			var packageFiles = GetACPackageFiles();
			// The file count is only an upper bound on capacity, because unreadable packages are
			// dropped.
			var arrayTypes = new List<IArrayType>(packageFiles.Count());
			foreach(var p in packageFiles)
			{
				try {
					ArrayType arr = null;
					using (StreamReader reader = new StreamReader(p))
					{
						arr = JsonConvert.DeserializeObject<ArrayType>(reader.ReadToEnd());
					}
					// Sits inside the try, so a package that deserializes to null throws here and
					// is left out of the list.
					arr.Path = Path.GetDirectoryName(p);
					arrayTypes.Add(arr);
				} catch(Exception) {}
			}				
			
			return arrayTypes;
		}
		
		/// <summary>
		/// Parses each package as a plain JObject and casts the value under key to string,
		/// comparing it with ==, which is ordinal and case-sensitive, unlike the ArrayType lookups.
		/// For example, GetPath("pkg_name", "X") returns the folder of the first package whose
		/// pkg_name is exactly "X". A key holding an object or array makes the cast throw, and that
		/// package is skipped.
		/// </summary>
		private string GetPath(string key, string value)
		{
            var packageFiles = GetACPackageFiles();
            var directoryPath = string.Empty;
            try
            {
            	foreach(var p in packageFiles)
            	{
            		JObject o;
            		string v;
                    try
                    {
                        using (StreamReader reader = new StreamReader(p))
                        {
                            o = JObject.Parse(reader.ReadToEnd());
                        }
                        v = (string)o[key];
                    } catch(Exception) { continue; }

                 	if (v == value)
                 	{
                    	directoryPath = Path.GetDirectoryName(p);
                    	break;
                 	}
            	}
            } catch(Exception) { }
			return directoryPath;
		}

        /// <summary>
        /// Gets all the .ax_package files from the library path.
        /// </summary>
        private IEnumerable<string> GetACPackageFiles()
        {
            try
            {
                // Searches every subfolder. A missing or inaccessible LibraryPath gives an empty
                // sequence instead of an exception.
                return Directory.GetFiles(_configurationService.LibraryPath, FileExtensions.ExtensionFilter(".ax_package", "*"), SearchOption.AllDirectories);
            } catch
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Gets all the .AxiomCN1.apt2.xml nd .AxiomCNVmix.apt2.xml files from the library path that are based on the arrayType.
        /// </summary>
        public IEnumerable<APTAnalysisXML> GetCnAnalysisXMLs(IArrayType arrayType)
        {
            try
            {
                var axsFiles = new List<APTAnalysisXML> { };

                // determine file extension
                var ext = string.Empty;
                // A missing category returns an empty result before the folder is touched.
                var ac = arrayType.ArrayCategory;
                if (string.IsNullOrEmpty(ac))
                    return Enumerable.Empty<APTAnalysisXML>();

                if (ac.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) || ac.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase))
                    ext = ".AxiomCN1.apt2.xml";

                if (ac.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase) || ac.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase))
                    ext = ".AxiomCNVmix.apt2.xml";

                // Only the package folder itself is searched, not its subfolders. If the category
                // is none of the four listed, ext stays empty and the pattern "*" lists every
                // file, leaving TryRead to sort out which ones are analysis XML.
                foreach (var f in Directory.GetFiles(arrayType.Path, "*" + ext))
                {
                    APTAnalysisXML axs;
                    // Keeps only files that parse and whose ArrayType equals the package's array
                    // type name, ignoring case.
                    if (APTAnalysisXML.TryRead(f, out axs, null) && arrayType.ArrayTypeName.Equals(axs.ArrayType, StringComparison.OrdinalIgnoreCase))
                        axsFiles.Add(axs);
                }
                return axsFiles;
            }
            catch
            {
                return Enumerable.Empty<APTAnalysisXML>();
            }
        }
        
        /// <summary>
        /// Returns all the APTAnalysisXML files in the package where the array type matches arrayTypeName
        /// </summary>
        public IEnumerable<APTAnalysisXML> GetAnalysisXMLs(IArrayType arrayType, string exts, string analysisName = null)
        {
            try
            {
                const string AXIOM_GT_EXT = "*.AxiomGT1.apt2.xml";
                // Any '|' in exts replaces the whole list with the AxiomGT1 pattern. Otherwise
                // exts is a comma-separated list such as "*.a.xml,*.b.xml", and each pattern is
                // searched in turn, so a file matching two patterns is added twice.
                if(exts.Contains('|'))
                    exts = AXIOM_GT_EXT;

                //do not include any files that have a '-ref.' in their name
                var axsFiles = new List<APTAnalysisXML> { };
                // The dot is unescaped, so this matches "-ref" followed by any character. It is
                // tested against the full path, so folder names count too.
                var regex = new System.Text.RegularExpressions.Regex(@"(?=-ref.)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                foreach (var ext in exts.Split(','))
                {
                    foreach (var f in Directory.GetFiles(arrayType.Path, ext))
                    {
                        APTAnalysisXML axs;               
                        // analysisName is passed to TryRead unchanged. Files that fail to parse,
                        // or whose ArrayType differs from the package's, ignoring case, are left
                        // out.
                        if (!regex.IsMatch(f) && APTAnalysisXML.TryRead(f, out axs, analysisName) && arrayType.ArrayTypeName.Equals(axs.ArrayType, StringComparison.OrdinalIgnoreCase))
                            axsFiles.Add(axs);
                    }
                }
                return axsFiles;
            }
            catch
            {
                return Enumerable.Empty<APTAnalysisXML>();
            }
        }

        /// <summary>
        /// Gets all the analysis_settings files in the package where the array type matches arrayTypeName
        /// </summary>
        public IEnumerable<AnalysisConfiguration> GetDefaultAnalysisConfigs(IArrayType arrayType)
		{
			try {
				var analysisFiles = new List<AnalysisConfiguration>();
				AnalysisConfiguration analysisConfig;
				foreach (var f in Directory.GetFiles(arrayType.Path, "*.analysis_settings"))
				{
					if (AnalysisConfiguration.TryRead(f, out analysisConfig) && arrayType.ArrayTypeName.Equals(analysisConfig.ArrayType, StringComparison.OrdinalIgnoreCase))
					{
						// Every settings file taken from the library is flagged as a default
						// configuration.
						analysisConfig.IsDefault = true;
						analysisFiles.Add(analysisConfig);
					}
				}
				return analysisFiles;
			}
			catch
			{
				return Enumerable.Empty<AnalysisConfiguration>();
			}			
		}
		        
        /// <summary>
        /// Returns an empty list when the package is unknown. Folder errors are not caught here and
        /// reach the caller.
        /// </summary>
        public IEnumerable<string> GetLibFilesByExtension(string package, string ext)
        {
        	var arrayType = GetArrayByPackage(package);
        	if (arrayType != null)
        	{
        		return new List<string>(Directory.GetFiles(arrayType.Path, ext));
        	}
        	return new List<string>();
        }
        
        public string GetAnnotationFile(IAnalysisResult analysisResult)
        {
        	return GetAnnotationFile(analysisResult.ArrayTypePackageName, analysisResult.ArrayTypeName);
        }
        
        /// <summary>
        /// Gets the most recent annotation file for the array and given arraytype. Uses names from .ax_package files
        /// </summary>
        /// <param name="arrayTypePackageName">the package name for the array</param>
        /// <param name="arrayTypeName">the name of the arraytype in the .ax_package</param>
        public string GetAnnotationFile(string arrayTypePackageName, string arrayTypeName)
        {
        	// Aliases come from a case-insensitive package lookup, but the folder below comes from
        	// an exact pkg_name match. A package name that differs only in case therefore gets
        	// aliases but no folder, and the method returns null.
        	var arrayTypeAliases = GetArrayTypeAliases(arrayTypePackageName, arrayTypeName);

        	var libPath = GetPathByPackage(arrayTypePackageName);
        	if (!string.IsNullOrWhiteSpace(libPath) && Directory.Exists(libPath))
        	{
        		var annotFiles = new List<string>();
        		foreach (var annotFile in Directory.GetFiles(libPath, "*.annot.db"))
        		{
        			try
        			{
        				// An annotation database whose type cannot be read is skipped rather than
        				// failing the search.
        				if (CheckArrayType(arrayTypeAliases, AnnotationTableReader.GetAnnotationType(annotFile)))
        				{
        					annotFiles.Add(annotFile);
        				}
        			}
        			catch { }
        		}
        		// Picks the path that sorts last under the default string ordering. For example,
        		// "chip.r2.annot.db" is chosen over "chip.r1.annot.db". Returns null when no file
        		// matches.
        		return annotFiles.OrderByDescending(f => f).FirstOrDefault();
        	}
        	return null;
        }
        
        public bool CheckAnnotationFile(string annotationFile, IAnalysisResult analysisResult)
        {
        	var arrayTypeAliases = GetArrayTypeAliases(analysisResult.ArrayTypePackageName, analysisResult.ArrayTypeName);
        	try
        	{
        		// True only when the file's annotation type is one of the aliases. A file that
        		// cannot be read yields false.
        		if (CheckArrayType(arrayTypeAliases, AnnotationTableReader.GetAnnotationType(annotationFile)))
        		{
        			return true;
        		}
        	}
        	catch { }
        	return false;
        }
        
        public static bool CheckArrayType(HashSet<string> arrayTypeNameAliases, string arrayTypeName)
        {
        	// A null set, null aliases, or a null arrayTypeName never produce a match. The
        	// comparison ignores case.
        	return arrayTypeNameAliases != null && arrayTypeNameAliases.Any(a => a != null && a.Equals(arrayTypeName, StringComparison.OrdinalIgnoreCase));
        }
        
        public HashSet<string> GetArrayTypeAliases(IAnalysisResult analysisResult)
        {
       		return GetArrayTypeAliases(analysisResult.ArrayTypePackageName, analysisResult.ArrayTypeName);
        }
        
        public HashSet<string> GetArrayTypeAliases(string arrayTypePackageName, string arrayTypeName)
        {
       		var arrayData = GetArrayByPackage(arrayTypePackageName);
       		// An unknown package falls back to a set holding only the given array type name.
       		if (arrayData == null) return new HashSet<string>(new string[] { arrayTypeName });
       		return arrayData.GetAliases();
        }
        
        public IEnumerable<string> GetAlleleTranslationAnnotations(string package)
        {
        	// These three wrappers list one fixed file pattern in the package folder through
        	// GetLibFilesByExtension, and they return an empty list when the package is unknown.
        	return GetLibFilesByExtension(package, "*.dc_annot.csv");
        }
        
        public IEnumerable<string> GetAlleleTranslationTranslations(string package)
        {
        	return GetLibFilesByExtension(package, "*.translation");
        }
        
        public IEnumerable<string> GetAlleleTranslationMetabolizers(string package)
        {
        	return GetLibFilesByExtension(package, "*.metabolizer");
        }
    }
}
