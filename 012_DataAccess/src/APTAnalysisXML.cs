using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace DataAccess
{
    /// <summary>
    /// An APT analysis XML file (such as *.AxiomGT1.apt2.xml) of the library: its Parameter
    /// elements (name and currentValue) and the chip type they name.
    /// </summary>
    public class APTAnalysisXML
    {
        public string FilePath { get; private set; }

        /// <summary>
        /// Value of the first chip-type parameter.
        /// </summary>
        public string ChipType { get; private set; }

        /// <summary>
        /// The array type the file is for; it is the chip type the file names.
        /// </summary>
        public string ArrayType { get; private set; }

        /// <summary>
        /// Value of the analysis-name parameter, or null.
        /// </summary>
        public string AnalysisName { get; private set; }

        /// <summary>
        /// Every parameter in file order as (name, currentValue, analysis); analysis is the node
        /// the parameter belongs to (e.g. "genotyping-node"), empty when the file names none.
        /// </summary>
        public List<Tuple<string, string, string>> Parameters { get; private set; }

        /// <summary>
        /// Reads the file. It fails (false, null) when the file cannot be read, names no chip type,
        /// or analysisName is given and differs from the file's analysis-name (ignoring case).
        /// </summary>
        public static bool TryRead(string filePath, out APTAnalysisXML analysisXml, string analysisName = null)
        {
            analysisXml = null;
            try
            {
                var document = new XPathDocument(filePath);
                var parameters = new List<Tuple<string, string, string>>();
                foreach (XPathNavigator node in document.CreateNavigator().Select("//Parameter"))
                {
                    var name = node.GetAttribute("name", string.Empty);
                    if (string.IsNullOrEmpty(name))
                        continue;
                    parameters.Add(Tuple.Create(name, node.GetAttribute("currentValue", string.Empty), node.GetAttribute("analysis", string.Empty)));
                }

                var chipType = parameters.FirstOrDefault(p => p.Item1.Equals("chip-type", StringComparison.OrdinalIgnoreCase))?.Item2;
                if (string.IsNullOrWhiteSpace(chipType))
                    return false;
                var fileAnalysisName = parameters.FirstOrDefault(p => p.Item1.Equals("analysis-name", StringComparison.OrdinalIgnoreCase))?.Item2;
                if (analysisName != null && !analysisName.Equals(fileAnalysisName, StringComparison.OrdinalIgnoreCase))
                    return false;

                analysisXml = new APTAnalysisXML
                {
                    FilePath = filePath,
                    ChipType = chipType,
                    ArrayType = chipType,
                    AnalysisName = fileAnalysisName,
                    Parameters = parameters
                };
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
