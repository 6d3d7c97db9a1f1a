using System;
using System.IO;
using System.Reflection;
using ELVIFEN.Camera.Calibration;
using log4net;
using ELVIFEN.OpenCVSharp;
using Newtonsoft.Json;
using OpenCvSharp;
using Size = OpenCvSharp.Size;

namespace ELVIFEN.L2I.Calibrations
{
    /// <summary>
    /// Holds the wall's luminance coefficient q (cd/m² per lx) and the measured images it is built
    /// from, and round-trips them through JSON as raw byte arrays. Mat properties are never
    /// serialized; each has a byte[] twin that Json.NET reads and writes instead.
    /// </summary>
    public class PhotometryCalibrationResult
    {
        [JsonIgnore] private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool SaveImages
        {
            // The getter follows the logger's Debug level and ignores the stored flag, so setting
            // this property changes nothing that is read back here.
            get { return Log.Logger.IsEnabledFor(log4net.Core.Level.Debug); }
            set { _saveimages = value; }
        }

        #region Properties

        /// <summary>
        /// Order -2 makes Json.NET write this size before the byte arrays (Order 2). The byte-array
        /// setters read it to rebuild their Mats, so it must already be set when they run during
        /// deserialization.
        /// </summary>
        [JsonProperty(Order = -2)]
        public Size IntensityDistributionSize
        {
            get
            {
                // Non-short-circuit '&' evaluates both sides; the result is the same as '&&' here.
                // The size is derived from the Mat only while it is still zero, and after that it
                // is cached.
                if (_intensityDistributionSize == default(Size) & CalibrationDistribution != null)
                    _intensityDistributionSize = CalibrationDistribution.Size();
                return _intensityDistributionSize;
            }
            set { _intensityDistributionSize = value; }
        }

        /// <summary>
        /// Order -1 places this after the -2 entries but still before every byte array, whose
        /// setters need the width and height to reshape the data.
        /// </summary>
        [JsonProperty(Order = -1)]
        public Size WallImageSize
        {
            get
            {
                // A zero size is filled from the coefficient Mat once it exists, so a size the
                // caller set explicitly is not overwritten.
                if (_wallImageSize == default(Size) & LuminanceCoefficient != null)
                    _wallImageSize = LuminanceCoefficient.Size();
                return _wallImageSize;
            }
            set { _wallImageSize = value; }
        }

        [JsonProperty(Order = -2)]
        public Rect2f WallImageGeometry
        {
            // When a headlamp calibration is attached, its wall geometry takes over and the stored
            // or deserialized value is ignored.
            get { return HeadlampCalibration != null ? HeadlampCalibration.WallGeometryCalibration.WallImageGeometry : _wallImageGeometry; }
            set { _wallImageGeometry = value; }
        }

        [JsonIgnore]
        public Mat CalibrationDistribution
        {
            get { return _calibrationDistribution; }
            set
            {
                // Replacing the Mat drops the cached bytes and clears IsValid, so an earlier
                // coefficient is no longer reported as valid for the new input.
                _calibrationDistribution = value;
                _calibrationDistributionBytes = null;
                IsValid = false;
            }
        }

        [JsonProperty(Order = 2)]
        public byte[] CalibrationDistributionBytes
        {
            get
            {
                // When a valid coefficient exists, the raw distribution is left out of the JSON
                // (written as null) to keep the file small. Only the coefficient is needed for
                // Convert.
                if (IsValid & (LuminanceCoefficient != null) & (LuminanceCoefficientBytes != null))
                    return null;
                if (_calibrationDistributionBytes == null && CalibrationDistribution != null)
                {
                    // The size has to be recorded because the bytes hold no shape, and the setter
                    // can only rebuild the Mat from this size.
                    if (IntensityDistributionSize == default(Size))
                        IntensityDistributionSize = CalibrationDistribution.Size();
                    _calibrationDistributionBytes = CalibrationDistribution.ToByteArray();
                }


                return _calibrationDistributionBytes;
            }
            set
            {
                _calibrationDistributionBytes = value;
                if (_calibrationDistributionBytes != null)
                {
                    // Reshaping relies on IntensityDistributionSize already being deserialized,
                    // which the JsonProperty ordering ensures. With a zero size, the bytes cannot
                    // be reshaped into the original image.
                    var size = IntensityDistributionSize.Area();
                    _calibrationDistribution = MatExtensions.MatDoubleFromByteArray(_calibrationDistributionBytes, IntensityDistributionSize.Width,
                        IntensityDistributionSize.Height, 1);

                    // With keepbytes false only the Mat is kept, and the getter re-encodes it on
                    // demand.
                    if (!keepbytes)
                        _calibrationDistributionBytes = null;
                }
            }
        }

