// Stand-in for the LMK camera class of the TechnoTeam LabSoft wrapper. There is no camera: a
// capture computes the grey values that a camera with the field of view of its lid2.ini would
// record of LabSoftServer.LightDistribution - exposure time, 16-bit saturation and rounding of
// the grey values, exposure times in whole modulation periods, and for high-dynamic captures
// the exposure series from the longest time down by the time ratio, taking for each pixel the
// longest unsaturated exposure - and converts them back to luminance as LabSoft does.
//
// Camera folder <root>\<camera>\<lens> holds lid2.ini (all keys optional):
//   [Camera] XFrom=-20 XTo=20 YFrom=10 YTo=-10 Columns=81 Lines=41   field of view in degrees
//            (column 0 at XFrom, line 0 at YFrom) and pixel counts
//   [LID]    Columns= Lines= (LID grid, default the camera's), Factor=1 (cd per cd/m²),
//            Name0=, Name1=, ... names of the LID parameter sets, Factor0=, Factor1=, ... the
//            factor of that set (default Factor)
// The default root is C:\TechnoTeam\LabSoft\Camera, or the folder in LABSOFT_CAMERA_FOLDER.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.Metadata;

namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public class LabSoftCamera
    {
        /// <summary>Grey values per cd/m² and second of exposure.</summary>
        private const double Sensitivity = 1000.0;
        private const double FullScale = 65535.0;
        private const double MinIntegrationTime = 1e-4;

        /// <summary>Luminance image [column, line] of the last capture of any camera; LabSoft
        /// keeps one image buffer.</summary>
        internal static float[,] LastImage;

        private readonly string m_CameraPath;
        private int m_Columns = 81;
        private int m_Lines = 41;
        private LuminanceImage m_LuminanceImage;

        public LabSoftCamera(string cameraPath)
        {
            m_CameraPath = cameraPath;
        }

        public LabSoftCamera(string cameraId, string lensId)
            : this(Path.Combine(Path.Combine(CameraRoot, cameraId), lensId))
        {
        }

        private static string CameraRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("LABSOFT_CAMERA_FOLDER");
                return string.IsNullOrEmpty(root) ? @"C:\TechnoTeam\LabSoft\Camera" : root;
            }
        }

        public bool IsConnected { get; private set; }

        public double IntegrationTime { get; set; } = 0.1;
        public double MaxIntegrationTime { get; set; } = 15.0;
        public double HighDynFactor { get; set; } = 3.0;
        public int MultiPicCount { get; set; } = 1;
        public int SmearImageCount { get; set; }
        public bool AutoScan { get; set; }
        public bool AutoGetLastLuminanceImage { get; set; }
        /// <summary>Light modulation in Hz; above 0 every exposure lasts whole periods.</summary>
        public double ModulationFrequency { get; set; }
        public CaptureTypes CaptureType { get; set; }

        public double LID_XFrom { get; private set; } = -20;
        public double LID_XTo { get; private set; } = 20;
        public double LID_YFrom { get; private set; } = 10;
        public double LID_YTo { get; private set; } = -10;

        /// <summary>The last luminance image, fetched after each capture while
        /// AutoGetLastLuminanceImage is set.</summary>
        public LuminanceImage LuminanceImage => m_LuminanceImage;

        /// <summary>Camera, lens and (longest) exposure time of the last capture.</summary>
        public CaptureInfo LastCaptureInfo { get; private set; }

        /// <summary>Needs a running LabSoft and the camera folder; reads the field of view.</summary>
        public bool Connect()
        {
            if (!LabSoftServer.IsConnected() || !Directory.Exists(m_CameraPath))
                return false;
            Dictionary<string, string> camera = ReadIni(Path.Combine(m_CameraPath, "lid2.ini"), "Camera");
            LID_XFrom = Get(camera, "XFrom", LID_XFrom);
            LID_XTo = Get(camera, "XTo", LID_XTo);
            LID_YFrom = Get(camera, "YFrom", LID_YFrom);
            LID_YTo = Get(camera, "YTo", LID_YTo);
            m_Columns = Math.Max(2, (int)Get(camera, "Columns", m_Columns));
            m_Lines = Math.Max(2, (int)Get(camera, "Lines", m_Lines));
            IsConnected = true;
            return true;
        }

        /// <summary>One exposure of IntegrationTime, or with AutoScan of the time that puts the
        /// brightest pixel at 80 % of full scale.</summary>
        public bool Capture()
        {
            if (!IsConnected)
                return false;
            double time = IntegrationTime;
            if (AutoScan)
            {
                double max = 0;
                for (int c = 0; c < m_Columns; c++)
                    for (int l = 0; l < m_Lines; l++)
                        max = Math.Max(max, LabSoftServer.Luminance(H(c), V(l)));
                time = max > 0 ? 0.8 * FullScale / (max * Sensitivity) : MaxIntegrationTime;
                time = Math.Max(MinIntegrationTime, Math.Min(MaxIntegrationTime, time));
            }
            return Store(Expose(new[] { time }), time);
        }

        public bool CaptureHighDyn(double maxIntegrationTime, double timeRatio, int count)
        {
            if (!IsConnected || maxIntegrationTime <= 0 || timeRatio <= 1)
                return false;
            List<double> times = new List<double>();
            for (double t = maxIntegrationTime; t >= MinIntegrationTime; t /= timeRatio)
                times.Add(t);
            if (times.Count == 0)
                times.Add(MinIntegrationTime);
            return Store(Expose(times.ToArray()), times[0]);
        }

        public bool CaptureColorHighDyn(double maxIntegrationTime, double timeRatio, int count)
        {
            return CaptureHighDyn(maxIntegrationTime, timeRatio, count);
        }

        public Task<LuminanceImage> CaptureHighDynAsync(double maxIntegrationTime, double timeRatio, int count)
        {
            return Task.Run(() =>
            {
                if (!CaptureHighDyn(maxIntegrationTime, timeRatio, count))
                    throw new InvalidOperationException("High dynamic capture failed.");
                return ToLuminanceImage(LastImage);
            });
        }

        /// <summary>
        /// Converts the last capture into a luminous intensity distribution on the LID grid of
        /// lid2Path: lines from top to bottom, columns from left to right.
        /// </summary>
        public bool GetLID(string lid2Path, int parameterIndex, out float[] lid, out int columns, out int lines,
            out float left, out float right, out float bottom, out float top)
        {
            Dictionary<string, string> set = ReadIni(lid2Path, "LID");
            columns = Math.Max(2, (int)Get(set, "Columns", m_Columns));
            lines = Math.Max(2, (int)Get(set, "Lines", m_Lines));
            double factor = Get(set, "Factor" + parameterIndex, Get(set, "Factor", 1.0));
            left = (float)Math.Min(LID_XFrom, LID_XTo);
            right = (float)Math.Max(LID_XFrom, LID_XTo);
            bottom = (float)Math.Min(LID_YFrom, LID_YTo);
            top = (float)Math.Max(LID_YFrom, LID_YTo);
            lid = null;
            float[,] image = LastImage;
            if (image == null || factor <= 0)
                return false;
            lid = new float[columns * lines];
            for (int l = 0; l < lines; l++)
            {
                double v = top - l * (top - bottom) / (lines - 1.0);
                for (int c = 0; c < columns; c++)
                {
                    double h = left + c * (right - left) / (columns - 1.0);
                    lid[l * columns + c] = (float)(Sample(image, h, v) / factor);
                }
            }
            return true;
        }

        public string GetLIDParameterName(int index)
        {
            Dictionary<string, string> set = ReadIni(Path.Combine(m_CameraPath, "lid2.ini"), "LID");
            return set.TryGetValue("Name" + index, out string name) ? name : string.Empty;
        }

        public bool SaveLastImageAsPF(string filename)
        {
            if (LastImage == null)
                return false;
            return WritePF(filename, LastImage);
        }

        public static List<CameraFolder> GetAvailableCameras(string folder, bool withLenses)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;
            List<CameraFolder> cameras = new List<CameraFolder>();
            foreach (string cameraPath in Directory.GetDirectories(folder))
            {
                CameraFolder camera = new CameraFolder { CameraName = Path.GetFileName(cameraPath) };
                if (withLenses)
                {
                    foreach (string lensPath in Directory.GetDirectories(cameraPath))
                        camera.LensFolders.Add(new LensFolder { CameraName = camera.CameraName, LensName = Path.GetFileName(lensPath), Path = lensPath });
                }
                cameras.Add(camera);
            }
            return cameras;
        }

        internal static bool WritePF(string filename, float[,] data)
        {
            return ToLuminanceImage(data).SaveAsPF(null, filename);
        }

        private double H(int column) => LID_XFrom + column * (LID_XTo - LID_XFrom) / (m_Columns - 1.0);

        private double V(int line) => LID_YFrom + line * (LID_YTo - LID_YFrom) / (m_Lines - 1.0);

        /// <summary>Exposure time as the camera takes it: whole modulation periods if set.</summary>
        private double EffectiveTime(double time)
        {
            if (ModulationFrequency > 0)
                time = Math.Max(1.0, Math.Round(time * ModulationFrequency)) / ModulationFrequency;
            return time;
        }

        /// <summary>
        /// Exposes the series of times (longest first) and returns the luminance per pixel from
        /// the longest exposure that is not saturated (the shortest one if all are).
        /// </summary>
        private float[,] Expose(double[] times)
        {
            float[,] image = new float[m_Columns, m_Lines];
            for (int c = 0; c < m_Columns; c++)
            {
                for (int l = 0; l < m_Lines; l++)
                {
                    double luminance = LabSoftServer.Luminance(H(c), V(l));
                    double value = 0;
                    foreach (double t in times)
                    {
                        double time = EffectiveTime(t);
                        double grey = Math.Min(FullScale, Math.Round(luminance * time * Sensitivity));
                        value = grey / (time * Sensitivity);
                        if (grey < FullScale)
                            break;
                    }
                    image[c, l] = (float)value;
                }
            }
            return image;
        }

        private bool Store(float[,] image, double integrationTime)
        {
            LastImage = image;
            LastCaptureInfo = new CaptureInfo { Camera = Path.GetFileName(Path.GetDirectoryName(m_CameraPath)), Lens = Path.GetFileName(m_CameraPath), IntegrationTime = EffectiveTime(integrationTime) };
            if (AutoGetLastLuminanceImage)
                m_LuminanceImage = ToLuminanceImage(image);
            return true;
        }

        private static LuminanceImage ToLuminanceImage(float[,] image)
        {
            int columns = image.GetLength(0), lines = image.GetLength(1);
            double[,,] values = new double[columns, lines, 1];
            for (int c = 0; c < columns; c++)
                for (int l = 0; l < lines; l++)
                    values[c, l, 0] = image[c, l];
            return new LuminanceImage { Values = values };
        }

        /// <summary>Bilinear value of the image at angles h, v; 0 outside the field.</summary>
        private double Sample(float[,] image, double h, double v)
        {
            double x = (h - LID_XFrom) / (LID_XTo - LID_XFrom) * (m_Columns - 1);
            double y = (v - LID_YFrom) / (LID_YTo - LID_YFrom) * (m_Lines - 1);
            if (x < -1e-9 || y < -1e-9 || x > m_Columns - 1 + 1e-9 || y > m_Lines - 1 + 1e-9)
                return 0;
            int x0 = Math.Min(m_Columns - 2, Math.Max(0, (int)Math.Floor(x)));
            int y0 = Math.Min(m_Lines - 2, Math.Max(0, (int)Math.Floor(y)));
            double fx = x - x0, fy = y - y0;
            return (1 - fx) * (1 - fy) * image[x0, y0] + fx * (1 - fy) * image[x0 + 1, y0]
                 + (1 - fx) * fy * image[x0, y0 + 1] + fx * fy * image[x0 + 1, y0 + 1];
        }

        private static double Get(Dictionary<string, string> values, string key, double fallback)
        {
            return values.TryGetValue(key, out string text)
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : fallback;
        }

        /// <summary>Keys of one section of an INI file; empty when the file or section is missing.</summary>
        private static Dictionary<string, string> ReadIni(string path, string section)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return values;
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0)
                    values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return values;
        }
    }
}
