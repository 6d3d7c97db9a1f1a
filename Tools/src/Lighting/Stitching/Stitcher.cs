using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Lighting.Coordinates;

namespace Tools.Lighting.Stitching
{
    /// <summary>
    /// Plans the goniometer positions that let a camera cover a DUT range, or takes given
    /// measurements, and merges the camera images into one grid. Where images overlap, their
    /// values are averaged.
    /// </summary>
    public class Stitcher
    {
        /// <summary>Part of the field width that neighbouring images overlap.</summary>
        private const double Overlap = 0.1;

        /// <summary>Margin (radians) kept at the field edges so rounding of positions cannot open gaps.</summary>
        private static readonly double EdgeMargin = 0.002 * System.Math.PI / 180;

        private readonly DUTRange _requestedArea;

        /// <summary>
        /// Plans the camera measurements that cover <paramref name="scanArea"/>: rows along V,
        /// columns along H, spread evenly with overlap. Positions are rounded to millidegrees.
        /// <see cref="ScanAreaOK"/> is false if a position lies outside the goniometer range or the
        /// camera field has no usable size.
        /// </summary>
        public Stitcher(DUTRange scanArea, CameraInfo camera, GoniometerInfo goniometer)
        {
            _requestedArea = scanArea;
            double fieldMinH = camera.UsableMinH + EdgeMargin;
            double fieldMaxH = camera.UsableMaxH - EdgeMargin;
            double fieldMinV = camera.Start.V + EdgeMargin;
            double fieldMaxV = camera.Stop.V - EdgeMargin;

            double[] hPositions = Plan(scanArea.MinH, scanArea.MaxH, fieldMinH, fieldMaxH, camera.OffsetH);
            double[] vPositions = Plan(scanArea.MinV, scanArea.MaxV, fieldMinV, fieldMaxV, camera.OffsetV);
            if (hPositions == null || vPositions == null)
            {
                CameraMeasurements = new CameraMeasurement[0][];
                ScanAreaOK = false;
                return;
            }

            CameraMeasurements = vPositions
                .Select(v => hPositions.Select(h => new CameraMeasurement(camera, new GoniometerPosition(h, v))).ToArray())
                .ToArray();
            ScanAreaOK = goniometer == null || AllMeasurements.All(m => goniometer.Contains(m.GoniometerPosition));
        }

        /// <summary>Takes measurements that already hold their images; their fields together make the scan area.</summary>
        public Stitcher(CameraMeasurement[] cameras)
        {
            CameraMeasurements = new[] { (cameras ?? new CameraMeasurement[0]).Where(c => c != null).ToArray() };
            ScanAreaOK = CameraMeasurements[0].Length > 0;
        }

        private static double[] Plan(double rangeMin, double rangeMax, double fieldMin, double fieldMax, double offset)
        {
            double width = fieldMax - fieldMin;
            if (width <= 0)
                return null;
            double range = rangeMax - rangeMin;
            // A field that covers the range (within the 1e-9 that CameraMeasurement.TryGetValue
            // allows) takes one centred position: the margins cancel in it.
            int count = range <= width + 2 * EdgeMargin + 1e-9 ? 1 : (int)System.Math.Ceiling((range - width) / (width * (1 - Overlap))) + 1;
            var positions = new double[count];
            for (int i = 0; i < count; i++)
            {
                double leftEdge = count == 1 ? (rangeMin + rangeMax) / 2 - width / 2 : rangeMin + i * (range - width) / (count - 1);
                positions[i] = RoundToMilliDegree(leftEdge - fieldMin - offset);
            }
            return positions;
        }

        private static double RoundToMilliDegree(double radians)
        {
            return System.Math.Round(radians * 180 / System.Math.PI * 1000) / 1000 * System.Math.PI / 180;
        }

        /// <summary>Rows (V) of measurements, each a row of columns (H).</summary>
        public CameraMeasurement[][] CameraMeasurements { get; private set; }

        /// <summary>False if the planned measurements cannot cover the requested area.</summary>
        public bool ScanAreaOK { get; private set; }

        private IEnumerable<CameraMeasurement> AllMeasurements
        {
            get { return CameraMeasurements.SelectMany(row => row); }
        }

