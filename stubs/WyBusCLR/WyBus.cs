// Stand-in for the Wyler WyBus library (WyBusCLR.dll, namespace Wyler.WyBus), which needs the
// vendor's Windows USB driver. Only the members the ZALDEDEX.IO WYDLL adapter and the
// ClinotronicS driver call. The "wyler USB" interface is a TCP line protocol to a bus simulator
// at the environment variable WYBUS_SIM ("host:port"): "ID <adr>" answers
// "<name>;<type>;<serial>;<version>" or "NONE", "ANGLE <adr> X" answers the inclination in radians.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Wyler.WyBus
{
    public class WyBus
    {
        readonly List<WyBusInterface> interfaces = new List<WyBusInterface>();

        /// <summary>
        /// The interfaces plugged in now (looked up again on every access).
        /// </summary>
        public List<WyBusInterface> AvailableInterfaces
        {
            get
            {
                var sim = Environment.GetEnvironmentVariable("WYBUS_SIM");
                if (string.IsNullOrEmpty(sim))
                    interfaces.Clear();
                else if (interfaces.Count == 0 || interfaces[0].EndPoint != sim)
                {
                    interfaces.Clear();
                    interfaces.Add(new WyBusInterface("wyler USB", sim));
                }
                return interfaces;
            }
        }
        public List<WyBusMeasuringDevice> AvailableMeasuringDevices { get; } = new List<WyBusMeasuringDevice>();

        Timer samplingTimer;

        /// <summary>
        /// The flag (log to file in the vendor library) is not used.
        /// </summary>
        public WyBus(bool logging)
        {
        }

        /// <summary>
        /// Scans the addresses of the ranges and lists the devices that answer.
        /// </summary>
        public void ListDevices(ScanRange[] ranges)
        {
            AvailableMeasuringDevices.Clear();
            foreach (var range in ranges)
            {
                for (int adr = range.From; adr <= range.To; adr++)
                {
                    var answer = range.Interface.Request("ID " + adr);
                    if (answer == "NONE") continue;
                    var f = answer.Split(';');
                    if (f.Length != 4) throw new IOException("Invalid device info \"" + answer + "\"");
                    AvailableMeasuringDevices.Add(new WyBusMeasuringDevice(range.Interface, adr, f[0], f[1], f[2], f[3]));
                }
            }
        }

        /// <summary>
        /// Samples the value of the devices every interval in the background; each request may
        /// take up to timeout.
        /// </summary>
        public void StartSampling(WyBusValueType valueType, TimeSpan interval, TimeSpan timeout, WyBusMeasuringDevice[] devices)
        {
            samplingTimer?.Dispose();
            samplingTimer = new Timer(_ =>
            {
                foreach (var dev in devices)
                {
                    try { dev.Sample(valueType, timeout); }
                    catch (Exception) { /* a missed sample is not kept */ }
                }
            }, null, TimeSpan.Zero, interval);
        }
    }

    public class WyBusInterface
    {
        public string TypeName { get; }
        internal readonly string EndPoint;
        TcpClient client;
        StreamReader reader;
        readonly object sync = new object();

        internal WyBusInterface(string typeName, string endPoint)
        {
            TypeName = typeName;
            EndPoint = endPoint;
        }

        internal string Request(string line, int timeoutMs = 2000)
        {
            lock (sync)
            {
                if (client == null)
                {
                    int n = EndPoint.LastIndexOf(':');
                    client = new TcpClient();
                    client.Connect(EndPoint.Substring(0, n), int.Parse(EndPoint.Substring(n + 1)));
                    reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                }
                client.ReceiveTimeout = timeoutMs;
                var b = Encoding.ASCII.GetBytes(line + "\n");
                try
                {
                    client.GetStream().Write(b, 0, b.Length);
                    return reader.ReadLine() ?? throw new IOException("WyBus interface closed");
                }
                catch (IOException)
                {
                    client.Close();
                    client = null;
                    throw;
                }
            }
        }
    }

    public class ScanRange
    {
        public int From { get; }
        public int To { get; }
        public WyBusProtocolType Protocol { get; }
        public WyBusInterface Interface { get; }

        public ScanRange(int from, int to, WyBusProtocolType protocol, WyBusInterface iface)
        {
            From = from;
            To = to;
            Protocol = protocol;
            Interface = iface;
        }
    }

    public enum WyBusProtocolType
    {
        Bus
    }

    public enum WyBusValueType
    {
        InclinationX
    }

    public class WyBusValue
    {
        public double Value { get; }

        internal WyBusValue(double value)
        {
            Value = value;
        }
    }

    public class WyBusMeasuringDevice
    {
        readonly WyBusInterface iface;
        readonly int address;
        readonly List<WyBusValue> samples = new List<WyBusValue>();

        public string Name { get; }
        public string DeviceTypeName { get; }
        public string SerialNumber { get; }
        public string Version { get; }

        internal WyBusMeasuringDevice(WyBusInterface iface, int address, string name, string type, string serial, string version)
        {
            this.iface = iface;
            this.address = address;
            Name = name;
            DeviceTypeName = type;
            SerialNumber = serial;
            Version = version;
        }

        internal void Sample(WyBusValueType valueType, TimeSpan timeout)
        {
            var answer = iface.Request("ANGLE " + address + " X", (int)timeout.TotalMilliseconds);
            var value = new WyBusValue(double.Parse(answer, CultureInfo.InvariantCulture));
            lock (samples) samples.Add(value);
        }

        /// <summary>
        /// The angles (radians) sampled since the last call.
        /// </summary>
        public List<WyBusValue> GetSampledAngles()
        {
            lock (samples)
            {
                var r = new List<WyBusValue>(samples);
                samples.Clear();
                return r;
            }
        }
    }
}
