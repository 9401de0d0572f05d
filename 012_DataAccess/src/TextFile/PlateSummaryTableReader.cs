/*
 * Reads a plate summary text table whose rows are keyed by plate barcode. It overrides column
 * creation so known headers get readable display names and numeric types. Each header passes
 * through CreateColumn once. Float and int columns get a matching string converter. Every other
 * column stays a string with no converter and keeps its header as display name.
 */
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    public class PlateSummaryTableReader : TextTableReader, IPlateSummaryTableReader
    {
        public PlateSummaryTableReader()
        {
            IDColumnName = "plate_barcode";
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            var displayName = name;
            var dataType = typeof(string);
            // Matching is exact and case-sensitive, and an unlisted header falls through as a
            // string column named after itself. plate_qc_result and plate_controls_in_normal_wells
            // only get a display name and also stay strings.
            switch (name)
            {
                case "plate_barcode":
                    displayName = "Plate Barcode";
                    break;
                case "plate_qc_result":
                    displayName = "Result";
                    break;
                case "plate_qc_percentsamplespassed":
                    displayName = "Percent of passing samples";
                    dataType = typeof(float);
                    break;
                case "plate_qc_averagecallrate":
                    displayName = "Average call rate for passing samples";
                    dataType = typeof(float);
                    break;
                case "plate_num_of_files":
                    displayName = "Number of files in a batch";
                    dataType = typeof(int);
                    break;
                case "plate_num_of_files_failed_dish_qc":
                    displayName = "Number of files failing dish QC";
                    dataType = typeof(int);
                    break;
                case "plate_num_of_files_failed_qc_call_rate":
                    displayName = "Number of files failing QC Call rate";
                    dataType = typeof(int);
                    break;
                case "plate_num_of_samples_passed":
                    displayName = "Number of samples that passed";
                    dataType = typeof(int);
                    break;
                case "plate_number_of_controls_found":
                    displayName = "Number of controls found";
                    dataType = typeof(int);
                    break;
                case "plate_controls_in_normal_wells":
                    displayName = "Controls in normal wells";
                    break;
            }

            // The converter follows the chosen type: plate_num_of_files becomes int with
            // StringToIntConverter, plate_qc_averagecallrate becomes float with
            // StringToFloatConverter, and string columns pass null.
            ITableColumnConverter converter = null;
            if (dataType == typeof(float))
            {
                converter = new StringToFloatConverter();
            }
            else if (dataType == typeof(int))
            {
                converter = new StringToIntConverter();
            }
            return new TextTableColumn(name, dataType, columnIndex, textColumnIndex, displayName, converter);
        }
    }
}
