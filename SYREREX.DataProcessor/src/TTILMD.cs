/*
 * Runs a camera on a goniometer: it captures images at a list of goniometer positions, stitches
 * them into one grid and resamples that grid to the requested angular steps. The constructor
 * registers handlers in Loop.CommandDict. Each handler reads its arguments from Loop.pipe, calls
 * the matching method and writes the result back. A measurement is a fixed sequence: set Id to
 * connect the camera, then optionally set margins, masked area, offsets and goniometer range, then
 * call Initialize. After that, call GetPicture once per returned position, then Stitching,
 * optionally PhotometerCorrection, and finally GetLID. These calls share state through instance
 * fields, mainly currentStitching, fullCameraArea, downsample and the min/max fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.TechnoTeam.LabSoftWrapper;
using log4net;
using Mono.Options;
using static TORDAVAN.General.Result;
using TORDAVAN.ZensaVik;
using TORDAVAN.ZensaVik.TechnoTeam;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.Lighting.Coordinates;
using Tools.Lighting.Stitching;
using GridData = TORDAVAN.UserClient.Data.Blocks.GridData;

namespace SYREREX.DataProcessor
{
	public class TTILMD
	{
		/// <summary>
		/// One logger for the declaring type, shared by all instances.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// GonioRangeSet only decides whether Initialize warns about default limits. Without
		/// SetGonioRange the ±185 degree defaults below are used.
		/// </summary>
		private bool GonioRangeSet = false;
		private float gonioMinH = -185.0f;
		private float gonioMaxH = 185.0f;
		private float gonioMinV = -185.0f;
		private float gonioMaxV = 185.0f;

		/// <summary>
		/// Requested scan range and step in degrees. Initialize stores them, AdjustStepsAndLimits
		/// normalizes them, and Stitching checks the stitched area against the normalized values.
		/// </summary>
		private float FromH;
        private float ToH;
        private float StepH;
        private float FromV;
        private float ToV;
        private float StepV;


        /// <summary>
        /// Initialize replaces any value other than 3 with 3 before images are taken, so this 2.0
        /// never reaches the camera.
        /// </summary>
        private float TimeRatio = 2.0f;
		private int Averages;
		private float MinExposure;
		private float MaxExposure;

		/// <summary>
		/// The integer value of this enum is divided by 1000 in Initialize and Stitching and passed
		/// to the stitcher and to every CameraMeasurement.
		/// </summary>
		private GridResolution gridResolution = GridResolution.UM_10;

		private string _CalibrationFolder = string.Empty;
        private string _CamID = string.Empty;
        private string _LensID = string.Empty;
		private LABSoftCamera _LABSoftCamera;

		CameraCoordinate CameraOffset;

		/// <summary>
		/// Registers one command handler per operation. The handlers for the same instance run in
		/// whatever order the command loop receives them, so the sequence rules above depend on the
		/// caller.
		/// </summary>
		public TTILMD()
		{              
			Loop.CommandDict.Add(Commands.TTILMD_CalibrationFolder,         () => { Loop.PropGetSet(this, nameof(CalibrationFolder), string.Empty); });
			Loop.CommandDict.Add(Commands.TTILMD_Id,          () => { Loop.PropGetSet(this, nameof(Id),                string.Empty); });
			Loop.CommandDict.Add(Commands.TTILMD_StrayLightFactor, () => { Loop.PropGetSet(this, nameof(StrayLightFactor),  0.0f); });
			Loop.CommandDict.Add(Commands.TTILMD_MarginLeft,        () => { Loop.PropGetSet(this, nameof(MarginLeft),        0.0f); });
			Loop.CommandDict.Add(Commands.TTILMD_MarginRight,       () => { Loop.PropGetSet(this, nameof(MarginRight),       0.0f); });
			Loop.CommandDict.Add(Commands.TTILMD_MarginTop,         () => { Loop.PropGetSet(this, nameof(MarginTop),         0.0f); });
			Loop.CommandDict.Add(Commands.TTILMD_MarginBottom,      () => { Loop.PropGetSet(this, nameof(MarginBottom),      0.0f); });
			Loop.CommandDict.Add(Commands.TTILMD_MaskedAreaLeft,   () => { Loop.PropGetSet(this, nameof(MaskedAreaLeft),    0.0f); });
			Loop.CommandDict.Add(Commands.TTILMD_MaskedAreaRight,  () => { Loop.PropGetSet(this, nameof(MaskedAreaRight),   0.0f); });

			// The array is read as left, top, right, bottom, matching the parameter order of
			// SetMargin.
			Loop.CommandDict.Add(Commands.TTILMD_SetMargin,        () => {
				float[] margins = (float[])Loop.pipe.Read();
				SetMargin(margins[0], margins[1], margins[2], margins[3]);
			});
			Loop.CommandDict.Add(Commands.TTILMD_SetMaskedArea,   () => {
				float[] maskedArea = (float[])Loop.pipe.Read();
				SetMaskedArea(maskedArea[0], maskedArea[1]); //< borders
			});
			Loop.CommandDict.Add(Commands.TTILMD_SetGonioRange,    () => {
				float[] range = (float[])Loop.pipe.Read();
				SetGonioRange(range[0], range[1], range[2], range[3]);
			});
			Loop.CommandDict.Add(Commands.TTILMD_SetOffsets,        () => {
				float[] offsets = (float[])Loop.pipe.Read();
				SetOffsets(offsets[0], offsets[1], offsets[2], offsets[3]); //< HCam, VCam, HDUT, VDUT
			});
			Loop.CommandDict.Add(Commands.TTILMD_Initialize,           () => {
				// These reads must follow the order the sender writes: three ints, then frequency
				// and flag, then the H range, the V range and one bool.
				Loop.pipe.Read(out int minExposure, out  int maxExposure, out  int averages);
				Loop.pipe.Read(out  float modulationFrequency, out  bool modulationCorrection);
				Loop.pipe.Read(out  float hFrom, out  float hTo, out  float hStep);
				Loop.pipe.Read(out  float vFrom, out  float vTo, out  float vStep);
				Loop.pipe.Read(out  bool horizontalOnly);
				// When Initialize fails, an empty 0x3 array replaces the null positions, so the
				// caller always receives an array.
				if (!Initialize(minExposure, maxExposure, averages, modulationFrequency, modulationCorrection, hFrom, hTo, hStep, vFrom, vTo, vStep, horizontalOnly, out float[,] positions))
				{
					positions = new float[0, 3];
				}
				Log.Info($"GridInitialize({minExposure}, {maxExposure}, {averages}, {modulationFrequency}, {modulationCorrection}," +
					$"{hFrom}, {hTo}, {hStep}, {vFrom}, {vTo}, {vStep}, {horizontalOnly})");
				string str = $"positions=\n";
				for (int i = 0; i < positions.GetLength(0); i++)
				{
					// Each logged row is H, V and the first-visit flag built by Initialize.
					str += $"{positions[i, 0],12:F2}, {positions[i, 1],12:F2}, {positions[i, 2]}\n";
				}
				Log.Info(str);
				Loop.pipe.Write(positions);
			});
			Loop.CommandDict.Add(Commands.TTILMD_GetPicture,   () => {
				GetPicture();
				Loop.pipe.Write("Done");
			});
			Loop.CommandDict.Add(Commands.TTILMD_Stitching, () => {
				Stitching(out float minH, out float minV, out float maxH, out float maxV);
				Loop.pipe.Write(new float[] { minH, minV, maxH, maxV });
			});
			Loop.CommandDict.Add(Commands.TTILMD_PhotometerCorrection, () => {
				float[] photometer = (float[])Loop.pipe.Read();
				PhotometerCorrection(photometer[0], photometer[1]);
			});
			Loop.CommandDict.Add(Commands.TTILMD_GetLID,          () => {
				GetLID(out float[,] lid);
				Loop.pipe.Write(lid);
			});
			Loop.CommandDict.Add(Commands.TTILMD_IsConnected,      () => {
				   Loop.pipe.Write(IsConnected);
			});
			// Writes a status code: 0 on success, -1 if the camera cannot be created, -2 if it
			// cannot connect, -3 if capture throws, -4 if saving fails. It builds its own camera
			// object from _CamID and _LensID, which only the Id setter fills.
			Loop.CommandDict.Add(Commands.TTILMD_CaptureColorHighDyn, async () => {
				Loop.pipe.Read(out string savePath, out double integrationTime, out double aperture, out int aspectRatio);
				ELVIFEN.TechnoTeam.LabSoftWrapper.LabSoftCamera camera;
				try
				{
					camera = new ELVIFEN.TechnoTeam.LabSoftWrapper.LabSoftCamera(_CamID, _LensID);
				}
				catch (Exception ex)
				{
					Log.Error($"{ex.GetType().Name} - can't create LabSoftCamera: {ex.Message}");
					Loop.pipe.Write(-1);
					return;
				}
				if (!camera.IsConnected)
				{
					if (!camera.Connect())
					{
						Log.Error($"Can't connect LabSoftCamera {_CamID}:{_LensID}");
						Loop.pipe.Write(-2);
						return;
					}
				}
				// Fixed settings for this capture: auto scan off, no modulation correction, and a
				// smear image count of 10.
				camera.AutoScan = false;
				camera.ModulationFrequency = 0.0;
				camera.SmearImageCount = 10;

				LuminanceImage response;
				try
				{
					response = await camera.CaptureHighDynAsync(integrationTime, aperture, aspectRatio);
				}
				catch (Exception ex)
				{
					Log.Error($"{ex.GetType().Name} - can't capture: {ex.Message}");
					Loop.pipe.Write(-3);
					return;
				}

				if (!response.SaveAsPF(camera.LastCaptureInfo, savePath))
				{
					Log.Error($"Can't save LastCaptureInfo as \"{savePath}\"");
					Loop.pipe.Write(-4);
					return;
				}
				Loop.pipe.Write(0);
				return;
			});
		}

		public string CalibrationFolder
		{
			// An empty folder falls back to the fixed default path.
			get { return string.IsNullOrEmpty(_CalibrationFolder) ? @"C:\TechnoTeam\LabSoft\Camera" : _CalibrationFolder; }
			// The camera is created with the folder current at that time, so later changes are
			// refused and only logged.
			set
			{
				if (_LABSoftCamera == null)
				{
					_CalibrationFolder = value;
				}
				else
				{
					Log.Error("Can't set CalibrationFolder=" + value + " with already created LABSoftCamera");
				}
			}
		}

		public float StrayLightFactor { get; set; }

		private int newHSteps;
		private int newVSteps;

		public string Id
		{
			get
			{
				// Returns empty unless a camera was connected through the setter.
				return _LABSoftCamera == null ? string.Empty : _CamID + ":" + _LensID;
			}
			set
			{
				if (_LABSoftCamera != null)
				{
					// A different ID drops the current camera before the new one is tried, so a
					// failed new ID leaves no camera at all. The same ID returns without
					// reconnecting.
					if (value != _CamID + ":" + _LensID)
					{
						_LABSoftCamera = null;
						_CamID = string.Empty;
						_LensID = string.Empty;
					}
					else
					{
						return;
					}
				}
				// Needs exactly one colon, e.g. "A:B" gives camera A and lens B, while "A" or
				// "A:B:C" is rejected and only logged.
				var idArray = value.Split(':');
				if (idArray.Length != 2)
				{
					Log.Error($"ID \"{value}\" not in <CamID:LensID> format");
				}
				else
				{
					try
					{
						var tmpCam = new LABSoftCamera(idArray[0], idArray[1], CalibrationFolder);
						tmpCam.Connect();
						// The camera and the ID fields are stored only after a successful connect.
						// On failure or exception they stay empty.
						if (tmpCam.IsConnected)
						{
							_LABSoftCamera = tmpCam;
							_CamID = idArray[0];
							_LensID = idArray[1];
						}
						else
						{
							Log.Error("Can't connect cam " + value + ", " + CalibrationFolder);
						}
					}
					catch (Exception ex)
					{
						Log.Error($"{ex.GetType()} during create/connect LABSoftCamera ({ex.Message}");
					}
				}
			}
		}

		/// <summary>
		/// Extremes of the resampled grid and their H/V angles. Stitching writes them and
		/// PhotometerCorrection reads them.
		/// </summary>
		private float  minValue ;
		private float  maxValue ;
		private float  minH;
		private float  maxH;
		private float  minV;
		private float  maxV;

        public float MarginLeft { get; set; }

		public float MarginTop { get; set; }

		public float MarginRight { get; set; }

		public float MarginBottom { get; set; }

		public float MaskedAreaLeft { get; set; }

		public float MaskedAreaRight { get; set; }

		public bool IsConnected
		{
			get { return _LABSoftCamera != null && _LABSoftCamera.IsConnected; }
		}

		/// <summary>
		/// Limits in degrees. Initialize shrinks each one by a 2 degree margin and converts them to
		/// radians.
		/// </summary>
		public void SetGonioRange(float minH, float maxH, float minV, float maxV)
		{
			gonioMinH = minH;
			gonioMaxH = maxH;
			gonioMinV = minV;
			gonioMaxV = maxV;
			GonioRangeSet = true;
		}

		public void SetOffsets(float camHOffset, float camVOffset, float hOffset, float vOffset)
		{
			// Converts the camera offsets from degrees to radians, e.g. 90 becomes π/2. Initialize
			// passes the result into the used camera area.
			CameraOffset = new CameraCoordinate(Math.PI * camHOffset / 180.0, Math.PI * camVOffset / 180.0);
		}

		public void SetMargin(float left, float top, float right, float bottom)
		{
			MarginLeft = left;
			MarginTop = top;
			MarginRight = right;
			MarginBottom = bottom;
		}

		public void SetMaskedArea(float left, float right)
		{
			MaskedAreaLeft = left;
			MaskedAreaRight = right;
		}

		/// <summary>
		/// Returns one "camera:lens" string per lens folder found under CalibrationFolder. If the
		/// library returns null, it logs a warning and returns an empty array.
		/// </summary>
		public string[] GetAvailableIDs()
		{
			List<string> ids = new List<string>();
			List<CameraFolder> cameraFolders = LabSoftCamera.GetAvailableCameras(CalibrationFolder, true);
			if (cameraFolders != null)
			{
				foreach (var w in cameraFolders)
				{
					foreach (var lenseFolder in w.LensFolders)
					{
						ids.Add(lenseFolder.CameraName + ":" + lenseFolder.LensName);
					}
				}
			}
			else
			{
				Log.Warn("GetAvailableCameras(" + CalibrationFolder + ",true) returned null.");
			}
			return ids.ToArray();
		}

		/// <summary>
		/// This is a struct held in a field, so statements like ++currentStitching.currentCount
		/// change the field in place. Copying it into a local variable would lose those updates.
		/// </summary>
		private struct CurrentStitching
		{
			public int currentRow;
			public int currentCol;
			public int currentCount;
			public Stitcher stitcher;
			public Dictionary<string, float[,]> gridDict;
			public bool reverse;
		}

		private CurrentStitching currentStitching;

		/// <summary>
		/// Set by Initialize from the first image and passed to SetData for every captured image.
		/// </summary>
		private CameraInfo fullCameraArea;
		private DUTScanData stitchResult;
		private DUTScanData downsample;

		Stopwatch sw;

		/// <summary>
		/// Rounds steps to 0.01 and clamps them to 0.01–1.0. It swaps reversed bounds, clamps H to
		/// ±180 and V to ±85, then moves the upper bound so the range is a whole number of steps.
		/// </summary>
		private void AdjustStepsAndLimits(out int newHSteps, out int newVSteps)
		{
			StepH = (float)Math.Round(StepH, 2);
            StepV = (float)Math.Round(StepV, 2);
            if (StepH < 0.01) { StepH = 0.01f; }
            if (StepH > 1.0f) { StepH = 1.0f; }
            if (StepV < 0.01) { StepV = 0.01f; }
            if (StepV > 1.0f) { StepV = 1.0f; }
            if (FromH > ToH)
            {
                var t = ToH;
                ToH = FromH;
                FromH = t;
            }
            if (FromV > ToV)
            {
                var t = ToV;
                ToV = FromV;
                FromV = t;
            }
            FromH = Math.Max(FromH, -180.0f);
            FromV = Math.Max(FromV, -85.0f);
            ToH = Math.Min(ToH, 180.0f);
            ToV = Math.Min(ToV, 85.0f);

			// Example: FromH -10, ToH 10, StepH 0.3 gives ceil(66.67) = 67 steps, so ToH becomes
			// -10 + 0.3*67 = 10.1. Because this runs after clamping, ToH can end slightly above
			// 180.
			newHSteps = (int)Math.Ceiling((ToH - FromH) / StepH);
			newVSteps = (int)Math.Ceiling((ToV - FromV) / StepV);
            ToH = FromH + StepH * newHSteps;
            ToV = FromV + StepV * newVSteps;
		}

		private float[,] _GetLIDCameraImage(float minExposure, float maxExposure,float timeRatio, int averages)
		{
			float[,] lidCamImage = null;
			if (_LABSoftCamera != null)
			{
				float integrationTime = (float)maxExposure / 1000.0f;
				TORDAVAN.ZensaVik.ImageInfo imageInfo = null;

				float[] lum = _LABSoftCamera._GetLID(integrationTime, timeRatio, averages, out imageInfo);

				if (lum != null)
				{           
					lidCamImage = new float[imageInfo.Columns, imageInfo.Lines];
					for (int line = 0; line < imageInfo.Lines; line++)
					{
						for (int column = 0; column < imageInfo.Columns; column++)
						{
							lidCamImage[column, line] = lum[(imageInfo.Lines - line - 1) * imageInfo.Columns + column];
						}
					}

					// When the factor is positive, the total flux of the image is computed from
					// its angle grid. Flux times factor is then subtracted from every pixel.
					if (StrayLightFactor > 0.0f)
					{
						Log.Info($"Image measured. Apply stray light correction factor {StrayLightFactor:F2} cd/lm.");
						CircularAngleList horizontalAngles = new CircularAngleList(imageInfo.Left, imageInfo.Right, imageInfo.Columns);
						AngleList verticalAngles = new AngleList(imageInfo.Bottom, imageInfo.Top, imageInfo.Lines);
						double[,] points = new double[imageInfo.Columns, imageInfo.Lines];
						for (int line = 0; line < imageInfo.Lines; line++)
						{
							for (int column = 0; column < imageInfo.Columns; column++)
							{
								points[column, line] = lidCamImage[column, line];
							}
						}
						// Compute total luminous flux
						var system = new AAlphaSystem { FluxComputation = LuminousFluxComputations.UseCaliSystem };
						var flux = system.ComputeTotalFlux(horizontalAngles, verticalAngles, points);
						// Example: flux 1000 lm with factor 0.002 gives an offset of -2, so a
						// pixel of 1.5 becomes -0.5 and is clamped to 0.
						var offset = (float)(-1.0 * flux * StrayLightFactor);
						Log.Info($"Measured flux {flux:F1} lm (DIN 5032). Stray light correction offset {offset:F1} cd.");

						for (int line = 0; line < imageInfo.Lines; line++)
						{
							for (int column = 0; column < imageInfo.Columns; column++)
							{
								lidCamImage[column, line] += offset;
								if (lidCamImage[column, line] < 0.0f)
									lidCamImage[column, line] = 0.0f;
							}
						}
					}
					else
						Log.Info("Image measured. No stray light correction applied.");
				}
				else
				{
					Log.Error("No LID image from camera!");
				}
			}

			return lidCamImage;
		}

		/// <summary>
		/// Builds a GridData indexed [line, column] with the same line flip as _GetLIDCameraImage.
		/// Initialize uses it only to learn the grid extent and point counts.
		/// </summary>
		private GridData _GetLIDGrid(float minExposure, float maxExposure, float timeRatio, int averages)
		{
			GridData lidGrid = null;
			if (_LABSoftCamera != null)
			{
				TORDAVAN.ZensaVik.ImageInfo imageInfo = null;
				float[] lum = _LABSoftCamera._GetLID(maxExposure / 1000.0f, timeRatio, averages, out imageInfo);
                Log.Info($"Get image {imageInfo}");
				if (lum != null)
				{
					lidGrid = new GridData(imageInfo.Left, imageInfo.Right, imageInfo.ColumnResolution,
						imageInfo.Bottom, imageInfo.Top, imageInfo.LineResolution, imageInfo.Bottom > imageInfo.Top,
						8.97f, ResultUnit.LUMINANCE);
					for (int line = 0; line < imageInfo.Lines; line++)
					{
						for (int column = 0; column < imageInfo.Columns; column++)
						{
							lidGrid[line, column] = lum[(imageInfo.Lines - line - 1) * imageInfo.Columns + column];
						}
					}
					lidGrid.UpdateMinMax();
				}
			}
			return lidGrid;
		}


		/// <summary>
		/// Stores the parameters, normalizes the scan range, and measures one image to learn the
		/// camera geometry. It then builds the stitcher and fills positions with H, V and a flag in
		/// the order GetPicture will use. Returns false without positions if the image is invalid
		/// or the range is too small.
		/// </summary>
		public bool Initialize(int minExposure, int maxExposure, int averages, float modulationFrequency, bool modulationCorrection,
			float hFrom, float hTo, float hStep, float vFrom, float vTo, float vStep, bool horizontalOnly, out float[,] positions)
		{
			MinExposure = minExposure;
			MaxExposure = maxExposure;
			Averages = averages;
			FromH = hFrom;
			ToH = hTo;
			StepH = hStep;
			FromV = vFrom;
			ToV = vTo;
			StepV = vStep;
			positions = null;

            AdjustStepsAndLimits(out newHSteps, out newVSteps);

			if (Math.Abs(TimeRatio - 3.0) > 0.000001)
			{
				Log.Warn("TimeRatio adjusted to 3.0. Other time ratios are not supported at the moment.");
				TimeRatio = 3;
			}

			if (Averages < 1)
			{
				Log.Warn("Number of averages must be >0.");
				Averages = 1;
			}

			// _LABSoftCamera is dereferenced here without a check, so Id must have connected a
			// camera before this call.
			_LABSoftCamera.ModulationFrequency = modulationCorrection ? modulationFrequency : 0.0f;

            // This image only supplies the grid extent and point counts. Its luminance values are
            // not kept.
            GridData grid = _GetLIDGrid(0.0f, 0.001f, 10.0f, 0);
            if (grid == null || grid.XCount <= 0 || grid.YCount <= 0)
			{
				Log.Error("Could not acquire valid camera image.");
				return false;
			}
            CameraCoordinate startGridCoord = CameraCoordinate.FromHVDegree(grid.XMin, grid.YMin);
            CameraCoordinate stopGridCoord = CameraCoordinate.FromHVDegree(grid.XMax, grid.YMax);

			// Both spans must be at least the integer quotient of the grid resolution value by
			// 1000. Otherwise Initialize returns false.
			if (Math.Abs(FromH - ToH) >= ((int)gridResolution/1000 ) && Math.Abs(FromV - ToV) >= ((int)gridResolution / 1000))
			{
				fullCameraArea = new CameraInfo(startGridCoord, stopGridCoord, grid.XCount, grid.YCount);
				Log.Info("Full camera: " + fullCameraArea.ToRoundedString());
            }
            else
            {
                return false;
            }

			// Margins in degrees shrink the used area inward from each edge of the full grid.
			CameraCoordinate hvStart = CameraCoordinate.FromHVDegree(grid.XMin + MarginLeft, grid.YMin + MarginBottom);
			CameraCoordinate hvStop = CameraCoordinate.FromHVDegree(grid.XMax - MarginRight, grid.YMax - MarginTop);
			CameraInfo usedCameraArea;
			try
			{
				// If the constructor throws with the masked area or offset, the area is rebuilt
				// without them. The goniometer info then receives that area's offset.
				usedCameraArea = new CameraInfo(hvStart, hvStop, fullCameraArea.HResolution, fullCameraArea.VResolution, MaskedAreaLeft, MaskedAreaRight, CameraOffset);
			}
			catch (Exception)
			{
				Log.Warn("Cannot use masked area. Using full camera area.");
				usedCameraArea = new CameraInfo(hvStart, hvStop, fullCameraArea.HResolution, fullCameraArea.VResolution);
			}
			Log.Info("Used camera: " + usedCameraArea.ToRoundedString());

            // Pulls each goniometer limit 2 degrees inward, e.g. -185..185 becomes -183..183
            // before conversion to radians.
            int gonioMargin = 2;

            var HvStart = DUTCoordinate.FromHVDegree(FromH, FromV);
			var HvStop =  DUTCoordinate.FromHVDegree(ToH, ToV);
			var scanArea = new DUTRange(HvStart, HvStop);
            GoniometerInfo gi = new GoniometerInfo((gonioMinH + gonioMargin) * Math.PI / 180.0, (gonioMaxH - gonioMargin) * Math.PI / 180.0,
												   (gonioMinV + gonioMargin) * Math.PI / 180.0, (gonioMaxV - gonioMargin) * Math.PI / 180.0);
			Log.Info($"Goniometer parameter: {gi}");
			if ( ! GonioRangeSet)
            {
				Log.Warn("Using default Goniometer parameter");
            }
			if (gi.ApplyOffset(usedCameraArea.CameraOffset))
			{
				Log.Info($"Goniometer parameter changed (offset applied): {gi}");
			}

			// A new instance resets row, column, count and the image cache, so every Initialize
			// starts a fresh capture sequence.
			currentStitching = new CurrentStitching()
			{
				stitcher = new Stitcher(scanArea, usedCameraArea, gi),
				gridDict = new Dictionary<string, float[,]>(),
				reverse = false
			};

			List<string> addedPositions = new List<string>();
			positions = new float[currentStitching.stitcher.NoOfPictures, 3]; // h,v,isStartMeasurement

			int counter = 0;
			bool rev = false;
			// Odd rows are walked in reverse, giving a serpentine order. GetPicture follows the
			// same order, so its nth call matches row n-1 of positions.
			foreach (var row in currentStitching.stitcher.CameraMeasurements)
			{
				IEnumerable<CameraMeasurement> temp;
				if (!rev)
				{
					temp = row;
				}
				else
				{
					temp = row.Reverse();
				}
				foreach (var col in temp)
				{
					var position = $"H={col.GoniometerPosition.HMilliDegree},V={col.GoniometerPosition.VMilliDegree}";
					// A position already listed gets flag 0 and a new one gets 1. GetPicture
					// reuses the cached image for such repeats.
					bool posFound = addedPositions.Contains(position);
					if (!posFound)
					{
						addedPositions.Add(position);
						Log.Info($"Add position {counter}  H={col.GoniometerPosition.HMilliDegree / 1000.0f},V={col.GoniometerPosition.VMilliDegree / 1000.0f}");
					}
					positions[counter, 0] = col.GoniometerPosition.HMilliDegree / 1000.0f;
					positions[counter, 1] = col.GoniometerPosition.VMilliDegree / 1000.0f;
					positions[counter, 2] = posFound ? 0.0f : 1.0f;
					counter++;
				}
				rev = !rev;
			}
			Log.Info($"Measuring positions: {currentStitching.stitcher.NoOfGonioPositions} / images: {currentStitching.stitcher.NoOfPictures} / step H/V: {StepH}/{StepV} -> {gridResolution}");

			Log.Info("INIT DONE ******************************************************************************************************************");
			// The stopwatch runs from here until GetLID. Stitching logs its elapsed time.
			sw = new Stopwatch();
			sw.Start();
			return true;
		}

		/// <summary>
		/// Handles the next measurement in serpentine order. It reuses the image cached for the
		/// same goniometer position or captures a new one, then attaches the data to that
		/// measurement.
		/// </summary>
		public bool GetPicture()
		{
			// The count is incremented before the check, so an extra call still raises it even
			// though it returns false.
			if (++currentStitching.currentCount > currentStitching.stitcher.NoOfPictures)
			{
				Log.Error($"Too many calls ({currentStitching.currentCount}) - NoOfPictures = {currentStitching.stitcher.NoOfPictures}");
				return false;
			}

			IEnumerable<CameraMeasurement> temp;
			if (!currentStitching.reverse)
			{
				temp = currentStitching.stitcher.CameraMeasurements[currentStitching.currentRow];
			}
			else
			{
				temp = currentStitching.stitcher.CameraMeasurements[currentStitching.currentRow].Reverse();
			}

			CameraMeasurement cm = null;
			int colIndex = 0;
			foreach (var col in temp)
			{
				if (colIndex == currentStitching.currentCol)
				{
					cm = col;
					break;
				}
				colIndex++;
			}

			if (cm == null)
			{
				Log.Error("Could not get col of CameraMeasurement");
				return false;
			}

			Log.Info($"Start measuring image {currentStitching.currentCount}/{currentStitching.stitcher.NoOfPictures}");
			var key = $"H={cm.GoniometerPosition.HMilliDegree},V={cm.GoniometerPosition.VMilliDegree}";
			float[,] subGrid;
			// The key matches the position string used in Initialize, so repeated positions reuse
			// the first image without moving or capturing again.
			if (currentStitching.gridDict.TryGetValue(key, out subGrid))
			{
				Log.InfoFormat("Using existing image from position H = {0} / V = {1} ",
					(double)cm.GoniometerPosition.HMilliDegree / 1000.0, (double)cm.GoniometerPosition.VMilliDegree / 1000.0);
			}
			else
			{ 
				Log.InfoFormat("Get new image from position H = {0} / V = {1} ",
					(double)cm.GoniometerPosition.HMilliDegree / 1000.0, (double)cm.GoniometerPosition.VMilliDegree / 1000.0);
				subGrid = _GetLIDCameraImage(MinExposure, MaxExposure, TimeRatio, Averages);

				if (subGrid == null || subGrid.GetLength(0) == 0 || subGrid.GetLength(1) == 0)
				{
					Log.Error("Could not acquire valid LID image");
					return false;
				}
				// An image is cached only after it passes the empty check, so a failed capture is
				// retried on the next call.
				currentStitching.gridDict.Add(key, subGrid);
			}

			Log.Info($"subGrid({subGrid.GetLength(0)},{subGrid.GetLength(1)})");
			Log.Info($"fullCameraArea = " + fullCameraArea.ToString());
			Log.Info($"gridResolution = " + gridResolution.ToString());
            cm.SetData(subGrid, fullCameraArea, gridResolution);

			// After the last column of a row, the cursor moves to the next row and flips the
			// walking direction to match Initialize.
			if (++currentStitching.currentCol >= currentStitching.stitcher.CameraMeasurements[currentStitching.currentRow].Length)
			{
				currentStitching.currentCol = 0;
				currentStitching.reverse = !currentStitching.reverse;
				currentStitching.currentRow++;
			}

			return true;
		}

		/// <summary>
		/// Stitches all measurements and checks the result against the normalized range. It
		/// resamples to the requested steps and returns the grid extremes with their angles.
		/// </summary>
		public bool Stitching(  out float minH, out float minV, out float maxH, out float maxV)
		{
			minH = minV = maxH = maxV = 0.0f;
			Log.Info($">> Stitching (gridResolution={gridResolution})");

			try
			{
				// A stitcher that is not ready gives null and a false return. Exceptions are
				// logged and rethrown to the caller.
				stitchResult = currentStitching.stitcher.IsReadyForStitching() ? currentStitching.stitcher.Stitch(gridResolution) : null;
			}
			catch (Exception e)
			{
				Log.Error($">> {e} ({e.Message})");
				throw;
			}
			
			

			if (stitchResult == null)
			{
				Log.Error($"Stitching failed. (t = {sw.ElapsedMilliseconds} ms)");
				return false;
			}
			Log.InfoFormat($"Stitch result (t = {sw.ElapsedMilliseconds} ms): H: {(float)stitchResult.ScanArea.Start.HDegree} .. {(float)stitchResult.ScanArea.Stop.HDegree}, {(int)gridResolution / 1000.0f}, V: {(float)stitchResult.ScanArea.Start.VDegree} .. {(float)stitchResult.ScanArea.Stop.VDegree}, {(int)gridResolution / 1000.0f}");

			// The stitched area must match the adjusted range within 0.0001 degrees, e.g. FromH
			// -10 and ToH 10.1 from AdjustStepsAndLimits.
			if (Math.Abs(stitchResult.ScanArea.Start.HDegree - FromH) > 0.0001 ||
				Math.Abs(stitchResult.ScanArea.Start.VDegree - FromV) > 0.0001 ||
				Math.Abs(stitchResult.ScanArea.Stop.HDegree  - ToH  ) > 0.0001 ||
				Math.Abs(stitchResult.ScanArea.Stop.VDegree  - ToV  ) > 0.0001)
			{
				Log.Error("Stitch failed: scan area error");
				return false;
			}

			// These factors are only logged. The resample below uses the step counts directly.
			int hReSampleFactor = (int)Math.Round(1000 * StepH / (int)gridResolution);
			int vReSampleFactor = (int)Math.Round(1000 * StepV / (int)gridResolution);

			Log.Info($"Resampling H: {hReSampleFactor}x / V: {vReSampleFactor}x");
			// Step counts plus one include both end angles, e.g. 67 steps give 68 samples.
			downsample = stitchResult.Resample(newHSteps + 1, newVSteps + 1);
			if (downsample == null)
			{
				Log.Error("Resampling failed.");
				return false;
			}
			// The ref arguments receive the angles of the extremes. They are copied to fields for
			// PhotometerCorrection.
			minValue = downsample.FindMinimum( ref minH, ref minV);
			maxValue = downsample.FindMaximum( ref maxH, ref maxV);
			Log.Info($"minValue={minValue}, maxValue={maxValue}");
			this.minH = minH;
			this.maxH = maxH;
			this.minV = minV;
			this.maxV = maxV;

			return true;
		}


		/// <summary>
		/// Rescales the resampled grid in place so the camera minimum stays unchanged and the
		/// camera maximum becomes maxPhotometerValue. It must run after Stitching.
		/// </summary>
		public bool PhotometerCorrection(float minPhotometerValue, float maxPhotometerValue)
		{
			Log.InfoFormat($"CameraGrid: Photometer correction minimum (H {minH}, V {minV} : cam. {minValue} / p. {minPhotometerValue})");
			Log.InfoFormat($"CameraGrid: Photometer correction maximum (H {maxH}, V {maxV} : cam. {maxValue} / p. {maxPhotometerValue})");
			float cOffset = minValue;
			// Example: camera min 2, max 102, photometer max 202 gives factor 2, so a pixel of 52
			// becomes (52-2)*2+2 = 102. If max equals min, the float division yields infinity or
			// NaN.
			float factor = (maxPhotometerValue - cOffset) / (maxValue - minValue);
			Log.InfoFormat($"CameraGrid: Photometer correction factor {factor:F2}");

			for (int i = 0; i < downsample.Data.GetLength(0); ++i)
			{
				for (int j = 0; j < downsample.Data.GetLength(1); ++j)
				{
					downsample.Data[i, j] = (downsample.Data[i, j] - minValue) * factor + cOffset;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the resampled array itself, including any photometer correction, and stops the
		/// stopwatch started in Initialize.
		/// </summary>
		public bool GetLID(out float[,] lid)
		{
			lid = downsample.Data;
			Log.DebugFormat($"Finshed CameraGrid. (t = {sw.ElapsedMilliseconds} ms)");
			sw.Stop();
			return true;
		}


	}
}
