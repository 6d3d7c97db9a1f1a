/*
 * Static helpers that move measurement results between forms. They test by reflection whether one
 * command type can convert into another, copy command members and measurement properties, read a
 * unit and distance from a channel name, and write min/max results onto areas, scans, maxima and
 * points. Values are converted between candela and lux at given distances; ohm values are divided
 * by 1000 and handled as candela, and a converted value can also be weighted by the cube of an
 * angle's cosine. GridData is turned into IntensityDistribution and back, and distributions or
 * luminance images are written to IES or PF files. Many methods catch and log exceptions and
 * return a default or partly set result, while unsupported unit conversions are rethrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core;
using VELNENEX.IO;
using ELVIFEN.GeneralPhotometry;
using System.IO;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Logicals;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using Tools.Math.Ranges;

using Tools.Lighting;
using Tools.Lighting.Coordinates;
using Tools.Lighting.Quantities;

using ELVIFEN.GeneralPhotometry.IO;
using ELVIFEN.GeneralPhotometry.IO.IES;
using System.Globalization;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.IO;
using ELVIFEN.GeneralPhotometry.Spatial.IO.Formats;
using ELVIFEN.GeneralPhotometry.Spatial.Metadata;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;
using ELVIFEN.Tools.Data;
using System.Reflection;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    #region ConversionHelper

    public static class ConversionHelper
    {
        #region Properties

        /// <summary>
        /// Logger named after this class; the catch blocks below write their errors to it.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Equals the number of logical cores. Some commands have parallel computing and independent on processor core size
        /// </summary>
        public static int Cores
        {
            get
            {
                return Environment.ProcessorCount;
            }
        }
        /// <summary>
        /// Source units that ConvertUnitDistance accepts. The target unit is checked separately and
        /// must be cd or lx, so ohm as a target still throws
        /// UnitDistanceConversionNotSupportedException.
        /// </summary>
        private static List<ResultUnit> _supportedUnits = new List<ResultUnit>() { ResultUnit.lx, ResultUnit.cd, ResultUnit.ohm };

        #endregion

        #region Functions
        /// <summary>
        /// Walks from the runtime type of source up through its base types, looking for
        /// IConvertCommand&lt;T, U&gt; where T is that level's own type and U is exactly target's
        /// runtime type. Example: for Derived : Base : Command where Base implements
        /// IConvertCommand&lt;Base, X&gt;, the Derived level fails because the first argument is
        /// Base, and the walk then matches at Base when target is an X. A target of a type derived
        /// from X does not match. Any exception while reflecting gives false.
        /// </summary>
        public static bool SupportsIConvert(Command source, Command target)
        {
            bool supports = false;
            try
            {
                // This first check only looks for any two-argument IConvertCommand on source; its
                // outcome is logged and does not change the result.
                var interfaces1 = source.GetType().GetInterfaces().Any(x =>
                x.IsGenericType &&
                x.GetGenericTypeDefinition() == typeof(IConvertCommand<,>) &&
                x.GetGenericArguments().Length == 2
                );

                if(!interfaces1)
                {
                    Log.Info($"SupportsIConvert: Check 1={interfaces1}");
                }
                supports = false;
                Type checktype = source.GetType();
                bool hasBase = checktype.BaseType != null;
                // Each pass tests the current level and then steps to its base type. The loop ends
                // without testing a level that is Command itself or that has no base type.
                while(!supports && hasBase) { 
                    supports = checktype.GetInterfaces().Any(x =>
                        x.IsGenericType &&
                        x.GetGenericTypeDefinition() == typeof(IConvertCommand<,>) &&
                        x.GetGenericArguments().Length == 2 &&
                        x.GetGenericArguments()[0] == checktype &&
                        x.GetGenericArguments()[1] == target.GetType()
                        );
                    checktype = checktype.BaseType;
                    if (checktype == typeof(Command))
                    {
                        break;
                    }
                    else
                    {
                        hasBase = checktype.BaseType != null;

                    }
                }
                if(!supports)
                {
                    Log.Warn($"SupportsIConvert: Check 2={interfaces1}: No implementation of IConvertCommand<{source.GetType()},{target.GetType()}>()");
                }
                
            }
            catch (Exception ex)
            {
                supports = false;
                Log.Error(ex.Message, ex);
            }
            return supports;
        }
        /// <summary>
        /// Copies units, distance, factors, limit settings, row selections and pass flags member by
        /// member. If an assignment throws, the error is logged and the members copied before it
        /// keep their new values.
        /// </summary>
        public static void CopyCommand(MeasureCommand source, MeasureCommand target)
        {
            try
            {
                target.PositionUnit = source.PositionUnit;
                target.ResultUnit = source.ResultUnit;
                target.Distance = source.Distance;
                target.Factor = source.Factor;
                target.miniTest = source.miniTest;
                target.lowerLimitAdjust = source.lowerLimitAdjust;
                target.lowerLimit = source.lowerLimit;
                target.lowerLimitSpec = source.lowerLimitSpec;
                target.maxiTest = source.maxiTest;
                target.upperLimitAdjust = source.upperLimitAdjust;
                target.upperLimit = source.upperLimit;
                target.upperLimitSpec = source.upperLimitSpec;
                target.RowMinOnly = source.RowMinOnly;
                target.RowMaxOnly = source.RowMaxOnly;
                target.RowMinAndLow = source.RowMinAndLow;
                target.RowMaxAndUpp = source.RowMaxAndUpp;
                target.GradeFactor = source.GradeFactor;
                target.InterimFactor = source.InterimFactor;
                target.Passed = source.Passed;
                target.PassedExtended = source.PassedExtended;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Copies by reflection the public instance properties declared directly on Measurement
        /// that can be read and written; DeclaredOnly leaves out properties inherited from base
        /// classes. Properties typed on IValueProperty&lt;&gt; are skipped, and so are Program and
        /// UserID unless copyprogram or copyuser is set. Each property is read and written in its
        /// own try, so one failure is logged and the rest still copy. A null source or target
        /// throws ArgumentNullException before anything is touched.
        /// </summary>
        public static void CopyMeasurementMetaData(Measurement source, Measurement target, bool copyprogram = false, bool copyuser = false)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source==null");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target==null");
            }
            try
            {
                string propertyProgram = "Program";
                string propertyUser = "UserID";

                List<string> skipProps = new List<string>();
                if (!copyprogram)
                {
                    skipProps.Add(propertyProgram);
                }
                if (!copyuser)
                {
                    skipProps.Add(propertyUser);
                }

                List<Type> skipTypes = new List<Type>();
                skipTypes.Add(typeof(IValueProperty<>));

                BindingFlags f = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.ExactBinding;
                var ps = typeof(Measurement).GetProperties(f);
                var tps = typeof(Measurement).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.Name.Contains("IValueProperty")).ToArray();
                var fs = typeof(Measurement).GetFields();

                foreach (var property in ps)
                {
                    var propertytype = property.PropertyType;
                    // A generic property type is reduced to its generic definition, so any
                    // IValueProperty<X> matches the open IValueProperty<> in skipTypes. A
                    // non-generic type that only implements that interface is not skipped.
                    if (propertytype.IsGenericType)
                    {
                        Type type= propertytype.GetGenericTypeDefinition();
                        propertytype = type;
                    }
                    if (skipTypes.Contains(propertytype))
                    {

                    }
                    else if (skipProps.Contains(property.Name))
                    {

                    }
                    else if (property.CanRead)
                    {
                        object sourceValue = null;
                        bool canRead = false;
                        try
                        {
                            sourceValue = property.GetValue(source);
                            canRead = true;
                        }
                        catch (Exception exd)
                        {
                            Log.Error(exd.Message, exd);
                        }
                        try
                        {

                            // If a getter threw, that property is not written, and target keeps
                            // its own value for it.
                            if (canRead && property.CanWrite)
                            {
                                property.SetValue(target, sourceValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message, ex);
                        }
                    }

                }

                // Without copyuser, target's UserID is taken from its repository adapter instead,
                // when an adapter is set.
                if (!copyuser && target._Repository.Adapter != null)
                {
                    target.UserID = target._Repository.Adapter.UserID;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

        }
        #region IntensityDistribution

        /// <summary>
        /// Builds an IntensityDistribution from the grid stored in an area's packed data. Only
        /// VHSystem and AAlphaSystem are handled, each with a new instance of that system. Any
        /// other coordinate system, or data that unpacks to null, returns null. The Y positions
        /// form the circular angle list, which is passed before the X positions.
        /// </summary>
        internal static IntensityDistribution CreateGPIntensityDistributionFromArea(Area area, ISystemOfPlanes coordinatesystem)
        {
            IntensityDistribution distribution = null;

            // A direct cast with no try around it: data that unpacks to another type throws
            // InvalidCastException to the caller.
            GridData gridData = (GridData)BlockData.TryUnpack(area.Data, null);
            if (gridData != null)
            {

                // Rounding to five decimals turns values such as 14.9999999 into 15.
                var xangles = gridData.XPositions.Select(x => Math.Round(x, 5)).ToArray();
                var yangles = gridData.YPositions.Select(y => Math.Round(y, 5)).ToArray();

                double[,] intensityvalues = Get2DArray(gridData);

                if (coordinatesystem is VHSystem)
                {
                    distribution = new IntensityDistribution(new VHSystem(), new CircularAngleList(yangles, true), new AngleList(xangles), intensityvalues, true);
                }
                else if (coordinatesystem is AAlphaSystem)
                {
                    distribution = new IntensityDistribution(new AAlphaSystem(), new CircularAngleList(yangles, true), new AngleList(xangles), intensityvalues, true);
                }
            }

            return distribution;
        }
        #endregion

        #region ResultUnit,Distance

        /// <summary>
        /// A null channel gives default(ResultUnit), the same as an unrecognised name.
        /// </summary>
        public static ResultUnit GetUnitFromChannel(MeasureDevice channel)
        {
            ResultUnit unit = default(ResultUnit);
            if (channel != null)
            {
                unit = GetUnitFromChannel(channel.Name);
            }
            return unit;
        }

        /// <summary>
        /// Reads the unit from a name of at least three space-separated words whose first word
        /// parses as a number in invariant culture. The third word must be exactly lx or cd.
        /// Example: '25 m cd' gives cd, while '25 m CD', 'cd 25 m' or '25 cd' give
        /// default(ResultUnit). A null name throws inside the try and is logged, which also gives
        /// the default.
        /// </summary>
        public static ResultUnit GetUnitFromChannel(string channelname)
        {
            ResultUnit unit = default(ResultUnit);
            try
            {
                string[] words = channelname.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 2)
                {
                    float length = 0;
                    if (float.TryParse(words[0], NumberStyles.Any, CultureInfo.InvariantCulture, out length))
                    {
                        var unittext = words[2];
                        if (unittext == "lx")
                        {
                            unit = ResultUnit.lx;
                        }
                        else if (unittext == "cd")
                        {
                            unit = ResultUnit.cd;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return unit;
        }

        /// <summary>
        /// A null channel gives the default distance 1.
        /// </summary>
        public static float GetDistanceFromChannel(MeasureDevice channel)
        {
            float distance = 1;
            if (channel != null)
            {
                distance = GetDistanceFromChannel(channel.Name);

            }
            return distance;
        }

        /// <summary>
        /// Returns the first word as the distance when the name has three or more words, so '25 m
        /// cd' gives 25. NumberStyles.Any also accepts forms such as '1,000', read as 1000. Shorter
        /// names, an unparsable first word or a null name return 1.
        /// </summary>
        public static float GetDistanceFromChannel(string channelname)
        {
            float distance = 1;

            try
            {
                string[] words = channelname.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 2)
                {
                    float length = 0;
                    if (float.TryParse(words[0], NumberStyles.Any, CultureInfo.InvariantCulture, out length))
                    {
                        distance = length;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return distance;
        }
        #endregion

        #region Results Modification
        /// <summary>
        /// Writes the grid's minimum and maximum with their H and V positions onto the area. Raw
        /// value, result and graded result all get the same number; no GradeFactor is applied,
        /// unlike the Maximum and Point overloads. An exception is logged and leaves the fields set
        /// before it in place.
        /// </summary>
        public static void SetResults(Area target, GridData gridData, bool isdone)
        {
            try
            {
                float hPosition;
                float vPosition;

                target.minValue = gridData.GetMin(out hPosition, out vPosition);
                target.minResult = target.minValue;
                target.minGradedResult = target.minValue;
                target.minHPosition = hPosition;
                target.minVPosition = vPosition;

                target.maxValue = gridData.GetMax(out hPosition, out vPosition);
                target.maxResult = target.maxValue;
                target.maxGradedResult = target.maxValue;
                target.maxHPosition = hPosition;
                target.maxVPosition = vPosition;

                target._IsDone = isdone;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Same as the Area overload, with the minimum and maximum taken from the scan line's data.
        /// </summary>
        public static void SetResults(Scan target, ScanData scanData, bool isdone)
        {
            try
            {
                float hPosition;
                float vPosition;

                target.minValue = scanData.GetMin(out hPosition, out vPosition);
                target.minResult = target.minValue;
                target.minGradedResult = target.minValue;
                target.minHPosition = hPosition;
                target.minVPosition = vPosition;

                target.maxValue = scanData.GetMax(out hPosition, out vPosition);
                target.maxResult = target.maxValue;
                target.maxGradedResult = target.maxValue;
                target.maxHPosition = hPosition;
                target.maxVPosition = vPosition;

                target._IsDone = isdone;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Uses the maximum already stored on the source command.
        /// </summary>
        public static bool SetResults(Maximum target, MeasureCommand source, bool isdone)
        {
            return SetResults(target, source.maxValue, source, isdone);
        }

        /// <summary>
        /// Copies the given maximum, the source's positions and its factors onto target. The graded
        /// result is maximumvalue times source.GradeFactor, e.g. 200 with factor 0.5 gives 100. An
        /// exception returns false after logging, and fields set before it stay changed: a null
        /// source fails only after maxValue and maxResult are written.
        /// </summary>
        public static bool SetResults(Maximum target, float maximumvalue, MeasureCommand source, bool isdone)
        {
            try
            {
                target.maxValue = maximumvalue;
                target.maxResult = maximumvalue;
                target.maxHPosition = source.maxHPosition;
                target.maxVPosition = source.maxVPosition;
                target.GradeFactor = source.GradeFactor;
                var gradefactor = source.GradeFactor;
                target.maxGradedResult = maximumvalue * source.GradeFactor;
                target.InterimFactor = source.InterimFactor;
                target._IsDone = isdone;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// A point holds a single value, so the minimum and maximum both take it, and their
        /// positions are the point's own H and V. The graded results are value times
        /// source.GradeFactor, e.g. 40 with factor 0.5 gives 20. An exception returns false after
        /// logging.
        /// </summary>
        public static bool SetResults(Point target, float value, MeasureCommand source, bool isdone)
        {
            try
            {
                target.minValue = value;
                target.minResult = value;
                target.minHPosition = target.H;
                target.minVPosition = target.V;

                target.maxValue = value;
                target.maxResult = value;
                target.maxHPosition = target.H;
                target.maxVPosition = target.V;
                target.GradeFactor = source.GradeFactor;
                target.minGradedResult = target.GradeFactor * value;
                target.maxGradedResult = target.GradeFactor * value;
                target.InterimFactor = source.InterimFactor;
                target._IsDone = isdone;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Sets only raw positions, raw values and the done flag, leaving results, graded results
        /// and factors unchanged. This overload has no exception handling of its own.
        /// </summary>
        public static void SetResults(Maximum target, float maxHPosition, float maxVPosition, float maxValue, float minHPosition, float minVPosition, float minValue, bool isdone)
        {
            target.maxHPosition = maxHPosition;
            target.maxVPosition = maxVPosition;
            target.maxValue = maxValue;
            target.minHPosition = minHPosition;
            target.minVPosition = minVPosition;
            target.minValue = minValue;
            target._IsDone = isdone;
        }

        /// <summary>
        /// Does nothing when virtualmeasurement is null.
        /// </summary>
        public static void SetVirtualMeasurementName(Measurement virtualmeasurement, string programname, string sourcename)
        {
            if (virtualmeasurement != null)
            {
                virtualmeasurement.Name = GetVirtualMeasurementName(programname, sourcename);
            }
        }

        /// <summary>
        /// Joins the names as source --&gt; program, replacing a null or empty program name. For
        /// example, GetVirtualMeasurementName("", "Run A") gives 'Run A --&gt; virtual
        /// measurement'. A null sourcename is concatenated as empty text.
        /// </summary>
        public static string GetVirtualMeasurementName(string programname, string sourcename)
        {
            if (string.IsNullOrEmpty(programname))
            {
                programname = "virtual measurement";
            }
            string sourcecalledname = sourcename + " --> " + programname;
            return sourcecalledname;
        }
        #region Conversions

        /// <summary>
        /// Converts a command result <paramref name="value"/> from the unit and distance of <paramref name="sourcescope"/> to the unit and distance of <paramref name="targetscope"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sourcescope"></param>
        /// <param name="targetscope"></param>
        /// <returns></returns>
        public static double ConvertUnitDistance(double value, Scope sourcescope, Scope targetscope)
        {
            // Each scope's TargetDistance and TargetUnit serve as the source and target distance
            // and unit.
            return ConvertUnitDistance(value, sourcescope.TargetDistance, targetscope.TargetDistance, sourcescope.TargetUnit, targetscope.TargetUnit);
        }

        /// <summary>
        /// Goes through the float five-argument overload, so errors other than unsupported units
        /// give 0 instead of throwing.
        /// </summary>
        public static float ConvertUnitDistance(float value, Scope sourcescope, Scope targetscope)
        {
            return ConvertUnitDistance(value, sourcescope.TargetDistance, targetscope.TargetDistance, sourcescope.TargetUnit, targetscope.TargetUnit);
        }

        /// <summary>
        /// Converts between cd and lx at the given distances. cd to cd returns the value and
        /// ignores both distances. lx to cd uses LuminousIntensity.FromLux at sourcedistance, and
        /// cd to lx uses Illuminance.FromCandela at targetdistance. lx to lx moves the reading from
        /// sourcedistance to targetdistance with Illuminance.ChangeDistance. A source unit outside
        /// _supportedUnits, or a target other than cd or lx, throws
        /// UnitDistanceConversionNotSupportedException.
        /// </summary>
        public static double ConvertUnitDistance(double value, float sourcedistance, float targetdistance, ResultUnit sourceunit, ResultUnit targetunit)
        {
            if (_supportedUnits.Contains(sourceunit))
            {
                double result = 0;
                var sourceConvertUnit = sourceunit;
                var pvalue = value;
                // An ohm value is divided by 1000 and then treated as cd, so 2500 ohm converted to
                // cd gives 2.5. The lx branches below test the original sourceunit, and the cd
                // branches test this substituted unit.
                if (sourceunit == ResultUnit.ohm)
                {
                    sourceConvertUnit = ResultUnit.cd;
                    pvalue = value / 1000;

                }
                if (targetunit == ResultUnit.cd)
                {
                    if (sourceConvertUnit == ResultUnit.cd)
                    {
                        result = pvalue;
                    }
                    else if (sourceunit == ResultUnit.lx)
                    {
                        result = (float)LuminousIntensity.FromLux(pvalue, sourcedistance);
                    }
                    else
                    {
                        throw new UnitDistanceConversionNotSupportedException($"The conversion from the unit {sourceunit} to {targetunit} is not supported");
                    }
                }
                else if (targetunit == ResultUnit.lx)
                {
                    if (sourceConvertUnit == ResultUnit.cd)
                    {
                        result = (float)Illuminance.FromCandela(pvalue, targetdistance);
                    }
                    else if (sourceunit == ResultUnit.lx)
                    {
                        result = (float)Illuminance.ChangeDistance(pvalue, sourcedistance, targetdistance);
                    }
                    else
                    {
                        throw new UnitDistanceConversionNotSupportedException($"The conversion from the unit {sourceunit} to {targetunit} is not supported");
                    }
                }
                else
                {
                    throw new UnitDistanceConversionNotSupportedException($"The conversion from the unit {sourceunit} to {targetunit} is not supported");
                }
                return result;
            }
            else
            {
                throw new UnitDistanceConversionNotSupportedException($"The conversion from the unit {sourceunit} to {targetunit} is not supported");
            }
        }

        /// <summary>
        /// Unsupported-unit exceptions are passed on to the caller; any other exception is logged
        /// and 0 is returned.
        /// </summary>
        public static float ConvertUnitDistance(float value, float sourcedistance, float targetdistance, ResultUnit sourceunit, ResultUnit targetunit)
        {
            float result = 0;
            try
            {
                result = (float)ConvertUnitDistance((double)value, sourcedistance, targetdistance, sourceunit, targetunit);
            }
            catch (UnitDistanceConversionNotSupportedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Converts a command results (H and V) <paramref name="value"/> from <paramref name="sourceunit"/> with <paramref name="sourcedistance"/> to <paramref name="targetunit"/> with <paramref name="targetdistance"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sourcedistance"></param>
        /// <param name="targetdistance"></param>
        /// <param name="sourceunit"></param>
        /// <param name="targetunit"></param>
        /// <returns></returns>
        public static double ConvertUnitWall(double value, double h, double v, float sourcedistance, float targetdistance, ResultUnit sourceunit, ResultUnit targetunit)
        {
            double result = 0;
            try
            {
                // The plain unit and distance conversion comes first. Unsupported units are
                // rethrown below; other errors are logged and leave the result at 0.
                double hardresult = ConvertUnitDistance(value, sourcedistance, targetdistance, sourceunit, targetunit);

                // h and v are taken in degrees and converted to radians for the AAlpha coordinate,
                // whose direction vector is read back as x, y, z.
                var aalpha = new AAlphaCoordinate(h * Math.PI / 180, v * Math.PI / 180);

                double x, y, z;
                aalpha.GetVector(out x, out y, out z);

                // This is the angle in degrees between that vector and its x axis: the atan2 of
                // the length of its y-z part against x.
                double comparatorangle = Math.Atan2(Math.Sqrt(y * y + z * z), x) / Math.PI * 180;

                double comparatorfactor = Math.Cos(comparatorangle * Math.PI / 180);

                // The converted value is weighted by the cube of that angle's cosine. At 60
                // degrees the cosine is 0.5, so the value is scaled to 0.125 of itself; at 0
                // degrees it is unchanged.
                result = hardresult * Math.Pow(comparatorfactor, 3);
            }
            catch (UnitDistanceConversionNotSupportedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;

        }
        #endregion

        #region MathLab mapping

        /// <summary>
        /// Builds an AAlpha distribution with the values taken unchanged, whatever the grid's unit.
        /// A null grid returns null, and any failure is logged and also returns null.
        /// </summary>
        public static IntensityDistribution CreateIntensityDistributionFromGridData(GridData gridData)
        {
            if (gridData == null)
            {
                return null;
            }
            IntensityDistribution distribution = null;

            try
            {


                var xangles = gridData.XPositions.Select(x => Math.Round(x, 5)).ToArray();
                var yangles = gridData.YPositions.Select(y => Math.Round(y, 5)).ToArray();

                double[,] intensityvalues = Get2DArray(gridData);

                distribution = new IntensityDistribution(new AAlphaSystem(), new CircularAngleList(yangles, true), new AngleList(xangles), intensityvalues, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return distribution;
        }

        /// <summary>
        /// Works like CreateIntensityDistributionFromGridData, except that lux grids are converted
        /// to candela first.
        /// </summary>
        public static IntensityDistribution CreateGPIntensityDistributionFromGridData(GridData gridData)
        {
            if (gridData == null)
            {
                return null;
            }
            IntensityDistribution distribution = null;

            try
            {
                var xangles = gridData.XPositions.Select(x => Math.Round(x, 5)).ToArray();
                var yangles = gridData.YPositions.Select(y => Math.Round(y, 5)).ToArray();

                double[,] intensityvalues = Get2DArray(gridData);

                switch (gridData.Unit)
                {
                    // Lux values are multiplied by the squared grid distance, e.g. 40 lx at
                    // distance 5 gives 40 × 25 = 1000. Units other than lx and cd, ohm included,
                    // pass through unchanged as if they were cd.
                    case ResultUnit.lx:
                        Log.Debug($"Unit is not cd but {gridData.Unit}. Recomputing values");
                        intensityvalues = Arrays.ArrayMultiply(intensityvalues, Math.Pow(gridData.Distance, 2));
                        break;
                    case ResultUnit.cd:
                        Log.Debug("Unit is cd all good");
                        break;
                    default:
                        Log.Debug($"Unit is not cd but {gridData.Unit}. Taking values as cd");
                        break;
                }

                distribution = new IntensityDistribution(new AAlphaSystem(), new CircularAngleList(yangles, true), new AngleList(xangles), intensityvalues, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return distribution;
        }

        /// <summary>
        /// Rebuilds a grid from a distribution. PolarAngles give the X (horizontal) range, and
        /// AzimuthAngles, which must be an AngleList, give the Y (vertical) range, each as min, max
        /// and step. The cast and the GridData construction sit outside the try, so their
        /// exceptions reach the caller. A failure while filling is logged and the partly filled
        /// grid is returned. resultUnit and distance only label the data; the intensities are
        /// copied without conversion.
        /// </summary>
        public static GridData CreateGridDataFromIntensityDistribution(IntensityDistribution distribution, float distance, ResultUnit resultUnit = ResultUnit.cd, int angleroundingdecimals = 4)
        {
            if (distribution == null)
            {
                return null;
            }
            var horizontalangles = new FloatRange((float)distribution.PolarAngles.Min, (float)distribution.PolarAngles.Max, (float)distribution.PolarAngles.StepSize);
            var verticalangles = new FloatRange((float)((AngleList)distribution.AzimuthAngles).Min, (float)((AngleList)distribution.AzimuthAngles).Max, (float)((AngleList)distribution.AzimuthAngles).StepSize);

            GridData gridData = new GridData(horizontalangles, verticalangles, distance, resultUnit);

            try
            {

                List<float> distribvalues = new List<float>();

                float[] yangles = new float[gridData.YCount];
                for (int i = 0; i < gridData.YCount; i++)
                {
                    // Angles are computed as From + i × Step and then rounded, so with From 0 and
                    // Step 2.5, i = 3 gives 7.5, and a sum such as 7.4999995 also becomes 7.5.
                    yangles[i] = (float)Math.Round(verticalangles.From + i * verticalangles.Step, angleroundingdecimals);
                }

                float[] xangles = new float[gridData.XCount];
                for (int i = 0; i < gridData.XCount; i++)
                {
                    xangles[i] = (float)Math.Round(horizontalangles.From + i * horizontalangles.Step, angleroundingdecimals);
                }

                // Each row y becomes one ScanData at that vertical angle, holding DIntensities[y,
                // x] across every X, so the distribution's first index follows the vertical
                // angles.
                for (int y = 0; y < gridData.YCount; y++)
                {
                    float yangle = yangles[y];
                    List<float> scanvalues = new List<float>();
                    for (int x = 0; x < gridData.XCount; x++)
                    {
                        float xangle = xangles[x];

                        scanvalues.Add((float)distribution.DIntensities[y, x]);
                    }
                    // Each scan spans the horizontal range from From to To at the row's angle and
                    // gets its own min and max before it is stored in the grid.
                    ScanData scandata = new ScanData(horizontalangles.From, horizontalangles.To, yangle, horizontalangles.Step, false, distance, resultUnit);
                    scandata.Set(scanvalues);
                    scandata.UpdateMinMax();

                    gridData.SetLine(scandata);
                    distribvalues.AddRange(scanvalues);
                }
                // The grid's overall min and max are refreshed only after all rows are set.
                gridData.UpdateMinMax();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return gridData;

        }

        /// <summary>
        /// Swaps the two indices of the array that GetDoubleData returns, giving the layout that
        /// the IntensityDistribution constructors above receive. On failure, including a null grid,
        /// the error is logged and null is returned.
        /// </summary>
        public static double[,] Get2DArray(GridData gridData)
        {
            double[,] intensityvalues = null;
            try
            {
                double[,] d = gridData.GetDoubleData();
                intensityvalues = d.Transpose<double>();

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return intensityvalues;
        }

        #endregion

        #region Save *.ies photometric files 
        /// <summary>
        /// Forces a .ies extension. A name that ends in .ies in any case is kept. Otherwise, a last
        /// dot that lies after the last slash or backslash and has at most four characters after it
        /// is replaced, and any other name gets .ies appended. So 'lamp.txt' becomes 'lamp.ies',
        /// and 'data.backup' becomes 'data.backup.ies'.
        /// </summary>
        public static bool SaveDistribution2IES(IntensityDistribution distribution, string filename)
        {
            if (!filename.ToLower().EndsWith(".ies"))
            {
                int index=filename.LastIndexOf(".");
                if(index>=0 && index>filename.LastIndexOfAny(new char[] { '\\', '/' }) && index>filename.Length-6)
                {
                    filename = filename.Substring(0,index) + ".ies";
                }
                else
                {
                    filename =filename+ ".ies";
                }
            }

            IES2002 iesFile = new IES2002();

            iesFile.IntensityDistribution = distribution;

            // The file is written through the StreamWriter's underlying stream, which creates or
            // overwrites it. There is no exception handling here, so I/O errors reach the caller;
            // the return value is what WriteFile reports.
            bool hasSucceeded = false;
            using (StreamWriter sw=new StreamWriter(filename))
            {
                hasSucceeded = ((IIntensityFile)iesFile).WriteFile(filename, sw.BaseStream);
            }

            return hasSucceeded;
        }
        /// <summary>
        /// Writes the image as a PF file to the exact path given, with no extension handling and a
        /// default CaptureInfo. As with the IES save, I/O errors are not caught.
        /// </summary>
        public static bool SaveLuminanceImage2PF(LuminanceImage luminanceimage, string imagefilename)
        {
            bool hasSucceeded = false;

            PF pfFile = new PF(luminanceimage, default(CaptureInfo), false);
            using (StreamWriter sw = new StreamWriter(imagefilename))
            {
                hasSucceeded = pfFile.WriteFile(imagefilename, sw.BaseStream);
                sw.Close();
                sw.Dispose();
            }
            return hasSucceeded;
        }
        #endregion

        #endregion
        #region Other Functions
        /// <summary>
        /// Returns true when either axis has a zero or negative step, or runs from a larger to a
        /// smaller value, e.g. FromH 10, ToH 0, StepH 5. The checks stop at the first hit.
        /// </summary>
        public static bool CheckNegativeSteps(this Area area)
        {
            bool negativeSteps = false;

            if (area.StepH <= 0)
            {
                negativeSteps = true;
                return negativeSteps;
            }
            if (area.StepV <= 0)
            {
                negativeSteps = true;
                return negativeSteps;
            }
            if (area.StepH > 0 && area.FromH > area.ToH)
            {
                negativeSteps = true;
                return negativeSteps;
            }
            if (area.StepV > 0 && area.FromV > area.ToV)
            {
                negativeSteps = true;
                return negativeSteps;
            }

            return negativeSteps;
        }

        /// <summary>
        /// Both conversions delegate to UnitType.getUnit overloads: this one maps an ObjectID to
        /// the enum, and the next maps the enum back.
        /// </summary>
        public static ResultUnit GetResultUnit(ObjectID resultUnit)
        {
            ResultUnit resultUnitEnum = UnitType.getUnit(resultUnit);
            return resultUnitEnum;
        }

        public static ObjectID GetResultUnitID(ResultUnit resultUnit)
        {
            ObjectID resultUnitObiD = UnitType.getUnit(resultUnit);
            return resultUnitObiD;
        }
        #endregion
    }
    #endregion
}
