/*
 * Base class for named list filters whose values are kept in a text stream that starts with a
 * column name. Subclasses supply LoadValues to read the stream. WriteToStream writes
 * FilterColumnName as a header line and then one value per line, which is the layout that
 * FileListFilter.LoadValues reads back from the first column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.CommonEventArgs;
using EventHandlers = DataAccess.CommonEventArgs.EventHandlers;

namespace AGATHA_Library
{
    public abstract class ListFilterBase
    {
        public abstract HashSet<string> LoadValues(Stream stream, EventHandlers.ProgressChangedEventHandler procChanged = null);

        public string Name { get; }
        
        public HashSet<string> Values { get; internal set; }

        public string FilterColumnName { get; }

        internal bool IsDirty { get; set; }

        protected ListFilterBase(string name, HashSet<string> values, string filterColumnName)
        {
            // Only the name is required; values and the column name may be null.
            if (String.IsNullOrEmpty(name))
            {
                throw new Exception("Filter list name cannot be empty.");
            }
            Name = name;
            Values = values;
            FilterColumnName = filterColumnName;
        }

        /// <summary>
        /// Saving as original FilePath with new progress tracking.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="values"></param>
        /// <param name="procChanged"></param>
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods",
            Justification = "Arguments should be placed in right place")]
        public virtual void WriteToStream(Stream stream, IEnumerable<string> values, EventHandlers.ProgressChangedEventHandler procChanged = null)
        {
            // Disposing the writer flushes it and closes the stream.
            using (var sw = new StreamWriter(stream))
            {
                // A null FilterColumnName writes an empty header line.
                sw.WriteLine(FilterColumnName);
                var count = 0L;
                // The values are materialized once, so counting them and looping over them read
                // the same items. An empty list skips the loop, so the division below never runs
                // with a total of zero.
                var fileNames = values as IList<string> ?? values.ToList();
                var totalCount = fileNames.Count();
                foreach (var f in fileNames)
                {
                    sw.WriteLine(f);
                    // Updating progress
                    count++;
                    // The fraction rises from 1/total to 1.0; for example, 3 values report 0.33,
                    // 0.67 and 1.0.
                    procChanged?.Invoke(null, new ProgressEventArgs((double)count / totalCount,
                        $"Importing filter entry {count} of {totalCount} Total filter entries"));
                }
            }
        }
    }
}
