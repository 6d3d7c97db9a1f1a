/*
 * Represents an area measurement: a two-dimensional grid of values over a horizontal (H) and a
 * vertical (V) angle range. The grid is kept packed in the Data blob and unpacked on demand,
 * either into the m_Grid cache or into lazily built IntensityDistribution objects. Execute scans
 * the grid on a goniometer, while ImportGrid and the ATF, Clipper and OA import paths fill the
 * same range properties, extrema and Data from other sources. The stored grid can be written out
 * as CSV, LSV or an Excel sheet, and _ToString supplies text values for reports. As an
 * interpolation source it serves virtual measurements (Measure), suitability ratings (CanConvert)
 * and conversions (Convert) for Point, Maximum, Scan, Gradient, Area and CameraGrid targets, and
 * the Command-typed overloads pick the matching typed overload by reflection. The interpolating
 * paths shift the requested angles by relativezero[0] on H and relativezero[1] on V before reading
 * the source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

using ClosedXML.Excel;

using log4net;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Operators;

using TORDAVAN.General;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.ImportPrograms;
using TORDAVAN.UserClient.MeasurementCombination;
using TORDAVAN.UserClient.VirtualGoniometer;

using VELNENEX.Core;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Reports;

using Tools.General;
using Tools.General.ELVIFEN;
using Tools.General.Mathematics;
using Tools.Math;
using Tools.Math.Ranges;
using FloatInterval = Tools.Math.FloatInterval;
using ImportOAContext = VELNENEX.Core.ImportOAContext;

namespace TORDAVAN.UserClient.Commands
{


    /// <summary>
    /// Each IConvertCommand pairing declared here has typed Measure, CanConvert and Convert
    /// overloads further down. The reflection-based dispatchers look these up by the runtime types
    /// of the arguments, so a target type is served only where such an overload exists.
    /// </summary>
    public class Area : MeasureCommand, IDataTable, IExcelDataSheet, ICommandTypeFilterTarget, IConvertCommand<global::TORDAVAN.UserClient.Commands.Area, global::TORDAVAN.UserClient.Commands.Area>, IConvertCommands, IConvertCommand<global::TORDAVAN.UserClient.Commands.Area, global::TORDAVAN.UserClient.Commands.Point>, IConvertCommand<global::TORDAVAN.UserClient.Commands.Area, global::TORDAVAN.UserClient.Commands.Maximum>, IConvertCommand<global::TORDAVAN.UserClient.Commands.Area, global::TORDAVAN.UserClient.Commands.Scan>, IConvertCommand<global::TORDAVAN.UserClient.Commands.Area, global::TORDAVAN.UserClient.Commands.Gradient>, IConvertCommand<global::TORDAVAN.UserClient.Commands.Area, global::TORDAVAN.UserClient.Commands.CameraGrid>, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval

    {

        #region class fields

        /// <summary>
        /// Cached unpacked grid. Execute fills it from the goniometer result. _Length, GetScanData,
        /// GetInfo and _CompleteOAimport overwrite it by unpacking Data again, and Reset clears it.
        /// _m_GetUnit reads it without unpacking, so one of those calls has to come first.
        /// </summary>
        protected GridData m_Grid;
        /// <summary>
        /// Grid most recently unpacked to build either intensity distribution; both lazy getters
        /// assign it just before converting.
        /// </summary>
        private global::TORDAVAN.UserClient.Data.Blocks.GridData _lastintensitydata;

        /// <summary>
        /// Built lazily from Data by the IntensityDistribution getter, then reused by every
        /// Measure, Convert and MeasureIntensityDistribution call. XmlIgnore marks it as excluded
        /// from XML serialization.
        /// </summary>
        [XmlIgnore] private IntensityDistribution _intensityDistribution;
        /// <summary>
        /// Separate cache for the GP variant. It is filled independently of _intensityDistribution,
        /// so reading one property never builds the other.
        /// </summary>
        [XmlIgnore] private IntensityDistribution _intensityDistribution_GP;

        /// <summary>
        /// Number of decimals that H and V angles are rounded to before a distribution lookup, and
        /// when target sample angles are generated. A sum such as From + i * Step computed in float
        /// can differ from the intended angle in its last digits; rounding to three places brings
        /// it back so that an exact-sample check can match.
        /// </summary>
        public const int angleroundingdecimals = 3;

        /// <summary>
        /// Abort flag shared with ReAimer through the SetAbort and Abort callbacks passed in
        /// Convert(Area, Point). It is volatile so that a write made by SetAbort is seen by a loop
        /// polling Abort. Nothing in this class sets it back to false.
        /// </summary>
        private volatile bool abort;

        #endregion





        #region Data Events / Notifications

        /// <summary>
        /// Occurs when [on new data].
        /// </summary>
        public event EventHandler<Tuple<ScanData, GridData>> OnNewData;

        /// <summary>
        /// Raises the on new data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public void RaiseOnNewData(object sender, Tuple<ScanData, GridData> e)
        {
            // Null-conditional invoke: with no subscribers nothing happens, and the sender is
            // passed through unchanged.
            OnNewData?.Invoke(sender, e);
        }
        #endregion


        #region Gridinterface
        /// <summary>
        /// Returns the cached m_Grid as it is, without unpacking Data. It is therefore null until
        /// Execute or one of the unpacking methods has run. GetInfo fills m_Grid first and only
        /// then reads through this property.
        /// </summary>
        public GridData Grid
        {
            get
            {
                return this.m_Grid;
            }
        }
        #endregion

        /// <summary>
        /// True if the stored data is present and unpacks as a grid.
        /// </summary>
        public bool DataIsValid => Data.Data != null && BlockData.TryUnpack(Data, null) is GridData;

        #region IntensityDistribution Property

        /// <summary>
        /// Gets the intensity distribution.
        /// </summary>
        /// <value>
        /// The intensity distribution.
        /// </value>
        public IntensityDistribution IntensityDistribution
        {
            // Builds the distribution only while the cache is null. Any failure is logged and null
            // is returned: no data, an unpack result that is not a GridData, or a conversion
            // error. The cache stays null in that case, so the next read tries again, and callers
            // must check for null.
            get
            {
                if (_intensityDistribution == null)
                {
                    try
                    {
                        // Data.Data holds the raw blob content. When it is null there is nothing
                        // to unpack, and only a warning is logged.
                        if (Data.Data != null)
                        {


                            try
                            {
                                // The direct cast throws for a block of another type. The inner
                                // catch logs it, and the cache stays null.
                                var grid = (GridData)BlockData.TryUnpack(Data, null);
                                _lastintensitydata = grid;
                                // Builds the distribution used for H/V interpolation.
                                // MeasureIntensityDistribution checks H against its polar angles
                                // and V against its azimuth angles.
                                _intensityDistribution = global::TORDAVAN.UserClient.VirtualGoniometer.ConversionHelper.CreateIntensityDistributionFromGridData(grid);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message, ex);
                            }
                        }

                        else Log.Warn($"{this} does not contain data, but data is expected for virtual measurements!");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                    }
                }
                return _intensityDistribution;
            }
        }
        #endregion

        #region IntensityDistribution_GP Property

        /// <summary>
        /// Gets the intensity distribution (new GP format).
        /// </summary>
        /// <value>
        /// The intensity distribution.
        /// </value>
        public IntensityDistribution IntensityDistribution_GP
        {
            // Same lazy pattern as IntensityDistribution, but the grid is converted with
            // CreateGPIntensityDistributionFromGridData. Failures are logged and null is returned.
            get
            {
                if (_intensityDistribution_GP == null)
                {
                    try
                    {
                        if (Data.Data != null)
                        {


                            try
                            {
                                var grid = (GridData)BlockData.TryUnpack(Data, null);
                                _lastintensitydata = grid;
                                _intensityDistribution_GP = global::TORDAVAN.UserClient.VirtualGoniometer.ConversionHelper.CreateGPIntensityDistributionFromGridData(grid);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message, ex);
                            }
                        }

                        else Log.Warn($"{this} does not contain data, but data is expected for virtual measurements!");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                    }
                }
                return _intensityDistribution_GP;
            }
        }
        #endregion

        /// <summary>
        /// Übernimmt Bereich, Einheiten, Extremwerte und Daten eines Grids in dieses Kommando
        /// </summary>
        /// <param name="grid">Datenbasis für das zu importierende Grid</param>
        public void ImportGrid(GridData grid)
        {
            // Takes the grid's name, time, bounds and steps as this command's ranges and marks the
            // command done. It then copies the grid's extrema and stores the grid packed in Data.
            // Positions are always set to degrees, and the result unit is derived from the grid's
            // own unit.
            Name = grid.Name;
            DateTime = grid.DateTime;
            FromH = grid.XMin;
            ToH = grid.XMax;
            FromV = grid.YMin;
            ToV = grid.YMax;
            StepH = grid.XStep;
            StepV = grid.YStep;
            PositionUnit = UnitDegPerc.unitDeg;
            ResultUnit = UnitType.getUnit(grid.Unit);
            Distance = grid.Distance;
            State = CommandState.csDone;

            float h_min, v_min;
            // GetMax and GetMin return the extreme value and give its H and V position through the
            // out parameters. The same two locals are reused for both calls.
            maxValue = grid.GetMax(out h_min, out v_min);
            maxHPosition = h_min;
            maxVPosition = v_min;

            minValue = grid.GetMin(out h_min, out v_min);
            minHPosition = h_min;
            minVPosition = v_min;

            // Packing is the last step. m_Grid is left as it was, so readers such as _Length and
            // GetScanData unpack Data again rather than using the grid passed in.
            Data = grid.Pack();
        }

        #region Construction
        /// <summary>
        /// Passes the parent on to MeasureCommand. The range, speed and data properties are created
        /// lazily on first access.
        /// </summary>
        public Area(IComplexProperty parent) : base(parent)
        {
        }

        #endregion




        /// <summary>
        /// Gets or sets the h range.
        /// </summary>
        /// <value>
        /// The h range.
        /// </value>
        public FloatRange HRange
        {
            // Each read builds a new FloatRange from FromH, ToH and StepH, so changing the
            // returned object does not change the command. Assign a whole range to update all
            // three values.
            get
            {
                return new FloatRange(FromH, ToH, StepH);
            }
            set
            {
                FromH = value.From;
                ToH = value.To;
                StepH = value.Step;
            }
        }

        /// <summary>
        /// V counterpart of HRange: it is built fresh from FromV, ToV and StepV on each read, and
        /// the setter writes all three properties.
        /// </summary>
        public FloatRange VRange
        {
            get
            {
                return new FloatRange(FromV, ToV, StepV);
            }
            set
            {
                FromV = value.From;
                ToV = value.To;
                StepV = value.Step;

            }
        }
        /// <summary>
        /// After the base reset, drops the stored blob and the cached m_Grid. The visited set is
        /// handed on to the base implementation.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = default)
        {
            base.Reset(visited);

            Data = BlobData.Empty;
            m_Grid = null;

        }

        /// <summary>
        /// Führt die Goniometervermesssung mit diesem Kommando durch.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            // Only an ILaborGoniometer can run an area scan. Any other laboratory gets csError
            // back at once, and neither StartExecuting nor StopExecuting is called.
            ILaborGoniometer gonio = labor as ILaborGoniometer;
            if (gonio == null) return CommandState.csError;

            // When StartExecuting refuses, nothing is measured, and StopExecuting below still
            // reports the outcome.
            if (StartExecuting(gonio))
            {
                // The four checks below reject a scan when either step is below about 0.01, or
                // when an axis spans less than two steps. For example, FromH -10 and ToH 10 pass
                // with StepH 5 (20 >= 10) but fail with StepH 15 (20 < 30). Each axis therefore
                // needs at least three sample positions.
                bool scan_ok = true;

                // Ist die horizontale Schrittweite 0, wird abgebrochen
                if (Math.Abs(StepH) < 0.009999) scan_ok = false;

                // If the range is less than the steps, no OK
                if (Math.Abs(ToH - FromH) < Math.Abs(2 * StepH)) scan_ok = false;

                // Ist die vertikale Schrittweite 0, wird abgebrochen
                if (Math.Abs(StepV) < 0.009999) scan_ok = false;

                // If the range is less than the steps, no OK
                if (Math.Abs(ToV - FromV) < Math.Abs(2 * StepV)) scan_ok = false;

                // A rejected range skips the device entirely and ends as csAbort through the
                // m_Grid == null branch further down.
                if (scan_ok)
                {
                    // The Range and Speed properties are handed to the goniometer before the
                    // measurement starts.
                    _SetLocalRange(gonio, Range);
                    _CheckSpeed(gonio, _prop_Speed);

                    // The handler is attached only for the duration of _MeasureArea. Partial scans
                    // reported by the goniometer are forwarded through OnNewData while measuring,
                    // and repeated executions do not add a second handler.
                    gonio.OnNewAreaScan += OnNewAreaScan;
                    // The result must be a ResultData. Any other type yields null, and m_Grid is
                    // then not assigned by this call.
                    var res = gonio._MeasureArea(FromH, FromV, ToH, ToV, StepH, StepV, Speed) as TORDAVAN.General.ResultData;
                    gonio.OnNewAreaScan -= OnNewAreaScan;

                    if (res != null)
                    {
                        m_Grid = res.Data as GridData;
                        // DeviceDistance and DeviceUnit record what the device reported,
                        // independent of the Scope applied below.
                        DeviceDistance = res.Distance;

                        DeviceUnit = UnitType.getUnit(res.Unit);

                        // The final notification carries no single scan, only the complete grid.
                        OnNewData?.Invoke(this, new Tuple<ScanData, GridData>(null, m_Grid));
                    }
                }
                else
                {
                    m_Grid = null;
                }

                // The extrema come from a copy of the grid built with the goniometer Scope, and
                // SetResultUnit receives the same Scope. Data, however, packs m_Grid itself.
                if (m_Grid != null)
                {
                    if (m_Grid.Count > 0)
                    {
                        GridData grid = new GridData(m_Grid, gonio.Scope);
                        SetResultUnit(gonio.Scope);
                        float h_min, v_min, h_max, v_max;
                        minValue = grid.GetMin(out h_min, out v_min);
                        minHPosition = h_min;
                        minVPosition = v_min;

                        maxValue = grid.GetMax(out h_max, out v_max);
                        maxHPosition = h_max;
                        maxVPosition = v_max;
                        // Update before packing, so all information is available in block
                        m_Grid.UpdateMinMax();

                        Data = m_Grid.Pack();
                        // Only a non-empty grid reaches csDone. An empty one logs a warning and
                        // leaves m_ExecuteState unchanged here.
                        m_ExecuteState = CommandState.csDone;
                    }
                    else
                    {
                        Log.Warn("m_Grid.Count<=0");
                    }
                }
                else
                {
                    // Having no grid, whether from the range checks or from an unusable result, is
                    // reported as an abort.
                    m_ExecuteState = CommandState.csAbort;
                }
            }

            // Reached after both outcomes of StartExecuting. Its return value is the command's
            // final state.
            return StopExecuting(labor);
        }
        /// <summary>
        /// Relays each intermediate area scan from the goniometer to this command's subscribers,
        /// keeping the goniometer as sender.
        /// </summary>
        private void OnNewAreaScan(object sender, Tuple<ScanData, GridData> e)
        {
            OnNewData?.Invoke(sender, e);
        }

        /// <summary>
        /// An area is always drawn as one graphic.
        /// </summary>
        public override bool IsSingleGraphic()
        {
            return true;
        }

        /// <summary>
        /// Unpacks Data without a Scope into m_Grid and returns the number of lines in the chosen
        /// Direction. That is XCount when vertical, YCount otherwise, and 0 when there is no grid.
        /// A grid with XCount 5 and YCount 3 gives 5 for Vertical and 3 for any other direction.
        /// </summary>
        public virtual int _Length()
        {
            m_Grid = BlockData.TryUnpack(Data, null) as GridData;
            if (m_Grid == null) return 0;
            return Direction.Equals(UserClient.Datatypes.Direction.Vertical) ? m_Grid.XCount : m_Grid.YCount;
        }
        /// <summary>
        /// True only when Direction equals Direction.Vertical; any other value counts as
        /// horizontal.
        /// </summary>
        public bool _Vertical()
        {
            return Direction.Equals(UserClient.Datatypes.Direction.Vertical);
        }

        /// <summary>
        /// Unlike _Length, unpacks with this command's Scope. The grid is cached in m_Grid, and the
        /// line at position at along direction is returned, or null when Data holds no grid.
        /// </summary>
        public ScanData GetScanData(ObjectID direction, float at)
        {
            m_Grid = BlockData.TryUnpack(Data, Scope) as GridData;
            if (m_Grid == null) return null;
            return m_Grid.GetLine(direction, at);
        }

        #region Value2String Functions
        protected virtual string _m_GetName(int index, string format, bool blankwhenzero)
        {
            // Names are one-based, so index 0 gives "Scan 1". Neither format nor blankwhenzero
            // affects the result.
            return $"Scan {index + 1}";
        }

        protected virtual string _m_GetType(int index, string format, bool blankwhenzero)
        {
            // Fixed text, whatever the index.
            return string.Format("ScanPoint");
        }

        protected virtual string _m_GetUnit(int index, string format, bool blankwhenzero)
        {
            // Resolves the grid's unit through the repository and returns the name of its object
            // value, or empty text when no unit object is found. m_Grid must already be set, for
            // example by _Length or GetScanData, because it is read here without unpacking.
            ObjectID unit = UnitType.getUnit(m_Grid.Unit);
            var unitProp = _Repository.TryGetObject(unit);
            if (unitProp != null)
            {
                return ((IComplexProperty)unitProp).ObjectValue.Name;
            }
            return "";
        }

        protected virtual string _m_GetPassed(int index, string format, bool blankwhenzero)
        {
            // Always reports passed, whatever the index.
            return string.Format("i.O.");
        }

        /// <summary>
        /// Turns one property into text according to its underlying type. float,
        /// ExpressionValue&lt;float&gt; and int get number formatting, any other type uses its
        /// property type's _ToString, and a null property gives "??".
        /// </summary>
        protected string _m_GetFieldValue(IPropertyBase prop, string format, bool blankwhenzero)
        {
            if (prop != null)
            {
                if (prop.PropertyType._UnderlyingType == typeof(float))
                {
                    IValueProperty<float> floatprop = prop as IValueProperty<float>;
                    // The rounding digits are taken from the format as the characters after the
                    // last '.', so "0.000" gives 5 - 2 = 3. An empty format, or one ending in '.',
                    // keeps the default of 6.
                    int fractionaldigits = 6;
                    if (!string.IsNullOrEmpty(format))
                    {
                        fractionaldigits = format.Length - (format.LastIndexOf('.') + 1);
                        if (fractionaldigits <= 0) fractionaldigits = 6;
                    }
                    if (floatprop != null)
                    {
                        // (Replace NaN by zero)
                        float v = float.IsNaN(floatprop.Value) ? 0 : floatprop.Value;

                        // (Not if zero)
                        if (!blankwhenzero || (0.000001 < Math.Abs(v)))
                        {
                            // NaN has already become 0. With blankwhenzero, any magnitude up to
                            // 0.000001 prints as empty text. Otherwise the value is rounded and
                            // formatted, so 3.14159 with "0.000" gives "3.142".
                            return $"{Math.Round(v, fractionaldigits).ToString(format)}";
                        }

                        // (Show nothing)
                        else
                        {
                            return "";
                        }
                    }
                }
                else if (prop.PropertyType._UnderlyingType == typeof(ExpressionValue<float>))
                {
                    int fractionaldigits = 6;
                    if (!string.IsNullOrEmpty(format))
                    {
                        fractionaldigits = format.Length - (format.LastIndexOf('.') + 0);
                        if (fractionaldigits <= 0) fractionaldigits = 6;
                    }
                    // NaN replacement and blanking follow the float branch, applied to the
                    // expression's evaluated Result.
                    IValueProperty<ExpressionValue<float>> floatprop = prop as IValueProperty<ExpressionValue<float>>;
                    if (floatprop != null)
                    {
                        // (Replace NaN by zero)
                        float v = float.IsNaN(floatprop.Value.Result) ? 0 : floatprop.Value.Result;

                        // (Not if zero)
                        if (!blankwhenzero || (0.000001 < Math.Abs(v)))
                        {
                            return $"{Math.Round(v, fractionaldigits).ToString(format)}";
                        }
                        // (Show nothing)
                        else
                        {
                            return "";
                        }
                    }
                }
                else if (prop.PropertyType._UnderlyingType == typeof(int))
                {
                    // Integers are written without the format. Zero becomes empty text only when
                    // blankwhenzero is set.
                    IValueProperty<int> intprop = prop as IValueProperty<int>;
                    if (intprop != null)
                    {
                        // (Not if zero)
                        if (!blankwhenzero || (0 < Math.Abs(intprop.Value)))
                        {
                            return intprop.Value.ToString();
                        }
                        // (Show nothing)
                        else
                        {
                            return "";
                        }
                    }
                }
                // complex-types here
                else
                {
                    // Any other type, complex ones included, is formatted by its property type,
                    // and format and blankwhenzero are not passed on.
                    return prop.PropertyType._ToString(prop);
                }
            }

            // Also reached when a float, expression or int property does not implement the
            // matching IValueProperty interface.
            return "??";
        }


        public virtual string _ToString(string tag, int index, string format, bool blankwhenzero)
        {
            // The fixed tags are matched case-insensitively through ToUpper. Any other tag is
            // looked up as a field name with its original spelling and formatted by
            // _m_GetFieldValue. A tag that is neither gives "??".
            switch (tag.ToUpper())
            {
                case "NAME": return _m_GetName(index, format, blankwhenzero);
                case "TYPE": return _m_GetType(index, format, blankwhenzero);
                case "UNIT": return _m_GetUnit(index, format, blankwhenzero);
                case "PASSED": return _m_GetPassed(index, format, blankwhenzero);

                default:
                    {
                        if (_ComplexType._FieldNameTable.ContainsKey(tag))
                        {
                            return _m_GetFieldValue(_Property[tag], format, blankwhenzero);
                        }
                    }
                    break;
            }

            return "??";
        }
        #endregion

        /// <summary>
        /// Reports the value at the centre of worldRect. Both centre coordinates are rounded to two
        /// decimals (X 10 with Width 4 gives 12.00), and the grid is interpolated at that point.
        /// m_Grid is unpacked with Scope only when no grid is cached yet.
        /// </summary>
        public override string GetInfo(RectangleF worldRect)
        {
            if (m_Grid == null) m_Grid = BlockData.TryUnpack(Data, Scope) as GridData;
            var x = (float)Math.Round((worldRect.X + worldRect.Width / 2), 2);
            var y = (float)Math.Round((worldRect.Y + worldRect.Height / 2), 2);

            var localvalue = Grid.InterpolatedValueAt(x, y);

            // returns a string
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("X = ").Append(x.ToString("0.00")).Append("\r\n");
            sb.Append("Y = ").Append(y.ToString("0.00")).Append("\r\n");
            // The unit label comes from ResultUnit, not from the grid's own unit.
            sb.Append(UnitType.getUnitString(ResultUnit)).Append(" = ").Append(localvalue);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the grid between &lt;Area&gt; tags: first the six bounds, then one text line per
        /// grid row from row 0 upward, with each value followed by ';'.
        /// </summary>
        public override void _ExportCSV(ExportCSVcontext context)
        {
            var grid = BlockData.TryUnpack(Data, Scope) as GridData;
            if (grid != null)
            {

                // (Flächenfaktor)
                double f;
                // Luminous intensity values are multiplied by Distance squared before writing, so
                // Distance 25 gives a factor of 625. Every other unit is written unchanged.
                switch (grid.Unit)
                {
                    case TORDAVAN.General.Result.ResultUnit.LuminousIntensity: f = grid.Distance * grid.Distance; break;
                    default: f = 1; break;
                }

                context.WriteLine($"<Area>");
                context.WriteFloat("alpha min", grid.XMin);
                context.WriteFloat("alpha max", grid.XMax);
                context.WriteFloat("alpha increment", grid.XStep);
                context.WriteFloat("beta min", grid.YMin);
                context.WriteFloat("beta max", grid.YMax);
                context.WriteFloat("beta increment", grid.YStep);

                StringBuilder sb = new StringBuilder();
                for (int y = 0; y < grid.YCount; y++)
                {
                    sb.Length = 0;
                    for (int x = 0; x < grid.XCount; x++)
                    {
                        // Scientific notation with four decimals, formatted with nfi_de. The grid
                        // is indexed [row, column], so y selects the V row and x the H column.
                        sb.Append((grid[y, x] * f).ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_de)).Append(";");
                    }
                    context.WriteLine(sb.ToString());
                }
                context.WriteLine($"</Area>");
            }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <param name="positionTypeID">The position type identifier.</param>
        /// <returns>Result.ResultPos</returns>
        public override TORDAVAN.General.Result _GetPosition(ObjectID positionTypeID)
        {
            // A position the base class can supply takes priority. Otherwise the centre of both
            // ranges is returned, so H -20..20 and V 0..10 give (0, 5).
            var res = base._GetPosition(positionTypeID);
            if (res == null)
            {
                var centerH = (this.FromH + this.ToH) / 2;
                var centerV = (this.FromV + this.ToV) / 2;
                res = new TORDAVAN.General.ResultPosition(1, centerH, centerV);
            }
            return res;
        }

        /// <summary>
        /// Same bounds header as the CSV export, but between &lt;LSV&gt; and &lt;END LSV&gt;.
        /// Values are formatted through nfi_us and wrapped by context.MaxColumnCount rather than by
        /// grid row.
        /// </summary>
        public override void _ExportLSV(ExportLSVcontext context)
        {
            var grid = BlockData.TryUnpack(Data, Scope) as GridData;
            if (grid != null)
            {

                // (Flächenverteilung)
                double f = 1;
                switch (grid.Unit)
                {
                    // Luminous intensity is scaled by Distance squared, but never by less than 1:
                    // Distance 0.5 would give 0.25 and is raised to 1.
                    case TORDAVAN.General.Result.ResultUnit.LuminousIntensity:
                        f = grid.Distance * grid.Distance;
                        if (f < 1) f = 1;
                        break;
                    default: f = 1; break;
                }

                context.WriteLine($"<LSV>");
                context.WriteFloat("alpha min", grid.XMin);
                context.WriteFloat("alpha max", grid.XMax);
                context.WriteFloat("alpha increment", grid.XStep);
                context.WriteFloat("beta min", grid.YMin);
                context.WriteFloat("beta max", grid.YMax);
                context.WriteFloat("beta increment", grid.YStep);

                StringBuilder sb = new StringBuilder();

                // count numbers the values on the current output line. When the next value would
                // exceed MaxColumnCount, the line is written and counting restarts at 1. With
                // MaxColumnCount 3 and seven values, the lines hold 3, 3 and 1 values, so output
                // lines need not line up with grid rows.
                int count = 0;
                for (int y = 0; y < grid.YCount; y++)
                {
                    for (int x = 0; x < grid.XCount; x++)
                    {
                        count++;
                        if (context.MaxColumnCount < count)
                        {
                            context.WriteLine(sb.ToString());
                            sb.Length = 0;
                            count = 1;
                        }
                        sb.Append((grid[y, x] * f).ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));
                    }
                }
                // Writes the last, partly filled line. An empty grid leaves count at 0, and no
                // value line is written.
                if (0 < count) context.WriteLine(sb.ToString());
                context.WriteLine($"<END LSV>");
            }
        }

        /// <summary>
        /// Writes the grid to a new worksheet named after the command. A valid dedicatedObjectID
        /// for another object returns true without writing anything. A null context or grid, or a
        /// failed sheet creation, returns false.
        /// </summary>
        public bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
        {
            if (dedicatedObjectID.IsValid() && !dedicatedObjectID.Equals(ObjectID))
            {
                return true;
            }

            var grid = BlockData.TryUnpack(Data, Scope) as GridData;
            if (context == null || grid == null)
            {
                return false;
            }

            IXLWorksheet sheet = context.NewWorkSheet(Name, false);
            if (sheet == null)
            {
                return false;
            }
            int sheetrow = 1;
            int sheetcolumn = 1;

            // Cell (1,1) labels the corner. The H angles go across row 1 and the V angles down
            // column 1, and the "0.00" number format covers both headers and values.
            sheet.Cell(sheetrow, sheetcolumn).SetValue("V/H");
            var valueRange = sheet.Range(sheetrow, sheetcolumn, grid.YCount + 1, grid.XCount + 1);
            valueRange.Style.NumberFormat.Format = "0.00";
            // H headers start at XMin and grow by XStep per column.
            float angle = grid.XMin;


            for (int i = 0; i < grid.XCount; i++)
            {
                sheetcolumn++;
                sheet.Cell(sheetrow, sheetcolumn).SetValue(angle);
                angle += grid.XStep;
            }

            // Rows are written from the top angle YMax downwards, so the first data row is grid
            // row YCount - 1. With YCount 3, sheet row 2 holds grid row 2 at YMax, and sheet row 4
            // holds grid row 0 at YMax - 2 * YStep.
            float vangle = grid.YMax;
            for (int y = grid.YCount; y > 0; y--)
            {
                sheetrow++;
                sheetcolumn = 1;
                sheet.Cell(sheetrow, sheetcolumn).SetValue(vangle);
                for (int x = 0; x < grid.XCount; x++)
                {
                    sheetcolumn++;
                    // Values are written as stored, without the Distance factor that the CSV and
                    // LSV exports apply.
                    sheet.Cell(sheetrow, sheetcolumn).SetValue(grid[y - 1, x]);
                }
                vangle -= grid.YStep;
            }

            context.CloseWorkSheet(); // (Schließt den Workingsheet)

            return true;
        }
        #region Import Functions


        public override void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)
        {
            // The base import runs first, and ATF commands other than LimesATFprogramline stop
            // here. Ranges, name, limits, unit and speed are copied, and a PCode containing "Y"
            // makes the command vertical. Without result angles and values, the command keeps
            // these settings but gets no data, and its State is not changed.
            base._ImportLimesATF(context, atfCommand);

            LimesATFprogramline command = atfCommand as LimesATFprogramline;
            if (command == null) return;

            Name = command.PName;
            this.FromH = command.PX1;
            this.ToH = command.PX2;
            this.StepH = command.PX3;
            this.FromV = command.PY1;
            this.ToV = command.PY2;
            this.StepV = command.PY3;
            bool isVertical = false;
            if (command.PCode.Contains("Y"))
            {
                this.Direction = UserClient.Datatypes.Direction.Vertical;
                isVertical = true;
            }
            else
            {
                this.Direction = UserClient.Datatypes.Direction.Horizontal;
                isVertical = false;
            }

            // Limits are stored as expression text built from the numeric ATF values.
            this.lowerLimitSpec.Expression = command.PMin.ToString();
            this.upperLimitSpec.Expression = command.PMax.ToString();
            this.ResultUnit = context.atfUnit(command.PUnit);
            this.Speed = ScanSpeed.GetSpeed(command.PSpeed);
            var result = command.Result;
            if (result == null || result.Angles == null || result.Values == null) return;
            var backwards = isVertical ? this.ToH < this.FromH : this.ToV < this.FromV;
            var grid = new GridData(FromH, ToH, StepH, FromV, ToV, StepV, backwards, context.LimesATF.Sample.TestDistance, UnitType.getUnit(ResultUnit));
            grid.ResetLines();
            int i = 0;
            // Result values arrive as one flat array. For a vertical command, the next _NV values
            // form one vertical line for each H angle, so with _NV 4 the first H angle gets values
            // 0..3 and the second gets 4..7. Horizontal works the same way per V angle, using _NH
            // values.
            if (isVertical)
            {
                var vValues = new float[result.Angles._NV];
                foreach (float h in result.Angles._Hangles)
                {
                    for (int j = 0; j < result.Angles._NV; j++)
                    {
                        vValues[j] = result.Values._Values[i + j];
                    }
                    grid.SetLine(h, vValues);
                    i += result.Angles._NV;
                }
            }
            else
            {
                var hValues = new float[result.Angles._NH];
                foreach (float v in result.Angles._Vangles)
                {
                    for (int j = 0; j < result.Angles._NH; j++)
                    {
                        hValues[j] = result.Values._Values[i + j];
                    }
                    grid.SetLine(v, hValues);
                    i += result.Angles._NH;
                }
            }
            // The extrema are read from the grid after UpdateMinMax; then the grid is packed and
            // the command is marked done.
            grid.UpdateMinMax();
            this.minHPosition = grid.MinX;
            this.minVPosition = grid.MinY;
            this.minValue = grid.MinValue;
            this.maxHPosition = grid.MaxX;
            this.maxVPosition = grid.MaxY;
            this.maxValue = grid.MaxValue;
            Data = grid.Pack();
            this.State = CommandState.csDone;
        }

        public override void _ImportClipper(ImportClipperContext context)
        {
            // A null context is ignored entirely, including the base import. The step values are
            // divided by 100, so X_STEP 50 becomes a step of 0.5.
            if (context != null)
            {
                base._ImportClipper(context);
                FromH = context.GetFloat("X_0");
                ToH = context.GetFloat("X1_0");
                FromV = context.GetFloat("Y_0");
                ToV = context.GetFloat("Y1_0");
                StepH = context.GetFloat("X_STEP") / 100;
                StepV = context.GetFloat("Y_STEP") / 100;

            }
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, wenn der graph von der OA-Datenbank geladen wird
        /// </summary>
        /// <param name="context"></param>
        public override void _CompleteOAimport(ImportOAContext context)
        {
            // Unpacks Data with Scope into m_Grid and refreshes the command's extrema from it.
            // Nothing changes when there is no grid or when IsFilled reports it as not filled.
            m_Grid = BlockData.TryUnpack(Data, Scope) as GridData;
            if (m_Grid == null || !m_Grid.IsFilled())
            {
                return;
            }
            float max_h, max_v, min_h, min_v;
            minValue = m_Grid.GetMin(out min_h, out min_v);
            minHPosition = min_h;
            minVPosition = min_v;

            maxValue = m_Grid.GetMax(out max_h, out max_v);
            maxHPosition = max_h;
            maxVPosition = max_v;
            Log.Info("Area-Blob Imported: " + FullPath());
        }
        #endregion

        #region ICommandTypeFilterTarget Support
        bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
        {
            // Membership in a CommandTypeFilter is the filter's IncludeArea flag, and the setter
            // below writes the same flag.
            return filter.IncludeArea;
        }

        void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludeArea = isIncluded;
        }

        #endregion
        public override sealed void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            // Sealed, so derived commands cannot change validation. Only the four range bounds go
            // through the validation context; steps, speed and data are not checked here.
            var validator = laboratory.GetValidationContext(this);
            validator.ValidateH(FromH);
            validator.ValidateH(ToH);
            validator.ValidateV(FromV);
            validator.ValidateV(ToV);
            
        }
        #region IConvertCommand<S,T> Support
        // (Value to target unit if necessary)
        private TORDAVAN.General.Result MeasureIntensityDistribution(float h, float v, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            // Samples the distribution through the three-argument overload. When targetScope !=
            // sourceScope, a ResultPoint is translated into the target scope. An undefined target
            // unit or an invalid scope is only logged. Any exception, such as an angle outside the
            // distribution, is logged, and Result.Empty is returned instead.
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;

            try
            {
                if (targetScope.TargetUnit==TORDAVAN.General.Result.ResultUnit.Undefined)
                {
                    Log.Warn($"targetunit is {targetScope.TargetUnit}");
                }
                result = MeasureIntensityDistribution(h, v, relativezero);

                if (!targetScope.IsValid())
                {
                    Log.Warn($"Scope {targetScope} not valid");
                }
                if (targetScope != sourceScope)
                {
                    var res1 = result;
                    // Only point results can be translated. Anything else is returned unconverted,
                    // with a warning.
                    if (result is TORDAVAN.General.ResultPoint)
                        result = targetScope.Translate(result as TORDAVAN.General.ResultPoint);
                    else Log.Warn($"MeasureIntensityDistribution did not return a General.ResultPoint, so no unitconversion is performed!");
                    
                }
                else Log.Debug($"targetScope matches sourceScope");

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }



        private TORDAVAN.General.Result MeasureIntensityDistribution(float h, float v, float[] relativezero)
        {
            // Looks up one value with the offsets added. h + relativezero[0] must lie within the
            // polar angles and v + relativezero[1] within the azimuth angles, bounds included. The
            // result keeps the caller's h and v with this Scope's distance and unit: h 10 with
            // relativezero[0] 0.5 reads the source at 10.5 but reports H 10. Out-of-range angles
            // or a null distribution throw.
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;
            if (IntensityDistribution != null)
            {
                double value = 0;

                // Angles are rounded to angleroundingdecimals decimals before
                // lookup. The interpolation tuple is ordered (V, H), not (H, V).
                double inderpolationH = Math.Round(h + relativezero[0], angleroundingdecimals);
                double inderpolationV = Math.Round(v + relativezero[1], angleroundingdecimals);

                // AzimuthAngles is cast to AngleList to read its Min and Max; PolarAngles exposes
                // them directly.
                if (inderpolationH >= IntensityDistribution.PolarAngles.Min && inderpolationH <= IntensityDistribution.PolarAngles.Max && inderpolationV >= ((AngleList)IntensityDistribution.AzimuthAngles).Min && inderpolationV <= ((AngleList)IntensityDistribution.AzimuthAngles).Max)
                {
                    value = IntensityDistribution.Interpolate(new Tuple<double, double>(inderpolationV, inderpolationH), true);
                    result = new TORDAVAN.General.ResultPoint(1, Scope.TargetDistance, Scope.TargetUnit, h, v, (float)value);
                }
                else
                {
                    throw new Exception($"IntensityDistribution does not contain a value for {h}, {v}");
                }
            }
            else
            {
                throw new Exception("IntensityDistribution is null");
            }

            return result;
        }

        private TORDAVAN.General.Result MeasureIntensityDistribution(float h, float v)
        {
            // A fresh float[2] holds {0, 0}, so this samples without any offset.
            return MeasureIntensityDistribution(h, v, new float[2]);
        }

        /// <summary>
        /// Measures the specified target virtually by invoking the matching Measure overload
        /// </summary>
        /// <param name="target">The target.<see cref="Command"/></param>
        /// <returns>The result of the virtual measurement</returns>
        public TORDAVAN.General.Result Measure(Command target, float[] relativezero)
        {
            // Finds a public Measure method on this command's runtime type whose parameters are
            // the target's runtime type and float[], and invokes it. If the lookup finds nothing,
            // or resolves back to this Command overload (which would call itself), an empty result
            // is returned instead. Null, empty and negative-status results are logged but still
            // returned.
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;
            var type = target.GetType();

            var method = this.GetType().GetMethod("Measure", new System.Type[] { type, typeof(float[]) });

            if (method == null || method.GetParameters()[0].ParameterType == typeof(Command))
            {
                Log.Error($"No \"Measure\"-method found to invoke for target={type}");
                Log.Warn($"Measure of {target} of type {target.GetType()} is not supported so far");
                result = TORDAVAN.General.Result.Empty;
            }
            else
            {
                Log.Info($"Virtually measuring {target.GetType()} from {this.GetType()}");
                // Exceptions thrown inside the chosen overload are not caught here; they reach the
                // caller wrapped in a TargetInvocationException.
                result = (TORDAVAN.General.Result)method.Invoke(this, new object[] { target, relativezero });
            }

            if (result == null)
            {
                Log.Warn("no or invalid Measure result");
            }
            else if (result == TORDAVAN.General.Result.Empty)
            {
                Log.Warn("Empty result");

            }
            else if (result.Status<0)
                {
                Log.Warn($"result status {result.Status} < 0");
            }
            return result;
        }

        public TORDAVAN.General.Result MeasurePoint(float h, float v, float[] relativezero)
        {
            // Rounds h and v to angleroundingdecimals and interpolates at the rounded angles plus
            // relativezero. The result reports the rounded angles with this Scope's distance and
            // unit. IntensityDistribution must not be null here.
            var t_h = Math.Round(h, angleroundingdecimals);
            var t_v = Math.Round(v, angleroundingdecimals);
            var value = InterpolatePoint(t_h, t_v, relativezero);
            var point = new TORDAVAN.General.ResultPoint(1, Scope.TargetDistance, Scope.TargetUnit, (float)t_h, (float)t_v, (float)value);
            return point;
        }

        public double InterpolatePoint(double h, double v, float[] relativezero)
        {
            // Uses a stored sample when the shifted (v, h) key exists exactly, and interpolates
            // otherwise. The key is ordered (V, H), and the offsets are added here, after any
            // rounding the caller did.
            if (IntensityDistribution.ContainsValue(new Tuple<double, double>(v + relativezero[1], h + relativezero[0])))
                return IntensityDistribution[v + relativezero[1], h + relativezero[0]];
            return IntensityDistribution.Interpolate(new Tuple<double, double>(v + relativezero[1], h + relativezero[0]), false);
        }

        public TORDAVAN.General.Result Measure(Point target, float[] relativezero)
        {
            // Returns Result.Empty when there is no distribution, or when the point shifted by
            // relativezero lies outside this area. Otherwise it does the same
            // exact-or-interpolated lookup as InterpolatePoint on the rounded target angles, and
            // reports those rounded angles.
            if (IntensityDistribution == null) return TORDAVAN.General.Result.Empty;
            if (!MatchingHelper.Contains((IHaveAreaInterval)this, (IHaveAreaInterval)target, relativezero)) return TORDAVAN.General.Result.Empty;
            var t_h = Math.Round(target.H, angleroundingdecimals);
            var t_v = Math.Round(target.V, angleroundingdecimals);
            var value = 0.0;
            if (IntensityDistribution.ContainsValue(new Tuple<double, double>(t_v + relativezero[1], t_h + relativezero[0])))
                value = IntensityDistribution[t_v + relativezero[1], t_h + relativezero[0]];
            else
                value = IntensityDistribution.Interpolate(new Tuple<double, double>(t_v + relativezero[1], t_h + relativezero[0]), false);

            var result = new TORDAVAN.General.ResultPoint(1, Scope.TargetDistance, Scope.TargetUnit, (float)t_h, (float)t_v, (float)value);
            return result;
        }

        public TORDAVAN.General.Result Measure(Area target, float[] relativezero)
        {
            // Resamples this area onto the target's H and V ranges. If the target window is not
            // contained, target.State is set to csError and Result.Empty is returned. Without a
            // distribution, a warning is logged and Result.Empty is returned. Each row becomes a
            // ScanData line of the result grid, returned as ResultData in the target scope's
            // distance and unit.
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;
            Scope sourceScope = this.Scope;
            Scope targetScope = target.Scope;

            var targetDistance = targetScope.TargetUnit == TORDAVAN.General.Result.ResultUnit.Angle
                ? targetScope.TargetDistance
                : targetScope.TargetDistance;

            if (MatchingHelper.Contains((IHaveAreaInterval)this, (IHaveAreaInterval)target, relativezero))
            {
                // Prepare data structure
                var grid = new GridData(target.HRange, target.VRange, targetScope.TargetDistance, targetScope.TargetUnit);
                if (IntensityDistribution != null)
                {
                    bool backwards = false;
                    List<float> totalvalues = new List<float>();

                    // Sample angles are computed once and rounded: V from -5 with step 0.1 gives
                    // -4.7 at i = 3 after rounding to three decimals, even if the float product
                    // comes out slightly off.
                    float[] vangles = new float[grid.YCount];
                    for (int i = 0; i < grid.YCount; i++) //for all rows...
                    {
                        vangles[i] = (float)Math.Round(target.VRange.From + i * target.VRange.Step, angleroundingdecimals); //...create vangle and store for later
                    }
                    float[] hangles = new float[grid.XCount];
                    for (int j = 0; j < grid.XCount; j++) //for all columns...
                    {
                        hangles[j] = (float)Math.Round(target.HRange.From + j * target.HRange.Step, angleroundingdecimals); //...create hangle and store for later
                    }

                    float maxValue = 0;
                    float maxH = 0;
                    float maxV = 0;

                    for (int i = 0; i < grid.YCount; i++)  //rows (always includes ZERO)             
                    {
                        float v = vangles[i];

                        List<float> values = new List<float>();

                        for (int j = 0; j < grid.XCount; j++) //columns (h)
                        {
                            float h = hangles[j];
                            // Each interpolated source value is multiplied by the factor the
                            // target scope gives for the source distance and unit at that angle,
                            // so the scale between the two scopes is applied point by point.
                            float ivalues = (float)InterpolatePoint(h, v, relativezero);
                            float localfactor = targetScope
                                .UnitFactor(sourceScope.TargetDistance, sourceScope.TargetUnit, h, v);
                            float localvalues = ivalues * localfactor;
                            if (localvalues > maxValue)
                            {
                                maxValue = localvalues;
                                maxH = h;
                                maxV = v;
                            }


                            values.Add(localvalues);
                        }

                        // Rows are stored as horizontal lines at angle v, never marked backwards.
                        // Each row's min and max are updated before it is added to the grid.
                        var scan = new ScanData(target.HRange.From, target.HRange.To, v, target.HRange.Step, backwards, targetScope.TargetDistance, targetScope.TargetUnit);
                        scan.Set(values);
                        scan.UpdateMinMax();
                        grid.SetLine(scan);
                        totalvalues.AddRange(values);
                    }
                    grid.UpdateMinMax();
                    result = new TORDAVAN.General.ResultData(1, grid.Distance, grid.Unit, grid);

                    totalvalues = null;
                    GC.Collect();

                }
                else
                {
                    Log.Warn($"Measure(Area target, float[] relativezero): this.IntensityDistribution == {this.IntensityDistribution} & this.Data == {this.Data}");
                    return TORDAVAN.General.Result.Empty;
                }
            }
            else
            {
                target.State = CommandState.csError;
            }
            return result;
        }

        public TORDAVAN.General.Result Measure(CameraGrid target, float[] relativezero)
        {
            // Samples like Measure(Area), but point by point. MeasurePoint reads the source in
            // this Scope, and targetScope.Translate converts each point, whose E value becomes the
            // grid entry. A target distance of 0 is replaced by a scope with the same unit and
            // distance but geometry Undefined. Without a distribution the result stays
            // Result.Empty, and an uncontained target gets csError.
            Scope sourceScope = this.Scope;
            Scope targetScope = target.Scope;

            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;

            if (targetScope.TargetDistance == 0)
            {
                targetScope = new Scope(targetScope.TargetUnit, targetScope.TargetDistance, Scope.GeometryType.Undefined);
            }

            // check if command source area contains command target area
            if (MatchingHelper.Contains((IHaveAreaInterval)this, (IHaveAreaInterval)target, relativezero))
            {

                var grid = new GridData(target.HRange, target.VRange, targetScope.TargetDistance, targetScope.TargetUnit);

                if (IntensityDistribution != null)
                {

                    bool backwards = false;
                    List<float> totalvalues = new List<float>();

                    for (int i = 0; i < grid.YCount; i++)
                    {
                        // Angles are not rounded here, because MeasurePoint rounds them before the
                        // lookup.
                        var v = target.VRange.From + i * target.VRange.Step;

                        var scanvalues = new List<float>();

                        for (int j = 0; j < grid.XCount; j++)
                        {
                            var h = target.HRange.From + j * target.HRange.Step;

                            // MeasurePoint has no null check of its own; the IntensityDistribution
                            // check above covers it.
                            var res = (TORDAVAN.General.ResultPoint)MeasurePoint(h, v, relativezero);
                            var localres = targetScope.Translate(res);

                            scanvalues.Add(localres.E);
                        }

                        var scan = new ScanData(target.HRange.From, target.HRange.To, v, target.HRange.Step, backwards, targetScope.TargetDistance, targetScope.TargetUnit);
                        scan.Set(scanvalues);
                        scan.UpdateMinMax();
                        grid.SetLine(scan);
                        totalvalues.AddRange(scanvalues);

                    }
                    grid.UpdateMinMax();
                    result = new TORDAVAN.General.ResultData(1, targetScope.TargetDistance, targetScope.TargetUnit, grid);

                    totalvalues = null;

                    GC.Collect();
                }
            }
            else
            {

                target.State = CommandState.csError;
            }
            return result;
        }

        public TORDAVAN.General.Result Measure(Maximum target, float[] relativezero)
        {
            // Finds the extrema inside the target window. The distribution is cropped to the
            // window shifted by relativezero, with the azimuth (V) bounds first and the polar (H)
            // bounds second. The max and min values and positions are written into the target with
            // the offsets taken off again, and the returned result is a Point measurement at that
            // maximum. An uncontained window or a null distribution returns Result.Empty.
            if (!MatchingHelper.Contains((IHaveAreaInterval)this, (IHaveAreaInterval)target, relativezero)) return TORDAVAN.General.Result.Empty;
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;
            if (IntensityDistribution == null) return TORDAVAN.General.Result.Empty;
            var maxima = CropOperators.CropAzimuthAndPolar(IntensityDistribution, target.FromV + relativezero[1],
                target.ToV + relativezero[1], target.FromH + relativezero[0], target.ToH + relativezero[0]);
            var maxval = maxima.Maximum;
            var maxstruct = new Maximum.ValuePoint()
            {
                H_Pos = (float)maxima.MaxAngles.Item2,
                V_Pos = (float)maxima.MaxAngles.Item1,
                M_Val = (float)maxima.Maximum
            };
            target.maxValue = (float)maxima.Maximum;
            target.maxResult = (float)maxima.Maximum;
            // Item1 of each angle tuple is V and Item2 is H, following the (azimuth, polar) order
            // of the crop bounds.
            target.maxHPosition = (float)maxima.MaxAngles.Item2 - relativezero[0];
            target.maxVPosition = (float)maxima.MaxAngles.Item1 - relativezero[1];

            target.minValue = (float)maxima.Minimum;
            target.minResult = (float)maxima.Minimum;
            target.minHPosition = maxima.MinPosition.Item2 - relativezero[0];
            target.minVPosition = maxima.MinPosition.Item1 - relativezero[1];
            // The temporary Point is created in the local temp repository at the maximum position
            // without offset. Measure adds relativezero again, so with relativezero[0] 1 and a
            // maximum at polar angle 11, the Point has H 10 and is read at 11.
            var points = ((IObjectAccess)_Repository.LocalTempRepository).Create<Point>();
            points.H = (float)maxima.MaxAngles.Item2 - relativezero[0];
            points.V = (float)maxima.MaxAngles.Item1 - relativezero[1];
            result = Measure(points, relativezero);

            return result;
        }

        public TORDAVAN.General.Result Measure(Scan target, float[] relativezero)
        {
            // Samples one line. For a vertical target, H is target.At and V runs from From to To;
            // for a horizontal target it is the other way round. An invalid target scope is only
            // logged. Result.Empty is returned without a distribution, or when the line shifted by
            // relativezero lies outside this area (logged at info level).
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;

            var t_scope = target.Scope;
            if (!t_scope.IsValid()) Log.Warn("targetscope is not valid");
            var s_scope = Scope;

            if (IntensityDistribution == null)
            {
                Log.Warn("No IntensityDistribution present as interpolation source");
                return result;
            }

            if (MatchingHelper.Contains((IHaveAreaInterval)this, (IHaveAreaInterval)target, relativezero))
            {
                if (target.Step <= 0)
                { // blanket fix for 0 step sizes, use some small positive value as increment
                    Log.Info($"A target step of 0 is not supported. Automatical corrected to 0.01");
                    // The corrected step is stored on the target, so the target command keeps 0.01
                    // after this call.
                    target.Step = 0.01f;
                }

                FloatRange range =
                    new FloatRange(target.From, target.To, target.Step);

                ScanData scan = null;
                if (target.Vertical)
                {
                    scan = new ScanData(range, target.At, true, target.Scope.TargetDistance, target.Scope.TargetUnit);
                }
                else
                {
                    scan = new ScanData(range, target.At, false, target.Scope.TargetDistance, target.Scope.TargetUnit);
                }

                float stepSize = target.Step;
                // The sample count is (To - From) / step + 1, truncated, so From 0, To 10, step
                // 0.5 gives 21. For a descending line the count comes out negative (From 10, To 0,
                // step 0.5 gives -19), so the step is negated and the count recomputed as 21,
                // going downwards. From 10, To 9.5, step 1 truncates to 1 sample.
                int iterations = (int)((target.To - target.From) / stepSize) + 1;
                if (iterations < 0)
                {
                    stepSize *= -1;
                    iterations = (int)((target.To - target.From) / stepSize) + 1;
                }

                // Sample angles are rounded to as many decimals as Rounding.GetSigificantDigits
                // derives from the step's invariant-culture text, so that From + i * step carries
                // no float noise into the lookup.
                int decimalplaces = Rounding.GetSigificantDigits(stepSize.ToString(CultureInfo.InvariantCulture));

                List<float> values = new List<float>();

                for (int i = 0; i < iterations; i++)
                {
                    var step = (float)Math.Round((target.From + (i * stepSize)), (int)decimalplaces);
                    TORDAVAN.General.Result temp = TORDAVAN.General.Result.Empty;
                    if (target.Vertical)
                    {
                        // Each sample goes through the scope-aware overload, which logs an angle
                        // outside the distribution and returns Result.Empty for it.
                        temp = MeasureIntensityDistribution(target.At, step, relativezero, Scope,
                            target.Scope);
                    }
                    else
                    {
                        temp = MeasureIntensityDistribution(step, target.At, relativezero, Scope,
                            target.Scope);
                    }

                    var localtemp = t_scope.Translate((TORDAVAN.General.ResultPoint)temp);
                    values.Add(localtemp.E);
                }

                scan.Set(values);
                scan.UpdateMinMax();
                // The line is returned as ResultData with the scan's own distance and unit, which
                // were taken from the target scope.
                result = new TORDAVAN.General.ResultData(1, scan.Distance, scan.Unit, scan);


            }
            else
            {
                Log.Info($"{this} with H {FromH}..{ToH} and V {FromV}..{ToV} does not contain {target.GetType()} from {target.From} to {target.To} at {target.At}");
            }
            return result;
        }

        public TORDAVAN.General.Result Measure(Gradient target, float[] relativezero)
        {
            TORDAVAN.General.Result result = TORDAVAN.General.Result.Empty;

            // A Gradient is measured like a Scan, through the Scan overload.
            result = Measure((Scan)target, relativezero);

            return result;
        }
        #endregion IConvertCommand<S,T> Support

        #region IConvertCommand<S,T> CanConvert


        public List<MatchMessage> CanConvert(Area source, Area target, float[] relativezero)
        {
            // Rates how well this area can supply another area. Outside the source window only
            // NotInRange is returned. Inside, "In range" is followed by one rating based on the H
            // and V resolution comparisons and on whether the start offsets are whole multiples of
            // the target steps. Exceptions are logged, and the messages gathered so far are
            // returned.
            List<MatchMessage> options = new List<MatchMessage>();
            try
            {
                if (MatchingHelper.Contains((IHaveAreaInterval)source, (IHaveAreaInterval)target, relativezero))
                {
                    options.Add(new MatchMessage("In range", MatchRatings.InRange));

                    var resHCom =
                        MatchingHelper.CompareResolutions(target.StepH, source.StepH);
                    var resVCom =
                        MatchingHelper.CompareResolutions(target.StepV, source.StepV);

                    var diffBetweenStartHAngles = Math.Abs(target.FromH - source.FromH);
                    var diffBetweenStartVAngles = Math.Abs(target.FromV - source.FromV);
                    // The remainders are compared with exactly 0, so the start offset must be a
                    // whole multiple of the target step in float arithmetic. Source FromH 0,
                    // target FromH 2 and target StepH 1 give 0, whereas an offset of 0.9 with a
                    // target StepH of 0.3 need not.
                    var diffModTStep_H = diffBetweenStartHAngles % target.StepH;
                    var diffModTStep_V = diffBetweenStartVAngles % target.StepV;

                    // Exact needs both comparisons to be SlightlyHigher and both remainders to be
                    // 0. A result above SundsRight on both axes rates InsufficientResolution, with
                    // one of two texts depending on the remainders, and every other case also
                    // rates InsufficientResolution. The > comparisons rely on the declared order
                    // of ResolutionCompareResults.
                    if (resHCom == ResolutionCompareResults.SlightlyHigher && resVCom == ResolutionCompareResults.SlightlyHigher && diffModTStep_H == 0 && diffModTStep_V == 0) // both resolutions are considered equal
                    {
                        options.Add(new MatchMessage("Auflösung und Range passt perfekt!", MatchRatings.Exact, resHCom, resVCom));
                    }
                    else if (resHCom > ResolutionCompareResults.SundsRight && resVCom > ResolutionCompareResults.SundsRight)//...enough resolution on both axis, interpolate
                    {
                        if (diffModTStep_H == 0 && diffModTStep_V == 0)
                        {
                            options.Add(new MatchMessage("Auflösung ist höher, Range passt, aber Interpolation notwendig", MatchRatings.InsufficientResolution, resHCom, resVCom));
                        }
                        else
                        {
                            options.Add(new MatchMessage("Zielauflösung ist gröber als die Quellauflösung, aber die Teilung geht nicht ganz auf", MatchRatings.InsufficientResolution, resHCom, resVCom));
                        }
                    }
                    else
                    {
                        options.Add(new MatchMessage("Zielauflösung ist feiner als die Quellauflösung", MatchRatings.InsufficientResolution, resHCom, resVCom));
                    }
                }
                else
                {
                    options.Add(new MatchMessage("Die Quelle enthält das Ziel nicht", MatchRatings.NotInRange));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return options;
        }
        public List<MatchMessage> CanConvert(Area source, CameraGrid target, float[] relativezero)
        {
            // Same rating rules as the Area overload, applied to a CameraGrid target's ranges and
            // steps.
            List<MatchMessage> options = new List<MatchMessage>();
            try
            {
                if (MatchingHelper.Contains((IHaveAreaInterval)source, (IHaveAreaInterval)target, relativezero))
                {
                    options.Add(new MatchMessage("In range", MatchRatings.InRange));

                    var resHCom =
                        MatchingHelper.CompareResolutions(target.StepH, source.StepH);
                    var resVCom =
                        MatchingHelper.CompareResolutions(target.StepV, source.StepV);

                    var diffBetweenStartHAngles = Math.Abs(target.FromH - source.FromH);
                    var diffBetweenStartVAngles = Math.Abs(target.FromV - source.FromV);
                    var diffModTStep_H = diffBetweenStartHAngles % target.StepH;
                    var diffModTStep_V = diffBetweenStartVAngles % target.StepV;

                    if (resHCom == ResolutionCompareResults.SlightlyHigher && resVCom == ResolutionCompareResults.SlightlyHigher && diffModTStep_H == 0 && diffModTStep_V == 0) // both resolutions are considered equal
                    {

                        options.Add(new MatchMessage("Auflösung und Range passt perfekt!", MatchRatings.Exact, resHCom, resVCom));
                    }
                    else if (resHCom > ResolutionCompareResults.SundsRight && resVCom > ResolutionCompareResults.SundsRight)//...enough resolution on both axis, interpolate
                    {
                        if (diffModTStep_H == 0 && diffModTStep_V == 0)
                        {

                            options.Add(new MatchMessage("Auflösung ist höher, Range passt, aber Interpolation notwendig", MatchRatings.InsufficientResolution, resHCom, resVCom));
                        }
                        else
                        {

                            options.Add(new MatchMessage("Zielauflösung ist gröber als die Quellauflösung, aber die Teilung geht nicht ganz auf", MatchRatings.InsufficientResolution, resHCom, resVCom));
                        }
                    }
                    else
                    {

                        options.Add(new MatchMessage("Zielauflösung ist feiner als die Quellauflösung", MatchRatings.InsufficientResolution, resHCom, resVCom));
                    }
                }
                else
                {

                    options.Add(new MatchMessage("Die Quelle enthält das Ziel nicht", MatchRatings.NotInRange));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return options;
        }
        public List<MatchMessage> CanConvert(Area source, Scan target, float[] relativezero)
        {
            // Rates a Scan target by its fixed coordinate At, its From..To range and its step
            // against this area. In both directions, a target step finer than the source step
            // rates InsufficientResolution. A step that is a whole multiple of the source step
            // rates Exact when the start offset is also a whole number of source steps.
            List<MatchMessage> options = new List<MatchMessage>();
            try
            {
                bool negativeSteps = ConversionHelper.CheckNegativeSteps(this);

                if (target.Vertical)
                {
                    var v = target.At + relativezero[0];
                    var resCom =
                        MatchingHelper.CompareResolutions(source.StepV, target.Step);
                    if (v >= source.FromH && v <= source.ToH)
                    {
                        options.Add(new MatchMessage($"h coordinate (={v}) is within source range ({source.FromH} to {source.ToH})", MatchRatings.Unknown));

                        // From and To are swapped when needed, so a descending vertical line is
                        // checked with start <= end.
                        float start = target.From;
                        float end = target.To;
                        if (start > end)
                        {
                            end = target.From;
                            start = target.To;
                        }

                        if (start >= source.FromV && end <= source.ToV)
                        {
                            options.Add(new MatchMessage($"In range", MatchRatings.InRange));

                            var lehmannResult = MatchingHelper.CompareResolutions(source.StepV, target.Step);
                            if (target.Step < source.StepV)
                            {
                                options.Add(new MatchMessage("", MatchRatings.InsufficientResolution, ResolutionCompareResults.Unknown, resCom));

                            }
                            else
                            {
                                // Example: StepV 0.5 and a target step of 1.5 give a ratio of 3. A
                                // start of 2.0 against FromV 0.5 lies 3 source steps away after
                                // rounding to three decimals, so it is rated Exact.
                                var resInt = target.Step / source.StepV;
                                if (resInt % 1 == 0)
                                {
                                    var startdelta = Math.Abs(start - source.FromV);
                                    float startstepsratio = (float)Math.Round(startdelta / source.StepV, 3);
                                    if (startdelta == 0)
                                        options.Add(new MatchMessage($"Zero steps to startangle", MatchRatings.Exact));
                                    else if (startstepsratio % 1 == 0)
                                        options.Add(new MatchMessage($"Even steps to startangle", MatchRatings.Exact));
                                    else options.Add(new MatchMessage($"Uneven steps to startangle", MatchRatings.InsufficientResolution));
                                }
                                else
                                {
                                    options.Add(new MatchMessage("target steps and source steps do not match", MatchRatings.InsufficientResolution));
                                }
                            }
                        }
                        else
                        {
                            options.Add(new MatchMessage($"h coordinate (={v}) is NOT within source range ({source.FromH} to {source.ToH})", MatchRatings.NotInRange));
                        }
                    }
                    else
                    {
                        options.Add(new MatchMessage("", MatchRatings.NotInRange));

                    }

                }
                else
                {
                    // Horizontal lines take their V coordinate from At plus relativezero[1]. Here
                    // From and To are not swapped, and the start ratio is not rounded.
                    var v = target.At + relativezero[1];
                    var lehmannResult = MatchingHelper.CompareResolutions(source.StepH, target.Step);
                    if (v >= source.FromV && v <= source.ToV)
                    {
                        ResolutionCompareResults resCom = MatchingHelper.CheckResolution(source.FromH, source.ToH, source.StepH, v);
                        if (target.From >= source.FromH && target.To <= source.ToH)
                        {
                            if (target.Step < source.StepH)
                            {
                                options.Add(new MatchMessage("v coordinate is ", MatchRatings.InsufficientResolution, lehmannResult, resCom));

                            }
                            else
                            {
                                // A ratio that is not whole still rates SufficientResolution. For
                                // example, a target step of 0.75 over StepH 0.5 gives 1.5, and 100
                                // / 1.5 (about 66.67) is reported as the percentage of resolution
                                // match.
                                var resInt = target.Step / source.StepH;
                                if (resInt % 1 == 0)
                                {
                                    var startdelta = Math.Abs(target.From - source.FromH);
                                    float startsteps = startdelta / source.StepH;
                                    float startstepsmodulus = startsteps % 1;
                                    if (startstepsmodulus == 0)
                                    {
                                        options.Add(new MatchMessage($"The startdelta can be exactly covered by step size", MatchRatings.Exact));
                                    }
                                    else
                                    {



                                        options.Add(new MatchMessage($"", MatchRatings.InsufficientResolution));
                                    }
                                }
                                else
                                {
                                    int l = (int)lehmannResult;
                                    int r = (int)resCom;
                                    int abc = (l + r) / 2;
                                    var res = (ResolutionCompareResults)abc;
                                    options.Add(new MatchMessage($"{(float)(100 / resInt)}% resolution match", MatchRatings.SufficientResolution, lehmannResult, resCom));
                                }
                            }
                        }
                        else
                        {
                            // An H range outside the source adds one NotInRange message for each
                            // bound that is exceeded.
                            if (target.From < source.FromH)
                            {
                                options.Add(new MatchMessage($"target.From={target.From} < source.ToH={source.ToH}", MatchRatings.NotInRange));
                            }

                            if (target.To > source.ToH)
                            {
                                options.Add(new MatchMessage($"target.To={target.To} > source.ToH={source.ToH}", MatchRatings.NotInRange));
                            }
                        }

                    }
                    else
                    {
                        options.Add(new MatchMessage($"v coordinate (={v}) is NOT within source range ({source.FromV} to {source.ToV})", MatchRatings.NotInRange));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return options;
        }
        public List<MatchMessage> CanConvert(Area source, Gradient target, float[] relativezero)
        {
            List<MatchMessage> options = new List<MatchMessage>();
            try
            {
                bool negativeSteps = ConversionHelper.CheckNegativeSteps(this);
                // Gradient targets are rated exactly like Scan targets.
                options = CanConvert(source, (Scan)target, relativezero);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return options;
        }
        public List<MatchMessage> CanConvert(Area source, Maximum target, float[] relativezero)
        {
            // Rates a Maximum target by its window and its Resolution. A Resolution below 0.01 is
            // raised to 0.01 and stored on the target. The rating compares Resolution with the
            // mean of both source steps. StepH 0.5 and StepV 1.5 give a mean of 1, so Resolution 2
            // (ratio 2) is SufficientResolution and Resolution 0.5 (ratio 0.5) is
            // InsufficientResolution.
            List<MatchMessage> options = new List<MatchMessage>();
            try
            {
                if (MatchingHelper.Contains((IHaveAreaInterval)source, (IHaveAreaInterval)target, relativezero))
                {
                    options.Add(new MatchMessage($"target h={target.FromH}, v={target.FromV} is contained within source area from h:{source.FromH},v:{source.FromV} to h:{source.ToH},v:{source.ToV}", MatchRatings.InRange));

                    float sourceStepSizeH = source.StepH;
                    float sourceStepSizeV = source.StepV;
                    float avgStepSourceSize = (sourceStepSizeH + sourceStepSizeV) / 2;

                    if (target.Resolution < 0.01f) target.Resolution = 0.01f;
                    float targetResolution = target.Resolution;
                    var absoluteResolutionResult = target.Resolution / avgStepSourceSize;

                    var comparisonResH =
                        MatchingHelper.CompareResolutions(sourceStepSizeH, target.Resolution);
                    var comparisonResV =
                        MatchingHelper.CompareResolutions(sourceStepSizeV, target.Resolution);

                    if (absoluteResolutionResult >= 1)
                    {
                        options.Add(
                            new MatchMessage($"Maximum target resolution is {target.Resolution}", MatchRatings.SufficientResolution, comparisonResH, comparisonResV));

                    }
                    else
                    {
                        options.Add(
                            new MatchMessage($"Maximum target resolution is {target.Resolution}", MatchRatings.InsufficientResolution, comparisonResH, comparisonResV));
                    }

                }
                else
                {
                    options.Add(new MatchMessage($"target h={target.FromH}, v={target.FromV} is not contained within source area from h:{source.FromH},v:{source.FromV} to h:{source.ToH},v:{source.ToV}", MatchRatings.NotInRange));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return options;
        }

        public List<MatchMessage> CanConvert(Area source, Point target, float[] relativezero)
        {
            // Rates a Point target shifted by relativezero. Inside the source window, the in-range
            // message is followed by Exact only when both shifted coordinates fall on source
            // samples. With FromH 0 and StepH 0.5, h 1.25 is 2.5 steps in and cannot be reached
            // exactly, while h 1.5 (3 steps) can. Outside, one NotInRange message is added for
            // each axis that is out of range.
            List<MatchMessage> options = new List<MatchMessage>();
            bool negativeSteps = ConversionHelper.CheckNegativeSteps(this);
            try
            {

                var h = target.H + relativezero[0];
                var v = target.V + relativezero[1];
                if (h >= source.FromH && h <= source.ToH && v >= source.FromV && v <= source.ToV)
                {
                    options.Add(new MatchMessage($"h(={h}),v(={v}) is in range of Area from {source.FromH},{source.FromV} to {source.ToH},{source.ToV}", MatchRatings.InRange));

                    var modH = (h - source.FromH);
                    var modV = (v - source.FromV);
                    var divH = modH / source.StepH;
                    var divV = modV / source.StepV;
                    var moddivH = divH % 1;
                    var moddivV = divV % 1;
                    if (moddivH != 0)
                    {
                        if (moddivV != 0)
                        {

                            options.Add(new MatchMessage($"cannot reach h(={h}),v(={v}) exactly because resolution is {source.StepH},{source.StepV}", MatchRatings.InsufficientResolution));
                        }
                        else
                        {
                            options.Add(new MatchMessage($"cannot reach h(={h}) exactly because resolution is {source.StepH}, but v is exactly on point", MatchRatings.InsufficientResolution));
                        }
                    }
                    else
                    {
                        if (moddivV != 0)
                        {
                            options.Add(new MatchMessage($"cannot reach v(={v}) exactly because resolution is {source.StepV}, but h is exactly on point", MatchRatings.InsufficientResolution));
                        }
                        else
                        {

                            options.Add(new MatchMessage($"able to reach h(={h}),v(={v}) exactly at resolution {source.StepH},{source.StepV}", MatchRatings.Exact));
                        }
                    }
                }
                else
                {
                    if (v < source.FromV || v > source.ToV)
                        options.Add(new MatchMessage($"v coordinate ({v}) of target Point is not within range ({source.FromV} to {source.ToV})", MatchRatings.NotInRange));
                    if (h < source.FromH || h > source.ToH)
                        options.Add(new MatchMessage($"h coordinate ({h}) of target Point is not within range ({source.FromH} to {source.ToH})", MatchRatings.NotInRange));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return options;
        }

        public List<MatchMessage> CanConvert(Command source, Command target, float[] relativezero)
        {
            // Looks up a public CanConvert overload on this command's runtime type for the runtime
            // source and target types. When none exists, or the lookup falls back to this Command
            // overload (which would call itself), the unsupported pairing is logged and an empty
            // list is returned.
            List<MatchMessage> options = new List<MatchMessage>();

            var sourceType = source.GetType();
            var targetType = target.GetType();
            var sameType = sourceType == this.GetType();

            var method = this.GetType().GetMethod("CanConvert", new System.Type[] { sourceType, targetType, typeof(float[]) });
            if (method == null || method.GetParameters()[0].ParameterType == typeof(Command))
            {
                Log.Error($"No \"CanConvert\"-method found to invoke for source={sourceType} and target={targetType}");
                Log.Warn($"CanConvert from {source} of type {sourceType} to {target} of type {targetType} is not supported so far");
                options = new List<MatchMessage>();
            }
            else
            {

                options = (List<MatchMessage>) method.Invoke(this, new object[] { source, target, relativezero });
            }
            return options;
        }


        #endregion IConvertCommand<S,T> CanConvert

        #region IConvertCommand<S,T> Convert

        /// <summary>
        /// Converts the source area into the target area, either by copying the data or by interpolation.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool Convert(Area source, Area target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {

            // Fills target with this area's data over the target window. An Exact match over
            // identical bounds copies the stored source grid. Any other case with a rating of at
            // least InsufficientResolution and a distribution present resamples every target
            // point. Otherwise false is returned, and exceptions are logged and also give false.
            bool result = false;
            try
            {
                var matchResult = new CommandMatchResult(target, new List<Command> { source }, relativezero);

                // An exact match over the same window copies the stored source grid unchanged. Only
                // the extrema are refreshed, and nothing is interpolated.
                if (matchResult.MatchRating == MatchRatings.Exact && source.FromH == target.FromH && source.ToH == target.ToH && source.FromV == target.FromV && source.ToV == target.ToV)
                {
                    if (source.Data.Data != null)
                    {
                        ConversionHelper.CopyCommand(source, target);
                        // The source blob is unpacked with this command's Scope and refreshed with
                        // UpdateMinMax. After CopyCommand has run, it is packed again into the
                        // target.
                        GridData sourceGrid = (GridData)BlockData.TryUnpack(source.Data, Scope);

                        sourceGrid.UpdateMinMax();
                        ConversionHelper.SetResults(target, sourceGrid, true);
                        target.Data = sourceGrid.Pack();
                        result = true;
                    }
                }
                else if (matchResult.MatchRating >= MatchRatings.InsufficientResolution && IntensityDistribution != null)
                {
                    GridData grid = new GridData(target.HRange, target.VRange, targetScope.TargetDistance, targetScope.TargetUnit);



                    if (IntensityDistribution != null)
                    {
                        List<float> totalvalues = new List<float>();
                        // Values are gathered row by row, with V outer and H inner, and
                        // SetAllValues receives them in that order. Each point comes from the
                        // scope-aware overload with relativezero applied.
                        for (int i = 0; i < grid.YCount; i++)//rows
                        {
                            var v = target.VRange.From + i * target.VRange.Step;

                            for (int j = 0; j < grid.XCount; j++) //columns
                            {
                                var h = target.HRange.From + j * target.HRange.Step;
                                var res = MeasureIntensityDistribution(h, v, relativezero, sourceScope, targetScope);
                                totalvalues.Add(((TORDAVAN.General.ResultPoint)res).E);
                            }
                        }

                        ConversionHelper.CopyCommand(source, target);
                        grid.SetAllValues(totalvalues);
                        grid.UpdateMinMax();
                        ConversionHelper.SetResults(target, grid, true);
                        target.Data = grid.Pack();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        /// <summary> 
        ///Similar to Cropping but converts. Area Command using Intensity Distribution values to create a new Area Command with CameraGrid as its parameters.
        /// </summary>
        /// <param name="source">The area that serves as the interpolation source.<see cref="Area"/></param>
        /// <param name="target">The area to be interpolated, new values set so that it is interpolated in range of source.<see cref="Area"/></param>
        /// <returns>An area with its values and parameters replaced by the interpolated ones.<see cref="bool"/></returns>
        public bool Convert(Area source, CameraGrid target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {

            // Same two paths as the Area-to-Area conversion. Here an Exact rating alone copies the
            // source grid unchanged, whatever the target bounds are.
            bool result = false;
            try
            {
                var matchResult = new CommandMatchResult(target, new List<Command> { source }, relativezero);

                if (matchResult.MatchRating == MatchRatings.Exact)
                {
                    if (source.Data.Data != null)
                    {
                        ConversionHelper.CopyCommand(source, target);
                        GridData sourceGrid = (GridData)BlockData.TryUnpack(source.Data, Scope);
                        sourceGrid.UpdateMinMax();
                        ConversionHelper.SetResults((Area)target, sourceGrid, true);
                        target.Data = sourceGrid.Pack();
                        result = true;
                    }
                }
                else if (matchResult.MatchRating >= MatchRatings.InsufficientResolution && IntensityDistribution != null)
                {
                    GridData grid = new GridData(target.HRange, target.VRange, targetScope.TargetDistance, targetScope.TargetUnit);



                    if (IntensityDistribution != null)
                    {
                        List<float> totalvalues = new List<float>();
                        for (int i = 0; i < grid.YCount; i++)//rows
                        {
                            var v = target.VRange.From + i * target.VRange.Step;

                            for (int j = 0; j < grid.XCount; j++) //columns
                            {
                                var h = target.HRange.From + j * target.HRange.Step;
                                var res = MeasureIntensityDistribution(h, v, relativezero, sourceScope, targetScope);
                                totalvalues.Add(((TORDAVAN.General.ResultPoint)res).E);
                            }
                        }

                        ConversionHelper.CopyCommand(source, target);
                        grid.SetAllValues(totalvalues);
                        grid.UpdateMinMax();
                        ConversionHelper.SetResults((Area)target, grid, true);
                        target.Data = grid.Pack();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        public bool Convert(Area source, Scan target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            // Resamples one line for the target, with the same sample count and descending-line
            // handling as Measure(Scan), but the sample angles are not rounded. The line's unit
            // comes from source.ResultUnit through ConversionHelper.GetResultUnit, and its
            // distance from source.Distance. Nothing is written, and false is returned, when the
            // target is not contained or there is no distribution.
            bool result = false;

            try
            {
                if (MatchingHelper.Contains((IHaveAreaInterval)source, (IHaveAreaInterval)target, relativezero))
                {

                    FloatRange range =
                        new FloatRange(target.From, target.To, target.Step);

                    var targetType = ConversionHelper.GetResultUnit(source.ResultUnit);
                    var isVertical = target._Vertical();
                    var floatrange = new FloatRange(target.From, target.To, target.Step);
                    ScanData scan = new ScanData(floatrange, target.At, isVertical, source.Distance, targetType);


                    float stepSize = target.Step;
                    int iterations = (int)((target.To - target.From) / stepSize) + 1;
                    if (iterations < 0)
                    {
                        stepSize *= -1;
                        iterations = (int)((target.To - target.From) / stepSize) + 1;
                    }

                    List<float> totalvalues = new List<float>();
                    if (IntensityDistribution != null)
                    {
                        for (int i = 0; i < iterations; i++)
                        {
                            var step = target.From + (i * stepSize);
                            TORDAVAN.General.Result res = TORDAVAN.General.Result.Empty;
                            if (isVertical)
                            {
                                res = MeasureIntensityDistribution(target.At, step, relativezero, sourceScope, targetScope);
                            }
                            else
                            {
                                res = MeasureIntensityDistribution(step, target.At, relativezero, sourceScope, targetScope);
                            }

                            totalvalues.Add(((TORDAVAN.General.ResultPoint)res).E);
                        }
                        ConversionHelper.CopyCommand(source, target);
                        scan.Set(totalvalues);
                        scan.UpdateMinMax();
                        target.Data = scan.Pack();
                        ConversionHelper.SetResults(target, scan, true);

                        result = true;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        public bool Convert(Area source, Gradient target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            // Gradients convert through the Scan overload.
            bool result = Convert(source, (Scan)target, relativezero, sourceScope, targetScope);
            return result;
        }

        public bool Convert(Area source, Maximum target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            // Sets the target's extrema from this area; the window check here uses no
            // relativezero. If the source maximum already lies inside the target window, the
            // source extrema are copied as they are. Otherwise a repository copy of this area is
            // narrowed to the target window with this area's steps and filled by Convert(Area,
            // Area), and its extrema are used. A source maximum at H 15 with a target window of H
            // 0..10 takes the resampling path.
            bool convertSuccess = false;
            try
            {
                if (MatchingHelper.Contains((IHaveAreaInterval)source, (IHaveAreaInterval)target))
                {
                    if (source.maxHPosition < target.FromH || source.maxHPosition > target.ToH || source.maxVPosition < target.FromV || source.maxVPosition > target.ToV)
                    {
                        var suitableArea = _Repository.Copy<Area>(ObjectID);
                        suitableArea.FromH = target.FromH;
                        suitableArea.ToH = target.ToH;
                        suitableArea.StepH = StepH;
                        suitableArea.FromV = target.FromV;
                        suitableArea.ToV = target.ToV;
                        suitableArea.StepV = StepV;
                        bool scanInterpolated = this.Convert(this, suitableArea, relativezero, sourceScope, targetScope);
                        // A failed resampling is turned into an exception, so the catch logs it
                        // and false is returned.
                        if (!scanInterpolated) throw new Exception();
                        ConversionHelper.SetResults(target, suitableArea.maxHPosition, suitableArea.maxVPosition, suitableArea.maxValue, suitableArea.minHPosition, suitableArea.minVPosition, suitableArea.minValue, true);
                    }
                    else ConversionHelper.SetResults(target, source.maxHPosition, source.maxVPosition, source.maxValue, source.minHPosition, source.minVPosition, source.minValue, true);
                    convertSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return convertSuccess;
        }

        public bool Convert(Area source, Point target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            // Reads one value at the target's H and V plus relativezero, and
            // ConversionHelper.SetResults stores it and supplies the return value. If the point
            // then reports not passed and DoReaim is set, ReAimer searches around it. It uses
            // MeasureIntensityDistribution for sampling, MinStepSize per direction, and the
            // Abort/SetAbort pair. A non-null result fills the target's Reaim fields and sets
            // ReaimDone. The containment check uses no relativezero.
            bool result = false;

            try
            {
                var isContained = MatchingHelper.Contains((IHaveAreaInterval)source, (IHaveAreaInterval)target);

                if (isContained && IntensityDistribution != null)
                {
                    TORDAVAN.General.Result res = MeasureIntensityDistribution(target.H, target.V, relativezero, sourceScope, targetScope);

                    result = ConversionHelper.SetResults(target, ((TORDAVAN.General.ResultPoint)res).E, (MeasureCommand)source, true);

                    if (!target.Passed && target.DoReaim)
                    {
                        TORDAVAN.General.ResultPointReaim point = ReAimer.ReaimPoint(res, target.H, target.V, target.Factor, target.lowerLimit, target.upperLimit,
                            MeasureIntensityDistribution, MinStepSize, Abort, SetAbort, 0f, 0f, 0f, false, 0);
                        if (point != null)
                        {
                            target.ReaimMinValue = point.Emin;
                            target.ReaimMinH = point.Xmin;
                            target.ReaimMinV = point.Ymin;
                            target.ReaimMaxValue = point.Emax;
                            target.ReaimMaxH = point.Xmax;
                            target.ReaimMaxV = point.Ymax;
                            target.ReaimDone = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }



        public bool Convert(Command source, Command target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            // Looks up a public Convert overload on this command's runtime type for the runtime
            // source and target types plus float[] and both scopes, and invokes it. If none is
            // found, an error is logged, Debugger.Break is called, and false is returned.
            // Exceptions from the invoked overload are caught below and also give false.
            bool result = false;
            try
            {
                var sourceType = source.GetType();
                var targetType = target.GetType();
                var sameType = sourceType == this.GetType();

                var method = this.GetType().GetMethod("Convert", new System.Type[] { sourceType, targetType, typeof(float[]), typeof(Scope), typeof(Scope) });
                if (method == null)
                {
                    Log.Error($"No \"Convert\"-method found to invoke for source={sourceType} and target={targetType}");
                    System.Diagnostics.Debugger.Break();
                    Log.Warn($"Convert from {source} of type {sourceType} to {target} of type {targetType} is not supported so far");
                    result = false;
                }
                else
                {
                    result = (bool)method.Invoke(this, new object[] { source, target, relativezero, sourceScope, targetScope });
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }
        #endregion IConvertCommand<S,T> Convert


        /// <summary>
        /// Hook to make ReAimer abortable
        ///
        /// Notification from caller, that execution was aborted. Prevents spinning re-aiming loop on abort.
        /// 
        /// </summary>
        private void SetAbort()
        {
            // Passed to ReAimer.ReaimPoint together with Abort; both work on the shared volatile
            // abort field.
            abort = true;
        }

        /// <summary>
        /// Query from ReAimer to possibly abort.
        /// </summary>
        /// <returns></returns>
        private bool Abort()
        {
            // Returns the flag as last written; it stays true once SetAbort has run.
            return abort;
        }

        /// <summary>
        /// Minimum step size in the given direction for this target
        /// </summary>
        /// <param name="vertical">true, if vertical (v) deviation is to be checked</param>
        /// <returns></returns>
        private float MinStepSize(bool vertical)
        {
            // Gives ReAimer its minimum step: StepV for vertical checks and StepH otherwise.
            return (vertical) ? StepV : StepH;
        }

        public FloatInterval[] GetAreaInterval()
        {
            // Element 0 is the H interval and element 1 the V interval, the same order as
            // relativezero[0] and relativezero[1] in this class.
            return new FloatInterval[2] { GetHorizontalInterval(), GetVerticalInterval() };
        }

        public FloatInterval GetHorizontalInterval()
        {
            // The bounds are passed in stored order, which may be descending (for example FromH 10
            // and ToH -10), and FromUnorderedBounds receives them as they are.
            return FloatInterval.FromUnorderedBounds(FromH, ToH);

        }

        public FloatInterval GetVerticalInterval()
        {
            // V interval, built the same way from FromV and ToV.
            return FloatInterval.FromUnorderedBounds(FromV, ToV);
        }


        #region Type-specific code
        #region Properties
        /// <summary>
        /// Eigenschaft
        /// </summary>
        public virtual IValueProperty<float> _prop_FromH
        {
            get
            {
                // Each property is created on first access by _CreateProperty under its field
                // identifier and cached in the backing field. The setter replaces the property
                // object itself rather than its value. Every property below follows this pattern.
                if (null == this._m_prop_FromH) _CreateProperty<IValueProperty<float>>(_fieldID_FromH, ref this._m_prop_FromH);
                return this._m_prop_FromH;
            }
            set
            {
                this._m_prop_FromH = value;
            }
        }
        private IValueProperty<float> _m_prop_FromH;
        public float FromH
        {
            get
            {
                // Value accessors like this one read and write through the property object, so the
                // first read of FromH also creates _prop_FromH.
                return this._prop_FromH.Value;
            }
            set
            {
                this._prop_FromH.Value = value;
            }
        }
        /// <summary>
        /// Eigenschaft
        /// </summary>
        public virtual IValueProperty<float> _prop_ToH
        {
            get
            {
                if (null == this._m_prop_ToH) _CreateProperty<IValueProperty<float>>(_fieldID_ToH, ref this._m_prop_ToH);
                return this._m_prop_ToH;
            }
            set
            {
                this._m_prop_ToH = value;
            }
        }
        private IValueProperty<float> _m_prop_ToH;
        public float ToH
        {
            get
            {
                return this._prop_ToH.Value;
            }
            set
            {
                this._prop_ToH.Value = value;
            }
        }
        /// <summary>
        /// Eigenschaft
        /// </summary>
        public virtual IValueProperty<float> _prop_StepH
        {
            get
            {
                if (null == this._m_prop_StepH) _CreateProperty<IValueProperty<float>>(_fieldID_StepH, ref this._m_prop_StepH);
                return this._m_prop_StepH;
            }
            set
            {
                this._m_prop_StepH = value;
            }
        }
        private IValueProperty<float> _m_prop_StepH;
        public float StepH
        {
            get
            {
                // StepH and StepV serve as the H and V sample spacing in Execute, CanConvert and
                // MinStepSize. Execute rejects magnitudes below about 0.01.
                return this._prop_StepH.Value;
            }
            set
            {
                this._prop_StepH.Value = value;
            }
        }
        /// <summary>
        /// Eigenschaft
        /// </summary>
        public virtual IValueProperty<float> _prop_FromV
        {
            get
            {
                if (null == this._m_prop_FromV) _CreateProperty<IValueProperty<float>>(_fieldID_FromV, ref this._m_prop_FromV);
                return this._m_prop_FromV;
            }
            set
            {
                this._m_prop_FromV = value;
            }
        }
        private IValueProperty<float> _m_prop_FromV;
        public float FromV
        {
            get
            {
                return this._prop_FromV.Value;
            }
            set
            {
                this._prop_FromV.Value = value;
            }
        }
        /// <summary>
        /// Eigenschaft
        /// </summary>
        public virtual IValueProperty<float> _prop_ToV
        {
            get
            {
                if (null == this._m_prop_ToV) _CreateProperty<IValueProperty<float>>(_fieldID_ToV, ref this._m_prop_ToV);
                return this._m_prop_ToV;
            }
            set
            {
                this._m_prop_ToV = value;
            }
        }
        private IValueProperty<float> _m_prop_ToV;
        public float ToV
        {
            get
            {
                return this._prop_ToV.Value;
            }
            set
            {
                this._prop_ToV.Value = value;
            }
        }
        /// <summary>
        /// Eigenschaft
        /// </summary>
        public virtual IValueProperty<float> _prop_StepV
        {
            get
            {
                if (null == this._m_prop_StepV) _CreateProperty<IValueProperty<float>>(_fieldID_StepV, ref this._m_prop_StepV);
                return this._m_prop_StepV;
            }
            set
            {
                this._m_prop_StepV = value;
            }
        }
        private IValueProperty<float> _m_prop_StepV;
        public float StepV
        {
            get
            {
                return this._prop_StepV.Value;
            }
            set
            {
                this._prop_StepV.Value = value;
            }
        }
        /// <summary>
        /// A_ExaminationSpeed
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Speed
        {
            get
            {
                if (null == this._m_prop_Speed) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Speed, ref this._m_prop_Speed);
                return this._m_prop_Speed;
            }
            set
            {
                this._m_prop_Speed = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_Speed;
        public ObjectID Speed
        {
            get
            {
                // Speed is handed to the goniometer's area measurement in Execute, and _prop_Speed
                // is passed to _CheckSpeed.
                return this._prop_Speed.Value;
            }
            set
            {
                this._prop_Speed.Value = value;
            }
        }
        /// <summary>
        /// Range
        /// </summary>
        public static readonly Guid _fieldID_Range = new Guid("f724c51a-2643-426f-b935-c45fca3c1581");
        /// <summary>
        /// Range
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Range
        {
            get
            {
                if (null == this._m_prop_Range) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Range, ref this._m_prop_Range);
                return this._m_prop_Range;
            }
            set
            {
                this._m_prop_Range = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_Range;
        public ObjectID Range
        {
            get
            {
                // Range is passed to _SetLocalRange before an area scan in Execute.
                return this._prop_Range.Value;
            }
            set
            {
                this._prop_Range.Value = value;
            }
        }
        /// <summary>
        /// Step list
        /// </summary>
        public static readonly Guid _fieldID_StepList = new Guid("b2cf1fab-ebb2-48ef-bccb-8e61ff80d8a8");
        /// <summary>
        /// Step list
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_StepList
        {
            get
            {
                if (null == this._m_prop_StepList) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_StepList, ref this._m_prop_StepList);
                return this._m_prop_StepList;
            }
            set
            {
                this._m_prop_StepList = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_StepList;
        public ObjectID StepList
        {
            get
            {
                return this._prop_StepList.Value;
            }
            set
            {
                this._prop_StepList.Value = value;
            }
        }
        /// <summary>
        /// 3D Data
        /// </summary>
        public static readonly Guid _fieldID_Data = new Guid("7e4117e5-4711-f1ed-0106-000000000019");
        /// <summary>
        /// 3D Data
        /// </summary>
        public virtual IValueProperty<BlobData> _prop_Data
        {
            get
            {
                if (null == this._m_prop_Data) _CreateProperty<IValueProperty<BlobData>>(_fieldID_Data, ref this._m_prop_Data);
                return this._m_prop_Data;
            }
            set
            {
                this._m_prop_Data = value;
            }
        }
        private IValueProperty<BlobData> _m_prop_Data;
        public BlobData Data
        {
            get
            {
                // Holds the packed grid blob. m_Grid, both distributions and every export are
                // unpacked from it. ImportGrid, Execute, the ATF import and the conversions write
                // it, and Reset sets it to BlobData.Empty.
                return this._prop_Data.Value;
            }
            set
            {
                this._prop_Data.Value = value;
            }
        }
        /// <summary>
        /// Total Flux
        /// </summary>
        public static readonly Guid _fieldID_TotalFlux = new Guid("42e5b069-47a3-44cc-bc0f-df57eb365c47");
        /// <summary>
        /// Total Flux
        /// </summary>
        public virtual IValueProperty<float> _prop_TotalFlux
        {
            get
            {
                if (null == this._m_prop_TotalFlux) _CreateProperty<IValueProperty<float>>(_fieldID_TotalFlux, ref this._m_prop_TotalFlux);
                return this._m_prop_TotalFlux;
            }
            set
            {
                this._m_prop_TotalFlux = value;
            }
        }
        private IValueProperty<float> _m_prop_TotalFlux;
        public float TotalFlux
        {
            get
            {
                return this._prop_TotalFlux.Value;
            }
            set
            {
                this._prop_TotalFlux.Value = value;
            }
        }
        /// <summary>
        /// Iso-Wert-Tabelle
        /// </summary>
        public static readonly Guid _fieldID_IsoValueList = new Guid("b6fb4ada-067f-4876-bb27-8bfb9f6afe30");
        /// <summary>
        /// Iso-Wert-Tabelle
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_IsoValueList
        {
            get
            {
                if (null == this._m_prop_IsoValueList) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_IsoValueList, ref this._m_prop_IsoValueList);
                return this._m_prop_IsoValueList;
            }
            set
            {
                this._m_prop_IsoValueList = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_IsoValueList;
        public ObjectID IsoValueList
        {
            get
            {
                return this._prop_IsoValueList.Value;
            }
            set
            {
                this._prop_IsoValueList.Value = value;
            }
        }
        /// <summary>
        /// Richtung
        /// </summary>
        public static readonly Guid _fieldID_Direction = new Guid("d3b35343-6bdc-4f92-befd-8d115f007bc0");
        /// <summary>
        /// Richtung
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Direction
        {
            get
            {
                if (null == this._m_prop_Direction) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Direction, ref this._m_prop_Direction);
                return this._m_prop_Direction;
            }
            set
            {
                this._m_prop_Direction = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_Direction;
        public ObjectID Direction
        {
            get
            {
                // Direction decides which grid dimension _Length counts, and _Vertical tests it.
                // The ATF import sets it from PCode.
                return this._prop_Direction.Value;
            }
            set
            {
                this._prop_Direction.Value = value;
            }
        }
        #endregion //Properties

        #endregion //Type-specific code

        /// <summary>
        /// Logger named after the declaring type, which is found through reflection when the type
        /// is initialized; all instances share it.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Class identifier
        /// <summary>
        /// ClassID des Typs Area
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-c1a5-0106-000000000001");
        #endregion

        #region Field identifiers
        /// <summary>
        /// Identifiers under which the property getters above create FromH, ToH, StepH, FromV, ToV,
        /// StepV and Speed.
        /// </summary>
        public static readonly Guid _fieldID_FromH = new Guid("7e4117e5-4711-f1ed-0106-000000000001");
        public static readonly Guid _fieldID_ToH = new Guid("7e4117e5-4711-f1ed-0106-000000000002");
        public static readonly Guid _fieldID_StepH = new Guid("7e4117e5-4711-f1ed-0106-000000000003");
        public static readonly Guid _fieldID_FromV = new Guid("7e4117e5-4711-f1ed-0106-000000000004");
        public static readonly Guid _fieldID_ToV = new Guid("7e4117e5-4711-f1ed-0106-000000000005");
        public static readonly Guid _fieldID_StepV = new Guid("7e4117e5-4711-f1ed-0106-000000000006");
        public static readonly Guid _fieldID_Speed = new Guid("7e4117e5-4711-f1ed-0106-000000000007");
        #endregion
    }
}
