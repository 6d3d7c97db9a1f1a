/*
 * A FloatArray tagged with the position At; every constructor hands its sizes or source data to
 * FloatArray and only records At itself.
 */
using VELNENEX.Core;
using Tools.Math;

namespace TORDAVAN.UserClient.Data
{
    public class ScanLine : FloatArray
    {
        public float At { get; private set; }

        public ScanLine(float at, int esize)
            : base(esize, 1, 0)
        {
            this.At = at;
        }

        public ScanLine(float at, int esize, int msize, int maincolindex)
            : base(esize, msize, maincolindex)
        {
            this.At = at;
        }

        public ScanLine(float at, int esize, FloatArray fs, float factor)
            : base(esize, fs, factor)
        {
            this.At = at;
        }

        /// <summary>
        /// Builds from another line's data and factor, and keeps that line's At.
        /// </summary>
        public ScanLine(ScanLine sl, float factor)
            : base(sl.ElementCount, (FloatArray)sl, factor)
        {
            this.At = sl.At;
        }

        internal float GetValue(int step)
        {
            return this[step];
        }
    }
}
