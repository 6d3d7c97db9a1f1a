using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.IO;
using ELVIFEN.L2I;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Sys;
using ELVIFEN.Tools.Threading;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.GOCL;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Core;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Tools.Lighting;
using Tools.Lighting.Coordinates;
using Tools.Lighting.Stitching;

using L2I = ELVIFEN.L2I.L2I;
using Object = VELNENEX.Core.Object;
using Stitcher = Tools.Lighting.Stitching.Stitcher;

namespace TORDAVAN.UserClient.Commands
{
    public class ScreenGrid : ScreenArea
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Dictionary<float, string> _simulationFiles = new Dictionary<float, string>();
        int lastenqueued = -1;

        public const string _ClassIDString = "70641c16-b886-4e16-998d-ddfa5410ca8f";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public ScreenGrid(IComplexProperty parent) : base(parent) {
        }

        public Dictionary<float, string> SimulationFiles
        {
            get { return _simulationFiles; }
            set { _simulationFiles = value; }
        }

        public override ObjectID Execute(ILaboratory labor)
        {
            if (null != SimulationFiles && SimulationFiles.Count > 0)
                return Simulation(labor);
            else
                return ExecuteMeasurement(labor);
        }

        private ObjectID ExecuteMeasurement(ILaboratory labor)
        {
            if (!StartExecuting(labor))
                return StopExecuting(labor);

            ISystemOfPlanes systemOfPlanes = new VHSystem();

            GOCLMeasurement parentMeasurement = _FindParent<GOCLMeasurement>();
            if (null == parentMeasurement)
            {
                Object prog = ((IComplexProperty)_Repository.BaseRepository.TryGetObject(Parent)).ObjectValue;
                if (null != prog && prog.GetType() == typeof(Program))
                {
                    Log.Info("parent GOCLMeasurement found in parent program");
                    parentMeasurement = prog._FindParent<GOCLMeasurement>();
                }
            }
            if (null == parentMeasurement)
            {
                Log.Warn(string.Format("No parent GOCLMeasurement found for object {0}", ObjectID));
                return StopExecuting(labor);
            }
            ObjectID devorig = ObjectID.Null;
            try
            {
                Log.Info("Preparing measurement");
                ILaborGoniometer labgon = labor as ILaborGoniometer;
                if (labgon == null)
                {
                    Log.ErrorFormat("No goniometer found.");
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }

                devorig = ObjectID.Null;
                if (null != labgon)
                {
                    devorig = labgon.LogicalDevice;
                    EnsureCameraNotNull();
                    labgon._SetMeasureDevice(Camera, ObjectID.Null);
                }
                if (labgon._AbortCommand())
                {
                    m_ExecuteState = CommandState.csAbort;
                    return StopExecuting(labor);
                }
                ICameraDevice cameraDev = GetCamera(labor, Camera);
                if (null == cameraDev)
                {
                    Log.Error(string.Format("Cannot connect to camera {0}",cameraDev));
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }


                //get our new checker info
                float curV = 0.0f;
                Vehicle vehicle = parentMeasurement._Repository.TryGet<Vehicle>(parentMeasurement.Vehicle);
                if (null != vehicle)
                {
                    curV = (float)vehicle.CarAngularOffset;
                }

                double cameraOffset = cameraDev.OffsetCH;
                if (labgon._AbortCommand())
                {
                    m_ExecuteState = CommandState.csAbort;
                    return StopExecuting(labor);
                }

                int interim = 0;
                if (!CheckCalibrations(_Application, true))
                {
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }

                float H = 0;
                float V = 0;
                float R = 0;
                GetCurrenHeadlampPosition(parentMeasurement, out H, out V, out R);
                float TestDistance = cameraDev.TestDistance;
                double vehicleoffset = 0;

                double[] positions;
                ComputeImagePositions(FromH, ToH, StepH, FromV, ToV, StepV, vehicleoffset, H, V, R, TestDistance, out positions);

                interim = positions.Length;
                labgon._UpdateTime(0, interim + 1); //Initialize progress bar

                HeadlampCalibrationResult[] calibs = new HeadlampCalibrationResult[positions.Length];
                CameraInfo[] camerainfos = new CameraInfo[positions.Length];
                ScreenGridImageDefinition[] SGIDs = new ScreenGridImageDefinition[positions.Length];
                if (labgon._AbortCommand())
                {
                    m_ExecuteState = CommandState.csAbort;
                    return StopExecuting(labor);
                }

                Stopwatch sw = Stopwatch.StartNew();
                for (int q = 0; q < positions.Length; q++)
                {
                    double h = positions[q];

                    double screenDistanceToHeadlamp = 0;
                    double offsetx = 0;
                    double offsety = 0;
                    DSSystem.ComputeWallOffsetDistance(h, 0, H, V, R, TestDistance, out screenDistanceToHeadlamp, out offsetx, out offsety);
                    HeadlampCalibrationResult hcr = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(ScreenCalibration, (float)screenDistanceToHeadlamp, (float)angularresolution, (float)offsetx, (float)offsety, false, false);
                    calibs[q] = hcr;
                    Rect2f ar = hcr.CropAngleRect;
                    double[] infoarray = new double[]
                    { Math.Round(RectExtensions.Left(ar), 2), Math.Round(RectExtensions.Right(ar), 2), 0.01,
                                            Math.Round(RectExtensions.Top(ar), 2), Math.Round(RectExtensions.Bottom(ar), 2), 0.01 };
                    CameraInfo ci = new CameraInfo(infoarray);
                    camerainfos[q] = ci;
                    ScreenGridImageDefinition sgid = new ScreenGridImageDefinition()
                    {
                        H = h,
                        ScreenDistanceToHeadlamp = screenDistanceToHeadlamp,
                        OffsetX = offsetx,
                        OffsetY = offsety,
                        CameraAngleRect = ar,
                        CameraInfo = ci,
                        HeadlampCalibration = hcr
                    };
                    SGIDs[q] = sgid;

                    if (q == 0)
                    {
                        EnsureCalibrationComputation(SGIDs, 0);
                    }

                }

                sw.Stop();
                Log.Info(string.Format("Finished preperations in {0}ms", sw.ElapsedMilliseconds));

                Log.Info(string.Format("Preperations finished. Performing {0} measurements from {1}° to {2}°", interim, positions.First(), positions.Last()));

                for (int q = 0; q < SGIDs.Length; q++)
                {

                    Stopwatch sw_enque = Stopwatch.StartNew();
                    EnsureCalibrationComputation(SGIDs, q + 1);
                    sw_enque.Stop();

                    Stopwatch sw_prep = Stopwatch.StartNew();
                    ScreenGridImageDefinition sgid = SGIDs[q];
                    HeadlampCalibration = sgid.HeadlampCalibration;

                    if (labgon._AbortCommand())
                    {
                        m_ExecuteState = CommandState.csAbort;
                        return StopExecuting(labor);
                    }
                    float h = (float)sgid.H;

                    Log.Info(string.Format("Moving to Position {0} of {1}: H={2}, V={3}", q + 1, SGIDs.Length, h.ToString("f2"), 0.ToString("f2")));
                    labgon._UpdateTime(q + 1, interim + 1); //Update time bar

                    Stopwatch sw_moving = Stopwatch.StartNew();

                    labgon._GotoPosition(h, 0);
                    sw_moving.Stop();
                    Log.Info(string.Format("position @ {0}°", h));

                    sw_prep.Stop();


                    //Measure
                    Stopwatch sw_measuring = Stopwatch.StartNew();
                    LuminanceImage cameraimage = null;

                    cameraimage = cameraDev.CaptureHDRLuminanceImage(MaxExposure, TimeRatio, Averages, 0, 0f);


                    if (null == cameraimage)
                    {
                        m_ExecuteState = CommandState.csError;
                        return StopExecuting(labor);
                    }
                    sgid.CameraImage = cameraimage;

                    sw_measuring.Stop();
                    if (labgon._AbortCommand())
                    {
                        m_ExecuteState = CommandState.csAbort;
                        return StopExecuting(labor);
                    }

                    HeadlampCalibration.WaitForComputation(1000, 60);

                    //5. Calculation (L2I)
                    bool saveimages = false;

                    Stopwatch sw_l2i = Stopwatch.StartNew();
                    Log.Info("Starting image processing");
                    ELVIFEN.L2I.L2I.SaveImages = saveimages;

                    ELVIFEN.L2I.L2I.Multithreading = true;
                    
                    IntensityDistribution id1 = null;
                    using (Mat luminanceMat = L2I.ProcessLuminanceImage(cameraimage, CameraCalibration, ScreenCalibration, HeadlampCalibration, PhotometryCalibration, systemOfPlanes, saveimages, 5))
                    {
                        id1 = L2I.Mat2Distribution(luminanceMat, HeadlampCalibration, systemOfPlanes);

                        if (null == id1)
                        {
                            m_ExecuteState = CommandState.csError;
                            return StopExecuting(labor);
                        }
                        sgid.IntensityDistribution = id1;
                        sgid.luminousintensities = luminanceMat.To2dDoubleArray();
                        var array = sgid.luminousintensities;

                        sgid.FinishTimeStamp = DateTime.Now;
                        SGIDs[q] = sgid;
                    }
                    sw_l2i.Stop();

                    //clear memory               
                    long beforeClean = PerformanceInfo.GetPhysicalAvailableMemoryInMiB();
                    Log.Debug("cleaning up memory");
                    HeadlampCalibration = null;
                    if (q < SGIDs.Length - 1)
                    {
                        SGIDs[q].HeadlampCalibration = null;
                    }
                    GC.Collect();
                    long afterClean = PerformanceInfo.GetPhysicalAvailableMemoryInMiB();
                    Log.Debug(string.Format("cleaned up: {0}", afterClean - beforeClean));
                }
                if (labgon._AbortCommand())
                {
                    m_ExecuteState = CommandState.csAbort;
                    return StopExecuting(labor);
                }
                labgon._UpdateTime(interim + 1, interim + 1); //Update completed


                //Stitching
                GridResolution resolution = GridResolution.Degrees0_01;
                CameraMeasurement[] cameras = new CameraMeasurement[SGIDs.Length];
                for (int i = 0; i < cameras.Length; i++)
                {
                    cameras[i] = GenerateCameraMeasurement(SGIDs[i]);
                }
                Stitcher stitcher = new Stitcher(cameras);
                DUTScanData thisScanData = stitcher.IsReadyForStitching() ? stitcher.Stitch(resolution) : null;
                if (null == thisScanData)
                {
                    Log.ErrorFormat("Stitching failed. (t = {0} ms)");
                    labgon._SetMeasureDevice(devorig, ObjectID.Null);
                    labgon._UpdateTime(0, 0);
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }
                Log.InfoFormat("Stitch result (t = {6} ms): H: {0} .. {1}, {2}, V: {3} .. {4}, {5}",
                    (float)thisScanData.ScanArea.Start.HDegree, (float)thisScanData.ScanArea.Stop.HDegree, (float)resolution / 1000, (float)thisScanData.ScanArea.Start.VDegree, (float)thisScanData.ScanArea.Stop.VDegree, (float)resolution / 1000, 0);


                if (labgon._AbortCommand())
                {
                    m_ExecuteState = CommandState.csAbort;
                    return StopExecuting(labor);
                }

                Log.Info("Building IntensityDistribution");
                IntensityDistribution result = CreateIntensityDistributionFromStitchingData(thisScanData);


                float maxVPosition = 0;
                float maxHPosition = 0;
                //feedback from photometer
                if (PhotometerCorrection)
                {
                    ObjectID photoid = new ObjectID("15123f3b-d17e-46fb-84b8-3e688d0a65bc"); //standard photometer
                    Object photo = labor._PhysicalDevice<Object>(photoid);
                    if (null == photo)
                    {
                        Log.ErrorFormat("Photometer correction: device {0} not found", photoid);
                        m_ExecuteState = CommandState.csError;
                        return StopExecuting(labor);
                    }
                    IntensityDistribution idRes = result;

                    bool res = SetGridData(result, labgon.Scope);

                    maxHPosition = this.maxHPosition;
                    maxVPosition = this.maxVPosition;

                    labgon._SetMeasureDevice(photoid, ObjectID.Null);       //need to set the photometer
                    ResultPoint mpres = labgon._MeasurePoint(maxHPosition, maxVPosition) as ResultPoint;
                    IComputeDSHV gon = null;
                    object goniTemp = null;
                    //this is today's hack:
                    if (labgon is IGoniometerLab)
                    {
                        goniTemp = ((IGoniometerLab)labgon).GetGoniometer();
                    }
                    if (null != goniTemp && goniTemp is IComputeDSHV)
                    {
                        gon = goniTemp as IComputeDSHV;
                    }
                    if (null == gon)
                    {
                        Log.Warn("No GOCL goniometer detected. Cannot perform PhotometerCorrection");
                    }
                    else
                    {
                        if (null == mpres)
                        {
                            Log.Error("CameraGrid: Photometer correction failed. No values from photometer.");
                            labgon._SetMeasureDevice(devorig, ObjectID.Null);
                            labgon._UpdateTime(0, 0);
                            m_ExecuteState = CommandState.csError;
                            return StopExecuting(labor);
                        }
                        else
                        {
                            //compute luminouintensity from Illuminance value measured
                            double lmintensity = gon.ComputeLuminousIntensity(mpres.E, (float)mpres.X, (float)mpres.Y, photo);
                            Log.InfoFormat("ScreenArea: Photometer correction maximum (H {0}, V {1} : cam. {2} / p. {3})",
                                    maxHPosition, maxVPosition, maxValue, lmintensity);


                            double correctionfactor = lmintensity / maxValue;
                            if (correctionfactor > 1.1 || correctionfactor < 0.9)
                            {
                                Log.Warn(string.Format("Not applying PhotometerCorrection because the computed correctionfactor was {0}", correctionfactor));
                                correctionfactor = 1;
                            }
                            Log.InfoFormat("ScreenArea: Photometer correction factor " + correctionfactor.ToString("f4"));

                            //Apply correction factor                    
                            IntensityDistribution idcorrected = idRes * correctionfactor;
                            result = idcorrected;
                        }
                    }
                }
                IntensityDistribution scaled = SetIntensityDistributionFormat(result, FromV, ToV, StepV, FromH, ToH, StepH);

                //correctly handle photometerheadautofocus
                double headlampresolution = 0.01;
                if (null != HeadlampCalibration)
                {
                    headlampresolution = HeadlampCalibration.AngularResolution;
                }
                else if (SGIDs != null && SGIDs.Count() > 0)
                {
                    ScreenGridImageDefinition firstOne = SGIDs.Last();
                    if (null != firstOne.HeadlampCalibration)
                    {
                        headlampresolution = Math.Round(firstOne.HeadlampCalibration.AngularResolution, 5);
                    }
                }

                //do the correction
                if (this.PhotometerHeadSizeInDegree > headlampresolution)
                {
                    Log.Info(string.Format("PhotometerheadCorrection with {0}°", PhotometerHeadSizeInDegree));
                    double mindimension = PhotometerHeadSizeInDegree / headlampresolution;
                    IntensityDistribution smoothed = ELVIFEN.GeneralPhotometry.Operators.SmoothingOperators.PhotometerSmoothing(scaled, (int)mindimension);
                    scaled = smoothed;
                }

                bool r = SetGridData(scaled, labgon.Scope);
                if (!r)
                {
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }


                if (null != labgon && devorig != ObjectID.Null)
                {
                    Log.Info(string.Format("Resetting logical device to {0}", devorig));
                    labgon._SetMeasureDevice(devorig, ObjectID.Null);
                }
                Log.Info("ScreenGrid completed");
                return StopExecuting(labor);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                m_ExecuteState = CommandState.csError;
                ILaborGoniometer labgonErr = labor as ILaborGoniometer;
                if (null != labgonErr && devorig != ObjectID.Null)
                    labgonErr._SetMeasureDevice(devorig, ObjectID.Null);
                return StopExecuting(labor);
            }
        }