        public int NoOfPictures
        {
            get { return AllMeasurements.Count(); }
        }

        /// <summary>Number of distinct goniometer positions (to the millidegree).</summary>
        public int NoOfGonioPositions
        {
            get
            {
                return AllMeasurements
                    .Select(m => m.GoniometerPosition.HMilliDegree + "/" + m.GoniometerPosition.VMilliDegree)
                    .Distinct()
                    .Count();
            }
        }

        /// <summary>True if there are measurements and all hold image data.</summary>
        public bool IsReadyForStitching()
        {
            return NoOfPictures > 0 && AllMeasurements.All(m => m.IsDataValid);
        }

        /// <summary>The DUT range that the usable fields of all measurements span together.</summary>
        public DUTRange GetScanAreaFromCameraMeasurements()
        {
            if (NoOfPictures == 0)
                return new DUTRange(new DUTCoordinate(0, 0), new DUTCoordinate(0, 0));
            return new DUTRange(
                new DUTCoordinate(AllMeasurements.Min(m => m.DutMinH), AllMeasurements.Min(m => m.DutMinV)),
                new DUTCoordinate(AllMeasurements.Max(m => m.DutMaxH), AllMeasurements.Max(m => m.DutMaxV)));
        }

        /// <summary>
        /// Merges the images into a grid with the step of <paramref name="resolution"/>: over the
        /// requested area when the stitcher planned the measurements, else over the covered area
        /// with its bounds moved inwards onto the step grid. Every grid point takes the mean of
        /// all images that cover it; uncovered points are NaN. Null if not ready.
        /// </summary>
        public DUTScanData Stitch(GridResolution resolution)
        {
            if (!IsReadyForStitching())
                return null;
            double stepDegree = (int)resolution / 1000.0;

            double startH, stopH, startV, stopV;
            if (_requestedArea != null)
            {
                startH = _requestedArea.Start.HDegree;
                stopH = _requestedArea.Stop.HDegree;
                startV = _requestedArea.Start.VDegree;
                stopV = _requestedArea.Stop.VDegree;
            }
            else
            {
                DUTRange covered = GetScanAreaFromCameraMeasurements();
                startH = System.Math.Ceiling(System.Math.Round(covered.Start.HDegree / stepDegree, 6)) * stepDegree;
                stopH = System.Math.Floor(System.Math.Round(covered.Stop.HDegree / stepDegree, 6)) * stepDegree;
                startV = System.Math.Ceiling(System.Math.Round(covered.Start.VDegree / stepDegree, 6)) * stepDegree;
                stopV = System.Math.Floor(System.Math.Round(covered.Stop.VDegree / stepDegree, 6)) * stepDegree;
                if (stopH < startH || stopV < startV)
                    return null;
            }

            int nH = (int)System.Math.Round(System.Math.Abs(stopH - startH) / stepDegree) + 1;
            int nV = (int)System.Math.Round(System.Math.Abs(stopV - startV) / stepDegree) + 1;
            double signH = stopH < startH ? -1 : 1;
            double signV = stopV < startV ? -1 : 1;
            stopH = startH + signH * (nH - 1) * stepDegree;
            stopV = startV + signV * (nV - 1) * stepDegree;

            CameraMeasurement[] measurements = AllMeasurements.ToArray();
            var data = new float[nH, nV];
            double toRad = System.Math.PI / 180;
            for (int i = 0; i < nH; i++)
            {
                double h = (startH + signH * i * stepDegree) * toRad;
                for (int j = 0; j < nV; j++)
                {
                    double v = (startV + signV * j * stepDegree) * toRad;
                    double sum = 0;
                    int count = 0;
                    foreach (CameraMeasurement m in measurements)
                    {
                        float value;
                        if (m.TryGetValue(h, v, out value))
                        {
                            sum += value;
                            count++;
                        }
                    }
                    data[i, j] = count > 0 ? (float)(sum / count) : float.NaN;
                }
            }
            var area = new DUTRange(DUTCoordinate.FromHVDegree(startH, startV), DUTCoordinate.FromHVDegree(stopH, stopV));
            return new DUTScanData(area, data);
        }
    }
}
