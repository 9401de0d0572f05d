using DataAccess.Constants;
using DataAccess.Interfaces;
using System;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a per-sample genotyping or copy-number QC report keyed by cel_files. The call, het
    /// and hom rates are floats; the copy-number columns (MAPD, "CN passes QC" and the like) keep
    /// their text.
    /// </summary>
    public class CNReportTextTableReader : TextTableReader, ICNReportTextTableReader
    {
        public CNReportTextTableReader()
        {
            IDColumnName = AxiomCnReportColumnKeys.sample;
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (name.Equals(SampleTableColumnKeys.CallRate, StringComparison.OrdinalIgnoreCase) ||
                name.Equals(SampleTableColumnKeys.HetRate, StringComparison.OrdinalIgnoreCase) ||
                name.Equals(SampleTableColumnKeys.HomRate, StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, null, new StringToFloatConverter());

            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
