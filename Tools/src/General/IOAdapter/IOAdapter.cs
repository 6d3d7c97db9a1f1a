using System;
using System.Text;

namespace Tools.General.IOAdapter
{
    /// <summary>
    /// Byte channel from a driver to its device (GPIB, serial port or a recorded file).
    /// Subclasses supply opening, writing and one read primitive; the read and prompt forms
    /// used by the drivers are built on them here.
    /// </summary>
    public abstract class IOAdapter
    {
        /// <summary>
        /// Status codes of adapter and control unit replies.
        /// </summary>
        public static class Status
        {
            public const int Ok = 1;
            public const int ManualActive = 10;
            public const int ErrorEndAngleY = 11;
            public const int ErrorEndAngleX = 12;
            public const int ErrorModule = 14;
            public const int ErrorReference = 15;
            public const int ErrorMotorDrive = 16;
            public const int ErrorSetOut = 17;
        }

        public delegate void DataReceivedHandler(byte[] rcvBuffer, uint rcvLength);

        /// <summary>
        /// Raised by adapters that receive on their own (serial port) with the bytes that arrived.
        /// While a handler is attached, received bytes go to the handler, not to the read methods.
        /// </summary>
        public event DataReceivedHandler OnDataReceived;

        /// <summary>Largest reply taken by a read without a byte count.</summary>
        protected const int MaxMessageLength = 8192;

        protected bool HasDataReceivedHandler => OnDataReceived != null;

        protected void RaiseDataReceived(byte[] buffer, int length)
        {
            OnDataReceived?.Invoke(buffer, (uint)length);
        }

        /// <summary>Timeout in milliseconds of reads that do not name one.</summary>
        protected virtual int DefaultTimeout => 2000;

        public abstract bool IsOpen { get; }

        public abstract bool _Open();

        public abstract void _Close();

        /// <summary>Writes count bytes of buffer from offset; returns the bytes written.</summary>
        public abstract int _Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Reads into buffer[offset .. offset + count). The read ends after count bytes, after the
        /// byte term (kept in the data) if term is not 0, at the end of a device message, or at
        /// timeout. With fill, a stream adapter waits for all count bytes instead of ending when
        /// the line goes quiet. Returns the number of bytes read.
        /// </summary>
        protected abstract int ReadCore(byte[] buffer, int offset, int count, int timeout, byte term, bool fill);

        /// <summary>Discards pending input.</summary>
        public virtual void _Purge()
        {
        }

        /// <summary>Returns the device to local (front panel) operation.</summary>
        public virtual void _Local()
        {
        }

        public int _WriteAsciiString(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text ?? string.Empty);
            return _Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads one reply of at most count bytes into buffer, with the default timeout.
        /// Returns the number of bytes read, 0 if nothing came.
        /// </summary>
        public int _ReadintoBuffer(byte[] buffer, int count)
        {
            if (!IsOpen || buffer == null)
                return 0;
            return ReadCore(buffer, 0, System.Math.Min(count, buffer.Length), DefaultTimeout, 0, false);
        }

        public int _Read(ref byte[] buffer, int timeout)
        {
            return _Read(ref buffer, timeout, 0, 0);
        }

        /// <summary>
        /// Reads count bytes (0: one reply of any length) until term (0: none) or timeout; the
        /// term byte that ends a reply is not part of it (Digilum decodes its CR-terminated
        /// reply up to the last field). When bytes were read, buffer is replaced by an array of
        /// exactly those bytes; when nothing was read it is left as it was. Returns the number of
        /// bytes read.
        /// </summary>
        public int _Read(ref byte[] buffer, int timeout, int count, byte term)
        {
            if (!IsOpen)
                return 0;
            byte[] data = new byte[count > 0 ? count : MaxMessageLength];
            int read = ReadCore(data, 0, data.Length, timeout, term, count > 0);
            if (term != 0 && read > 0 && data[read - 1] == term)
                read--;
            if (read <= 0)
                return 0;
            if (read != data.Length)
                Array.Resize(ref data, read);
            buffer = data;
            return read;
        }

        public int _PromptRead(byte[] send, out byte[] response)
        {
            return _PromptRead(send, out response, 0, DefaultTimeout, 0);
        }

        public int _PromptRead(byte[] send, out byte[] response, int timeout)
        {
            return _PromptRead(send, out response, 0, timeout, 0);
        }

        public int _PromptRead(byte[] send, out byte[] response, int timeout, byte term)
        {
            return _PromptRead(send, out response, 0, timeout, term);
        }

        /// <summary>
        /// Sends a query and reads its reply as <see cref="_Read(ref byte[], int, int, byte)"/>.
        /// response holds exactly the bytes read, or null when the query could not be sent or
        /// no reply came. Returns the number of bytes read.
        /// </summary>
        public int _PromptRead(byte[] send, out byte[] response, int count, int timeout, byte term)
        {
            response = null;
            if (!IsOpen || send == null)
                return 0;
            if (_Write(send, 0, send.Length) != send.Length)
                return 0;
            return _Read(ref response, timeout, count, term);
        }

        /// <summary>
        /// Sends an ASCII query and returns the reply as text without its trailing line end;
        /// an empty string when no reply came.
        /// </summary>
        public string _PromptReadASCII(string query, int timeout, byte term)
        {
            int count = _PromptRead(Encoding.ASCII.GetBytes(query ?? string.Empty), out byte[] response, 0, timeout, term);
            if (response == null || count <= 0)
                return string.Empty;
            return Encoding.ASCII.GetString(response, 0, count).TrimEnd('\r', '\n');
        }
    }
}
