/*
 * Reads and writes the Calvin binary container. It has a file header (magic number, format
 * version, data group count and first group offset), a data header that can nest parent headers,
 * and then a chain of data groups, each with a chain of data sets whose rows are fixed-width
 * records of typed columns. Reading follows the stored offsets and builds both a CalvinData tree
 * and the in-memory DataGroupInfos list that later lookups, cursors and writes depend on. New
 * group and data set headers are appended at the end of the stream, and UpdateInfos then rewrites
 * every link field from that list. Row data goes through DataSetCursor, which pages rows through a
 * buffer taken from a static, optionally enabled byte-array pool and writes changed rows back on
 * buffer switch, reset or close. All operations on one instance share one stream position and one
 * scratch buffer, so calls on the same processor must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// Each instance is bound to one stream for its whole life. The static Open and Create
    /// factories are the entry points that fill or start the group structure. A processor made with
    /// the constructor alone knows no groups, so name lookups throw until a create method adds one.
    /// The static members form a process-wide buffer pool shared by all cursors of all processors.
    /// </summary>
    public class CalvinProcessor
    {
        #region Static methods

        /// <summary>
        /// The single appendable cursor currently open on this processor, or null. The
        /// DataSetCursor constructor sets it and Close clears it. CreateDataSet, OpenDataSet and
        /// the cursor constructor refuse to open another while it is set, because an appender grows
        /// its data set at the end of the stream.
        /// </summary>
        private IDataSetCursor appendableCursor;

        /// <summary>
        /// Shared with every DataSetCursor and DataSetInfo created by this processor. They move its
        /// Position directly, so a method leaves the position wherever its last read or write ended
        /// unless it restores it explicitly, as UpdateInfos and DataSetInfo.RowCount do.
        /// </summary>
        protected readonly Stream stream;
        /// <summary>
        /// Four-byte scratch space for primitive reads and writes, sized for the widest primitive
        /// (int, uint, float). Each primitive call overwrites its front bytes before use, so
        /// nothing in it survives from one call to the next.
        /// </summary>
        protected readonly byte[] primitiveValueBuffer;

        //Static Calvin Object Pools
        private static int bufferPoolMaxBuffers = 8;
        /// <summary>
        /// The list itself is the lock object for every pool member, including the limit and the
        /// enable flag, so pool access from different threads is serialized.
        /// </summary>
        private static readonly IList<byte[]> bufferPool = new List<byte[]>(bufferPoolMaxBuffers);
        /// <summary>
        /// Pooling starts disabled. Until it is turned on, GetBuffer always allocates a new array
        /// and ReturnBuffer discards what it is given.
        /// </summary>
        private static bool bufferPooled = false;

        /// <summary>
        /// One shared instance used as the data header whenever a read skips the header, so all
        /// such CalvinData objects reference the same DataHeader.
        /// </summary>
        private static DataHeader _NULL_HEADER = new DataHeader("null");

        /// <summary>
        /// Lowering the limit trims entries from the end of the list at once. Raising it only lets
        /// later ReturnBuffer calls keep more arrays.
        /// </summary>
        public static int BufferPoolMaxBuffers
        {
            get
            {
                lock (bufferPool)
                {
                    return bufferPoolMaxBuffers;
                }
            }
            set
            {
                lock (bufferPool)
                {
                    //Set the new max
                    bufferPoolMaxBuffers = value;
                    //Adjust the size of the buffer pool if neccessary
                    while (bufferPool.Count > bufferPoolMaxBuffers)
                    {
                        bufferPool.RemoveAt(bufferPool.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Turning pooling off empties the pool, so the pool is always empty while pooling is
        /// disabled. Assigning the current value again changes nothing.
        /// </summary>
        public static bool IsBufferPooled
        {
            get
            {
                lock (bufferPool)
                {
                    return bufferPooled;
                }
            }
            set
            {
                lock (bufferPool)
                {
                    if (bufferPooled != value)
                    {
                        bufferPooled = value;
                        //Clear the pool on disable
                        if (!bufferPooled)
                        {
                            // ClearBufferPool takes the same lock again. Monitor locks are
                            // re-entrant, so this call does not block on the lock already held
                            // here.
                            ClearBufferPool();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all stored buffers
        /// </summary>
        public static void ClearBufferPool()
        {
            lock (bufferPool)
            {
                bufferPool.Clear();
            }
        }

        /// <summary>
        /// Clean out existing buffers that are >= minSize.
        /// </summary>
        /// <param name="minSize"></param>
        public static void CleanBufferPool(int minSize)
        {
            // Walking backwards lets RemoveAt run during the scan without skipping entries.
            // Example: pool lengths [100, 400, 200] with minSize 200 leave [100].
            lock (bufferPool)
            {
                //Clean out old or uneeded buffers
                for (int i = bufferPool.Count - 1; i >= 0; i--)
                {
                    if (bufferPool[i].Length >= minSize)
                    {
                        bufferPool.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns with buffers that are of the specified size.
        /// </summary>
        /// <param name="size"></param>
        public static void ReleasePooledBuffer(int size)
        {
            // Removes at most one array whose length equals size exactly, the one nearest the end.
            // Arrays of other lengths stay, even larger ones. DataSetCursor.ReleasePooledBuffer
            // calls this with its own BufferSize after its buffer has been handed back.
            lock (bufferPool)
            {
                //Clean out old or uneeded buffers
                for (int i = bufferPool.Count - 1; i >= 0; i--)
                {
                    if (bufferPool[i].Length == size)
                    {
                        bufferPool.RemoveAt(i);
                        //This will only release the first match
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an array of at least minLength bytes. When it comes from the pool it can be
        /// longer than requested, so callers must keep track of the length they asked for rather
        /// than use the array's Length. Example: pool lengths [100, 400, 200] and minLength 150
        /// return the 200 array from the end and leave [100, 400].
        /// </summary>
        public static byte[] GetBuffer(int minLength)
        {
            lock (bufferPool)
            {
                //Find suitable buffer
                if (IsBufferPooled)
                {
                    for (int i = bufferPool.Count - 1; i >= 0; i--)
                    {
                        byte[] b = bufferPool[i];
                        if (b.Length >= minLength)
                        {
                            //A suitable buffer was found
                            //We use the last one in the list to avoid moving large amounts of data around
                            //on the array - the array buffer optimizations are most efficient at the end of the list
                            bufferPool.RemoveAt(i);
                            return b;
                        }
                    }

                    //No suitable buffer found, check to see if we should clean out any old buffers
                    if (bufferPool.Count > 0)
                    {
                        // When nothing in the pool is big enough, the last entry is discarded, so
                        // a pool of arrays too small for current requests shrinks by one on each
                        // miss. Example: pool [100, 400] and minLength 500 drop the 400 array and
                        // allocate a new 500-byte one.
                        bufferPool.RemoveAt(bufferPool.Count - 1);
                    }
                }

                //No suitable buffer found, create a new one
                return new byte[minLength];
            }
        }

        /// <summary>
        /// While pooling is off the array is simply dropped. With room left it is added. In a full
        /// pool, the scan from the end replaces the first entry shorter than the incoming array, so
        /// the pool drifts toward larger arrays; if none is shorter the array is dropped. Example:
        /// limit 2, pool [100, 400], returning 300 replaces the 100 entry, giving [300, 400]. The
        /// caller must stop using the array afterwards, because a later GetBuffer can hand it to
        /// another cursor.
        /// </summary>
        public static void ReturnBuffer(byte[] buffer)
        {
            lock (bufferPool)
            {
                if (IsBufferPooled)
                {
                    if (bufferPool.Count < BufferPoolMaxBuffers)
                    {
                        //Check for room in the pool
                        bufferPool.Add(buffer);
                    }
                    else
                    {
                        //Replace the first small buffer we find
                        for (int i = bufferPool.Count - 1; i >= 0; i--)
                        {
                            if (bufferPool[i].Length < buffer.Length)
                            {
                                bufferPool[i] = buffer;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region Constructors

        /// <summary>
        /// Reads the data header and the full group and data set structure into DataGroupInfos, so
        /// the returned processor can look up and open data sets at once. Columns are built with
        /// the per-type column classes.
        /// </summary>
        public static CalvinProcessor OpenCalvinData(Stream stream, out CalvinData calvinData)
        {
            CalvinProcessor calvinProccessor = new CalvinProcessor(stream);
            calvinData = calvinProccessor.ReadCalvinData();
            return calvinProccessor;
        }
        /// <summary>
        /// Skips the data header and returns the shared null header instead. Skipping is possible
        /// because the group chain is reached by seeking to the stored first group offset, not by
        /// reading on from the end of the header.
        /// </summary>
        public static CalvinProcessor OpenCalvinData_NoHeader(Stream stream, out CalvinData calvinData)
        {
            CalvinProcessor calvinProccessor = new CalvinProcessor(stream);
            calvinData = calvinProccessor.ReadCalvinData(calvinProccessor.DataGroupInfos, false,false);
            return calvinProccessor;
        }

        /// <summary>
        /// Reads the header but builds the columns through CalvinFastReadColumn instead of the
        /// per-type column classes.
        /// </summary>
        public static CalvinProcessor OpenCalvinData_FastRead(Stream stream, out CalvinData calvinData)
        {
            CalvinProcessor calvinProccessor = new CalvinProcessor(stream);
            calvinData = calvinProccessor.ReadCalvinData(calvinProccessor.DataGroupInfos, true, true);
            return calvinProccessor;
        }

        /// <summary>
        /// Combines the two variants above: no data header is read, and columns come from
        /// CalvinFastReadColumn.
        /// </summary>
        public static CalvinProcessor OpenCalvinData_NoHeader_FastRead(Stream stream, out CalvinData calvinData)
        {
            CalvinProcessor calvinProccessor = new CalvinProcessor(stream);
            calvinData = calvinProccessor.ReadCalvinData(calvinProccessor.DataGroupInfos, false, true);
            return calvinProccessor;
        }

        /// <summary>
        /// Writes a new file header at the stream's current position: magic number, format version,
        /// a zero group count, a placeholder first-group offset, then the data header. The
        /// placeholder is back-patched with the position just after the header, and the stream is
        /// left there so CreateDataGroup or CreateDataSet can append. The zero group count is
        /// rewritten by UpdateInfos once a group is added.
        /// </summary>
        public static CalvinProcessor CreateCalvinData(Stream stream, DataHeader dataHeader)
        {
            CalvinProcessor calvinProccessor = new CalvinProcessor(stream);

            //Write Magic Number
            calvinProccessor.WriteUByte(Calvin.MAGIC_NUMBER);

            //Write File Format Version
            calvinProccessor.WriteUByte(Calvin.FILE_FORMAT);

            //Write Data Group Count
            calvinProccessor.WriteInt(0);

            //Write First Data Group Offset
            long firstDataGroupOffsetPosition = stream.Position;
            // The field's position was recorded just before this write, so it can be filled in
            // once the header's length is known.
            calvinProccessor.WriteUInt(0);

            //Write Data Header
            calvinProccessor.WriteDataHeader(dataHeader);

            //Update First Data Group Offset
            long firstDataGroupOffset = stream.Position;
            stream.Position = firstDataGroupOffsetPosition;
            // Offsets are stored as 32-bit unsigned values, so a header ending beyond
            // uint.MaxValue bytes cannot be addressed from the link field.
            if (firstDataGroupOffset > uint.MaxValue)
                throw new InvalidDataException("First data group has unsupported offset of " + firstDataGroupOffset + "; largest offset supported is " + uint.MaxValue + ".");
            calvinProccessor.WriteUInt((uint)firstDataGroupOffset);
            // Returns to the end of the header so later writes continue after it rather than over
            // it.
            stream.Position = firstDataGroupOffset;

            return calvinProccessor;
        }

        #endregion Constructors
        #region Read

        /// <summary>
        /// In-memory mirror of the group and data set chain, holding the file offsets needed to
        /// reach each one. ReadCalvinData fills it on open, the create methods append to it, and
        /// UpdateInfos writes its order back into the file's link fields. Every lookup by name
        /// searches it in order and uses the first match.
        /// </summary>
        private readonly IList<DataGroupInfo> DataGroupInfos = new List<DataGroupInfo>();

        /// <summary>
        /// Only stores the stream and allocates the scratch buffer. Nothing is read or written
        /// until a factory, a create method or GetCalvinData is used.
        /// </summary>
        public CalvinProcessor(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("Stream cannot be null.");
            this.stream = stream;
            primitiveValueBuffer = new byte[4];
        }

        #region Primitives

        /// <summary>
        /// Each primitive reader fills the front of the scratch buffer through Data.ReadAll with
        /// the value's width (1, 2 or 4 bytes) and decodes it with the matching Calvin getter.
        /// </summary>
        protected sbyte ReadByte()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 1);
            return Calvin.GetCalvinByte(primitiveValueBuffer);
        }

        protected byte ReadUByte()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 1);
            return Calvin.GetCalvinUByte(primitiveValueBuffer);
        }

        protected short ReadShort()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 2);
            return Calvin.GetCalvinShort(primitiveValueBuffer, 0);
        }

        protected ushort ReadUShort()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 2);
            return Calvin.GetCalvinUShort(primitiveValueBuffer, 0);
        }

        protected int ReadInt()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 4);
            return Calvin.GetCalvinInt(primitiveValueBuffer, 0);
        }

        protected uint ReadUInt()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 4);
            return Calvin.GetCalvinUInt(primitiveValueBuffer, 0);
        }

        protected float ReadFloat()
        {
            Data.ReadAll(stream, primitiveValueBuffer, 0, 4);
            return Calvin.GetCalvinFloat(primitiveValueBuffer, 0);
        }

        #endregion


        #region Strings

        /// <summary>
        /// Reads an int32 byte count followed by that many bytes. A negative count is rejected. An
        /// empty string is stored as a zero count with no bytes after it.
        /// </summary>
        protected string ReadString()
        {
            int size = ReadInt();
            if (size < 0)
                throw new InvalidDataException("Invalid string size: " + size);
            byte[] strbytes = new byte[size];
            Data.ReadAll(stream, strbytes, 0, strbytes.Length);
            return Calvin.GetCalvinStringContents(strbytes);
        }

        /// <summary>
        /// The count is in two-byte characters. The limit 1073741823 is the largest n for which n *
        /// 2 still fits in an int: 1073741823 * 2 = 2147483646, while one more would overflow the
        /// array length.
        /// </summary>
        protected string ReadWString()
        {
            int size = ReadInt();
            if (size < 0)
                throw new InvalidDataException("Invalid string size: " + size);
            if (1073741823 < size)
                throw new InvalidDataException("Calvin WSTRING size " + size +
                    " not supported.");
            byte[] strwbytes = new byte[size * 2];
            Data.ReadAll(stream, strwbytes, 0, strwbytes.Length);
            return Calvin.GetCalvinWStringContents(strwbytes);
        }

        #endregion

        #region Special Strings

        /// <summary>
        /// A GUID is stored as an ordinary length-prefixed string, read exactly like ReadString,
        /// not as a binary 16-byte value.
        /// </summary>
        protected string ReadGUID()
        {
            return ReadString();
        }

        /// <summary>
        /// Bounds a count read from the file by the bytes that could still hold its items, treating
        /// each item as taking at least one byte. A corrupt count therefore fails before a list of
        /// that capacity is allocated. Example: with 50 bytes available, a parameter count of 1000
        /// is rejected, while 0 through 50 pass.
        /// </summary>
        private static int CheckCount(int count, long available, string name)
        {
            if (count < 0 || count > available)
                throw new InvalidDataException("Invalid " + name + " count: " + count);
            return count;
        }


        /// <summary>
        /// Date-times and locales are stored as wide strings and returned as text without parsing.
        /// </summary>
        protected string ReadDateTime()
        {
            return ReadWString();
        }


        protected string ReadLocale()
        {
            return ReadWString();
        }

        #endregion

        #region Parameters

        /// <summary>
        /// A parameter is a wide-string name, an int32 size, a value block of that many bytes, and
        /// a wide-string type name that ToCalvinType maps to a CalvinType. The value block is read
        /// before the type is known, and its size is checked against GetCalvinSize(type) only
        /// afterwards.
        /// </summary>
        protected IParameter ReadParameter()
        {
            string name = ReadWString();
            int size = ReadInt();
            byte[] valueBytes = new byte[size];
            if (size > 0)
            {
                Data.ReadAll(stream, valueBytes, 0, valueBytes.Length);
            }
            else if (size < 0)
            {
                throw new InvalidDataException("Invalid parameter size: " + size);
            }
            string valueType = ReadWString();
            CalvinType type;
            try
            {
                type = Calvin.ToCalvinType(valueType);
            }
            catch (ArgumentException ex)
            {
                // ToCalvinType reports an unknown type name with ArgumentException. Rethrowing it
                // as InvalidDataException keeps it with the other format errors this reader
                // throws.
                throw new InvalidDataException(ex.Message, ex);
            }
            if (size < Calvin.GetCalvinSize(type))
                throw new InvalidDataException("Invalid size " + size +
                    " for parameter value type " + valueType + ".");
            // Integer values are decoded from the first four bytes as a signed or unsigned 32-bit
            // number and then narrowed with Convert, which throws OverflowException if the stored
            // number does not fit. Example: a UByte parameter whose block holds 300 fails, while
            // 200 yields 200.
            switch (type)
            {
                case CalvinType.Byte:
                    return new ByteParameter(name,
                        Convert.ToSByte(Calvin.GetCalvinInt(valueBytes, 0)));
                case CalvinType.UByte:
                    return new UByteParameter(name,
                        Convert.ToByte(Calvin.GetCalvinUInt(valueBytes, 0)));
                case CalvinType.Short:
                    return new ShortParameter(name,
                        Convert.ToInt16(Calvin.GetCalvinInt(valueBytes, 0)));
                case CalvinType.UShort:
                    return new UShortParameter(name,
                        Convert.ToUInt16(Calvin.GetCalvinUInt(valueBytes, 0)));
                case CalvinType.Int:
                    return new IntParameter(name,
                        Calvin.GetCalvinInt(valueBytes, 0));
                case CalvinType.UInt:
                    return new UIntParameter(name,
                        Calvin.GetCalvinUInt(valueBytes, 0));
                case CalvinType.Float:
                    return new FloatParameter(name,
                        Calvin.GetCalvinFloat(valueBytes, 0));
                case CalvinType.String:
                    // String parameters keep the block size alongside the text, so WriteParameter
                    // can write a block of the same size back.
                    return new StringParameter(name, type,
                        Calvin.GetCalvinStringContents(valueBytes), size);
                case CalvinType.WString:
                    return new StringParameter(name, type,
                        Calvin.GetCalvinWStringContents(valueBytes), size);
                default:
                    throw new NotImplementedException("Unrecognized Calvin type: " +
                        type);
            }
        }

        #endregion

        #region DataHeaders

        /// <summary>
        /// Reads one header and, recursively, each parent header it lists.
        /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException before a
        /// deeply nested chain of parents can overflow the stack. The field order matches
        /// WriteDataHeader.
        /// </summary>
        protected DataHeader ReadDataHeader()
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            string dataTypeIdentifier = ReadString();
            string fileIdentifier = ReadGUID();
            string creationDateTime = ReadDateTime();
            string locale = ReadLocale();
            // Both counts are bounded by the bytes left after the current position, so a corrupt
            // count fails before any items are read.
            int parameterCount = CheckCount(ReadInt(), stream.Length - stream.Position, "parameter");
            IList<IParameter> parameters = new List<IParameter>(parameterCount);
            for (int i = 0; i < parameterCount; i++)
                parameters.Add(ReadParameter());
            int parentDataHeaderCount = CheckCount(ReadInt(), stream.Length - stream.Position, "parent data header");
            IList<DataHeader> parentDataHeaders = new List<DataHeader>(parentDataHeaderCount);
            for (int i = 0; i < parentDataHeaderCount; i++)
                parentDataHeaders.Add(ReadDataHeader());
            return new DataHeader(dataTypeIdentifier, fileIdentifier,
               creationDateTime, locale, parameters, parentDataHeaders);
        }

        #endregion

        #region DataSets

        /// <summary>
        /// A column is a wide-string name, a signed-byte type code and an int32 size, the byte
        /// width the column takes in every row. Enum.IsDefined rejects type codes that are not
        /// CalvinType members before the cast.
        /// </summary>
        protected IColumn ReadColumn(bool useFastColumn)
        {
            string name = ReadWString();
            sbyte typeNum = ReadByte();
            if (!Enum.IsDefined(typeof(CalvinType), (int)typeNum))
                throw new InvalidDataException("The value " + typeNum +
                    " does not represent a known Calvin type.");
            CalvinType type = (CalvinType)typeNum;
            int size = ReadInt();


            // Fast-read columns come from CalvinFastReadColumn.GetFastReadColumn. Otherwise the
            // type picks one of the per-type column classes, and the stored size is passed through
            // unchanged.
            if (useFastColumn)
            {
                return CalvinFastReadColumn.GetFastReadColumn(name, type, size);
            }
            else
            {
                switch (type)
                {
                    case CalvinType.Byte:
                        return new ByteColumn(name, size);
                    case CalvinType.UByte:
                        return new UByteColumn(name, size);
                    case CalvinType.Short:
                        return new ShortColumn(name, size);
                    case CalvinType.UShort:
                        return new UShortColumn(name, size);
                    case CalvinType.Int:
                        return new IntColumn(name, size);
                    case CalvinType.UInt:
                        return new UIntColumn(name, size);
                    case CalvinType.Float:
                        return new FloatColumn(name, size);
                    case CalvinType.String:
                        return new StringColumn(name, size);
                    case CalvinType.WString:
                        return new WStringColumn(name, size);
                    default:
                        throw new NotImplementedException("Unrecognized column Calvin type: " +
                            type);
                }
            }
        }
        #endregion

        #region Calvin Data
        /// <summary>
        /// Re-reads the whole structure from offset 0 into a fresh list. DataGroupInfos is left
        /// untouched, so lookups keep using the structure read when the processor was opened. The
        /// stream is left wherever the last data set read stopped.
        /// </summary>
        public CalvinData GetCalvinData()
        {
            IList<DataGroupInfo> dataGroupInfos = new List<DataGroupInfo>();
            stream.Position = 0;
            return ReadCalvinData(dataGroupInfos, true, false);
        }

        protected CalvinData ReadCalvinData()
        {
            // Reads with the data header and plain columns into DataGroupInfos. This is the path
            // OpenCalvinData uses.
            return ReadCalvinData(DataGroupInfos, true, false);
        }

        /// <summary>
        /// Only the first byte is compared with the magic number; the format version and the rest
        /// of the header are not checked. The caller's position is restored. On an empty stream,
        /// ReadByte's -1 becomes 255 through the cast.
        /// </summary>
        public static bool IsCalvinFormat(Stream file)
        {
            if (!file.CanRead)
                throw new IOException("Unable to read file");
            long pos = file.Position;
            file.Position = 0;
            //Read the first byte to determine the type
            byte magicNumber = (byte)file.ReadByte();
            file.Position = pos;
            return magicNumber == Calvin.MAGIC_NUMBER;
        }

        /// <summary>
        /// Checks the magic number and format version, reads the group count and first group
        /// offset, optionally the data header, then walks the groups by seeking to each stored
        /// offset. Within each group it walks the data sets the same way, reading each set's
        /// parameters, column definitions and row count but not its rows. Location records go into
        /// dataGroupInfos, which is cleared first; names, parameters and columns go into the
        /// returned CalvinData.
        /// </summary>
        protected CalvinData ReadCalvinData(IList<DataGroupInfo> dataGroupInfos, bool readDataHeader, bool useFastColumns)
        {
            //Read Magic Number
            byte magicNumber = ReadUByte();
            if (magicNumber != Calvin.MAGIC_NUMBER)
                throw new InvalidDataException("Not a Calvin file; expected magic number " +
                    Calvin.MAGIC_NUMBER + ", found " + magicNumber + ".");

            //Read File Format Version
            byte fileFormatVersion = ReadUByte();
            if (fileFormatVersion != Calvin.FILE_FORMAT)
                throw new InvalidDataException("Calvin data has unrecognized file format version: " +
                    fileFormatVersion + "; expected " + Calvin.FILE_FORMAT);

            //Read Data Group Offset and Count
            int dataGroupCount = ReadInt();
            // The group count has no bound check. A zero or negative count just leaves the group
            // loop unentered.
            uint firstDataGroupOffset = ReadUInt();

            //Read Data Header
            DataHeader dataHeader = (readDataHeader) ? ReadDataHeader() : _NULL_HEADER;

            // The data set count is bounded by the whole stream length, because sets are reached
            // by seeking to their offsets, not read in sequence from the current position.
            long length = stream.Length;

            //Read Data Groups
            IList<DataGroup> dataGroups = new List<DataGroup>();
            dataGroupInfos.Clear();
            for (int i = 0; i < dataGroupCount; i++)
            {
                // firstDataGroupOffset serves as the walking pointer through the chain. It holds
                // this group's position on entry and is overwritten with the next group's
                // position, read from the group's first field.
                uint dataGroupOffset = firstDataGroupOffset;
                stream.Position = dataGroupOffset;

                //Read Next Data Group Offset
                firstDataGroupOffset = ReadUInt();

                //Read First Data Set Offset
                uint dataSetOffset = ReadUInt();

                //Read Data Set Count
                int dataSetCount = CheckCount(ReadInt(), length, "data set");

                //Read Name
                string dataGroupName = ReadWString();

                // The group record is added before its data sets are read. Each DataSetInfo is
                // then appended to its DataSetInfos list in chain order.
                DataGroupInfo dataGroupInfo = new DataGroupInfo(this, dataGroupName, dataGroupOffset);
                dataGroupInfos.Add(dataGroupInfo);

                //Read Data Sets
                IList<DataSet> dataSets = new List<DataSet>(dataSetCount);
                for (int j = 0; j < dataSetCount; j++)
                {
                    // Despite its name, nextDataSetOffset receives the header's first uint, which
                    // DataSetInfo uses as the data offset. dataSetOffset receives the second uint,
                    // the next data set's position, followed on the next pass. This matches the
                    // order UpdateInfos writes.
                    uint dataSetOffset2 = dataSetOffset;
                    stream.Position = dataSetOffset2;

                    //Read Next Data Set Offset
                    uint nextDataSetOffset = ReadUInt();
                    dataSetOffset = ReadUInt();

                    //Read Name
                    string dataSetName = ReadWString();

                    ////////////////////////////Read Parameters//////////////////////////

                    //Read Parameter Count
                    int parameterCount = CheckCount(ReadInt(), length - stream.Position, "parameter");
                    IList<IParameter> parameters = new List<IParameter>(parameterCount);

                    //Read Parameters
                    for (int k = 0; k < parameterCount; k++)
                        parameters.Add(ReadParameter());

                    ////////////////////////////Read Columns//////////////////////////

                    //Read Column Count
                    uint untypedColumnCount = ReadUInt();
                    // The column count is stored unsigned. Values above int.MaxValue are rejected
                    // before the cast so it cannot turn negative.
                    if (untypedColumnCount > int.MaxValue)
                        throw new InvalidDataException("Data set " + dataGroupName + "/" +
                            dataSetName + " has unsupported column count of " + untypedColumnCount +
                            "; largest column count supported is " + int.MaxValue + ".");
                    int columnCount = CheckCount((int)untypedColumnCount, length - stream.Position, "column");
                    IList<IColumn> columns = new List<IColumn>(columnCount);

                    //Read Columns
                    for (int k = 0; k < columnCount; k++)
                        columns.Add(ReadColumn(useFastColumns));

                    ////////////////////////////Read Data//////////////////////////

                    //Read Row Count
                    long rowCountPosition = stream.Position;
                    // rowCountPosition, captured just before this read, lets DataSetInfo.RowCount
                    // rewrite the count in place when rows are appended later.
                    uint rowCount = ReadUInt();

                    // The row data itself is not read here. DataSetInfo records where it starts so
                    // cursors can fetch rows on demand.
                    DataSetInfo dataSetInfo = new DataSetInfo(this, dataSetName,
                        dataSetOffset2, nextDataSetOffset, rowCount,
                        (uint)rowCountPosition, parameters, columns);
                    dataGroupInfo.DataSetInfos.Add(dataSetInfo);

                    // DataSetInfo copies the parameter and column lists into lists of its own, so
                    // later changes to its records do not alter the lists given to this DataSet.
                    DataSet dataSet = new DataSet(dataSetName, parameters, columns);
                    dataSets.Add(dataSet);
                }

                DataGroup dataGroup = new DataGroup(dataGroupName, dataSets);
                dataGroups.Add(dataGroup);
            }

            return new CalvinData(dataHeader, dataGroups);
        }

        #endregion Calvin Data
        #endregion Read

        #region Column Value Reading

        /// <summary>
        /// Read in all of the values for a column
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="column"></param>
        /// <returns>Column data</returns>
        public T[] ReadColumnValues<T>(string dataGroupName, string dataSetName, Column<T> column)
        {
            // Reads every row of one column by passing the data set's current row count as the
            // exclusive end.
            uint rowCount = this.GetDataSetRowCount(dataGroupName, dataSetName);
            return this.ReadColumnValues(dataGroupName, dataSetName, 0, rowCount, column);
        }

        /// <summary>
        /// Read specified range of rows for a column
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowStart">Starting row index (zero-inclusive)</param>
        /// <param name="rowEnd">Ending row index(zero-exclusive)</param>
        /// <param name="column"></param>
        /// <returns>Column data</returns>
        public T[] ReadColumnValues<T>(string dataGroupName, string dataSetName, uint rowStart, uint rowEnd, Column<T> column)
        {
            // rowEnd is exclusive. For example, rowStart 10 and rowEnd 15 allocate and fill five
            // values, for rows 10 through 14.
            uint rowCount = rowEnd - rowStart;
            T[] values = new T[rowCount];
            return this.ReadColumnValues(dataGroupName, dataSetName, rowStart, rowEnd, column, values);
        }

        /// <summary>
        /// Read specified range of rows for a column
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowStart">Starting row index (zero-inclusive)</param>
        /// <param name="rowEnd">Ending row index(zero-exclusive)</param>
        /// <param name="column"></param>
        /// <returns>Column data</returns>
        public T[] ReadColumnValues<T>(string dataGroupName, string dataSetName, uint rowStart, uint rowEnd, Column<T> column, T[] values)
        {
            // Wraps the single column and the caller's array in a one-entry map, so the general
            // dictionary overload does the reading. values must have room for rowEnd - rowStart
            // entries, and row rowStart lands at index 0.
            IDictionary<IColumn, Array> columnValues = new Dictionary<IColumn, Array>(1);
            columnValues[column] = values;
            this.ReadColumnValues(dataGroupName, dataSetName, rowStart, rowEnd, columnValues);

            return values;
        }

        /// <summary>
        /// Read all columns and all rows
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName)
        {
            // Reads all columns over all rows. The column list is taken from the data set info by
            // the range overload.
            uint rowCount = this.GetDataSetRowCount(dataGroupName, dataSetName);
            return this.ReadColumnValues(dataGroupName, dataSetName, 0, rowCount);
        }

        /// <summary>
        /// Read all rows for the given columns
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="columns"></param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName, IEnumerable<IColumn> columns)
        {
            // Materializes the sequence into an array so the params overload can allocate arrays
            // for it.
            return ReadColumnValues(dataGroupName, dataSetName, new List<IColumn>(columns).ToArray());
        }

        /// <summary>
        /// Read all rows for the given columns
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="columns"></param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName, params IColumn[] columns)
        {
            // Covers rows 0 up to the data set's current row count.
            uint rowCount = this.GetDataSetRowCount(dataGroupName, dataSetName);
            return this.ReadColumnValues(dataGroupName, dataSetName, 0, rowCount, columns);
        }

        /// <summary>
        /// Read the specified range of rows for all columns
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowStart">Starting row index (zero-inclusive)</param>
        /// <param name="rowEnd">Ending row index(zero-exclusive)</param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName, uint rowStart, uint rowEnd)
        {
            // Copies the data set's column list into an array so every column gets its own result
            // array.
            DataSetInfo dataSet = this.GetDataSetInfo(dataGroupName, dataSetName);
            IColumn[] columns = new List<IColumn>(dataSet.Columns).ToArray();
            return this.ReadColumnValues(dataGroupName, dataSetName, rowStart, rowEnd, columns);
        }

        /// <summary>
        /// Read the specified range of rows for all columns
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowStart">Starting row index (zero-inclusive)</param>
        /// <param name="rowEnd">Ending row index(zero-exclusive)</param>
        /// <param name="columns"></param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName, uint rowStart, uint rowEnd, IEnumerable<IColumn> columns)
        {
            return ReadColumnValues(dataGroupName, dataSetName, rowStart, rowEnd, new List<IColumn>(columns).ToArray());
        }

        /// <summary>
        /// Read the specified range of rows for the given columns
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowStart">Starting row index (zero-inclusive)</param>
        /// <param name="rowEnd">Ending row index(zero-exclusive)</param>
        /// <param name="columns"></param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName, uint rowStart, uint rowEnd, params IColumn[] columns)
        {
            // Allocates one array per requested column, typed by the column's CalvinType, and
            // hands the map to the dictionary overload to fill. String and WString columns both
            // give string arrays. A column that matches none of the data set's columns by Equals
            // raises ArgumentException. A column passed twice ends up with a single array.
            DataSetInfo dataSet = this.GetDataSetInfo(dataGroupName, dataSetName);

            uint rowCount = rowEnd - rowStart;

            //Allocate memory for the full column
            IDictionary<IColumn, Array> columnValueMap = new Dictionary<IColumn, Array>(columns.Length);
            for (int i = columns.Length - 1; i >= 0; i--)
            {
                //Find the column object
                IColumn c = columns[i];
                Array values = null;
                foreach (IColumn column in dataSet.Columns)
                {
                    if (c.Equals(column))
                    {
                        //Create a new array for that column
                        CalvinType type = c.Type;
                        switch (type)
                        {
                            case CalvinType.Byte: values = new sbyte[rowCount]; break;
                            case CalvinType.UByte: values = new byte[rowCount]; break;
                            case CalvinType.Short: values = new short[rowCount]; break;
                            case CalvinType.UShort: values = new ushort[rowCount]; break;
                            case CalvinType.Int: values = new int[rowCount]; break;
                            case CalvinType.UInt: values = new uint[rowCount]; break;
                            case CalvinType.Float: values = new float[rowCount]; break;
                            case CalvinType.String:
                            case CalvinType.WString: values = new string[rowCount]; break;
                            default:
                                throw new NotImplementedException("Unrecognized column Calvin type: " + c.Type.ToString());
                        }
                        break;
                    }
                }
                if (values == null)
                {
                    throw new ArgumentException("Unknown column " + c.Name);
                }
                columnValueMap[c] = values;
            }

            return this.ReadColumnValues(dataGroupName, dataSetName, rowStart, rowEnd, columnValueMap);
        }

        /// <summary>
        /// Read the specified range of rows for the given columns into the arrays of columnValueMap
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowStart">Starting row index (zero-inclusive)</param>
        /// <param name="rowEnd">Ending row index(zero-exclusive)</param>
        /// <param name="columnValueMap"></param>
        /// <returns>Column data indexed by column</returns>
        public IDictionary<IColumn, Array> ReadColumnValues(string dataGroupName, string dataSetName, uint rowStart, uint rowEnd, IDictionary<IColumn, Array> columnValueMap)
        {
            // Every requested column is checked against the data set first, so an unknown column
            // fails before any row is read.
            DataSetInfo dataSet = this.GetDataSetInfo(dataGroupName, dataSetName);

            //Validate columns
            foreach (KeyValuePair<IColumn, Array> colPair in columnValueMap)
            {
                IColumn column = colPair.Key;

                bool found = false;
                foreach (IColumn dataSetColumn in dataSet.Columns)
                {
                    if (column.Equals(dataSetColumn))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    throw new ArgumentException("Unknown column " + column.Name);
                }
            }

            // rowEnd must be at least rowStart. Equal values read nothing.
            uint rowCount = rowEnd - rowStart;

            //Read all of the values for each column
            using (IDataSetCursor cursor = this.OpenDataSet(dataGroupName, dataSetName, Math.Max(rowCount, 1), true))
            {
                // The read-only cursor's buffer holds rowEnd - rowStart rows, at least one.
                // Buffers start at multiples of that size, so the range takes one or two loads.
                // Example: rowStart 5 and rowEnd 15 give a ten-row buffer, loaded for rows 0-9 and
                // then for 10-19.
                for (uint i = 0; i < rowCount; ++i)
                {
                    // The Row setter checks the index and reloads the buffer only when the row
                    // falls outside the one loaded.
                    cursor.Row = rowStart + i;
                    foreach (KeyValuePair<IColumn, Array> colPair in columnValueMap)
                    {
                        IColumn col = colPair.Key;
                        var values = colPair.Value;
                        CalvinType type = col.Type;
                        // Each array is written at i, the offset from rowStart, not at the
                        // absolute row index. The column object must be a Column<T> of the element
                        // type matching its CalvinType, or the cast throws InvalidCastException.
                        switch (type)
                        {
                            case CalvinType.Byte: ((sbyte[])values)[i] = cursor.GetColumnValue((Column<sbyte>)col); break;
                            case CalvinType.UByte: ((byte[])values)[i] = cursor.GetColumnValue((Column<byte>)col); break;
                            case CalvinType.Short: ((short[])values)[i] = cursor.GetColumnValue((Column<short>)col); break;
                            case CalvinType.UShort: ((ushort[])values)[i] = cursor.GetColumnValue((Column<ushort>)col); break;
                            case CalvinType.Int: ((int[])values)[i] = cursor.GetColumnValue((Column<int>)col); break;
                            case CalvinType.UInt: ((uint[])values)[i] = cursor.GetColumnValue((Column<uint>)col); break;
                            case CalvinType.Float: ((float[])values)[i] = cursor.GetColumnValue((Column<float>)col); break;
                            case CalvinType.String: ((string[])values)[i] = cursor.GetColumnValue((Column<string>)col); break;
                            case CalvinType.WString: ((string[])values)[i] = cursor.GetColumnValue((Column<string>)col); break;
                            default:
                                throw new NotImplementedException("Unrecognized column Calvin type: " + col.Type.ToString());
                        }
                    }
                }
            }

            return columnValueMap;
        }

        #endregion

        #region Write

        #region Primitives

        /// <summary>
        /// Each primitive writer encodes the value into the front of the scratch buffer with the
        /// matching Calvin setter and writes only the value's width at the stream's current
        /// position.
        /// </summary>
        protected void WriteByte(sbyte value)
        {
            Calvin.SetCalvinByte(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 1);
        }

        protected void WriteUByte(byte value)
        {
            Calvin.SetCalvinUByte(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 1);
        }

        protected void WriteShort(short value)
        {
            Calvin.SetCalvinShort(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 2);
        }

        protected void WriteUShort(ushort value)
        {
            Calvin.SetCalvinUShort(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 2);
        }

        protected void WriteInt(int value)
        {
            Calvin.SetCalvinInt(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 4);
        }

        protected void WriteUInt(uint value)
        {
            Calvin.SetCalvinUInt(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 4);
        }

        protected void WriteFloat(float value)
        {
            Calvin.SetCalvinFloat(primitiveValueBuffer, value);
            stream.Write(primitiveValueBuffer, 0, 4);
        }

        #endregion Primitives

        #region Strings

        /// <summary>
        /// The prefix is the character count, and the byte array has that same length. ReadString
        /// reads this layout back: count, then that many bytes. A null value fails on value.Length.
        /// </summary>
        protected void WriteString(string value)
        {
            WriteInt(value.Length);
            byte[] strbytes = new byte[value.Length];
            Calvin.SetCalvinStringContents(strbytes, value);
            stream.Write(strbytes, 0, strbytes.Length);
        }

        /// <summary>
        /// The prefix is the character count, and the payload is two bytes per character, as
        /// ReadWString expects.
        /// </summary>
        protected void WriteWString(string value)
        {
            WriteInt(value.Length);
            byte[] strwbytes = new byte[value.Length * 2];
            Calvin.SetCalvinWStringContents(strwbytes, value);
            stream.Write(strwbytes, 0, strwbytes.Length);
        }

        #endregion Strings

        #region Special Strings

        /// <summary>
        /// GUIDs, date-times and locales reuse the plain string writers, mirroring their readers.
        /// </summary>
        protected void WriteGUID(string value)
        {
            WriteString(value);
        }

        protected void WriteDateTime(string value)
        {
            WriteWString(value);
        }

        protected void WriteLocale(string value)
        {
            WriteWString(value);
        }

        #endregion Special Strings

        #region Parameters

        /// <summary>
        /// Writes the layout ReadParameter reads: wide-string name, int32 size, value block, then
        /// the type as a MIME-type wide string from ToMIMEType. Numeric parameters always get a
        /// 16-byte block. Byte, Short and Int are widened to a signed 32-bit value and the unsigned
        /// types to an unsigned one, so ReadParameter decodes them as 32-bit numbers and narrows
        /// them again.
        /// </summary>
        protected void WriteParameter(IParameter parameter)
        {
            //Name
            WriteWString(parameter.Name);
            //Size
            CalvinType type = parameter.Type;
            int size;
            switch (type)
            {
                case CalvinType.String:
                case CalvinType.WString:
                    // For strings, the StringParameter's Size decides the block length, and the
                    // text is encoded into a block of exactly that many bytes.
                    size = ((StringParameter)parameter).Size;
                    break;
                default:
                    size = 16;
                    break;
            }
            WriteInt(size);
            byte[] valueBytes = new byte[size];
            //Value
            switch (type)
            {
                case CalvinType.Byte:
                case CalvinType.Short:
                case CalvinType.Int:
                    Calvin.SetCalvinInt(valueBytes, Convert.ToInt32(parameter.ValueObject));
                    break;
                case CalvinType.UByte:
                case CalvinType.UShort:
                case CalvinType.UInt:
                    Calvin.SetCalvinUInt(valueBytes, Convert.ToUInt32(parameter.ValueObject));
                    break;
                case CalvinType.Float:
                    // Float and string parameters are cast to Parameter<float> or
                    // Parameter<string>, so the object must be of that generic type.
                    Calvin.SetCalvinFloat(valueBytes, ((Parameter<float>)parameter).Value);
                    break;
                case CalvinType.String:
                    Calvin.SetCalvinStringContents(valueBytes, ((Parameter<string>)parameter).Value);
                    break;
                case CalvinType.WString:
                    Calvin.SetCalvinWStringContents(valueBytes, ((Parameter<string>)parameter).Value);
                    break;
                default:
                    throw new NotImplementedException("Unrecognized Calvin type: " + type);
            }
            stream.Write(valueBytes, 0, valueBytes.Length);
            //ValueType
            WriteWString(Calvin.ToMIMEType(type));
        }

        #endregion Parameters

        #region DataHeaders

        /// <summary>
        /// Writes the fields in the order ReadDataHeader reads them. Parent headers are written
        /// recursively in place, nested inside their child rather than stored elsewhere.
        /// </summary>
        protected void WriteDataHeader(DataHeader dataHeader)
        {
            WriteString(dataHeader.DataTypeIdentifier);
            WriteGUID(dataHeader.FileIdentifier);
            WriteDateTime(dataHeader.CreationDateTime);
            WriteLocale(dataHeader.Locale);
            WriteInt(dataHeader.Parameters.Count);
            foreach (IParameter parameter in dataHeader.Parameters)
                WriteParameter(parameter);
            WriteInt(dataHeader.ParentDataHeaders.Count);
            foreach (DataHeader parentDataHeader in dataHeader.ParentDataHeaders)
                WriteDataHeader(parentDataHeader);
        }

        #endregion DataHeaders

        #region DataSets

        /// <summary>
        /// Mirrors ReadColumn: the name, the type code cast to a signed byte, and the per-row byte
        /// width.
        /// </summary>
        protected void WriteColumn(IColumn column)
        {
            WriteWString(column.Name);
            WriteByte((sbyte)column.Type);
            WriteInt(column.Size);
        }

        /// <summary>
        /// Writes a group header at the current position with both link fields set to zero. The
        /// next group position and the first data set position are filled in later by UpdateInfos,
        /// once the group's neighbours are known. The returned info records where the header
        /// starts, so UpdateInfos can seek back to it.
        /// </summary>
        protected DataGroupInfo WriteDataGroupHeader(string name, int dataSetCount)
        {
            long dataGroupOffset = stream.Position;

            //Data Group Position
            WriteUInt(0);
            //Data Set Position
            WriteUInt(0);
            //Data Set Count
            WriteInt(dataSetCount);
            //Data Group Name
            WriteWString(name);

            // Positions are stored as uint, so a header starting beyond uint.MaxValue could not be
            // referenced from another header's link field.
            if (dataGroupOffset > uint.MaxValue)
                throw new InvalidDataException("New data group header's position " + dataGroupOffset + "; is past the largest supported position of " + uint.MaxValue + ".");

            return new DataGroupInfo(this, name, (uint)dataGroupOffset);
        }

        /// <summary>
        /// Writes a data set header with the given row count. Its first field is back-patched with
        /// the position right after the header, which is where row data begins. The second field
        /// stays zero until UpdateInfos links the set into its group's chain. The stream ends up at
        /// the data start, ready for rows.
        /// </summary>
        protected DataSetInfo WriteDataSetHeader(string name, IEnumerable<IParameter> parameters, IEnumerable<IColumn> columns, uint rowCount)
        {
            long dataSetOffset = stream.Position;

            //Offset Next Data Set
            WriteUInt(0);
            //Data Offset
            WriteUInt(0);

            //Name
            WriteWString(name);

            //Parameter Count
            int parameterCount = (parameters is ICollection<IParameter>) ? ((ICollection<IParameter>)parameters).Count : new List<IParameter>(parameters).Count;
            // A sequence that is not an ICollection is copied into a list only to count it, then
            // enumerated again to write it, so it must yield the same items both times.
            WriteInt(parameterCount);
            //Parameters
            foreach (IParameter parameter in parameters)
                WriteParameter(parameter);

            //Column Count
            int columnCount = (columns is ICollection<IColumn>) ? ((ICollection<IColumn>)columns).Count : new List<IColumn>(columns).Count;
            WriteUInt((uint)columnCount);
            //Columns
            foreach (IColumn column in columns)
                WriteColumn(column);

            //Row Count
            long dataSetRowCountPosition = stream.Position;
            // The position of the row count field is kept, so appends can later update it through
            // DataSetInfo.RowCount.
            WriteUInt(rowCount);

            //Update Offset Next Data Set
            long nextDataSetOffset = stream.Position;
            // Despite the local's name, the value written into the first header field is the
            // position right after the header. The returned DataSetInfo also uses it as its
            // DataOffset.
            stream.Position = dataSetOffset;
            if (nextDataSetOffset > uint.MaxValue)
                throw new InvalidDataException("Data set " + name + " has unsupported offset of " + nextDataSetOffset + "; largest offset supported is " + uint.MaxValue + ".");
            WriteUInt((uint)nextDataSetOffset);
            stream.Position = nextDataSetOffset;

            // The uint casts rest on the check above: the header start and the row count position
            // both lie before the checked end.
            return new DataSetInfo(this, name, (uint)dataSetOffset, (uint)nextDataSetOffset, rowCount, (uint)dataSetRowCountPosition, parameters, columns);
        }

        /// <summary>
        /// Returns the first matching DataGroupInfo with the given name.
        /// Throws a ArguementException if the name is not found.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <returns></returns>
        protected DataGroupInfo GetDataGroupInfo(string dataGroupName)
        {
            // A linear search by exact, case-sensitive name. With duplicate names, the earliest
            // group in DataGroupInfos wins.
            foreach (DataGroupInfo dataGroupInfo in DataGroupInfos)
            {
                if (dataGroupInfo.Name == dataGroupName)
                {
                    return dataGroupInfo;
                }
            }
            throw new ArgumentException("Unknown data group: " + dataGroupName);
        }

        /// <summary>
        /// Helper method to return DataSetInfo.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <returns></returns>
        protected DataSetInfo GetDataSetInfo(string dataGroupName, string dataSetName)
        {
            DataGroupInfo dataGroupInfo;
            return GetDataSetInfo(dataGroupName, dataSetName, out dataGroupInfo);
        }

        /// <summary>
        /// Returns dataGroup info based on group name and sets out var dataGroupInfo.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="dataGroupInfo"></param>
        /// <returns></returns>
        protected DataSetInfo GetDataSetInfo(string dataGroupName, string dataSetName, out DataGroupInfo dataGroupInfo)
        {
            // The group lookup throws first when the group is missing, so the data set message is
            // only reached for a known group.
            dataGroupInfo = GetDataGroupInfo(dataGroupName);

            foreach (DataSetInfo dataSetInfo in dataGroupInfo.DataSetInfos)
            {
                if (dataSetInfo.Name == dataSetName)
                {
                    return dataSetInfo;
                }
            }
            throw new ArgumentException("Unknown data set: " + dataGroupName + "/" + dataSetName);
        }

        /// <summary>
        /// Checks if the specific data group exists
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <returns></returns>
        public bool HasDataGroup(string dataGroupName)
        {
            foreach (DataGroupInfo dataGroupInfo in DataGroupInfos)
            {
                if (dataGroupInfo.Name == dataGroupName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the specified data set exists
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <returns></returns>
        public bool HasDataSet(string dataGroupName, string dataSetName)
        {
            // Unlike HasDataGroup, a missing group throws ArgumentException from GetDataGroupInfo
            // instead of returning false. Only a missing data set in an existing group returns
            // false.
            DataGroupInfo dataGroupInfo = GetDataGroupInfo(dataGroupName);

            foreach (DataSetInfo dataSetInfo in dataGroupInfo.DataSetInfos)
            {
                if (dataSetInfo.Name == dataSetName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the row count for the specified data set.
        /// Returns 0 if the data set does not have any rows.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Unknown data set.</exception>
        public uint GetDataSetRowCount(string dataGroupName, string dataSetName)
        {
            // Returns the count held in memory. An appendable cursor writes its count back only
            // when it closes, so rows it has added are not included while it is open.
            DataSetInfo dataSetInfo = GetDataSetInfo(dataGroupName, dataSetName);
            return dataSetInfo.RowCount;
        }

        /// <summary>
        /// Gets the row and column counts for the specified data set.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowCount"></param>
        /// <param name="colCount"></param>
        /// <exception cref="System.ArgumentException">Unknown data set.</exception>
        public void GetDataSetRowAndColCount(string dataGroupName, string dataSetName, out uint rowCount, out int colCount)
        {
            DataSetInfo dataSetInfo = GetDataSetInfo(dataGroupName, dataSetName);
            rowCount = dataSetInfo.RowCount;
            // colCount is the number of column definitions, not the row width in bytes.
            colCount = dataSetInfo.Columns.Count;
        }

        /// <summary>
        /// Gets the row count, column count and data offset for the specified data set.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="rowCount"></param>
        /// <param name="colCount"></param>
        /// <param name="dataOffset"></param>
        /// <exception cref="System.ArgumentException">Unknown data set.</exception>
        public void GetDataSetInfo(string dataGroupName, string dataSetName, out uint rowCount, out int colCount, out uint dataOffset)
        {
            DataSetInfo dataSetInfo = GetDataSetInfo(dataGroupName, dataSetName);
            rowCount = dataSetInfo.RowCount;
            colCount = dataSetInfo.Columns.Count;
            // dataOffset is the absolute stream position of row 0. Rows follow back to back,
            // RowSize bytes each.
            dataOffset = dataSetInfo.DataOffset;
        }

        /// <summary>
        /// Opens a cursor to the given dataset.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="bufferRowCount"></param>
        /// <param name="readOnly"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Unknown data set.</exception>
        public IDataSetCursor OpenDataSet(string dataGroupName, string dataSetName, uint bufferRowCount, bool readOnly)
        {
            // This overload is never appendable; readOnly alone decides whether the cursor may
            // change rows.
            return OpenDataSet(dataGroupName, dataSetName, false, bufferRowCount, readOnly);
        }

        /// <summary>
        /// Opens a cursor to the given dataset.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="appendable"></param>
        /// <param name="bufferRowCount"></param>
        /// <param name="readOnly"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Unknown data set.</exception>
        public IDataSetCursor OpenDataSet(string dataGroupName, string dataSetName, bool appendable = false, uint bufferRowCount = 1, bool readOnly = false)
        {
            DataGroupInfo dataGroupInfo;
            DataSetInfo dataSetInfo = GetDataSetInfo(dataGroupName, dataSetName, out dataGroupInfo);

            return OpenDataSet(dataGroupInfo, dataSetInfo, appendable, bufferRowCount, readOnly);
        }

        /// <summary>
        /// Opens a cursor to the given dataset.
        /// </summary>
        /// <param name="dataGroupInfo"></param>
        /// <param name="dataSetInfo"></param>
        /// <param name="appendable"></param>
        /// <param name="bufferRowCount"></param>
        /// <param name="readOnly"></param>
        /// <returns></returns>
        protected IDataSetCursor OpenDataSet(DataGroupInfo dataGroupInfo, DataSetInfo dataSetInfo, bool appendable, uint bufferRowCount, bool readOnly)
        {
            // An appendable cursor grows the data set in place, which needs its rows to end
            // exactly at the end of the stream. Otherwise the data set is relocated. A new empty
            // set with the same name, parameters and columns is created at the end, the existing
            // rows are copied into it, and the new record takes the old one's place in the group's
            // list so the order is kept. The old bytes stay in the file, unlinked.
            if (appendable)
            {
                if (appendableCursor != null)
                    throw new InvalidOperationException("Only one appendable cursor can be open at any time.");

                //CreateDataSet(...) writes a zero row count making the dataset unusable until appended.
                //So we are creating a read only cursor so we can copy the existing data.
                if (dataSetInfo.DataEndOffset != stream.Length)
                {
                    DataSetInfo tempInfo;
                    // CreateDataSet registers copyCursor as the processor's appendable cursor and
                    // adds tempInfo at the end of the group's list. Its buffer holds as many rows
                    // as the old set, so the whole copy fits in one buffer on each side.
                    IDataSetCursor copyCursor = this.CreateDataSet(dataGroupInfo.Name, dataSetInfo.Name, dataSetInfo.Parameters, dataSetInfo.Columns, Math.Max(dataSetInfo.RowCount, 1), out tempInfo);

                    // The temporary reader is not appendable, so the single-appender check does
                    // not reject it while copyCursor is open.
                    using (IDataSetCursor originalDataSetReadCursor = new DataSetCursor(this, dataGroupInfo, dataSetInfo, Math.Max(dataSetInfo.RowCount, 1), false, readOnly))
                    {
                        originalDataSetReadCursor.Copy(copyCursor);
                    }

                    // Removing tempInfo from the end and writing it over the old record's slot
                    // replaces the old set in place. UpdateInfos then relinks the chain so the old
                    // header is skipped.
                    dataGroupInfo.DataSetInfos.Remove(tempInfo);
                    dataGroupInfo.DataSetInfos[dataGroupInfo.DataSetInfos.IndexOf(dataSetInfo)] = tempInfo;
                    this.UpdateInfos();

                    // Reset commits the last copied row, writes the buffer to the stream and
                    // leaves the cursor before row 0. The new header's row count stays at the zero
                    // written on creation until the cursor closes.
                    copyCursor.Reset();
                    return copyCursor;
                }
            }

            //Return cursor to dataset
            IDataSetCursor cursor = new DataSetCursor(this, dataGroupInfo, dataSetInfo, bufferRowCount, appendable, readOnly);
            return cursor;
        }

        /// <summary>
        /// Creates an empty data group.
        /// </summary>
        /// <param name="dataGroupName"></param>
        public void CreateDataGroup(string dataGroupName)
        {
            DataGroupInfo dataGroupInfo;
            CreateDataGroup(dataGroupName, out dataGroupInfo);
        }

        /// <summary>
        /// Creates an empty data group out var DataGroupInfo.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataGroupInfo"></param>
        protected void CreateDataGroup(string dataGroupName, out DataGroupInfo dataGroupInfo)
        {
            //Append to the end of the file
            stream.Position = stream.Length;

            //Update the data group
            dataGroupInfo = WriteDataGroupHeader(dataGroupName, 0);
            // Adding the record before UpdateInfos makes the new group the last in the chain.
            // UpdateInfos then rewrites the file's group count and points the previous last
            // group's next link at it.
            DataGroupInfos.Add(dataGroupInfo);
            UpdateInfos();
        }

        /// <summary>
        /// Creates a new empty data set and returns a cursor for writing.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="parameters"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Cannot open two appendable IDataSetCursors simultaneously.</exception>
        public IDataSetCursor CreateDataSet(string dataGroupName, string dataSetName, IEnumerable<IParameter> parameters, IEnumerable<IColumn> columns, uint bufferRowCount = 1)
        {
            DataSetInfo dataSetInfo;
            // Returns an appendable cursor on the new set. The data set info is discarded here.
            return CreateDataSet(dataGroupName, dataSetName, parameters, columns, bufferRowCount, out dataSetInfo);
        }

        /// <summary>
        /// Creates a new data set and fills it with the given row bytes.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="parameters"></param>
        /// <param name="columns"></param>
        /// <param name="rowCount"></param>
        /// <param name="dataSetBytes"></param>
        public void CreateDataSet_WithData(string dataGroupName, string dataSetName, IEnumerable<IParameter> parameters, IColumn[] columns, uint rowCount, byte[] dataSetBytes)
        {

            //Validate sizes
            int rowSize = 0;
            // The expected byte length is the sum of the column widths times rowCount. Example:
            // columns of 4, 4 and 2 bytes with rowCount 5 need exactly 50 bytes, and any other
            // length throws before anything is written.
            for (int i = 0; i < columns.Length; ++i)
            {
                rowSize += columns[i].Size;
            }

            if (rowSize * rowCount != dataSetBytes.Length)
            {
                throw new Exception(String.Format("dataSetBytes length ({0}) does not match the expected length. rowSize={1}, rowCount={2}.", dataSetBytes.Length, rowSize, rowCount));
            }

            //Append to the end of the file
            stream.Position = stream.Length;

            //Determine Data Group
            DataGroupInfo dataGroupInfo = null;
            // Reuses the first group with this name, or appends a new empty group header just
            // before the data set header.
            foreach (DataGroupInfo dg in this.DataGroupInfos)
            {
                if (dg.Name == dataGroupName)
                {
                    dataGroupInfo = dg;
                    break;
                }
            }

            //Add a new data group if the one with the given name doesn't exist
            if (dataGroupInfo == null)
            {
                dataGroupInfo = WriteDataGroupHeader(dataGroupName, 0);
                DataGroupInfos.Add(dataGroupInfo);
            }

            //Wrute dataset header
            DataSetInfo dataSetInfo = WriteDataSetHeader(dataSetName, parameters, columns, 0);

            //Add dataset to list of dataset infos for the datagroup
            dataGroupInfo.DataSetInfos.Add(dataSetInfo);
            
            //Write updated data group infos
            UpdateInfos();

            //Append the array
            stream.Position = dataSetInfo.DataOffset;
            // The header and links are written first with a zero row count. The bytes then go to
            // the data offset, which is the current end of the stream, and setting RowCount last
            // rewrites the count field in the header.
            stream.Write(dataSetBytes, 0, dataSetBytes.Length);

            //Set the row count
            dataSetInfo.RowCount = rowCount;
        }

        /// <summary>
        /// Creates a new empty data set and returns a cursor for writing.
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        /// <param name="parameters"></param>
        /// <param name="columns"></param>
        /// <param name="dataSetInfo">New data set created.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Cannot open two appendable IDataSetCursors simultaneously.</exception>
        protected IDataSetCursor CreateDataSet(string dataGroupName, string dataSetName, IEnumerable<IParameter> parameters, IEnumerable<IColumn> columns, uint bufferRowCount, out DataSetInfo dataSetInfo)
        {
            // Refuses while another appendable cursor is open, since that cursor is growing a data
            // set at the end of the stream, where this new header would be placed.
            if (appendableCursor != null)
                throw new InvalidOperationException("Only one appendable cursor can be open at any time.");

            stream.Position = stream.Length;
            // The new header starts at the current end. Beyond uint.MaxValue it could not be
            // referenced from a link field.
            if (stream.Position > uint.MaxValue)
                throw new InvalidDataException("New data set's position " + stream.Position + "; is past the largest supported position of " + uint.MaxValue + ".");

            DataGroupInfo dataGroupInfo = null;
            foreach (DataGroupInfo dg in this.DataGroupInfos)
            {
                if (dg.Name == dataGroupName)
                {
                    dataGroupInfo = dg;
                    break;
                }
            }

            //Add a new data group if the one with the given name doesn't exist
            if (dataGroupInfo == null)
            {
                dataGroupInfo = WriteDataGroupHeader(dataGroupName, 0);
                DataGroupInfos.Add(dataGroupInfo);
            }

            // The data set starts with zero rows. The returned cursor adds rows at the end, and
            // its Close writes the final count.
            dataSetInfo = WriteDataSetHeader(dataSetName, parameters, columns, 0);
            dataGroupInfo.DataSetInfos.Add(dataSetInfo);
            this.UpdateInfos();

            // This constructor call registers the cursor as the processor's appendable cursor.
            return new DataSetCursor(this, dataGroupInfo, dataSetInfo, bufferRowCount, true, false);
        }

        /// <summary>
        /// Removes (Marks it as removed for future save operations.)
        /// </summary>
        /// <param name="dataGroupName"></param>
        /// <param name="dataSetName"></param>
        public void RemoveDataSet(string dataGroupName, string dataSetName)
        {
            // This only unlinks the data set. It is dropped from the group's list, and UpdateInfos
            // rewrites the chain and the count to skip it, but its header and row bytes stay in
            // the stream.
            DataGroupInfo dataGroupInfo;
            DataSetInfo dataSetInfo = GetDataSetInfo(dataGroupName, dataSetName, out dataGroupInfo);

            dataGroupInfo.DataSetInfos.Remove(dataSetInfo);
            this.UpdateInfos();
        }

        /// <summary>
        /// Rewrites every link field in the file from DataGroupInfos. For the file: the group count
        /// and first group position. For each group: next group position, first data set position
        /// and data set count. For each data set: data offset and next data set position. A last
        /// group's next link and an empty group's first-set link are 0, and a group's last data set
        /// gets the end of its own rows as its next position. The caller's position is restored.
        /// </summary>
        protected void UpdateInfos()
        {
            long oldPosition = stream.Position;

            //DataGroupInfos
            IEnumerator<DataGroupInfo> dataGroupEnumerator = DataGroupInfos.GetEnumerator();
            DataGroupInfo dataGroupInfo = (dataGroupEnumerator.MoveNext()) ? dataGroupEnumerator.Current : null;

            //Calvin File
            stream.Position = Calvin.GetCalvinSize(CalvinType.UByte) * 2;
            WriteInt(DataGroupInfos.Count);
            WriteUInt((uint)((dataGroupInfo != null) ? dataGroupInfo.Position : 0));

            while (dataGroupInfo != null)
            {
                // The next item is fetched before writing, because each record's next link needs
                // the position of the one after it.
                DataGroupInfo nextDataGroupInfo = (dataGroupEnumerator.MoveNext()) ? dataGroupEnumerator.Current : null;

                //DataSetInfos
                IEnumerator<DataSetInfo> dataSetEnumerator = dataGroupInfo.DataSetInfos.GetEnumerator();
                DataSetInfo dataSetInfo = (dataSetEnumerator.MoveNext()) ? dataSetEnumerator.Current : null;

                //Group Data Group
                stream.Position = dataGroupInfo.Position;
                WriteUInt((uint)((nextDataGroupInfo != null) ? nextDataGroupInfo.Position : 0));
                WriteUInt((uint)((dataSetInfo != null) ? dataSetInfo.Position : 0));
                WriteInt(dataGroupInfo.DataSetInfos.Count);


                while (dataSetInfo != null)
                {
                    DataSetInfo nextDataSetInfo = (dataSetEnumerator.MoveNext()) ? dataSetEnumerator.Current : null;

                    //Group Data Group
                    stream.Position = dataSetInfo.Position;
                    // The data offset goes first and the next data set position second, which is
                    // the order ReadCalvinData reads them back.
                    WriteUInt(dataSetInfo.DataOffset);

                    if (nextDataSetInfo != null)
                    {
                        WriteUInt(nextDataSetInfo.Position);
                    }
                    else
                    {
                        // Example: DataOffset 1000, RowSize 12 and RowCount 10 give 1120. In C#,
                        // int times uint widens to long, so the limit check sees the true product.
                        long nextDataSetPosition = dataSetInfo.DataOffset + dataSetInfo.RowSize * dataSetInfo.RowCount;
                        if (nextDataSetPosition > uint.MaxValue)
                            throw new InvalidDataException("data set position exceeded uint.MaxValue.");
                        WriteUInt((uint)nextDataSetPosition);
                    }

                    dataSetInfo = nextDataSetInfo;
                }
                dataGroupInfo = nextDataGroupInfo;
            }

            stream.Position = oldPosition;
        }

        #endregion DataSets

        #region Copy Functions

        public void CopyDataSets(string sourceDataGroupName, CalvinProcessor destCalvinProcessor)
        {
            CopyDataSets(sourceDataGroupName, destCalvinProcessor, sourceDataGroupName);
        }

        public void CopyDataSets(string sourceDataGroupName, CalvinProcessor destCalvinProcessor, string destDataGroupName)
        {
            // For each data set of the source group, opens a read-only cursor that buffers all of
            // its rows and a new appendable data set in the destination with the same name,
            // parameters and columns, then copies the rows. The destination cursor is disposed
            // first, which saves its rows and writes its row count. CreateDataSet throws if the
            // destination already has an appendable cursor open.
            DataGroupInfo sourceDataGroup = GetDataGroupInfo(sourceDataGroupName);

            foreach (DataSetInfo ds in sourceDataGroup.DataSetInfos)
            {
                // Math.Max keeps the buffer at one row or more for empty data sets, because
                // cursors reject a buffer row count of zero.
                uint bufferRowCount = Math.Max(ds.RowCount, 1);
                using (IDataSetCursor sourceCursor = this.OpenDataSet(sourceDataGroup, ds, false, bufferRowCount, true))
                using (IDataSetCursor destCursor = destCalvinProcessor.CreateDataSet(destDataGroupName, ds.Name, ds.Parameters, ds.Columns, bufferRowCount))
                {
                    sourceCursor.Copy(destCursor);
                }
            }
        }

        public void CopyDataSet(string sourceDataGroupName, string sourceDataSetName, CalvinProcessor destCalvinProcessor)
        {
            CopyDataSet(sourceDataGroupName, sourceDataSetName, destCalvinProcessor, sourceDataGroupName);
        }

        public void CopyDataSet(string sourceDataGroupName, string sourceDataSetName, CalvinProcessor destCalvinProcessor, string destDataGroupName)
        {
            CopyDataSet(sourceDataGroupName, sourceDataSetName, destCalvinProcessor, destDataGroupName, sourceDataSetName);
        }

        public void CopyDataSet(string sourceDataGroupName, string sourceDataSetName, CalvinProcessor destCalvinProcessor, string destDataGroupName, string destDataSetName)
        {
            DataGroupInfo sourceDataGroup;
            // Copies one data set, possibly under a different group and data set name. The
            // destination group is created by CreateDataSet if missing.
            DataSetInfo ds = GetDataSetInfo(sourceDataGroupName, sourceDataSetName, out sourceDataGroup);
            uint bufferRowCount = Math.Max(ds.RowCount, 1);
            using (IDataSetCursor sourceCursor = this.OpenDataSet(sourceDataGroup, ds, false, bufferRowCount, true))
            using (IDataSetCursor destCursor = destCalvinProcessor.CreateDataSet(destDataGroupName, destDataSetName, ds.Parameters, ds.Columns, bufferRowCount))
            {
                sourceCursor.Copy(destCursor);
            }
        }

        public void CopyDataGroups(CalvinProcessor destCalvinProcessor)
        {
            // Groups are created explicitly first, so groups with no data sets also appear in the
            // destination. CopyDataSets only creates a group when it has a set to copy.
            foreach (DataGroupInfo sourceDataGroup in DataGroupInfos)
            {
                if (!destCalvinProcessor.HasDataGroup(sourceDataGroup.Name))
                {
                    destCalvinProcessor.CreateDataGroup(sourceDataGroup.Name);
                }
                this.CopyDataSets(sourceDataGroup.Name, destCalvinProcessor);
            }
        }
        #endregion

        #endregion Write
        #region Data Storage Classes
        /// <summary>
        /// In-memory record of one data group: its name, the stream position of its header and its
        /// data sets in chain order. The header holds the next group position, the first data set
        /// position, the data set count and then the name; the two position properties index into
        /// it.
        /// </summary>
        protected class DataGroupInfo
        {
            private readonly CalvinProcessor calvinProcessor;
            public readonly string Name;
            public readonly uint Position;
            public readonly IList<DataSetInfo> DataSetInfos = new List<DataSetInfo>();

            public DataGroupInfo(CalvinProcessor calvinProcessor, string name, uint position)
            {
                this.calvinProcessor = calvinProcessor;
                this.Name = name;
                this.Position = position;
            }

            public uint DataSetOffsetPosition
            {
                // Position of the first-data-set field, one uint past the start of the header.
                get { return (uint)(Position + Calvin.GetCalvinSize(CalvinType.UInt)); }
            }

            public uint DataSetCountPosition
            {
                // Position of the data set count, two uints past the start of the header.
                get { return (uint)(DataSetOffsetPosition + Calvin.GetCalvinSize(CalvinType.UInt)); }
            }
        }

        /// <summary>
        /// In-memory record of one data set: header position, start of row data, row count and the
        /// position of its header field, and the row layout derived from the columns. Rows are
        /// stored back to back, so row n starts at DataOffset + n * RowSize.
        /// </summary>
        protected class DataSetInfo
        {
            private readonly CalvinProcessor calvinProcessor;
            public readonly string Name;
            public readonly uint Position;
            public readonly uint DataOffset;
            private uint rowCount;
            private uint rowCountPosition;
            public readonly IList<IParameter> Parameters;
            public readonly IList<IColumn> Columns;
            public readonly int RowSize;
            public readonly IDictionary<IColumn, int> ColumnOffsets;

            public DataSetInfo(CalvinProcessor calvinProcessor, string name, uint position, uint dataOffset, uint rowCount, uint rowCountPosition, IEnumerable<IParameter> parameters, IEnumerable<IColumn> columns)
            {
                this.calvinProcessor = calvinProcessor;
                this.Name = name;
                this.Position = position;
                this.DataOffset = dataOffset;
                this.rowCount = rowCount;
                this.rowCountPosition = rowCountPosition;
                this.Parameters = new List<IParameter>(parameters);
                // Columns is a read-only copy of the list passed in, and Parameters is a copy as
                // well.
                this.Columns = new List<IColumn>(columns).AsReadOnly();

                // Each column's offset is the sum of the widths before it. Example: widths 4, 2
                // and 8 give offsets 0, 4 and 6 and a RowSize of 14. Columns are dictionary keys,
                // so lookups go through their Equals and GetHashCode.
                this.ColumnOffsets = new Dictionary<IColumn, int>(Columns.Count);
                int rowSize = 0;
                foreach (IColumn column in Columns)
                {
                    ColumnOffsets[column] = rowSize;
                    rowSize += column.Size;
                }
                RowSize = rowSize;
            }

            public uint NextDataSetOffsetPosition
            {
                // The second header field, which holds the next data set position.
                get { return (uint)(Position + Calvin.GetCalvinSize(CalvinType.UInt)); }
            }

            public uint DataEndOffset
            {
                // End of the row data. OpenDataSet compares it with the stream length to decide
                // whether an appender can grow the set in place. Example: DataOffset 1000, RowSize
                // 12, RowCount 10 end at 1120.
                get { return (uint)(DataOffset + RowSize * RowCount); }
            }

            private uint DataOffsetPosition
            {
                // The first header field holds the data offset, so its position is the header
                // start.
                get { return Position; }
            }

            /// <summary>
            /// Setting a different count writes it straight into the file at the stored row count
            /// position and then restores the stream position. Setting the same value writes
            /// nothing.
            /// </summary>
            public uint RowCount
            {
                get { return rowCount; }
                set
                {
                    if (rowCount != value)
                    {
                        rowCount = value;

                        long oldPosition = calvinProcessor.stream.Position;
                        calvinProcessor.stream.Position = rowCountPosition;
                        calvinProcessor.WriteUInt(rowCount);
                        calvinProcessor.stream.Position = oldPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Pages the rows of one data set through a buffer of bufferRowCount consecutive rows,
        /// aligned so that buffers start at multiples of bufferRowCount. Row -1 means before the
        /// first row. Edits land in the buffer and are marked dirty; moving to another row commits
        /// the current one, and leaving the buffer, Reset or Close writes committed dirty rows
        /// back. Appendable cursors add rows past the end and write the new count into the header
        /// on close.
        /// </summary>
        private class DataSetCursor : IDataSetCursor
        {

            protected readonly CalvinProcessor calvinProcessor;
            private readonly DataSetInfo dataSetInfo;
            protected readonly Stream stream;
            /// <summary>
            /// Taken from the static pool and possibly longer than BufferSize; only the first
            /// BufferSize bytes are used. It is null once released.
            /// </summary>
            protected byte[] buffer;
            /// <summary>
            /// Index of the first row held in buffer. It starts at 0 and is only ever set to a
            /// multiple of bufferRowCount.
            /// </summary>
            private uint bufferRowIndex;
            private readonly uint bufferRowCount;
            /// <summary>
            /// Per-slot flags for the rows in buffer, indexed by row minus bufferRowIndex. Dirty
            /// means changed in the buffer, and commit means the change is to be saved; SaveBuffer
            /// writes only slots with both set.
            /// </summary>
            private bool[] rowDirty;
            private bool[] rowCommit;
            /// <summary>
            /// -1 before the first row, otherwise an absolute row index within the data set.
            /// </summary>
            private long row;
            /// <summary>
            /// Read-only cursors never mark or save rows: Dirty throws, Commit does nothing and
            /// SaveBuffer returns at once.
            /// </summary>
            private readonly bool _readOnly;

            #region public properties
            public IList<IColumn> Columns
            {
                get { return dataSetInfo.Columns; }
            }

            /// <summary>
            /// The bytes the cursor actually uses, RowSize times bufferRowCount.
            /// </summary>
            public int BufferSize { get; private set; }

            /// <summary>
            /// The public setter checks the bounds before calling SetRow, and assigning the current
            /// row does nothing. AppendRow and Reset call SetRow directly to reach row RowCount or
            /// -1.
            /// </summary>
            public long Row
            {
                get { return row; }
                set
                {
                    if (value == this.Row)
                        return;
                    if (value < 0)
                        throw new ArgumentOutOfRangeException("Invalid row: " + value);
                    if (value > RowCount - 1)
                        throw new ArgumentOutOfRangeException("Invalid row: " + value);
                    SetRow(value);
                }
            }

            /// <summary>
            /// Moves to a row, committing the current one first. The target buffer start is the row
            /// rounded down to a multiple of bufferRowCount; with bufferRowCount 10, row 23 needs
            /// the buffer starting at 20. Only when that differs from the loaded buffer, or none is
            /// loaded yet, is the old buffer saved and the new one read.
            /// </summary>
            protected void SetRow(long value)
            {
                if (value == this.Row)
                    return;

                if (value < -1)
                    throw new ArgumentOutOfRangeException("Invalid row: " + value);

                //Save the existing row before switching rows
                if (Row >= 0)
                {
                    Commit();
                }

                uint bufferStartRow;
                bool invalidBuffer;
                // Moving to -1 saves the current buffer without loading another, which is what
                // Reset needs.
                if (value == -1)
                {
                    bufferStartRow = 0;
                    invalidBuffer = true;
                }
                else
                {
                    long buffStart = value / bufferRowCount;
                    buffStart *= bufferRowCount;
                    bufferStartRow = (uint)buffStart;

                    // A negative current row means no buffer has been loaded since construction or
                    // the last Reset, so the buffer contents cannot be used as they are.
                    invalidBuffer = Row < 0 || bufferStartRow != bufferRowIndex;
                }
                //Only save and load if we move out of our current buffer
                if (invalidBuffer)
                {
                    // The save must happen before bufferRowIndex changes, because SaveBuffer
                    // computes file positions from it.
                    if (Row >= 0)
                        SaveBuffer();
                    bufferRowIndex = bufferStartRow;
                }

                //Set the new row
                row = value;


                //Load the new buffer if neccessary
                if (invalidBuffer && value >= 0)
                    LoadBuffer();
            }

            /// <summary>
            /// The cursor's own row count. It starts from the data set info, grows with each
            /// AppendRow, and Close copies it back for appendable cursors.
            /// </summary>
            public uint RowCount { get; private set; }

            public bool IsOpen { get; protected set; }

            public bool IsAppendable { get; private set; }

            #endregion public properties

            /// <summary>
            /// Checks the single-appender rule and the buffer size before taking a buffer. The size
            /// is computed as a long so overflow is caught: a RowSize of 1000 with 3,000,000
            /// buffered rows needs 3,000,000,000 bytes, above int.MaxValue, and throws. An
            /// appendable cursor registers itself on the processor as the last step.
            /// </summary>
            public DataSetCursor(CalvinProcessor calvinProcessor, DataGroupInfo dataGroupInfo, DataSetInfo dataSetInfo, uint bufferRowCount, bool appendable, bool readOnly)
            {
                if (appendable && calvinProcessor.appendableCursor != null)
                    throw new InvalidOperationException("Only one appendable cursor can be open at any time.");

                if (bufferRowCount < 1)
                    throw new ArgumentOutOfRangeException("bufferRowCount", bufferRowCount, "Buffer row count cannot be less than 1.");

                this.calvinProcessor = calvinProcessor;
                this.dataSetInfo = dataSetInfo;

                this.stream = calvinProcessor.stream;

                this._readOnly = readOnly;


                this.bufferRowCount = bufferRowCount;
                this.RowCount = dataSetInfo.RowCount;
                this.IsAppendable = appendable;

                long bufferSize = ((long)dataSetInfo.RowSize) * bufferRowCount;
                if (bufferSize > int.MaxValue)
                    throw new ArgumentException("A row size of " + dataSetInfo.RowSize + " for " + bufferRowCount + " rows results in a buffer larger than " + int.MaxValue);
                this.BufferSize = (int)bufferSize;
                this.buffer = CalvinProcessor.GetBuffer(BufferSize);

                // Both flag arrays start false, so a fresh buffer has nothing to save.
                rowDirty = new bool[bufferRowCount];
                rowCommit = new bool[bufferRowCount];

                row = -1;

                this.IsOpen = true;
                if (appendable)
                    calvinProcessor.appendableCursor = this;
            }

            /// <summary>
            /// For a cursor already closed or disposed the buffer is null and this does nothing.
            /// Otherwise it returns the buffer to the pool without saving rows or updating the
            /// header.
            /// </summary>
            ~DataSetCursor()
            {
                this.IsOpen = false;
                this.ReleaseBuffer();
            }

            /// <summary>
            /// Reads only rows that exist. With RowCount 25, bufferRowCount 10 and bufferRowIndex
            /// 20, rows 20-24 go into the first five slots and the rest of the buffer keeps
            /// whatever it held. For a buffer starting at RowCount, as when appending, nothing is
            /// read.
            /// </summary>
            private void LoadBuffer()
            {
                uint maxRowRead = Math.Min(this.bufferRowIndex + this.bufferRowCount, this.RowCount);

                //Calculate the position
                long dataSetOffset = dataSetInfo.DataOffset + dataSetInfo.RowSize * bufferRowIndex;

                //Read the data set
                int rowsRead = (int)(maxRowRead - this.bufferRowIndex);
                if (rowsRead > 0)
                {
                    int bytesRead = dataSetInfo.RowSize * rowsRead;
                    calvinProcessor.stream.Position = dataSetOffset;
                    stream.Read(buffer, 0, bytesRead);
                }

                //Clean the dirty rows
                if (!_readOnly)
                {
                    // The flags are cleared for the new buffer. Read-only cursors never set them.
                    for (int i = 0; i < bufferRowCount; i++)
                    {
                        rowDirty[i] = false;
                        rowCommit[i] = false;
                    }
                }
            }

            /// <summary>
            /// Writes one contiguous span from the first to the last row that is both dirty and
            /// committed. Example: with such rows at slots 1 and 3 of a four-row buffer, slots 1 to
            /// 3 are written in one write at DataOffset + RowSize * (bufferRowIndex + 1), unchanged
            /// slot 2 included. All flags are then cleared.
            /// </summary>
            private void SaveBuffer()
            {
                if (_readOnly)
                {
                    return;
                }
                // find the first dirty and commited row
                int i = 0;
                for (; i < bufferRowCount && !(rowDirty[i] && rowCommit[i]); i++)
                {
                }
                if (i == bufferRowCount)
                {
                    // no committed rows, nothing to write back
                    return;
                }

                // find the last dirty and commited row
                int j = (int)bufferRowCount - 1;
                for (; j > i && !(rowDirty[j] && rowCommit[j]); j--)
                {
                }

                // write back all rows in the match range
                // this may overwrite undirty and uncommited rows as well, but there is no penalty
                int rowsToWrite = j - i + 1;
                stream.Position = dataSetInfo.DataOffset + dataSetInfo.RowSize * (bufferRowIndex + i);
                stream.Write(buffer, dataSetInfo.RowSize * i, dataSetInfo.RowSize * rowsToWrite);

                //Clean the dirty rows
                for (int k = 0; k < bufferRowCount; k++)
                {
                    rowDirty[k] = false;
                    rowCommit[k] = false;
                }
            }

            /// <summary>
            /// Commits and saves the current buffer and moves before the first row. The next
            /// NextRow loads row 0 afresh.
            /// </summary>
            public void Reset()
            {
                this.SetRow(-1);
            }

            public bool HasNextRow()
            {
                // RowCount is unsigned, so the empty case is handled before RowCount - 1 is
                // formed.
                if (RowCount <= 0)
                    return false;

                return Row < RowCount - 1;
            }

            public bool NextRow()
            {
                // Advances through the public Row setter, so its bounds check applies. From -1 it
                // moves to row 0.
                if (!HasNextRow())
                    return false;

                this.Row++;
                return true;
            }

            /// <summary>
            /// Moves to index RowCount, one past the last row, through SetRow to get past the
            /// bounds check, then counts the new row and returns its index. With initialize false
            /// the row's bytes are left as they are in the buffer, which suits Copy, since it
            /// overwrites the whole row.
            /// </summary>
            public long AppendRow(bool initialize = true)
            {
                if (!this.IsAppendable)
                    throw new InvalidOperationException("Cannot append a row using a non-appendable cursor.");

                //Save the old, move to the new
                this.SetRow(RowCount);

                //New Row
                RowCount++;

                //Initialize the buffer with zeros (cannot assume new bytes are zeroed out)
                if (initialize)
                {
                    int rowSize = dataSetInfo.RowSize;
                    // The row's byte offset in the buffer. For example, row 23 in a buffer
                    // starting at 20 with RowSize 12 starts at byte 36.
                    int bufferRowOffset = (int)(Row - this.bufferRowIndex) * rowSize;
                    int max = bufferRowOffset + rowSize;
                    for (int i = bufferRowOffset; i < max; )
                        buffer[i++] = 0;
                }

                //Mark the Row as Dirty
                Dirty();

                return Row;
            }

            /// <summary>
            /// The buffer offset is the row's slot times RowSize plus the column's offset. Example:
            /// bufferRowIndex 20, Row 23, RowSize 12 and a column at offset 4 read at byte 3 * 12 +
            /// 4 = 40.
            /// </summary>
            public T GetColumnValue<T>(Column<T> column)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("The cursor is not open.");
                if (Row < 0)
                    throw new InvalidOperationException("Cannot retrieve column value before retrieving a row.");
                int columnOffset;
                if (!dataSetInfo.ColumnOffsets.TryGetValue((IColumn)column, out columnOffset))
                    throw new ArgumentException("Unknown column " + column.Name);
                long offset = (Row - bufferRowIndex) * dataSetInfo.RowSize + columnOffset;
                return column.GetValue(buffer, (int)offset);
            }

            /// <summary>
            /// Skips the open, row and column checks and the dictionary lookup. The caller must
            /// pass the offset GetColumnOffset gave for this column and be on a loaded row.
            /// </summary>
            public T GetColumnValue_Fast<T>(Column<T> column, int columnOffset)
            {
                long offset = (Row - bufferRowIndex) * dataSetInfo.RowSize + columnOffset;
                return column.GetValue(buffer, (int)offset);
            }

            public int GetColumnOffset(IColumn column)
            {
                int columnOffset;
                if (!dataSetInfo.ColumnOffsets.TryGetValue(column, out columnOffset))
                    throw new ArgumentException("Unknown column " + column.Name);

                return columnOffset;
            }

            /// <summary>
            /// Same as GetColumnValue but returns the value boxed, for callers that only hold an
            /// IColumn.
            /// </summary>
            public object GetColumnValueObject(IColumn column)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("The cursor is not open.");
                if (Row < 0)
                    throw new InvalidOperationException("Cannot retrieve column value before retrieving a row.");
                int columnOffset;
                if (!dataSetInfo.ColumnOffsets.TryGetValue(column, out columnOffset))
                    throw new ArgumentException("Unknown column " + column.Name);
                long offset = (Row - bufferRowIndex) * dataSetInfo.RowSize + columnOffset;
                return column.GetValueObject(buffer, (int)offset);
            }

            /// <summary>
            /// Writes into the buffer only. The change reaches the stream once the row is committed
            /// and its buffer saved: on a move out of the buffer, on Reset or on Close.
            /// </summary>
            public void SetColumnValue<T>(Column<T> column, T value)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("The cursor is not open.");
                if (Row < 0)
                    throw new InvalidOperationException("No rows have been started with a call to NextRow().");
                int columnOffset;
                if (!dataSetInfo.ColumnOffsets.TryGetValue((IColumn)column, out columnOffset))
                    throw new ArgumentException("Unknown column " + column.Name);
                long offset = (Row - bufferRowIndex) * dataSetInfo.RowSize + columnOffset;
                column.SetValue(buffer, (int)offset, value);

                //Mark dirty so that bytes aren't lost on buffer switch
                Dirty();
            }

            public void Dirty()
            {
                // Unlike Commit, this throws on a read-only cursor, so any attempt to change a row
                // fails there.
                if (_readOnly)
                {
                    throw new InvalidOperationException("Cannot modify a read-only data set.");
                }
                if (!IsOpen)
                    throw new InvalidOperationException("The cursor is not open.");
                if (Row < 0)
                    throw new InvalidOperationException("No rows have been started with a call to NextRow().");
                // The index is the row's slot in the current buffer.
                rowDirty[Row - bufferRowIndex] = true;
            }

            public void Commit()
            {
                // Ignored on read-only cursors, so SetRow and Close can call it without checking.
                if (_readOnly)
                {
                    return;
                }
                if (!IsOpen)
                    throw new InvalidOperationException("The cursor is not open.");
                if (Row < 0)
                    throw new InvalidOperationException("No rows have been started with a call to NextRow().");
                rowCommit[Row - bufferRowIndex] = true;
            }

            /// <summary>
            /// Order matters here. The current row is committed before the buffer is saved, and the
            /// row count is written before the buffer goes back to the pool; DataSetInfo writes the
            /// count into the header only if it changed. A second Close does nothing.
            /// </summary>
            public void Close()
            {
                if (IsOpen)
                {
                    //Last commit if neccessary
                    if (Row >= 0)
                        Commit();

                    //Save the existing buffer
                    SaveBuffer();

                    //Save the row count in the header
                    if (IsAppendable)
                        dataSetInfo.RowCount = RowCount;

                    // IsOpen must be false before ReleaseBuffer, which refuses to run on an open
                    // cursor.
                    this.IsOpen = false;
                    if (IsAppendable)
                        calvinProcessor.appendableCursor = null;

                    ReleaseBuffer();
                }
            }

            /// <summary>
            /// Hands the buffer back to the static pool and drops the reference, so it is returned
            /// only once.
            /// </summary>
            protected void ReleaseBuffer()
            {
                if (IsOpen) throw new InvalidOperationException("Cannot release buffer while cursor is still open.");

                //Note how the buffer is released instead of just setting it to null
                //This is to pool the buffer for future in-memory calvin
                //If we change class-level buffers to something else, this method should also include the resource release process
                if (buffer != null)
                {
                    CalvinProcessor.ReturnBuffer(buffer);
                    buffer = null;
                }
            }

            public virtual void Dispose()
            {
                try
                {
                    // If Close throws, the finally block still marks the cursor closed and returns
                    // the buffer to the pool.
                    Close();
                }
                finally
                {
                    this.IsOpen = false;
                    ReleaseBuffer();
                }
            }

            /// <summary>
            /// Only allowed after the buffer has been returned. It then removes one pooled array
            /// whose length equals this cursor's BufferSize.
            /// </summary>
            public void ReleasePooledBuffer()
            {
                //Check for open cursor and throw an exception if the cursor is open
                //since we need to be able to read the buffer
                if (buffer != null)
                {
                    throw new InvalidOperationException("Cannot release a pooled buffer of an open cursor.");
                }

                CalvinProcessor.ReleasePooledBuffer(this.BufferSize);
            }

            /// <summary>
            /// Appends every row of this cursor's data set to the target cursor. The target must be
            /// an appendable DataSetCursor with the same column count, types and sizes in the same
            /// order; names are not compared. Rows move as raw bytes from buffer to buffer. This
            /// cursor is reset first and ends on its last row, and the target's rows are written
            /// when it leaves a buffer, resets or closes.
            /// </summary>
            public void Copy(IDataSetCursor cursor)
            {
                if (cursor is DataSetCursor)
                {
                    DataSetCursor dsCursor = (DataSetCursor)cursor;
                    if (dataSetInfo.Columns.Count != dsCursor.dataSetInfo.Columns.Count)
                    {
                        throw new ArgumentException("Cursor has different number of columns.");
                    }

                    //Validate columns
                    for (int i = 0; i < dataSetInfo.Columns.Count; ++i)
                    {
                        IColumn l = dataSetInfo.Columns[i];
                        IColumn r = dsCursor.dataSetInfo.Columns[i];

                        if (l.Type != r.Type)
                        {
                            throw new ArgumentException("Column " + i + " has different types: " + Calvin.ToMIMEType(l.Type) + " and " + Calvin.ToMIMEType(r.Type) + ".");
                        }
                        if (l.Size != r.Size)
                        {
                            throw new ArgumentException("Column " + i + " has different sizes: " + l.Size + " and " + r.Size + ".");
                        }
                    }

                    Reset();

                    while (NextRow())
                    {
                        // AppendRow(false) skips zeroing because the whole row is overwritten
                        // next. It also moves the target to the new row, saving and loading
                        // buffers when needed.
                        dsCursor.AppendRow(false);

                        //Take from one buffer and place into the new one
                        int rowSize = dataSetInfo.RowSize;
                        // Both offsets are row slots within each cursor's own buffer, which can
                        // differ when the two buffers hold different row ranges.
                        long readOffset = Row - bufferRowIndex;
                        long writeOffset = dsCursor.Row - dsCursor.bufferRowIndex;

                        long readBase = readOffset * rowSize;
                        long writeBase = writeOffset * rowSize;
                        Array.Copy(buffer, readBase, dsCursor.buffer, writeBase, rowSize);
                    }

                }
                else
                {
                    throw new NotImplementedException("Generalized copy logic not yet implemented.");
                }
            }

            public long GetDataSetStreamOffsetStart()
            {
                // Absolute stream position of the data set's row 0.
                return dataSetInfo.DataOffset;
            }

            /// <summary>
            /// Reads whole columns by name straight from the stream in large chunks, bypassing the
            /// cursor buffer, the dirty flags and the open state. It returns one array per
            /// requested name in request order. The element type follows the column's CalvinType,
            /// with both string types giving string arrays. The caller's stream position is
            /// restored afterwards, and cancellation is checked before and during each chunk.
            /// </summary>
            public Array[] ReadDataSetColumns_Fast(string[] columnsToRead, System.Threading.CancellationToken cancelToken)
            {
                //reset stream position on finish
                long resetStreamPositionTo = stream.Position;
                try
                {
                    //Build all columns from columnsToRead
                    List<IColumnReader> columnReaders = new List<IColumnReader>(columnsToRead.Length);
                    int totalRowCount = (int)this.dataSetInfo.RowCount;

                    for (int i = 0; i < columnsToRead.Length; i++)
                    {
                        // Names are matched exactly and the first column with the name is used. A
                        // missing name throws before any data is read.
                        IColumn column = dataSetInfo.Columns.FirstOrDefault(col => col.Name == columnsToRead[i]);
                        if (column == null)
                        {
                            throw new ArgumentException(string.Format("The column {0} does not exist.", columnsToRead[i]));
                        }

                        switch (column.Type)
                        {
                            case CalvinType.Byte: columnReaders.Add(new ColumnReader<sbyte>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.UByte: columnReaders.Add(new ColumnReader<byte>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.Short: columnReaders.Add(new ColumnReader<short>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.UShort: columnReaders.Add(new ColumnReader<ushort>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.Int: columnReaders.Add(new ColumnReader<int>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.UInt: columnReaders.Add(new ColumnReader<uint>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.Float: columnReaders.Add(new ColumnReader<float>(GetColumnOffset(column), totalRowCount, column)); break;
                            case CalvinType.String:
                            case CalvinType.WString: columnReaders.Add(new ColumnReader<string>(GetColumnOffset(column), totalRowCount, column)); break;
                            default:
                                throw new NotImplementedException("Unrecognized column Calvin type: " + column.Type.ToString());
                        }
                    }

                    cancelToken.ThrowIfCancellationRequested();

                    //Read chunks of the data set at a time. The chunk size is arbitrary
                    int readRowStart = 0;
                    // Chunks hold about five million bytes of whole rows. Example: RowSize 20
                    // gives 250,000 rows per read. A RowSize above five million still reads one
                    // row per chunk, and the count is capped at the total so small data sets are
                    // read in one pass.
                    int numBytesPerRead = 5000000;
                    int numRowsPerRead = numBytesPerRead / this.dataSetInfo.RowSize;

                    if (numRowsPerRead <= 0)
                        numRowsPerRead = 1;
                    else if (numRowsPerRead > totalRowCount)
                        numRowsPerRead = totalRowCount;

                    stream.Position = this.dataSetInfo.DataOffset;
                    cancelToken.ThrowIfCancellationRequested();

                    while (readRowStart < totalRowCount)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        //Read chunks of the data set at a time (performance) but make sure we don't
                        //create a buffer that extends beyond the data set
                        int numRowsLeft = numRowsPerRead;
                        // The final chunk is cut to the rows left. For example, 600,000 rows at
                        // 250,000 per read give chunks of 250,000, 250,000 and 100,000.
                        if (readRowStart + numRowsPerRead > totalRowCount)
                        {
                            numRowsLeft = totalRowCount - readRowStart;
                        }

                        //Read the data into TEMP memory at first
                        byte[] tempReadableBuffer = new byte[numRowsLeft * this.dataSetInfo.RowSize];
                        stream.Read(tempReadableBuffer, 0, tempReadableBuffer.Length);
                       
                        //Go through all rows that were read
                        int tempReadableBufferOffset = 0;
                        cancelToken.ThrowIfCancellationRequested();

                        // The one- to four-reader branches do the same per-row work with the
                        // readers held in locals, avoiding the inner loop over the list. The last
                        // branch handles any other count.
                        if (columnReaders.Count == 1)
                        {
                            var reader = columnReaders[0];

                            //Read each row and read each individual column per row
                            for (int readRowIdx = 0; readRowIdx < numRowsLeft; readRowIdx++)
                            {
                                //Read each column from the buffer
                                reader.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);

                                //Move index along to next read row
                                tempReadableBufferOffset += this.dataSetInfo.RowSize;
                                readRowStart++;
                            }
                        }
                        else if (columnReaders.Count == 2)
                        {
                            var reader = columnReaders[0];
                            var reader2 = columnReaders[1];

                            //Read each row and read each individual column per row
                            for (int readRowIdx = 0; readRowIdx < numRowsLeft; readRowIdx++)
                            {
                                //Read each column from the buffer
                                reader.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                reader2.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);

                                //Move index along to next read row
                                tempReadableBufferOffset += this.dataSetInfo.RowSize;
                                readRowStart++;
                            }
                        }
                        else if (columnReaders.Count == 3)
                        {
                            var reader = columnReaders[0];
                            var reader2 = columnReaders[1];
                            var reader3 = columnReaders[2];

                            //Read each row and read each individual column per row
                            for (int readRowIdx = 0; readRowIdx < numRowsLeft; readRowIdx++)
                            {
                                //Read each column from the buffer
                                reader.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                reader2.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                reader3.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);

                                //Move index along to next read row
                                tempReadableBufferOffset += this.dataSetInfo.RowSize;
                                readRowStart++;
                            }
                        }
                        else if (columnReaders.Count == 4)
                        {
                            var reader = columnReaders[0];
                            var reader2 = columnReaders[1];
                            var reader3 = columnReaders[2];
                            var reader4 = columnReaders[3];

                            //Read each row and read each individual column per row
                            for (int readRowIdx = 0; readRowIdx < numRowsLeft; readRowIdx++)
                            {
                                //Read each column from the buffer
                                reader.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                reader2.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                reader3.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                reader4.ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);

                                //Move index along to next read row
                                tempReadableBufferOffset += this.dataSetInfo.RowSize;
                                readRowStart++;
                            }
                        }
                        else
                        {
                            //Read each row and read each individual column per row
                            for (int readRowIdx = 0; readRowIdx < numRowsLeft; readRowIdx++)
                            {
                                //Read each column from the buffer
                                for (int cReader = 0; cReader < columnReaders.Count; cReader++)
                                {
                                    columnReaders[cReader].ReadRow(tempReadableBuffer, tempReadableBufferOffset, readRowStart);
                                }

                                //Move index along to next read row
                                tempReadableBufferOffset += this.dataSetInfo.RowSize;
                                readRowStart++;
                            }
                        }
                    }

                    cancelToken.ThrowIfCancellationRequested();
                    // The arrays come back in the order the names were given.
                    Array[] columnValues = new Array[columnReaders.Count];
                    for (int i = 0; i < columnValues.Length; i++)
                    {
                        columnValues[i] = columnReaders[i].GetArray();
                    }
                    return columnValues;
                }
                finally
                {
                    //reset stream position
                    try
                    {
                        // Errors from restoring the position are swallowed, so they cannot replace
                        // the result or an exception already being thrown.
                        this.stream.Position = resetStreamPositionTo;
                    }
                    catch
                    {
                    }
                }

            }

            /// <summary>
            /// Collects one column into a typed array sized to the data set's row count. Each
            /// ReadRow decodes the value at the row's start plus the column's byte offset and
            /// stores it at the absolute row index, so successive chunks fill the array in order.
            /// </summary>
            private class ColumnReader<T> : IColumnReader
            {
                private readonly int _columnByteOffset;
                private readonly int _rowCount;
                private readonly T[] _array;
                private readonly Column<T> _internalCol;

                public ColumnReader(int columnByteOffset, int rowCount, IColumn internalCol)
                {
                    this._columnByteOffset = columnByteOffset;
                    this._rowCount = rowCount;

                    this._array = new T[rowCount];

                    // The column object must be a Column<T> of the element type its CalvinType
                    // selected, or the cast throws.
                    this._internalCol = (Column<T>)internalCol;
                }
                public int ColumnByteOffset { get { return _columnByteOffset; } }
                public Array GetArray() { return _array; }

                public void ReadRow(byte[] rowsBuffer, int rowByteStartIndex, int rowIndex)
                {
                    _array[rowIndex] = _internalCol.GetValue(rowsBuffer, rowByteStartIndex + _columnByteOffset);
                }
            }

            /// <summary>
            /// Lets the chunk loop drive readers of different element types through one list.
            /// </summary>
            private interface IColumnReader
            {
                Array GetArray();
                int ColumnByteOffset { get; }
                void ReadRow(byte[] rowsBuffer, int rowByteStartIndex, int rowIndex);
            }
        }
        #endregion Data Storage Classes
    }
}
