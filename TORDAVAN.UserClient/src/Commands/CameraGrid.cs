/*
 * Runs a camera-based grid measurement of luminance over a horizontal and vertical angular range.
 * Execute validates the goniometer, camera and optional photometer, then normalises steps and
 * limits with AdjustStepsAndLimits. It hands the scan area, camera geometry and goniometer limits
 * to a Stitcher, which plans camera positions. At each position it takes or reuses an image, then
 * stitches the images and resamples them to the requested step grid. Optionally it rescales the
 * result against one photometer reading, then stores the packed grid, extrema and flux on the
 * command. The property accessors create their backing value properties lazily from the GUID field
 * IDs, and both Execute and the exposure functions read settings through them.
 */
using System.Diagnostics;
using System.Linq;
using System;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Data.Blocks;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Core;
using ELVIFEN.GeneralPhotometry;
using TORDAVAN.UserClient.Data;
using static VELNENEX.Core.Types.Blob;
using TORDAVAN.General;
using Tools.Lighting.Stitching;
using System.Collections.Generic;

using Tools.Lighting.Coordinates;
using MathNet.Numerics;

using ELVIFEN.OpenCVSharp;


namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Camera based grid measurement.
    /// 
    /// </summary>
    public class CameraGrid : Area, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval
    {
        #region Static Fields
        // датчик  для записи лога
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Object Map
        /// <summary>
        /// Holds the same identifier text as _ClassID, as a constant string.
        /// </summary>
        public const string _ClassIDString = "5e285559-86d2-4fde-9c4e-e0358fc164d7";

        /// <summary>
        /// Class ID  обязательно надо помнить InitFieldHandlers() 
        /// </summary>
        public new static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("5e285559-86d2-4fde-9c4e-e0358fc164d7");

        /// <summary>
        /// Field IDs that identify each persisted property. The matching _prop_ accessor passes its
        /// ID to _CreateProperty on first access, so an ID must stay unchanged for stored values to
        /// be found again.
        /// </summary>
        public static readonly System.Guid _fieldID_Camera = new System.Guid("1f33b509-3a45-4443-81be-e12d2e8fb3a8");
        public static readonly System.Guid _fieldID_MinExposure = new System.Guid("35bff7a7-38fe-4e43-bb73-c7bd2ddca09b");
        public static readonly System.Guid _fieldID_MaxExposure = new System.Guid("4388d5de-f003-495d-bbc4-63fe43907f45");
        public static readonly System.Guid _fieldID_TimeRatio = new System.Guid("f3aa84d1-cd26-4d35-ae6d-1fcf261e1c05");
        public static readonly System.Guid _fieldID_PhotometerCorrection = new System.Guid("f5543e80-e4ec-4050-b15a-6675bc6fb57f");
        public static readonly System.Guid _fieldID_Averages = new System.Guid("073e9dc1-8163-4a1f-9b1b-80337f808519");
        public static readonly System.Guid _fieldID_ModulationFrequency = new System.Guid("a7c9c2ba-c168-4015-95cd-f38da6a1437a");
        public static readonly System.Guid _fieldID_UseModulation = new System.Guid("545c9352-bff4-46d5-80ab-1aa7c978385e");
        public static readonly System.Guid _fieldID_MinExposureRounded = new System.Guid("64d0675a-de0e-4463-be35-775fe3ab096f");
        public static readonly System.Guid _fieldID_MaxExposureRounded = new System.Guid("7ca1d39e-8bbe-43d9-b94d-9c05bee9d1f2");
        #endregion

        #region Property Fields
#pragma warning disable
        /// <summary>
        /// Backing value properties, null until the matching _prop_ accessor first runs and creates
        /// them from their field ID.
        /// </summary>
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Camera;
        private VELNENEX.Core.IValueProperty<float> _m_prop_MinExposure;
        private VELNENEX.Core.IValueProperty<float> _m_prop_MaxExposure;
        private VELNENEX.Core.IValueProperty<float> _m_prop_TimeRatio;
        private VELNENEX.Core.IValueProperty<bool> _m_prop_PhotometerCorrection;
        private VELNENEX.Core.IValueProperty<int> _m_prop_Averages;
        private VELNENEX.Core.IValueProperty<float> _m_prop_ModulationFrequency;
        private VELNENEX.Core.IValueProperty<bool> _m_prop_UseModulation;
        private VELNENEX.Core.IValueProperty<float> _m_prop_MinExposureRounded;
        private VELNENEX.Core.IValueProperty<float> _m_prop_MaxExposureRounded;
#pragma warning restore
        #endregion

        #region Constructor
        /// <summary>
        /// Passes the parent complex property to the Area base. The value properties are not
        /// created here but on first access.
        /// </summary>
        public CameraGrid(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
        }
        #endregion

        #region Property Functions
        /// <summary>
        /// Computes how many modulation periods the minimum exposure spans, rounded up. With a
        /// frequency in Hz, 1000 / f is the period in ms. For example, f = 100 gives 10 ms, and
        /// MinExposure = 25 gives ceil(2.5) = 3. A frequency of zero or below yields 0.
        /// </summary>
        public int _func_MinExposureMultiplier(IDependenceTarget target)
        {
            // The value is read for the given dependence target rather than through the plain
            // ModulationFrequency accessor.
            var modulationFrequency = this._prop_ModulationFrequency.GetValue(target);
            var exposureMax = modulationFrequency > 0 ? 1000.0f / modulationFrequency : 0;
            if (exposureMax > 0)
            {
                var minExposure = this._prop_MinExposure.GetValue(target);
                // Math.Ceiling keeps the rounded minimum at or above the requested exposure.
                return (int)Math.Ceiling(minExposure / exposureMax);
            }
            return 0;
        }

        /// <summary>
        /// Counts the whole modulation periods that fit into the maximum exposure, rounded down.
        /// With f = 100 Hz (10 ms period) and MaxExposure = 25, this gives floor(2.5) = 2. A
        /// frequency of zero or below yields 0.
        /// </summary>
        public int _func_MaxExposureMultiplier(IDependenceTarget target)
        {
            var modulationFrequency = this._prop_ModulationFrequency.GetValue(target);
            var exposureMax = modulationFrequency > 0 ? 1000.0f / modulationFrequency : 0;
            if (exposureMax > 0)
            {
                var maxExposure = this._prop_MaxExposure.GetValue(target);
                // Math.Floor keeps the rounded maximum at or below the requested exposure, the
                // opposite direction to the minimum.
                return (int)Math.Floor(maxExposure / exposureMax);
            }
            return 0;
        }


        #endregion

        #region Property Setters
        #endregion

        #region Member functions
        #region Execute
        /// <summary>
        /// Messung
        /// </summary>
        /// <returns></returns>
        public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
        {
            // Every path ends in StopExecuting, either through an early return or the final
            // return. Exceptions fall to the catch block, which only logs and sets the error
            // state.
            try
            {
                // If the laboratory refuses to start this command, nothing is measured and
                // StopExecuting is returned directly.
                if (!StartExecuting(labor))
                {
                    return this.StopExecuting(labor);
                }

                // Plausibilität überprüfen
                var gonio = labor as ILaborGoniometer;
                // The measurement needs goniometer movement, so any laboratory that is not an
                // ILaborGoniometer is an error.
                if (gonio == null)
                {
                    Log.ErrorFormat("No goniometer found.");
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                // Kamera verwenden
                var camID = Camera;
                // A null camera ID is replaced by a fixed default and written back into the Camera
                // property, so the stored command keeps that ID afterwards.
                if (camID.IsNull())
                {
                    Camera = new ObjectID("a236fed7-571e-41dc-8bee-68f1ba599049");
                }

                ICameraDevice cam = labor._PhysicalDevice<VELNENEX.Core.Object>(Camera) as ICameraDevice;
                if (cam == null)
                {
                    Log.ErrorFormat("(.Execute) Camera ID : {0}  not found", Camera);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                // Connects only when the camera is not already connected. A failed connect attempt
                // is an error.
                if (!cam.IsConnected && !cam.CameraConnect())
                {
                    Log.Error($"Cannot connect to camera {cam}");
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                // The photometer is looked up by a fixed ID. A missing device is fatal only when
                // PhotometerCorrection is enabled; otherwise device2 is left unused.
                var photometerId = new ObjectID("15123f3b-d17e-46fb-84b8-3e688d0a65bc");
                VELNENEX.Core.Object device2 = labor._PhysicalDevice<VELNENEX.Core.Object>(photometerId);
                if (device2 == null && this.PhotometerCorrection)
                {
                    Log.ErrorFormat("Photometer correction: device {0} not found", photometerId);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                Log.InfoFormat("Start CameraGrid : {0}", cam.Name);

                // Wenn Widersprüche in den Parametern liegen, Korrektur vornehmen und/oder Operation nicht durchführen.
                // Bsp. Letzte Korrektur von Gonio Position weg machen
                // SetDevice
                var measureID = gonio.LogicalDevice;
                gonio._SetMeasureDevice(Camera, ObjectID.Null);
                gonio._GotoLastRelativePosition();

                // Must run before the span check and the stitcher setup, because it rewrites
                // StepH/StepV, FromH/ToH and FromV/ToV. Its step counts are used later for
                // resampling.
                AdjustStepsAndLimits(out int newHSteps, out int newVSteps);

                // The grid resolution is treated as milli-degrees throughout. Dividing it by 1000
                // gives degrees in the span check and logs, and dividing StepH by it after
                // multiplying by 1000 gives the resampling factor.
                GridResolution gridRes = GridResolution.grid1;

                // Any TimeRatio further than 1e-6 from 3 is overwritten with 3.0 in the stored
                // property.
                if (Math.Abs(this.TimeRatio - 3.0f) > 0.000001) // TimeRatio must equal 3. Other time ratios are not supported at the moment.
                {
                    Log.Warn("TimeRatio adjusted to 3.0. Other time ratios are not supported at the moment.");
                    this.TimeRatio = 3.0f;
                }
                // Zero or negative averages are stored back as 1, so the image call below always
                // gets at least one average.
                if (this.Averages < 1)
                {
                    Log.Warn("Number of averages must be >0.");
                    this.Averages = 1;
                }
                // TORDAVAN8-4
                cam.ModulationFrequency = this.UseModulation ? this.ModulationFrequency : 0;

                // MaxExposure is in milliseconds; tmax is the same value in seconds, as the log
                // line states. tmin is a fixed 1e-5 s used only for the orientation grid below.
                float tmax = this.MaxExposure / 1000.0f;
                float tmin = (float)0.00001;

                // Only logged. It is the number of exposure steps for the dynamic range, for
                // example MaxExposure 1000 and MinExposure 1 give ceil(ln 1000 / ln 3) =
                // ceil(6.29) = 7.
                double picNumber = Math.Ceiling(Math.Log(this.MaxExposure / this.MinExposure) / Math.Log(TimeRatio));
                Log.Info($"CameraGrid HighDyn {picNumber} pictures, tmax={tmax} s, time ratio {TimeRatio}");
                // A single short grid acquisition whose extents and point counts describe the
                // camera's angular field. It is used only to build the camera geometry below.
                var data = cam._GetGrid(tmin, TimeRatio, 1);
                var size = cam.GetAngularSize();

                // A null grid or a grid with no points in either direction means the camera
                // geometry cannot be built, so the measuring device is restored and the command
                // fails.
                if (data == null || data.XCount <= 0 || data.YCount <= 0)
                {
                    Log.Error("Could not acquire valid camera image.");
                    gonio._SetMeasureDevice(measureID, ObjectID.Null);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                // Both spans, already normalised by AdjustStepsAndLimits, must be at least one
                // grid-resolution cell in degrees, or the stitcher would have nothing to cover.
                if (Math.Abs(FromH - ToH) < (int)gridRes / 1000.0f || Math.Abs(FromV - ToV) < (int)gridRes / 1000.0f)
                {
                    Log.Error("H and/or V span smaller then grid resolution.");
                    gonio._SetMeasureDevice(measureID, ObjectID.Null);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                // The full camera field comes straight from the grid extents and counts. This full
                // geometry, not the usable one, is passed to every image in SetData.
                var constCamStart = CameraCoordinate.FromHVDegree(data.XMin, data.YMin);
                var constCamSpan = CameraCoordinate.FromHVDegree(data.XMax, data.YMax);
                var fullCameraInfo = new CameraInfo(constCamStart, constCamSpan, data.XCount, data.YCount, null);
                Log.Info("Full camera: " + fullCameraInfo.ToRoundedString());

                // The usable field shrinks the full field by the camera margins on each side. Left
                // and bottom raise the start, and right and top lower the end.
                var usableCamStart = CameraCoordinate.FromHVDegree(data.XMin + cam.MarginLeft, data.YMin + cam.MarginBottom);
                var usableCamSpan = CameraCoordinate.FromHVDegree(data.XMax - cam.MarginRight, data.YMax - cam.MarginTop);
                // The horizontal camera offset is converted from degrees to radians, with no
                // vertical component.
                var cameraOffset = new CameraCoordinate(Math.PI * cam.OffsetCH / 180.0, 0.0);
                CameraInfo usableCameraInfo;
                // Building the geometry with masked areas can throw. In that case the same
                // geometry is rebuilt without masks so the measurement can continue over the whole
                // usable area.
                try
                {                    
                    usableCameraInfo = new CameraInfo(usableCamStart, usableCamSpan, fullCameraInfo.HResolution, fullCameraInfo.VResolution, cam.MaskedAreaLeft, cam.MaskedAreaRight, cameraOffset);
                }
                catch (Exception)
                {
                    Log.Warn("Cannot use masked area. Using full camera area.");
                    usableCameraInfo = new CameraInfo(usableCamStart, usableCamSpan, fullCameraInfo.HResolution, fullCameraInfo.VResolution, cameraOffset);
                }

                Log.Info("Used camera: " + usableCameraInfo.ToRoundedString());

                // The normalised From/To values define the DUT scan range the stitcher must cover.
                var dutStart = DUTCoordinate.FromHVDegree(FromH, FromV);
                var dutSpan = DUTCoordinate.FromHVDegree(ToH, ToV);
                var scanArea = new DUTRange(dutStart, dutSpan);

                float minHPosition, minVPosition, maxHPosition, maxVPosition;
                // If either limit query fails, all four limits fall back to zero rather than
                // keeping partial values.
                if (!gonio._GetAbsoluteMinPosition(out minHPosition, out minVPosition) ||
                    !gonio._GetAbsoluteMaxPosition(out maxHPosition, out maxVPosition))
                {
                    minHPosition = 0;
                    maxHPosition = 0;
                    minVPosition = 0;
                    maxVPosition = 0;
                }

                // Each limit is pulled 2° inward and converted to radians. For example, an H range
                // of -180° to 180° becomes -178° to 178°, about ±3.107 rad.
                var edgeSafetyMarginDeg = 2;
                var goniometerInfo = new GoniometerInfo(
                                                         (minHPosition + edgeSafetyMarginDeg) * Math.PI / 180.0,
                                                         (maxHPosition - edgeSafetyMarginDeg) * Math.PI / 180.0,
                                                         (minVPosition + edgeSafetyMarginDeg) * Math.PI / 180.0,
                                                         (maxVPosition - edgeSafetyMarginDeg) * Math.PI / 180.0);

                Log.Info(string.Format("Goniometer parameter: {0}", goniometerInfo));
                // In case of a virtual goniometer device we need to take the camera offset
                // into account.
                // TORDAVAN-2754: Otherwise the grid will be measured with an extra offset.
                if (goniometerInfo.ApplyOffset(usableCameraInfo.CameraOffset))
                {
                    Log.Info(string.Format("Goniometer parameter changed (offset applied): {0}", goniometerInfo));
                }

                // The stitcher plans goniometer positions and images from the scan area, the
                // usable camera geometry and the goniometer limits. ScanAreaOK false means the
                // planned images cannot cover the requested area.
                var stitcherData = new Stitcher(scanArea, usableCameraInfo, goniometerInfo);
                if (!stitcherData.ScanAreaOK)
                {
                    Log.Error($"Cannot scan complete area. {scanArea} -> {stitcherData.GetScanAreaFromCameraMeasurements()}");
                    gonio._SetMeasureDevice(measureID, ObjectID.Null);
                    gonio._UpdateTime(0, 0);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);

                }

                // Progress runs over one more slot than there are goniometer positions. percent
                // advances once per newly acquired image and once more in the photometer step.
                var percentCount = stitcherData.NoOfGonioPositions + 1;
                var percent = 0;
                gonio._UpdateTime(percent, percentCount);

                Log.Info($"Measuring positions: {percentCount - 1} / images: {stitcherData.NoOfPictures} / step H/V: {StepH}/{StepV} -> {gridRes}");

                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // reverse flips after each line, so alternate lines are walked backwards and the
                // goniometer moves in a serpentine path instead of returning to the line start.
                var reverse = false;
                var progress = 1;
                var measured = new Dictionary<string, float[,]>();
                foreach (var line in stitcherData.CameraMeasurements)
                {
                    var currentLine = reverse ? line.Reverse() : line;
                    foreach (var measurement in currentLine)
                    {
                        // progress counts every image slot, including those served from the cache
                        // below, so it reaches NoOfPictures.
                        Log.Info($"Start measuring image {progress++}/{stitcherData.NoOfPictures}");

                        // Only leaves the inner loop. The check after the line then ends the
                        // command with the abort state.
                        if (gonio._AbortCommand())
                        {
                            break;
                        }

                        float[,] cameraData;
                        // Images are cached per goniometer position, keyed on milli-degree H and
                        // V. A repeated position reuses its image without moving or exposing
                        // again, and does not advance percent.
                        var key = $"H={measurement.GoniometerPosition.HMilliDegree},V={measurement.GoniometerPosition.VMilliDegree}";
                        if (measured.TryGetValue(key, out cameraData))
                        {
                            Log.InfoFormat(
                                "Using existing image from position " +
                                "H = {0} / V = {1} ",
                                measurement.GoniometerPosition.HMilliDegree / 1000.0,
                                measurement.GoniometerPosition.VMilliDegree / 1000.0);
                        }
                        else
                        {
                            Log.InfoFormat(
                                "Changing position. Going to " +
                                " H = {0} / V = {1} ",
                                measurement.GoniometerPosition.HMilliDegree / 1000.0,
                                measurement.GoniometerPosition.VMilliDegree / 1000.0);

                            // The goniometer is moved only for positions not yet in the cache.
                            gonio._GotoPosition(
                                (float)measurement.GoniometerPosition.HDegree,
                                (float)measurement.GoniometerPosition.VDegree);

                            Log.InfoFormat(
                                "Position reached. Measure next single image (t = {0} ms)",
                                stopwatch.ElapsedMilliseconds);

                            // Acquires the image at the current position with tmax in seconds, the
                            // enforced TimeRatio of 3, and at least one average.
                            cameraData =
                                cam._GetLIDCameraImage(tmax, TimeRatio, Averages);

                            // A null image or one with an empty dimension stops the whole command.
                            // The measuring device and progress are reset first.
                            if (cameraData == null || cameraData.GetLength(0) == 0 || cameraData.GetLength(1) == 0)
                            {
                                Log.Error($"Could not acquire valid LID image");
                                gonio._SetMeasureDevice(measureID, ObjectID.Null);
                                gonio._UpdateTime(0, 0);
                                m_ExecuteState = CommandState.csError;
                                return this.StopExecuting(labor);
                            }

                            // Cached under the position key so later measurements at the same
                            // position reuse this array.
                            measured.Add(key, cameraData);
                            percent++;
                        }

                        // Each planned measurement gets its image together with the full camera
                        // geometry and the grid resolution, whether the image was newly taken or
                        // reused.
                        measurement.SetData(cameraData, fullCameraInfo, gridRes);
                        gonio._UpdateTime(percent, percentCount);
                    }

                    reverse = !reverse;

                    // Checked once per line, after the inner loop either completed or broke on
                    // abort. This is where an abort actually ends the command with csAbort.
                    if (gonio._AbortCommand())
                    {
                        Log.Info("Measurement aborted.");
                        gonio._SetMeasureDevice(measureID, ObjectID.Null);
                        gonio._UpdateTime(0, 0);
                        this.m_ExecuteState = CommandState.csAbort;
                        return this.StopExecuting(labor);
                    }
                }

                Log.InfoFormat("Start stitching (t = {0} ms)", stopwatch.ElapsedMilliseconds);
                // Stitching is attempted only when the stitcher reports it is ready. Otherwise
                // mergeResult stays null and takes the same failure path as a failed stitch.
                var mergeResult = stitcherData.IsReadyForStitching() ? stitcherData.Stitch(gridRes) : null;
                if (mergeResult == null)
                {
                    Log.ErrorFormat("Stitching failed. (t = {0} ms)", stopwatch.ElapsedMilliseconds);
                    gonio._SetMeasureDevice(measureID, ObjectID.Null);
                    gonio._UpdateTime(0, 0);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                Log.InfoFormat(
                    "Stitch result (t = {6} ms): H: {0} .. {1}, {2}, V: {3} .. {4}, {5}",
                    (float)mergeResult.ScanArea.Start.HDegree,
                    (float)mergeResult.ScanArea.Stop.HDegree,
                    (int)gridRes / 1000.0f,
                    (float)mergeResult.ScanArea.Start.VDegree,
                    (float)mergeResult.ScanArea.Stop.VDegree,
                    (int)gridRes / 1000.0f,
                    stopwatch.ElapsedMilliseconds);

                // The stitched area must match the normalised From/To values within 0.0001° on all
                // four edges. Any shortfall is treated as an error rather than as a partial
                // result.
                if (Math.Abs(mergeResult.ScanArea.Start.HDegree - FromH) > 0.0001 ||
                    Math.Abs(mergeResult.ScanArea.Start.VDegree - FromV) > 0.0001 ||
                    Math.Abs(mergeResult.ScanArea.Stop.HDegree - ToH) > 0.0001 ||
                    Math.Abs(mergeResult.ScanArea.Stop.VDegree - ToV) > 0.0001)
                {
                    Log.Error("Stitch warning: could not scan complete area: " + mergeResult.ScanArea.ToString());
                    gonio._SetMeasureDevice(measureID, ObjectID.Null);
                    gonio._UpdateTime(0, 0);
                    this.m_ExecuteState = CommandState.csError;
                    return this.StopExecuting(labor);
                }

                float minH = 0, minV = 0, maxH = 0, maxV = 0;
                // These calls return the extreme values and write their H/V positions into the ref
                // variables. The values here are only logged before being recomputed after
                // resampling.
                minValue = mergeResult.FindMinimum(ref minH, ref minV);
                maxValue = mergeResult.FindMaximum(ref maxH, ref maxV);
                Log.InfoFormat(
                    "CameraGrid (measurement full resolution) -> GetMin({0},{1} : {2})", minH, minV, minValue);
                Log.InfoFormat(
                    "CameraGrid (measurement full resolution) -> GetMax({0},{1} : {2})", maxH, maxV, maxValue);

                // Downsample from: to:* / to:(to-from)/stepV

                // Change sizes
                var hMul = (int)Math.Round(1000.0f * this.StepH / (int)gridRes);
                var vMul = (int)Math.Round(1000.0f * this.StepV / (int)gridRes);
                Log.Info($"Resampling H: {hMul}x / V: {vMul}x");

                // Resamples to step count plus one points per axis, so both ends are included. For
                // example, 91 steps give 92 points.
                var data2 = mergeResult.Resample(newHSteps + 1, newVSteps + 1);
                if (data2 == null)
                {
                    Log.Error("Resampling failed.");
                    gonio._SetMeasureDevice(measureID, ObjectID.Null);
                    this.m_ExecuteState = CommandState.csAbort;
                    gonio._UpdateTime(0, 0);
                    return this.StopExecuting(labor);
                }

                // The downsampled extrema replace the full-resolution ones. maxH/maxV here pick
                // the position where the photometer measures.
                minValue = data2.FindMinimum(ref minH, ref minV);
                maxValue = data2.FindMaximum(ref maxH, ref maxV);
                Log.InfoFormat(
                    "CameraGrid (measurement downsample) -> GetMin({0},{1} : {2})", minH, minV, minValue);
                Log.InfoFormat(
                    "CameraGrid (measurement downsample) -> GetMax({0},{1} : {2})", maxH, maxV, maxValue);

                // Do the photometer correction and offset
                if (this.PhotometerCorrection)
                {
                    // The photometer becomes the goniometer's measuring device, and one point is
                    // taken at the position of the downsampled maximum.
                    gonio._SetMeasureDevice(photometerId, ObjectID.Null);
                    var p = gonio._MeasurePoint((float)maxH, (float)maxV);
                    percent++;
                    gonio._UpdateTime(percent, percentCount);

                    // A missing reading or a result that is not a ResultPoint ends the command
                    // with an error, after restoring the camera's original measuring device.
                    if (p == null || !(p is ResultPoint result))
                    {
                        Log.Error("CameraGrid: Photometer correction failed. No values from photometer.");
                        gonio._SetMeasureDevice(measureID, ObjectID.Null);
                        gonio._UpdateTime(0, 0);
                        this.m_ExecuteState = CommandState.csError;
                        return this.StopExecuting(labor);
                    }

                    Log.InfoFormat(
                        "CameraGrid: Photometer correction maximum (H {0}, V {1} : cam. {2} / p. {3})",
                        maxH, maxV, maxValue, result.E);

                    var dmin = minValue;
                    var adjustedMin = dmin < minValue ? dmin : minValue;
                    if (adjustedMin != minValue)
                    {
                        Log.InfoFormat("CameraGrid: Photometer minimum adjustment {0:F1} -> {1:F1}", minValue, adjustedMin);
                    }
                    else
                    {
                        Log.Info("CameraGrid: No photometer minimum adjustment.");
                    }

                    // adjusted_camera(x) =
                    // (camera(x) -camera(min)) * (Y_reference - adjustedMin)/(Y_camera(max)-Y_camera(min)) + adjustedMin
                    var factor = (result.E - adjustedMin) / (maxValue - minValue);
                    Log.InfoFormat("CameraGrid: Photometer correction factor {0:F2}", factor);
                    // Every element of the resampled array is rescaled in place. GridData is
                    // filled from these corrected values, and the flux is computed from them.
                    for (var y = 0; y < data2.Data.GetLength(0); y++)
                    {
                        for (var x = 0; x < data2.Data.GetLength(1); x++)
                        {
                            data2.Data[y, x] = (data2.Data[y, x] - minValue) * factor + adjustedMin;
                        }
                    }
                }

                // Copy our results into GridData structure for the attached grid data object
                var gridData = new GridData(FromH, ToH, StepH, FromV, ToV, StepV, false, cam.ScreenDistance, TORDAVAN.General.Result.ResultUnit.RawValue);
                for (var y = 0; y < gridData.YCount; y++)
                {
                    for (var x = 0; x < gridData.XCount; x++)
                    {
                        // The resampled array is read with its first index as the horizontal
                        // position, while GridData is indexed with the vertical index first.
                        gridData[y, x] = data2.Data[x, y];
                    }
                }
                // Min/max are refreshed from the copied values before the grid is packed and
                // queried below.
                gridData.UpdateMinMax();
                var blob = gridData.Pack();

                // double check if all is correct
                minValue = gridData.GetMin(out minH, out minV);
                // The extrema positions of the final grid are kept on the command, overwriting the
                // values from the earlier stages.
                this.minHPosition = minH;
                this.minVPosition = minV;
                maxValue = gridData.GetMax(out maxH, out maxV);
                this.maxHPosition = maxH;
                this.maxVPosition = maxV;
                Log.InfoFormat("CameraGrid (grid result) -> GetMin({0},{1} : {2})", minH, minV, minValue);
                Log.InfoFormat("CameraGrid (grid result) -> GetMax({0},{1} : {2})", maxH, maxV, maxValue);

                // The flux comes from the resampled, possibly photometer-corrected array, using
                // the mean-luminance computation.
                this.TotalFlux = (float)data2.CalculateFlux(LuminousFluxComputations.byUsingMeanLuminance);

                // The packed grid, distance and unit become the command's stored result.
                this.Data = blob;
                this.Distance = gridData.Distance;
                this.ResultUnit = UnitType.getUnit(gridData.Unit);

                Log.DebugFormat("Finshed CameraGrid");
                // On success the original measuring device is restored and progress cleared before
                // the state is set to done.
                gonio._SetMeasureDevice(measureID, ObjectID.Null);
                gonio._UpdateTime(0, 0);
                m_ExecuteState = CommandState.csDone;
            }
            catch (Exception ex)
            {
                // Any exception is logged in full and turns the state into an error. Execution
                // then continues to the shared StopExecuting return.
                Log.ErrorFormat("Exception in CameraGrid: {0}", ex);
                this.m_ExecuteState = CommandState.csError;
            }
            return this.StopExecuting(labor);
        }

        /// <summary>
        /// Security checks for HStep and VStep (min/max). Also check H and V interval 
        /// if they are swapped (e.g. 150° to -150°) is will be swapped to get a valid 
        /// positive interval (-150° to 150°)       
        /// </summary>
        private void AdjustStepsAndLimits(out int newHSteps, out int newVSteps)
        {
            // TORDAVAN8.3-34: HStepSize and VStepSize have to be rounded since GonioClient.MeasurePointTopAlgorithm() rounds hstart and v start down.
            this.StepH = (float)Math.Round(this.StepH, 2);
            // Rounding happens before clamping, so for example 0.004 rounds to 0.0 and is then
            // raised to 0.01.
            this.StepV = (float)Math.Round(this.StepV, 2);

            if (this.StepH < 0.01)
            {
                this.StepH = 0.01f;
            }

            if (this.StepH > 1)
            {
                this.StepH = 1;
            }

            if (this.StepV < 0.01)
            {
                this.StepV = 0.01f;
            }

            if (this.StepV > 1)
            {
                this.StepV = 1;
            }

            // A reversed H interval such as 150° to -150° is swapped to -150° to 150°.
            if (this.FromH > this.ToH)
            {
                var tmp = this.ToH;
                this.ToH = this.FromH;
                this.FromH = tmp;
            }

            if (this.FromV > this.ToV)
            {
                var tmp = this.ToV;
                this.ToV = this.FromV;
                this.FromV = tmp;
            }

            // Only the lower bounds are raised and only the upper bounds lowered. The swap above
            // guarantees From ≤ To before this clamping.
            this.FromH = Math.Max(this.FromH, -90.0f);
            this.FromV = Math.Max(this.FromV, -85.0f);

            this.ToH = Math.Min(this.ToH, 90.0f);
            this.ToV = Math.Min(this.ToV, 85.0f);

            // Ceiling ensures the steps cover the whole span. For example, -20° to 10° with step
            // 0.33 gives 30 / 0.33 = 90.9, which becomes 91 steps.
            newHSteps = (int)Math.Ceiling((this.ToH - this.FromH) / this.StepH);
            newVSteps = (int)Math.Ceiling((this.ToV - this.FromV) / this.StepV);

            // To is recomputed from From and the step count, so it can move past the clamp. For
            // example, -90° to 90° with step 0.7 gives 258 steps and a ToH of 90.6°.
            this.ToH = this.FromH + (this.StepH * newHSteps);
            this.ToV = this.FromV + (this.StepV * newVSteps);
        }
        #endregion

        #region IHaveAreaInterval
        #endregion

        #region IHaveHorizontalInterval
        #endregion

        #region IHaveVerticalInterval
        #endregion

        /// <summary>
        /// After the base reset, the computed total flux is also cleared, so a reset command
        /// carries no flux from an earlier run.
        /// </summary>
        public override void Reset(System.Collections.Generic.HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);
            TotalFlux = 0;
        }
        #endregion

        #region Property Accessors
        #region Camera
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Camera
        {
            // Creates the backing property from its field ID on first read, so later reads return
            // the same object.
            get
            {
                if (_m_prop_Camera == null)
                {
                    _CreateProperty(_fieldID_Camera, ref _m_prop_Camera);
                }
                return this._m_prop_Camera;
            }
            // Replaces the backing property object itself, not its value, and bypasses the lazy
            // creation.
            set
            {
                this._m_prop_Camera = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public VELNENEX.Core.ObjectID Camera
        {
            // Reads and writes go through _prop_Camera, so the first use of Camera also creates
            // its backing property.
            get
            {
                return this._prop_Camera.Value;
            }
            set
            {
                this._prop_Camera.Value = value;
            }
        }
        #endregion Camera

        #region MinExposure
        /// <summary>
        /// Zugriff auf die Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_MinExposure
        {
            // Lazily created on first read from _fieldID_MinExposure, in the same way as the
            // camera property.
            get
            {
                if (_m_prop_MinExposure == null)
                {
                    _CreateProperty(_fieldID_MinExposure, ref _m_prop_MinExposure);
                }
                return this._m_prop_MinExposure;
            }
            set
            {
                this._m_prop_MinExposure = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public float MinExposure
        {
            // Minimum exposure in milliseconds. Execute uses it for the logged picture count, and
            // the minimum multiplier uses it as well.
            get
            {
                return this._prop_MinExposure.Value;
            }
            set
            {
                this._prop_MinExposure.Value = value;
            }
        }
        #endregion MinExposure

        #region MaxExposure
        /// <summary>
        /// Zugriff auf die Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_MaxExposure
        {
            // Lazily created on first read from _fieldID_MaxExposure.
            get
            {
                if (_m_prop_MaxExposure == null)
                {
                    _CreateProperty(_fieldID_MaxExposure, ref _m_prop_MaxExposure);
                }
                return this._m_prop_MaxExposure;
            }
            set
            {
                this._m_prop_MaxExposure = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public float MaxExposure
        {
            // Maximum exposure in milliseconds. Execute divides it by 1000 to get the per-image
            // exposure time in seconds.
            get
            {
                return this._prop_MaxExposure.Value;
            }
            set
            {
                this._prop_MaxExposure.Value = value;
            }
        }
        #endregion MaxExposure

        #region TimeRatio
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_TimeRatio
        {
            // Lazily created on first read from _fieldID_TimeRatio.
            get
            {
                if (_m_prop_TimeRatio == null)
                {
                    _CreateProperty(_fieldID_TimeRatio, ref _m_prop_TimeRatio);
                }
                return this._m_prop_TimeRatio;
            }
            set
            {
                this._m_prop_TimeRatio = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public float TimeRatio
        {
            // Execute overwrites any value other than 3 with 3.0 before measuring.
            get
            {
                return this._prop_TimeRatio.Value;
            }
            set
            {
                this._prop_TimeRatio.Value = value;
            }
        }
        #endregion TimeRatio

        #region PhotometerCorrection
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<bool> _prop_PhotometerCorrection
        {
            // Lazily created on first read from _fieldID_PhotometerCorrection.
            get
            {
                if (_m_prop_PhotometerCorrection == null)
                {
                    _CreateProperty(_fieldID_PhotometerCorrection, ref _m_prop_PhotometerCorrection);
                }
                return this._m_prop_PhotometerCorrection;
            }
            set
            {
                this._m_prop_PhotometerCorrection = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public bool PhotometerCorrection
        {
            // When true, Execute requires the photometer device and rescales the result to one
            // photometer reading.
            get
            {
                return this._prop_PhotometerCorrection.Value;
            }
            set
            {
                this._prop_PhotometerCorrection.Value = value;
            }
        }
        #endregion PhotometerCorrection

        #region Averages
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<int> _prop_Averages
        {
            // Lazily created on first read from _fieldID_Averages.
            get
            {
                if (_m_prop_Averages == null)
                {
                    _CreateProperty(_fieldID_Averages, ref _m_prop_Averages);
                }
                return this._m_prop_Averages;
            }
            set
            {
                this._m_prop_Averages = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public int Averages
        {
            // Execute raises values below 1 to 1 before they are passed to the image acquisition.
            get
            {
                return this._prop_Averages.Value;
            }
            set
            {
                this._prop_Averages.Value = value;
            }
        }
        #endregion Averages

        #region ModulationFrequency
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_ModulationFrequency
        {
            // Lazily created on first read from _fieldID_ModulationFrequency.
            get
            {
                if (_m_prop_ModulationFrequency == null)
                {
                    _CreateProperty(_fieldID_ModulationFrequency, ref _m_prop_ModulationFrequency);
                }
                return this._m_prop_ModulationFrequency;
            }
            set
            {
                this._m_prop_ModulationFrequency = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public float ModulationFrequency
        {
            // Frequency in Hz, sent to the camera only when UseModulation is set. The multiplier
            // functions derive a period of 1000 / f ms from it.
            get
            {
                return this._prop_ModulationFrequency.Value;
            }
            set
            {
                this._prop_ModulationFrequency.Value = value;
            }
        }
        #endregion ModulationFrequency

        #region UseModulation
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<bool> _prop_UseModulation
        {
            // Lazily created on first read from _fieldID_UseModulation.
            get
            {
                if (_m_prop_UseModulation == null)
                {
                    _CreateProperty(_fieldID_UseModulation, ref _m_prop_UseModulation);
                }
                return this._m_prop_UseModulation;
            }
            set
            {
                this._m_prop_UseModulation = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public bool UseModulation
        {
            // When false, Execute sets the camera's modulation frequency to 0 instead of this
            // command's frequency.
            get
            {
                return this._prop_UseModulation.Value;
            }
            set
            {
                this._prop_UseModulation.Value = value;
            }
        }
        #endregion UseModulation

        #region MinExposureRounded
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_MinExposureRounded
        {
            // Lazily created on first read from _fieldID_MinExposureRounded.
            get
            {
                if (_m_prop_MinExposureRounded == null)
                {
                    _CreateProperty(_fieldID_MinExposureRounded, ref _m_prop_MinExposureRounded);
                }
                return this._m_prop_MinExposureRounded;
            }
            set
            {
                this._m_prop_MinExposureRounded = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public float MinExposureRounded
        {
            // Stored value accessor. Execute neither reads nor writes it.
            get
            {
                return this._prop_MinExposureRounded.Value;
            }
            set
            {
                this._prop_MinExposureRounded.Value = value;
            }
        }
        #endregion MinExposureRounded

        #region MaxExposureRounded
        /// <summary>
        /// Zugriff auf den Kassen-Pointer.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_MaxExposureRounded
        {
            // Lazily created on first read from _fieldID_MaxExposureRounded.
            get
            {
                if (_m_prop_MaxExposureRounded == null)
                {
                    _CreateProperty(_fieldID_MaxExposureRounded, ref _m_prop_MaxExposureRounded);
                }
                return this._m_prop_MaxExposureRounded;
            }
            set
            {
                this._m_prop_MaxExposureRounded = value;
            }
        }
        /// <summary>
        /// Zugriff auf DAC-Wert
        /// </summary>
        public float MaxExposureRounded
        {
            // Stored value accessor. Execute neither reads nor writes it.
            get
            {
                return this._prop_MaxExposureRounded.Value;
            }
            set
            {
                this._prop_MaxExposureRounded.Value = value;
            }
        }
        #endregion MaxExposureRounded
        #endregion Property Accessors
    }
}
