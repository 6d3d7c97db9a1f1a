// Stand-in for the luminance camera of the goniophotometer laboratory (the LMK camera the
// commands reach through ICameraDevice: CameraGrid, ScreenGrid, ScreenImage, LumImageSequence,
// SaveCameraImage). No camera exists here, so its images are computed from the light distribution
// of the SimulatedLaboratory it is mounted in, seen from the goniometer's current position:
// - LID images (_GetLIDCameraImage, _GetGrid): the camera looks along the goniometer axis (turned
//   by OffsetCH in H); the pixel at camera angles (h, v) holds the distribution's value in the
//   direction (H + OffsetCH + h, V + v), in the distribution's unit.
// - Screen images (CaptureLuminanceImage, CaptureHDRLuminanceImage): the lamp lights a diffuse white
//   wall (reflectance 1) at TestDistance; the camera sees the wall head-on, column 0 at the right
//   edge (x = +WallWidth/2), line 0 at the top edge (y = +WallHeight/2), PixelsPerMeter pixels per
//   metre. A wall point (x, y) is seen by the lamp in the H-V direction H = atan2(x, d),
//   V = asin(y / r) (r = distance lamp - point); its illuminance is E = I cos(theta) / r^2 with
//   cos(theta) = d / r, and its luminance L = E / pi.
namespace Laboratory
{
    using System;

    using ELVIFEN.GeneralPhotometry.Spatial;
    using ELVIFEN.GeneralPhotometry.Spatial.Metadata;

    using TORDAVAN.UserClient.Data.Blocks;
    using TORDAVAN.UserClient.Devices;

    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    using static VELNENEX.Core.Types.Blob;

    public class SimulatedCamera : PhysicalDevice, ICameraDevice
    {
        /// <summary> the camera ID the commands use when none is set </summary>
        public static readonly ObjectID ScreenCameraID = new ObjectID("a236fed7-571e-41dc-8bee-68f1ba599049");

        private readonly SimulatedLaboratory m_Lab;
        private LuminanceImage m_LastImage;
        private float m_LastIntegrationTime;

        public SimulatedCamera(SimulatedLaboratory lab) : base(null)
        {
            m_Lab = lab;
            LogicalDevice = ScreenCameraID;
            FromH = -5f; ToH = 5f; FromV = -5f; ToV = 5f; Step = 0.5f;
            WallWidth = 1f; WallHeight = 0.6f; PixelsPerMeter = 100f;
            TestDistance = 2f;
            ScreenDistance = 2f;
        }

        /// <summary> not a stored object: the name is kept here </summary>
        string IObject.Name { get; set; } = "Simulated camera";

        /// <summary> the logical device ID under which the laboratory hands the camera out </summary>
        public ObjectID LogicalDevice { get; set; }

        /// <summary> LID field of view: camera angles (degrees) of the first and last pixel, and the pixel step </summary>
        public float FromH { get; set; }
        public float ToH { get; set; }
        public float FromV { get; set; }
        public float ToV { get; set; }
        public float Step { get; set; }

        /// <summary> the wall the screen images show (metres, centred on the lamp axis) </summary>
        public float WallWidth { get; set; }
        public float WallHeight { get; set; }
        public float PixelsPerMeter { get; set; }

        /// <summary> images taken so far (screen and LID) </summary>
        public int Captures { get; private set; }

        public bool IsConnected { get; private set; }

        public bool CameraConnect()
        {
            IsConnected = true;
            return true;
        }

        public float ModulationFrequency { get; set; }
        public float OffsetCH { get; set; }
        public float MarginLeft { get; set; }
        public float MarginRight { get; set; }
        public float MarginTop { get; set; }
        public float MarginBottom { get; set; }
        public float ScreenDistance { get; set; }
        public float TestDistance { get; set; }
        public float StrayLightFactor { get; set; }
        public float MaskedAreaLeft { get; set; }
        public float MaskedAreaRight { get; set; }

        private int HPixels { get { return (int)Math.Round((ToH - FromH) / Step) + 1; } }
        private int VPixels { get { return (int)Math.Round((ToV - FromV) / Step) + 1; } }

