/*
 * Types seven rate and concordance columns of the CN region QC table as floats through
 * StringToFloatConverter and leaves every other column to the base reader.
 */
using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the copy-number region QC table keyed by the CN region. The rates are floats; the
    /// status columns keep their text.
    /// </summary>
    public class CNRegionsQCTableReader : TextTableReader, ICNRegionsQCTableReader
    {
        public CNRegionsQCTableReader()
        {
            IDColumnName = CNRegionTableKeys.CNRegionKey;
            // Lets a QC table whose key column is headed with the QC table's ID name be keyed the
            // same way as one headed with the region key.
            idColumnAlternativeName = new string[] { CNRegionQCTableColumnKeys.ID };
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            // The switch matches names exactly, with case, so a rate header in other casing stays
            // text; the float columns are given no display name (null).
            switch (name)
            {
                case CNRegionQCTableColumnKeys.ClusterSolutionRate:
                case CNRegionQCTableColumnKeys.MinimumSolutionRate:
                case CNRegionQCTableColumnKeys.IntegerCNRawRate:
                case CNRegionQCTableColumnKeys.MinimumIntegerCNRawRate:
                case CNRegionQCTableColumnKeys.PlateInlierRate:
                case CNRegionQCTableColumnKeys.Concordance:
                case CNRegionQCTableColumnKeys.MinimumConcordance:
                    return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, null, new StringToFloatConverter());
            }

            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
