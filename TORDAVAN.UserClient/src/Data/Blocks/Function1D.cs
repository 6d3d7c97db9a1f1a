/*
 * Represents a sampled 1-D function. X is an evenly spaced range (from, to, step), and Y is an
 * array of values with units, log-scale flags, axis labels, label positions and optional XMin/XMax
 * bounds. Pack writes a fixed field order that Unpack reads back. Unpack wraps IO and format
 * failures in UnpackException subclasses, and checks every count read from the stream against the
 * bytes remaining before it allocates an array. Multiply and SetUnit act on Y only.
 */
using System.IO;
using static TORDAVAN.General.Result;
using Tools.General;
using Tools.Lighting.Quantities;
using Tools.Math.Ranges;

namespace TORDAVAN.UserClient.Data.Blocks
{
    [BlockType(UserClient.Data.Blocks.BlockType.Function1D, "ELVIFEN/function1d")]
    [BlockTypeVersion(1, 0)]
    public class Function1D: BlockData
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        public FloatRange X { get; set; }
        public float[] Y { get; set; }
        public ResultUnit XUnit { get; set; }
        public ResultUnit YUnit { get; set; }
        public bool XScaleLogarithmic { get; set; }
        public bool YScaleLogarithmic { get; set; }
        public string XLabel { get; set; }
        public string YLabel { get; set; }
        public float[] XlabelPositions { get; set; }
        public float[] YlabelPositions { get; set; }
        public float XMin { get; set; }
        public float XMax { get; set; }

        /// <summary>
        /// The default constructor leaves Y, XLabel and YLabel null. Pack needs all three set,
        /// because it writes Y.Length and the strings directly.
        /// </summary>
        public Function1D() : this(default, null,  default,  default, false, false)
        {
        }

        public Function1D(FloatRange x, float[] y, ResultUnit xUnit, ResultUnit yUnit) : this(x, y, xUnit, yUnit, false, false)
        {
        }

        public Function1D(FloatRange x, float[] y, ResultUnit xUnit, ResultUnit yUnit, bool xScaleLogarithmic, bool yScaleLogarithmic) 
        {
            X = x;
            Y = y;
            XUnit = xUnit;
            YUnit = yUnit;
            XScaleLogarithmic = xScaleLogarithmic;
            YScaleLogarithmic = yScaleLogarithmic;
            // Empty arrays let Pack write a count of 0 without null checks.
            XlabelPositions = new float[0];
            YlabelPositions = new float[0];
            // NaN marks XMin and XMax as unset.
            XMin = float.NaN;
            XMax = float.NaN;
        }



        public override void Multiply(double factor)
        {
            // A factor of 1 skips the loop and avoids any float rounding.
            if (factor == 1.0)
            {
                return;
            }
            for (var i = 0; i < Y.Length; i++)
            {
                // The product is computed in double and rounded back to float.
                Y[i] = (float)(Y[i] * factor);
            }
        }

        public override void SetUnit(ResultUnit newUnit)
        {
            YUnit = newUnit;
        }

        /// <summary>
        /// The function carries no distance, so this has no effect.
        /// </summary>
        public override void SetDistance(Length newDistance)
        {
        }

        public override void Dump()
        {
            if (Y == null || Y.Length == 0)
            {
                Log.InfoFormat("!!! Dump Function1D is empty ");
                return;
            }
            Log.InfoFormat(">>> Start Dump Function1D Length={0} >>>", Y.Length);
            for (var i = 0; i < Y.Length; i++)
            {
                Log.InfoFormat("{0}:{1}", i, Y[i]);
            }
            Log.InfoFormat("<<< End Dump Function1D");
        }


        public override void Pack(BinaryWriter writer)
        {
            WriteTypeVersion(writer);
            writer.Write((byte)XUnit);
            writer.Write((byte)YUnit);
            writer.Write(XScaleLogarithmic);
            writer.Write(YScaleLogarithmic);
            // BinaryWriter writes strings with a length prefix, which ReadString reads back.
            writer.Write(XLabel);
            writer.Write(YLabel);
            writer.Write(XlabelPositions.Length);
            for (var i = 0; i < XlabelPositions.Length; ++i)
            {
                writer.Write(XlabelPositions[i]);
            }
            writer.Write(YlabelPositions.Length);
            for (var i = 0; i < YlabelPositions.Length; ++i)
            {
                writer.Write(YlabelPositions[i]);
            }
            // X is stored only as From, To and Step, not as individual points.
            writer.Write(X.From);
            writer.Write(X.To);
            writer.Write(X.Step);
            writer.Write(Y.Length);
            for (var i = 0; i < Y.Length; ++i)
            {
                writer.Write(Y[i]);
            }
            // XMin and XMax come after Y, so Unpack reads them last.
            writer.Write(XMin);
            writer.Write(XMax);
        }

        public static Function1D Unpack(BinaryReader reader)
        {
            var result = new Function1D();
            try
            {
                var version = result.ReadTypeVersion(reader);
                result.XUnit = ReadResultUnit(reader);
                result.YUnit = ReadResultUnit(reader);
                result.XScaleLogarithmic = reader.ReadBoolean();
                result.YScaleLogarithmic = reader.ReadBoolean();
                result.XLabel = reader.ReadString();
                result.YLabel = reader.ReadString();
                result.XlabelPositions = new float[ReadSingleCount(reader)];
                for (var i = 0; i < result.XlabelPositions.Length; i++)
                {
                    result.XlabelPositions[i] = reader.ReadSingle();
                }
                result.YlabelPositions = new float[ReadSingleCount(reader)];
                for (var i = 0; i < result.YlabelPositions.Length; i++)
                {
                    result.YlabelPositions[i] = reader.ReadSingle();
                }
                // C# evaluates the arguments left to right, so the reads come back as From, To,
                // Step.
                result.X = new FloatRange(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                var count = reader.ReadInt32();
                // Y must have at least one value, while label-position counts may be 0.
                if (count <= 0)
                {
                    throw new System.IO.InvalidDataException("Positive number expected");
                }
                EnsureSinglesAvailable(reader, count);
                result.Y = new float[count];
                for (var i = 0; i < count; i++)
                {
                    result.Y[i] = reader.ReadSingle();
                }
                result.XMin = reader.ReadSingle();
                result.XMax = reader.ReadSingle();
            }
            catch (EndOfStreamException ex)
            {
                throw new NotEnoughDataException(ex);
            }
            catch (IOException ex)
            {
                throw new UnpackException("Unexpected IO exception", ex);
            }
            catch (System.IO.InvalidDataException ex)
            {
                throw new UnpackException("Invalid data", ex);
            }
            return result;
        }

        private static int ReadSingleCount(BinaryReader reader)
        {
            // A negative count is rejected. A count of 0 gives an empty array.
            var count = reader.ReadInt32();
            if (count < 0)
            {
                throw new System.IO.InvalidDataException("Non-negative number expected");
            }
            EnsureSinglesAvailable(reader, count);
            return count;
        }

        private static void EnsureSinglesAvailable(BinaryReader reader, int count)
        {
            var stream = reader.BaseStream;
            // The long cast keeps count × 4 from overflowing: a count of 1000 needs 4000 bytes
            // remaining. Streams that cannot seek skip this check; the MemoryStream used by
            // BlockData.Unpack can seek.
            if (stream.CanSeek && (long)count * sizeof(float) > stream.Length - stream.Position)
            {
                throw new NotEnoughDataException("Not enough data for the announced number of values.");
            }
        }
        
    }
}
