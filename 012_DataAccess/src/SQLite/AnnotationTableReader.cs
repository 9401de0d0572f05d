/*
 * Reads an annotation SQLite file. Static helpers open their own read-only connection to report
 * the array type or to list the Annotations columns with display names. For row reading,
 * Initialize passes the ProbeSet_ID column and the Annotations table to the base reader. The base
 * reader opens the connection and calls OnInitialize, which loads the array type, the Localization
 * table and the chromosome map, before it calls CreateColumn for each column. SQLite errors reach
 * callers as a generic corruption message.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataAccess.Constants;

namespace DataAccess.SQLite
{
    public class AnnotationTableReader : SQLiteTableReader, DataAccess.Interfaces.IAnnotationTableReader
    {
        /// <summary>
        /// Maps chromosome key to short name. OnInitialize fills it, and every ChromosomeConverter
        /// shares it by reference; it is empty when the Chromosome table could not be read.
        /// </summary>
        private Dictionary<long, string> _chromosomeMappings;
        /// <summary>
        /// Maps column name to English display name; OnInitialize loads it before the base reader
        /// makes any CreateColumn call.
        /// </summary>
        private Dictionary<string, string> _localizationTable;

        /// <summary>
        /// Set in OnInitialize; after a successful Initialize it is never null or whitespace.
        /// </summary>
        public string ArrayType { get; private set; }

        public AnnotationTableReader()
        {

        }

        /// <summary>
        /// Get annotation type of annotation file
        /// </summary>
        public static string GetAnnotationType(string annotationFilePath)
        {
            // A missing file raises FileNotFoundException with only the file name in its message.
            // Only SQLiteException is turned into the generic error; other exceptions pass
            // through. The result is null when the Information table has no array_type row.
            if (!File.Exists(annotationFilePath))
            {
                throw new FileNotFoundException(string.Format("The file \"{0}\" does not exist.", Path.GetFileName(annotationFilePath)), annotationFilePath);
            }

            try
            {
                using (SQLiteConnection connection = GetConnection(annotationFilePath))
                {
                    connection.Open();

                    return GetArrayType(connection);
                }
            }
            catch (SQLiteException)
            {
                throw new Exception("Error occurred while reading annotation file. (File might be corrupted)");
            }
        }

        /// <summary>
        /// Get annotation information
        /// </summary>
        public static void GetAnnotationInfo(string annotationFilePath, out string arrayType, out KeyValuePair<string, string>[] columns, out string message)
        {
            message = null;
            if (!File.Exists(annotationFilePath))
            {
                throw new FileNotFoundException(string.Format("The file \"{0}\" does not exist.", Path.GetFileName(annotationFilePath)), annotationFilePath);
            }

            try
            {
                using (SQLiteConnection connection = GetConnection(annotationFilePath))
                {
                    connection.Open();

                    arrayType = GetArrayType(connection);

                    string msg = string.Empty;
                    string[] names = GetAllColumns(connection, AnnotationConstants.ANNOTATION_TABLE_NAME, out msg);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        message = msg;
                    }

                    var localizationTables = ReadLocalizationTable(connection, "Localization");

                    columns = new KeyValuePair<string, string>[names.Length];

                    for (int i = 0; i < names.Length; i++)
                    {
                        string name = names[i];
                        string displayName;

                        if (name.Equals("Affy_SNP_ID", StringComparison.OrdinalIgnoreCase))
                        {
                            displayName = "affy_snp_id_annot";
                        }
                        else if (!localizationTables.TryGetValue(name, out displayName))
                        {
                            displayName = name;
                        }

                        columns[i] = new KeyValuePair<string, string>(name, displayName);
                    }
                }
            }
            catch (SQLiteException)
            {
                throw new Exception("Error occurred while reading annotation file. (File might be corrupted)");
            }
        }

        /// <summary>
        /// Returns the value of the first Information row whose key equals array_type, ignoring
        /// case, or null when none matches. A missing Information table surfaces to callers as
        /// SQLiteException.
        /// </summary>
        private static string GetArrayType(SQLiteConnection connection)
        {
            string arrayType = null;

            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Format("select {0}, {1} from {2}", AnnotationConstants.ANNOTATION_INFO_KEY, AnnotationConstants.ANNOTATION_INFO_VALUE, AnnotationConstants.ANNOTATION_INFO_TABLE_NAME);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string key = reader.GetString(0);

                        if (key != null && key.Equals(AnnotationConstants.ARRAY_TYPE_KEY_NAME, StringComparison.OrdinalIgnoreCase))
                        {
                            arrayType = reader.GetString(1);
                            break;
                        }
                    }
                }
            }

            return arrayType;
        }

        public void Initialize(string databaseFilePath, string[] columns = null)
        {
            Initialize(databaseFilePath, AnnotationConstants.ANNOTATION_TABLE_ID_COLUMN_NAME, AnnotationConstants.ANNOTATION_TABLE_NAME, columns);
        }

        protected override void OnInitialize()
        {
            try
            {
                // A blank array type aborts initialization with a plain Exception, which the
                // SQLiteException handler below does not rewrap.
                ArrayType = GetArrayType(_connection);
                if (string.IsNullOrWhiteSpace(ArrayType))
                {
                    throw new Exception("Unable to determine the array type of this annotation file.");
                }

                _localizationTable = SQLiteTableReader.ReadLocalizationTable(_connection, AnnotationConstants.ANNOTATION_LOCALIZATION_TABLE_NAME);

                var chromosomeMapping = new Dictionary<long, string>();

                // Any failure reading the Chromosome table, including its absence, empties the map
                // instead of failing, and rows read before the error are discarded. Chromosome
                // values then show as their plain text. For a duplicate key, the later row wins.
                try
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format("select {0}, {1} from {2}", AnnotationConstants.CHROMOSOME_TABLE_NUMBER_COLUMN_NAME, AnnotationConstants.CHROMOSOME_TABLE_NAME_COLUMN_NAME, AnnotationConstants.CHROMOSOME_TABLE_NAME);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                chromosomeMapping[reader.GetInt64(0)] = reader.GetString(1);
                            }
                        }
                    }
                }
                catch
                {
                    chromosomeMapping.Clear();
                }

                _chromosomeMappings = chromosomeMapping;

                // Runs last, so the base hook sees ArrayType and both lookup tables already set.
                base.OnInitialize();
            }
            catch (SQLiteException)
            {
                throw new Exception("Error occurred while reading annotation file. (File might be corrupted)");
            }
        }

        /// <summary>
        /// Affy_SNP_ID is renamed in both name and display name and skips localization. The
        /// chromosome check then uses the possibly renamed name, matching Chromosome or chr_annot
        /// ignoring case. Such a column is declared as string whatever its stored type, because its
        /// converter returns text.
        /// </summary>
        protected override SQLiteTableColumn CreateColumn(string name, string displayName, Type fieldType, int columnIndex, int databaseColumnIndex)
        {
            if (name.Equals(AnnotationConstants.AFFY_SNP_ID_COLUMN_NAME, StringComparison.OrdinalIgnoreCase))
            {
                name = AnnotationConstants.AFFY_SNP_ID_COLUMN_SHORTNAME;
                displayName = AnnotationConstants.AFFY_SNP_ID_COLUMN_SHORTNAME;
            }
            else
            {
                string newName;
                if (_localizationTable.TryGetValue(name, out newName))
                {
                    displayName = newName;
                }
            }

            if (AnnotationConstants.CHROMOSOME_ALIAS.Any(c => c.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                return new SQLiteTableColumn(name, displayName, typeof(string), columnIndex, databaseColumnIndex, new ChromosomeConverter(_chromosomeMappings));
            }

            return base.CreateColumn(name, displayName, fieldType, columnIndex, databaseColumnIndex);
        }

        /// <summary>
        /// Returns lookup list of chromosome keys and names up to 32-bits
        /// </summary>
        public IReadOnlyDictionary<int, Tuple<string, string>> ReadChromosomeTable()
        {
            var ret = new Dictionary<int, Tuple<string, string>>();

            try
            {
                using (SQLiteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = string.Format("select {0}, {1}, {2} from {3}"
                        , AnnotationConstants.CHROMOSOME_TABLE_KEY_COLUMN_NAME
                        , "name"
                        , AnnotationConstants.CHROMOSOME_TABLE_SHORT_NAME_COLUMN_NAME
                        , AnnotationConstants.CHROMOSOME_TABLE_NAME);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var key = reader.GetInt64(0);
                            if (key < 0x80000000)
                            {
                                ret[(int)key] = new Tuple<string, string>(reader.GetString(1), reader.GetString(2));
                            }
                        }
                    }
                }
            }
            catch
            {
                ret.Clear();
            }

            return ret;
        }

        /// <summary>
        /// Null stays null, and a long found in the map gives its short name. Anything else, such
        /// as a long 99 not in the map or a string, becomes its ToString text, e.g. "99".
        /// </summary>
        private class ChromosomeConverter : Interfaces.ITableColumnConverter
        {
            private readonly Dictionary<long, string> _chrMappings;

            public ChromosomeConverter(Dictionary<long, string> chrMappings)
            {
                _chrMappings = chrMappings;
            }

            public object ConvertValue(object obj)
            {
                if (obj == null) return null;

                if (obj is long)
                {
                    if (_chrMappings.TryGetValue((long)obj, out string value))
                    {
                        return value;
                    }
                }

                return obj.ToString();
            }
        }
    }
}
