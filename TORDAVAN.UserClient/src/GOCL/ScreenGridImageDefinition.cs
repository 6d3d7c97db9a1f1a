/*
 * Groups the screen geometry, camera data, headlamp calibration and intensity results of one
 * screen grid image into a plain value struct.
 */
using OpenCvSharp;
using System;

namespace TORDAVAN.UserClient.GOCL
{
    public struct ScreenGridImageDefinition
    {
        public double H;
        public double ScreenDistanceToHeadlamp;
        public double OffsetX;
        public double OffsetY;
        public Rect2f CameraAngleRect;
        /// <summary>
        /// Treats H as degrees. For example, H = 90 gives 90 × π/180 ≈ 1.5708 radians.
        /// </summary>
        public double Hrad { get { return H * (Math.PI / 180.0); } }
        public Tools.Lighting.Stitching.CameraInfo CameraInfo;
        public ELVIFEN.L2I.Calibrations.HeadlampCalibrationResult HeadlampCalibration;
        public ELVIFEN.GeneralPhotometry.Spatial.LuminanceImage CameraImage;
        /// <summary>
        /// Arrays are reference types, so copies of this struct share the same array.
        /// </summary>
        public double[,] luminousintensities;
        public ELVIFEN.GeneralPhotometry.IntensityDistribution IntensityDistribution;
        public DateTime FinishTimeStamp;
    }
}
