/*
 * Describes a rectangular block of device-under-test directions by two corner coordinates. Start
 * and Stop may come in either order, because the Min and Max properties sort each axis.
 */
namespace Tools.Lighting.Coordinates
{
    /// <summary>A rectangular range of directions of the device under test, from Start to Stop.</summary>
    public class DUTRange
    {
        public DUTRange(DUTCoordinate start, DUTCoordinate stop)
        {
            Start = start;
            Stop = stop;
        }

        public DUTCoordinate Start { get; private set; }

        public DUTCoordinate Stop { get; private set; }

        /// <summary>
        /// For example, Start H 0.5 and Stop H −0.2 give MinH −0.2 and MaxH 0.5.
        /// </summary>
        public double MinH
        {
            get { return System.Math.Min(Start.H, Stop.H); }
        }

        public double MaxH
        {
            get { return System.Math.Max(Start.H, Stop.H); }
        }

        public double MinV
        {
            get { return System.Math.Min(Start.V, Stop.V); }
        }

        public double MaxV
        {
            get { return System.Math.Max(Start.V, Stop.V); }
        }

        /// <summary>
        /// Each corner prints in degrees with the invariant culture, through
        /// AAlphaCoordinate.ToString.
        /// </summary>
        public override string ToString()
        {
            return Start + " .. " + Stop;
        }
    }
}
