/*
 * Measures or simulates a headlamp's luminous intensity distribution from one camera image of a
 * screen. Execute chooses between a simulation, which reads a stored luminance image, and a
 * measurement, which captures an HDR image from the camera. Both paths find the enclosing
 * GOCLMeasurement and make the camera the goniometer's measure device. They then derive wall
 * distance and offsets from the headlamp position, build HeadlampCalibration, pass the image
 * through the L2I pipeline and store the result with SetGridData. Both set the process-wide
 * L2I.SaveImages and L2I.Multithreading flags, and every return goes through StopExecuting. Only
 * the measurement path polls for abort and reports progress phases.
 */
using log4net;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Operators;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.IO;
using ELVIFEN.L2I;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.Mathnet.Spatial;
using ELVIFEN.Tools.Math;
using Tools.Math.Ranges;
using ELVIFEN.OpenCVSharp;
using MathNet.Spatial.Euclidean;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.GOCL;
using TORDAVAN.UserClient.Logicals;
using VELNENEX.Core;
using OpenCvSharp;
using System;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	///  screen commands
	/// </summary>
	public class ScreenImage : ScreenArea
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// settings for simulation
		/// </summary>
		private float _simulationAngle;
		/// <summary>
		/// ExecuteSimulation subtracts both offsets from the computed wall offsets before it
		/// generates HeadlampCalibration, and it flips the sign of the X difference.
		/// </summary>
		private double _simulationOffsetX;
		private double _simulationOffsetY;

		/// <summary> standard constructor, call's base constructor</summary>
		public ScreenImage(VELNENEX.Core.IComplexProperty parent)
			: base(parent)
		{
		}
		/// <summary>
		/// Passed as the first argument of DSSystem.ComputeWallOffsetDistance in ExecuteSimulation,
		/// where ExecuteMeasurement passes 0.
		/// </summary>
		public float SimulationAngle { get => _simulationAngle; set => _simulationAngle = value; }
		public double SimulationOffsetX { get => _simulationOffsetX; set => _simulationOffsetX = value; }
		public double SimulationOffsetY { get => _simulationOffsetY; set => _simulationOffsetY = value; }


		/// <summary>
		/// Hides the base class ID. _ClassIDString is a const, so it already has its value when
		/// this static field is initialised, even though it is declared below.
		/// </summary>
		public static readonly new VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
		public const string _ClassIDString = "2f82b009-b3b0-4bb8-8eb7-38d496896ebc";

		/// <summary>
		/// execution of screenimage
		/// if SimulateMeasurement is set, a predefined imagefilename is taken
		/// instead of measuring with the goniometer
		/// </summary>
		/// <param name="labor">laboratory object</param>
		public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
		{
			if (SimulateMeasurement)
			{
				// The file named by SimulationCameraImageFilename takes the place of a camera
				// capture.
				return ExecuteSimulation(labor, SimulationCameraImageFilename);
			}
			else
			{
				return ExecuteMeasurement(labor);
			}
		}

		/// <summary>
		/// Follows the measurement flow without a camera device and without abort checks. The wall
		/// parameters come from SimulationAngle, a fixed headlamp distance and the simulation
		/// offsets, and HeadlampCalibration is regenerated on every run. Errors from loading or
		/// processing the image are logged, and the method still returns through StopExecuting.
		/// </summary>
		public VELNENEX.Core.ObjectID ExecuteSimulation(ILaboratory labor, string cameraimagefilename)
		{
			//characteristic system of headlamp
			ISystemOfPlanes characteristicSystem = new VHSystem();

			if (!StartExecuting(labor))
			{
				return StopExecuting(labor);
			}
			GOCLMeasurement parent = _FindParent<GOCLMeasurement>();
			if (parent == null)
			{
				Log.Warn("No parent OGCLMeasurement found!");
				return StopExecuting(labor);
			}
			// The goniometer is needed to switch the measure device and to supply the Scope that
			// SetGridData uses.
			ILaborGoniometer laborGon = labor as ILaborGoniometer;
			if(laborGon == null)
			{
				Log.ErrorFormat("No goniometer found.");
				m_ExecuteState = CommandState.csError;
				return StopExecuting(labor);
			}
			VELNENEX.Core.ObjectID savedAccessorLDev = VELNENEX.Core.ObjectID.Null;
			if (laborGon != null)
			{
				savedAccessorLDev = laborGon.LogicalDevice;
				//needed during measurement
				laborGon._SetMeasureDevice(Camera, VELNENEX.Core.ObjectID.Null);
			}
			float vehicleAngularOffset = 0.0f; //correct for vehicle offset		
			Data.Vehicle vehicle = (Data.Vehicle)parent._Repository.TryGet<Vehicle>(parent.Vehicle);
			// Without a vehicle the angular offset stays 0.
			if (vehicle != null)
			{ 
				vehicleAngularOffset = (float)vehicle.CarAngularOffset;
			}
			float vOffsetAngle = -vehicleAngularOffset; //compensate for vehicle offset

			FloatRange hrange = HRange;
			FloatRange vrange = VRange;

			// Calibrations are checked once before HeadlampCalibration is regenerated and again
			// after it.
			if (!CheckCalibrations(_Application, true))
			{
				return StopExecuting(labor);
			}

			//--------get position of center of the cutoff line wrt 
			//--------pitching axis of aimed headlamp
			float M = 0.0f;
			float hOffset = 0.0f;
			float vOffset = 0.0f;
			GetCurrenHeadlampPosition(parent, out M, out hOffset, out vOffset);
			// Fixed in simulation; ExecuteMeasurement takes this distance from the camera's
			// TestDistance.
			float headlampDistance = 26.368f;
			double wallOffsetX = 0.0;
			double wallOffsetY = 0.0;
			double wallDistance = 0.0;

			// These are static L2I switches, so setting them changes processing for every user of
			// L2I in the process, not only this command.
			ELVIFEN.L2I.L2I.SaveImages = false;
			ELVIFEN.L2I.L2I.Multithreading = true;

			DSSystem.ComputeWallOffsetDistance(
				SimulationAngle,
				vehicleAngularOffset,
				M,
				hOffset,
				vOffset,
				headlampDistance,
				out wallDistance,
				out wallOffsetX,
				out wallOffsetY
			);

			Log.Info("Computing HeadlampCalibration");
			// Example: SimulationOffsetX 0.5 with wallOffsetX 0.2 gives -0.3, and
			// SimulationOffsetY 0.5 with wallOffsetY 0.2 gives 0.3.
			HeadlampCalibration = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(ScreenCalibration,
				(float)wallDistance,
				(float)angularresolution,
				-(float)(SimulationOffsetX - wallOffsetX),
				(float)(SimulationOffsetY - wallOffsetY),
				true,
				false
						);


			ELVIFEN.L2I.L2I.SaveImages = false;
			if (!CheckCalibrations(_Application, true))
			{
				return StopExecuting(labor);
			}

			LuminanceImage cameraimage = null;

			try
			{
				var imagefile = ILuminanceImageFileHelper.FromFile(cameraimagefilename);

				cameraimage = imagefile.LuminanceImage;

				Log.Info("Processing luminance image");

				ELVIFEN.L2I.L2I.Multithreading = true;

				Log.Info("Processing LuminanceImage");
				Mat proc_result = ELVIFEN.L2I.L2I.ProcessLuminanceImage(cameraimage, CameraCalibration, ScreenCalibration, HeadlampCalibration, PhotometryCalibration, characteristicSystem, SaveImages);

				// Unlike the measurement path, this distribution is stored without vehicle
				// rotation, regridding or smoothing.
				IntensityDistribution raw = ELVIFEN.L2I.L2I.Mat2Distribution(proc_result, HeadlampCalibration, characteristicSystem);

				if (!SetGridData(raw, laborGon.Scope))
				{
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}
			}
			catch(Exception exc)
			{
				Log.Error(exc.Message, exc);
			}
			return StopExecuting(labor);
		}

		/// <summary>
		/// Runs the camera measurement as a sequence of phases reported through _UpdateTime. It
		/// checks _AbortCommand before each long step and ends as csAbort when that returns true.
		/// HeadlampCalibration is kept between runs and is regenerated only when the rounded wall
		/// parameters change. After processing, the distribution is rotated by the vehicle offset,
		/// regridded to the configured V/H range and smoothed for the photometer head size when
		/// needed.
		/// </summary>
		public VELNENEX.Core.ObjectID ExecuteMeasurement(ILaboratory labor)
		{
			//characteristic system of headlamp
			ISystemOfPlanes characteristicSystem = new VHSystem();

			if (!StartExecuting(labor))
			{
				return StopExecuting(labor);
			}
			Measurement measurement = _Parent as Measurement;
			GOCLMeasurement parent = _FindParent<GOCLMeasurement>();
			if (parent == null)
			{
				// When this command sits inside a Program rather than directly under the
				// measurement, the search continues from that program. The exact type comparison
				// means subclasses of Program are not followed.
				VELNENEX.Core.Object parentObject = ((VELNENEX.Core.IComplexProperty)_Repository.BaseRepository.TryGetObject(Parent)).ObjectValue;
				if (parentObject != null)
				{
					if (parentObject.GetType() == typeof(Program))
					{
						Log.Info("parent GOCLMeasurement found in parent program");
						Program program = parentObject as Program;
						parent = program._FindParent<GOCLMeasurement>();
					}
				}
			}
			if(parent == null)
			{
				Log.Warn("No parent OGCLMeasurement found!");
				return StopExecuting(labor);
			}

			VELNENEX.Core.ObjectID savedAccessorLDev = VELNENEX.Core.ObjectID.Null;
			try
			{
				ILaborGoniometer laborGon = labor as ILaborGoniometer;
				if (laborGon == null)
				{
					Log.ErrorFormat("No goniometer found.");
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}

				// Progress is reported as the current phase against ScreenImagePhase.Final.
				laborGon._UpdateTime((int)ScreenImagePhase.Start, (int)ScreenImagePhase.Final);

				if (laborGon != null)
				{
					savedAccessorLDev = laborGon.LogicalDevice;
					//needed during measurement
					EnsureCameraNotNull();
					laborGon._SetMeasureDevice(Camera, VELNENEX.Core.ObjectID.Null);
				}
				// Abort is polled before each long step, and any hit ends the command as csAbort.
				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}

				ICameraDevice cameraacc = GetCamera(labor, Camera);
				if (cameraacc == null)
				{
					Log.Error(string.Format("Cannot connect to camera {0}", cameraacc));
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}
				float vehicleAngularOffset = 0.0f; //correct for vehicle offset		
				Data.Vehicle vehicle = (Data.Vehicle)parent._Repository.TryGet<Vehicle>(parent.Vehicle);
				if (vehicle != null)
				{
					vehicleAngularOffset = (float)vehicle.CarAngularOffset;
				}
				float vehicleOffset = cameraacc.OffsetCH;
				float vOffsetAngle = cameraacc.OffsetCH - vehicleAngularOffset;


				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}
				Tools.General.Result r = laborGon._GetActualPosition();
				// The explicit cast throws if another Result type comes back, and the catch below
				// turns that into csError.
				ResultPosition result = (ResultPosition)r;
				float pVBeginCB = (float)result.X;

				laborGon._UpdateTime((int)ScreenImagePhase.SetupCamera, (int)ScreenImagePhase.Final);

				// This first check runs with false, before HeadlampCalibration may be regenerated.
				// The check with true follows after it.
				if (!CheckCalibrations(_Application, false))
				{
					Log.Warn("CheckCalibrations failed");
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}

				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}

				float M = 0.0f;
				float hOffset = 0.0f;
				float vOffset = 0.0f;
				GetCurrenHeadlampPosition(parent, out M, out hOffset, out vOffset);
				float headlampDistance = cameraacc.TestDistance;


				// The vehicle angle is applied here by rotating the headlamp offset into the car
				// system. ComputeWallOffsetDistance below therefore receives 0 for both angles,
				// and vOffset is passed unrotated as c.
				Point2D headlampOffset = new Point2D(M, hOffset);
				Point2D offsetInCarSystem = headlampOffset.Rotate(vehicleAngularOffset);
				double hVehicleOffset = offsetInCarSystem.X;
				double vVehicleOffset = offsetInCarSystem.Y;

				double c = vOffset;
				Log.Info($"GOCLLite-Parameters a={hVehicleOffset}, b={vVehicleOffset}, c={c}");

				//ComputeWallOffsets (for vehicle angle 0)

				DSSystem.ComputeWallOffsetDistance(
					0,
					0,
					hVehicleOffset,
					vVehicleOffset,
					c,
					headlampDistance,
					out double wallDistance,
					out double wallOffsetX,
					out double wallOffsetY
					);

				// Rounding to 4 places before the 1E-4 comparison stops tiny float differences
				// from forcing a rebuild. For example, a new wall offset of 0.12341 becomes 0.1234
				// and matches a cached 0.1234.
				wallDistance = Rounding.Round(wallDistance, 4);
				wallOffsetX = Rounding.Round(wallOffsetX, 4);
				wallOffsetY = Rounding.Round(wallOffsetY, 4);

				bool changedParameters = false;

				if (HeadlampCalibration != null)
				{
					if (!Rounding.IsCloseTo(HeadlampCalibration.WallOffsetX, wallOffsetX, 1E-4))
					{ changedParameters = true; }
					if (!Rounding.IsCloseTo(HeadlampCalibration.WallOffsetY, wallOffsetY, 1E-4))
					{ changedParameters = true; }
					if (!Rounding.IsCloseTo(HeadlampCalibration.WallDistance, wallDistance, 1E-4))
					{ changedParameters = true; }
				}
				else
				{
					// With no cached calibration, one must be generated.
					changedParameters = true;
				}

				if (changedParameters)
				{
					Log.Info("Recalculating HeadlampCalibration");
					// The computed offsets are used directly here, whereas the simulation shifts
					// them by the simulation offsets.
					HeadlampCalibration = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(ScreenCalibration,
						(float)wallDistance,
						(float)angularresolution,
						(float)wallOffsetX,
						(float)wallOffsetY,
						false,
						true);
				}

				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}
				if (!CheckCalibrations(_Application, true))
				{
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}

				laborGon._UpdateTime((int)ScreenImagePhase.PerformMeasurement, (int)ScreenImagePhase.Final);

				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}
				// The HDR capture uses the command's MaxExposure, TimeRatio and Averages, and a
				// null image ends the command as csError.
				LuminanceImage cameraimage = cameraacc.CaptureHDRLuminanceImage (MaxExposure, TimeRatio, Averages);

				if (cameraimage == null)
				{
					Log.Warn("cameraimage==null");
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}



				laborGon._UpdateTime((int)ScreenImagePhase.FinishMeasurement, (int)ScreenImagePhase.Final);

				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}

				// Waits for HeadlampCalibration before L2I uses it; the camera capture above runs
				// before this wait.
				HeadlampCalibration.WaitForComputation();
				Log.Info("Processing luminance image");
				ELVIFEN.L2I.L2I.SaveImages = false;
				ELVIFEN.L2I.L2I.Multithreading = true;

				Mat proc_result = null;
				IntensityDistribution raw = null;
				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}
				proc_result = ELVIFEN.L2I.L2I.ProcessLuminanceImage(cameraimage, CameraCalibration, ScreenCalibration, HeadlampCalibration, PhotometryCalibration, characteristicSystem, SaveImages);

				if (proc_result == null)
				{
					Log.Warn("proc_result==null");
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}

				if (laborGon._AbortCommand())
				{
					m_ExecuteState = CommandState.csAbort;
					return StopExecuting(labor);
				}

				raw = ELVIFEN.L2I.L2I.Mat2Distribution(proc_result, HeadlampCalibration, characteristicSystem);

				if (raw == null)
				{
					Log.Warn("raw==null");
					m_ExecuteState = CommandState.csError;
					return StopExecuting(labor);
				}

				Log.Info("Rotating resulting intensity distribution");
				// Only the polar angles are shifted by vehicleAngularOffset. Azimuths and
				// intensities are carried over into a new distribution.
				raw = new IntensityDistribution(raw.CoordinateSystem, raw.AzimuthAngles, RotateAngleList(raw.PolarAngles, vehicleAngularOffset), raw.DIntensities, true);

				// Resampled to the command's V and H from, to and step values.
				IntensityDistribution final = SetIntensityDistributionFormat(raw, FromV, ToV, StepV, FromH, ToH, StepH);

				// Smoothing applies only when the photometer head is larger than one angular step.
				// The ratio is cast to int, so a 0.5° head at 0.25° resolution gives a width of 2.
				if (PhotometerHeadSizeInDegree > HeadlampCalibration.AngularResolution)
				{
					Log.Info($"PhotometerheadCorrection with {PhotometerHeadSizeInDegree}°");
					double ratio = (PhotometerHeadSizeInDegree / HeadlampCalibration.AngularResolution);
					IntensityDistribution smoothed = SmoothingOperators.PhotometerSmoothing(final, (int)ratio);
					final = smoothed;
				}

				if (final != null)
				{
					laborGon._UpdateTime((int)ScreenImagePhase.Final, (int)ScreenImagePhase.Final);

					if (laborGon._AbortCommand())
					{
						m_ExecuteState = CommandState.csAbort;
						return StopExecuting(labor);
					}
					if (!SetGridData(final, laborGon.Scope))
					{
						m_ExecuteState = CommandState.csError;
						return StopExecuting(labor);
					}
					// csDone is set only after SetGridData succeeds.
					m_ExecuteState = CommandState.csDone;
				}
				else
				{
					Log.Warn("IntensityDistribution is null");
				}
				Log.Info("ScreenImage completed");

				// The saved device is restored on the normal path and after an exception; early
				// returns leave the camera set as measure device.
				if (laborGon != null && savedAccessorLDev != VELNENEX.Core.ObjectID.Null)
				{
					Log.Info($"Resetting logical device to {savedAccessorLDev}");
					laborGon._SetMeasureDevice(savedAccessorLDev, VELNENEX.Core.ObjectID.Null);
				}
				return StopExecuting(labor);
			}
			catch (System.Exception exc)
			{
				// Any exception, including a failed cast above, ends the command as csError. The
				// measure device is restored when one was saved.
				Log.Error(exc.Message, exc);
				m_ExecuteState = CommandState.csError;
				if (labor is ILaborGoniometer laborGon && savedAccessorLDev != VELNENEX.Core.ObjectID.Null)
					laborGon._SetMeasureDevice(savedAccessorLDev, VELNENEX.Core.ObjectID.Null);
				return StopExecuting(labor);
			}
		}
	}
}
