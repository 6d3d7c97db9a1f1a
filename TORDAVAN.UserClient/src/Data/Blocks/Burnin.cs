/*
 * Represents a burn-in measurement as a scan whose range values are indexed by sample. It adds
 * tolerance metadata: the tolerance percentage, median, count and index, and SampleIndex as the
 * last index measured so far. From these it derives a tolerance window of indices, the minimum and
 * maximum values inside that window, and a rectangle for drawing the tolerance band. It serializes
 * as header, scan metadata, burn-in metadata and scan values. The revision in the header decides
 * which metadata fields are present.
 */
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using Tools.General;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static TORDAVAN.UserClient.Data.Blocks.ScanData;
using Version = Tools.General.Version;

namespace TORDAVAN.UserClient.Data.Blocks
{
    /// <summary>
    /// Revision 1 adds ToleranceIndex, and revision 2 adds IndexStart and IndexInterim. Pack always
    /// writes the 1.2 layout.
    /// </summary>
    [BlockType(BlockType.Burnin, "opto/burnin")]
    [BlockTypeVersion(1, 0)]
    [BlockTypeVersion(1, 1)]
    [BlockTypeVersion(1, 2)]
    public class Burnin : ScanData
    {
        public float ToleranceMedian { get; set; }
        public float TolerancePerc { get; set; }
        public int ToleranceCount { get; set; }
        public int ToleranceIndex { get; set; }
        public int IndexStart { get; set; }
        public int IndexInterim { get; set; }
        public int SampleIndex { get; set; }

        /// <summary>
        /// The first index of the measurement that was included for calculation of tolerance median value.
        /// </summary>
        public int ToleranceStartIndex
        {
            get
            {
                // -1 is the sentinel for "no window".
                if (SampleIndex <= 0 || ToleranceIndex <= 0)
                {
                    // Out of range
                    return -1;
                }

                // With SampleIndex 9 and ToleranceIndex 5, the start is 9 + 1 - 5 = 5, so the
                // window ends at the latest sample. With SampleIndex 3 and ToleranceIndex 5, the
                // start is -1 and is clamped to 0. Other negative starts are returned unchanged.
                var startIndex = SampleIndex + 1 - ToleranceIndex;
                
                if (startIndex == -1 && ToleranceIndex > 0)
                {
                    // Burn-In Server sends SampleIndex -1 in first
                    return 0;
                }

                return startIndex;
            }
        }

        /// The last index of the measurement that was included for calculation of tolerance median value. Measurement for that index is already done.
        public int ToleranceEndIndex
        {
            get
            {
                if (ToleranceIndex <= 0 || ToleranceCount <= 0)
                {
                    // Out of range
                    return -1;
                }

                // With start 5 and ToleranceCount 10 the end is 14. That can lie beyond
                // SampleIndex, so callers clamp it. When the start is -1, the end is still
                // computed from it.
                return ToleranceStartIndex + ToleranceCount - 1;
            }
        }

        public Burnin() : base(1, 0)
        {
            Init();
        }
        
        public Burnin(float from, float to, float at, float step, bool isVertical, float distance, ResultUnit unit) : this()
        {
            // Ensures From is less than or equal to To, whatever order the arguments came in.
            if (from < to)
            {
                From = from;
                To = to;
            }
            else
            {
                From = to;
                To = from;
            }
            // The step is made positive and never below 0.01.
            Step = Math.Max(Math.Abs(step), 0.01f);
            // Counts points including both ends. For From 0, To 10 and Step 0.5: 20 + 1.0005 =
            // 21.0005, floored to 21. The extra 0.0005 keeps a quotient that lands just under a
            // whole number from losing a point.
            var size = (int)Math.Floor((Math.Abs(To - From) / Step) + 1.0005);
            Scan = new ScanLine(at, size);
            IsVertical = isVertical;
            Distance = distance;
            Unit = unit;
        }

        public float? IndexToSeconds(int i)
        {
            if (i < 0 || i >= Length)
            {
                // For float? this is null.
                return default;
            }
            return RangeValues.At(i);
        }

        public IEnumerable<float> GetValuesInRange(int index0, int index1)
        {
            // Both ends are included. The indexes are not range-checked here.
            for (var i = index0; i <= index1; i++)
            {
                yield return this[i];
            }
        }

