using OpenCvSharp;

namespace ELVIFEN.Camera.Calibration
{
    /// <summary>
    /// Process-wide switch read by Calibrator.Calibrate to decide whether the error map is written
    /// to the temp folder.
    /// </summary>
    public static class CalibrationStatics
    {
        private static bool _saveImages;

        /// <summary>
        /// Sets wheter images should be saved to disk or not
        /// </summary>
        public static bool SaveImages
        {
            get { return _saveImages; }

            set
            {
                _saveImages = value;
            }
        }
    }
}
