using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataAccess.Constants;
using DataAccess.SQLite;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a library .specialSNPs file: tab separated, '#' comment lines, a header naming
    /// probeset_id, chr, copy_male and copy_female, then one row per special probeset. A sex
    /// chromosome is one whose male and female copy numbers differ (X, Y; Z, W on avian arrays).
    /// </summary>
    public class SpecialSNPReader
    {
        private readonly Dictionary<string, SpecialSNPsData> _rowsById;

        /// <summary>
        /// Reads the whole file; a probeset listed twice keeps its last row.
        /// </summary>
        public SpecialSNPReader(string filePath)
        {
            FilePath = filePath;
            _rowsById = new Dictionary<string, SpecialSNPsData>();
            foreach (var row in ReadRows(filePath))
                _rowsById[row.probeset_id] = row;
        }

        public string FilePath { get; }

        /// <summary>
        /// The row of a special probeset; false for a probeset the file does not list.
        /// </summary>
        public bool TryGetSpecialSNP(string probesetId, out SpecialSNPsData data)
        {
            return _rowsById.TryGetValue(probesetId, out data);
        }

        /// <summary>
        /// The special probesets keyed by (chromosome, position) as the library's annotation
        /// database (.annot.db) places them: its probeset id, its Chromosome column (by chromosome
        /// name) and its position column ("position", "start" or "physical position", ignoring case,
        /// '_' for ' '); special probesets the annotation does not place are left out.
        /// </summary>
        public static Dictionary<Tuple<string, int>, SpecialSNPsData> ReadSpecialSNPsFileData(string specialSNPsFile, string annotationFile)
        {
            var special = new SpecialSNPReader(specialSNPsFile);
            var result = new Dictionary<Tuple<string, int>, SpecialSNPsData>();
            using (var reader = new AnnotationTableReader())
            {
                reader.Initialize(annotationFile);
                var names = reader.Columns.Select(c => c.Name.Replace('_', ' ').ToLowerInvariant()).ToList();
                int chrCol = names.IndexOf(AnnotationConstants.CHROMOSOME_COLUMN_NAME.ToLowerInvariant());
                int posCol = names.FindIndex(c => c == "position" || c == "start" || c == "physical position");
                if (chrCol < 0 || posCol < 0)
                    throw new InvalidDataException("The annotation file \"" + annotationFile + "\" lacks the chromosome or position column.");
                while (reader.MoveNext())
                {
                    var row = reader.Current;
                    if (!special.TryGetSpecialSNP(row.ID, out var data))
                        continue;
                    var chr = row.ColumnValues[chrCol]?.ToString();
                    // A row without a chromosome or a numeric position (none reads as empty text) is left out.
                    if (chr == null || !int.TryParse(Convert.ToString(row.ColumnValues[posCol], Utils.EnglishCulture), NumberStyles.Integer, Utils.EnglishCulture, out int position))
                        continue;
                    result[new Tuple<string, int>(chr, position)] = data;
                }
            }
            return result;
        }

        /// <summary>
        /// Chromosome names, as written in the file, of the sex chromosomes.
        /// </summary>
        public static HashSet<string> readSexChromosomes(string filePath)
        {
            return new HashSet<string>(ReadRows(filePath).Where(IsOnSexChromosome).Select(r => r.chr));
        }

        /// <summary>
        /// Probeset ids on the sex chromosomes, in file order.
        /// </summary>
        public static List<string> readProbeSetsOnSexChromosomes(string filePath)
        {
            return ReadRows(filePath).Where(IsOnSexChromosome).Select(r => r.probeset_id).ToList();
        }

        private static bool IsOnSexChromosome(SpecialSNPsData row)
        {
            return row.copy_male != row.copy_female;
        }

        private static IEnumerable<SpecialSNPsData> ReadRows(string filePath)
        {
            using (var reader = new StreamReader(filePath))
            {
                int idCol = -1, chrCol = -1, maleCol = -1, femaleCol = -1;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;
                    var cols = line.Split('\t').Select(c => c.Trim()).ToArray();
                    if (idCol < 0)
                    {
                        var header = cols.Select(c => c.ToLowerInvariant()).ToList();
                        idCol = header.IndexOf("probeset_id");
                        chrCol = header.IndexOf("chr");
                        maleCol = header.IndexOf("copy_male");
                        femaleCol = header.IndexOf("copy_female");
                        if (idCol < 0 || chrCol < 0 || maleCol < 0 || femaleCol < 0)
                            throw new InvalidDataException("The special SNPs file \"" + filePath + "\" lacks the probeset_id, chr, copy_male or copy_female column.");
                        continue;
                    }
                    var last = new[] { idCol, chrCol, maleCol, femaleCol }.Max();
                    if (cols.Length <= last)
                        continue;
                    yield return new SpecialSNPsData
                    {
                        probeset_id = cols[idCol],
                        chr = cols[chrCol],
                        copy_male = int.Parse(cols[maleCol], Utils.EnglishCulture),
                        copy_female = int.Parse(cols[femaleCol], Utils.EnglishCulture)
                    };
                }
            }
        }
    }
}
