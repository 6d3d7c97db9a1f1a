/*
 * Holds a float array together with a distance and a result unit, and converts it to and from a
 * binary stream. Pack writes the type/version header, then the distance as a float and the unit as
 * one byte, then an int count followed by each value. Unpack reads the same fields in the same
 * order and then recomputes min/max. Until an array is created, the accessors report zero instead
 * of failing.
 */
using Tools.Lighting.Quantities;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using Tools.General;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;

namespace TORDAVAN.UserClient.Data.Blocks
{
    [BlockType(BlockType.FloatArray, "opto/floatarray")]
    [BlockTypeVersion(1, 0)]
    public class FloatData : BlockData
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null after Init and after unpacking a non-positive count, so every member below
        /// checks it before use.
        /// </summary>
        private FloatArray _array;

        public float Distance
        {
            get;

            protected set;
        }
        public ResultUnit Unit
        {
            get;

            protected set;
        }
        /// <summary>
        /// With no array, these statistics report 0 rather than throwing.
        /// </summary>
        public float MinValue { get { if (_array != null) { return _array.MinValue; } return 0.0f; } }
        public float MaxValue { get { if (_array != null) { return _array.MaxValue; } return 0.0f; } }
        public int IndexOfMinValue { get { if (_array != null) { return _array.IndexOfMinValue; } return 0; } }
        public int IndexOfMaxValue { get { if (_array != null) { return _array.IndexOfMaxValue; } return 0; } }
        public int Length { get { if (_array != null) { return _array.ElementCount; } return 0; } }
        public int Width { get { if (_array != null) { return _array.ChannelCount; } return 0; } }

        public FloatData()
        {
            Init();
        }
        public FloatData(float distance, ResultUnit unit, int esize) : this()
        {
            _array = new FloatArray(esize, 1, 0);
            Distance = distance; Unit = unit;
        }
        public FloatData(float distance, ResultUnit unit, FloatArray array) : this()
        {
            // Wraps the argument in a new FloatArray sized to its ElementCount, so _array is a
            // different instance from the one passed in.
            _array = new FloatArray(array.ElementCount, array, 1.0f);
            Distance = distance; Unit = unit;
        }
        public void Init()
        {
            Distance = 0.0f; Unit = ResultUnit.Relative;
            _array = null;
            // The array was just cleared, so this returns false and has no effect.
            UpdateMinMax();
           
        }

        /// <summary>
        /// Returns without a change, and without an error, if the result is not a ResultData or its
        /// Data is not a List&lt;float&gt;.
        /// </summary>
        public void Set(Tools.General.Result result)
        {
            ResultData r = result as ResultData;
            if (r == null)
                return;
            List<float> intArray = r.Data as List<float>;
            if (intArray == null)
                return;
            Set(intArray);
        }
        /// <summary>
        /// Only allocates when no array exists; otherwise the existing length is kept. With a
        /// 5-element array, a 3-item list fills indices 0–2 and zeroes 3–4, while a 7-item list
        /// fills all 5 and drops the last 2 items. Min/max is not refreshed here.
        /// </summary>
        public virtual void Set(List<float> ex)
        {
            if (ex != null)
            {
                
                
                // copy the raw data to the FloatArray
                int elements = ex.Count;
                if (_array == null)
                    _array = new FloatArray(elements, 1, 0);

                int limit = _array.ElementCount < ex.Count ? _array.ElementCount: ex.Count;
                int exIdx = 0;
                for (int i = 0; i < limit; i++)
                {
                    _array[i] = ex[exIdx];
                    exIdx++;
                }
                // Zeroes the remaining slots so they do not keep values from an earlier Set.
                if (limit< _array.ElementCount)
                {
                    for (int i = limit; i < _array.ElementCount; i++)
                        _array[i] = 0.0f;
                }
            }
        }
        /// <summary>
        /// Updates the minimum and maximum value of the array.
        /// \return true, if the minimum and maximum values could be calculated.
        /// </summary>
        public virtual bool UpdateMinMax()
        {
            if (_array != null)
                return _array.UpdateMinMax();
            return false;
        }
        public float this[int i]
        {
            get { if (_array != null) { return _array[i]; } return 0; }

            set { if (_array != null) { _array[i] = value; } }
        }