        public float GetMinSampledValue()
        {
            // With SampleIndex 4 there are 5 measured values, indices 0 to 4, capped at Length. If
            // nothing has been measured yet, the method returns 0.
            var sampledCount = Math.Min(SampleIndex + 1, Length);
            if (sampledCount <= 0)
            {
                return 0;
            }

            var indicies = Enumerable.Range(0, sampledCount);
            var values = indicies.Select(x => this[x]);
            return values.Min();
        }

        public float? GetMaxValueInToleranceBox()
        {
            var i0 = ToleranceStartIndex;
            // Clamping to SampleIndex limits the window to values already measured.
            var i1 = Math.Min(ToleranceEndIndex, SampleIndex);
            if (i0 < 0 || i0 > i1)
            {
                return default;
            }
            var valueInToleranceBox = GetValuesInRange(i0, i1);
            return valueInToleranceBox.Max();
        }

        public float? GetMinValueInToleranceBox()
        {
            var i0 = ToleranceStartIndex;
            var i1 = Math.Min(ToleranceEndIndex, SampleIndex);
            if (i0 < 0 || i0 > i1)
            {
                return default;
            }
            var valueInToleranceBox = GetValuesInRange(i0, i1);
            return valueInToleranceBox.Min();
        }

        public (float x0, float y0, float x1, float y1)? GetToleranceBox()
        {
            if (SampleIndex < 0 || TolerancePerc <= 0)
            {
                return default;
            }

            var i0 = ToleranceStartIndex;
            var i1 = ToleranceEndIndex;
            // The window has not been reached by any sample yet.
            if (SampleIndex < i0)
            {
                return default;
            }

            var t0 = IndexToSeconds(i0);
            // Null when the window end lies beyond Length, and then no box is returned.
            var t1 = IndexToSeconds(i1);
            var v = GetMaxValueInToleranceBox();
            if (t0 == null || t1 == null || v == null)
            {
                return default;
            }

            // With a maximum of 200 and TolerancePerc 5, delta is 10. The tuple is then (t0, 190,
            // t1, 200): its second element is the lower bound max - delta and its last is the
            // maximum.
            var percentage = TolerancePerc / 100.0f;
            var delta = v.Value * percentage;
            var y0 = delta;
            var x0 = t0.Value;
            var x1 = t1.Value;
            var y1 = v.Value - y0;
            var y2 = v.Value;
            return (x0, y1, x1, y2);
        }

        public override void Pack(BinaryWriter writer)
        {
            // This order must match Unpack field for field.
            WriteTypeVersion(writer);
            WriteScanMetadata(writer);
            WriteBurningMetadata(writer);
            WriteScanValues(writer);
        }

        public static Burnin Unpack(BinaryReader reader, Scope targetScope)
        {
            var result = new Burnin();
            var version = result.ReadTypeVersion(reader);
            // The scan metadata gives the value count that SetScanValues expects.
            result.SetScanMetadata(reader, out var expectedLength);
            result.SetBurningMetadata(reader, version);
            result.SetScanValues(reader, expectedLength, targetScope);
            result.UpdateMinMax();
            return result;
        }

        protected void WriteBurningMetadata(BinaryWriter writer)
        {
            // Always writes all seven fields, which is the revision 2 layout matching the version
            // WriteTypeVersion stamps. TolerancePerc comes before ToleranceMedian, and the reader
            // relies on that order.
            writer.Write(TolerancePerc);
            writer.Write(ToleranceMedian);
            writer.Write(ToleranceCount);
            writer.Write(ToleranceIndex);
            writer.Write(IndexStart);
            writer.Write(IndexInterim);
            writer.Write(SampleIndex);
        }

        protected void SetBurningMetadata(BinaryReader reader, Version version)
        {
            try
            {
                TolerancePerc = reader.ReadSingle();
                ToleranceMedian = reader.ReadSingle();
                ToleranceCount = reader.ReadInt32();
                // Older revisions do not contain these fields, so they default to 0.
                if (version.Revision >= 1)
                {
                    ToleranceIndex = reader.ReadInt32();
                }
                else
                {
                    ToleranceIndex = 0;
                }

                if (version.Revision >= 2)
                {
                    IndexStart = reader.ReadInt32();
                    IndexInterim = reader.ReadInt32();
                }
                else
                {
                    IndexStart = 0;
                    IndexInterim = 0;
                }
                
                // SampleIndex is the last field in every revision.
                SampleIndex = reader.ReadInt32();
            }
            catch (EndOfStreamException ex)
            {
                throw new NotEnoughDataException(ex);
            }
            catch (IOException ex)
            {
                throw new UnpackException("Unexpected IO exception", ex);
            }
        }
    }
}
