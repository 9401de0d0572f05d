using DataAccess.Constants;
using DataAccess.Interfaces;
using System;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a per-sample genotyping or copy-number QC report keyed by cel_files. The call, het
    /// and hom rates are floats; the copy-number columns (MAPD, "CN passes QC" and the like) keep
    /// their text, unless MetricsAsNumbers is set.
    /// </summary>
    public class CNReportTextTableReader : TextTableReader, ICNReportTextTableReader
    {
        public CNReportTextTableReader()
        {
            IDColumnName = AxiomCnReportColumnKeys.sample;
        }

        /// <summary>
        /// Reads MAPD and Waviness SD, raw and corrected, as floats, as the sample table's QC
        /// colours and the Summary compare them with their limits.
        /// </summary>
        public bool MetricsAsNumbers { get; set; }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (name.Equals(SampleTableColumnKeys.CallRate, StringComparison.OrdinalIgnoreCase) ||
                name.Equals(SampleTableColumnKeys.HetRate, StringComparison.OrdinalIgnoreCase) ||
                name.Equals(SampleTableColumnKeys.HomRate, StringComparison.OrdinalIgnoreCase) ||
                (MetricsAsNumbers && (name == AxiomCnReportColumnKeys.MAPD || name == AxiomCnReportColumnKeys.WavinessSD ||
                                      name == AxiomCnReportColumnKeys.MAPDc || name == AxiomCnReportColumnKeys.WavinessSDc)))
                return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, null, new StringToFloatConverter());

            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
