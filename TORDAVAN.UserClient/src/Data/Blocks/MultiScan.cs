using System;
using System.IO;
using TORDAVAN.General;
using Tools.Math.Ranges;

namespace TORDAVAN.UserClient.Data.Blocks
{
    [BlockType(BlockType.MultiScan, "opto/multiscan")]
    [BlockTypeVersion(1, 0)]
    public class MultiScan : GridData
    {
        #region fields

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region constructors

        public MultiScan()
            : base()
        {
            IsSphere = false;
        }

        public MultiScan(float fromH, float toH, float stepH, float fromV, float toV, float stepV, float distance,
                         TORDAVAN.General.Result.ResultUnit unit)
            : this()
        {
            Initialize(fromH, toH, stepH, fromV, toV, stepV, false, distance, unit);
        }

        #endregion

        #region properties

        /// <summary>
        /// True if this is a real MultiScan, not a Radiator
        /// </summary>
        public override bool IsMultiScan
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Write all scandata to one scanline
        /// </summary>
        /// <param name="scan">the scandata to write to that scanline</param>
        /// <param name="index">the index of the scanline in the multiscan</param>
        public override void SetLine(ScanData scan, int index)
        {
            if (0 <= index && index < YCount)
            {
                for (int x = 0; x < XCount; x++)
                    ScanLines[index][x] = scan[x];
            }
        }

        #region storage

        /// <summary>
        /// Unpack self from a binary reader.
        /// </summary>
        /// <exception cref="NotEnoughDataException">
        /// The stream is empty or was unexpectetly closed.
        /// </exception>
        /// <exception cref="OverflowException">
        /// An unpacked value could not be represented in the type with which it is associated.
        /// </exception>
        /// <exception cref="UnpackException">
        /// An unexpected error occured while unpacking.
        /// </exception>
        public static MultiScan Unpack(BinaryReader reader, Scope targetScope)
        {
            // The order of the three reads follows the packed layout: type version, grid metadata,
            // then the values, which are converted into targetScope as they are read.
            MultiScan result = new MultiScan();
            result.ReadTypeVersion(reader);
            result.SetGridMetadata(reader);
            result.SetGridValues(reader, targetScope);
            return result;
        }

        #endregion

        #region other methods

        /// <summary>
        /// Estimates half the positional shift between the first two scan lines by searching the
        /// shift that minimises the squared difference; needs at least two lines.
        /// </summary>
        public float Offset()
        {
            float offset = 0f;
            float part;
            // Only the middle half of the X range is compared, so shifted samples stay inside the
            // data; for XMin -40 and XMax 40 this is -20 to 20.
            float _startValue = XMin + (float)Math.Abs((XMax - XMin) / 4);
            float _endValue = XMax - (float)Math.Abs((XMax - XMin) / 4);
            float step = 0.01f;
            double minValue = double.MaxValue;


            float startA = ScanLines[0].At;
            float startB = ScanLines[1].At;

            // Shifts are tried from minus to plus a quarter of the range in steps of 0.0025, so a
            // 80 wide range gives 16000 trials of about 4000 samples each.
            for (part = -(float)Math.Abs((XMax - XMin) / 4); part < (float)Math.Abs((XMax - XMin) / 4); part += 0.0025f)
            {

                float to = _startValue;
                double thisSum = 0;
                while (to <= _endValue)
                {
                    double help = (InterpolatedValueAt(to, startA, true) - (InterpolatedValueAt(to + part, startB, true)));
                    thisSum += help * help;
                    to += step;
                }

                // Strictly less keeps the first shift on ties, which is the most negative one.
                if (thisSum < minValue)
                {
                    minValue = thisSum;
                    offset = part;
                }
            }
            // The shift is halved and negated, then rounded to four decimals; a best shift of 0.5
            // returns -0.25.
            float ret = -(float)Math.Round(offset / 2, 4);
            return ret;
        } 

        #endregion
    }
}
