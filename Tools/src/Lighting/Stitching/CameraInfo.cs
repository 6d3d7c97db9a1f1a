using System;
using System.Globalization;
using Tools.Lighting.Coordinates;

namespace Tools.Lighting.Stitching
{
    /// <summary>
    /// Field of a camera image: the directions of the first (<see cref="Start"/>) and last
    /// (<see cref="Stop"/>) pixel relative to the camera axis, the angular step per pixel
    /// (<see cref="HResolution"/>, <see cref="VResolution"/>, radians), masked strips at the left
    /// and right edge that hold no valid data (degrees), and the offset of the camera axis from
    /// the goniometer axis. Image data are indexed [h, v], index 0 at Start.
    /// </summary>
    public class CameraInfo
    {
        /// <summary>Field from <paramref name="start"/> to <paramref name="stop"/> with the given pixel counts.</summary>
        public CameraInfo(CameraCoordinate start, CameraCoordinate stop, int hPixels, int vPixels, CameraCoordinate cameraOffset = null)
            : this(start, stop, StepOf(start.H, stop.H, hPixels), StepOf(start.V, stop.V, vPixels), 0f, 0f, cameraOffset)
        {
        }

        public CameraInfo(CameraCoordinate start, CameraCoordinate stop, double hResolution, double vResolution)
            : this(start, stop, hResolution, vResolution, 0f, 0f, null)
        {
        }

        public CameraInfo(CameraCoordinate start, CameraCoordinate stop, double hResolution, double vResolution, CameraCoordinate cameraOffset)
            : this(start, stop, hResolution, vResolution, 0f, 0f, cameraOffset)
        {
        }

        public CameraInfo(CameraCoordinate start, CameraCoordinate stop, double hResolution, double vResolution, float maskedAreaLeft, float maskedAreaRight)
            : this(start, stop, hResolution, vResolution, maskedAreaLeft, maskedAreaRight, null)
        {
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if a masked strip is negative or the masked
        /// strips leave no usable width.
        /// </summary>
        public CameraInfo(CameraCoordinate start, CameraCoordinate stop, double hResolution, double vResolution, float maskedAreaLeft, float maskedAreaRight, CameraCoordinate cameraOffset)
        {
            if (start == null || stop == null)
                throw new ArgumentNullException(start == null ? "start" : "stop");
            Start = new CameraCoordinate(System.Math.Min(start.H, stop.H), System.Math.Min(start.V, stop.V));
            Stop = new CameraCoordinate(System.Math.Max(start.H, stop.H), System.Math.Max(start.V, stop.V));
            HResolution = System.Math.Abs(hResolution);
            VResolution = System.Math.Abs(vResolution);
            if (maskedAreaLeft < 0 || maskedAreaRight < 0)
                throw new ArgumentException("Masked areas must not be negative");
            double widthDegree = Stop.HDegree - Start.HDegree;
            if (maskedAreaLeft + maskedAreaRight > 0 && maskedAreaLeft + maskedAreaRight >= widthDegree)
                throw new ArgumentException("Masked areas leave no usable camera area");
            MaskedAreaLeft = maskedAreaLeft;
            MaskedAreaRight = maskedAreaRight;
            CameraOffset = cameraOffset;
        }

        /// <summary>
        /// Field from an angular size { hStart, hStop, hStep, vStart, vStop, vStep } in degrees.
        /// </summary>
        public CameraInfo(double[] angularSize)
            : this(CameraCoordinate.FromHVDegree(angularSize[0], angularSize[3]),
                   CameraCoordinate.FromHVDegree(angularSize[1], angularSize[4]),
                   angularSize[2] * System.Math.PI / 180.0,
                   angularSize[5] * System.Math.PI / 180.0)
        {
        }

        private static double StepOf(double start, double stop, int pixels)
        {
            if (pixels < 2)
                return 0;
            return System.Math.Abs(stop - start) / (pixels - 1);
        }

        public CameraCoordinate Start { get; private set; }
        public CameraCoordinate Stop { get; private set; }

        /// <summary>Horizontal angle per pixel (radians).</summary>
        public double HResolution { get; private set; }

        /// <summary>Vertical angle per pixel (radians).</summary>
        public double VResolution { get; private set; }

        /// <summary>Masked strip at the left edge (degrees).</summary>
        public float MaskedAreaLeft { get; private set; }

        /// <summary>Masked strip at the right edge (degrees).</summary>
        public float MaskedAreaRight { get; private set; }

        /// <summary>Offset of the camera axis from the goniometer axis; null for none.</summary>
        public CameraCoordinate CameraOffset { get; private set; }

        /// <summary>Usable horizontal field (radians): the field without the masked strips.</summary>
        internal double UsableMinH
        {
            get { return Start.H + MaskedAreaLeft * System.Math.PI / 180.0; }
        }

        internal double UsableMaxH
        {
            get { return Stop.H - MaskedAreaRight * System.Math.PI / 180.0; }
        }

        internal double OffsetH
        {
            get { return CameraOffset == null ? 0 : CameraOffset.H; }
        }

        internal double OffsetV
        {
            get { return CameraOffset == null ? 0 : CameraOffset.V; }
        }

        public string ToRoundedString()
        {
            double f = 180 / System.Math.PI;
            return string.Format(CultureInfo.InvariantCulture,
                "H {0:0.###}° .. {1:0.###}° step {2:0.#####}°, V {3:0.###}° .. {4:0.###}° step {5:0.#####}°, masked L/R {6:0.###}°/{7:0.###}°, offset {8}",
                Start.HDegree, Stop.HDegree, HResolution * f, Start.VDegree, Stop.VDegree, VResolution * f,
                MaskedAreaLeft, MaskedAreaRight, CameraOffset == null ? "none" : CameraOffset.ToString());
        }

        public override string ToString()
        {
            return ToRoundedString();
        }
    }
}
