namespace AlternateDataStreams
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// This class implements single Alternate Data Stream. It provides read and write mehtods, stream length and unicde file name.
    /// </summary>
    /// <remarks>
    /// <para>See in Wikipedia about Alternate Data Streams: http://en.wikipedia.org/wiki/NTFS#Alternate_data_streams_.28ADS.29</para>
    /// <para>Size of each stream can be up to 2^64 bytes long and is limited by free space on the volume.</para>
    /// </remarks>
    public class ADSFile
    {
        #region [Constructors]
        /// <summary>
        /// Private so the class is used only through its static Read and Write methods.
        /// </summary>
        private ADSFile() { }
        #endregion

        /// <summary>
        /// Reads specified stream
        /// </summary>
        /// <param name="file">file to read from</param>
        /// <param name="stream">name of the stream to read</param>
        /// <param name="data">(OUT) strinh with the data. Empty if stream is empty</param>
        /// <returns><c>true</c> if file and stream exist. Otherwise <c>false</c></returns>
        public static bool Read(string file, string stream, out string data)
        {
            data = string.Empty;

            // Open stream and read content.
            uint handle = CreateFile(file + ":" + stream, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFile returns INVALID_HANDLE_VALUE, which is -1 and so uint.MaxValue, when the
            // file or the stream does not exist.
            if (handle == uint.MaxValue)
                return false;

            // Passing a null high word returns only the low 32 bits of the size.
            uint size = GetFileSize(handle, IntPtr.Zero); // Defines number of characters or bytes to read.
            byte[] bytes = new byte[size];
            uint read = 0;
            ReadFile(handle, bytes, size, ref read, IntPtr.Zero);
            CloseHandle(handle);
            // ASCII decoding gives one character per byte; bytes above 0x7F become '?', so only
            // 7-bit text round-trips.
            data = Encoding.ASCII.GetString(bytes);  // Convert bytes just read to a string.
            return true;
        }

        /// <summary>
        /// Creates new named stream in the file or overwrite existing
        /// </summary>
        /// <param name="data">Data to be written in the stream</param>
        /// <param name="file">Path to the file where to write the stream</param>
        /// <param name="stream">name of the stream</param>
        /// <returns><c>true</c> if stream successfully written. Otherwise <c>false</c></returns>
        public static bool Write(string data, string file, string stream)
        {
            // ASCII encoding turns each non-ASCII character into '?', matching what Read can
            // return.
            byte[] bytes = Encoding.ASCII.GetBytes(data); //Convert data to a byte array
            uint written = 0;

            // The path "a.txt" with stream "meta" opens "a.txt:meta". CREATE_ALWAYS creates the
            // stream or truncates an existing one, so old content is replaced.
            uint handle = CreateFile(file + ":" + stream, GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, CREATE_ALWAYS, 0, IntPtr.Zero);

            bool res = WriteFile(handle, bytes, (uint)bytes.Length, ref written, IntPtr.Zero);
            CloseHandle(handle);
            return res;
        }

        #region [Win32 API declarations, constants and helpers]

        #region [Constants]
        const uint GENERIC_WRITE = 0x40000000;
        const uint GENERIC_READ = 0x80000000;

        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;

        const uint CREATE_NEW = 1;
        const uint CREATE_ALWAYS = 2;
        const uint OPEN_EXISTING = 3;
        const uint OPEN_ALWAYS = 4;
        #endregion

        #region [Win 32 API. DLL imports.]
        /// <summary>
        /// Handles are declared as uint here, which is why failure is compared against
        /// uint.MaxValue.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern uint GetFileSize(uint handle, IntPtr size);

        [DllImport("kernel32", SetLastError = true)]
        static extern uint ReadFile(uint handle, byte[] buffer, uint byteToRead, ref uint bytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        static extern uint CreateFile(string filename, uint desiredAccess, uint shareMode, IntPtr attributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool WriteFile(uint hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(uint hFile);
        #endregion
        #endregion
    }

    /// <summary>
    /// This exception is thrown when stream is not found.
    /// </summary>
    public class StreamNotFoundException : System.IO.FileNotFoundException
    {
        private string _stream = string.Empty;

        public StreamNotFoundException(string file, string stream)
            : base(string.Empty, file)
        {
            this._stream = stream;
        }

        public string Stream
        {
            get
            {
                return this._stream;
            }
        }

        public override string Message
        {
            get
            {
                // Builds the text from the stream name and the file name given to the base
                // exception, ignoring the empty base message.
                return "Stream \"" + this._stream + "\" not found in \"" + base.FileName + "\"";
            }
        }
    }

}
