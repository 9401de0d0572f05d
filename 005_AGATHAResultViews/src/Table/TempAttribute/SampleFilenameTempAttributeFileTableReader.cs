/*
 * A table reader that wraps an ISampleFilenameWithAlternativeNameTypeConverterTableReader, passes
 * it the stream on Initialize, and exposes its rows with IDs reduced to file names.
 */
using System.IO;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Table.TempAttribute
{
    public class SampleFilenameTempAttributeFileTableReader : TempAttributeFileTableReader, ISampleFilenameTempAttributeFileTableReader
    {
        public SampleFilenameTempAttributeFileTableReader(ISampleFilenameWithAlternativeNameTypeConverterTableReader table)
        {
            InnerReader = table;
        }

        public void Initialize(Stream stream)
        {
            ((ISampleFilenameWithAlternativeNameTypeConverterTableReader)InnerReader).Initialize(stream);
            Initialize();
        }
    }
}
