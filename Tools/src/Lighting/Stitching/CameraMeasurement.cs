using System;

namespace Tools.Lighting.Stitching
{
    /// <summary>
    /// One camera image taken at a goniometer position. A pixel at camera direction c seen at
    /// goniometer position g belongs to the DUT direction g + c + camera offset (H and V add).
    /// </summary>
    public class CameraMeasurement
    {
        private float[,] _data;
        private CameraInfo _dataInfo;

        /// <summary>A planned measurement without data; <see cref="SetData"/> fills it.</summary>
        public CameraMeasurement(CameraInfo cameraInfo, GoniometerPosition goniometerPosition)
        {
            CameraInfo = cameraInfo;
            GoniometerPosition = goniometerPosition;
        }

        /// <summary>A measurement whose data [h, v] cover the field of <paramref name="cameraInfo"/>.</summary>
        public CameraMeasurement(float[,] data, CameraInfo cameraInfo, GoniometerPosition goniometerPosition)
            : this(cameraInfo, goniometerPosition)
        {
            _data = data;
            _dataInfo = cameraInfo;
        }

        /// <summary>The usable field of this measurement.</summary>
        public CameraInfo CameraInfo { get; private set; }

        public GoniometerPosition GoniometerPosition { get; private set; }

        public bool IsDataValid
        {
            get { return _data != null && _data.GetLength(0) > 0 && _data.GetLength(1) > 0; }
        }

        /// <summary>
        /// Sets the image: <paramref name="data"/> [h, v] covers the full camera field
        /// <paramref name="dataInfo"/>, of which this measurement uses its own (usable) field.
        /// The grid resolution is the one the image will be stitched to.
        /// </summary>
        public void SetData(float[,] data, CameraInfo dataInfo, GridResolution resolution)
        {
            _data = data;
            _dataInfo = dataInfo ?? CameraInfo;
            Resolution = resolution;
        }

        public GridResolution Resolution { get; private set; }

        /// <summary>DUT horizontal range that the usable field covers (radians).</summary>
        internal double DutMinH
        {
            get { return GoniometerPosition.H + CameraInfo.OffsetH + CameraInfo.UsableMinH; }
        }

        internal double DutMaxH
        {
            get { return GoniometerPosition.H + CameraInfo.OffsetH + CameraInfo.UsableMaxH; }
        }

        internal double DutMinV
        {
            get { return GoniometerPosition.V + CameraInfo.OffsetV + CameraInfo.Start.V; }
        }

        internal double DutMaxV
        {
            get { return GoniometerPosition.V + CameraInfo.OffsetV + CameraInfo.Stop.V; }
        }

        /// <summary>
        /// Bilinearly interpolated image value at a DUT direction (radians); false if the direction
        /// lies outside the usable field or there is no data.
        /// </summary>
        internal bool TryGetValue(double dutH, double dutV, out float value)
        {
            value = float.NaN;
            if (!IsDataValid)
                return false;
            const double tolerance = 1e-9;
            if (dutH < DutMinH - tolerance || dutH > DutMaxH + tolerance || dutV < DutMinV - tolerance || dutV > DutMaxV + tolerance)
                return false;

            double camH = dutH - GoniometerPosition.H - CameraInfo.OffsetH;
            double camV = dutV - GoniometerPosition.V - CameraInfo.OffsetV;
            int nH = _data.GetLength(0);
            int nV = _data.GetLength(1);
            double x = _dataInfo.HResolution > 0 ? (camH - _dataInfo.Start.H) / _dataInfo.HResolution : 0;
            double y = _dataInfo.VResolution > 0 ? (camV - _dataInfo.Start.V) / _dataInfo.VResolution : 0;
            if (x < -1e-6 || y < -1e-6 || x > nH - 1 + 1e-6 || y > nV - 1 + 1e-6)
                return false;
            x = System.Math.Max(0, System.Math.Min(nH - 1, x));
            y = System.Math.Max(0, System.Math.Min(nV - 1, y));
            value = DUTScanData.Bilinear(_data, x, y);
            return !float.IsNaN(value);
        }
    }
}
