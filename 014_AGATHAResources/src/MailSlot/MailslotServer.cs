/*
 * Opens a mailslot with the given name when constructed, and throws a Win32Exception when Windows
 * refuses it. The owner then polls GetNextMessage, which asks Windows for the size of the next
 * waiting message, reads exactly that many bytes and decodes them as UTF-16. After Dispose,
 * GetNextMessage returns null without calling Windows.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace AGATHA_Resources.MailSlot
{
    /// <summary>
    /// Receives messages that other processes write to the Windows mailslot \\.\mailslot\name.
    /// Messages are read as Unicode text.
    /// </summary>
    public class MailslotServer : IDisposable
    {
        private const uint MAILSLOT_NO_MESSAGE = 0xFFFFFFFF;

        private SafeFileHandle _handle;

        public MailslotServer(string name)
        {
            // A maximum message size of zero accepts messages of any size, and a read timeout of
            // zero makes ReadFile return at once instead of waiting.
            _handle = CreateMailslot(@"\\.\mailslot\" + name, 0, 0, IntPtr.Zero);
            if (_handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// The oldest waiting message, or null when there is none.
        /// </summary>
        public string GetNextMessage()
        {
            if (_handle == null) return null;

            if (!GetMailslotInfo(_handle, IntPtr.Zero, out uint nextSize, out uint count, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // An empty slot reports MAILSLOT_NO_MESSAGE as the next size, so there is nothing to
            // read.
            if (nextSize == MAILSLOT_NO_MESSAGE || count == 0) return null;

            // The buffer matches the next message's size, so one ReadFile takes exactly one whole
            // message.
            var buffer = new byte[nextSize];
            if (!ReadFile(_handle, buffer, nextSize, out uint read, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // Only the bytes read are decoded: 10 bytes give 5 characters.
            return Encoding.Unicode.GetString(buffer, 0, (int)read);
        }

        public void Dispose()
        {
            _handle?.Dispose();
            // A second Dispose then does nothing.
            _handle = null;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateMailslot(string lpName, uint nMaxMessageSize, uint lReadTimeout, IntPtr lpSecurityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetMailslotInfo(SafeFileHandle hMailslot, IntPtr lpMaxMessageSize, out uint lpNextSize, out uint lpMessageCount, IntPtr lpReadTimeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ReadFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);
    }
}
