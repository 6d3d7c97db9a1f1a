/*
 * Defines a family of result objects that carry a status from the base result. Each subclass adds
 * the fields for one kind of reading: positions, table coordinates, a distance with a unit and a
 * value, flicker samples, colour, or electric readings. Code reaches the type-specific fields by
 * testing the concrete type, as TryGetXY does. The unit enum gives several alias names to each
 * numeric unit, and the extension class turns a unit into a display symbol or a quantity name.
 */
using System;
using System.Linq;

namespace TORDAVAN.General
{
    public class Result: Tools.General.Result
    {
        /// <summary>
        /// The new modifier marks this enum as hiding any ResultUnit in the base class, so
        /// Result.ResultUnit here refers to this byte-backed enum. Aliases share numeric values, so
        /// lx, RU_LX and Lux compare equal and behave the same everywhere. Value 11 is not
        /// assigned.
        /// </summary>
        public new enum ResultUnit : byte
        {
            Unknown = 0, Lux = 1, Candela = 2, MilliWatt = 3, McdProLx = 4, CdProQm = 5, Lumen = 6, None = 7, Seconds = 8, Hertz = 9, MilliSeconds=10, Millicandela = 12,
            // Units that only later callers name.
            Percent = 13, ohm = 14, mm = 15, Relative = 16, Quantity = 17, NoneNormalized = 18, RawValue = 19, Angle = 20,
            // Other names the callers use for the same units (same value, same meaning).
            Undefined = Unknown, RU_Unknown = Unknown,
            lx = Lux, Lx = Lux, LX = Lux, RU_LX = Lux, RU_lx = Lux, Illuminance = Lux,
            cd = Candela, Cd = Candela, CD = Candela, LuminousIntensity = Candela, EdCD = Candela,
            MW = MilliWatt,
            MCD_LX = McdProLx, EdCDKlx = McdProLx,
            CD_QM = CdProQm, cdm2 = CdProQm, CandelaPerSquareMeter = CdProQm, RU_CD_M2 = CdProQm, Intensity_cdm2 = CdProQm, LUMINANCE = CdProQm, Lum = CdProQm,
            LM = Lumen,
            NONE = None, NoValue = None,
            Time = Seconds, RU_s = Seconds,
            Frequency = Hertz,
            MCD = Millicandela,
            percent = Percent
        }

        /// <summary>
        /// Empty returns this one shared instance with status -1 on every call, so callers can
        /// compare against it by reference.
        /// </summary>
        private static Result _empty = new Result(-1);

        public static Result Empty { get { return _empty; } }

        /// <summary>
        /// ResultPoint and its subclasses, such as ResultColor and ResultPointReaim, match here, as
        /// does ResultPosition. ResultPointDouble does not derive from ResultPoint, so it returns
        /// false with (0, 0).
        /// </summary>
        public bool TryGetXY(out float x, out float y)
        {
            // ResultPoint and ResultPosition are unrelated types, so the order of these two checks
            // does not change the outcome.
            ResultPoint rp = this as ResultPoint;
            if (rp != null)
            {
                x = rp.X;
                y = rp.Y;
                return true;
            }
            ResultPosition p = this as ResultPosition;
            if(p != null)
            {
                x = p.X;
                y = p.Y;
                return true;
            }
            // Out parameters must be assigned on every path, so a non-match still sets both to 0
            // before returning false.
            x = 0;
            y = 0;
            return false;
        }

        public Result(int status) : base(status)
        {
        }
    }

    public static class ResultUnitExtensions
    {
        /// <summary>
        /// Aliases resolve to their underlying value, so MCD reaches the Millicandela case and EdCD
        /// reaches the Candela case. Units without a case here, such as Percent, mm or Angle, fall
        /// to the default and give "?".
        /// </summary>
        public static string ToUnitString(this Result.ResultUnit resultUnit)
        {
            switch(resultUnit)
            {
                case Result.ResultUnit.Lux: return "lx";
                case Result.ResultUnit.Candela: return "cd";
                case Result.ResultUnit.Millicandela: return "mcd";
                case Result.ResultUnit.MilliWatt: return "mW";
                case Result.ResultUnit.McdProLx: return "mcd/lx";
                case Result.ResultUnit.CdProQm: return "cd/m²";
                case Result.ResultUnit.Lumen: return "lm";
                // None gives an empty symbol, while Unknown and unlisted units give "?". A value
                // with no unit is therefore shown differently from one whose unit is unknown.
                case Result.ResultUnit.None: return "";
                case Result.ResultUnit.Seconds: return "s";
                case Result.ResultUnit.Hertz: return "Hz";
                case Result.ResultUnit.MilliSeconds: return "ms";
                case Result.ResultUnit.Unknown:
                default: return "?";
            }
        }

