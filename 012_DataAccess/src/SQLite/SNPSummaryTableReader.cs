/*
 * Reads the SNPSummary table through the base reader and replaces display names with entries from
 * its Localization table. Six summary statistics stored as double are reported as floats rounded
 * to three decimals. The localization map is loaded in OnInitialize, which the base reader runs
 * before it calls CreateColumn for each column.
 */
using DataAccess.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DataAccess.SQLite
{
    public class SNPSummaryTableReader : SQLiteTableReader
    {
        /// <summary>
        /// Names are matched ignoring case, and a listed column is converted only when SQLite
        /// reports it as double.
        /// </summary>
        private static readonly string[] FLOAT_COLUMNS = new string[]
        {
            "call_rate",
            "perc_aa",
            "perc_ab",
            "perc_bb",
            "min_allele_freq",
            "h_w_pvalue",
        };

        private const string SNP_SUMMMARY_TABLE_NAME = "SNPSummary";
        private const string LOCALIZATION_TABLE_NAME = "Localization";
        private const string PROBESET_ID_COLUMN_NAME = "ps_id";

        private Dictionary<string, string> _localizationTable;

        public SNPSummaryTableReader(string databaseFilePath)
        {
        }

        protected override void OnInitialize()
        {
            _localizationTable = ReadLocalizationTable(_connection, LOCALIZATION_TABLE_NAME);

            base.OnInitialize();
        }

        protected override SQLiteTableColumn CreateColumn(string name, string displayName, Type fieldType, int columnIndex, int databaseColumnIndex)
        {
            string newName;
            if (_localizationTable.TryGetValue(name, out newName))
            {
                displayName = newName;
            }

            // All other columns go to the base rule, which rounds float values.
            if (FLOAT_COLUMNS.Any(c => c.Equals(name, StringComparison.OrdinalIgnoreCase) && fieldType == typeof(double) && fieldType != typeof(float)))
            {
                return new SQLiteTableColumn(name, displayName, typeof(float), columnIndex, databaseColumnIndex, new DoubleToFloatColumn());
            }

            return base.CreateColumn(name, displayName, fieldType, columnIndex, databaseColumnIndex);
        }


        private class DoubleToFloatColumn : Interfaces.ITableColumnConverter
        {
            /// <summary>
            /// A writable en-US number format set to three decimals, so the "N" format below gives
            /// three fractional digits.
            /// </summary>
            NumberFormatInfo rinf;
            public DoubleToFloatColumn()
            {
                this.rinf = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
                this.rinf.NumberDecimalDigits = 3;
            }
            public object ConvertValue(object obj)
            {
                if (obj != null)
                {
                    float ProbeVal;
                    // The value is read as a float through its invariant text; text that does not
                    // parse leaves 0. As a worked case, a double 0.98765 becomes 0.98765f, formats
                    // as "0.988" and comes back as 0.988f.
                    float.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Float, Utils.EnglishCulture, out ProbeVal);
                    // The N format adds group separators, e.g. "1,234.568"; float.Parse reads them
                    // back with the same en-US format.
                    return float.Parse(ProbeVal.ToString("N", rinf), NumberStyles.Float | NumberStyles.AllowThousands, rinf);
                }
                return obj;
            }
        }
    }
}