        private void EnsureCalibrationComputation(ScreenGridImageDefinition[] imagedefinitions, int i)
        {

            //find last one finished:
            int lastFinished = -1;
            for (int k = 0; k < imagedefinitions.Length; k++)
            {
                if (null != imagedefinitions[k].HeadlampCalibration && imagedefinitions[k].HeadlampCalibration.CompletelyCalculated)
                {
                    lastFinished = k;
                }
            }

            long freemem = PerformanceInfo.GetPhysicalAvailableMemoryInMiB();
            bool enque_new = freemem > 4000;

            Log.Debug($"enque_new={enque_new}, free mem={freemem}");

            if (i <= imagedefinitions.Length - 1)
            {
                int enq_index = i;
                {
                    Log.Debug($"Enqueueing headlampcalibration-computation {enq_index}");
                    SerialQueue.Instance.Enqueue(() =>
                    {
                        imagedefinitions[enq_index].HeadlampCalibration.PerformComputations();
                    });
                    lastenqueued = enq_index;
                }
            }
        }

        public void ComputeImagePositions(float fromH, float toH, float stepH, float fromV, float toV, float stepV, double vehicleoffset, double H, double V, double R, double screendistanceToOrigin, out double[] imagepositions)
        {
            imagepositions = new double[] { 0 };

            List<double> imagepositionList = new List<double>();

            double screenDistanceToHeadlamp = 0;
            double offsetx = 0;
            double offsety = 0;
            DSSystem.ComputeWallOffsetDistance(0, (double)(vehicleoffset), H, V, R, screendistanceToOrigin, out screenDistanceToHeadlamp, out offsetx, out offsety);
            HeadlampCalibrationResult hcr = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(ScreenCalibration, (float)screenDistanceToHeadlamp, (float)angularresolution, (float)offsetx, (float)offsety, false, false);

            Rect2f ar = hcr.CropAngleRect;
            double[] infoarray = new double[]
                                { Math.Round(RectExtensions.Left(ar), 2), Math.Round(RectExtensions.Right(ar), 2), 0.01,
                                            Math.Round(RectExtensions.Top(ar), 2), Math.Round(RectExtensions.Bottom(ar), 2), 0.01 };
            double diffH = infoarray[1] - infoarray[0];
            diffH *= (1 - OverlapPercentage);

            double totalDistH = ((double)toH - (double)fromH);

            //Number of pictures needed
            double numOfPicsH = totalDistH / diffH;

            //Actual number of pictures needed
            int actNumOfPicH = (int)Math.Ceiling(numOfPicsH);

            //Difference per step
            double actSingleStepH = totalDistH / ((float)actNumOfPicH);

            //Add start areas
            double current = fromH + actSingleStepH / 2;
            imagepositionList.Add(current);

            //Fill rest of grid
            while (imagepositionList.Count < numOfPicsH)
            {
                current = current + actSingleStepH;
                imagepositionList.Add(current);
            }

            imagepositions = imagepositionList.ToArray();
        }

