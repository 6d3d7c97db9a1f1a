using ELVIFEN.Camera.Calibration;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.L2I.Calibrations;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using System;

namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Interface to be implemented for all camera applications
    /// </summary>
    public interface ICameraDevice : IObject
    {
        GridData _GetGrid(float maxintegrationtime, float timeRatio, int averagecount = 1);

        /// <summary>Takes an image with the current camera settings, returns a luminance image based on that.</summary>
        LuminanceImage CaptureLuminanceImage(float integrationtime = 5, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0);

        /// <summary>Takes a series of images with the current camera settings, returns a luminance image after merging. </summary>
        LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0);

        float[,] _GetLIDCameraImage(float maxintegrationtime, float timeRatio, int averagecount);

        BlobData _GetImage();

        [Obsolete("This method was introduced by use in the LIDCheckerCamera. It is not used elsewhere and the name is misleading because it also performs a capture without parameters")]
        bool _SaveLuminance(String filename, float maxintegrationtime = 4, float timeRatio = 3);

        [Obsolete("This method was introduced by use in the LABSoftCamera. It is not used elsewhere and the name is misleading because it also performs a capture without parameters")]
        bool _SaveImage(String filename);
        bool CameraConnect();
        bool IsConnected { get; }

        #region Properties

        float ModulationFrequency { get; set; }
        float OffsetCH { get; set; }
        float MarginLeft { get; set; }
        float MarginRight { get; set; }
        float MarginTop { get; set; }
        float MarginBottom { get; set; }
        float ScreenDistance { get; set; }
        float TestDistance { get; set; }
        float StrayLightFactor { get; set; }
        float MaskedAreaLeft { get; set; }
        float MaskedAreaRight { get; set; }

        #endregion

        double[] GetAngularSize();

        /// <summary>
        /// Saves the captured image to a .tif 16 bit file, cell value 0 to 65535.
        /// </summary>
        bool SaveCapturedLuminanceOrColorImage(string filename);

    }
}
