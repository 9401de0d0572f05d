/*
 * Pairs four type-converting readers, each with its own text table reader, which the constructor
 * assigns to Table. Each Initialize(Stream) hands the stream to that table through its
 * ITextTableReader interface, then calls the parameterless Initialize, so the rows are read before
 * it runs. The classes differ only in the table reader they create and the interface they
 * implement.
 */
using System.IO;
using DataAccess.Interfaces;
using DataAccess.TextFile;

namespace DataAccess
{
    /// <summary>
    /// TypeConverterTableReader over a comma-separated table.
    /// </summary>
    public class CSVTypeConverterTableReader : TypeConverterTableReader, ICSVTypeConverterTableReader
    {
        /// <summary>
        /// Table must be an ITextTableReader, because Initialize(Stream) casts it to one.
        /// </summary>
        public CSVTypeConverterTableReader()
        {
            Table = new CSVTableReader();
        }

        /// <summary>
        /// Reads the stream into Table first; the parameterless Initialize is called only
        /// afterwards.
        /// </summary>
        public void Initialize(Stream stream)
        {
            ((ITextTableReader)Table).Initialize(stream);
            Initialize();
        }
    }

    /// <summary>
    /// TypeConverterTableReader over a sample table keyed by "Sample Filename".
    /// </summary>
    public class SampleFilenameTypeConverterTableReader : TypeConverterTableReader, ISampleFilenameTypeConverterTableReader
    {
        public SampleFilenameTypeConverterTableReader()
        {
            Table = new SampleFilenameTextTableReader();
        }

        /// <summary>
        /// Same read-then-Initialize order as CSVTypeConverterTableReader.
        /// </summary>
        public void Initialize(Stream stream)
        {
            ((ITextTableReader)Table).Initialize(stream);
            Initialize();
        }
    }

    /// <summary>
    /// TypeConverterTableReader over a sample table keyed by "Sample Filename" or cel_files.
    /// </summary>
    public class SampleFilenameWithAlternativeNameTypeConverterTableReader : TypeConverterTableReader, ISampleFilenameWithAlternativeNameTypeConverterTableReader
    {
        public SampleFilenameWithAlternativeNameTypeConverterTableReader()
        {
            Table = new SampleFilenameWithAlternativeNameTextTableReader();
        }

        /// <summary>
        /// Same read-then-Initialize order as CSVTypeConverterTableReader.
        /// </summary>
        public void Initialize(Stream stream)
        {
            ((ITextTableReader)Table).Initialize(stream);
            Initialize();
        }
    }

    /// <summary>
    /// TypeConverterTableReader over a table keyed by probeset_id.
    /// </summary>
    public class AlternateProbesetIdTypeConverterTableReader : TypeConverterTableReader, IAlternateProbesetIdTypeConverterTableReader
    {
        public AlternateProbesetIdTypeConverterTableReader()
        {
            Table = new AlternateProbesetIdTextTableReader();
        }

        /// <summary>
        /// Same read-then-Initialize order as CSVTypeConverterTableReader.
        /// </summary>
        public void Initialize(Stream stream)
        {
            ((ITextTableReader)Table).Initialize(stream);
            Initialize();
        }
    }
}