        /// <summary>
        /// Perform the measurement in Simulation.
        /// </summary>
        /// <param name="labor"></param>
        /// <returns></returns>
        private ObjectID Simulation(ILaboratory labor)
        {
            if (!StartExecuting(labor))
                return StopExecuting(labor);

            ISystemOfPlanes systemOfPlanes = new VHSystem();
            
            ILaborGoniometer labgon = labor as ILaborGoniometer;
            if (labgon== null)
            {
                Log.ErrorFormat("No goniometer found.");
                m_ExecuteState = CommandState.csError;
                return StopExecuting(labor);
            }

            ObjectID devorig = ObjectID.Null;
            if (null != labgon)
            {
                devorig = labgon.LogicalDevice;
                labgon._SetMeasureDevice(Camera, ObjectID.Null);
            }

            GOCLMeasurement parentMeasurement = (GOCLMeasurement)_FindParent<GOCLMeasurement>();
            if (null == parentMeasurement)
            {
                Object prog = ((IComplexProperty)_Repository.BaseRepository.TryGetObject(Parent)).ObjectValue;
                if (null != prog && prog.GetType() == typeof(Program))
                {
                    Log.Info("parent GOCLMeasurement found in parent program");
                    parentMeasurement = prog._FindParent<GOCLMeasurement>();
                }
            }
            if (null == parentMeasurement)
            {
                Log.Warn(string.Format("No parent GOCLMeasurement found for object {0}", ObjectID));
                return StopExecuting(labor);
            }


            //get our new checker info
            float curV = 0;
            float curH = 0;
            float curR = 0;
            GetCurrenHeadlampPosition(parentMeasurement, out curH, out curV, out curR);

            float vehicleOffset = 0;
            Vehicle vehicle = parentMeasurement._Repository.TryGet<Vehicle>(parentMeasurement.Vehicle);
            if (null != vehicle)
            {
                vehicleOffset = (float)vehicle.CarAngularOffset;
            }

            float testDistance = 0;

            int msgcount = SimulationFiles.Count;
            HeadlampCalibrationResult[] results = new HeadlampCalibrationResult[msgcount];
            CameraInfo[] camerainfos = new CameraInfo[msgcount];
            ScreenGridImageDefinition[] SGIDs = new ScreenGridImageDefinition[msgcount];

            EnsureCameraNotNull();
            ICameraDevice curCam = labor._PhysicalDevice<Object>(new ObjectID("a236fed7-571e-41dc-8bee-68f1ba599049")) as ICameraDevice;
            if (null == curCam)
            {
                Log.Error("Cannot find physical camera device");
                m_ExecuteState = CommandState.csError;
                return StopExecuting(labor);
            }
            testDistance = curCam.TestDistance;
            ICameraDevice cameradev = GetCameraSimulator(labor);
            if (null == cameradev)
            {
                Log.Error(string.Format("Cannot connect to camera {0}", cameradev));
                m_ExecuteState = CommandState.csError;
                return StopExecuting(labor);
            }
            cameradev.TestDistance = testDistance;

            if (!CheckCalibrations(_Application, true))
            {
                return StopExecuting(labor);
            }

            bool makeImageFile = false;
            Dictionary<long, HeadlampCalibrationResult> results_hashes_to_delete = new Dictionary<long, HeadlampCalibrationResult>();

            Log.Info("Preparing simulation images");
            for (int q = 0; q < SimulationFiles.Count; q++)
            {
                float sthH = SimulationFiles.Keys.ElementAt(q);

                double screenDistanceToHeadlamp = 0;
                double offsetx = 0;
                double offsety = 0;
                DSSystem.ComputeWallOffsetDistance(sthH, vehicleOffset, curH, curV, curR, testDistance, out screenDistanceToHeadlamp, out offsetx, out offsety);
                results[q] = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(ScreenCalibration, (float)screenDistanceToHeadlamp, (float)angularresolution, (float)offsetx, (float)offsety, false, makeImageFile);

                if (PerformanceInfo.GetPhysicalAvailableMemoryInMiB() > 2*headlampmemoryconsumption && !results_hashes_to_delete.ContainsKey(results[q].GetHashCode()))
                {
                    SerialQueue.Instance.Enqueue(results[q].PerformComputations);
                    results_hashes_to_delete.Add(results[q].GetHashCode(), results[q]);
                }

                Rect2f ar = ScreenHelper.ComputeCameraAngleRect(ScreenCalibration, screenDistanceToHeadlamp, offsetx, offsety, angularresolution);

                Rect2f ar1 = results[q].CropAngleRect;
                double[] infoarray = new double[]
                                    { Math.Round(RectExtensions.Left(ar1), 2), Math.Round(RectExtensions.Right(ar1), 2), 0.01,
                                            Math.Round(RectExtensions.Top(ar1), 2), Math.Round(RectExtensions.Bottom(ar1), 2), 0.01 };
                camerainfos[q] = new CameraInfo(infoarray);
                ScreenGridImageDefinition sgid = new ScreenGridImageDefinition()
                {
                    H = sthH,
                    ScreenDistanceToHeadlamp = screenDistanceToHeadlamp,
                    OffsetX = offsetx,
                    OffsetY = offsety,
                    CameraAngleRect = ar1,
                    CameraInfo = camerainfos[q],
                    HeadlampCalibration = results[q],
                };
                SGIDs[q] = sgid;
            }
            if (cameradev is TTCameraSimulator)
            {
                Log.Info("Computing initial L2I processing");
                string simulationfile = SimulationFiles[SimulationFiles.Keys.First()];
                ILuminanceImageFile lif = ELVIFEN.GeneralPhotometry.Spatial.IO.ILuminanceImageFileHelper.FromFile(simulationfile);
                results.First().WaitForComputation(1000, 20);
                using (Mat luminanceMat = L2I.ProcessLuminanceImage(lif.LuminanceImage, CameraCalibration, ScreenCalibration, results.First(), PhotometryCalibration, systemOfPlanes, false, 5))
                {
                    IntensityDistribution id = L2I.Mat2Distribution(luminanceMat, results.First(), systemOfPlanes);
                    ELVIFEN.GeneralPhotometry.Spatial.IO.Formats.PF pf = id.IntensityDistributionToPF();
                    ((TTCameraSimulator)cameradev).LIDImageFile = pf;
                }


            }
            double[] size = cameradev.GetAngularSize();

            Log.Info("Checking calibrations");
            GridResolution res = GridResolution.Degrees0_01;
            double xStep = (int)res / 1000.0;
            double xStepRad = System.Math.PI / 180 * xStep;

            if (UseModulation)
            {
                cameradev.ModulationFrequency = ModulationFrequency;
            }
            else
            {
                cameradev.ModulationFrequency = 0;
            }

            double stride = (int)res / 1000.0;
            double strideRange = stride * Math.PI / 180.0;
            CameraCoordinate min = CameraCoordinate.FromHVDegree(size[0], size[3]);
            CameraCoordinate max = CameraCoordinate.FromHVDegree(size[1], size[4]);
            CameraInfo full = new CameraInfo(min, max, strideRange, strideRange);

            CameraCoordinate min2 = CameraCoordinate.FromHVDegree(size[0] + cameradev.MarginLeft, size[3] + cameradev.MarginBottom);
            CameraCoordinate max2 = CameraCoordinate.FromHVDegree(size[1] - cameradev.MarginRight, size[4] - cameradev.MarginTop);
            CameraInfo camInfo = new CameraInfo(min2, max2, full.HResolution, full.VResolution, cameradev.MaskedAreaLeft,cameradev.MaskedAreaRight);
            camInfo = new CameraInfo(min2, max2, strideRange, strideRange);

            DUTCoordinate dutMeasurementRangeMin = DUTCoordinate.FromHVDegree(FromH, FromV);
            DUTCoordinate dutMeasurementRangeMax = DUTCoordinate.FromHVDegree(ToH, ToV);
            DUTRange dutMeasurementRange = new DUTRange(dutMeasurementRangeMin, dutMeasurementRangeMax);

            GC.Collect();
            if (SimulationFiles.Count > 0)
            {
                GC.Collect();
                TTCameraSimulator cam = (TTCameraSimulator)cameradev;
                CameraMeasurement[] cameras = new CameraMeasurement[SimulationFiles.Count];
                for (int i = 0; i < cameras.Length; i++)
                {
                    float ang = SimulationFiles.Keys.ElementAt(i);

                    Log.Info("Processing luminance image");
                    ELVIFEN.L2I.L2I.SaveImages = false;
                    ELVIFEN.L2I.L2I.Multithreading = true;
                    
                    Log.Info($"Loading simulation image {i+1} of {cameras.Length}");
                    ILuminanceImageFile lif = ELVIFEN.GeneralPhotometry.Spatial.IO.ILuminanceImageFileHelper.FromFile(SimulationFiles[ang]);
                    bool calibrated = PhotometryCalibration.Calibrate(results[i]);

                    Log.Info($"Processing simulation image {i+1} of {cameras.Length}");
                    IntensityDistribution intensityDistribution = null;

                    if(i>0)
                    {
                        results[i - 1] = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }

                    results[i].WaitForComputation(1000, 20);
                    using (Mat luminanceMat = L2I.ProcessLuminanceImage(lif.LuminanceImage, CameraCalibration, ScreenCalibration, results[i], PhotometryCalibration, systemOfPlanes, false, 5))
                    {
                        intensityDistribution = L2I.Mat2Distribution(luminanceMat, results[i], systemOfPlanes);
                        ELVIFEN.GeneralPhotometry.Spatial.IO.Formats.PF pf = intensityDistribution.IntensityDistributionToPF();
                        cam.LIDImageFile = pf;

                        float[,] intensities = cam._GetLIDCameraImage(MaxExposure, TimeRatio, Averages, flipX, flipY, transpose);
                        
                        double xLocalRad = Math.Round(ang, 4) * Math.PI / (180);
                        double yLocalRad = 0 * Math.PI / 180;                                                               //offset only coming from virtual goni
                        GoniometerPosition goniometerPosition = new GoniometerPosition(xLocalRad, yLocalRad);
                        CameraInfo camInfoActual = camerainfos[i];

                        ScreenGridImageDefinition sgid = new ScreenGridImageDefinition()
                        {
                            H = xLocalRad,
                            ScreenDistanceToHeadlamp = results[i].WallDistance,
                            OffsetX = results[i].WallOffsetX,
                            OffsetY = results[i].WallOffsetY,
                            CameraAngleRect = results[i].CropAngleRect,
                            CameraImage = lif.LuminanceImage,
                            HeadlampCalibration = results[i],
                            IntensityDistribution = intensityDistribution,
                            luminousintensities = luminanceMat.To2dDoubleArray(),
                            FinishTimeStamp = DateTime.Now,
                        };
                        var cac = GenerateCameraMeasurement(sgid);

                        cameras[i] = new CameraMeasurement(intensities, camInfoActual, goniometerPosition);

                        bool valid = cameras[i].IsDataValid;
                    }
                    //release allocated memory for headlampCalibrationResult
                    results_hashes_to_delete.Remove(results[i].GetHashCode());
                    SGIDs[i].HeadlampCalibration = null;
                    results[i] = null;
                    GC.Collect();

                    if (i < SimulationFiles.Count - 1 && PerformanceInfo.GetPhysicalAvailableMemoryInMiB() > 2*headlampmemoryconsumption && !results_hashes_to_delete.ContainsKey(results[i + 1].GetHashCode()))
                    {
                        SerialQueue.Instance.Enqueue(results[i + 1].PerformComputations);
                        results_hashes_to_delete.Add(results[i + 1].GetHashCode(), results[i + 1]);
                    }

                }

                Log.Info("Start stitching");
                Stitcher stitcher = new Stitcher(cameras);
                DUTScanData thisScanData = stitcher.IsReadyForStitching() ? stitcher.Stitch(res) : null;

                if (null == thisScanData)
                {
                    labgon._SetMeasureDevice(devorig, ObjectID.Null);
                    labgon._UpdateTime(0, 0);
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }
                Log.InfoFormat("Stitch result (t = {6} ms): H: {0} .. {1}, {2}, V: {3} .. {4}, {5}",
                    (float)thisScanData.ScanArea.Start.HDegree, (float)thisScanData.ScanArea.Stop.HDegree, (float)res / 1000, (float)thisScanData.ScanArea.Start.VDegree, (float)thisScanData.ScanArea.Stop.VDegree, (float)res / 1000, 0);

                IntensityDistribution Result = CreateIntensityDistributionFromStitchingData(thisScanData);

                IntensityDistribution scaled = SetIntensityDistributionFormat(Result, FromV, ToV, StepV, FromH, ToH, StepH);


                bool r = SetGridData(scaled, labgon.Scope);
                if (!r)
                {
                    m_ExecuteState = CommandState.csError;
                    return StopExecuting(labor);
                }
            }
            return StopExecuting(labor);
        }
    }
}
