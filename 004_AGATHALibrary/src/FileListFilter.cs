/*
 * Loads a list filter from tab-separated text. After the header is skipped, the first column of
 * each non-empty line becomes a filter value, and the resulting set is stored in Values and also
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.CommonEventArgs;
using EventHandlers = DataAccess.CommonEventArgs.EventHandlers;

namespace AGATHA_Library
{
    public class FileListFilter : ListFilterBase
    {
        public FileListFilter(string name, string filterColumnName, HashSet<string> values = null) : base(name, values, filterColumnName)
        {
        }

        public override HashSet<string> LoadValues(Stream stream, EventHandlers.ProgressChangedEventHandler procChanged = null)
        {
            // Disposing the reader also closes the given stream, so the caller cannot reuse the
            // stream afterwards.
            using (var sr = new StreamReader(stream))
            {
                Dictionary<string, string> columns;
                if (!Utils.SkipHeaders(sr, out columns).Split('\t').Any())
                {
                    throw new Exception("An error occurred while reading file filter list:\nThe first column header cannot be found.");
                }

                // Because this is a set, repeated names collapse into one value.
                var fileNames = new HashSet<string>();
                var count = 0L;
                // Each progress report carries a fraction of 0.0 and a running line count, because
                // the total number of lines is unknown while reading.
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (String.IsNullOrEmpty(line)) continue;

                    var cols = line.Split('\t');
                    if (cols.Any())
                    {
                        var @default = cols.FirstOrDefault();
                        if (!String.IsNullOrEmpty(@default))
                        {
                            fileNames.Add(@default);
                        }
                    }

                    // updating progress
                    procChanged?.Invoke(null,
                        new ProgressEventArgs(0.0, string.Format("Parsing import file: {0}", ++count)));
                }

                Values = fileNames;
                return fileNames;
            }
        }
    }
}
