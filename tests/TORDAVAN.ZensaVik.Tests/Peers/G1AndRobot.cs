// Test peers standing in for the G1 goniometer control unit and the robot goniometer.
// G1: one axis active at a time (0x24..0x26 select X, 0x20..0x22 Y, static or with a scan step);
// every read answers the active axis as status, comma and angle 0..360 ("1,350.000"); speed bytes
// 0x30 (fast), 0x38 (normal), 0x3C (slow), +2 positive, +1 Y; 0x02/0x03 start the motor, 0x00
// stops it.
// Robot: "moveCGamma c g speed acceleration" on its command line; its position line is
// "c,g,0xSSSS,0xTTTTTTTT" (status and time stamp in hex); it drives straight to the target.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace TORDAVAN.ZensaVik.Tests.Peers
{
    public class G1Goniometer
    {
        private readonly double[] m_Pos = new double[2];
        private int m_Active, m_Direction, m_Axis;
        private double m_Rate;
        private bool m_Running;
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private double m_Last;
        private readonly object m_Lock = new object();
        public G2Goniometer.Device Device { get; }
        public double H { get { lock (m_Lock) { Update(); return m_Pos[0]; } } }
        public double V { get { lock (m_Lock) { Update(); return m_Pos[1]; } } }

        public G1Goniometer()
        {
            Device = new G2Goniometer.Device(Command, Reply);
        }

        private void Update()
        {
            double now = m_Clock.Elapsed.TotalSeconds;
            if (m_Running)
                m_Pos[m_Axis] += m_Direction * m_Rate * (now - m_Last);
            m_Last = now;
        }

        private void Command(byte[] message)
        {
            lock (m_Lock)
            {
                Update();
                foreach (byte b in message)
                {
                    if (b >= 0x20 && b <= 0x26) m_Active = (b & 0x04) != 0 ? 0 : 1;
                    else if (b >= 0x30 && b <= 0x3F)
                    {
                        m_Axis = b & 1;
                        m_Direction = (b & 2) != 0 ? 1 : -1;
                        int speed = b & 0x0C;
                        m_Rate = speed == 0x00 ? 20 : speed == 0x08 ? 5 : 1;
                    }
                    else if (b == 0x02 || b == 0x03) m_Running = true;
                    else if (b == 0x00) m_Running = false;
                }
            }
        }

        private byte[] Reply()
        {
            double a;
            lock (m_Lock) { Update(); a = m_Pos[m_Active]; }
            if (a < 0) a += 360;
            return Encoding.ASCII.GetBytes("1," + a.ToString("000.000", CultureInfo.InvariantCulture));
        }
    }

    public class RobotGoniometer
    {
        private double m_C, m_G, m_ToC, m_ToG, m_Speed = 1;
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private double m_Last;
        private readonly object m_Lock = new object();
        public TextDevice Commands { get; }
        public G2Goniometer.Device Position { get; }
        public double C { get { lock (m_Lock) { Update(); return m_C; } } }
        public double G { get { lock (m_Lock) { Update(); return m_G; } } }

        public RobotGoniometer()
        {
            Commands = new TextDevice(c =>
            {
                string[] w = c.Split(' ');
                if (w[0] == "moveCGamma")
                    lock (m_Lock)
                    {
                        Update();
                        m_ToC = double.Parse(w[1], CultureInfo.InvariantCulture);
                        m_ToG = double.Parse(w[2], CultureInfo.InvariantCulture);
                        m_Speed = double.Parse(w[3], CultureInfo.InvariantCulture);
                    }
                return null;
            });
            Position = new G2Goniometer.Device(b => { }, () =>
            {
                double c, g;
                lock (m_Lock) { Update(); c = m_C; g = m_G; }
                return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0:+000.000;-000.000},{1:+000.000;-000.000},0x0001,0x{2:X8}\n",
                    c, g, m_Clock.ElapsedMilliseconds));
            });
        }

        private void Update()
        {
            double now = m_Clock.Elapsed.TotalSeconds, step = m_Speed * (now - m_Last);
            m_Last = now;
            double dc = m_ToC - m_C, dg = m_ToG - m_G, d = Math.Sqrt(dc * dc + dg * dg);
            if (d <= step) { m_C = m_ToC; m_G = m_ToG; }
            else { m_C += dc / d * step; m_G += dg / d * step; }
        }
    }
}
