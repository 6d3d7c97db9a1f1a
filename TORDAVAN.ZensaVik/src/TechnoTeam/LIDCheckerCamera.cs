/*
 * Drives a remote LID-Checker server over a single TCP connection with a plain ASCII command
 * protocol. Connect opens the TcpClient that every request shares. _GetLID and _GetLUM first ask
 * for image info, then send a capture command and finally fetch the image as raw floats, changing
 * the read timeout before each blocking step. Commands go out through Write with no line end, and
 * each reply is read as a line; image replies carry one text line followed by binary floats. Most
 * measurement-device members return fixed values, have empty bodies or throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ELVIFEN.GeneralPhotometry.Spatial;
using log4net;
using Tools.General;
using Tools.General.IO;
using TORDAVAN.General;

namespace TORDAVAN.ZensaVik.TechnoTeam
{
    public class LIDCheckerCamera : ICameraDriver
    {
        /// <summary>
        /// Logger named after this class, used for request, response and error messages.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The single connection used by every request; null means not connected, and only Close
        /// and Connect set it.
        /// </summary>
        private TcpClient m_Client;
        /// <summary>
        /// Lower exposure bound, in the same unit as the maximum integration time, sent with LID
        /// captures and with the luminance capture in _SaveLuminance.
        /// </summary>
        private const float minExposure = 0.005F;

        /// <summary>
        /// Raised after an LID or luminance image request returns; both call sites pass a null
        /// argument.
        /// </summary>
        public event EventHandler<Result> OnMeasurementResult;

        public LIDCheckerCamera(string hostname, int port)
        {
            Hostname = hostname;
            Port = port;
        }

        /// <summary>
        /// Hostname or IP_Address of PC hosting the LID-Checker Server
        /// </summary>
        public string Hostname { get; }

        /// <summary>
        /// Port on the LID-Checker Server  
        /// </summary>
        public int Port { get; }



        /// <summary>
        /// Runs the full LID sequence on the shared stream: image info, then capture, then image
        /// data. Returns null when not connected, when the info is not valid, when the capture
        /// reply is missing, or when any step throws.
        /// </summary>
        public float[] _GetLID(float maxintegrationtime, float timeRatio, int averages, out ImageInfo imageInfo)
        {
            float[] LID = null;
            imageInfo = new ImageInfo();

            if (IsConnected)
            {
                try
                {
                    // Short timeout for the info reply, which comes back without a capture having
                    // to run.
                    m_Client.ReceiveTimeout = 5000;
                    NetworkStream stream = m_Client.GetStream();
                    imageInfo = GetLIDImageInfo(stream, stream);
                    // ImageInfo.IsValid decides whether the parsed info is usable; if it is not,
                    // the capture is skipped and null is returned.
                    if (imageInfo.IsValid())
                    {
                        Log.DebugFormat("ImageInfo: {0}", imageInfo);
                        // Capture can run for the whole max integration time per shot, so the read
                        // timeout is raised to at least 30 s, or twice the max integration time in
                        // milliseconds for each shot.
                        m_Client.ReceiveTimeout = Math.Max(30000, (int)(maxintegrationtime * 1000) * 2 * (averages > 0 ? averages : 1));
                        // Averages of zero or less are sent as one shot, as in the timeout above.
                        // For example, 4 s with 3 averages gives 24000 ms, so the 30000 ms floor
                        // applies, while 10 s with 3 averages gives 60000 ms.
                        if (CaptureLIDImage(stream, stream, averages > 0? averages: 1, minExposure, maxintegrationtime, timeRatio, true))
                        {
                            // If reading the data fails, LID is null, but the event below is still
                            // raised.
                            LID = GetLIDImage(stream, stream, imageInfo);
                            // The byte count assumes four bytes per pixel, matching the floats
                            // read by ReadFloatImageData.
                            Log.DebugFormat("(GetGrid) {0} Bytes read from LID-Checker. {1} Lines, {2} Columns", imageInfo.Lines * imageInfo.Columns * 4, imageInfo.Lines, imageInfo.Columns);
                            OnMeasurementResult?.Invoke(this, null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
            return LID;
        }

        /// <summary>
        /// Same sequence as _GetLID, but for the luminance image and with fixed capture settings:
        /// one shot, exposure from 0.001 to 4, ratio 3, light correction on, and a fixed 30 s read
        /// timeout.
        /// </summary>
        public float[] _GetLUM(out ImageInfo imageInfo)
        {
            float[] LID = null;
            imageInfo = new ImageInfo();

            if (IsConnected)
            {
                try
                {
                    m_Client.ReceiveTimeout = 5000;
                    NetworkStream stream = m_Client.GetStream();
                    imageInfo = GetLUMImageInfo(stream, stream);
                    if (imageInfo.IsValid())
                    {
                        Log.InfoFormat("LUM-IMAGE: {0}", imageInfo);
                        m_Client.ReceiveTimeout = 30000;
                        if (CaptureLUMImage(stream, stream, 1, 0.001f, 4, 3, true))
                        {
                            LID = GetLUMImage(stream, stream, imageInfo);
                            OnMeasurementResult?.Invoke(this, null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    LID = null;
                }
            }
            return LID;
        }

        /// <summary>
        /// Asks for camera image info, captures with a 0.01 exposure and asks the server to save
        /// the image. Returns true whenever no exception occurs, whatever the info, capture or save
        /// replies were; returns false when not connected or when an exception is thrown.
        /// </summary>
        [Obsolete("This method was introduced by use in the LIDCheckerCamera. It is not used elsewhere and the name is misleading because it also performs a capture without parameters")]
        public bool _SaveImage(string filename)
        {
            if (IsConnected)
            {
                try
                {
                    m_Client.ReceiveTimeout = 5000;
                    NetworkStream stream = m_Client.GetStream();
                    ImageInfo imageInfo = GetCameraImageInfo(stream, stream);
                    if (imageInfo.IsValid())
                    {
                        Log.InfoFormat("IMAGE: {0}", imageInfo);
                        if (CaptureCameraImage(stream, stream, 0.01f))
                        {
                            SaveCameraImage(stream, stream, filename);
                        }
                    }
                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error("_SaveImage: " + exception);
                }
            }
            return false;
        }

        /// <summary>
        /// Captures a luminance image and asks the server to save it, without requesting image info
        /// first. Returns the save reply check, or false when not connected, when the capture reply
        /// does not start with CapLumImage, or when an exception is thrown.
        /// </summary>
        [Obsolete("This method was introduced by use in the LIDCheckerCamera. It is not used elsewhere and the name is misleading because it also performs a capture without parameters")]
        public bool _SaveLuminance(string filename, float maxintegrationtime = 4, float timeRatio = 3)
        {
            bool saved = false;
            if (IsConnected)
            {
                try
                {
                    NetworkStream stream = m_Client.GetStream();
                    m_Client.ReceiveTimeout = 30000;
                    // The read timeout stays at 30 s whatever maxintegrationtime is passed in.
                    if (CaptureLUMImage(stream, stream, 1, minExposure, maxintegrationtime, timeRatio, true))
                    {
                        saved = SaveLUMImage(stream, stream, filename);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    saved = false;
                }
            }
            return saved;
        }

        /// <summary>
        /// Drops the client so that IsConnected turns false and Connect can open a new one; does
        /// nothing when already closed.
        /// </summary>
        public void Close()
        {
            if (m_Client != null)
            {
                m_Client.Close();
                m_Client = null;
            }
        }

        /// <summary>
        /// Opens the TCP client only when none exists; a failed connection leaves the field null
        /// and returns false. Only IOException and SocketException are caught, so other exceptions
        /// from the TcpClient constructor reach the caller.
        /// </summary>
        public bool Connect()
        {
            if (!IsConnected)
            {
                try
                {
                    // This TcpClient constructor resolves the host and connects synchronously, so
                    // the call blocks until it is connected or has failed.
                    m_Client = new TcpClient(Hostname, Port);
                }
                catch (System.IO.IOException exception)
                {
                    Log.ErrorFormat("Unable to connect to {0}  : ({1}) -- {2}", Hostname, exception.GetType().Name, exception.Message);
                }
                catch (SocketException exception)
                {
                    Log.ErrorFormat("Unable to connect to {0}  : ({1}) -- {2}", Hostname, exception.GetType().Name, exception.Message);
                }
            }
            else
            {
                Log.Warn("Camera already connected. Disconnect first before trying to reconnect.");
            }
            return m_Client != null;
        }

        public float ModulationFrequency { get; set; }

        /// <summary>
        /// A fixed value, not read from the server.
        /// </summary>
        public float CameraResolution { get { return 0.01F; } }

        /// <summary>
        /// Shows only whether a client object exists, not whether the socket is still open.
        /// </summary>
        public bool IsConnected => (m_Client != null);

        /// <summary>
        /// Sends the abort command and waits for one reply line; IOExceptions are logged, not
        /// thrown.
        /// </summary>
        protected void Abort(Stream input, Stream output)
        {
            try
            {
                Write(output, "tabort:");
                StreamHelper.Readline(input, out string _);
            }
            catch (System.IO.IOException exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Succeeds only when the reply begins with CaptureCameraImage; a missing reply also counts
        /// as failure.
        /// </summary>
        private bool CaptureCameraImage(Stream input, Stream output, float exposureTime)
        {
            bool result;
            // string.Format without a provider uses the current culture, so the decimal separator
            // in the exposure follows the local settings.
            string cmd = string.Format("tCapCamImage: {0}:", exposureTime);
            Log.DebugFormat("REQUEST:  {0}", cmd);
            Write(output, cmd);
            if (StreamHelper.Readline(input, out string resultLine))
            {
                Log.DebugFormat("RESPONSE: {0}", resultLine);
                result = resultLine.StartsWith("CaptureCameraImage");
            }
            else result = false;
            return result;
        }

        /// <summary>
        /// Unlike the other capture helpers, this one treats any reply line as success; the reply
        /// text is only logged.
        /// </summary>
        private bool CaptureLIDImage(Stream input, Stream output, int shots, float minExposureTime, float maxExposureTime, float timeRatio, bool lightCorrection)
        {
            bool result;
            // Fields are separated by colons in this order: shots, min exposure, max exposure,
            // time ratio, and light correction as 1 or 0. For example, with a dot culture this
            // gives "tCapLIDImage: 3: 0.005: 4: 3: 1:".
            string cmd = string.Format("tCapLIDImage: {0}: {1}: {2}: {3}: {4}:", shots, minExposureTime, maxExposureTime, timeRatio, lightCorrection ? 1 : 0);
            Log.DebugFormat("REQUEST:  {0}", cmd);
            Write(output, cmd);
            if (StreamHelper.Readline(input, out string resultLine))
            {
                Log.DebugFormat("RESPONSE: {0}", resultLine);
                result = true;
            }
            else result = false;
            return result;
        }

        /// <summary>
        /// Same command layout as CaptureLIDImage, but success needs a reply starting with
        /// CapLumImage; any other reply is logged as an error.
        /// </summary>
        private bool CaptureLUMImage(Stream input, Stream output, int shots, float minExposureTime, float maxExposureTime, float timeRatio, bool lightCorrection)
        {
            bool result;
            string cmd = string.Format("tCapLumImage: {0}: {1}: {2}: {3}: {4}:", shots, minExposureTime, maxExposureTime, timeRatio, lightCorrection ? 1 : 0);
            Write(output, cmd);
            if (StreamHelper.Readline(input, out string resultLine))
            {
                result = resultLine.StartsWith("CapLumImage");
                if (!result)
                {
                    Log.ErrorFormat("ERROR: (CaptureLUMImage) RESPONSE: {0}", resultLine);
                }
            }
            else result = false;
            return result;
        }

        /// <summary>
        /// Reads a line of semicolon-separated fields: field 1 is the type, and fields 2 and 3 are
        /// lines and columns, each raised by one. For example, "x;T;1023;1279" gives 1024 lines and
        /// 1280 columns. With fewer than four fields, or no reply, the default ImageInfo is
        /// returned; a field that does not parse as an int is left unset.
        /// </summary>
        private ImageInfo GetCameraImageInfo(Stream input, Stream output)
        {
            Write(output, "tSendCamImageInfo:");
            List<byte> buffer = new List<byte>(128);
            ImageInfo imageInfo = default(ImageInfo);
            try
            {
                if (StreamHelper.Readline(input, out string resultLine))
                {
                    // Commas become dots before splitting, so a comma never acts as a field
                    // separator and decimal commas read as points.
                    resultLine = resultLine.Replace(',', '.');
                    Log.DebugFormat("GetCameraImageInfo: {0}", resultLine);
                    string[] parts = resultLine.Split(';');
                    if (parts.Length >= 4)
                    {
                        imageInfo = new ImageInfo();
                        NumberFormatInfo nfi = new NumberFormatInfo();
                        nfi.NumberDecimalSeparator = ".";
                        imageInfo.Type = parts[1];
                        if (int.TryParse(parts[2], out int lines))
                        {
                            imageInfo.Lines = lines + 1;
                        }
                        if (int.TryParse(parts[3], out int columns))
                        {
                            imageInfo.Columns = columns + 1;
                        }
                    }
                }
                else
                {
                    Log.Error("Timeout-1");
                }
            }
            catch (System.IO.IOException exception)
            {
                Log.ErrorFormat("ERROR:  (GetCameraImageInfo) {0}", exception.Message);
            }
            return imageInfo;
        }

        /// <summary>
        /// Expects the same eight-field reply layout as the LID info.
        /// </summary>
        private ImageInfo GetImageInfo(Stream input, Stream output)
        {
            Write(output, "tSendImageInfo:");
            ImageInfo imageInfo = ReadLIDImageInfo(input);
            return imageInfo;
        }

        /// <summary>
        /// The reply is one text line followed by Lines*Columns floats; see ReadFloatImageData.
        /// </summary>
        private float[] GetLIDImage(Stream input, Stream output, ImageInfo imageInfo)
        {
            Write(output, "tSendLIDImage:");
            float[] image = ReadFloatImageData(input, imageInfo);
            return image;
        }

        private ImageInfo GetLIDImageInfo(Stream input, Stream output)
        {
            Write(output, "tSendLIDImageInfo:");
            ImageInfo imageInfo = ReadLIDImageInfo(input);
            return imageInfo;
        }

        private float[] GetLUMImage(Stream input, Stream output, ImageInfo imageInfo)
        {
            Write(output, "tSendLumImage:");
            float[] image = ReadFloatImageData(input, imageInfo);
            return image;
        }

        /// <summary>
        /// The luminance info gives lines and columns in the opposite order to the LID info; see
        /// ReadLUMImageInfo.
        /// </summary>
        private ImageInfo GetLUMImageInfo(Stream input, Stream output)
        {
            Write(output, "tSendLumImageInfo:");
            ImageInfo imageInfo = ReadLUMImageInfo(input);
            return imageInfo;
        }

        /// <summary>
        /// Sends the version request on the given stream and logs the reply, without changing the
        /// timeout.
        /// </summary>
        private void GetVersion(Stream stream)
        {
            Write(stream, "tSendVersion:");
            StreamHelper.Readline(stream, out string version);
            Log.DebugFormat("Version: >>>{0}<<<", version);
        }

        /// <summary>
        /// Reads one text line first so that the binary floats start right after it, then reads
        /// Lines*Columns 4-byte floats in BinaryReader's little-endian order; for example, 1024 by
        /// 1280 needs 5242880 bytes. Any exception, including a stream that ends early, returns
        /// null instead of a partial image.
        /// </summary>
        private float[] ReadFloatImageData(Stream input, ImageInfo imageInfo)
        {
            BinaryReader br = new BinaryReader(input);
            int pixel = imageInfo.Lines * imageInfo.Columns;
            float[] image = new float[pixel];
            try
            {
                StreamHelper.Readline(input, out string resultLine);
                for (int i = 0; i < pixel; i++)
                {
                    image[i] = br.ReadSingle();
                }
            }
            catch (IOException exception)
            {
                Log.ErrorFormat("{0}", exception.Message);
                image = null;
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                image = null;
            }
            return image;
        }

        /// <summary>
        /// Parses an eight-field reply: type, lines, columns, then left, right, top and bottom as
        /// floats. Fewer than eight fields, or no reply, returns the default ImageInfo; a field
        /// that fails to parse is left unset.
        /// </summary>
        private ImageInfo ReadLIDImageInfo(Stream input)
        {
            ImageInfo imageInfo = default(ImageInfo);
            try
            {
                if (StreamHelper.Readline(input, out string resultLine))
                {
                    resultLine = resultLine.Replace(',', '.');
                    Log.DebugFormat("ImageInfo: {0}", resultLine);
                    string[] parts = resultLine.Split(';');
                    if (parts.Length >= 8)
                    {
                        imageInfo = new ImageInfo();
                        // A fixed dot separator makes float parsing independent of the local
                        // culture and works together with the comma replacement above.
                        NumberFormatInfo nfi = new NumberFormatInfo();
                        nfi.NumberDecimalSeparator = ".";
                        imageInfo.Type = parts[1];
                        if (int.TryParse(parts[2], out int lines))
                        {
                            imageInfo.Lines = lines;
                        }
                        if (int.TryParse(parts[3], out int columns))
                        {
                            imageInfo.Columns = columns;
                        }
                        if (float.TryParse(parts[4], NumberStyles.Float, nfi, out float left))
                        {
                            imageInfo.Left = left;
                        }
                        if (float.TryParse(parts[5], NumberStyles.Float, nfi, out float right))
                        {
                            imageInfo.Right = right;
                        }
                        if (float.TryParse(parts[6], NumberStyles.Float, nfi, out float top))
                        {
                            imageInfo.Top = top;
                        }
                        if (float.TryParse(parts[7], NumberStyles.Float, nfi, out float bottom))
                        {
                            imageInfo.Bottom = bottom;
                        }
                    }
                }
                else
                {
                    Log.Error("Timeout-1");
                }
            }
            catch (System.IO.IOException exception)
            {
                Log.ErrorFormat("{0}", exception.Message);
            }
            return imageInfo;
        }

        /// <summary>
        /// Luminance info has columns in field 2 and lines in field 3, the reverse of the LID
        /// layout, and it carries no bounds; the bounds are set to the pixel index range instead.
        /// </summary>
        private ImageInfo ReadLUMImageInfo(Stream input)
        {
            ImageInfo imageInfo = default(ImageInfo);
            try
            {
                if (StreamHelper.Readline(input, out string resultLine))
                {
                    resultLine = resultLine.Replace(',', '.');
                    Log.DebugFormat("LumImageInfo: {0}", resultLine);
                    string[] parts = resultLine.Split(';');
                    if (parts.Length >= 4)
                    {
                        imageInfo = new ImageInfo();
                        imageInfo.Type = parts[1];
                        if (int.TryParse(parts[3], out int lines))
                        {
                            imageInfo.Lines = lines;
                        }
                        if (int.TryParse(parts[2], out int columns))
                        {
                            imageInfo.Columns = columns;
                        }
                        // Example: 1280 columns and 1024 lines give Left 0, Right 1279, Top 0 and
                        // Bottom 1023.
                        imageInfo.Left = 0;
                        imageInfo.Right = imageInfo.Columns - 1;
                        imageInfo.Top = 0;
                        imageInfo.Bottom = imageInfo.Lines - 1;
                    }
                }
                else
                {
                    Log.ErrorFormat("Timeout-1");
                }
            }
            catch (System.IO.IOException exception)
            {
                Log.ErrorFormat("ERROR:  (GetLUMImageInfo) {0}", exception.Message);
            }
            return imageInfo;
        }

        /// <summary>
        /// Path.GetFullPath resolves the name against this process's current directory, and that
        /// absolute path goes into the command; success means a reply starting with SaveCamImage.
        /// </summary>
        private bool SaveCameraImage(Stream input, Stream output, string filename)
        {
            filename = Path.GetFullPath(filename);
            bool result = false;
            string cmd = "tSaveCamImage: " + filename + ":";
            Log.InfoFormat("REQUEST: {0}", cmd);
            Write(output, cmd);
            if (StreamHelper.Readline(input, out string resultLine))
            {
                Log.InfoFormat("RESPONSE: {0}", resultLine);
                result = resultLine.StartsWith("SaveCamImage");
            }
            else result = false;
            return result;
        }

        /// <summary>
        /// Works like SaveCameraImage for the luminance image; a reply that does not start with
        /// SaveLumImage is logged as an error.
        /// </summary>
        private bool SaveLUMImage(Stream input, Stream output, string filename)
        {
            filename = Path.GetFullPath(filename);
            bool result = false;
            string cmd = "tSaveLumImage: " + filename + ":";
            Write(output, cmd);
            if (StreamHelper.Readline(input, out string resultLine))
            {
                result = resultLine.StartsWith("SaveLumImage");
                if (!result)
                {
                    Log.ErrorFormat("ERROR: (SaveLUMImage) RESPONSE: {0}", resultLine);
                }
            }
            else result = false;
            return result;
        }

        /// <summary>
        /// Sets a 2 s read timeout that stays in force until another method changes it, then logs
        /// the server version; does nothing when not connected.
        /// </summary>
        private void Version()
        {
            if (IsConnected)
            {
                m_Client.ReceiveTimeout = 2000;
                NetworkStream stream = m_Client.GetStream();
                Write(stream, "tSendVersion:");
                StreamHelper.Readline(stream, out string version);
                Log.DebugFormat("Version: {0}", version);
            }
        }

        /// <summary>
        /// Sends the text as ASCII with no line end; Encoding.ASCII turns characters outside ASCII,
        /// for example in file names, into question marks.
        /// </summary>
        private void Write(Stream stream, string line)
        {
            Debug.Print("TX: " + line);
            // Translate the passed message into ASCII and store it as a Byte array.
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(line);
            // Send the ASCII message over the stream.
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Same as Write, but appends a newline before encoding.
        /// </summary>
        private void Writeln(Stream stream, string line)
        {
            Debug.Print("TX: " + line);
            line += "\n";
            // Translate the passed message into ASCII and store it as a Byte array.
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(line);
            // Send the ASCII message over the stream.
            stream.Write(data, 0, data.Length);
        }

        //IMeasureDevice

        #region "_currently not implemented methods"
        public double[] GetAngularSize()
        {
            // Logs a warning and returns null rather than throwing.
            TORDAVAN.ZensaVik.TechnoTeam.LIDCheckerCamera.Log.Warn("GetAngularSize is not implemented for LIDCheckerCamera");
            return null;
        }
        #endregion "_currently not implemented methods"

        #region "methods of interface IMeasurementDevice"
        /// <summary>
        /// Throws NotImplementedException; in this class, captures run only through the underscore
        /// methods above.
        /// </summary>
        public LuminanceImage CaptureLuminanceImage(float integrationtime = 0.1F, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            throw new NotImplementedException();
        }

        public LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            throw new NotImplementedException();
        }

        public LuminanceImage CaptureHDRColorImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// saves the last captured labcam image in TORDAVAN image format to a filename which must include the image path and a optional filename 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool SaveCapturedLuminanceOrColorImage(string filename)
        {
            throw new NotImplementedException("SaveCapturedLuminanceOrColorImage is not implemented for LIDCheckerCamera");
        }

        #endregion

        /// <summary>
        /// the test distance between hardware camera and the DUT.
        /// used calculate the threshold for consitent dead pixel detection
        /// </summary>
        public float TestDistance { get { return 0f; } set { } }

        /// <summary>
        /// the calibration distance between hardware camera and the DUT pixels.
        /// </summary>
        public float CalibrationDistance { get { return 0f; } set { } }

        /// <summary>
        /// the angular pixel size in arc minutes used for detection to detect if a test is passed or not
        /// </summary>
        public float ScreenDistance { get { return 0f; } set { } }

        /// <summary>
        /// a angular correction factor used for detection with pixel calibration
        /// </summary>
        public float CalibrationFactor { get { return 1f; } set { } }

        /// <summary>
        /// Like the distance properties above, the setter discards the value and the getter returns
        /// a constant.
        /// </summary>
        public float ResultDistance { get { return 0f; } set { } }

        private int _debugMask = 0;
        public int DebugMask { get => _debugMask; set => _debugMask = value; }

        public int HeadNr => 0;

        public int HeadSpeed => 0;

        /// <summary>
        /// Reading this property, UpRangeOnly or MaxWaitAfterRangeChange throws
        /// NotImplementedException.
        /// </summary>
        public int LastExponent => throw new NotImplementedException();

        public bool AutoRange => true;

        public bool UpRangeOnly => throw new NotImplementedException();

        public float MaxWaitAfterRangeChange => throw new NotImplementedException();


        /// <summary>
        /// The measurement-session members below return fixed values or do nothing; only _Open
        /// reaches the server.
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

        /// <summary>
        /// Returns null in both overloads; image data comes back through the return values of
        /// _GetLID and _GetLUM.
        /// </summary>
        public Result _GetResult(MeasureParameter measureParameter = null)
        {
            return null;
        }

        public Result _GetResult(float hpos, float vpos)
        {
            return null;
        }

        /// <summary>
        /// Opens the TCP connection through Connect, including its warning when already connected.
        /// </summary>
        public bool _Open()
        {
            return Connect();
        }

        public bool _Initialize()
        {
            return true;
        }

        public void _SetAbort(bool abort)
        {
        }

        /// <summary>
        /// Does nothing; the connection stays open until Close is called.
        /// </summary>
        public void _Close()
        {
        }

        public void _SetTestLogfileController(object controller)
        {
        }
    }
}
