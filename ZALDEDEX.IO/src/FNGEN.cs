/*
 * Simulates a time-varying sine signal and has no real byte channel. Open stores the start time
 * that F measures from, and Close clears it, so F falls back to Offset. Sends are logged and
 * dropped, and receives return no bytes.
 */
using System;

namespace ZALDEDEX.IO
{
    /// <summary>
    /// Simulation adapter (function generator): F() = Offset + Amplitude * sin(2π t / Period),
    /// t since Open ("FNGEN:?Offset=21.5&amp;Amplitude=0.5&amp;Period=10000"). Without a Period the
    /// value is Offset.
    /// </summary>
    [IsAdapterType]
    public class FNGEN : AdapterDirect<IFNGEN>, IFNGEN
    {
        /// <summary>
        /// Null means closed; IsOpen and F both test it.
        /// </summary>
        DateTime? start;

        public static string[] Available => new[] { "FNGEN" };

        public FNGEN(Uri uri) : base(uri) { }

        public float Offset { get; set; }
        public float Amplitude { get; set; } = 1f;
        /// <summary>
        /// Period in ms.
        /// </summary>
        public int Period { get; set; }

        public float F()
        {
            // Returns Offset before Open, and avoids dividing by a zero or negative Period.
            if (Period <= 0 || start == null)
                return Offset;
            double t = (DateTime.Now - start.Value).TotalMilliseconds;
            // Example: Offset 21.5, Amplitude 0.5, Period 10000, t = 2500 ms gives sin(π/2) = 1,
            // so F returns 22.0.
            return (float)(Offset + Amplitude * Math.Sin(2 * Math.PI * t / Period));
        }

        public override bool IsOpen => start != null;
        public override void Open() => start = DateTime.Now;
        public override void Close() => start = null;
        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }
        public override bool DataAvailable => IsOpen;

        public override void Send(byte[] buffer)
        {
            Log.Debug($"FNGEN drops {buffer.Length} bytes");
        }

        public override int Receive(byte[] buffer, int size) => 0;

        protected override int BytesToRead() => 0;
    }
}
