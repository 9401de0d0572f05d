using System.IO;
using System.Text;

namespace AGATHA_Library
{
    /// <summary>
    /// A StreamReader that knows the byte offset in the stream of the next line it reads
    /// (CurrentPosition), so a line found once can be read again later by seeking to it. The
    /// offsets count the bytes of the lines read so far in the reader's encoding, plus the byte
    /// order mark at the start of the stream.
    /// </summary>
    public class SpecialStreamReader : StreamReader
    {
        private readonly StringBuilder _line = new StringBuilder();
        private long _position;
        private bool _started;

        public SpecialStreamReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize, bool leaveOpen)
            : base(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize, leaveOpen)
        {
            _position = stream.CanSeek ? stream.Position : 0L;
        }

        /// <summary>
        /// Byte offset of the next line that ReadLine returns.
        /// </summary>
        public long CurrentPosition
        {
            get
            {
                Start();
                return _position;
            }
        }

        public override string ReadLine()
        {
            Start();
            _line.Clear();
            int c;
            var terminator = string.Empty;
            while ((c = Read()) != -1)
            {
                if (c == '\n')
                {
                    terminator = "\n";
                    break;
                }

                if (c == '\r')
                {
                    terminator = "\r";
                    if (Peek() == '\n')
                    {
                        Read();
                        terminator = "\r\n";
                    }

                    break;
                }

                _line.Append((char)c);
            }

            if (c == -1 && _line.Length == 0)
                return null;

            var line = _line.ToString();
            _position += CurrentEncoding.GetByteCount(line) + CurrentEncoding.GetByteCount(terminator);
            return line;
        }

        /// <summary>
        /// On the first use the reader has decoded its first block, so the encoding is known and a
        /// byte order mark at the start of the stream is counted.
        /// </summary>
        private void Start()
        {
            if (_started) return;
            _started = true;
            if (_position != 0 || !BaseStream.CanSeek) return;

            Peek();
            var preamble = CurrentEncoding.GetPreamble();
            if (preamble.Length == 0) return;

            var streamPosition = BaseStream.Position;
            var head = new byte[preamble.Length];
            BaseStream.Seek(0, SeekOrigin.Begin);
            var read = BaseStream.Read(head, 0, head.Length);
            BaseStream.Seek(streamPosition, SeekOrigin.Begin);

            var hasPreamble = read == preamble.Length;
            for (var i = 0; hasPreamble && i < preamble.Length; i++)
                hasPreamble = head[i] == preamble[i];
            if (hasPreamble)
                _position = preamble.Length;
        }
    }
}
