/*
 * Holds one block of double values with a distance and a unit, and turns it into bytes and back.
 * Values arrive through Set, either from a Result whose data is a List<double> or from a raw
 * array, and are read back through the indexer or GetArray. Pack writes the type version, then the
 * distance as a float and the unit as one byte, then an int32 count and that many doubles; Unpack
 * reads the same fields in the same order. The min/max properties come from the underlying array:
 * Unpack calls UpdateMinMax after loading, but Set does not. A truncated stream raises
 * NotEnoughDataException, and other IO errors raise UnpackException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using Tools.General;
using Result = TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Data.Blocks
{
	[BlockType(BlockType.DoubleArray, "opto/doublearray")]
	[BlockTypeVersion(1, 0)]
	public class DoubleData : BlockData
	{
        /// <summary>
        /// Stays null until a sizing constructor, Set, or Unpack with a positive count creates it,
        /// so every accessor below checks for null first.
        /// </summary>
        private DoubleArray _array = null;

		// Metadata
        public float Distance { get; protected set; }      // distance to object in meters
        public ResultUnit Unit        { get; protected set; }

		// Values
		public double MinValue
        {
			// With no array this returns 0, which looks the same as an array whose real minimum is
			// zero.
			get {
				if (this._array != null) {
					return this._array.MinValue;
				}
			    return 0;
			}
        }
		public double MaxValue
        {
			get {
				if (this._array != null) {
					return this._array.MaxValue;
				}
			    return 0;
			}
        }
	    public int IndexOfMinValue {
            get {
                if (this._array != null) {
                    return this._array.IndexOfMinValue;
                }

                return 0;
            }
	    }
	    public int IndexOfMaxValue {
            get {
                if (this._array != null) {
                    return this._array.IndexOfMaxValue;
                }

                return 0;
            }
	    }

	    /// <summary>
	    /// Counts elements, not bytes; this is the count that WriteDoubleDataValues writes.
	    /// </summary>
	    public int Length
	    {
	        get
	        {
	            if (_array != null)
	            {
	                return _array.ElementCount;
	            }
	            return 0;
	        }
	    }

	    public int Width
	    {
	        get
	        {
	            if (_array != null)
	            {
	                return _array.ChannelCount;
	            }
	            return 0;
	        }
	    }
		
		// Constructors
		public DoubleData()
		{
			// Init supplies the defaults: distance 0, unit Intensity_cdm2, and no array.
			this.Init();
		}
		public DoubleData (float distance, ResultUnit unit, int esize)
			: this() 
		{
            this._array = new DoubleArray(esize, 1, 0);
		    Distance = distance;
		    Unit = unit;
        }
		public DoubleData (float distance, ResultUnit unit, DoubleArray array)
			: this() 
		{
            // ElementCount is read from array before anything else, so a null array throws here.
            this._array = new DoubleArray(array.ElementCount, array, 1.0);
		    Distance = distance;
		    Unit = unit;
		}

        // Functions
        public double[] GetArray()
        {
            // Unlike the other accessors there is no null check, so calling this before any array
            // exists throws.
            var returnArray = new double[this._array.ElementCount];
            for (var i = 0; i < this._array.ElementCount; i++)
            {
                returnArray[i] = this._array[i];
            }

            return returnArray;
        }
        
		public void Init() 
		{
		    Distance = 0.0f;
		    Unit = ResultUnit.Intensity_cdm2;
            this._array = null;
		    // The array was just cleared, so this returns false and changes nothing.
		    this.UpdateMinMax();
		}

	    public void Set(Result result)
	    {
	        var resultData = result as ResultData;
            if (resultData == null)
            {
                return;
            }

            // Only a List<double> payload is taken; any other Data type, or a Result that is not
            // ResultData, leaves the block unchanged.
            var list = resultData.Data as List<double>;
	        if (list != null)
	        {
	            this.Set(list.ToArray());
            }
        }

	    public virtual void Set(double[] values)
	    {
            // Null or empty input leaves the current array and values as they are.
            if (values == null || values.Length == 0)
            {
                return;
            }

	        // The array is sized from the input only when none exists; after that its length stays
	        // fixed.
	        if (this._array == null)
	        {
	            this._array = new DoubleArray(values.Length, 1, 0);
            }

	        // For example, with an existing array of 5, values of length 3 fill elements 0 to 2
	        // and zero elements 3 and 4; values of length 8 copy only the first 5 and drop the
	        // rest.
	        var min = this._array.ElementCount < values.Length ? this._array.ElementCount : values.Length;
            var j = 0;
	        for (var i = 0; i < min; i++)
	        {
	            this._array[i] = values[j];
	            j++;
	        }

	        // The input covered every element, so there is no tail to zero.
	        if (min >= this._array.ElementCount)
	        {
	            return;
	        }

	        for (var i = min; i < this._array.ElementCount; i++)
	        {
	            this._array[i] = 0;
	        }
	    }

	    public virtual bool UpdateMinMax()
	    {
	        if (this._array == null)
	        {
	            return false;
            }

	        return this._array.UpdateMinMax();
	    }

	    public double this[int i]
	    {
            get
            {
                if (this._array == null)
                {
                    return 0;
                }

                return this._array[i];
            }
            set
            {
                // Writes outside the range are ignored silently, while reads pass the index
                // straight to the array.
                if (this._array == null || i < 0 || this._array.ElementCount <= i)
                {
                    return;
                }

                this._array[i] = value;
            }
        }
		
        public bool IsFilled()
        {
            return this._array != null && this._array.IsFilled();
        }

        public override void Multiply(double factor)
		{
		    // A factor within 1e-10 of 1 skips the pass over the array.
		    if (Math.Abs(factor - 1) < 1e-10)
		    {
		        return;
		    }

			if (this._array == null)
			{
				return;
			}

			this._array.Multiply(factor);
		}

	    public override void SetUnit(ResultUnit newUnit)
	    {
	        this.Unit = newUnit;
	    }

	    public override void SetDistance(Tools.Lighting.Quantities.Length newDistance)
        {
            // Meters are narrowed to float to match the stored field.
            this.Distance = (float)newDistance.Meters;
        }
        
		public override void Dump()
		{
			if (this._array != null && 0 < this._array.ElementCount)
			{
				Log.InfoFormat(">>> Start Dump DoubleArray count={0} >>>", this._array.ElementCount);
				for (var i = 0; i < this._array.ElementCount; i++)
				{
					Log.InfoFormat("{0}:{1}", i, this._array[i]);
				}
				Log.InfoFormat("<<< End Dump DoubleArray");
			}
			else 
			{
				Log.InfoFormat("!!! Dump DoubleArray is empty ");
			}
		}

        public override void Pack(BinaryWriter writer)
		{
			// Unpack reads these three parts in this order, so the two methods must change
			// together.
			this.WriteTypeVersion(writer);
			this.WriteDoubleDataMetadata(writer);
			this.WriteDoubleDataValues(writer);
		}
		
		public static DoubleData Unpack(BinaryReader reader)
		{
			var data = new DoubleData();

			data.ReadTypeVersion(reader);
			data.SetDoubleDataMetadata(reader);
			data.SetDoubleDataValues(reader);
			// Refreshes min and max from the loaded values, so the properties reflect the data
			// that was read in.
			data.UpdateMinMax();
			
			return data;
		}
		
		// Metadata
		private void WriteDoubleDataMetadata(BinaryWriter writer)
		{
			writer.Write(this.Distance);
			writer.Write((byte)this.Unit);
		}
		
		private void SetDoubleDataMetadata(BinaryReader reader)
		{
			try
			{
				this.Distance = reader.ReadSingle();
				this.Unit = ReadResultUnit(reader);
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
	
		// Values
		private void WriteDoubleDataValues(BinaryWriter writer)
		{
		    // Length is 0 when there is no array, so an empty block writes only a zero count and
		    // no values.
		    writer.Write(this.Length);

			// Values
            for (var i = 0; i < this.Length; i++)
            {
                writer.Write(this._array[i]);
            }
		}

        private void SetDoubleDataValues(BinaryReader reader)
        {
            try
            {
                var size = reader.ReadInt32();
                // A zero or negative count only prints a warning and leaves the array null; it
                // does not throw.
                if (size <= 0)
                {
                    Console.WriteLine("WARNING: DoubleData elementCount <= 0");
                }

                if (0 < size)
                {
                    var stream = reader.BaseStream;
                    // On seekable streams this checks before allocating. For example, a count of
                    // 10 needs 80 bytes, and with 79 left, 79/8 = 9 < 10, so it throws.
                    if (stream != null && stream.CanSeek)
                    {
                        var remaining = stream.Length - stream.Position;
                        if (remaining < 0 || remaining / sizeof(double) < size)
                        {
                            throw new NotEnoughDataException(new EndOfStreamException());
                        }
                    }

                    this._array = new DoubleArray(size, 1, 0);
                    for (var i = 0; i < size; i++)
                    {
                        this._array[i] = reader.ReadDouble();
                    }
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

		/// <summary>
		/// The logger is named after the declaring type and is shared by all instances.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}

    /// <summary>
    /// Signals that the stream ended before the block was fully read; catching UnpackException also
    /// catches it.
    /// </summary>
    public class NotEnoughDataException : UnpackException
    {
        public NotEnoughDataException(string message = "", Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Passes a null message, so the inner exception carries the details.
        /// </summary>
        public NotEnoughDataException(Exception innerException)
            : base(null, innerException)
        {
        }
    }

    /// <summary>
    /// Base type for the errors raised while unpacking blocks.
    /// </summary>
    public class UnpackException : Exception
    {
        public UnpackException(string message = "", Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives from UnpackException, so code that catches UnpackException also catches it.
    /// </summary>
    public class InvalidDataException : UnpackException
    {
        public InvalidDataException(string message = "", Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
