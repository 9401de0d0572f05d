using DataAccess.Interfaces;
using System;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the batch allele consistency test (QC\BAC_test.txt), keyed by probeset_id. With
    /// AllColumns unset only the passBACTest column is read, the one the SNP summary shows.
    /// </summary>
    public class BAlleleFrequencyTestTextTableReader : TextTableReader, IBAlleleFrequencyTestTextTableReader
    {
        public BAlleleFrequencyTestTextTableReader()
        {
            IDColumnName = "probeset_id";
        }

        public bool AllColumns { get; set; }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (!AllColumns && !name.Equals("passBACTest", StringComparison.OrdinalIgnoreCase))
                return null;

            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
