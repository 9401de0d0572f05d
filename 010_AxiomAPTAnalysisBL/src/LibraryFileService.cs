/*
 * Locates analysis XML files for a probe array type inside a library directory. Both methods first
 * search each immediate subdirectory of libDir, then fall back to libDir itself. In each location
 * they keep only files that match the resource filter and end with a fixed suffix, then compare
 * the lower-cased full path with the lower-cased array type. GetGenoQCXml also checks the
 * parameters of the file it finds and reports an error text. The SNP signature lookup returns only
 * whether a file was found. Exceptions from either method become a false return.
 */
using System;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    /// LibraryFileService serves the purpose to provide access to library files under certain conditions
    /// </summary>
    public class LibraryFileService
    {
        /// <summary>
        /// The method gets the genetic QC XML file
        /// </summary>
        /// <param name="probeArrayType"></param>
        /// <param name="libDir"></param>
        /// <param name="XmlFile"></param>
        /// <param name="errStr"></param>
        /// <returns></returns>
        public static bool GetGenoQCXml(string probeArrayType, string libDir, out string XmlFile, out string errStr)
        {
            // Both out values are set before any exit, so the early returns and the catch block
            // always leave them defined.
            XmlFile = string.Empty;
            errStr = string.Empty;

            try
            {
                // With no array type the method returns false and leaves errStr empty, so callers
                // cannot tell this case from a silent failure.
                if (String.IsNullOrEmpty(probeArrayType) == true)
                {
                    return false;
                }

                if (Directory.Exists(libDir) == true)
                {
                    DirectoryInfo[] products = new DirectoryInfo(libDir).GetDirectories();
                    // break leaves only the inner loop, so the outer loop goes on to later
                    // subdirectories, and a match found in a later one replaces an earlier match.
                    foreach (DirectoryInfo item in products)
                    {
                        string[] files = Directory.GetFiles(item.FullName, Properties.Resources.xmlFileFilter).Where(item1 => item1.EndsWith(".apt-geno-qc.AxiomQC1.xml")).ToArray();
                        foreach (string xml in files)
                        {
                            // The match is a case-insensitive substring test on the full path, so
                            // a directory name that contains the array type also matches.
                            if (xml.ToLower().ToLower().Contains(probeArrayType.ToLower()) == true)
                            {
                                XmlFile = xml;
                                break;
                            }
                        }
                    }

                    // The top-level library folder is searched only when no subdirectory gave a
                    // match.
                    if (string.IsNullOrEmpty(XmlFile) == true)
                    {
                        string[] xmlFiles = Directory.GetFiles(libDir, Properties.Resources.xmlFileFilter).Where(item1 => item1.EndsWith(".apt-geno-qc.AxiomQC1.xml")).ToArray();
                        foreach (string itemxml in xmlFiles)
                        {
                            if (itemxml.ToLower().ToLower().Contains(probeArrayType.ToLower()) == true)
                            {
                                XmlFile = itemxml;
                                break;
                            }
                        }
                    }
                }

                // This branch is also reached when libDir does not exist, because XmlFile is still
                // empty.
                if (string.IsNullOrEmpty(XmlFile))
                {
                    errStr = probeArrayType + ".apt-geno-qc.AxiomQC1.xml is missing.";
                    return false;
                }

                // The parameter check sets errStr itself, so a false result here carries its
                // message rather than the missing-file text.
                if (JobOrderHelper.CheckParametersForaptgenoqc(Path.Combine(libDir, XmlFile), out errStr) == true)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // errStr keeps whatever it held when the exception occurred, which is often still
                // empty.
                return false;
            }
        }

        /// <summary>
        /// Gets the APT2 Signature Xml file
        /// </summary>
        /// <param name="probeArrayType"></param>
        /// <param name="libDir"></param>
        /// <param name="XmlFile"></param>
        /// <returns></returns>
        public static bool GetAPT2SignatureSNPAnalysisXml(string probeArrayType, string libDir, out string XmlFile)
        {
            XmlFile = string.Empty;
            try
            {
                if (String.IsNullOrEmpty(probeArrayType) == true)
                {
                    return false;
                }

                if (Directory.Exists(libDir) == true)
                {
                    DirectoryInfo[] products = new DirectoryInfo(libDir).GetDirectories();
                    foreach (DirectoryInfo item in products)
                    {
                        string[] files = Directory.GetFiles(item.FullName, Properties.Resources.xmlFileFilter).Where(item1 => item1.EndsWith(".AxiomSS1.apt2.xml")).ToArray();
                        foreach (string xml in files)
                        {
                            if (xml.ToLower().ToLower().Contains(probeArrayType.ToLower()) == true)
                            {
                                XmlFile = xml;
                                break;
                            }
                        }
                    }

                    // Uses the same fallback as GetGenoQCXml; the top-level folder is searched
                    // only when no subdirectory matched.
                    if (string.IsNullOrEmpty(XmlFile) == true)
                    {
                        string[] xmlFiles = Directory.GetFiles(libDir, Properties.Resources.xmlFileFilter).Where(item1 => item1.EndsWith(".AxiomSS1.apt2.xml")).ToArray();
                        foreach (string itemxml in xmlFiles)
                        {
                            if (itemxml.ToLower().ToLower().Contains(probeArrayType.ToLower()) == true)
                            {
                                XmlFile = itemxml;
                                break;
                            }
                        }
                    }
                }

                // Success here only means a file name was found; unlike GetGenoQCXml, its
                // parameters are not validated.
                if (string.IsNullOrEmpty(XmlFile))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