        /// <summary>
        /// Candela and Millicandela share one quantity name, as do Seconds and MilliSeconds.
        /// Unknown and unlisted units, such as Percent, return an empty string, the same as None.
        /// </summary>
        public static string ToPhysicalQuantityString(this Result.ResultUnit resultUnit)
        {
            switch (resultUnit)
            {
                case Result.ResultUnit.Lux: return "Illuminance";
                case Result.ResultUnit.Candela: 
                case Result.ResultUnit.Millicandela: 
                    return "Luminous intensity";
                case Result.ResultUnit.MilliWatt: return "Power";
                case Result.ResultUnit.McdProLx: return "Coefficient of luminous intensity";
                case Result.ResultUnit.CdProQm: return "Luminance";
                case Result.ResultUnit.Lumen: return "Lumnious flux";
                case Result.ResultUnit.None: return "";
                case Result.ResultUnit.Seconds:
                case Result.ResultUnit.MilliSeconds:
                    return "Time";
                case Result.ResultUnit.Hertz: return "Frequency";
                case Result.ResultUnit.Unknown:
                default: return "";
            }
        }
    }

    public class ResultPosition : Result
    {
        public float X;
        public float Y;

        public ResultPosition(int status, float x, float y) : base(status)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Computes the straight-line distance between two positions in the XY plane, in double
        /// precision. For example, (0,0) and (3,4) give sqrt(9 + 16) = 5. A null argument throws.
        /// </summary>
        public static double PositionDistance(ResultPosition position1, ResultPosition position2)
        {
            double sx = (position2.X - position1.X);
            double sy = (position2.Y - position1.Y);
            return Math.Sqrt(sx * sx + sy * sy);

        }
    }

    public class ResultTable : Result
    {
        public float X;
        public float Y;
        public float Z;
        public bool InitDone;

        public ResultTable(int status, float x, float y, float z, bool initdone) : base(status)
        {
            X = x;
            Y = y;
            Z = z;
            InitDone = initdone;
        }
    }

    public class ResultMeasurement : Result
    {
        public float Distance;
        public ResultUnit Unit;

        public ResultMeasurement(int status, float distance, ResultUnit unit) : base(status)
        {
            Distance = distance;
            Unit = unit;
        }
    }

    public class ResultMultiFlicker : Result
    {
        public ResultFlicker[] Results;

        public ResultMultiFlicker(int status, ResultFlicker[] results) : base(status)
        {
            Results = results;
        }
    }

    public class ResultFlicker : Result
    {
        public readonly string DeviceName;
        public readonly float PercentFlicker;
        public readonly float FlickerIndex;
        public readonly int DeviceRange;
        /// <summary>
        /// readonly fixes only the array reference. Its elements can still change later, and
        /// Minimum and Maximum would then no longer match them.
        /// </summary>
        public readonly int[] Data;
        public readonly int Minimum;
        public readonly int Maximum;

        public ResultFlicker(string deviceName, int status, float percentFlicker, float flickerIndex, int deviceRange, int[] data) : base(status)
        {
            DeviceName = deviceName;
            PercentFlicker = percentFlicker;
            FlickerIndex = flickerIndex;
            DeviceRange = deviceRange;
            Data = data;
            // Minimum and Maximum are computed once, here. A null array gives 0 for both, and an
            // empty non-null array makes the LINQ Min call throw InvalidOperationException. For
            // example, data {3, 9, 5} gives 3 and 9.
            Minimum = data == null ? 0 : data.Min();
            Maximum = data == null ? 0 : data.Max();
        }
    }

    public class ResultValue : ResultMeasurement
    {
        public float E;
        public bool InvalidE;

