/*
 * Performs a high-dynamic-range colour point measurement on a goniometer. Execute calls
 * _m_MeasureHDRColorNew, which gets a start and end range from the device.
 * PerformRangingMeasurements then steps through those ranges, measuring at H and V until no
 * channel reaches its range maximum, and ComputeHDRResult takes X, Y (the E value) and Z each from
 * a reading where that channel is not overdriven. The combined reading is stored as device values,
 * translated into the goniometer's virtual screen, rescaled, gamut corrected and written to the
 * inherited ColorPoint result fields. ComputeMean is a separate static helper that averages
 * repeated readings and reports their largest relative spread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core;
using VELNENEX.IO;
using TORDAVAN.General;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;

using System.Security.Cryptography.X509Certificates;


using Tools.Lighting.Colorimetry.ColorSpaces;

using static TORDAVAN.UserClient.VirtualGoniometer.MatchRatings;
using static TORDAVAN.General.Result;

using static Tools.Lighting.Colorimetry.Calculations;
using MathNet.Spatial.Euclidean;

#pragma warning disable 1591

namespace TORDAVAN.UserClient.Commands
{
    public class HDRColorPoint : ColorPoint
    {

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parent"></param>
        public HDRColorPoint(IComplexProperty parent)
            : base(parent)
        { }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #region Command Implementation
        /// <summary>
        /// Returns csError when the laboratory is not an ILaborGoniometer; the HDR measurement runs
        /// only when StartExecuting allows it, and StopExecuting supplies the returned state in
        /// both cases.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            var gonio = labor as ILaborGoniometer;
            if (gonio == null)
                return CommandState.csError;
            if (StartExecuting(gonio))
            {
                _m_MeasureHDRColorNew(gonio);
            }

            return StopExecuting(gonio);
        }



        /// <summary>
        /// obsolete: measures a single point, converts the result to the Goniometer (virtual) screen
        /// and completes the ResultColor with resulting Luminance L and CCT T
        /// </summary>
        /// <param name="gonio"></param>
        protected void _m_MeasureHDRColor(ILaborGoniometer gonio)
        {
            // The ranges serve only as a guard here: if the device cannot report them, the method
            // logs and returns without measuring and leaves the execute state untouched.
            int xrange = -1, yrange = -1, zrange = -1;

            if (!gonio.GetMeasureDeviceRanges(out zrange, out xrange, out yrange))
            {
                Log.Warn("Error getting ranges");
                return;
            }
            // If the reading is not a ResultColor, no field changes and the state is not set to
            // csDone.
            ResultColor rc = gonio._MeasurePoint(H, V) as ResultColor;
            if (rc != null)
            {
                // With a single reading, the maximum and minimum device values and their positions
                // all take the same sample.
                maxDeviceValue = rc.E;
                maxHPosition = rc.X;
                maxVPosition = rc.Y;
                minDeviceValue = rc.E;
                minHPosition = rc.X;
                minVPosition = rc.Y;

                DeviceDistance = rc.Distance;
                DeviceUnit = UnitType.getUnit(rc.Unit);

                var trc = gonio.TranslateIntoScope(rc); // convert to virtual screen
                if (trc != null)
                {
                    maxValue = trc.E;
                    minValue = trc.E;
                    Distance = trc.Distance;
                    ResultUnit = UnitType.getUnit(trc.Unit);
                    // Scales raw X and Z by the ratio of translated to raw luminance, so
                    // chromaticity is kept while Y becomes the translated luminance. Example: raw
                    // E 200 and translated E 50 give factor 0.25, and a raw X of 180 becomes 45.
                    var factor = trc.E / rc.E;
                    // Gamut correction uses the goniometer's ColorUncertainty. If its output is
                    // valid, the corrected tristimulus values and the CCT derived from them are
                    // stored; otherwise the scaled values and the device's own TC are used.
                    var xyz = Tools.Lighting.Colorimetry.Calculations.TristimulusGamutCorrection(new CIEXYZ(rc.XC * factor, trc.E, rc.ZC * factor), gonio.ColorUncertainty);
                    if (xyz.IsValid())
                    {
                        ResultX = (float)xyz.CIEX;
                        ResultY = (float)xyz.CIEY;
                        ResultZ = (float)xyz.CIEZ;
                        double equal_energy_deviation;
                        ResultT = (float)Tools.Lighting.Colorimetry.Calculations.GetCCT(xyz, out equal_energy_deviation);
                    }
                    else
                    {
                        ResultT = rc.TC;
                        ResultX = rc.XC * factor;
                        ResultY = trc.E;
                        ResultZ = rc.ZC * factor;
                    }
                }
                // csDone is set once a ResultColor was obtained, even if translation into scope
                // returned null and the result fields stayed unchanged.
                m_ExecuteState = CommandState.csDone;
            }
        }

        /// <summary>
        /// measures a set of ranges from <paramref name="startrange"/> to <paramref name="endrange"/> and 
        /// finishes either when <paramref name="endrange"/> is reached or all channels do not overdrive
        /// </summary>
        /// <param name="gonio"><see cref="ILaborGoniometer"/></param>
        /// <param name="H">horizontal H-angle</param>
        /// <param name="V">vertical V-angle</param>
        /// <param name="startrange">the index of the starting measurement range</param>
        /// <param name="endrange">the index of the last measurement range</param>
        /// <param name="maxvalues">the list of maxvalues for each measurement range (prelimanery - the real ones will be returned by <see cref="ComputeHDRResult(ResultColor[], double[], bool)"/>)</param>
        /// <returns>the list of <see cref="ResultColor"/> from the measurements for each single measurement</returns>
        public List<ResultColor> PerformRangingMeasurements(
            ILaborGoniometer gonio ,
            Single H, 
            Single V, 
            int startrange, 
            int endrange, 
            out double[] maxvalues)
        {
            // The bounds are inclusive, so ranges 2 to 5 give 4 slots in maxvalues, indexed by the
            // offset from startrange.
            int nranges = endrange - startrange + 1;
            maxvalues = new double[nranges];
            if (startrange > endrange)
            {
                Log.Error("the startrange is larger than the endrange. This is not intended to be so");
                return null;
            }
            if (gonio == null)
                return null;
            List<ResultColor> rangemeasurements = new List<ResultColor>(); // list of ResultColor in each range
            int lastmeasurementrange = -1; // last valid measurementrange
            Log.Debug(string.Format("starting ranging at range {0} going to {1}",startrange,endrange));
            for (int currentrange = startrange; currentrange <= endrange; currentrange++)
            {
                Log.Debug(string.Format("setting Range to {0}", currentrange));
                // For each range, the device is switched to it, that range's maximum value is
                // recorded, and a reading is taken at H and V; the reading is kept even when
                // overdriven.
                gonio._Ranging(Range.getRange(currentrange)); // set measuremnt device to that range
                var maxvalue = gonio.GetMeasureDeviceMaxValue(currentrange);
                maxvalues[currentrange - startrange] = maxvalue;
                var singleresult = gonio._MeasurePoint(H, V) as ResultColor;
                rangemeasurements.Add(singleresult);
                bool found = false;
                // A channel counts as overdriven when X, E (used as Y) or Z reaches the range
                // maximum; found becomes true when at least one flag is set.
                bool[] overdrivenflag = new bool[] { singleresult.XC >= maxvalue, singleresult.E >= maxvalue, singleresult.ZC >= maxvalue };

                if (overdrivenflag[0]) found = found | true;
                if (overdrivenflag[1]) found = found | true;
                if (overdrivenflag[2]) found = found | true;
                if (!found)
                {
                    Log.Debug(string.Format("range={0}: no channel was overdriven, finishing ranging", currentrange));
                    // The first range with no overdriven channel ends the loop after its reading
                    // was added, so that clean reading is the last list entry; if every range
                    // overdrives, all ranges up to endrange are measured.
                    break; // enough measurements taken
                }
                else
                {
                    Log.Debug(string.Format("range={0}: minimum one channel was overdriven({1},{2},{3}), continuing ranging",
                        currentrange, overdrivenflag[0], overdrivenflag[1], overdrivenflag[2]));
                    lastmeasurementrange = currentrange; // mark this as last valid range
                }
            }
            // Trims maxvalues to the number of readings so that index i refers to the same range
            // in both. Example: ranges 2..5 with a clean reading at range 3 give two readings, and
            // maxvalues shrinks from 4 entries to 2.
            if (rangemeasurements.Count < maxvalues.Length)
            {
                var t = new double[rangemeasurements.Count];
                for (int i = 0; i < rangemeasurements.Count; i++)
                    t[i] = maxvalues[i];
                maxvalues = t;
            }
            if (maxvalues.Length > rangemeasurements.Count)
            {
                Log.Debug(string.Format("number of measurements {0} does not match number of maxvalues {1}, it will be corrected!", rangemeasurements.Count, maxvalues.Length));
                var t = maxvalues.Take(rangemeasurements.Count).ToArray();
                maxvalues = t;
            }

            return rangemeasurements;
        }

        /// <summary>
        ///  Calculate the HDR result based on <paramref name="rangemeasurements"/> and a set of <paramref name="maxvalues"/>
        /// </summary>
        /// <param name="rangemeasurements"></param>
        /// <param name="maxvalues"></param>
        /// <param name="loginfo"><see cref="Log4Net.ILog.Info(object)"/> if true otherwise <see cref="Log4Net.ILog.Debug(object)"/> will be called from this function</param>
        /// <returns>the res</returns>
        public static ResultColor ComputeHDRResult(ResultColor[] rangemeasurements, double[] maxvalues, bool loginfo = true)
        {
            // Surplus maxvalues are dropped so that maxvalues[i] pairs with rangemeasurements[i],
            // the index the overdrive checks below rely on.
            if (maxvalues.Length > rangemeasurements.Length)
            {
                Log.Debug(string.Format("number of measurements {0} does not match number of maxvalues {1}, it will be corrected!", rangemeasurements.Length, maxvalues.Length));
                var t = maxvalues.Take(rangemeasurements.Length).ToArray();
                maxvalues = t;
            }
            Result.ResultUnit unit = 0;
            bool unitOK = true;
            List<ResultColor> patchingrangemeasurements = new List<ResultColor>();
            int xindex = -1, yindex = -1, zindex = -1;
            // For each channel, the index of the first valid reading is kept until a later valid
            // reading is overdriven in that channel; that clears it, and the next valid reading is
            // taken. Example with three valid readings: X overdriven only in reading 0 gives
            // xindex 1, while Y never overdriven gives yindex 0.
            for (int i = 0; i < rangemeasurements.Length; i++) // check which ranges can be used
            {
                var m = rangemeasurements[i];
                if (unit == 0)
                    unit = m.Unit; // record resultunit of first measurement only once
                else if (unit != m.Unit)
                    unitOK = false; // this is not supposed to happen

                // Readings with E not above 0, or flagged InvalidE, take no part in choosing an
                // index, though the fallback below can still land on one.
                if (m.E > 0 && !m.InvalidE)          // use only valid measurements
                {
                    patchingrangemeasurements.Add(m);
                    if (xindex < 0)
                        xindex = i;                  // save index of first valid measurement as reference xindex
                    if (yindex < 0)
                        yindex = i;
                    if (zindex < 0)
                        zindex = i;
                

                    // update xyz indices, if the x, y or z channel is overdriven
                    if (m.XC >= maxvalues[i])
                        xindex = -1;                 // channel overdriven 
                    if (m.E >= maxvalues[i])
                        yindex = -1;                 // channel overdriven 
                    if (m.ZC >= maxvalues[i])
                        zindex = -1;                 // channel overdriven 
                }
            }
            Log.Debug(string.Format("rangeindizes = [{0},{1},{2}]",xindex,yindex,zindex));
            // A channel overdriven in its last valid reading, or a run with no valid reading at
            // all, falls back to the last measurement in the array.
            if (xindex < 0)
            {
                Log.Warn(string.Format("xindex={0} is set to {1}",xindex, rangemeasurements.Length-1));
                xindex = rangemeasurements.Length-1;
            }
            if (yindex < 0)
            {
                Log.Warn(string.Format("yindex={0} is set to {1}", yindex, rangemeasurements.Length - 1));
                yindex = rangemeasurements.Length-1;
            }
            if (zindex < 0)
            {
                Log.Warn(string.Format("zindex={0} is set to {1}", zindex, rangemeasurements.Length - 1));
                zindex = rangemeasurements.Length-1;

            }           

            // find valid measurements for X and Z, which has not overdriven sensors for combined measurements
            var srcX = rangemeasurements[xindex].XC;
            var srcY = rangemeasurements[yindex].E;
            var srcZ = rangemeasurements[zindex].ZC;

            // Logs at Info or Debug according to loginfo; when channels come from different
            // ranges, every range between the smallest and largest chosen index is also logged at
            // Debug.
            if (xindex == yindex && xindex == zindex)
            {
                if (loginfo)
                    Log.Info(string.Format("HDRColormeasurement: taking X({0}),Y({1}),Z({2}) from same measurement range {3}", srcX.ToString("f4"), srcY.ToString("f4"), srcZ.ToString("f4"), xindex));
                else
                    Log.Debug(string.Format("HDRColormeasurement: taking X({0}),Y({1}),Z({2}) from same measurement range {3}", srcX.ToString("f4"), srcY.ToString("f4"), srcZ.ToString("f4"), xindex));
            }
            else
            {
                if (loginfo)
                    Log.Info(string.Format("HDRColormeasurement: taking X({0}),Y({1}),Z({2}) from different measurement ranges ({3},{4},{5})", srcX.ToString("f4"), srcY.ToString("f4"), srcZ.ToString("f4"), xindex, yindex, zindex));
                else
                    Log.Debug(string.Format("HDRColormeasurement: taking X({0}),Y({1}),Z({2}) from different measurement ranges ({3},{4},{5})", srcX.ToString("f4"), srcY.ToString("f4"), srcZ.ToString("f4"), xindex, yindex, zindex));
                int minindex = Math.Min(xindex, Math.Min(yindex, zindex));
                int maxindex = Math.Max(xindex, Math.Max(yindex, zindex));
                for (int i = minindex; i <= maxindex; i++)
                {
                    Log.Debug(string.Format("SourceData range {0}:{1}|{2}|{3}", i, rangemeasurements[i].XC.ToString("f4"), rangemeasurements[i].E.ToString("f4"), rangemeasurements[i].ZC.ToString("f4")));
                }
            }
            // The chromaticity of the combined values feeds GetCCT: for example, X 95, Y 100 and Z
            // 105 give x ≈ 0.317 and y ≈ 0.333.
            var srcN = srcX + srcY + srcZ;
            var srcx = srcX / srcN;
            var srcy = srcY / srcN;
            var srcT = GetCCT(srcx, srcy);

            // Distance and H/V angles come from the first reading; status is 1 and the unit is Lum
            // whatever the units of the inputs.
            var hdrresult = new ResultColor(1,                                             // status
                                            rangemeasurements.First().Distance,            // distance
                                            Result.ResultUnit.Lum,                         // unit
                                            rangemeasurements.First().X,                   // X (H-angle)
                                            rangemeasurements.First().Y,                   // Y (V-angle)
                                            (float)srcX,                                   // X-value
                                            (float)srcY,                                   // Y-value
                                            (float)srcZ,                                   // Z-value
                                            (float)srcT,                                   // correlated color temperature CCT
                                            false);                                        // difference
            return hdrresult;
        }

        /// <summary>
        /// Averages Status, X, E, Z and TC over all readings, taking distance, unit and angles from
        /// the first reading; maxstddev receives the largest absolute relative deviation of one
        /// reading's X+E+Z sum from the mean sum.
        /// </summary>
        public static ResultColor ComputeMean(ResultColor[] singlemeasurements, double maxmantisse, out double maxstddev)
        {
            int status = 0;
            double meanX = 0;
            double meanY = 0;
            double meanZ = 0;
            double meanT = 0;
            maxstddev = 0;
            for (int i = 0; i < singlemeasurements.Length; i++)
            {
                status += singlemeasurements[i].Status;
                meanX += singlemeasurements[i].XC;
                meanY += singlemeasurements[i].E;
                meanZ += singlemeasurements[i].ZC;
                meanT += singlemeasurements[i].TC;
            }
            // status is an int, so its average truncates: statuses 1, 1 and 0 give 0.
            status /= singlemeasurements.Length;
            meanX /= singlemeasurements.Length;
            meanY /= singlemeasurements.Length;
            meanZ /= singlemeasurements.Length;
            meanT /= singlemeasurements.Length;
            var meansum = meanX + meanY + meanZ;
            var relerror = new double[singlemeasurements.Length];
            for (int i = 0; i < singlemeasurements.Length; i++)
            {
                var sum = singlemeasurements[i].XC + singlemeasurements[i].E + singlemeasurements[i].ZC;
                relerror[i] = (sum - meansum) / meansum;
                // relevance does not depend on i, so either every reading counts toward maxstddev
                // or none does and it stays 0. Example: mean sum 300 and maxmantisse 1000 give
                // 0.1, which is above 0.01, and a reading summing to 330 yields a deviation of
                // 0.1.
                var relevance = meansum / (maxmantisse * 3);
                if (relevance > 0.01) // consider only relative event, where the signal is much larger then quantizatioon noise
                    maxstddev = Math.Max(maxstddev, Math.Abs(relerror[i]));
                else
                    Log.Debug(string.Format("relative level of {0} is too small to judge stability", relevance));
            }
            var x = meanX / meansum;
            var y = meanY / meansum;
            var t = new ResultColor(status,
                                    singlemeasurements.First().Distance,
                                    singlemeasurements.First().Unit,
                                    singlemeasurements.First().X,
                                    singlemeasurements.First().Y,
                                    (float)meanX,
                                    (float)meanY,
                                    (float)meanZ,
                                    (float)meanT,
                                    false);
            return t;
        }


        /// <summary>
        /// performs ranging measurements (see <see cref="PerformRangingMeasurements"/>) and computes the HDR result
        /// with <see cref="ComputeHDRResult(ResultColor[], double[], bool)"/>.
        /// This result is converted to the Goniometer (virtual) screen and completes the ResultColor
        /// with resulting Luminance L and CCT T
        /// </summary>
        /// <param name="gonio"><see cref="ILaborGoniometer"/></param>
        protected void _m_MeasureHDRColorNew(ILaborGoniometer gonio)
        {
            // GetMeasureDeviceRanges fills its outputs in the order zrange, xrange, yrange; xrange
            // is then passed as the start range and yrange as the end range of the ranging run.
            int xrange = -1, yrange = -1, zrange = -1;

            if (!gonio.GetMeasureDeviceRanges(out zrange, out xrange, out yrange))
            {
                Log.Warn("Error getting ranges");
                return;
            }
            double[] maxvalues = null;
            List<ResultColor> rangemeasurements = PerformRangingMeasurements(gonio, H, V, xrange, yrange, out maxvalues);
            var hdrresult = ComputeHDRResult(rangemeasurements.ToArray(), maxvalues);

            if (hdrresult != null)
            {
                // The minimum and maximum device values and positions all take the one combined
                // reading.
                maxDeviceValue = hdrresult.E;
                maxHPosition = hdrresult.X;
                maxVPosition = hdrresult.Y;
                minDeviceValue = hdrresult.E;
                minHPosition = hdrresult.X;
                minVPosition = hdrresult.Y;

                DeviceDistance = hdrresult.Distance;
                DeviceUnit = UnitType.getUnit(hdrresult.Unit);

                // From here the steps match _m_MeasureHDRColor, with the combined reading in place
                // of the single one: scaling by translated over raw luminance, gamut correction,
                // and a fallback to the scaled values with the combined TC.
                var trc = gonio.TranslateIntoScope(hdrresult); // convert to virtual screen
                if (trc != null)
                {
                    maxValue = trc.E;
                    minValue = trc.E;
                    Distance = trc.Distance;
                    ResultUnit = UnitType.getUnit(trc.Unit);
                    var factor = trc.E / hdrresult.E;
                    var xyz = Tools.Lighting.Colorimetry.Calculations.TristimulusGamutCorrection(new CIEXYZ(hdrresult.XC * factor, trc.E, hdrresult.ZC * factor), gonio.ColorUncertainty);
                    if (xyz.IsValid())
                    {
                        ResultX = (float)xyz.CIEX;
                        ResultY = (float)xyz.CIEY;
                        ResultZ = (float)xyz.CIEZ;
                        double equal_energy_deviation;
                        ResultT = (float)Tools.Lighting.Colorimetry.Calculations.GetCCT(xyz, out equal_energy_deviation);
                    }
                    else
                    {
                        ResultT = hdrresult.TC;
                        ResultX = hdrresult.XC * factor;
                        ResultY = trc.E;
                        ResultZ = hdrresult.ZC * factor;
                    }
                }

                // csDone is set whenever a combined result exists, even if translation into scope
                // returned null.
                m_ExecuteState = CommandState.csDone;
            }
        }
        #endregion 

        #region Reflection Code
        /// <summary>
        /// Identifier string from which _ClassID is built once, when the type is initialised.
        /// </summary>
        public const string _ClassIDString = "a7bd0fe5-0fa0-482e-969b-e35301bfb051";
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);

        #endregion Reflection Code
    }
}
