// Test peer standing in for the ELVIFEN G2 goniometer on the GPIB bus: the G2 control unit
// (one-byte commands: per axis Stop/Start/Run and the speed registers, relays 0x40, lamp
// multiplexers 0x50/0x60; answers its status byte) and the G2 photometer, whose every message
// carries the reading of the light distribution at the axes' current angles
// ("m.mmmmE±e,0,H,V,0000"). The axes move in real time at the speed level the driver set.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using GPIBBus;

namespace TORDAVAN.ZensaVik.Tests.Peers
{
    public class G2Goniometer
    {
        /// <summary>Degrees per second of speed levels 0..7.</summary>
        private static readonly double[] Rates = { 0, 1, 2, 4, 8, 16, 32, 64 };

        private class Axis
        {
            public double Position;
            public int Direction = 1;
            public int Speed;
            public bool Running;
        }

        private readonly Axis[] m_Axes = { new Axis(), new Axis() };
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private double m_Last;
        private readonly object m_Lock = new object();

        /// <summary>Illuminance in lx at H/V degrees.</summary>
        public Func<double, double, double> Light = (h, v) => 100;
        /// <summary>Status byte of the control unit (0x01 ok).</summary>
        public byte Status = 0x01;
        public byte Relays;
        public byte Mux1 = 0x50, Mux2 = 0x60;
        /// <summary>Every byte the photometer got (range, calibration, trigger step).</summary>
        public readonly List<byte> PhotometerCommands = new List<byte>();
        /// <summary>Exponent of photometer range 0; range r reads with exponent MaxExponent - r.</summary>
        public int MaxExponent = 5;
        private int m_Range;

        public IGPIBDevice ControlUnit { get; }
        public IGPIBDevice Photometer { get; }

        public G2Goniometer()
        {
            ControlUnit = new Device(Control, () => new[] { Status });
            Photometer = new Device(b => { lock (m_Lock) { PhotometerCommands.Add(b[0]); if (b[0] < 8) m_Range = b[0]; } }, Reading);
        }

        public double H { get { lock (m_Lock) { Update(); return m_Axes[0].Position; } } }
        public double V { get { lock (m_Lock) { Update(); return m_Axes[1].Position; } } }
        public bool Moving { get { lock (m_Lock) { return (m_Axes[0].Running && m_Axes[0].Speed > 0) || (m_Axes[1].Running && m_Axes[1].Speed > 0); } } }

        private void Update()
        {
            double now = m_Clock.Elapsed.TotalSeconds, dt = now - m_Last;
            m_Last = now;
            foreach (Axis a in m_Axes)
                if (a.Running)
                    a.Position += a.Direction * Rates[a.Speed] * dt;
        }

        private void Control(byte[] message)
        {
            lock (m_Lock)
            {
                Update();
                foreach (byte b in message)
                {
                    if (b >= 0x60) { Mux2 = b; continue; }
                    if (b >= 0x50) { Mux1 = b; continue; }
                    if (b >= 0x40) { Relays = (byte)(b & 0x0F); continue; }
                    Axis a = m_Axes[(b & 0x20) != 0 ? 1 : 0];
                    int reg = b & 0x1F;
                    if (reg >= 0x18) { a.Direction = 1; a.Speed = 0x1F - reg; }
                    else if (reg >= 0x10) { a.Direction = -1; a.Speed = 0x17 - reg; }
                    else if (reg == 0x00) a.Running = false;
                    else if (reg == 0x02) a.Running = true;
                }
            }
        }

        private byte[] Reading()
        {
            double h, v;
            int exponent;
            lock (m_Lock)
            {
                Update();
                h = m_Axes[0].Position;
                v = m_Axes[1].Position;
                exponent = MaxExponent - m_Range;
            }
            double mantissa = Light(h, v) / Math.Pow(10, exponent);
            return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "{0:0.0000}E{1},0,{2:+000.000;-000.000},{3:+000.000;-000.000},0000\n", mantissa, exponent, h, v));
        }

        /// <summary>A device that answers every read with a fresh message.</summary>
        public class Device : IGPIBDevice
        {
            private readonly Action<byte[]> m_Write;
            private readonly Func<byte[]> m_Read;

            public Device(Action<byte[]> write, Func<byte[]> read)
            {
                m_Write = write;
                m_Read = read;
            }

            public void Write(byte[] message) => m_Write(message);
            public byte[] Read() => m_Read();
            public void Clear() { }
            public void Local() { }
        }
    }
}
