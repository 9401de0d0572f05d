using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// The header of a Calvin file: what kind of data it holds, its identifier, when and in which
    /// locale it was made, its parameters, and the headers of the files it was made from.
    /// </summary>
    public class DataHeader
    {
        /// <summary>
        /// A header with a new file identifier, the current UTC time and the current locale.
        /// </summary>
        public DataHeader(string dataTypeIdentifier)
            : this(dataTypeIdentifier, Guid.NewGuid().ToString(),
                   DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                   CultureInfo.CurrentCulture.Name)
        {
        }

        public DataHeader(string dataTypeIdentifier, string fileIdentifier, string creationDateTime, string locale)
            : this(dataTypeIdentifier, fileIdentifier, creationDateTime, locale, new List<IParameter>(), new List<DataHeader>())
        {
        }

        public DataHeader(string dataTypeIdentifier, string fileIdentifier, string creationDateTime, string locale,
            IEnumerable<IParameter> parameters, IEnumerable<DataHeader> parentDataHeaders)
        {
            DataTypeIdentifier = dataTypeIdentifier;
            FileIdentifier = fileIdentifier;
            CreationDateTime = creationDateTime;
            Locale = locale;
            Parameters = new List<IParameter>(parameters);
            ParentDataHeaders = new List<DataHeader>(parentDataHeaders);
            DataHeaderLevels = new DataHeaderLevelCollection(this);
        }

        public string DataTypeIdentifier { get; private set; }

        public string FileIdentifier { get; private set; }

        public string CreationDateTime { get; private set; }

        public string Locale { get; private set; }

        /// <summary>
        /// The parameters of this header, in file order.
        /// </summary>
        public IList<IParameter> Parameters { get; private set; }

        /// <summary>
        /// The headers of the files this data was made from (a List&lt;DataHeader&gt;).
        /// </summary>
        public IList<DataHeader> ParentDataHeaders { get; private set; }

        /// <summary>
        /// This header and the headers nested within it, by level or by data type identifier.
        /// </summary>
        public DataHeaderLevelCollection DataHeaderLevels { get; private set; }

        /// <summary>
        /// Level 0 is the header itself; level n + 1 is the first parent of level n.
        /// </summary>
        public class DataHeaderLevelCollection
        {
            private readonly DataHeader header;

            public DataHeaderLevelCollection(DataHeader header)
            {
                this.header = header;
            }

            /// <exception cref="ArgumentOutOfRangeException">If there is no header at that level.</exception>
            public DataHeader this[int index]
            {
                get
                {
                    if (index < 0)
                        throw new ArgumentOutOfRangeException("index", index, "No data header at this level.");
                    DataHeader level = header;
                    for (int i = 0; i < index; i++)
                    {
                        if (level.ParentDataHeaders.Count == 0)
                            throw new ArgumentOutOfRangeException("index", index, "No data header at this level.");
                        level = level.ParentDataHeaders[0];
                    }
                    return level;
                }
            }

            /// <summary>
            /// The first header, searching this one and then its parents depth first, with the
            /// given data type identifier; null if there is none.
            /// </summary>
            public DataHeader this[string dataTypeIdentifier]
            {
                get { return Find(header, dataTypeIdentifier); }
            }

            private static DataHeader Find(DataHeader header, string dataTypeIdentifier)
            {
                if (header.DataTypeIdentifier == dataTypeIdentifier)
                    return header;
                foreach (DataHeader parent in header.ParentDataHeaders)
                {
                    DataHeader found = Find(parent, dataTypeIdentifier);
                    if (found != null)
                        return found;
                }
                return null;
            }
        }
    }
}
