/*
 * Finds where the measured value peaks inside a horizontal and vertical angle window on a
 * goniometer, and stores that position and value as both the max and the min result of the
 * command. Execute clamps the resolution and then runs one of two searches. MaximumSearchFast
 * alternates line scans along the two axes around a moving center and shrinks the spans until the
 * center settles. MaximumSearchSlow scans whole grids row by row and repeats on smaller windows
 * around the best grid point. Both write the maximum straight onto the command, after which
 * Execute measures once more at that position to fill the device and scope results. The remaining
 * methods let a finished Maximum answer, or be copied into, another Maximum whose window it
 * covers, and expose the window bounds as persisted properties that are created on first use.
 */
using VELNENEX.Core;
using System;
using System.Collections.Generic;

using Tools.General.ELVIFEN;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.VirtualGoniometer;

using static VELNENEX.Core.Types.Blob;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Implements the type filter and the virtual-goniometer conversion interfaces, so that a
    /// finished Maximum can stand in for another Maximum whose window lies inside its own.
    /// </summary>
    public class Maximum : MeasureCommand, MeasurementCombination.ICommandTypeFilterTarget
    , VirtualGoniometer.IConvertCommand<Maximum, Maximum>,
      VirtualGoniometer.IConvertCommands
        , VirtualGoniometer.IHaveAreaInterval
        , VirtualGoniometer.IHaveHorizontalInterval
        , VirtualGoniometer.IHaveVerticalInterval
    {
        /// <summary>
        /// Position and value of one scan maximum. MaximumSearchFast keeps one of these per scan
        /// direction and takes the next center from them.
        /// </summary>
        public struct ValuePoint
        {
            public float H_Pos;
            public float V_Pos;
            public float M_Val;
        }
        /// <summary>
        /// Text form of the class identifier, parsed once into _ClassID.
        /// </summary>
        public const string _ClassIDString = "7e4117e5-4711-c1a5-0107-000000000001";
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Scan speed for MaximumSearchSlow. Execute resets it to ObjectID.Null before the search,
        /// and the slow search then sets it from Speed or from m_speeds.
        /// </summary>
        protected VELNENEX.Core.ObjectID m_speedID;
        /// <summary>
        /// Horizontal step for each refinement level of the slow search, paired index by index with
        /// m_speeds. Its length is the number of levels, so m_speeds must be at least as long.
        /// </summary>
        float[] m_hsteps = new float[] { 0.25f, 0.05f, 0.01f };
        /// <summary>
        /// Speed numbers passed to ScanSpeed.GetSpeed for the matching m_hsteps level. They are
        /// used when Speed is not valid, and after every level change.
        /// </summary>
        int[] m_speeds = new int[] { 4, 3, 2 };



        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);

        /// <summary>
        /// Identifiers passed to _CreateProperty, one for each persisted field below.
        /// </summary>
        public static readonly Guid _fieldID_FromH = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 1);

        public static readonly Guid _fieldID_ToH = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 2);

        public static readonly Guid _fieldID_FromV = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 4);

        public static readonly Guid _fieldID_ToV = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 5);

        public static readonly Guid _fieldID_Resolution = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 3);

        public static readonly Guid _fieldID_SearchType = new Guid(0xd1ebb791, 0xaec1, 0x4061, 0xb5, 0xb1, 0xfb, 0x89, 0x25, 0xe1, 0xa1, 0xd4);

        public static readonly Guid _fieldID_Speed = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 7);

        public static readonly Guid _fieldID_Data = new Guid(0x7e4117e5, 0x4711, 0xf1ed, 1, 7, 0, 0, 0, 0, 0, 0x15);

        public Maximum(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Clears the stored Data blob after the base reset, so a reset command carries no blob
        /// from an earlier run.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);
            Data = VELNENEX.Core.Types.Blob.BlobData.Empty;
        }

        /// <summary>
        /// Returns csError when the laboratory is not a goniometer. Every other exit goes through
        /// StopExecuting, which is handed the goniometer each time.
        /// </summary>
        public override ObjectID Execute(Devices.ILaboratory labor)
        {
            var gonio = labor as Devices.ILaborGoniometer;
            if (gonio == null)
            {
                return Datatypes.CommandState.csError;
            }
            if (!StartExecuting(gonio))
            {
                return StopExecuting(gonio);
            }
            // _CheckSpeed runs before m_speedID is cleared, and the range is set to rangeMax
            // before any scan starts.
            _CheckSpeed(gonio, _prop_Speed);
            m_speedID = ObjectID.Null;
            _SetLocalRange(gonio, Datatypes.Range.rangeMax);
            // Resolution is raised to at least the device's minimum step and then to at least
            // 0.01. For example, 0.005 with a 0.02 step becomes 0.02, and 0.005 with a 0.001 step
            // becomes 0.01. Only the fast search receives this clamped value; the slow search
            // reads Resolution directly.
            float resolution = Resolution;
            float stepsize = gonio.MinStepSize();
            if (resolution < stepsize) resolution = stepsize;
            if (resolution < 0.01f) resolution = 0.01f;
            // Any SearchType other than Fast selects the slow grid search.
            if (SearchType.Equals(Datatypes.MaximumSearch.Fast))
            {
                m_ExecuteState = MaximumSearchFast(gonio, FromH, ToH, FromV, ToV, resolution, Speed, this);
            }
            else
            {
                m_ExecuteState = MaximumSearchSlow(gonio);
            }
            // On abort or error, the max fields keep whatever the search wrote so far, and no
            // final point measurement follows.
            if (m_ExecuteState != Datatypes.CommandState.csDone)
            {
                return StopExecuting(gonio);
            }

            // A final measurement at the found position supplies the device-side value and
            // distance, with min and max both set to it; its translation into the scope fills the
            // scope-side result. If the measurement is not a ResultPoint, or the translation is
            // null, the matching fields keep their previous values.
            ResultPoint mp = gonio._MeasurePoint(maxHPosition, maxVPosition) as ResultPoint;
            if (mp != null)
            {
                maxDeviceValue = mp.E;
                minDeviceValue = mp.E;
                DeviceDistance = mp.Distance;
                DeviceUnit = Datatypes.UnitType.getUnit(mp.Unit);
                ResultPoint conv = gonio.TranslateIntoScope(mp);
                if (conv != null)
                {
                    maxValue = conv.E;
                    minValue = conv.E;
                    Distance = conv.Distance;
                    ResultUnit = Datatypes.UnitType.getUnit(conv.Unit);
                }
            }
            return StopExecuting(gonio);
        }

        /// <summary>
        /// Being static, this method writes all results to measureCommand rather than to this
        /// instance. Each round scans one line across the vertical range at the current h and one
        /// across the horizontal range at the current v, then moves the center (h, v) to the best
        /// positions found. It returns csDone, csAbort when an abort is pending after a round, or
        /// csError for a null goniometer.
        /// </summary>
        public static VELNENEX.Core.ObjectID MaximumSearchFast(Devices.ILaborGoniometer gonio, float fromH, float toH, float fromV, float toV, float accuracy, VELNENEX.Core.ObjectID speed, MeasureCommand measureCommand)
        {
            if (gonio == null)
            {
                return Datatypes.CommandState.csError;
            }

            var ret_value = Datatypes.CommandState.csDone;

            // The vertical-range scans use the speed the goniometer derives from the given
            // horizontal speed.
            VELNENEX.Core.ObjectID hSpeedID = speed;
            VELNENEX.Core.ObjectID vSpeedID = gonio._GetCorrespondingVerticalSpeed(hSpeedID);

            float hFrom, hTo;
            float vFrom, vTo;

            bool exit = false;
            bool first = true;

            // The search ends at round 8 at the latest. It never ends before round 3 unless it is
            // aborted or the device returns a single point.
            const int maximumSteps = 7;
            
            // Bounds may come in either order; they are sorted so that hFrom <= hTo.
            if (fromH < toH)
            {
                hFrom = fromH;
                hTo = toH;
            }
            else
            {
                hFrom = toH;
                hTo = fromH;
            }

            bool useSymmetry;
            ValuePoint hfirst, hsecond;

            bool symmetryH = false;

            float fixedHFrom = hFrom;
            float fixedHTo = hTo;
            // When the range spans zero, every horizontal-range line is widened to cover [-0.5,
            // 0.5] clipped to the range. For example, -10..10 gives -0.5..0.5, and -0.2..10 gives
            // -0.2..0.5.
            if ((hFrom < 0) && (0 < hTo))
            {
                symmetryH = true;
                fixedHFrom = (float)Math.Max(hFrom, -0.5);
                fixedHTo = (float)Math.Min(hTo, 0.5);
            }

            // The first half-span is half the range with a floor of 1.0. For example, -10..10
            // gives 10, and 0..1 gives 1.0 instead of 0.5. The start center is the midpoint of the
            // range.
            float hStep = (hTo - hFrom) / 2;

            if (hStep < 1.0) hStep = 1.0f;

            float h = (hFrom + hTo) / 2;

            if (fromV < toV)
            {
                vFrom = fromV;
                vTo = toV;
            }
            else
            {
                vFrom = toV;
                vTo = fromV;
            }

            bool symmetryV = false;

            float fixedVFrom = vFrom;
            float fixedVTo = vTo;
            // Same zero-spanning widening as for the horizontal range.
            if ((vFrom < 0) && (0 < vTo))
            {
                symmetryV = true;
                fixedVFrom = (float)Math.Max(vFrom, -0.5);
                fixedVTo = (float)Math.Min(vTo, 0.5);
            }

            float vStep = (vTo - vFrom) / 2;

            if (vStep < 1.0) vStep = 1.0f;

            float v = (vFrom + vTo) / 2;

            // Scan step for both line directions. It starts at 0.5 and shrinks each round, but
            // never below the goniometer's minimum step read next.
            float dAccuracy = 0.5f;

            float stepsize = gonio.MinStepSize(false);

            // maxResult holds the largest raw scan value across all rounds and is the only value
            // used for comparisons. measureCommand.maxValue holds that value multiplied by the
            // scope's unit factor.
            measureCommand.maxValue = 0;
            hfirst.M_Val = 0;
            hfirst.H_Pos = 0;
            hfirst.V_Pos = 0;
            hsecond.M_Val = 0;
            hsecond.H_Pos = 0;
            hsecond.V_Pos = 0;

            int step = 1;

            float maxResult = 0;

            float mOld = 0;

            while (!exit)
            {
                //
                // first measure an horizontal line
                //

                float n1 = v - vStep;
                // The vertical span is v ± vStep clipped to the range, then stretched to cover
                // fixedVFrom..fixedVTo when symmetryV is set. For example, v=5 and vStep=1 in
                // -10..10 give n1=-0.5 and n2=6.
                if (n1 < vFrom) n1 = vFrom;
                if (symmetryV && (n1 > fixedVFrom)) n1 = fixedVFrom;

                float n2 = v + vStep;
                if (n2 > vTo) n2 = vTo;
                if (symmetryV && (n2 < fixedVTo)) n2 = fixedVTo;

                // V is the fixed position of the scan on the other axis, starting at h. The inner
                // loop may move it and scan again.
                float V = h;

                // float.MinValue marks that no non-improving scan has been seen yet on this line.
                mOld = float.MinValue;

                // useSymmetry works as the done flag for this line, so starting it from the abort
                // state skips the line when an abort is pending.
                useSymmetry = gonio._AbortCommand();

                while (!useSymmetry)
                {
                    // first stays true, and is passed to every scan call, until a scan returns
                    // data.
                    Tools.General.Result result = gonio._MeasureScan(n1, n2, V, dAccuracy, true, vSpeedID, first);
                    if (result is ResultData)
                    {
                        var data = result as ResultData;
                        ScanData scan = new ScanData(data.Data as ScanData, gonio.Scope);
                        if (scan != null)
                        {
                            first = false;

                            // GetMax writes into fixedHTo and fixedVTo. From here on they hold the
                            // position of the latest scan maximum, which the later n2 clamps and
                            // UnitFactor calls read.
                            float m = scan.GetMax(out fixedHTo, out fixedVTo);

                            // A scan that beats the overall maximum, or this direction's best,
                            // ends the line. Otherwise the first non-improving scan moves V
                            // halfway toward hsecond.H_Pos and retries. A move smaller than 0.01
                            // ends the line; for example, V=3 and H_Pos=3.01 give newV=3.005, a
                            // change of 0.005.
                            if (maxResult < m)
                            {
                                maxResult = m;
                                measureCommand.maxValue = (float)((m * gonio.Scope.UnitFactor(data.Distance, data.Unit, fixedHTo, fixedVTo)));

                                measureCommand.maxHPosition = fixedHTo;
                                measureCommand.maxVPosition = fixedVTo;

                                hsecond.M_Val = m;
                                hsecond.H_Pos = fixedHTo;
                                hsecond.V_Pos = fixedVTo;

                                useSymmetry = true;
                            }
                            else if (hsecond.M_Val < m)
                            {
                                hsecond.M_Val = m;
                                hsecond.H_Pos = fixedHTo;
                                hsecond.V_Pos = fixedVTo;

                                useSymmetry = true;
                            }
                            else if (mOld.Equals(float.MinValue))
                            {
                                mOld = m;
                                float newV = (hsecond.H_Pos + V) / 2;
                                if ((Math.Abs(newV - V) < 0.01))
                                {
                                    useSymmetry = true;
                                }
                                else
                                {
                                    V = newV;
                                }
                            }
                            else if (m < mOld)
                            {
                                useSymmetry = true;
                            }
                            else
                            {
                                // A value equal to or above mOld halves the distance to
                                // hsecond.H_Pos again, with the same 0.01 cutoff; a lower value
                                // ended the line just above.
                                float newV = (hsecond.H_Pos + V) / 2;
                                if ((Math.Abs(newV - V) < 0.01))
                                {
                                    useSymmetry = true;
                                }
                                else
                                {
                                    V = newV;
                                }
                            }
                        }
                    }
                    else if (result is ResultPoint)
                    {
                        // A single point from the device is taken as the final maximum, with its X
                        // and Y as the position, and ends the whole search rather than just this
                        // line.
                        var data = (ResultPoint)result;

                        measureCommand.maxValue = (float)((data.E * gonio.Scope.UnitFactor(data.Distance, data.Unit, fixedHTo, fixedVTo)));
                        measureCommand.maxHPosition = data.X;
                        measureCommand.maxVPosition = data.Y;

                        hsecond.M_Val = data.E;
                        hsecond.H_Pos = data.X;
                        hsecond.V_Pos = data.Y;

                        useSymmetry = true;
                        exit = true;

                        break;
                    }
                    else
                    {
                        // Any other result, null included, is logged unless an abort is pending,
                        // and the same scan is repeated.
                        if (!gonio._AbortCommand())
                        {
                            Log.Warn("result of type " + (result == null ? "<null>" : string.Format("{0}", result.GetType())) + " not expected");
                        }
                    }
                    // An abort between scans ends the line; the round check further down then ends
                    // the search as aborted.
                    if (gonio._AbortCommand()) useSymmetry = true;
                }

                //
                // second measure an vertical line
                //

                n1 = h - hStep;
                // The horizontal span is h ± hStep clipped to the range, then stretched by the
                // symmetryH bounds. fixedHTo may by now hold the last scan maximum position, as
                // written by GetMax above.
                if (n1 < hFrom) n1 = hFrom;
                if (symmetryH && (n1 > fixedHFrom)) n1 = fixedHFrom;

                n2 = h + hStep;
                if (n2 > hTo) n2 = hTo;
                if (symmetryH && (n2 < fixedHTo)) n2 = fixedHTo;

                // This direction scans at the fixed position v, and its best point goes to hfirst.
                V = v;

                mOld = float.MinValue;

                useSymmetry = gonio._AbortCommand();

                while (!useSymmetry)
                {
                    // Scans with the flag false and the horizontal speed, unlike the true/vSpeedID
                    // scan of the first line.
                    Tools.General.Result result = gonio._MeasureScan(n1, n2, V, dAccuracy, false, hSpeedID, first);
                    // A null result does nothing, and the scan repeats unless an abort is pending.
                    if (result != null)
                    {

                        if (result is ResultData)
                        {

                            var data = result as ResultData;
                            ScanData scan = new ScanData(data.Data as ScanData, gonio.Scope);
                            if (scan != null)
                            {
                                first = false;

                                float max = scan.GetMax(out fixedHTo, out fixedVTo);
                                if (maxResult < max)
                                {
                                    maxResult = max;
                                    measureCommand.maxValue = (float)((max * gonio.Scope.UnitFactor(data.Distance, data.Unit, fixedHTo, fixedVTo)));

                                    measureCommand.maxHPosition = fixedHTo;
                                    measureCommand.maxVPosition = fixedVTo;

                                    hfirst.M_Val = max;
                                    hfirst.H_Pos = fixedHTo;
                                    hfirst.V_Pos = fixedVTo;

                                    useSymmetry = true;
                                }
                                else if (hfirst.M_Val < max)
                                {
                                    hfirst.M_Val = max;
                                    hfirst.H_Pos = fixedHTo;
                                    hfirst.V_Pos = fixedVTo;

                                    useSymmetry = true;
                                }
                                else if (mOld.Equals(float.MinValue))
                                {
                                    // Moves V halfway toward hfirst.V_Pos, mirroring the first
                                    // direction's move toward hsecond.H_Pos.
                                    mOld = max;
                                    float newH = (hfirst.V_Pos + V) / 2;
                                    if ((Math.Abs(newH - V) < 0.01))
                                    {
                                        useSymmetry = true;
                                    }
                                    else
                                    {
                                        V = newH;
                                    }
                                }
                                else if (max < mOld)
                                {
                                    useSymmetry = true;
                                }
                                else
                                {
                                    float newH = (hfirst.V_Pos + V) / 2;
                                    if ((Math.Abs(newH - V) < 0.01))
                                    {
                                        useSymmetry = true;
                                    }
                                    else
                                    {
                                        V = newH;
                                    }
                                }
                            }
                        }
                        else if (result is ResultPoint)
                        {
                            // As in the first line, a single point ends the whole search. It is
                            // stored in hsecond, and with exit set, the round check below still
                            // runs once before the outer loop ends.
                            var data = (ResultPoint)result;

                            measureCommand.maxValue = (float)((data.E * gonio.Scope.UnitFactor(data.Distance, data.Unit, fixedHTo, fixedVTo)));
                            measureCommand.maxHPosition = data.X;
                            measureCommand.maxVPosition = data.Y;

                            hsecond.M_Val = data.E;
                            hsecond.H_Pos = data.X;
                            hsecond.V_Pos = data.Y;

                            useSymmetry = true;
                            exit = true;
                            break;
                        }
                        else
                        {
                            Log.Warn(string.Format("result of type {0} not expected", result.GetType()));
                        }

                    }
                    if (gonio._AbortCommand()) useSymmetry = true;
                }

                // Convergence check: dist is how far the center moves, from (h, v) to
                // (hfirst.H_Pos, hsecond.V_Pos).
                if (!gonio._AbortCommand())
                {
                    float dH = h - hfirst.H_Pos;
                    float dV = v - hsecond.V_Pos;

                    float dist = dH * dH + dV * dV;

                    if (dist > 0)
                    {
                        dist = (float)Math.Sqrt(dist);
                    }

                    // A round counts as settled when the move is under 1.5 times the accuracy; for
                    // example, accuracy 0.1 needs dist < 0.15. Settling ends the search only from
                    // round 3 on, while round 8 ends it in any case.
                    float aDist = accuracy * 1.5f;

                    Log.Info(string.Format("{0}: H={1:0.00} V={2:0.00} M=={3}  dist={4:0.000} < {5:0.000} = {6}", step, hfirst.H_Pos, hsecond.V_Pos, measureCommand.maxValue, dist, aDist, dist < aDist));

                    if (step > 2)
                    {
                        if ((step> maximumSteps) || (dist < aDist))
                        {
                            exit = true;
                        }
                    }

                    // Half-spans shrink by a factor of 0.666, rounded to two decimals, while above
                    // 0.5: 10, 6.66, 4.44, 2.96, 1.97, 1.31, 0.87, 0.58, 0.39. Once at or below
                    // 0.5 they stay fixed.
                    if (hStep > 0.5)
                        hStep = (float)Math.Round(hStep * 0.666, 2);

                    // The new center takes H from the best horizontal-range scan point and V from
                    // the best vertical-range scan point.
                    h = hfirst.H_Pos;

                    if (vStep > 0.5)
                        vStep = (float)Math.Round(vStep * 0.666, 2);

                    v = hsecond.V_Pos;

                    // The scan step follows the same shrink (0.5, 0.33, 0.22, 0.15, 0.1, 0.07 and
                    // so on) and is floored at the goniometer's minimum step.
                    dAccuracy = (float)Math.Round(dAccuracy * 0.666, 2);
                    if (dAccuracy < stepsize) dAccuracy = stepsize;


                    step++;
                }
                else
                {
                    // An abort ends the search with csAbort, and the max fields keep the last
                    // values written.
                    exit = true;

                    ret_value = Datatypes.CommandState.csAbort;
                }

            }

            // The command reports a single point, so on every exit from the loop, abort included,
            // min mirrors max.
            measureCommand.minValue = measureCommand.maxValue;
            measureCommand.minHPosition = measureCommand.maxHPosition;
            measureCommand.minVPosition = measureCommand.maxVPosition;

            return ret_value;
        }

        /// <summary>
        /// Scans whole grids row by row, takes the grid maximum as the new center, and repeats with
        /// a smaller window and finer steps. It stops at the last m_hsteps level, or when the mean
        /// step sqrt(hstep·vstep) falls below Resolution. Results go to this instance. It returns
        /// csAbort if an abort is pending at the end, and csDone otherwise, including when labor is
        /// not a goniometer.
        /// </summary>
        protected ObjectID MaximumSearchSlow(Devices.ILaboratory labor)
        {
            var laborResult = Datatypes.CommandState.csDone;
            var gonio = labor as Devices.ILaborGoniometer;
            if (gonio != null)
            {

                // Rows per window on the coarse passes: the vertical step is the window height
                // divided by 10.
                const int steps = 10;

                int count = m_hsteps.GetLength(0);

                float hfrom = FromH;
                float hto = ToH;
                if (ToH < FromH)
                {
                    hfrom = ToH;
                    hto = FromH;
                }

                float vfrom = FromV;
                float vto = ToV;
                // Rows are scanned upward from vstart, or downward from vstop when the V bounds
                // were given in descending order.
                int inversion = 1;
                if (ToV < FromV)
                {
                    vfrom = ToV;
                    vto = FromV;
                    inversion = -1;
                }
                float hRange = Math.Abs(hto - hfrom);
                float vRange = Math.Abs(vto - vfrom);
                float hstart = hfrom;
                float hstop = hto;
                float vstart = vfrom;
                float vstop = vto;

                // The first pass uses the coarsest horizontal step and ten vertical steps over the
                // full V range.
                float hstep = m_hsteps[0];
                float vstep = vRange / steps;

                GridData data = null;

                // The start position is the window center, so an aborted search still reports a
                // position.
                maxHPosition = (hfrom + hto) / 2;
                maxVPosition = (vfrom + vto) / 2;

                bool first = true;

                int index = 0;



                // A valid Speed is used only until the first level change, which replaces it with
                // the m_speeds entry.
                if (Speed.IsValid())
                    m_speedID = Speed;
                else
                    m_speedID = Datatypes.ScanSpeed.GetSpeed(m_speeds[index]);

                bool stop = AbortCommand();

                do
                {
                    // rows stays 1 until the first scan arrives and then becomes the grid's
                    // YCount, so GridData, not vstep alone, fixes the number of rows.
                    int row = 0;
                    int rows = 1;
                    float sh = hstart;
                    float sh2 = hstop;
                    float sv = vstart;
                    float sv2 = vstop;

                    float posz = 0.0f;
                    Result.ResultUnit posunit = Result.ResultUnit.mm;
                    float v = vstart;
                    if (inversion < 0) v = vstop;

                    while (!stop && row < rows)
                    {
                        // Each row scans from hstart to hstop at height v. Swapping hstart and
                        // hstop after each row makes the rows alternate direction.
                        Tools.General.Result result = gonio._MeasureScan(hstart, hstop, v, hstep, false, m_speedID, first);
                        if (result is ResultData)
                        {
                            var data2 = result as ResultData;
                            ScanData scan = new ScanData(data2.Data as ScanData, gonio.Scope);
                            if (scan != null)
                            {
                                posz = data2.Distance;
                                posunit = data2.Unit;

                                first = false;
                                if (data == null)
                                {
                                    // The grid is built from the first row's bounds and from the
                                    // distance and unit of the first scan.
                                    data = new GridData(hstart, hstop, hstep, vstart, vstop, vstep, false, posz, posunit);
                                    rows = data.YCount;
                                }

                                data.SetLine(scan);
                                float h = hstart;
                                hstart = hstop;
                                hstop = h;

                                // Moves one vstep up, or one down when inversion is -1.
                                v += inversion * vstep;

                                row++;
                            }
                        }
                        else if (result is ResultPoint resultValue)
                        {
                            // A single point from the device ends the search, with its raw E as
                            // maxValue and no unit conversion.
                            maxValue = resultValue.E;
                            maxHPosition = resultValue.X;
                            maxVPosition = resultValue.Y;

                            stop = true;
                            break;
                        }
                        // A result that is neither data nor a point repeats the same row.
                        if (AbortCommand()) stop = true;
                    }

                    // A finished grid yields the new maximum, scaled by the unit factor at its
                    // position. GetMax writes that position into hstart and vstart, which the
                    // recentring below then overwrites.
                    if ((data != null) && !stop && !AbortCommand())
                    {
                        data.UpdateMinMax();
                        maxValue = (float)(data.GetMax(out hstart, out vstart) * gonio.Scope.UnitFactor(posz, posunit, hstart, vstart));
                        maxHPosition = hstart;
                        maxVPosition = vstart;
                        Log.InfoFormat("Max   H: {0} >--({1})--> {2}   V: {3} >--({4})--> {5} => {6} at {7}/{8}", sh, hstep, sh2, sv, vstep, sv2, maxValue, maxHPosition, maxVPosition);

                        // Stops after the last level, or when the mean step is below Resolution.
                        // For example, with Resolution 0.1, steps of 0.05 and 0.05 give 0.05 and
                        // stop, while 0.25 and 0.222 give about 0.236 and continue.
                        stop = (index == (m_hsteps.Length - 1)) || Math.Sqrt(hstep * vstep) < Resolution;
                        if (!stop)
                        {

                            // While vstep is at least 0.5 (twice the coarsest step), the window
                            // shrinks to a third at the same horizontal step. Below that, the next
                            // level sets both steps to m_hsteps[index], the window to 50 H steps
                            // by 10 V steps, and the matching speed. For example, a V range of 20
                            // gives vstep 2, then 0.667, then 0.222, and then level 1 with steps
                            // of 0.05 over 2.5 by 0.5.
                            if (vstep < (m_hsteps[0] * 2))
                            {
                                index++;
                                if (index == m_hsteps.Length)
                                {
                                    stop = true;
                                }
                                else
                                {
                                    hstep = m_hsteps[index];
                                    hRange = hstep * 50;
                                    vstep = m_hsteps[index];
                                    vRange = vstep * steps;
                                    m_speedID = Datatypes.ScanSpeed.GetSpeed(m_speeds[index]);

                                }
                            }
                            else
                            {
                                hRange = (hRange / 3);
                                vRange = (vRange / 3);
                                vstep = vRange / steps;
                            }
                            // Recentres the window on the maximum and slides it back inside the
                            // original bounds without changing its width. For example, range 0..10
                            // with width 3 and the max at 9 gives 7.5..10.5, which is shifted to
                            // 7..10.
                            hstart = maxHPosition - hRange / 2;
                            hstop = maxHPosition + hRange / 2;
                            if (hstart < hfrom)
                            {
                                float shift = hfrom - hstart;
                                hstop += shift;
                                hstart += shift;
                            }
                            if (hstop > hto)
                            {
                                float shift = hto - hstop;
                                hstop += shift;
                                hstart += shift;
                            }
                            vstart = maxVPosition - vRange / 2;
                            vstop = maxVPosition + vRange / 2;
                            if (vstart < vfrom)
                            {
                                float shift = vfrom - vstart;
                                vstop += shift;
                                vstart += shift;
                            }
                            if (vstop > vto)
                            {
                                float shift = vto - vstop;
                                vstop += shift;
                                vstart += shift;
                            }
                            // Clearing the grid makes the next pass build a new one for the new
                            // window.
                            data = null;
                        }
                    }
                    else
                    {
                        // No grid, an abort, or a single-point result ends the search.
                        stop = true;
                    }
                } while (!stop);

                minValue = maxValue;
                minHPosition = maxHPosition;
                minVPosition = maxVPosition;
            }
            return AbortCommand() ? Datatypes.CommandState.csAbort : laborResult;
        }

        /// <summary>
        /// Reports and sets the combination filter's flag for Maximum commands.
        /// </summary>
        bool MeasurementCombination.ICommandTypeFilterTarget.IsIncludedInTypeFilter(MeasurementCombination.CommandTypeFilter filter)
        {
            return filter.IncludeMaximum;
        }

        void MeasurementCombination.ICommandTypeFilterTarget.IncludeTypeInFilter(MeasurementCombination.CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludeMaximum = isIncluded;
        }

        /// <summary>
        /// Imports one program line from a Limes ATF file: bounds, resolution, limits and a stored
        /// result are copied, and the command is marked done. Any other command type gets only the
        /// base import.
        /// </summary>
        public override void _ImportLimesATF(ImportPrograms.ImportATFContext context, LimesATFcommand atfCommand)
        {
            base._ImportLimesATF(context, atfCommand);
            var limesProgram = atfCommand as LimesATFprogramline;
            if (limesProgram == null)
            {
                return;
            }
            Name = limesProgram.PName;

            FromH = limesProgram.PX1;
            ToH = limesProgram.PX2;
            FromV = limesProgram.PY1;
            ToV = limesProgram.PY2;
            Resolution = limesProgram.PX3;

            // Limits are stored as expression text built with ToString from the imported numbers.
            lowerLimitSpec.Expression = limesProgram.PMin.ToString();
            upperLimitSpec.Expression = limesProgram.PMax.ToString();

            minHPosition = limesProgram.HminValue;
            minVPosition = limesProgram.VminValue;
            minValue = limesProgram.MinValue;

            maxHPosition = limesProgram.HValue;
            maxVPosition = limesProgram.VValue;
            maxValue = limesProgram.Value;
            ResultUnit = context.atfUnit(limesProgram.PUnit);
            State = Datatypes.CommandState.csDone;
        }






        /// <summary>
        /// Dispatches to the typed overload; any other target gets Result.Empty after a warning.
        /// </summary>
        public Result Measure(Command target, float[] relativezero)
        {
            Result result = Result.Empty;
            if (target is Maximum)
            {
                result = Measure((Maximum)target, relativezero);
            }
            else
            {
                Log.Warn(string.Format("Measure of {0} of type {1} is not supported so far", target, target.GetType()));
                result = Result.Empty;
            }
            return result;
        }

        /// <summary>
        /// Answers a target Maximum from this command's stored result. This window must contain the
        /// target's window, shifted by relativezero, and the stored maximum must lie inside the
        /// target window shifted by relativezero[0] and relativezero[1]. Any failed check, or any
        /// exception such as a relativezero with fewer than two entries, returns Result.Empty.
        /// </summary>
        public Result Measure(Maximum target, float[] relativezero)
        {
            Result result = Result.Empty;
            try
            {
                if (VirtualGoniometer.MatchingHelper.Contains((VirtualGoniometer.IHaveAreaInterval)this, (VirtualGoniometer.IHaveAreaInterval)target, relativezero))
                {
                    if (target.GetHorizontalInterval().Shift(relativezero[0]).Contains(maxHPosition))
                    {
                        if (target.GetVerticalInterval().Shift(relativezero[1]).Contains(maxVPosition))
                        {
                            // These bound checks compare without relativezero, unlike the interval
                            // checks above, and this command's bounds must enclose the target's.
                            if (FromH > target.FromH) { Log.Info("Converting from Maximum to Maximum, while boounds do not match"); return result; }
                            if (ToH < target.ToH) { Log.Info("Converting from Maximum to Maximum, while boounds do not match"); return result; }
                            if (FromV > target.FromV) { Log.Info("Converting from Maximum to Maximum, while boounds do not match"); return result; }
                            if (ToV < target.ToV) { Log.Info("Converting from Maximum to Maximum, while boounds do not match"); return result; }
                            // The point carries the means of the min and max positions and results
                            // at the scope's target distance, and is then translated into the
                            // target's scope.
                            result = new ResultPoint(1, Scope.TargetDistance, Scope.TargetUnit, (minHPosition + maxHPosition) / 2, (minVPosition + maxVPosition) / 2, (minResult + maxResult) / 2, false);
                            result = target.Scope.Translate((ResultPoint)result);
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





        /// <summary>
        /// Rates how well source can answer target. The rating is InRange when source contains
        /// target and its maximum lies inside the shifted target window, plus Exact when all four
        /// shifted bounds are equal as floats; otherwise it is NotInRange. After an exception, the
        /// list holds only what was added before it.
        /// </summary>
        public List<VirtualGoniometer.MatchMessage> CanConvert(Maximum source, Maximum target, float[] relativezero)
        {
            List<VirtualGoniometer.MatchMessage> result = new List<VirtualGoniometer.MatchMessage>();
            try
            {
                Log.Info(string.Format("Virtually measuring {0} from {1}", target.GetType(), GetType()));
                if (VirtualGoniometer.MatchingHelper.Contains((VirtualGoniometer.IHaveAreaInterval)source, (VirtualGoniometer.IHaveAreaInterval)target, relativezero))
                {
                    if (target.GetHorizontalInterval().Shift(relativezero[0]).Contains(source.maxHPosition))
                    {
                        if (target.GetVerticalInterval().Shift(relativezero[1]).Contains(source.maxVPosition))
                        {
                            result.Add(new VirtualGoniometer.MatchMessage("source contains target and Maximum is within target range", VirtualGoniometer.MatchRatings.InRange));
                            if (target.FromH + relativezero[0] == source.FromH && target.FromV + relativezero[1] == source.FromV && target.ToH + relativezero[0] == source.ToH && target.ToV + relativezero[1] == source.ToV)
                            {
                                result.Add(new VirtualGoniometer.MatchMessage("source bounds exactly match the target", VirtualGoniometer.MatchRatings.Exact));
                            }
                        }
                        else
                        {
                            result.Add(new VirtualGoniometer.MatchMessage("source contains target but the Maximum is NOT within target range", VirtualGoniometer.MatchRatings.NotInRange));
                        }
                    }
                    else
                    {
                        result.Add(new VirtualGoniometer.MatchMessage("source contains target but the Maximum is NOT within target range", VirtualGoniometer.MatchRatings.NotInRange));
                    }
                }
                else
                {
                    result.Add(new VirtualGoniometer.MatchMessage("source does NOT contain target", VirtualGoniometer.MatchRatings.NotInRange));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// A pair that is not two Maximum commands gets an empty list, meaning no rating.
        /// </summary>
        public List<VirtualGoniometer.MatchMessage> CanConvert(Command source, Command target, float[] relativezero)
        {
            if (source is Maximum && target is Maximum)
            {
                return CanConvert((Maximum)source, (Maximum)target, relativezero);
            }
            else
            {
                return new List<VirtualGoniometer.MatchMessage>();
            }
        }

        /// <summary>
        /// Copies source's maximum into target under the same containment and position checks as
        /// CanConvert, converting the value only when the two scopes differ. Returns what
        /// SetResults reports, or false on a failed check or an exception.
        /// </summary>
        public bool Convert(Maximum source, Maximum target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            bool result = false;
            try
            {
                if (VirtualGoniometer.MatchingHelper.Contains((VirtualGoniometer.IHaveAreaInterval)source, (VirtualGoniometer.IHaveAreaInterval)target, relativezero))
                {
                    if (target.GetHorizontalInterval().Shift(relativezero[0]).Contains(source.maxHPosition))
                    {
                        if (target.GetVerticalInterval().Shift(relativezero[1]).Contains(source.maxVPosition))
                        {
                            float value = source.maxValue;
                            if (targetScope != sourceScope) value = VirtualGoniometer.ConversionHelper.ConvertUnitDistance(source.maxValue, sourceScope, targetScope);
                            result = VirtualGoniometer.ConversionHelper.SetResults(target, value, (MeasureCommand)source, true);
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

        /// <summary>
        /// Short-circuits to false unless both are Maximum.
        /// </summary>
        public bool Convert(Command source, Command target, float[] relativezero, Scope sourceScope, Scope targetScope)
        {
            return source is Maximum && target is Maximum && Convert((Maximum)source, (Maximum)target, relativezero, sourceScope, targetScope);
        }






        /// <summary>
        /// Created on first access through _CreateProperty under its field identifier. The setter
        /// replaces the property object itself, not its value. The persisted properties below
        /// follow the same pattern.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_FromH
        {
            get
            {
                if (_m_prop_FromH == null) _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_FromH, ref _m_prop_FromH);
                return _m_prop_FromH;
            }
            set { _m_prop_FromH = value; }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_FromH;

        /// <summary>
        /// Reads and writes go through _prop_FromH, so the first access creates the property.
        /// </summary>
        public float FromH
        {
            get { return _prop_FromH.Value; }
            set { _prop_FromH.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_ToH
        {
            get
            {
                if (_m_prop_ToH == null) _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_ToH, ref _m_prop_ToH);
                return _m_prop_ToH;
            }
            set { _m_prop_ToH = value; }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_ToH;

        public float ToH
        {
            get { return _prop_ToH.Value; }
            set { _prop_ToH.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_FromV
        {
            get
            {
                if (_m_prop_FromV == null) _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_FromV, ref _m_prop_FromV);
                return _m_prop_FromV;
            }
            set { _m_prop_FromV = value; }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_FromV;

        public float FromV
        {
            get { return _prop_FromV.Value; }
            set { _prop_FromV.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_ToV
        {
            get
            {
                if (_m_prop_ToV == null) _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_ToV, ref _m_prop_ToV);
                return _m_prop_ToV;
            }
            set { _m_prop_ToV = value; }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_ToV;

        public float ToV
        {
            get { return _prop_ToV.Value; }
            set { _prop_ToV.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Resolution
        {
            get
            {
                if (_m_prop_Resolution == null) _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Resolution, ref _m_prop_Resolution);
                return _m_prop_Resolution;
            }
            set { _m_prop_Resolution = value; }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Resolution;

        /// <summary>
        /// Requested resolution. Execute raises it before a fast search, while the slow search
        /// compares against it unchanged.
        /// </summary>
        public float Resolution
        {
            get { return _prop_Resolution.Value; }
            set { _prop_Resolution.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_SearchType
        {
            get
            {
                if (_m_prop_SearchType == null) _CreateProperty(_fieldID_SearchType, ref _m_prop_SearchType);
                return _m_prop_SearchType;
            }
            set { _m_prop_SearchType = value; }
        }
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_SearchType;

        /// <summary>
        /// Fast selects MaximumSearchFast; any other value runs MaximumSearchSlow.
        /// </summary>
        public VELNENEX.Core.ObjectID SearchType
        {
            get { return _prop_SearchType.Value; }
            set { _prop_SearchType.Value = value; }
        }


        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Speed
        {
            get
            {
                if (_m_prop_Speed == null) _CreateProperty(_fieldID_Speed, ref _m_prop_Speed);
                return _m_prop_Speed;
            }
            set { _m_prop_Speed = value; }
        }
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Speed;

        /// <summary>
        /// The fast search passes this as the horizontal speed; the slow search uses it for its
        /// first level when it is valid.
        /// </summary>
        public VELNENEX.Core.ObjectID Speed
        {
            get { return _prop_Speed.Value; }
            set { _prop_Speed.Value = value; }
        }

        /// <summary>
        /// Blob that Reset clears to Empty.
        /// </summary>
        public VELNENEX.Core.Types.Blob.BlobData Data
        {
            get
            {
                return _prop_Data.Value;
            }
            set
            {
                _prop_Data.Value = value;
            }
        }


        public virtual IValueProperty<BlobData> _prop_Data
        {
            get
            {
                if (_m_prop_Data == null) _CreateProperty(_fieldID_Data, ref _m_prop_Data);
                return _m_prop_Data;
            }
            set { _m_prop_Data = value; }
        }
        private IValueProperty<BlobData> _m_prop_Data;



        /// <summary>
        /// Returns the horizontal interval first and the vertical second.
        /// </summary>
        public Tools.Math.FloatInterval[] GetAreaInterval()
        {
            return new Tools.Math.FloatInterval[] { GetHorizontalInterval(), GetVerticalInterval() };
        }

        /// <summary>
        /// FromUnorderedBounds accepts From and To in either order, just as both searches sort
        /// their bounds.
        /// </summary>
        public Tools.Math.FloatInterval GetHorizontalInterval()
        {
            return Tools.Math.FloatInterval.FromUnorderedBounds(FromH, ToH);
        }

        public Tools.Math.FloatInterval GetVerticalInterval()
        {
            return Tools.Math.FloatInterval.FromUnorderedBounds(FromV, ToV);
        }
    }
}
