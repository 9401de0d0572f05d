using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    /// <summary>
    /// Reads a tab-separated text file of the batch: lines starting with '#' are header comments,
    /// the first other line holds the column headings, and each line after it is one row of cells.
    /// </summary>
    public class TextStream : IEnumerable<string[]>, IDisposable
    {
        private readonly StreamReader _reader;
        private string[] _headings;

        public TextStream(Stream stream)
        {
            _reader = new StreamReader(stream);
        }

        /// <summary>
        /// The column headings; an empty file has none.
        /// </summary>
        public string[] GetHeadings()
        {
            if (_headings == null)
            {
                string line;
                while ((line = _reader.ReadLine()) != null && line.StartsWith("#", StringComparison.Ordinal))
                {
                }
                _headings = line == null ? new string[0] : line.Split('\t');
            }
            return _headings;
        }

        /// <summary>
        /// The rows after the headings, read once as the file goes.
        /// </summary>
        public IEnumerator<string[]> GetEnumerator()
        {
            GetHeadings();
            string line;
            while ((line = _reader.ReadLine()) != null)
            {
                if (line.Length == 0)
                    continue;
                yield return line.Split('\t');
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
