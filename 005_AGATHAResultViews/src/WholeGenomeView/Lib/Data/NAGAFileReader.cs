/*
 * Reads region rows from an SQLite annotation file and keeps each list after its first read.
 * GetCytobands and GetPARs both go through ReadRegions, which first asks GetAllTableNames whether
 * the table exists, so the table-name list is read before any region table and is itself kept.
 * Each read opens its own connection and disposes it when done, so no connection is held between
 * calls. The three lists start as null and are filled on first request; a list read empty stays an
 * empty list and is not read again.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataAccess.SQLite;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data
{
    /// <summary>
    /// Reads the cytobands and pseudoautosomal regions of a JalbeLix genomic annotation file (an
    /// SQLite database whose browse_* tables hold chrom, chromStart, chromEnd and name columns; the
    /// cytoband table also gieStain). The lists are read once and kept.
    /// </summary>
    public class NAGAFileReader : INAGAFileReader
    {
        /// <summary>
        /// Null until the first read; once set, a list is returned as is on every later call.
        /// </summary>
        private IReadOnlyList<string> _tableNames;
        private IReadOnlyList<NAGACytoband> _cytobands;
        private IReadOnlyList<NAGAPAR> _pars;

        /// <summary>
        /// Only stores the path; the file is first opened by the first Get call.
        /// </summary>
        public NAGAFileReader(string filePath)
        {
            FilePath = filePath;
        }

        public string FileName => Path.GetFileName(FilePath);

        public string FilePath { get; }

        public IReadOnlyList<string> GetAllTableNames()
        {
            // The field is set only after the whole read succeeds, so an exception leaves it null
            // and the next call tries again.
            if (_tableNames == null)
            {
                var names = new List<string>();
                using (var connection = SQLiteTableReader.GetConnection(FilePath))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // sqlite_master lists all schema objects; filtering on type 'table' leaves
                        // out indexes, views and triggers, and the names come back sorted.
                        command.CommandText = "select name from sqlite_master where type = @type order by name";
                        command.Parameters.AddWithValue("@type", "table");
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                names.Add(reader.GetString(0));
                            }
                        }
                    }
                }

                _tableNames = names;
            }

            return _tableNames;
        }

        public IReadOnlyList<NAGACytoband> GetCytobands()
        {
            if (_cytobands == null)
            {
                var cytobands = new List<NAGACytoband>();
                // gieStain is selected as the fifth column and passed as the stain, so a row chr1,
                // 0, 2300000, p36.33, gneg becomes one NAGACytoband with those same values.
                ReadRegions(WGVConstants.NAGA.Cytoband, "gieStain",
                    (chr, start, stop, name, stain) => cytobands.Add(new NAGACytoband(chr, start, stop, name, stain)));
                _cytobands = cytobands;
            }

            return _cytobands;
        }

        public IReadOnlyList<NAGAPAR> GetPARs()
        {
            if (_pars == null)
            {
                var pars = new List<NAGAPAR>();
                // A null extra column makes ReadRegions select only the four shared columns, so
                // the fifth lambda argument is null here and is ignored.
                ReadRegions(WGVConstants.NAGA.PAR, null,
                    (chr, start, stop, name, extra) => pars.Add(new NAGAPAR(chr, start, stop, name)));
                _pars = pars;
            }

            return _pars;
        }

        /// <summary>
        /// A file without the table gives no rows; rows without a chromosome or position are skipped.
        /// </summary>
        private void ReadRegions(string tableName, string extraColumn, Action<string, long, long, string, string> add)
        {
            // This is LINQ Contains over the cached names, using default string equality, which is
            // ordinal and case-sensitive.
            if (!GetAllTableNames().Contains(tableName))
            {
                return;
            }

            using (var connection = SQLiteTableReader.GetConnection(FilePath))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // the table name is one of the constant browse_* names checked above
                    command.CommandText = "select chrom, chromStart, chromEnd, name" + (extraColumn == null ? string.Empty : ", " + extraColumn) + " from " + tableName;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // chrom, chromStart and chromEnd are required, and a row missing any
                            // of them is dropped; a missing name or extra value is passed on as
                            // null instead.
                            if (reader.IsDBNull(0) || reader.IsDBNull(1) || reader.IsDBNull(2))
                            {
                                continue;
                            }

                            // Convert.ToInt64 takes whatever numeric or text form the value was
                            // stored in, so a position stored as 100, 100.0 or '100' reads as 100.
                            // Column 4 is read only when the extra column was selected, as it does
                            // not exist otherwise.
                            add(reader.GetString(0),
                                Convert.ToInt64(reader.GetValue(1)),
                                Convert.ToInt64(reader.GetValue(2)),
                                reader.IsDBNull(3) ? null : Convert.ToString(reader.GetValue(3)),
                                extraColumn == null || reader.IsDBNull(4) ? null : Convert.ToString(reader.GetValue(4)));
                        }
                    }
                }
            }
        }
    }
}
