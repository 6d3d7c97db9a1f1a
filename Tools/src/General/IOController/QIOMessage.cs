namespace Tools.General.IOController
{
    /// <summary>
    /// One request of a <see cref="Tools.General.IOAdapter.QIOController"/> to the GPIB server on the other side of its
    /// queues, and the server's reply to it (same Id, Command and Ud; Result and Data set).
    /// </summary>
    public class QIOMessage
    {
        public enum Commands
        {
            Open,
            Close,
            Write,
            Read,
            Clear,
            Local
        }

        public long Id;
        public Commands Command;
        /// <summary>Device descriptor from Open; Open itself carries Pad and Sad.</summary>
        public int Ud;
        public int Pad;
        public int Sad;
        /// <summary>Timeout in milliseconds.</summary>
        public int Timeout;
        public bool Eoi;
        /// <summary>Read: end-of-string byte, 0 = none.</summary>
        public byte Term;
        /// <summary>Read: largest number of bytes wanted.</summary>
        public int Count;
        /// <summary>Write: bytes to send. Reply to Read: bytes read.</summary>
        public byte[] Data;
        /// <summary>Reply: Open gives the descriptor, Write the bytes sent, Read the bytes read;
        /// -1 is an error.</summary>
        public int Result;
    }
}
