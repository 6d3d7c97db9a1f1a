/*
 * Wraps a LabSoft camera behind the ICameraDriver interface so callers can connect, take
 * single-exposure or high-dynamic-range grey and colour luminance images, read LID float arrays
 * and save the last image. Connect starts the LabSoft server if needed, creates and connects the
 * wrapped camera for a camera/lens folder, and then picks the LID2 parameter set whose name was
 * given to the constructor. Every capture first checks IsConnected, so Connect (or _Initialize)
 * must run before any capture. The parameter set index chosen at connect time is what _GetLID
 * later reads with. Calibration results are only stored, and many interface members return fixed
 * values or do nothing.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.Metadata;
using ELVIFEN.L2I;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.TechnoTeam.LabSoftWrapper;
using log4net;
using static TORDAVAN.General.Result;
using TORDAVAN.ZensaVik;
using TORDAVAN.UserClient.GOCL;
using Tools.General;
using CameraCalibrationResult = ELVIFEN.Camera.Calibration.CameraCalibrationResult;

namespace TORDAVAN.ZensaVik.TechnoTeam
{
    public class LABSoftCamera : ICameraDriver, IHaveCameraScreenPhotometryHeadlampCalibrations
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until Connect or _Initialize creates it; IsConnected and every capture method check
        /// it before touching the hardware.
        /// </summary>
        private LabSoftCamera _camera;
        /// <summary>
        /// This calibration and the three below are only held for the interface; nothing in this
        /// class reads them.
        /// </summary>
        private CameraCalibrationResult _cameraCalibration;
        private WallGeometryCalibrationResult _screenCalibration;
        private PhotometryCalibrationResult _photometryCalibration;
        private HeadlampCalibrationResult _headlampCalibration;
        private int _debugMask;

        public CameraCalibrationResult CameraCalibration { get => _cameraCalibration; set => _cameraCalibration = value; }
        public WallGeometryCalibrationResult ScreenCalibration { get => _screenCalibration; set => _screenCalibration = value; }
        public PhotometryCalibrationResult PhotometryCalibration { get => _photometryCalibration; set => _photometryCalibration = value; }
        public HeadlampCalibrationResult HeadlampCalibration { get => _headlampCalibration; set => _headlampCalibration = value; }
        /// <summary>
        /// Raised with a null Result after a capture attempt, so subscribers learn only that a
        /// measurement happened. The luminance captures raise it even when the capture fails, while
        /// _GetLID raises it only on success.
        /// </summary>
        public event EventHandler<Tools.General.Result> OnMeasurementResult;

        /// <summary>
        /// Only stores the settings and builds the lid2.ini path; it does not connect. Example:
        /// folder null, camera "A", lens "B" gives the default camera folder \ A \ B \ lid2.ini.
        /// </summary>
        public LABSoftCamera(string cameraID, string lensID, string cameraFolderPath=null, string lid2ParameterName=null)
        {
            this.CameraID = cameraID;
            this.LensID = lensID;
            this.CameraFolderPath = cameraFolderPath;
            this.LID2ParameterName = lid2ParameterName;

            // A null, empty or whitespace-only folder falls back to the fixed default camera
            // folder; Connect applies the same rule.
            this.LID2Path = Path.Combine(
                string.IsNullOrWhiteSpace(cameraFolderPath) ? @"C:\TechnoTeam\LabSoft\Camera" : cameraFolderPath, 
                cameraID, lensID, "lid2.ini");

            Log.Info("Labsoft camera interface configured to path " + this.LID2Path);

            // A missing file only logs a warning here; _GetLID checks again and refuses to
            // capture.
            if (!File.Exists(LID2Path))
            {
                Log.Warn("Please check camera configuration. Cannot find lid2.ini.");
            }
        }

        private string CameraID { get; }
        private string LensID { get; }
        private string CameraFolderPath { get; }
        private string LID2Path{ get; }
        /// <summary>
        /// Can be replaced by FindLID2ParameterSet with the name actually used, or with an empty
        /// string when no set could be read.
        /// </summary>
        private string LID2ParameterName { get; set; }
        /// <summary>
        /// Held at -1 during Connect until FindLID2ParameterSet resolves it, and 0 if no set was
        /// found.
        /// </summary>
        private int LID2ParameterIndex { get; set; }

        /// <summary>
        /// Returns null when not connected, when lid2.ini is missing, when the HDR capture reports
        /// false or when any call throws. imageInfo is always a new object, but only the success
        /// path fills in its fields.
        /// </summary>
        public float[] _GetLID(float maxintegrationtime, float timeRatio, int averagecount, out ImageInfo imageInfo)
        {
            imageInfo = new ImageInfo();

            if (IsConnected)
            {

                if (!File.Exists(LID2Path))
                {
                    Log.Error("Please check camera configuration. Cannot find lid2.ini: " + LID2Path);
                    return null;
                }

                try
                {
                    Log.Debug($"_camera.CaptureHighDyn({maxintegrationtime}, {timeRatio}, {averagecount})");
                    // The HDR capture has to succeed first; GetLID then converts the result using
                    // the lid2.ini file and the parameter set index chosen at connect time.
                    if (_camera.CaptureHighDyn(maxintegrationtime, timeRatio, averagecount))
                    {
                        _camera.GetLID(LID2Path, LID2ParameterIndex, out float[] lid, 
                            out int columns, out int lines, 
                            out float left, out float right, out float bottom, out float top);
                        
                        imageInfo.Bottom = bottom;
                        imageInfo.Columns = columns;
                        imageInfo.Left = left;
                        imageInfo.Right = right;
                        imageInfo.Lines = lines;
                        imageInfo.Top = top;
                        // Marks the returned array as float data for whoever reads imageInfo.
                        imageInfo.Type = "float";

                        OnMeasurementResult?.Invoke(this, null);

                        return lid;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so the caller only sees the null
                    // return.
                    Log.Error("Acquiring camera image failed. ", ex);
                }
            }

            return null;
        }

        public float[] _GetLUM(out ImageInfo imageInfo)
        {
            throw new NotImplementedException();
        }

        [Obsolete("This method was introduced by use in the LIDCheckerCamera. It is not used elsewhere and the name is misleading because it also performs a capture with 0.01s integrationtime and no else parameters")]
        public bool _SaveImage(string filename)
        {
            if (IsConnected)
            {
                // This integration time stays set on the camera afterwards; later captures
                // overwrite it with their own value.
                _camera.IntegrationTime = 0.01;
                _camera.Capture();
                
                var img = new LabSoftImage((int)CamDataType.CAM_DT_LID);
                img.Save(filename);
            }

            return false;
        }

        [Obsolete("This method was introduced by use in the LIDCheckerCamera. It is not used elsewhere and the name is misleading because it also performs a capture without parameters")]
        public bool _SaveLuminance(string filename, float maxintegrationtime, float timeRatio)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves AutoGetLastLuminanceImage and SmearImageCount, sets up a single grey capture, and
        /// restores only those two afterwards. The other settings (integration time, averages, a 15
        /// s maximum, modulation frequency, capture type, AutoScan off) stay on the camera. Returns
        /// null when not connected or when Capture reports false.
        /// </summary>
        public LuminanceImage CaptureLuminanceImage(float integrationtime = 5, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            LuminanceImage result = null;

            if (IsConnected)
            {
                // Kept so the two settings can be put back after the capture, whether or not it
                // succeeded.
                var getLastImage = _camera.AutoGetLastLuminanceImage;
                var smearImagesPreviously = _camera.SmearImageCount;

                _camera.SmearImageCount = smearimagecount;
                _camera.AutoScan = false;
                _camera.AutoGetLastLuminanceImage = true;
                _camera.IntegrationTime = integrationtime;
                _camera.MultiPicCount = averagecount;
                _camera.MaxIntegrationTime = 15.0;
                _camera.SmearImageCount = smearimagecount;
                _camera.ModulationFrequency = modulationfrequency;
                _camera.CaptureType = CaptureTypes.GREY;

                // The image is read only when Capture returns true; otherwise result stays null.
                if (_camera.Capture())
                {
                    result = _camera.LuminanceImage;
                }

                _camera.AutoGetLastLuminanceImage = getLastImage;
                _camera.SmearImageCount = smearImagesPreviously;

                OnMeasurementResult?.Invoke(this, null);
            }

            return result;
        }

        /// <summary>
        /// Same save/restore pattern as CaptureLuminanceImage, but uses the high-dynamic capture.
        /// Both IntegrationTime and MaxIntegrationTime are set to maxintegrationtime. An
        /// averagecount of zero or below becomes 1 for MultiPicCount, yet the raw value still goes
        /// to CaptureHighDyn, so 0 yields MultiPicCount 1 with 0 passed on.
        /// </summary>
        public LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            LuminanceImage result = null;

            if (IsConnected)
            {
                var getLastImage = _camera.AutoGetLastLuminanceImage;
                var smearImagesPreviously = _camera.SmearImageCount;

                _camera.AutoScan = false;
                _camera.AutoGetLastLuminanceImage = true;
                _camera.MultiPicCount = averagecount > 0 ? averagecount : 1;
                _camera.IntegrationTime = maxintegrationtime;
                _camera.AutoScan = false;
                _camera.SmearImageCount = smearimagecount;
                _camera.ModulationFrequency = modulationfrequency;

                // timeRatio is widened to double, rounded to 7 decimal places and narrowed back to
                // float, so the default 3 stays 3.
                _camera.HighDynFactor = (float)Math.Round(timeRatio, 7);
                _camera.MaxIntegrationTime = maxintegrationtime;

                Log.Info($"Capturing HDR image with {_camera.MultiPicCount} averages starting at exposure={maxintegrationtime}(s), TimeRatio={_camera.HighDynFactor}");

                if (_camera.CaptureHighDyn(maxintegrationtime, timeRatio, averagecount))
                {
                    result = _camera.LuminanceImage;
                }

                _camera.AutoGetLastLuminanceImage = getLastImage;
                _camera.SmearImageCount = smearImagesPreviously;

                OnMeasurementResult?.Invoke(this, null);
            }

            return result;
        }

        /// <summary>
        /// Identical set-up to CaptureHDRLuminanceImage except for the colour high-dynamic capture
        /// call; the result is still taken from the LuminanceImage property.
        /// </summary>
        public LuminanceImage CaptureHDRColorImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            LuminanceImage result = null;

            if (IsConnected)
            {
                var getLastImage = _camera.AutoGetLastLuminanceImage;
                var smearImagesPreviously = _camera.SmearImageCount;

                _camera.AutoScan = false;
                _camera.AutoGetLastLuminanceImage = true;
                _camera.MultiPicCount = averagecount > 0 ? averagecount : 1;
                _camera.IntegrationTime = maxintegrationtime;
                _camera.AutoScan = false;
                _camera.SmearImageCount = smearimagecount;
                _camera.ModulationFrequency = modulationfrequency;

                _camera.HighDynFactor = (float)Math.Round(timeRatio, 7);
                _camera.MaxIntegrationTime = maxintegrationtime;

                Log.Info($"Capturing HDR image with {_camera.MultiPicCount} averages starting at exposure={maxintegrationtime}(s), TimeRatio={_camera.HighDynFactor}");

                if (_camera.CaptureColorHighDyn(maxintegrationtime, timeRatio, averagecount))
                {
                    result = _camera.LuminanceImage;
                }

                _camera.AutoGetLastLuminanceImage = getLastImage;
                _camera.SmearImageCount = smearImagesPreviously;

                OnMeasurementResult?.Invoke(this, null);
            }

            return result;
        }

        /// <summary>
        /// Closes only the LabSoft server connection, and only when it is open; _camera is kept, so
        /// IsConnected afterwards reports whatever the wrapped camera reports.
        /// </summary>
        public void Close()
        {
            if (LabSoftServer.IsConnected())
            {
                LabSoftServer.Close();
            }
        }

        /// <summary>
        /// Order matters: start the server, confirm it is up, build the camera folder, create and
        /// connect the camera, then resolve the LID2 parameter set. The set lookup's result is not
        /// checked, so a missing set falls back to index 0 and Connect still returns true.
        /// </summary>
        public bool Connect()
        {
            if (IsConnected)
            {
                Log.Warn("LABSoft camera already connected, don't need to connect again. ");
                return true;
            }

            // InitLabSoft runs only when no server connection exists; an existing one is reused.
            if (!LabSoftServer.IsConnected())
            {
                LabSoftServer.InitLabSoft();
            }
            else
            {
                Log.Warn("LABSoft already connected, try to connect to camera.");
            }

            // Checked again because InitLabSoft gives back no result here; this is the only sign
            // that starting the server worked.
            if (!LabSoftServer.IsConnected())
            {
                Log.Error("Cannot connect to LABSoft.");
                return false;
            }

            try
            {
                // The same folder rule as the constructor, but it points at the lens folder rather
                // than at lid2.ini.
                var fullCameraPath = Path.Combine(Path.Combine(
                    string.IsNullOrWhiteSpace(CameraFolderPath) ? @"C:\TechnoTeam\LabSoft\Camera" : CameraFolderPath, 
                    CameraID), LensID);

                Log.Info("Camera folder: " + fullCameraPath);
                _camera = new LabSoftCamera(fullCameraPath);
                // -1 means "not found yet"; FindLID2ParameterSet relies on this to detect that no
                // name matched.
                LID2ParameterIndex = -1;
                if (!_camera.Connect())
                {
                    Log.Error("Connect to camera failed.");
                    return false;
                }

                FindLID2ParameterSet();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Connect to LabSoftCamera failed. ", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns false without a camera or connection; otherwise it passes on the result of
        /// saving the wrapped camera's last image.
        /// </summary>
        public bool SaveCapturedLuminanceOrColorImage(string filename)
        {
            if (_camera == null)
            {
                return false;
            }

            if (!_camera.IsConnected)
            {
                return false;
            }

            return _camera.SaveLastImageAsPF(filename);
        }

        /// <summary>
        /// Two passes: count names from index 0 until the first empty one, then walk them joining
        /// names with '|' and stop at the first exact, case-sensitive match. Example: sets
        /// "a","b","c" and wanted "b" give index 1; wanted "x" logs "a|b|c" and falls back to index
        /// 0 with name "a". A null wanted name never matches and takes the same fallback.
        /// </summary>
        private bool FindLID2ParameterSet()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int count = 0;
                // The sets are numbered from 0; the first index without a name ends the list.
                while (!string.IsNullOrEmpty(_camera.GetLIDParameterName(count))) count++;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        string str = _camera.GetLIDParameterName(i);
                        sb.Append(str);
                        if (i < (count - 1))
                        {
                            // The joined list is complete only when no match stops the loop, which
                            // is the only case in which it gets logged.
                            sb.Append('|');
                        }
                        if (str.Equals(LID2ParameterName))
                        {
                            LID2ParameterIndex = i;
                            Log.Info($"Using LID2 parameter set no. {LID2ParameterIndex}: {LID2ParameterName}");
                            break;
                        }
                    }
                    // Still -1 only if Connect reset it and no name matched.
                    if (LID2ParameterIndex == -1)
                    {
                        Log.Info("LID2 parameter set " + LID2ParameterName + " not found. Valid values: " + sb.ToString());
                        LID2ParameterIndex = 0;
                        LID2ParameterName = _camera.GetLIDParameterName(0);
                        Log.Info($"Using LID2 default parameter set no. {LID2ParameterIndex}: {LID2ParameterName}");
                    }
                }
                else
                {
                    // With no named sets at all, index 0 is used with an empty name and false is
                    // returned.
                    Log.Info("No LID2 parameter set found! Using default.");
                    LID2ParameterIndex = 0;
                    LID2ParameterName = "";

                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the wrapper gives the same index 0 / empty name fallback and
                // false.
                Log.Info("Cannot parse LID2 parameter set. Using default. " + ex);
                LID2ParameterIndex = 0;
                LID2ParameterName = "";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads 0 and ignores writes while no camera object exists. The capture methods overwrite
        /// this value with their own modulationfrequency parameter.
        /// </summary>
        public float ModulationFrequency
        {
            get
            {
                return _camera != null ? (float)_camera.ModulationFrequency : 0;
            }
            set
            {
                if (_camera != null)
                {
                    _camera.ModulationFrequency = value;
                }
            }
        }

        /// <summary>
        /// A fixed value; nothing about the connected camera changes it.
        /// </summary>
        public float CameraResolution
        {
            get
            {
                return 0.01f;
            }
        }
        
        /// <summary>
        /// Returns [minX, maxX, minY, maxY] of the LID range, ordering each pair. Example: XFrom 10
        /// and XTo -10 give -10 then 10. Returns null when no connected camera exists.
        /// </summary>
        public double[] GetAngularSize()
        {
            if (_camera != null && _camera.IsConnected)
            {
                var res = new double[] { 
                    _camera.LID_XFrom > _camera.LID_XTo ? _camera.LID_XTo : _camera.LID_XFrom,
                    _camera.LID_XFrom > _camera.LID_XTo ? _camera.LID_XFrom : _camera.LID_XTo,
                    _camera.LID_YFrom > _camera.LID_YTo ? _camera.LID_YTo : _camera.LID_YFrom,
                    _camera.LID_YFrom > _camera.LID_YTo ? _camera.LID_YFrom : _camera.LID_YTo,
                };
                return res;
            }
            else
            {
                Log.Warn("No camera present");
                return null;
            }
        }

        public bool IsConnected => _camera != null && _camera.IsConnected;
        
        #region Unused Stuff

        /// <summary>
        /// These distance and factor properties return constants (0, or 1 for CalibrationFactor)
        /// and drop every value written to them.
        /// </summary>
        public float TestDistance
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public float CalibrationDistance 
        { 
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public float ScreenDistance 
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        public float CalibrationFactor 
        { 
            get
            {
                return 1;
            }
            set
            {
            } 
        }

        public float ResultDistance 
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        /// <summary>
        /// Only stored and returned; nothing in this class reads it.
        /// </summary>
        public int DebugMask
        {
            get
            {
                return _debugMask;
            }

            set
            {
                _debugMask = value;
            }
        }

        /// <summary>
        /// Fixed answers for the interface; the members that throw NotImplementedException must not
        /// be read.
        /// </summary>
        public int HeadNr => 0;

        public int HeadSpeed => 0;

        public int LastExponent => throw new NotImplementedException();

        public bool AutoRange => true;

        public bool UpRangeOnly => throw new NotImplementedException();

        public float MaxWaitAfterRangeChange => throw new NotImplementedException();

        /// <summary>
        /// These measurement-cycle members do nothing and return false, 0, empty text or null.
        /// </summary>
        public bool _OpenMeasurement()
        {
            return false;
        }

        public int _MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message)
        {
            totalMsecs = 0;
            message = "";
            return 0;
        }

        public void _ResetWaitBeforeMeasurement()
        {
        }

        public int _MsecsToWaitBetweenStableMeasurment()
        {
            return 0;
        }

        public bool _CloseMeasurement()
        {
            return false;
        }

        public void _SetStableMeasurement(bool on)
        {
        }

        public void _SetCali(int head, TORDAVAN.General.Result.ResultUnit unit, int speed, float maxmantisse, int minexponent, int maxexponent, float waitAfterRangeChange, float waitAfterLowestRangeChange, int waitAfterLampONsecs = 0)
        {
        }

        public bool _SetRange(int exponent)
        {
            return false;
        }

        public void _ResetDevice()
        {
        }

        public void _SetDistance(float testDistance, float calibrationDistance, float screenDistance, float calibrationFactor)
        {
        }

        public int _CheckDeviceSetting()
        {
            return 0;
        }

        public Tools.General.Result _GetResult(TORDAVAN.General.MeasureParameter measureParameter = null)
        {
            return null;
        }
        public Tools.General.Result _GetResult(float hpos, float vpos)
        {
            return null;
        }
        /// <summary>
        /// Goes through Connect, so it gets the default folder and the LID2 parameter set lookup.
        /// </summary>
        public bool _Open()
        {
            return Connect();
        }

        /// <summary>
        /// A separate path from Connect. It starts the server only when no camera object exists,
        /// builds the folder only when folder, camera and lens are all non-empty (no default
        /// folder), and never looks up the LID2 parameter set. _GetLID then uses the index as it
        /// stands, which is 0 unless an earlier Connect set it. It returns true in every case.
        /// </summary>
        public bool _Initialize()
        {
            if (_camera == null)
            {
                LabSoftServer.InitLabSoft();
            }
            if (!String.IsNullOrEmpty(CameraFolderPath) && !String.IsNullOrEmpty(CameraID) && !String.IsNullOrEmpty(LensID) )
            {
                var fullCameraPath = Path.Combine(Path.Combine(CameraFolderPath, CameraID), LensID);
                _camera = new LabSoftCamera(fullCameraPath);
            }
            if (_camera != null)
            {
                var ok = _camera.Connect();
            }
            return true;
        }

        /// <summary>
        /// These remaining interface members have empty bodies.
        /// </summary>
        public void _SetAbort(bool abort)
        {
        }

        public void _Close()
        {
        }

        public void _SetTestLogfileController(object controller)
        {
        }

        #endregion Unused Stuff
    }
}
