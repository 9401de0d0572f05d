/*
 * Checks the whole-genome view data that runs without WPF. WriteGenomicAnnotation builds a small
 * SQLite annotation file with an info table, a PAR table and, unless told otherwise, a cytoband
 * table. The first test reads one back and builds chromosomes and a cytoband track from it; the
 * second puts several such files in a library folder and checks which one the selection view model
 * offers for the batch's genome. The last moves a location navigator around a 1000-long genome and
 * steps through its history. Dir, CreateBatch and CreateFake come from the base class.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.Table.JalbeLixGenomicAnnotation;
using AGATHA_ResultViews.WholeGenomeView.Cytoband;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;
using AGATHA_Services;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The whole genome view's data that runs without WPF: the genomic annotation file (its
    /// choice, cytobands and chromosomes) and the location history behind zoom, pan, undo and
    /// redo.
    /// </summary>
    public class WholeGenomeViewTests : CNTestBase
    {
        /// <summary>A JalbeLix genomic annotation file: info table and UCSC-style browse tables.</summary>
        private string WriteGenomicAnnotation(string name, string genomeVersion, bool withCytobands = true)
        {
            var path = Path.Combine(Dir, name);
            // Opening the connection creates the SQLite file at path when it does not exist yet.
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                // Each statement runs on its own command, disposed after the statement.
                void Run(string sql)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }

                Run("create table info (key text, value text)");
                // The genome version comes from the argument, so the selection test can write
                // files for different genomes; species and build are the same in every file.
                Run($"insert into info values ('genome-version', '{genomeVersion}'), ('genome-species', 'Homo sapiens'), ('jalbelix-annotation-jalbelix-build', '36')");
                Run("create table browse_par (chrom text, chromStart integer, chromEnd integer, name text)");
                Run("insert into browse_par values ('chrX', 10000, 2781479, 'PAR1')");
                // Without cytobands the file lacks browse_cytoband, the case the selection test
                // expects to be left out.
                if (withCytobands)
                {
                    Run("create table browse_cytoband (chrom text, chromStart integer, chromEnd integer, name text, gieStain text)");
                    // Six bands: four on chr1 in position order, with the centromere stain written
                    // once as 'acen' and once as 'ACEN', one on chr10 with a stain GieStain lacks,
                    // and one on chrX.
                    Run("insert into browse_cytoband values ('chr1', 0, 2300000, 'p36.33', 'gneg'), ('chr1', 121700000, 125100000, 'p11.1', 'acen'), " +
                        "('chr1', 125100000, 128000000, 'q11', 'ACEN'), ('chr1', 128000000, 248956422, 'q44', 'gpos50'), " +
                        "('chr10', 0, 133797422, 'p15.3', 'oddstain'), ('chrX', 0, 156040895, 'p22.33', 'gneg')");
                }
            }

            return path;
        }

        [Fact]
        public void Cytobands_FromTheGenomicAnnotationFile_GiveTheChromosomesAndTheirArms()
        {
            var reader = new NAGAFileReader(WriteGenomicAnnotation("hg38.db", "hg38"));
            Assert.Equal(new[] { "browse_cytoband", "browse_par", "info" }, reader.GetAllTableNames());
            Assert.Equal(("chrX", 10000L, 2781479L, "PAR1"), reader.GetPARs().Select(p => (p.ChrName, p.Start, p.Stop, p.Name)).Single());
            var cytobands = reader.GetCytobands();
            Assert.Equal(6, cytobands.Count);

            // Chromosomes go by number, then by name; named ones are keyed after 22.
            var extents = cytobands.GroupBy(c => ChromosomeCollection.GetShortname(c.ChrName))
                .ToDictionary(g => g.Key, g => new GenomicLocation(g.Min(c => c.Start), g.Max(c => c.Stop)));
            var chromosomes = new ChromosomeCollection(extents);
            Assert.Equal(new[] { ("1", 1), ("10", 10), ("X", 23) }, chromosomes.AllChromosomes.Select(c => (c.Shortname, c.ChrKey)));
            Assert.Equal(new GenomicLocation(0, 248956422), chromosomes.AllChromosomes[0].Location);
            // 23, the key of X, is the largest key in the collection.
            Assert.Equal(23, chromosomes.MaxChrByte);

            // As the cytoband track builds a chromosome: stains match in any case, other names are unknown.
            var chr1 = new ChrCytobandVM(1);
            // The bands go in backwards, q44 first, so the order checked after Initialize comes
            // from Initialize itself.
            foreach (var band in cytobands.Where(c => c.ChrName == "chr1").Reverse())
            {
                // Parsing ignores case, so 'acen' and 'ACEN' give the same stain; a name with no
                // member becomes unknown.
                var stain = System.Enum.TryParse<GieStain>(band.GieStain, true, out var s) ? s : GieStain.unknown;
                chr1.Cytobands.Add(new CytobandVM(band.CytobandId, stain, new GenomicLocation(band.Start, band.Stop), new GenomicLocation(band.Start, band.Stop)));
            }
            chr1.Initialize();
            Assert.Equal(new[] { "p36.33", "p11.1", "q11", "q44" }, chr1.Cytobands.Select(c => c.Id));
            // The two halves meet at 125100000, where p11.1 ends and q11 begins.
            Assert.Equal(new GenomicLocation(0, 125100000), chr1.FirstHalf);
            Assert.Equal(new GenomicLocation(125100000, 248956422), chr1.SecondHalf);
            // "oddstain" has no GieStain member, so chr10's band would get unknown.
            Assert.False(System.Enum.TryParse<GieStain>("oddstain", true, out _));
        }

        [Fact]
        public void GenomicAnnotationChoice_OffersTheFilesForTheBatchGenome_AndRejectsAnotherGenome()
        {
            using (var result = CreateBatch())
            {
                // The batch's annotation says hg38, the genome the offered files must match.
                result.SetAnnotationInformation("annotation.db", new Dictionary<string, string> { ["genome-version"] = "hg38" });
                var library = Directory.CreateDirectory(Path.Combine(Dir, "library")).FullName;
                var hg19 = WriteGenomicAnnotation("a_hg19.db", "hg19");
                File.Move(hg19, Path.Combine(library, "a_hg19.db"));
                File.Move(WriteGenomicAnnotation("b_hg38.db", "hg38"), Path.Combine(library, "b_hg38.db"));
                File.Move(WriteGenomicAnnotation("c_nobands.db", "hg38", withCytobands: false), Path.Combine(library, "c_nobands.db"));
                // A .db file that is not a SQLite database at all.
                File.WriteAllText(Path.Combine(library, "d_text.db"), "not a database");
                var configuration = CreateFake<IConfigurationService>(out var fake);
                fake.Values["LibraryPath"] = library;

                var vm = new JalbeLixGenomicAnnotationSelectionVM(result, configuration, null, null, new DirectoryService());
                // Of the four files only b_hg38.db is offered: a_hg19.db is for another genome,
                // c_nobands.db has no cytobands and d_text.db cannot be read.
                Assert.Equal(new[] { "b_hg38.db" }, vm.AnnotationFiles.Select(f => f.FileName));
                // These values come from the info table of the offered file.
                Assert.Equal(("hg38", "Homo sapiens", "36"), (vm.GenomeVersion, vm.GenomeSpecies, vm.JalbeLixVersion));
                Assert.True(vm.Validate(out _));

                // Picking the hg19 file by hand makes the choice invalid, with an error naming
                // hg19.
                vm.CurrentAnnotationFile = JalbeLixGenomicAnnotationSelectionVM.ReadDescription(Path.Combine(library, "a_hg19.db"));
                Assert.True(vm.DisplayError);
                Assert.False(vm.Validate(out var error));
                Assert.Contains("hg19", error);
                // ReadDescription returns null, not an exception, for a file that is not a
                // database.
                Assert.Null(JalbeLixGenomicAnnotationSelectionVM.ReadDescription(Path.Combine(library, "d_text.db")));
            }
        }

        [Fact]
        public void Locations_StayInsideTheGenome_AndGoBackAndForward()
        {
            var navigator = new WGVLocationNavigator { FullLocation = new GenomicLocation(0, 1000), MinLocationLength = 100 };
            // With false the move leaves nothing to undo; with true, as below, the location before
            // the move can be gone back to.
            Assert.True(navigator.MoveTo(new GenomicLocation(0, 1000), false));
            Assert.False(navigator.CanUndo);

            // Too short a location is widened around its middle; one past an end is moved back in.
            navigator.MoveTo(new GenomicLocation(200, 260), true);
            // 200..260 is 60 long, under the minimum of 100, so it grows by 20 on each side of its
            // middle, 230.
            Assert.Equal(new GenomicLocation(180, 280), navigator.CurrentLocation);
            navigator.MoveTo(new GenomicLocation(950, 1150), true);
            // 950..1150 passes the end by 150, so it is moved back by 150 to 800..1000.
            Assert.Equal(new GenomicLocation(800, 1000), navigator.CurrentLocation);
            // 900..1100 is moved back to 800..1000 too; since the view is already there, MoveTo
            // returns false and records nothing, as the first Undo going to 180..280 shows.
            Assert.False(navigator.MoveTo(new GenomicLocation(900, 1100), true));

            Assert.True(navigator.Undo());
            Assert.Equal(new GenomicLocation(180, 280), navigator.CurrentLocation);
            Assert.True(navigator.Undo());
            Assert.Equal(new GenomicLocation(0, 1000), navigator.CurrentLocation);
            // Nothing is left before the full genome.
            Assert.False(navigator.Undo());
            Assert.True(navigator.Redo());
            Assert.Equal(new GenomicLocation(180, 280), navigator.CurrentLocation);

            // A new place (here where a pan started) drops the locations to redo.
            navigator.AddToUndo(new GenomicLocation(300, 400));
            Assert.False(navigator.CanRedo);
            // AddPadding adds a tenth of the length on each side: 200..1100 is 900 long, so 90
            // each way gives 110..1190.
            Assert.Equal(new GenomicLocation(110, 1190), WGVLocationNavigator.AddPadding(new GenomicLocation(200, 1100)));
            Assert.True(navigator.MoveTo(new GenomicLocation(-5000, 5000), false));
            // A location wider than the genome is cut to the full 0..1000; this still counts as a
            // move because the view was at 180..280.
            Assert.Equal(new GenomicLocation(0, 1000), navigator.CurrentLocation);
        }
    }
}
