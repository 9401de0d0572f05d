// Part of the stand-in for the analysis executables (see Program.cs): reading the job order that
// JobOrderHelper (010) writes and the arg-file (library XML) that it names.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AptStandIn
{
    /// <summary>
    /// The job order's parameters, then the arg-file's: a parameter given in the job order wins
    /// over the same parameter in the arg-file (the programs read the arg-file as defaults).
    /// </summary>
    internal class JobOrder
    {
        private readonly List<(string Analysis, string Name, string Value)> _parameters = new List<(string, string, string)>();
        private readonly List<(string Analysis, string Name, string Value)> _argFileParameters = new List<(string, string, string)>();

        public string ExecutableName { get; private set; } = string.Empty;

        public string Path { get; private set; }

        public static JobOrder Load(string path)
        {
            var job = new JobOrder { Path = path };
            XDocument doc = XDocument.Load(path);
            XElement set = doc.Descendants("ParameterSet").FirstOrDefault()
                ?? throw new StandInException("The job order \"" + path + "\" has no ParameterSet.");
            job.ExecutableName = (string)set.Attribute("executableName") ?? string.Empty;
            foreach (XElement p in set.Descendants("Parameter"))
            {
                job._parameters.Add(((string)p.Attribute("analysis") ?? string.Empty, (string)p.Attribute("name") ?? string.Empty, (string)p.Attribute("currentValue") ?? string.Empty));
            }

            string argFile = job.Get("arg-file");
            if (!string.IsNullOrEmpty(argFile))
            {
                string resolved = job.LibraryFile(argFile);
                if (resolved == null)
                    throw new StandInException("The arg-file \"" + argFile + "\" does not exist.");
                foreach (XElement p in XDocument.Load(resolved).Descendants("Parameter"))
                {
                    job._argFileParameters.Add(((string)p.Attribute("analysis") ?? string.Empty, (string)p.Attribute("name") ?? string.Empty, (string)p.Attribute("currentValue") ?? string.Empty));
                }
            }
            return job;
        }

        /// <summary>
        /// The value of a parameter, the last one given; "node:name" asks for the one of that
        /// analysis node, a plain name for any node. Null when it is not given.
        /// </summary>
        public string Get(string key)
        {
            string analysis = null;
            string name = key;
            int colon = key.IndexOf(':');
            if (colon >= 0)
            {
                analysis = key.Substring(0, colon);
                name = key.Substring(colon + 1);
            }
            foreach (var list in new[] { _parameters, _argFileParameters })
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                        && (analysis == null || list[i].Analysis.Equals(analysis, StringComparison.OrdinalIgnoreCase)))
                    {
                        return list[i].Value;
                    }
                }
            }
            return null;
        }

        public string Require(string key)
        {
            string value = Get(key);
            if (string.IsNullOrEmpty(value))
                throw new StandInException("The parameter \"" + key + "\" is required.");
            return value;
        }

        public bool Flag(string key, bool defaultValue = false)
        {
            string value = Get(key);
            return string.IsNullOrEmpty(value) ? defaultValue : value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        public double Number(string key, double defaultValue)
        {
            string value = Get(key);
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : defaultValue;
        }

        /// <summary>
        /// A library file named by a parameter: as given when it exists, else under the job's
        /// analysis-files-path. Null when neither exists.
        /// </summary>
        public string LibraryFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            if (File.Exists(fileName))
                return fileName;
            string libraryPath = _parameters.LastOrDefault(p => p.Name == "analysis-files-path").Value;
            if (!string.IsNullOrEmpty(libraryPath))
            {
                string inLibrary = System.IO.Path.Combine(libraryPath, fileName);
                if (File.Exists(inLibrary))
                    return inLibrary;
            }
            return null;
        }

        /// <summary>The library file named by a parameter, or null when it is not given or missing.</summary>
        public string LibraryFileOf(string key) => LibraryFile(Get(key));

        /// <summary>The CEL files of the list that the parameter names (a cel_files header, one path a line).</summary>
        public List<string> CelFiles(string key = "cel-files")
        {
            string listFile = Require(key);
            if (!File.Exists(listFile))
                throw new StandInException("The CEL list \"" + listFile + "\" does not exist.");
            var table = TextTable.Read(listFile);
            int column = table.ColumnIndex("cel_files");
            if (column < 0)
                throw new StandInException("The CEL list \"" + listFile + "\" has no cel_files column.");
            var cels = table.Rows.Select(r => r[column]).Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
            if (cels.Count == 0)
                throw new StandInException("The CEL list \"" + listFile + "\" names no CEL file.");
            return cels;
        }
    }
}