        public ResultValue(int status, float distance, ResultUnit unit, float e, bool invalidE = false) : base(status, distance, unit)
        {
            E = e;
            InvalidE = invalidE;
        }
    }

    public class ResultLumenTemp : ResultMeasurement
    {
        public float Lumen;
        public float Temperature;

        public ResultLumenTemp(int status, float distance, ResultUnit unit, float lum, float temp) : base(status, distance, unit)
        {
            Lumen = lum;
            Temperature = temp;
        }
    }

    public class ResultPoint : ResultValue
    {
        public float X;
        public float Y;

        public ResultPoint(int status, float distance, ResultUnit unit, float x, float y, float e, bool invalidE = false) : base(status, distance, unit, e, invalidE)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Holds double coordinates alongside ResultPoint but does not derive from it, so TryGetXY does
    /// not match this type.
    /// </summary>
    public class ResultPointDouble : ResultValue
    {
        public double X;
        public double Y;

        public ResultPointDouble(int status, float distance, ResultUnit unit, double x, double y, float e, bool invalidE = false) : base(status, distance, unit, e, invalidE)
        {
            X = x;
            Y = y;
        }
    }

    public class ResultPointReaim : ResultPoint
    {
        public float Xmin, Ymin, Emin;
        public float Xmax, Ymax, Emax;

        public ResultPointReaim(int status, float distance, ResultUnit unit, float x, float y, float e, float xmin, float ymin, float emin, float xmax, float ymax, float emax) : base(status, distance, unit, x, y, e)
        {
            Xmin = xmin;
            Ymin = ymin;
            Emin = emin;
            Xmax = xmax;
            Ymax = ymax;
            Emax = emax;
        }

        /// <summary>
        /// Copies distance, unit, position and value from rp but takes the status separately.
        /// InvalidE is not copied, so it stays false.
        /// </summary>
        public ResultPointReaim(int status, ResultPoint rp, float xmin, float ymin, float emin, float xmax, float ymax, float emax) :
            this(status, rp.Distance, rp.Unit, rp.X, rp.Y, rp.E, xmin, ymin, emin, xmax, ymax, emax)
        {
        }

        /// <summary>
        /// Collapses the range to the single point: every min and max equals rp's X, Y or E. The
        /// status is taken from rp.
        /// </summary>
        public ResultPointReaim(ResultPoint rp) :
            this(rp.Status, rp.Distance, rp.Unit, rp.X, rp.Y, rp.E, rp.X, rp.Y, rp.E, rp.X, rp.Y, rp.E)
        {
            // The chained constructor leaves InvalidE false, so rp's flag is copied after it runs.
            InvalidE = rp.InvalidE;
        }
    }

    public class ResultColor : ResultPoint
    {
        public float TC;
        public float XC;
        public float ZC;

        /// <summary>
        /// The yc argument becomes the base E value, so E holds the colour's Y component and no
        /// separate YC field exists.
        /// </summary>
        public ResultColor(int status, float distance, ResultUnit unit, float x, float y, float xc, float yc, float zc, float tc, bool invalidE = false) :
            base(status, distance, unit, x, y, yc, invalidE)
        {
            XC = xc;
            ZC = zc;
            TC = tc;
        }

        public override string ToString()
        {
            // XC, E and ZC are printed with four decimals, while x and y use default formatting;
            // all follow the current culture.
            return string.Format("X={0}, Y={1}, Z={2} @ x={3} / y={4}", XC.ToString("f4"), E.ToString("f4"), ZC.ToString("f4"), X, Y);

        }
    }

    public class ResultData : ResultMeasurement
    {
        public object Data;

        public ResultData(int status, float distance, ResultUnit unit, object data) : base(status, distance, unit)
        {
            Data = data;
        }
    }

    public class ResultElectric : Result
    {
        public int UnitNr;
        public float Amps;
        public float Volt;
        public float Watt;
        public int Freq;
        public bool OnOff;

        public ResultElectric(int status, int unitnr, float amps, float volt, float watt, int freq, bool onoff) : base(status)
        {
            UnitNr = unitnr;
            Amps = amps;
            Volt = volt;
            Watt = watt;
            Freq = freq;
            OnOff = onoff;
        }
    }
}
