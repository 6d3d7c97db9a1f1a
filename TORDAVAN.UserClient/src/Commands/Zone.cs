/*
 * Runs a two-dimensional goniometer area scan as a back-and-forth series of line scans, assembles
 * the lines into a GridData grid, and reports minimum, maximum and pass/fail results limited to a
 * contour built from cutoff parameters and an optional free polygon. Execute checks the ranges
 * with _AllesOK, measures each line through the goniometer, stores full-length lines in m_Grid,
 * then packs the grid into Data and calls _CalculateMinMax. _ToString serves report tags: NAME
 * resets the shared Ixmin/Iymin/Ixmax/Iymax indices to -1 and caches _clippedContour, the
 * MINCH/MINGV/MAXCH/MAXGV tags fill those indices, and the value and PASSED tags read them, so the
 * tags must be requested in that order. On client applications, changes to the basic or free
 * polygon recompute the min/max.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using VELNENEX.Core;

using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Area Scan as a command 
    /// </summary>
    public class Zone : Area, TORDAVAN.UserClient.MeasurementCombination.ICommandTypeFilterTarget
    {
 
        /// <summary>
        /// Slope of the rising edge of the ECE15 contours in GetClippedContour: the right-hand
        /// vertex lies (right - horPosCutoff) times this value above verPosCutoff.
        /// </summary>
        const float sinColValue15 = (float)0.258819; //sin(15°deg)
        const float cosColValue15 = (float)0.965926; //cos(15°deg)
        /// <summary>
        /// Offset added to both coordinates of the cutoff point in the SAE45 contours; it is also
        /// the height of their level edge above verPosCutoff.
        /// </summary>
        const float sae_V_plus = (float)0.572939;
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Identifier of this command class in the object framework.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("983a13a6-679f-4301-85e7-5dfe68f5ff92");


        /// <summary>
        /// Grid column and row of the minimum, written by _m_GetMinCH and _m_GetMinGV and read by
        /// the minimum value getters and PASSED; -1, set by the NAME tag, means not yet located,
        /// and those getters then return "??".
        /// </summary>
        private int Ixmin = 0, Iymin = 0; // position of MinLuminance used for CandelaPasses
        /// <summary>
        /// Grid column and row of the maximum, written by _m_GetMaxCH and _m_GetMaxGV and read by
        /// the maximum value getters and PASSED, with the same -1 rule.
        /// </summary>
        private int Ixmax = 0, Iymax = 0; // position of MaxLuminance used for CandelaPasses
        /// <summary>
        /// Contour cached by the NAME tag from GetClippedContour; the min/max searches count only
        /// grid points inside it, or every point when it is null, which GetClippedContour returns
        /// when _AllesOK fails.
        /// </summary>
        private Tools.General.Geometry.Polygon _clippedContour = null; // clipped contour used to inside check _m_GetMinCH... etc

       public Zone(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Hooks polygon changes to a min/max recalculation, but only on client applications and
        /// only when the backing property objects already exist; the fields are read directly, so
        /// no property is created here. A null basic polygon property also stops the free polygon
        /// from being hooked.
        /// </summary>
        public override void _InitPhase2()
        {
            base._InitPhase2();
            if (_Application == null || _Application._IsServerApplication)
                return;
            if (_m_prop_basicPolygon == null)
                return;
            _m_prop_basicPolygon.ValueChanged += M_prop_PolygonOnValueChanged;
            if (_m_prop_freePolygon == null)
                return;
            _m_prop_freePolygon.ValueChanged += M_prop_PolygonOnValueChanged;
        }

        /// <summary>
        ///  execute the area measurement
        /// </summary>
        /// <param name="labor">Thinks to measure</param>
        /// <returns>ObjectID</returns>
        public override ObjectID Execute(ILaboratory labor)
        {
            // Only goniometer laboratories can run a zone scan; any other laboratory, or a failed
            // start, goes straight to StopExecuting and no state is set here.
            ILaborGoniometer goni = labor as ILaborGoniometer;
            if (goni == null || !StartExecuting(goni))
                return StopExecuting(labor);
            if (_AllesOK()) // all properties set?
            {
                _CheckSpeed(goni, _prop_Speed);
                // Number of points along H, end points included. Example: FromH=-10, ToH=10,
                // StepH=2 gives floor((20+2-0.0005)/2)+1 = floor(10.99975)+1 = 11; the 0.0005
                // keeps an exact multiple from counting one extra, while a range of 21 with step 2
                // gives 12.
                int numScans = (int)Math.Floor((Math.Abs(ToH - FromH) + Math.Abs(StepH) - 0.0005) / Math.Abs(StepH)) + 1;
                // Same count along V; in vertical mode it is the expected length of each line, in
                // horizontal mode the number of lines.
                int scanLength = (int)Math.Floor((Math.Abs(ToV - FromV) + Math.Abs(StepV) - 0.0005) / Math.Abs(StepV)) + 1;
                // Signed step along H: it takes the direction of ToH-FromH and the size of StepH,
                // so FromH=10, ToH=-10, StepH=2 gives -2. _AllesOK has already required a range of
                // at least twice a step of 0.01 or more, so this division is never by zero.
                float lineStep = (ToH - FromH) / Math.Abs(ToH - FromH) * Math.Abs(StepH);
                float stepStep = (ToV - FromV) / Math.Abs(ToV - FromV) * Math.Abs(StepV);
                // Passed to GridData so the grid knows the V axis runs from the larger to the
                // smaller value.
                bool upsideDown = FromV > ToV;
                ResultData result;
                ScanData scanData;
                // Vertical mode: each line runs along V at a fixed H, and successive lines move by
                // lineStep in H.
                if (_Vertical())
                {
                    float fromH = FromH;
                    float fromV = FromV;
                    float toV = ToV;
                    // True until the first scan returns data; it is handed to _MeasureScan with
                    // every call.
                    bool firstScan = true;
                    // k only advances on accepted lines. The loop measures numScans-1 lines, and
                    // the last one, at ToH, follows after the loop. It stops on an abort request
                    // or when a scan returns no data, because k is then pushed to numScans.
                    for (int k = 0; !goni._AbortCommand() && k < numScans - 1; )
                    {
                        // The distance and unit of each returned result are copied onto the
                        // command, so the last successful scan decides them.
                        result = goni._MeasureScan(fromV, toV, fromH, stepStep, true, Speed,firstScan) as ResultData;
                        if (result != null)
                        {
                            scanData = result.Data as ScanData;
                            Distance = result.Distance;
                            ResultUnit = UnitType.getUnit(result.Unit);
                        }
                        else
                            scanData = null;
                        if (scanData == null)
                            k = numScans;
                        else
                        {
                            firstScan = false;
                            // The grid is created from the first scan that returns data, using the
                            // full configured ranges plus that result's distance and unit; later
                            // scans reuse it.
                            if (m_Grid == null)
                                m_Grid = new GridData(FromH, ToH, StepH, FromV, ToV, StepV, upsideDown, result.Distance, result.Unit);
                            // Only a line of exactly scanLength points is stored and counted; a
                            // line of any other length leaves k and the positions unchanged, so
                            // the same line is measured again.
                            if (scanData.Length == scanLength)
                            {
                                m_Grid.SetLine(scanData);
                                // Swapping start and end makes the next line run the opposite way,
                                // so the head moves back and forth instead of returning to the
                                // start each time.
                                float temp = toV;
                                toV = fromV;
                                fromV = temp;
                                fromH += lineStep;
                                k++;
                            }
                            // Listeners receive every returned line, accepted or not, together
                            // with the grid.
                            RaiseOnNewData(this, new Tuple<ScanData, GridData>(scanData, m_Grid));
                        }
                    }
                    // noch der letzte Scan!!
                    fromH = ToH;
                    // The last line is placed exactly at ToH rather than at the accumulated fromH,
                    // so float drift in lineStep cannot shift it. It runs after the loop however
                    // the loop ended, and it keeps the direction left by the last swap.
                    result = goni._MeasureScan(fromV, toV, fromH, stepStep, true, Speed, firstScan) as ResultData;
                    if (result != null)
                    {
                        scanData = result.Data as ScanData;
                        Distance = result.Distance;
                        ResultUnit = UnitType.getUnit(result.Unit);
                    }
                    else
                        scanData = null;
                    if (scanData != null)
                    {
                        if (m_Grid == null)
                            m_Grid = new GridData(FromH, ToH, StepH, FromV, ToV, StepV, upsideDown, result.Distance, result.Unit);
                        // As in the loop, a line of the wrong length is not stored, but here it is
                        // not measured again.
                        if (scanData.Length == scanLength)
                            m_Grid.SetLine(scanData);
                        RaiseOnNewData(this, new Tuple<ScanData, GridData>(scanData, m_Grid));
                    }
                }
                else // horizontal
                {
                    // Horizontal mode mirrors the vertical one with the axes swapped: lines run
                    // along H at a fixed V, scanLength counts the lines and numScans is the
                    // expected line length.
                    float fromH = FromH;
                    float toH = ToH;
                    float fromV = FromV;
                    bool firstScan = true;
                    // Runs scanLength-1 lines; the last one, pinned to ToV, follows after the
                    // loop.
                    for (int k = 0; !goni._AbortCommand() && k < scanLength - 1; )
                    {
                        result = goni._MeasureScan(fromH, toH, fromV, lineStep, false, Speed, firstScan) as ResultData;
                        if (result != null)
                        {
                            scanData = result.Data as ScanData;
                            Distance = result.Distance;
                            ResultUnit = UnitType.getUnit(result.Unit);
                        }
                        else
                            scanData = null;
                        if (scanData == null)
                            k = scanLength;
                        else
                        {
                            firstScan = false;
                            if (m_Grid == null)
                                m_Grid = new GridData(FromH, ToH, StepH, FromV, ToV, StepV, upsideDown, result.Distance, result.Unit);
                            // A full line has numScans points here because each line spans the H
                            // range.
                            if (scanData.Length == numScans)
                            {
                                m_Grid.SetLine(scanData);
                                float temp = toH;
                                toH = fromH;
                                fromH = temp;
                                fromV += stepStep;
                                k++;
                            }
                        }
                    }
                    // noch der letzte Scan!
                    fromV = ToV;
                    // Final line at ToV, measured once with the direction left by the last swap,
                    // like the vertical branch.
                    result = goni._MeasureScan(fromH, toH, fromV, lineStep, false, Speed,firstScan) as ResultData;
                    if (result != null)
                    {
                        scanData = result.Data as ScanData;
                        Distance = result.Distance;
                        ResultUnit = UnitType.getUnit(result.Unit);
                    }
                    else
                        scanData = null;
                    if (scanData != null)
                    {
                        if (m_Grid == null)
                            m_Grid = new GridData(FromH, ToH, StepH, FromV, ToV, StepV, upsideDown, result.Distance, result.Unit);
                        if (scanData.Length == numScans)
                            m_Grid.SetLine(scanData);
                    }
                }

                // Results are only published when every line was filled; otherwise Data and the
                // state are left unchanged here.
                if (m_Grid != null && m_Grid.IsFilled())
                {
                    // UpdateMinMax runs before _CalculateMinMax, and the packed grid then becomes
                    // Data, which _CalculateMinMax and _func_FPassedEachScan can unpack again
                    // later.
                    m_Grid.UpdateMinMax();
                    _CalculateMinMax();
                    Data = m_Grid.Pack();
                    m_ExecuteState = CommandState.csDone;
                }
            }
            else
                m_ExecuteState = CommandState.csError;
            return StopExecuting(labor);
        }


        /// <summary>
        /// handler of the polygon.valuechanged event
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void M_prop_PolygonOnValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            _CalculateMinMax();
        }

        /// <summary>
        /// after loading from database or after execution of new measurement calculate again the min/max
        /// </summary>
        private void _CalculateMinMax()
        {
            // The contour is null when the ranges fail _AllesOK, and GetMin/GetMax receive it as
            // it is.
            Tools.General.Geometry.Polygon polygon = GetClippedContour();
            if (m_Grid == null)
            {
                // After loading, the grid is rebuilt from the stored Data; if there is no data
                // that can be unpacked, nothing is changed.
                m_Grid = BlockData.TryUnpack(Data, Scope) as GridData;
                if (m_Grid == null)
                    return;
            }
            float hmax, vmax;
            float hmin, vmin;
            // Both searches report the H/V position of the extreme they find.
            float min = m_Grid.GetMin(polygon, out hmin, out vmin); // returning min and position of new min
            float max = m_Grid.GetMax(polygon, out hmax, out vmax); // returning max and position of new max
            // If max comes out below min, min is set to max, so the stored pair never has min
            // above max.
            if (max < min)
                min = max;
            // Results go into the inherited minValue/maxValue and position fields, not into the
            // Ixmin/Iymin indices used by the report getters.
            minValue = min;
            maxValue = max;
            minHPosition = hmin;
            minVPosition = vmin;
            maxHPosition = hmax;
            maxVPosition = vmax;
        }

        /// <summary>
        /// Checks whether all properties are set and their combination makes sense
        /// </summary>
        private bool _AllesOK()
        {
            // All four rules must hold. Example: FromH=0, ToH=3, StepH=2 fails because 3 < 4. Each
            // range must span at least two steps, which means at least three points per axis, and
            // each step must be at least 0.01 in size.
            bool result = true;

            // StepH to small, no scan
            if ((Math.Abs(StepH) < 0.01))
                result = false;
            // Range = StepH -> one measurement, no scan
            if (Math.Abs(ToH - FromH) < Math.Abs(2 * StepH))
                result = false;

            // StepV to small, no scan
            if ((Math.Abs(StepV) < 0.01))
                result = false;
            // Range = StepV -> one measurement, no scan
            if (Math.Abs(ToV - FromV) < Math.Abs(2 * StepV))
                result = false;

            return result;
        }

        /// <summary>
        /// get the contour of the measured area including a boundary of 0.05 * H extend
        /// and the clipped outside the basic and free polygon
        /// </summary>
        /// <returns>contour</returns>
        public Tools.General.Geometry.Polygon GetClippedContour()
        {

            // Stays null, and is returned as null, when _AllesOK fails.
            Tools.General.Geometry.Polygon result = null;
            Tools.General.Geometry.Polygon newClip = null;
            if (_AllesOK())
            {
                // Margin of 5% of the H range around the scanned area; for example FromH=-20,
                // ToH=20 gives dh=2, left=-22, right=22.
                float dh = (float)(Math.Abs(ToH - FromH) * 0.05);
                float dv = (float)(Math.Abs(ToH - FromH) * 0.05);


                float left = Math.Min(FromH, ToH) - dh;
                float right = Math.Max(FromH, ToH) + dh;
                // top and bottom are taken from the smaller and larger of FromV and ToV, so they
                // keep their meaning whatever the scan direction.
                float top = Math.Min(FromV, ToV) - dv;
                float bottom = Math.Max(FromV, ToV) + dv;



                // Capacity 6 matches the largest outline built below.
                List<PointF> points = new List<PointF>(6);

                // basicPolygon holds an ObjectID that is compared with the CutoffAreaType
                // identifiers to pick the outline; any other value falls through to the plain
                // rectangle.
                if (basicPolygon.Equals(CutoffAreaType.cutoffAreaAboveECE15))
                {
                    // ECE15 above: the outline starts at the cutoff point, rises along a slope of
                    // sinColValue15 to the right edge, then follows the right, bottom and left
                    // edges back to the cutoff height. Example: horPosCutoff=0, verPosCutoff=0,
                    // right=22 puts the second vertex at (22, about 5.694).
                    points.Add(new PointF(horPosCutoff, verPosCutoff));
                    points.Add(new PointF(right, verPosCutoff + (right - horPosCutoff) * sinColValue15));
                    points.Add(new PointF(right, bottom));
                    points.Add(new PointF(left, bottom));
                    points.Add(new PointF(left, verPosCutoff));
                }
                else if (basicPolygon.Equals(CutoffAreaType.cutoffAreaBelowECE15))
                {
                    // ECE15 below: same cutoff point and sloped edge, but the outline closes
                    // through the top edge, the smaller V, instead of the bottom.
                    points.Add(new PointF(horPosCutoff, verPosCutoff));
                    points.Add(new PointF(left, verPosCutoff));
                    points.Add(new PointF(left, top));
                    points.Add(new PointF(right, top));
                    points.Add(new PointF(right, verPosCutoff + (right - horPosCutoff) * sinColValue15));
                }
                else if (basicPolygon.Equals(CutoffAreaType.cutoffAreaAboveSAE45))
                {                    
                    // SAE45 above: from the cutoff point the outline takes a diagonal step of
                    // sae_V_plus in both H and V, runs level at verPosCutoff + sae_V_plus to the
                    // right edge, then goes round by the bottom and left edges.
                    points.Add(new PointF(horPosCutoff, verPosCutoff));
                    points.Add(new PointF(horPosCutoff + sae_V_plus, verPosCutoff + sae_V_plus));
                    points.Add(new PointF(right, verPosCutoff + sae_V_plus));
                    points.Add(new PointF(right, bottom));
                    points.Add(new PointF(left, bottom));
                    points.Add(new PointF(left, verPosCutoff));
                }
                else if (basicPolygon.Equals(CutoffAreaType.cutoffAreaBelowSAE45))
                {             
                    // SAE45 below: the mirrored outline through the top edge, ending on the same
                    // diagonal step back to the cutoff point.
                    points.Add(new PointF(horPosCutoff, verPosCutoff));
                    points.Add(new PointF(left, verPosCutoff));
                    points.Add(new PointF(left, top));
                    points.Add(new PointF(right, top));
                    points.Add(new PointF(right, verPosCutoff + sae_V_plus));
                    points.Add(new PointF(horPosCutoff + sae_V_plus, verPosCutoff + sae_V_plus));
                }
                else // cutoffAreaInverted
                {
                    // Any other basic polygon value gives the whole scanned area plus margin as a
                    // rectangle, with no cutoff edge.
                    points.Add(new PointF(left, top));
                    points.Add(new PointF(right, top));
                    points.Add(new PointF(right, bottom));
                    points.Add(new PointF(left, bottom));
                }
                // The contour carries the name of the repository object for basicPolygon, or
                // "none" when that object is not found.
                string name = "none";

                VELNENEX.Core.Object obj = _Repository.TryGetObject(basicPolygon)?.ObjectValue;
                if (obj != null)
                    name = obj.Name;
#pragma warning disable RECS0026
                result = new Tools.General.Geometry.Polygon(name, points);
#pragma warning restore RECS0026
                // When freePolygon resolves to a polygon in the repository, the contour is clipped
                // by it; otherwise the unclipped contour is returned.
                TORDAVAN.UserClient.Data.Polygon freePoly = _Repository.TryGet<TORDAVAN.UserClient.Data.Polygon>(freePolygon);
                newClip = freePoly != null ? result.Clip(freePoly.GetPolygon()) : result;
            }
            return newClip;
        }

        #region interface ICommandTypeFilterTarget

        /// <summary>
        /// Query if an zone scan command is included in a command combination type filter 
        /// </summary>
        /// <param name="filter">command combination type filter</param>
        /// <returns>true if suit. false otherwise</returns>
        bool MeasurementCombination.ICommandTypeFilterTarget.IsIncludedInTypeFilter(MeasurementCombination.CommandTypeFilter filter)
        {
            // Zone commands are governed by the filter's IncludeZone switch.
            return filter.IncludeZone;
        }

        /// <summary>
        /// Set the switch of the Zone command in a given command combination type filter
        /// </summary>
        /// <param name="filter">command combination type filter</param>
        /// <param name="isIncluded">true or false</param>
        void MeasurementCombination.ICommandTypeFilterTarget.IncludeTypeInFilter(MeasurementCombination.CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludeZone = isIncluded;
        }


        #endregion

        /// <summary>
        /// get min hor position; get from where you like, but we need it later for GradedMin
        /// </summary>
        /// <param name="index">scan index</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank if value is zero</param>
        /// <returns>the position as a string</returns>
        private string _m_GetMinCH(int index, string format, bool blankwhenzero)
        {
            float value;

            // In vertical mode index is the number of a vertical line, that is a grid column, so
            // the column is index itself; in horizontal mode index is a row, and the column of its
            // smallest value inside _clippedContour is searched.
            if (_Vertical())
            {
#pragma warning disable RECS0026
                Ixmin = index;
#pragma warning restore RECS0026
            }
            else
            {
#pragma warning disable RECS0026
                Ixmin = 0;
#pragma warning restore RECS0026
                // If no point in the row lies inside the contour, Ixmin stays 0.
                float min = float.MaxValue;
                for (int Ix = 0; Ix < m_Grid.XCount; Ix++)
                {
                    // Cells are read as m_Grid[row, column], that is [Iy, Ix].
                    if (_clippedContour == null || _clippedContour.Inside(m_Grid.XPos(Ix), m_Grid.YPos(index)))
                    {
                        float temp = m_Grid[index, Ix];
                        if (temp < min)
                        {
#pragma warning disable RECS0017
                            min = temp;
#pragma warning restore RECS0017
#pragma warning disable RECS0026
                            Ixmin = Ix;
#pragma warning restore RECS0026
                        }
                    }
                }
            }
            // Column index converted to an H position; for example XMin=-10, XStep=2, Ixmin=3
            // gives -4.
            value = m_Grid.XMin + Ixmin * m_Grid.XStep;
            // With blankwhenzero set, values within 0.0001 of zero give an empty string; other
            // values are formatted with US number formatting.
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }


        /// <summary>
        /// get min vert position; get from where you like, but we need it later for GradedMin
        /// </summary>
        /// <param name="index">scan index</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank if value is zero</param>
        /// <returns>the position as a string</returns>
        private string _m_GetMinGV(int index, string format, bool blankwhenzero)
        {
            float value;
            // Row counterpart of _m_GetMinCH: in vertical mode the row with the smallest value
            // inside the contour is searched within column index, and in horizontal mode the row
            // is index itself. Both methods must run to set both indices read by the minimum value
            // getters.
            if (_Vertical())
            {
#pragma warning disable RECS0026
                Iymin = 0;
#pragma warning restore RECS0026
                float min = float.MaxValue;
                // Iymin stays 0 when no cell of the column is inside the contour.
                for (int Iy = 0; Iy < m_Grid.YCount; Iy++)
                {
                    if (_clippedContour == null || _clippedContour.Inside(m_Grid.XPos(index), m_Grid.YPos(Iy)))
                    {
                        float temp = m_Grid[Iy, index];
                        if (temp < min)
                        {
#pragma warning disable RECS0017
                            min = temp;
#pragma warning restore RECS0017
#pragma warning disable RECS0026
                            Iymin = Iy;
#pragma warning restore RECS0026
                        }
                    }
                }
            }
            else
            {
#pragma warning disable RECS0026
                Iymin = index;
#pragma warning restore RECS0026
            }
            // Row index converted to a V position from the grid origin and step.
            value = m_Grid.YMin + Iymin * m_Grid.YStep;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }

        /// <summary>
        /// get max hor position; get from where you like, but we need it later for GradedMax
        /// </summary>
        /// <param name="index">scan index</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank if value is zero</param>
        /// <returns>the position as a string</returns>
        private string _m_GetMaxCH(int index, string format, bool blankwhenzero)
        {
            float value;
            // Same as _m_GetMinCH, but it keeps the largest value, starting from float.MinValue,
            // and writes Ixmax.
            if (_Vertical())
            {
#pragma warning disable RECS0026
                Ixmax = index;
#pragma warning restore RECS0026
            }
            else
            {
#pragma warning disable RECS0026
                Ixmax = 0;
#pragma warning restore RECS0026
                float max = float.MinValue;
                for (int Ix = 0; Ix < m_Grid.XCount; Ix++)
                {
                    if (_clippedContour == null || _clippedContour.Inside(m_Grid.XPos(Ix), m_Grid.YPos(index)))
                    {
                        float temp = m_Grid[index, Ix];
                        // Strict comparison: on equal values the first cell found is kept, as in
                        // the minimum searches.
                        if (max < temp)
                        {
#pragma warning disable RECS0017
                            max = temp;
#pragma warning restore RECS0017
#pragma warning disable RECS0026
                            Ixmax = Ix;
#pragma warning restore RECS0026
                        }
                    }
                }
            }
            value = m_Grid.XMin + Ixmax * m_Grid.XStep;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }

        /// <summary>
        /// get max vert position; get from where you like, but we need it later for GradedMax
        /// </summary>
        /// <param name="index">scan index</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank if value is zero</param>
        /// <returns>the position as a string</returns>
        private string _m_GetMaxGV(int index, string format, bool blankwhenzero)
        {
            float value;
            // Same as _m_GetMinGV for the largest value; it writes Iymax.
            if (_Vertical())
            {
#pragma warning disable RECS0026
                Iymax = 0;
#pragma warning restore RECS0026
                float max = float.MinValue;
                for (int Iy = 0; Iy < m_Grid.YCount; Iy++)
                {
                    if (_clippedContour == null || _clippedContour.Inside(m_Grid.XPos(index), m_Grid.YPos(Iy)))
                    {
                        float temp = m_Grid[Iy, index];
                        if (max < temp)
                        {
#pragma warning disable RECS0017
                            max = temp;
#pragma warning restore RECS0017
#pragma warning disable RECS0026
                            Iymax = Iy;
#pragma warning restore RECS0026
                        }
                    }
                }
            }
            else
            {
#pragma warning disable RECS0026
                Iymax = index;
#pragma warning restore RECS0026
            }
            value = m_Grid.YMin + Iymax * m_Grid.YStep;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }

        /// <summary>
        /// get min value as GradedCandela 
        /// </summary>
        /// <param name="index">unused</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank, when zero</param>
        /// <returns>the min value</returns>
        private string _m_GetGradedMinIE(int index, string format, bool blankwhenzero)
        {
            // Reads the cell located by the MINCH/MINGV tags and scales it by Factor and
            // GradeFactor; for example cell 50, Factor 2, GradeFactor 1.5 gives 150.
            if (Ixmin < 0 || Iymin < 0) return "??";  // inside Check not fulfilled!

            float value = m_Grid[Iymin, Ixmin] * Factor * GradeFactor;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }

        /// <summary>
        /// get min value as interim value
        /// </summary>
        /// <param name="index">unused</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank, when zero</param>
        /// <returns>the min value</returns>
        private string _m_GetMinIE(int index, string format, bool blankwhenzero)
        {
            // Same cell as GRADEDMINIE, but scaled by InterimFactor instead of GradeFactor.
            if (Ixmin < 0 || Iymin < 0) return "??";  // inside Check not fulfilled!
            float value = m_Grid[Iymin, Ixmin] * Factor * InterimFactor;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }

        /// <summary>
        /// get max value as GradedCandela 
        /// </summary>
        /// <param name="index">unused</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank, when zero</param>
        /// <returns>the max value</returns>
        private string _m_GetGradedMaxIE(int index, string format, bool blankwhenzero)
        {
            // Cell located by the MAXCH/MAXGV tags, scaled by Factor and GradeFactor.
            if (Ixmax < 0 || Iymax < 0) return "??";  // inside Check not fulfilled!
            float value = m_Grid[Iymax, Ixmax] * Factor * GradeFactor;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }

        /// <summary>
        /// get max value as interim value
        /// </summary>
        /// <param name="index">unused</param>
        /// <param name="format">Format for floatingpointnumber</param>
        /// <param name="blankwhenzero">blank, when zero</param>
        /// <returns>the max value</returns>
        private string _m_GetMaxIE(int index, string format, bool blankwhenzero)
        {
            // Same maximum cell, scaled by Factor and InterimFactor.
            if (Ixmax < 0 || Iymax < 0) return "??";  // inside Check not fulfilled!
            float value = m_Grid[Iymax, Ixmax] * Factor * InterimFactor;
            if (0.0001 < Math.Abs(value) || !blankwhenzero)
#pragma warning disable ECS0002
                return value.ToString(Tools.General.Util.AutoFloatFormat(value, format), Tools.General.Util.nfi_us);
#pragma warning restore ECS0002
            else
                return "";
        }


        /// <summary>
        /// GD command PASSED; get result whether candela is inside limits. Use for the area scans.
        /// </summary>
        /// <param name="index">unused</param>
        /// <param name="format">Format for floating point</param>
        /// <param name="blankwhenzero">blank if value is 0</param>
        /// <returns>string read from database</returns>
        protected override string _m_GetPassed(int index, string format, bool blankwhenzero)
        {
            // format holds the result texts: the text before '|' is returned on failure and the
            // text after it on success, as in "FAIL|OK". Without a '|', success gives an empty
            // string.
            string[] s = format.Split('|');
            // test extremes!
            float minValue, maxValue;
            bool validMin;
            // An index still at -1 means the search for that extreme has not run since NAME; the
            // other extreme is then used for both, and if both are missing both are tested as 0.
            if (Ixmin < 0 || Iymin < 0)
            {
#pragma warning disable RECS0017
                minValue = 0; // should not happen, but could be in case of problems with clipped polygon!
#pragma warning restore RECS0017
#pragma warning disable RECS0026
                validMin = false;
#pragma warning restore RECS0026
            }
            else
            {
                // These minValue/maxValue are locals that hide the fields set by _CalculateMinMax;
                // only the cells found through the index fields are tested.
                minValue = m_Grid[Iymin, Ixmin] * Factor;
                validMin = true;
            }
            bool validMax;
            if (Ixmax < 0 || Iymax < 0)
            {
#pragma warning disable RECS0017
                maxValue = 0; // should not happen, but could be in case of problems with clipped polygon!
#pragma warning restore RECS0017
#pragma warning disable RECS0026
                validMax = false;
#pragma warning restore RECS0026
            }
            else
            {
                maxValue = m_Grid[Iymax, Ixmax] * Factor;
                validMax = true;
            }
            if (validMin && !validMax)
                maxValue = minValue;
            if (!validMin && validMax)
                minValue = maxValue;
            // The tested minimum is the smaller, and the tested maximum the larger, of the interim
            // and graded scalings, so both are covered. Example: minValue 10, InterimFactor 1,
            // GradeFactor 1.2 tests 10 against the lower limit; maxValue 100 tests 120 against the
            // upper.
            if (_m_FPassed(lowerLimit, upperLimit, Math.Min(minValue * InterimFactor, minValue * GradeFactor), Math.Max(maxValue * InterimFactor, maxValue * GradeFactor)))
            {
                if (s.Length > 1)
                    return s[1];
                else
                    return "";
            }
            else
            {
                if (s.Length == 0)
#pragma warning disable ECS0002
                    return string.Format("NOT");
#pragma warning restore ECS0002
                else
                    return s[0];
            }
        }

        /// <summary>
        /// get Properties of the area scan out of the database
        /// </summary>
        /// <param name="tag"> tag for property</param>
        /// <param name="index">unused</param>
        /// <param name="format">Format (for floats)</param>
        /// <param name="blankwhenzero">blank when zero</param>
        public override string _ToString(string tag, int index, string format, bool blankwhenzero)
        {
            // Tags are matched regardless of case. NAME must be requested first: it resets the
            // four indices to -1 and caches the contour used by the MINCH, MINGV, MAXCH and MAXGV
            // searches, whose results the value and PASSED tags then read.
            switch (tag.ToUpper())
            {
                case "NAME":
                    Ixmin = -1;
                    Iymin = -1;
                    Ixmax = -1;
                    Iymax = -1;
                    _clippedContour = GetClippedContour();
                    return _m_GetName(index, format, blankwhenzero);
                case "TYPE":
                    return _m_GetType(index, format, blankwhenzero);
                case "MINCH":
                    return _m_GetMinCH(index, format, blankwhenzero);
                case "MINGV":
                    return _m_GetMinGV(index, format, blankwhenzero);
                case "GRADEDMINIE":
                    return _m_GetGradedMinIE(index, format, blankwhenzero);
                case "MINIE":
                    return _m_GetMinIE(index, format, blankwhenzero);
                case "MAXCH":
                    return _m_GetMaxCH(index, format, blankwhenzero);
                case "MAXGV":
                    return _m_GetMaxGV(index, format, blankwhenzero);
                case "GRADEDMAXIE":
                    return _m_GetGradedMaxIE(index, format, blankwhenzero);
                case "MAXIE":
                    return _m_GetMaxIE(index, format, blankwhenzero);
                case "UNIT":
                    return _m_GetUnit(index, format, blankwhenzero);
                case "PASSED":
                    return _m_GetPassed(index, format, blankwhenzero);
                default:
                    return base._ToString(tag, index, format, blankwhenzero);
            }
        }

        /// <summary>
        /// checks whether the given values are inside the limits
        /// </summary>
        /// <param name="lowLim">Lower limit</param>
        /// <param name="uppLim">Upper limit</param>
        /// <param name="minMainResult">Min value of scan</param>
        /// <param name="maxMainResult">Max. value of scan</param>
        /// <returns>true, if values are inside limits</returns>
        private bool _m_FPassed(float lowLim, float uppLim, float minMainResult, float maxMainResult)
        {
            bool low;
            float test;
            // A lower limit of 0 or below means the lower limit is not checked.
            if (0 < lowLim)
            {
                low = false;
                // When only the maximum test is on, the lower limit is compared with the maximum;
                // in every other combination it is compared with the minimum.
                if (!miniTest && maxiTest)
                    test = maxMainResult;
                else
                    test = minMainResult;
                if (lowLim <= test)
                    low = true;
            }
            else
                low = true;
            bool upp;
            // The upper limit is checked only when it is above the lower limit; for example
            // lowLim=100, uppLim=0 checks only test >= 100.
            if (lowLim < uppLim)
            {
                upp = false;
                // When only the minimum test is on, the upper limit is compared with the minimum;
                // otherwise with the maximum.
                if (miniTest && !maxiTest)
                    test = minMainResult;
                else
                    test = maxMainResult;
                if (test <= uppLim)
                    upp = true;
            }
            else
                upp = true;
            return low & upp;
        }

        /// <summary>
        /// looks all scans if limits are exceeded
        /// </summary>
        /// <param name="lowLim">Lower limit</param>
        /// <param name="uppLim">Upper limit</param>
        /// <returns>true, if values are inside limits</returns>
        public bool _func_FPassedEachScan(IDependenceTarget target, float lowLim, float uppLim)
        {
            // Reads the stored Data for the given target, not m_Grid; data that is missing or
            // cannot be unpacked counts as failed.
            GridData grid = BlockData.TryUnpack(_prop_Data.GetValue(target), Scope) as GridData;
            if (grid == null)
                return false;
            // A scan is a grid column in the vertical direction and a row otherwise; the direction
            // is read from Direction here rather than from _Vertical().
            if (Direction.Equals(Datatypes.Direction.Vertical))
            {
                for (int Ix = 0; Ix < grid.XCount; Ix++)
                {
                    // Extremes are taken over every cell of the column, without the contour
                    // clipping used by the report getters.
                    float min = float.MaxValue;
                    float max = float.MinValue;
                    for (int Iy = 0; Iy < grid.YCount; Iy++)
                    {
                        float temp = grid[Iy, Ix];
                        if (temp < min)
                        {
#pragma warning disable RECS0017
                            min = temp;
#pragma warning restore RECS0017
                        }
                        if (max < temp)
                        {
#pragma warning disable RECS0017
                            max = temp;
#pragma warning restore RECS0017
                        }
                    }
                    float minR = min * Factor;
                    float maxR = max * Factor;
                    // Same scaling and limit test as PASSED; the first failing scan ends the check
                    // with false.
                    bool result = _m_FPassed(lowLim, uppLim, Math.Min(minR * InterimFactor, minR * GradeFactor), Math.Max(maxR * InterimFactor, maxR * GradeFactor));
                    if (!result)
                        return false;
                }
            }
            else
            {
                // Row-wise counterpart for horizontal scans.
                for (int Iy = 0; Iy < grid.YCount; Iy++)
                {
                    float min = float.MaxValue;
                    float max = float.MinValue;
                    for (int Ix = 0; Ix < grid.XCount; Ix++)
                    {
                        float temp = grid[Iy, Ix];
                        if (temp < min)
                        {
#pragma warning disable RECS0017
                            min = temp;
#pragma warning restore RECS0017
                        }
                        if (max < temp)
                        {
#pragma warning disable RECS0017
                            max = temp;
#pragma warning restore RECS0017
                        }
                    }
                    float minR = min * Factor;
                    float maxR = max * Factor;
                    bool result = _m_FPassed(lowLim, uppLim, Math.Min(minR * InterimFactor, minR * GradeFactor), Math.Max(maxR * InterimFactor, maxR * GradeFactor));
                    if (!result)
                        return false;
                }
            }
            // Also true when the grid holds no scans.
            return true;
        }

        /// <summary>
        /// Horizontal cutoff position
        /// </summary>
        public virtual IValueProperty<float> _prop_horPosCutoff
        {
            // Property objects are created on first access through _CreateProperty with their
            // field identifier and then kept in the backing field; the setter replaces the backing
            // field without creating anything. The other properties below follow the same pattern.
            get
            {
                if (_m_prop_horPosCutoff == null)
                    _CreateProperty(_fieldID_horPosCutoff, ref _m_prop_horPosCutoff);
                return _m_prop_horPosCutoff;
            }
            set { _m_prop_horPosCutoff = value; }
        }

        /// <summary>
        /// Field identifier handed to _CreateProperty for this property.
        /// </summary>
        public static readonly Guid _fieldID_horPosCutoff = new Guid("0cc3af07-e97b-48b1-a7cb-0a6bd7f0af32");
        private IValueProperty<float> _m_prop_horPosCutoff;

        /// <summary>
        /// H coordinate of the cutoff point, the corner from which GetClippedContour builds the
        /// cutoff outlines.
        /// </summary>
        public float horPosCutoff
        {
            get { return _prop_horPosCutoff.Value; }
            set { _prop_horPosCutoff.Value = value; }
        }

        /// <summary>
        /// Vertical cutoff position
        /// </summary>
        public virtual IValueProperty<float> _prop_verPosCutoff
        {
            get
            {
                if (_m_prop_verPosCutoff == null)
                    _CreateProperty(_fieldID_verPosCutoff, ref _m_prop_verPosCutoff);
                return _m_prop_verPosCutoff;
            }
            set { _m_prop_verPosCutoff = value; }
        }

        public static readonly Guid _fieldID_verPosCutoff = new Guid("306fc212-d051-4cfe-9825-9a360551ec26");
        private IValueProperty<float> _m_prop_verPosCutoff;

        /// <summary>
        /// V coordinate of the cutoff point; the sloped and stepped edges start at this height.
        /// </summary>
        public float verPosCutoff
        {
            get { return _prop_verPosCutoff.Value; }
            set { _prop_verPosCutoff.Value = value; }
        }



        /// <summary>
        /// ObjectID of traffic variant
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Traffic
        {
            // Created lazily like _prop_horPosCutoff.
            get
            {
                if (_m_prop_Traffic == null)
                    _CreateProperty(_fieldID_Traffic, ref _m_prop_Traffic);
                return _m_prop_Traffic;
            }
            set { _m_prop_Traffic = value; }
        }

        public static readonly Guid _fieldID_Traffic = new Guid("fe4e5a50-22a4-4c68-99f5-e9ed141c7c41");
        private IValueProperty<ObjectID> _m_prop_Traffic;

        public ObjectID Traffic
        {
            get { return _prop_Traffic.Value; }
            set { _prop_Traffic.Value = value; }
        }


        /// <summary>
        /// ObjectID of basic polygon
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_basicPolygon
        {
            get
            {
                if (_m_prop_basicPolygon == null)
                    _CreateProperty(_fieldID_basicPolygon, ref _m_prop_basicPolygon);
                return _m_prop_basicPolygon;
            }
            set { _m_prop_basicPolygon = value; }
        }

        public static readonly Guid _fieldID_basicPolygon = new Guid("02b96f82-68d0-4f2a-beae-e6283f4033b4");
        private IValueProperty<ObjectID> _m_prop_basicPolygon;

        /// <summary>
        /// ObjectID that selects the cutoff outline in GetClippedContour and names the contour; its
        /// property's ValueChanged event is the one hooked in _InitPhase2.
        /// </summary>
        public ObjectID basicPolygon
        {
            get { return _prop_basicPolygon.Value; }
            set { _prop_basicPolygon.Value = value; }
        }


        /// <summary>
        /// ObjectID of free polygon
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_freePolygon
        {
            get
            {
                if (_m_prop_freePolygon == null)
                    _CreateProperty(_fieldID_freePolygon, ref _m_prop_freePolygon);
                return _m_prop_freePolygon;
            }
            set { _m_prop_freePolygon = value; }
        }

        public static readonly Guid _fieldID_freePolygon = new Guid("5c22401b-09b6-4fb3-892c-d8b5eb26c416");
        private IValueProperty<ObjectID> _m_prop_freePolygon;

        /// <summary>
        /// ObjectID of a repository polygon that further clips the contour; if it does not resolve
        /// to a polygon, no clipping is applied.
        /// </summary>
        public ObjectID freePolygon
        {
            get { return _prop_freePolygon.Value; }
            set { _prop_freePolygon.Value = value; }
        }


        /// <summary>
        /// Whether to test all scans
        /// </summary>
        public virtual IValueProperty<bool> _prop_TestEachScan
        {
            get
            {
                if (_m_prop_TestEachScan == null)
                    _CreateProperty(_fieldID_TestEachScan, ref _m_prop_TestEachScan);
                return _m_prop_TestEachScan;
            }
            set { _m_prop_TestEachScan = value; }
        }

        public static readonly Guid _fieldID_TestEachScan = new Guid("6e60d223-1398-480b-8ad9-5186e148d9d4");
        private IValueProperty<bool> _m_prop_TestEachScan;

        /// <summary>
        /// Flag read from and written to the lazily created property above.
        /// </summary>
        public bool TestEachScan
        {
            get { return _prop_TestEachScan.Value; }
            set { _prop_TestEachScan.Value = value; }
        }
    }
}