        public double[] GetAngularSize()
        {
            return new double[] { FromH, ToH, Step, FromV, ToV, Step };
        }

        /// <summary> LID image [h, v], index 0 at FromH / FromV </summary>
        public float[,] _GetLIDCameraImage(float maxintegrationtime, float timeRatio, int averagecount)
        {
            var image = new float[HPixels, VPixels];
            for (int x = 0; x < image.GetLength(0); x++)
                for (int y = 0; y < image.GetLength(1); y++)
                    image[x, y] = m_Lab.ValueAt(m_Lab.AbsH + OffsetCH + FromH + x * Step, m_Lab.AbsV + FromV + y * Step);
            Captures++;
            return image;
        }

        /// <summary> LID image as a grid on the camera angles (H = X, V = Y) </summary>
        public GridData _GetGrid(float maxintegrationtime, float timeRatio, int averagecount = 1)
        {
            float[,] image = _GetLIDCameraImage(maxintegrationtime, timeRatio, averagecount);
            var grid = new GridData(FromH, ToH, Step, FromV, ToV, Step, false, ScreenDistance, m_Lab.Distribution.Unit);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = image[x, y];
            grid.UpdateMinMax();
            return grid;
        }

        /// <summary> luminance image of the lit wall, Values [column, line, 0] in cd/m² </summary>
        public LuminanceImage CaptureLuminanceImage(float integrationtime = 5, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            int columns = (int)Math.Round(WallWidth * PixelsPerMeter);
            int lines = (int)Math.Round(WallHeight * PixelsPerMeter);
            double d = TestDistance;
            var values = new double[columns, lines, 1];
            for (int c = 0; c < columns; c++)
                for (int l = 0; l < lines; l++)
                {
                    double x = WallWidth / 2.0 - c / PixelsPerMeter;
                    double y = WallHeight / 2.0 - l / PixelsPerMeter;
                    double r = Math.Sqrt(x * x + y * y + d * d);
                    double h = Math.Atan2(x, d) * 180.0 / Math.PI;
                    double v = Math.Asin(y / r) * 180.0 / Math.PI;
                    double intensity = m_Lab.ValueAt(m_Lab.AbsH + (float)h, m_Lab.AbsV + (float)v);
                    double illuminance = intensity * (d / r) / (r * r);
                    values[c, l, 0] = illuminance / Math.PI;
                }
            m_LastImage = new LuminanceImage { Values = values };
            m_LastIntegrationTime = integrationtime;
            Captures++;
            return m_LastImage;
        }

        /// <summary> the series of exposures merges into the same luminance (no saturation, no noise here) </summary>
        public LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            return CaptureLuminanceImage(maxintegrationtime, averagecount, smearimagecount, modulationfrequency);
        }

        public BlobData _GetImage()
        {
            LuminanceImage image = CaptureLuminanceImage();
            var grid = new GridData(0f, image.Width - 1, 1f, 0f, image.Height - 1, 1f, false, TestDistance, TORDAVAN.General.Result.ResultUnit.CdProQm);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = (float)image.Values[x, y, 0];
            return grid.Pack();
        }

        /// <summary> captures and saves the luminance image (PF file; the real camera's format is TechnoTeam's too) </summary>
        public bool _SaveLuminance(string filename, float maxintegrationtime = 4, float timeRatio = 3)
        {
            CaptureHDRLuminanceImage(maxintegrationtime, timeRatio);
            return SaveCapturedLuminanceOrColorImage(filename);
        }

        public bool _SaveImage(string filename)
        {
            CaptureLuminanceImage();
            return SaveCapturedLuminanceOrColorImage(filename);
        }

        /// <summary> writes the image of the last capture as a PF file; false when nothing was captured yet </summary>
        public bool SaveCapturedLuminanceOrColorImage(string filename)
        {
            if (m_LastImage == null)
                return false;
            return m_LastImage.SaveAsPF(new CaptureInfo { Camera = "Simulated camera", IntegrationTime = m_LastIntegrationTime }, filename);
        }
    }
}
