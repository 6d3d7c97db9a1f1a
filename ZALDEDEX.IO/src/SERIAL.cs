using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace ZALDEDEX.IO
{
    /// <summary>
    /// Serial port adapter over System.IO.Ports. The adapter name is the port name ("COM3:",
    /// on Linux the name below /dev, e.g. "ttyUSB0:").
    /// </summary>
    [IsAdapterType]
    public class SERIAL : AdapterDirect<ISERIAL>, ISERIAL
    {
        readonly SerialPort port;

        /// <summary>
        /// Port names of this machine.
        /// </summary>
        public static string[] Available => SerialPort.GetPortNames().Select(p => p.StartsWith("/dev/") ? p.Substring(5) : p).ToArray();

        public SERIAL(Uri uri) : base(uri)
        {
            port = new SerialPort(Environment.OSVersion.Platform == PlatformID.Unix ? "/dev/" + Name : Name);
        }

        public override bool IsOpen => port.IsOpen;
        public override void Open() => port.Open();
        public override void Close() => port.Close();

        public override int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
        public override int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }
        public override bool DataAvailable => port.IsOpen && port.BytesToRead > 0;
        public override void DiscardInBuffer() => port.DiscardInBuffer();
        public override void DiscardOutBuffer() => port.DiscardOutBuffer();

        public int BaudRate { get => port.BaudRate; set => port.BaudRate = value; }
        public int DataBits { get => port.DataBits; set => port.DataBits = value; }
        public Parity Parity { get => port.Parity; set => port.Parity = value; }
        public StopBits StopBits { get => port.StopBits; set => port.StopBits = value; }
        public Handshake Handshake { get => port.Handshake; set => port.Handshake = value; }
        public bool DtrEnable { get => port.DtrEnable; set => port.DtrEnable = value; }

        public override void Send(byte[] buffer) => port.Write(buffer, 0, buffer.Length);

        /// <summary>
        /// Waits up to ReadTimeout for the first byte (TimeoutException), then returns what is there.
        /// </summary>
        public override int Receive(byte[] buffer, int size) => port.Read(buffer, 0, size);

        protected override int BytesToRead() => port.BytesToRead;

        public string ReceiveTo(Encoding encoding, string EOD) => ReadTo(encoding, EOD);
    }
}