        public string LuminousIntensityFilename
        {
            get { return _luminousIntensityFilename; }
            set { _luminousIntensityFilename = value; }
        }

        [JsonIgnore]
        public Mat CalibrationWallIlluminance
        {
            get { return _calibrationWallIlluminance; }
            set
            {
                _calibrationWallIlluminance = value;
                _wallIlluminanceBytes = null;
                IsValid = false;
            }
        }

        [JsonProperty(Order = 2)]
        public byte[] WallIlluminanceBytes
        {
            get
            {
                // Same rule as the distribution: once a valid coefficient exists, the measured
                // illuminance image is not written.
                if (IsValid & (LuminanceCoefficient != null) & (LuminanceCoefficientBytes != null))
                    return null;
                if (_wallIlluminanceBytes == null && CalibrationWallIlluminance != null)
                {
                    _wallIlluminanceBytes = CalibrationWallIlluminance.ToByteArray();
                }

                return _wallIlluminanceBytes;
            }
            set
            {
                _wallIlluminanceBytes = value;
                if (_wallIlluminanceBytes != null)
                {
                    var size = WallImageSize.Area();
                    // This uses WallImageSize, so wall illuminance, wall luminance and the
                    // coefficient must all have the wall image's dimensions.
                    _calibrationWallIlluminance = MatExtensions.MatDoubleFromByteArray(_wallIlluminanceBytes, WallImageSize.Width,
                        WallImageSize.Height, 1);
                    if (!keepbytes)
                        _wallIlluminanceBytes = null;
                }
            }
        }

        [JsonIgnore]
        public Mat CalibrationWallLuminance
        {
            get { return _calibrationWallLuminance; }
            set
            {
                _calibrationWallLuminance = value;
                _wallLuminanceBytes = null;
                IsValid = false;
            }
        }

        public string LuminanceFilename
        {
            get { return _luminanceFilename; }
            set { _luminanceFilename = value; }
        }

        [JsonProperty(Order = 2)]
        public byte[] WallLuminanceBytes
        {
            get
            {
                // Same rule as the other measured images: with a valid coefficient, the raw
                // luminance image is dropped from the JSON.
                if (IsValid & (LuminanceCoefficient != null) & (LuminanceCoefficientBytes != null))
                    return null;

                if (_wallLuminanceBytes == null && CalibrationWallLuminance != null)
                {
                    _wallLuminanceBytes = CalibrationWallLuminance.ToByteArray();
                }

                return _wallLuminanceBytes;
            }
            set
            {
                _wallLuminanceBytes = value;
                if (_wallLuminanceBytes != null)
                {
                    var size = WallImageSize.Area();
                    _calibrationWallLuminance = MatExtensions.MatDoubleFromByteArray(_wallLuminanceBytes, WallImageSize.Width,
                        WallImageSize.Height, 1);
                    if (!keepbytes)
                        _wallLuminanceBytes = null;
                }
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            private set { _isValid = value; }
        }

        [JsonIgnore]
        public Mat MapX
        {
            get { return (HeadlampCalibration != null) ? HeadlampCalibration.MapX : null; }
            // The setter is intentionally empty. The maps always come from the attached headlamp
            // calibration, and a value assigned here is discarded.
            set { }
        }

        [JsonIgnore]
        public Mat MapY
        {
            get { return (HeadlampCalibration != null) ? HeadlampCalibration.MapY : null; }
            set { }
        }

        [JsonIgnore]
        public Mat MapXinverse
        {
            get { return (HeadlampCalibration != null) ? HeadlampCalibration.MapXinverse : null; }
            set { }
        }

        [JsonIgnore]
        public Mat MapYinverse
        {
            get { return (HeadlampCalibration != null) ? HeadlampCalibration.MapYinverse : null; }
            set
            {
            }
        }

        [JsonIgnore]
        public Mat<float> AngleMap
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.AngleMap : null; }
            set
            {
            }
        }

        [JsonProperty(Order = 2)]
        public byte[] AngleMapBytes
        {
            // This is serialized from the headlamp calibration, but the empty setter means the
            // data is ignored on load. The maps only return after a headlamp calibration is
            // attached again.
            get { return HeadlampCalibration != null ? HeadlampCalibration.AngleMapBytes : null; }
            set
            {
            }
        }

