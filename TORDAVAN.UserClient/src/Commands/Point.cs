/*
 * A single measuring point at horizontal position H and vertical position V. Execute measures it
 * on a goniometer, with or without reaim, and stores the one reading as both minimum and maximum.
 * It keeps the device values and the values translated into the current scope. The IO methods
 * write the point as a CSV or LSV line, or fill it from ATF or Clipper imports. The
 * virtual-goniometer members pick typed Measure and CanConvert overloads by reflection on the
 * runtime types. The Point-to-Point overloads compare positions after shifting the target by
 * relativezero. The interval members report H and V as single-value intervals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;

using log4net;

using VELNENEX.Core;
using VELNENEX.Forms;
using VELNENEX.Reports.Grid;

using Tools.General.ELVIFEN;
using Tools.Math;

using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.ImportPrograms;
using TORDAVAN.UserClient.MeasurementCombination;
using TORDAVAN.UserClient.VirtualGoniometer;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;

namespace TORDAVAN.UserClient.Commands
{
    public class Point : MeasureCommand, IGridPoint, ICommandTypeFilterTarget, IConvertCommand<Point, Point>, IConvertCommands, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval
    {
        #region CONSTRUCTION
        public Point(VELNENEX.Core.IComplexProperty parent) : base(parent) { }
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
        #region EXECUTE
        public override ObjectID Execute(Devices.ILaboratory labor)
        {
            if (!(labor is Devices.ILaborGoniometer gonio)) {
                return CommandState.csError;
            }
            if (StartExecuting(gonio)) {
                // Both tests are cleared before every execution, so results from an earlier run or
                // import do not carry over.
                miniTest = false;
                maxiTest = false;
                // DoReaim selects the reaim measurement, which also takes the factors and the
                // lower and upper limits. Otherwise the plain measurement in _m_MeasurePoint runs.
                if (DoReaim) {
                    // --- MEASURE GONIOMERTER ITSELF
                    var result = gonio._MeasurePointReaim(H, V, Factor, InterimFactor, GradeFactor, lowerLimit, upperLimit) as ResultPoint;
                    if (result is not null) {
                        // A point has a single reading, so minimum and maximum, with their
                        // positions, all take the same value.
                        maxDeviceValue = result.E;
                        maxHPosition = result.X;
                        maxVPosition = result.Y;
                        minDeviceValue = result.E;
                        minHPosition = result.X;
                        minVPosition = result.Y;
                        DeviceDistance = result.Distance;
                        DeviceUnit = UnitType.getUnit(result.Unit);
                        ResultPoint measurePoint = gonio.TranslateIntoScope(result);
                        // If translation returns null, the scoped values keep their previous
                        // contents, but the command is still marked done below.
                        if (measurePoint is not null)
                        {
                            maxValue = measurePoint.E;
                            minValue = measurePoint.E;
                            Distance = measurePoint.Distance;
                            ResultUnit = UnitType.getUnit(measurePoint.Unit);
                        }
                        var reaimResult = gonio.TranslateIntoScope(result as ResultPointReaim);
                        // ReaimDone and the reaim extremes are set only when the reaim translation
                        // returns a result.
                        if (reaimResult != null) {
                            ReaimMinValue = reaimResult.Emin;
                            ReaimMinH = reaimResult.Xmin;
                            ReaimMinV = reaimResult.Ymin;
                            ReaimMaxValue = reaimResult.Emax;
                            ReaimMaxH = reaimResult.Xmax;
                            ReaimMaxV = reaimResult.Ymax;
                            ReaimDone = true;
                        }
                        m_ExecuteState = CommandState.csDone;
                    } else {
                        // Only this reaim branch logs a warning when no result arrives; the plain
                        // branch only sets csNotDone.
                        m_ExecuteState = CommandState.csNotDone;
                        Log.WarnFormat("No result, Point measurement NOT done !!!");
                    }
                } else {
                    _m_MeasurePoint(gonio);
                }
            }
            return StopExecuting(labor);
        }

        /// <summary>
        /// Plain measurement at H, V. It fills the same device and scoped fields as the reaim
        /// branch, sets csDone when the device returns a ResultPoint and csNotDone otherwise.
        /// </summary>
        protected void _m_MeasurePoint(ILaborGoniometer gonio)
        {
            // --- MEASURE GONIOMERTER ITSELF
            var result = gonio._MeasurePoint(H, V) as ResultPoint;
            if (result is not null) {
                maxDeviceValue = result.E;
                maxHPosition = result.X;
                maxVPosition = result.Y;
                minDeviceValue = result.E;
                minHPosition = result.X;
                minVPosition = result.Y;
                DeviceDistance = result.Distance;
                DeviceUnit = UnitType.getUnit(result.Unit);
                ResultPoint measurePoint = gonio.TranslateIntoScope(result);
                if (measurePoint is not null) {
                    maxValue = measurePoint.E;
                    minValue = measurePoint.E;
                    Distance = measurePoint.Distance;
                    ResultUnit = UnitType.getUnit(measurePoint.Unit);
                }
                m_ExecuteState = CommandState.csDone;
            } else {
                m_ExecuteState = CommandState.csNotDone;
            }
        }
        #endregion
        #region QUERY
        public override Result _GetPosition(VELNENEX.Core.ObjectID positionTypeID)
        {
            Result result = base._GetPosition(positionTypeID);
            if (result == null) {
                // When the base class yields no position, this falls back to a single position
                // (count 1) at H, V.
                result = new ResultPosition(1, H, V);
            }
            return result;
        }
        #endregion
        #region IO
        /// <summary>
        /// Writes one semicolon-separated line: name, H, V, lower limit, upper limit and maxResult,
        /// with a trailing semicolon, all formatted with nfi_de.
        /// </summary>
        public override void _ExportCSV(TORDAVAN.UserClient.Data.ExportCSVcontext context)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("Messort");
            sb.Append(Name);
            // The padding counts the "Messort" prefix too. Example: Name "P1" gives length 9, so a
            // NameLength of 12 adds 3 spaces.
            int nn = sb.Length;
            if (nn < context.NameLength) {
                sb.Append(' ', context.NameLength - nn);
            }

            sb.Append(":");
            String s1 = H.ToString("0.00", VELNENEX.Core.Types.Type.nfi_de);
            // Positions use two decimals and are right-aligned. Example: a 5-character H with
            // PositionValueLength 8 gets 3 leading spaces.
            if (s1.Length < context.PositionValueLength) { sb.Append(' ', context.PositionValueLength - s1.Length); }
            sb.Append(s1);

            sb.Append(";");
            String s2 = V.ToString("0.00", VELNENEX.Core.Types.Type.nfi_de);
            if (s2.Length < context.PositionValueLength) { sb.Append(' ', context.PositionValueLength - s2.Length); }
            sb.Append(s2);

            sb.Append(";");
            // Limits and result use scientific notation with four mantissa decimals and a
            // two-digit exponent.
            sb.Append(lowerLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_de));
            sb.Append(";");
            sb.Append(upperLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_de));

            sb.Append(";");
            sb.Append(maxResult.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_de));

            sb.Append(";");
            context.WriteLine(sb.ToString());
        }

        /// <summary>
        /// The LSV line is space-separated, uses nfi_us and a trimmed name after "Messort ", and
        /// has no trailing separator.
        /// </summary>
        public override void _ExportLSV(ExportLSVcontext context)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("Messort ");
            sb.Append(Name.Trim());
            int nn = sb.Length;
            if (nn < context.NameLength) {
                sb.Append(' ', context.NameLength - nn);
            }

            sb.Append(":");
            String s1 = H.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
            if (s1.Length < context.PositionValueLength) { sb.Append(' ', context.PositionValueLength - s1.Length); }
            sb.Append(s1);
            sb.Append(" ");
            String s2 = V.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
            if (s2.Length < context.PositionValueLength) { sb.Append(' ', context.PositionValueLength - s2.Length); }
            sb.Append(s2);

            sb.Append(" ");
            sb.Append(lowerLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));
            sb.Append(" ");
            sb.Append(upperLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));

            sb.Append(" ");
            sb.Append(maxResult.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));

            context.WriteLine(sb.ToString());
        }

        public override void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)
        {
            base._ImportLimesATF(context, atfCommand);
            // The base import always runs, but only an ATF program line carries point data; any
            // other ATF command leaves the point fields untouched.
            if (!(atfCommand is LimesATFprogramline atf)) {
                return;
            }
            Name = atf.PName;
            H = atf.PX1;
            V = atf.PY1;
            // The limits are stored as expression text built from the ATF values, not as numbers.
            lowerLimitSpec.Expression = atf.PMin.ToString();
            upperLimitSpec.Expression = atf.PMax.ToString();
            minHPosition = atf.HminValue;
            minVPosition = atf.VminValue;
            minValue = atf.MinValue;
            maxHPosition = atf.HValue;
            maxVPosition = atf.VValue;
            maxValue = atf.Value;
            ResultUnit = context.atfUnit(atf.PUnit);

            // Imported data already holds results, so the point is marked done without being
            // measured.
            State = CommandState.csDone;
        }
        public override void _ImportClipper(ImportClipperContext context)
        {
            // A null context returns before even the base import runs.
            if (context == null)
                return;

            base._ImportClipper(context);

            // The Clipper keys X_0 and Y_0 supply the position; everything else comes from the
            // base import.
            H = context.GetFloat("X_0");
            V = context.GetFloat("Y_0");
        }
        /// <summary>
        /// For a point, the Clipper mini/maxi-test import only switches both tests off.
        /// </summary>
        protected override void _ImportClipperMiniMaxiTest(ImportClipperContext context)
        {
            miniTest = false;
            maxiTest = false;
        }
        #endregion
        #region ACCESSORS
        public virtual bool ShowInGrid()
        {
            return true;
        }
        public float HPosition => H;
        public float VPosition => V;
        #endregion
        #region TAG
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("7e4117e5-4711-c1a5-0104-000000000001");
        #endregion
        #region FIELD-IDs
        public static new readonly Guid _fieldID_H = new Guid("7e4117e5-4711-f1ed-0104-000000000001");
        public static new readonly Guid _fieldID_V = new Guid("7e4117e5-4711-f1ed-0104-000000000002");
        #endregion
        #region FIELD-ACCESSORS
        public virtual VELNENEX.Core.IValueProperty<float> _prop_H
        {
            get
            {
                if (_m_prop_H == null) { _CreateProperty(_fieldID_H, ref _m_prop_H); }
                return _m_prop_H;
            }
            set { _m_prop_H = value; }
        }
        public float H
        {
            get { return _prop_H.Value; }
            set { _prop_H.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_V
        {
            get
            {
                if (_m_prop_V == null) { _CreateProperty(_fieldID_V, ref _m_prop_V); }
                return _m_prop_V;
            }
            set { _m_prop_V = value; }
        }
        public float V
        {
            get { return _prop_V.Value; }
            set { _prop_V.Value = value; }
        }
        #endregion
        #region FIELDs
        private VELNENEX.Core.IValueProperty<float> _m_prop_H;
        private VELNENEX.Core.IValueProperty<float> _m_prop_V;
        #endregion

        #region Virtual GonioMeter related:

        /// <summary>
        /// Validates the horizontal and vertical position against the laboratory's validation context.
        /// </summary>
        public sealed override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {

            // Both coordinates are checked by the laboratory's validation context for this
            // command; false is passed as the second argument to each.
            var validationContext = laboratory.GetValidationContext(this);
            validationContext.ValidateH(this.H, false);
            validationContext.ValidateV(this.V, false);
        }

        #region IMeasureCommand

        /// <summary>
        /// Finds, by reflection, a Measure overload whose first parameter matches the exact runtime
        /// type of target, then invokes it.
        /// </summary>
        public Result Measure(Command target, float[] relativezero)
        {
            Result result = Result.Empty;

            Type targetType = target.GetType();
            Type t = this.GetType();

            MethodInfo mi =
                t.GetMethod(
                "Measure",
                new[] { targetType, typeof(float[]) });

            // GetMethod can resolve to this Command overload itself, for example when target is a
            // type with no dedicated overload. Invoking it would recurse forever, so it is treated
            // as not found.
            if (mi != null && mi.GetParameters()[0].ParameterType == typeof(Command))
            {
                mi = null;
            }

            if (mi == null)
            {
                Log.Error($"No \"Measure\"-method found to invoke for target={targetType}");
                // An attached debugger breaks here; without one, the method only logs and returns
                // Result.Empty.
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                Log.Warn($"Measure of {target} of type {target.GetType()} is not supported so far");
                result = Result.Empty;
            }
            else
            {
                Log.Info($"Virtually measuring {target.GetType()} from {GetType()}");
                result = (Result)mi.Invoke(this, [target, relativezero]);
            }

            return result;
        }

        /// <summary>
        /// Returns Result.Empty unless MatchingHelper.Contains accepts target. Otherwise it builds
        /// a point at this point's own H and V, using its Distance and ResultUnit.
        /// </summary>
        public Result Measure(Point target, float[] relativezero)
        {
            Result result = Result.Empty;

            if (!MatchingHelper.Contains(this, target)) {
                return result;
            }

            result = new ResultPoint(
                  1 //numOf
                , this.Distance // distance
                , UnitType.getUnit(ResultUnit)
                , ((this.H)) // horzPosition
                , ((this.V)) //vertPosition
                , ((this.minValue + this.maxValue) / 2) // deviceResult
                , false); // absoluteAdjust

            return result;
        }

        public List<MatchMessage> CanConvert(Point source, Point target, float[] relativezero)
        {
            // The list holds exactly one message on success and stays empty if an exception
            // occurs.
            List<MatchMessage> MatchMessage = [];

            try
            {
                // relativezero[0] and [1] shift the target before comparing it with the source,
                // within a tolerance of about 0.005. Example: target H 10 with offset 0.5 matches
                // source H 10.5. A relativezero shorter than two elements throws, which is caught
                // and logged.
                bool sameDeltaHPosition = FloatComparer.AreSimilar(((target.H + relativezero[0])), source.H, 0.0049751243f);
                bool sameDeltaVPosition = FloatComparer.AreSimilar(((target.V + relativezero[1])), source.V, 0.0049751243f);

                if (sameDeltaHPosition && sameDeltaVPosition) {
                    MatchMessage.Add(new("Points are similar", MatchRatings.Exact));
                } else {
                    MatchMessage.Add(new("Points are not similar", MatchRatings.NotInRange));
                }
            } catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return MatchMessage;
        }

        /// <summary>
        /// Reflection dispatch on the exact runtime types of source and target. With no matching
        /// overload, it returns an empty list after logging and breaking into an attached debugger.
        /// </summary>
        public List<MatchMessage> CanConvert(Command source, Command target, float[] relativezero)
        {
            List<MatchMessage> MatchMessage = [];

            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            // Use reflection to determine a fitting CanConvert method of this type
            MethodInfo mi =
                this.GetType().GetMethod(

                "CanConvert",
                new[] {
                    sourceType
                    , targetType
                    , typeof(float[])
                });

            // This excludes only the overload that takes Command for both parameters, since
            // invoking it would call this method again.
            if (mi != null && mi.GetParameters()[0].ParameterType == typeof(Command) && mi.GetParameters()[1].ParameterType == typeof(Command))
            {
                mi = null;
            }

            if (mi == null)
            {
                Log.Error($"No \"CanConvert\"-method found to invoke for source={sourceType} and target={targetType}");
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                Log.Warn($"CanConvert from {source} of type {source.GetType()} to {target} of type {target.GetType()} is not supported so far");
                MatchMessage = [];
            }
            else
            {
                // The chosen overload runs on this instance, not on source or target, which are
                // only passed as arguments.
                MatchMessage = (List<MatchMessage>)mi.Invoke(this, [source, target, relativezero]);
            }

            return MatchMessage;
        }
        #endregion
        #region IConvertCommand

        /// <summary>
        /// Returns true only when the shifted positions match within the same tolerance CanConvert
        /// uses and ConversionHelper.SetResults reports success. A mismatch or any exception yields
        /// false.
        /// </summary>
        public bool Convert(Point source, Point target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            bool result = false;
            try
            {
                if (FloatComparer.AreSimilar(target.H + relativezero[0], source.H, 0.0049751243f) && FloatComparer.AreSimilar(target.V + relativezero[1], source.V, 0.0049751243f))
                {
                    //get new unit type for converting min and max values
                    float newunit = ((Point)source).maxValue * targetScope.UnitFactor(
                        sourceScope.TargetDistance,
                        sourceScope.TargetUnit,
                        source.H,
                        source.V);

                    result = ConversionHelper.SetResults(target, newunit, source, true);

                }
            } catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }


        public bool Convert(Command source, Command target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {

            // Only a Point-to-Point pair is handled. Any other pairing throws
            // ConversionNotSupportedException instead of returning false.
            bool canConvert = source is Point && target is Point;

            if (canConvert)
                return this.Convert((Point)source, (Point)target, relativezero, sourceScope, targetScope);

            throw new ConversionNotSupportedException($"Convert from {source} of type {source.GetType()} to {target} of type {target.GetType()} is not supported so far", source, target);
        }
        #endregion

        #region IHaveAreaInterval

        public Tools.Math.FloatInterval[] GetAreaInterval()
        {
            // Two elements, horizontal first, then vertical.
            return [GetHorizontalInterval(), GetVerticalInterval()];
        }

        public Tools.Math.FloatInterval GetHorizontalInterval()
        {
            // A point covers no range, so its interval is built from the single value H.
            return Tools.Math.FloatInterval.FromValue(this.H);
        }

        public Tools.Math.FloatInterval GetVerticalInterval()
        {
            return Tools.Math.FloatInterval.FromValue(this.V);
        }
        #endregion
        #region ICommandTypeFilterTarget
        bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
        {
            // A point is shown or hidden by the filter's IncludePoint flag, and setting inclusion
            // writes that same flag.
            return filter.IncludePoint;
        }

        void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludePoint = isIncluded;
        }
        #endregion

        #endregion
    }
}
