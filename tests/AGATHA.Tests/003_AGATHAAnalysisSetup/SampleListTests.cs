/*
 * Reads tab- and comma-separated sample lists with the Sample Filename reader and builds InputFile
 * objects from the names in them. Each test gets a harness whose directory holds the list and,
 * where needed, a scan file from WriteCel. The checks cover a file-name column under another
 * heading, a quoted comma, a list with no file-name column, a row with an empty file name, and a
 * named file that is not a scan.
 */
using System;
using System.IO;
using System.Linq;
using AGATHA_AnalysisSetup;
using DataAccess.TextFile;
using Xunit;

namespace AGATHA.Tests.AnalysisSetupTests
{
    /// <summary>
    /// "Import Samples and Attributes by Txt" (AnalysisSetupVM.AddFilesByTxt) reads the list with
    /// the Sample Filename reader and makes an InputFile, which reads the array type from the scan
    /// file, for each file named; these are the steps of it that load here.
    /// </summary>
    public class SampleListTests
    {
        [Fact]
        public void Txt_list_names_the_cel_files_with_their_attributes_and_array_type()
        {
            using (var h = new SetupHarness())
            {
                h.WriteCel("a.CEL");
                var list = Path.Combine(h.Dir, "samples.txt");
                // The cel_files heading is taken as the file-name column, so it is left out of
                // Columns and its value becomes the row ID. The other values stay in column order.
                File.WriteAllText(list, "Gender\tcel_files\tPlate\nfemale\ta.CEL\tP1\n");
                var reader = new SampleFilenameWithAlternativeNameTextTableReader();
                reader.Initialize(File.OpenRead(list));

                Assert.Equal(new[] { "Gender", "Plate" }, reader.Columns.Select(c => c.Name));
                Assert.True(reader.MoveNext());
                // The ID is the bare file name, joined here with the harness directory; the array
                // type is read from the scan written by WriteCel.
                var file = new InputFile(Path.Combine(h.Dir, reader.Current.ID));
                Assert.Equal(("a.CEL", "Chip"), (file.FileName, file.ArrayType));
                Assert.Equal(new object[] { "female", "P1" }, reader.Current.ColumnValues);
            }
        }

        [Fact]
        public void Csv_list_is_read_at_commas_and_a_list_without_a_cel_file_column_is_refused()
        {
            using (var h = new SetupHarness())
            {
                // as AddFilesByTxt reads it: the file name is set before the list is read
                var list = Path.Combine(h.Dir, "samples.csv");
                // The .csv list is split at commas, yet the quoted note that holds a comma stays
                // one value.
                File.WriteAllText(list, "Sample Filename,Gender,Note\na.CEL,female,\"plate 1, row A\"\n");
                var reader = new SampleFilenameWithAlternativeNameTextTableReader { FileName = list };
                reader.Initialize(File.OpenRead(list));

                Assert.Equal(new[] { "Gender", "Note" }, reader.Columns.Select(c => c.Name));
                Assert.True(reader.MoveNext());
                Assert.Equal("a.CEL", reader.Current.ID);
                Assert.Equal(new object[] { "female", "plate 1, row A" }, reader.Current.ColumnValues);

                File.WriteAllText(list, "Gender,Plate\nfemale,P1\n");
                // Initializing again on a list without the Sample Filename column fails, and the
                // message names the file set in FileName.
                var ex = Assert.Throws<InvalidDataException>(() => reader.Initialize(File.OpenRead(list)));
                Assert.Equal("The column \"Sample Filename\" cannot be found in " + list + ".", ex.Message);
            }
        }

        [Fact]
        public void Rows_without_a_file_name_are_reported_and_a_file_that_is_no_scan_has_no_array_type()
        {
            using (var h = new SetupHarness())
            {
                var list = Path.Combine(h.Dir, "samples.txt");
                // The first data row has an empty file name and the second names a file holding
                // plain text.
                File.WriteAllText(list, "Sample Filename\tGender\n\tfemale\nnot_a_scan.CEL\tmale\n");
                File.WriteAllText(Path.Combine(h.Dir, "not_a_scan.CEL"), "plain text");
                var reader = new SampleFilenameWithAlternativeNameTextTableReader();
                var errors = new System.Collections.Generic.List<RowValidationEventArgs>();
                reader.InvalidRowRead += errors.Add;
                reader.Initialize(File.OpenRead(list));

                // Initialize reports the empty name through InvalidRowRead exactly once, as
                // MissingID.
                Assert.Equal(RowValidationErrorType.MissingID, errors.Single().ErrorType);
                Assert.True(reader.MoveNext());
                // An InputFile for a file that is not a scan has a null array type rather than
                // throwing.
                Assert.Null(new InputFile(Path.Combine(h.Dir, reader.Current.ID)).ArrayType);
            }
        }
    }
}