        public bool IsFilled()
        {
            return _array != null && _array.IsFilled();
        }

        public override void Multiply(double factor)
        {
            // Skips the work for an identity factor, and also when there is no array.
            if (factor == 1.0 || _array == null) {return;  }
            _array.Multiply(factor);
        }

        public override void SetUnit(ResultUnit newUnit)
        {
            Unit = newUnit;
        }

        public override void SetDistance(Tools.Lighting.Quantities.Length newDistance)
        {
            // The distance is kept as meters in single precision.
            Distance = (float)newDistance.Meters;
        }

        public override void Dump()
        {
            if (_array != null && _array.ElementCount > 0)
            {
                Log.InfoFormat(">>> Start Dump FloatArray count={0} >>>", _array.ElementCount);
                for (int i = 0; i < _array.ElementCount; i++)
                {
                    Log.InfoFormat("{0}:{1}", i, _array[i]);
                }
                Log.InfoFormat("<<< End Dump FloatArray");
            }
            else
            {
                Log.InfoFormat("!!! Dump FloatArray is empty ");
            }
        }
        public override void Pack(BinaryWriter writer)
        {
            // The order of these writes must match the reads in Unpack, or every later field is
            // misread.
            WriteTypeVersion(writer);
            WriteFloatDataMetadata(writer);
            WriteFloatDataValues(writer);
        }

        public static FloatData Unpack(BinaryReader reader)
        {
            FloatData array = new FloatData();
            array.ReadTypeVersion(reader);
            array.SetFloatDataMetadata(reader);
            array.SetFloatDataValues(reader);
            // Called after the values are loaded so that MinValue/MaxValue reflect the data just
            // read.
            array.UpdateMinMax();
            return array;
        }

        private void WriteFloatDataMetadata(BinaryWriter writer)
        {
            writer.Write(Distance);
            // The unit is narrowed to one byte; ReadResultUnit reads it back on unpack.
            writer.Write((byte)Unit);
        }

        private void SetFloatDataMetadata(BinaryReader reader)
        {
            try
            {
                Distance = reader.ReadSingle();

                Unit = ReadResultUnit(reader);
            }
            catch (EndOfStreamException e)
            {
                // A truncated stream is reported as NotEnoughDataException, so callers can tell
                // missing bytes apart from other IO failures.
                throw new NotEnoughDataException(e);
            }
            catch (IOException e)
            {
                throw new UnpackException("Unexpected IO exception", e);
            }
        }

        private void WriteFloatDataValues(BinaryWriter writer)
        {
            // Write array

            writer.Write(Length);

            // Length is 0 when no array exists, so only a zero count is written.
            for (int i = 0; i < Length; i++)
                writer.Write(_array[i]);
        }

        private void SetFloatDataValues(BinaryReader reader)
        {
            try
            {
                // Read array
                int count = reader.ReadInt32();

                // A count of zero or less only produces a warning, and _array stays as it was
                // (null after the default constructor).
                if (count <= 0)
                    Console.WriteLine("WARNING: FloatData elementCount <= 0");

                if (0 < count)
                {
                    Stream stream = reader.BaseStream;
                    // On a seekable stream, a count that the remaining bytes cannot hold is
                    // rejected before allocation. For example, 10 bytes left gives 10/4 = 2
                    // floats, so a count of 3 throws. Non-seekable streams rely on ReadSingle
                    // hitting the end instead.
                    if (stream.CanSeek && count > (stream.Length - stream.Position) / sizeof(float))
                        throw new EndOfStreamException();

                    _array = new FloatArray(count, 1, 0);
                    for (int i = 0; i < count; i++)
                        _array[i] = reader.ReadSingle();
                }
            }
            catch (EndOfStreamException e)
            {
                throw new NotEnoughDataException(e);
            }
            catch (IOException e)
            {
                throw new UnpackException("Unexpected IO exception", e);
            }
        }
    }
}
