/*
 * A table reader that wraps a CSV type-converting reader, passes it the stream on Initialize, and
 * exposes its rows with IDs reduced to file names.
 */
using System.IO;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Table.TempAttribute
{
    public class CSVTempAttributeFileTableReader : TempAttributeFileTableReader, ICSVTempAttributeFileTableReader
    {
        public CSVTempAttributeFileTableReader(ICSVTypeConverterTableReader table)
        {
            InnerReader = table;
        }

        public void Initialize(Stream stream)
        {
            ((ICSVTypeConverterTableReader)InnerReader).Initialize(stream);
            Initialize();
        }
    }
}