        [JsonIgnore]
        public Mat<float> DistanceMap
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.DistanceMap : null; }
            set
            {
            }
        }

        [JsonProperty(Order = 2)]
        public byte[] DistanceMapBytes
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.DistanceMapBytes : null; }

            set
            {
            }
        }

        [JsonIgnore]
        public Mat<float> WallAngleMap
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.WallAngleMap : null; }
        }

        [JsonIgnore]
        public Mat<float> WallCosMap
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.WallCosMap : null; }
        }

        [JsonIgnore]
        public Mat<float> WallDistanceMap
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.WallDistanceMap : null; }
        }
        [JsonIgnore]
        public Mat<float> WallDistanceSquaredMap
        {
            get { return HeadlampCalibration != null ? HeadlampCalibration.WallDistanceSquaredMap : null; }
        }

        [JsonIgnore]
        public Mat<float> LuminanceCoefficient
        {
            get { return _luminanceCoefficient; }
            set
            {
                _luminanceCoefficient = value;
                _luminanceCoefficientBytes = null;
            }
        }

        [JsonProperty(Order = 2)]
        public byte[] LuminanceCoefficientBytes
        {
            get
            {
                // Bytes are produced lazily from the Mat and cached only when keepbytes is true.
                // Otherwise a fresh array is returned each time and nothing is cached.
                if (_luminanceCoefficientBytes == null && LuminanceCoefficient != null)
                {
                    if (keepbytes)
                    {
                        _luminanceCoefficientBytes = _luminanceCoefficient.ToByteArray();
                        // The rebuilt Mat is discarded, so this call only checks that the bytes
                        // can be reshaped to WallImageSize. A mismatch would surface here as an
                        // exception.
                        MatExtensions.MatFloatFromByteArray(_luminanceCoefficientBytes, WallImageSize.Width,
                            WallImageSize.Height, 1);
                    }
                    else
                    {
                        // The setter always decodes float data, so anything other than CV_32FC1 is
                        // converted in place before encoding. Encoding double data would double
                        // the byte count and break reload.
                        if (_luminanceCoefficient.Type() != MatType.CV_32FC1)
                            _luminanceCoefficient.ConvertTo(_luminanceCoefficient, MatType.CV_32FC1);
                        var bytes = _luminanceCoefficient.ToByteArray(); 
                        MatExtensions.MatFloatFromByteArray(bytes, WallImageSize.Width, WallImageSize.Height, 1);
                        return bytes;
                    }
                }

                return _luminanceCoefficientBytes;
            }
            set
            {
                _luminanceCoefficientBytes = value;
                if (_luminanceCoefficientBytes != null)
                {
                    // The bytes are read as 32-bit floats with WallImageSize, which must be
                    // deserialized first (Order -1 before Order 2).
                    _luminanceCoefficient = MatExtensions.MatFloatFromByteArray(_luminanceCoefficientBytes,
                        WallImageSize.Width, WallImageSize.Height, 1);
                    if (!keepbytes)
                        _luminanceCoefficientBytes = null;
                }
            }
        }

        [JsonIgnore]
        public HeadlampCalibrationResult HeadlampCalibration
        {
            get { return _headlampcalibration; }
            private set { _headlampcalibration = value; }
        }

        #endregion

        #region Serialization
        public bool WriteToJsonFile(string filename)
        {
            var result = false;
            try
            {
                var previousKeepBytes = keepbytes;
                // keepbytes is forced on so the coefficient bytes are cached and written. Note
                // that the flag is static, so this changes it for every instance until it is
                // restored.
                keepbytes = true;
                // serialize JSON to a file
                using (TextWriter textWriter = new StreamWriter(filename, false))
                using (var jsonWriter = new JsonTextWriter(textWriter))
                {
                    var ser = new JsonSerializer();
                    ser.Serialize(jsonWriter, this);
                    result = true;
                }
                // This restore is skipped when serialization throws, which leaves keepbytes set to
                // true.
                keepbytes = previousKeepBytes;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                result = false;
            }

            return result;
        }

        public byte[] GetJsonByteArray()
        {
            byte[] jsonBytes = null;
            try
            {
                using (var ms = new MemoryStream())
                {
                    // serialize JSON to a byte array
                    using (TextWriter textWriter = new StreamWriter(ms))
                    using (var jsonWriter = new JsonTextWriter(textWriter))
                    {
                        var ser = new JsonSerializer();
                        ser.Serialize(jsonWriter, this);
                    }

                    // ToArray returns only the bytes written, without the unused part of the
                    // stream's internal buffer.
                    jsonBytes = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                jsonBytes = null;
            }

            return jsonBytes;
        }

        public static PhotometryCalibrationResult FromJsonFile(string filename, HeadlampCalibrationResult headlampCalibration)
        {
            PhotometryCalibrationResult result = null;
            try
            {
                if (!File.Exists(filename))
                {
                    result = null;
                }
                else
                {
                    // Memory pressure is added using the file length as the amount. It is never
                    // removed here, so each load raises the GC's estimate permanently.
                    GC.AddMemoryPressure(new FileInfo(filename).Length);
                    // deserialize JSON directly from a file
                    using (StreamReader sw = new StreamReader(filename))
                    using (JsonReader reader = new JsonTextReader(sw))
                    {
                        var ser = new JsonSerializer();
                        result = ser.Deserialize<PhotometryCalibrationResult>(reader);
                        if (!Validation(result))
                        {
                            result = null;
                        }
                    }

                    if (result != null)
                    {
                        result.HeadlampCalibration = headlampCalibration;
                        // IsValid is first set true and then cleared by any failed check. Unlike
                        // the stream and byte-array loaders, this path also requires the angle and
                        // distance maps from the attached headlamp calibration.
                        result.IsValid = true;
                        if (result.LuminanceCoefficient == null)
                            result.IsValid = false;

                        // With keepbytes false this getter returns freshly encoded bytes rather
                        // than null, so the check only fails when the coefficient Mat is missing.
                        if (result.LuminanceCoefficientBytes == null)
                            result.IsValid = false;
                        if (result.IntensityDistributionSize == default(Size))
                            result.IsValid = false;
                        if (result.WallImageSize == default(Size))
                            result.IsValid = false;
                        if (result.AngleMap == null)
                            result.IsValid = false;
                        if (result.DistanceMap == null)
                            result.IsValid = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            // A full collection runs on every path, including a missing file and a failure, to
            // release the large decoded arrays promptly.
            GC.Collect();
            return result;
        }

        public static PhotometryCalibrationResult FromJSONStream(Stream filestream, HeadlampCalibrationResult headlampCalibration)
        {
            PhotometryCalibrationResult result = null;
            try
            {
                GC.Collect();
                // Length throws for streams that cannot seek. The catch turns that into a null
                // result.
                GC.AddMemoryPressure(filestream.Length);
                using (StreamReader sw = new StreamReader(filestream))
                using (JsonReader reader = new JsonTextReader(sw))
                {
                    var ser = new JsonSerializer();
                    result = ser.Deserialize<PhotometryCalibrationResult>(reader);
                    if (!Validation(result))
                    {
                        result = null;
                    }
                }

                if (result != null)
                {
                    // Here IsValid stays as Validation set it, and the angle and distance maps are
                    // not checked.
                    result.HeadlampCalibration = headlampCalibration;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return result;
        }

        public static PhotometryCalibrationResult FromJsonByteArray(byte[] data, HeadlampCalibrationResult headlampCalibration)
        {
            PhotometryCalibrationResult result = null;
            try
            {
                GC.Collect();
                // deserialize JSON from a byte array
                using (var ms = new MemoryStream(data))
                using (StreamReader sw = new StreamReader(ms))
                using (JsonReader reader = new JsonTextReader(sw))
                {
                    var ser = new JsonSerializer();
                    result = ser.Deserialize<PhotometryCalibrationResult>(reader);
                    if (!Validation(result))
                    {
                        result = null;
                    }
                }

                if (result != null)
                {
                    result.HeadlampCalibration = headlampCalibration;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// Checks only what Convert needs: positive sizes and a coefficient. The measured images
        /// are not required. The result is also written into calibration.IsValid, and a null
        /// argument is caught and reported as false.
        /// </summary>
        public static bool Validation(PhotometryCalibrationResult calibration)
        {
            var result = false;
            Log.Debug($"Validating PhotometryCalibrationResult");
            try
            {
                result = true;
                if (calibration.WallImageSize.Area() <= 0)
                {
                    Log.Warn("WallImageSize.Area() <= 0");
                    result = false;
                }

                if (calibration.IntensityDistributionSize.Area() <= 0)
                {
                    Log.Warn("IntensityDistributionSize.Area() <= 0");
                    result = false;
                }

                if (calibration.LuminanceCoefficient == null)
                {
                    Log.Warn("LuminanceCoefficient = null");
                    result = false;
                }

                // The bytes are required only when keepbytes is on. With it off they are discarded
                // after decoding, so a missing array is expected.
                if (keepbytes && calibration.LuminanceCoefficientBytes == null)
                {
                    Log.Warn("LuminanceCoefficientBytes = null");
                    result = false;
                }

                if (calibration.IntensityDistributionSize == default(Size))
                {
                    Log.Warn("IntensityDistributionSize is 0,0");
                    result = false;
                }


                if (calibration.WallImageSize == default(Size))
                {
                    Log.Warn("WallImageSize is 0,0");
                    result = false;
                }

                calibration.IsValid = result;
            }
            catch (Exception ex)
            {
                result = false;
                Log.Error(ex.Message, ex);
            }

            Log.Info($"PhotometryCalibrationResult Validation result: {result}");
            return result;
        }
        #endregion

        #region Calibration / Conversion

        public Mat Convert(Mat wallluminanceimage)
        {
            if (LuminanceCoefficient == null)
                return null;
            // The pipeline runs luminance, then illuminance via q and the wall angle and distance,
            // then intensity, then resampling to the angular grid through MapX/MapY. It needs a
            // headlamp calibration, since the maps are null without one.
            var wallluminancenormalized = Lmm2Emm.Convert(wallluminanceimage, LuminanceCoefficient, WallAngleMap, WallDistanceMap); // luminance image from camera => LMM2EMM => illuminance image
            var intensitynormalized = Emm2Imm.Convert(wallluminancenormalized, this);
            Mat intensity = Imm2Ideg.Convert(intensitynormalized, IntensityDistributionSize, WallImageSize, MapX, MapY);
            // Division by zero-valued q or distances yields NaN or Inf. These are filtered so the
            // intensity image stays numeric.
            MatExtensions.FilterNaNInf(ref intensity);
            return intensity;
        }

        public bool Calibrate(HeadlampCalibrationResult headlampCalibration)
        {
            // The headlamp calibration is attached before the input checks, so it stays attached
            // even when this returns false.
            HeadlampCalibration = headlampCalibration;
            if (CalibrationWallLuminance == null)
                return false;
            if (CalibrationWallIlluminance == null)
                return false;
            if (CalibrationWallLuminance.Size() != CalibrationWallIlluminance.Size())
            {
                Log.Error($"Size of CalibrationWallLuminance ({CalibrationWallLuminance.Width}/{CalibrationWallLuminance.Height}) does not match Size of CalibrationWallIlluminance ({CalibrationWallIlluminance.Width}/{CalibrationWallIlluminance.Height})");
                return false;
            }

            try
            {
                // This is gated by L2I.SaveImages, not by this class's SaveImages. The file name
                // is built by string concatenation onto the temp path, so the folder sits directly
                // inside it.
                if (L2I.SaveImages)
                    CalibrationWallLuminance.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "CalibrationWallLuminance.pf"), "L", "cd/m²", "m", "x", "y", WallImageGeometry);
                if (L2I.SaveImages)
                    CalibrationWallIlluminance.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "CalibrationWallIlluminance.pf"), "E", "lx", "m", "x", "y", WallImageGeometry);

                if (L2I.SaveImages)
                    WallAngleMap.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "CalibrationWallAngleMap.pf"), "wallangle", "°", "m", "x", "y", WallImageGeometry);
                if (L2I.SaveImages)
                    WallDistanceMap.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "CalibrationWallDistanceMap.pf"), "d", "m", "m", "x", "y", WallImageGeometry);

                // q = L / E for each pixel. For example, 100 cd/m² over 314 lx gives about 0.318,
                // which is about 1/π, matching an ideal diffuse wall.
                var newMat = (Mat)(CalibrationWallLuminance / CalibrationWallIlluminance);
                // TozeroInv with threshold float.MaxValue sets pixels above float's range to 0.
                // Such values come from division by very small illuminance. NaN results are not
                // affected.
                Cv2.Threshold(newMat, newMat, float.MaxValue, 0, ThresholdTypes.TozeroInv);
                if (L2I.SaveImages)
                    newMat.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "q_raw.pf"), "q", @"cd/m²/lx", @"mm", "x", "y", WallImageGeometry); // q unit : cd/m² / lx

                Mat blurredMaxtrixed = new Mat(newMat.Size(), newMat.Type());
                // A 1×1 box blur leaves values unchanged. Raise blurDimension to actually smooth
                // q; Reflect101 then handles the image edges.
                int blurDimension = 1;
                Cv2.Blur(newMat, blurredMaxtrixed, new Size(blurDimension, blurDimension), null, BorderTypes.Reflect101);
                if (L2I.SaveImages)
                    blurredMaxtrixed.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "q_blur.pf"), "q", @"cd/m²/lx", @"mm", "x", "y", WallImageGeometry); // q unit : cd/m² / lx

                var resultImage = new Mat<float>(newMat.Size());
                // The result is stored as CV_32FC1 because the coefficient bytes are always
                // encoded and decoded as float.
                blurredMaxtrixed.ConvertTo(resultImage, MatType.CV_32FC1, 1, 0);
                LuminanceCoefficient = resultImage;
                if (L2I.SaveImages)
                    LuminanceCoefficient.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "q.pf"), "q", @"cd/m²/lx", @"mm", "x", "y", WallImageGeometry); // q unit : cd/m² / lx

                // WallImageSize is updated from q so that serialization reshapes the bytes
                // correctly. Assigning LuminanceCoefficient does not clear IsValid, so a failure
                // after this point can still return a previous true.
                if (LuminanceCoefficient != null)
                    WallImageSize = LuminanceCoefficient.Size();
                if (LuminanceCoefficient != null)
                    IsValid = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return IsValid;
        }

        public static PhotometryCalibrationResult CreateDefaultCalibration(WallGeometryCalibrationResult wallcalibration, HeadlampCalibrationResult headlampCalibration)
        {
            var result = new PhotometryCalibrationResult();
            if (headlampCalibration != null)
            {
                result.HeadlampCalibration = headlampCalibration;
            }
            if(wallcalibration != null)
            {
                result.WallImageGeometry = wallcalibration.WallImageGeometry;
                result.WallImageSize = wallcalibration.WallImageSize;
            }

            try
            {
                // 1/π ≈ 0.3183 cd/m² per lx is the coefficient of an ideal Lambertian reflector
                // with reflectance 1, giving a uniform q without any measurement.
                var oneDividedByPI = (float)(1d / Math.PI);
                // wallcalibration is dereferenced here and headlampCalibration below, even though
                // both are null-checked above. A null argument throws, is logged, and returns an
                // invalid result.
                var P1 = new Mat<float>(wallcalibration.WallImageSize, new Scalar(oneDividedByPI));

                result.LuminanceCoefficient = P1;
                if (L2I.SaveImages)
                    result.LuminanceCoefficient.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "q.pf"), "q", @"cd/m²/lx", @"mm", "x", "y", result.WallImageGeometry); // q unit : cd/m² / lx
                result.IntensityDistributionSize = headlampCalibration.TargetSize;

                var valid = Validation(result);
                if (result.LuminanceCoefficient != null & valid)
                    result.IsValid = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return result;
        }


        #endregion Calibration / Conversion

        public static bool keepbytes = true;

        #region Fields

        private Size _intensityDistributionSize;
        private Size _wallImageSize;
        private Rect2f _wallImageGeometry;

        [JsonIgnore] private Mat _calibrationDistribution;
        private byte[] _calibrationDistributionBytes;

        private string _luminousIntensityFilename;

        [JsonIgnore] private Mat _calibrationWallIlluminance;
        private byte[] _wallIlluminanceBytes;

        [JsonIgnore] private Mat _calibrationWallLuminance;
        private string _luminanceFilename;
        private byte[] _wallLuminanceBytes;
        private bool _isValid;

        [JsonIgnore] private Mat _mapX;

        [JsonIgnore] private Mat _mapY;

        [JsonIgnore] private Mat _mapXinverse;

        [JsonIgnore] private Mat _mapYinverse;

        private byte[] _angleMapBytes;
        private byte[] _distanceMapBytes;

        [JsonIgnore] private Mat<float> _wallAngleMap;
        [JsonIgnore] private Mat<float> _wallCosMap;
        [JsonIgnore] private Mat<float> _wallDistanceMap;

        [JsonIgnore] private Mat<float> _wallDistanceSquaredMap;

        [JsonIgnore] private Mat<float> _luminanceCoefficient;
        private byte[] _luminanceCoefficientBytes;

        [JsonIgnore] private HeadlampCalibrationResult _headlampcalibration;
        private static bool _saveimages = false;
        #endregion
    }
}
