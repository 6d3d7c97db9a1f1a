/*
 * Runs one flicker measurement as a repository-backed command. Execute claims the laboratory,
 * finds the flicker unit, sets range and sampling, measures under the chosen regulation and stores
 * the result objects in FlickerResults. The regulation ID picks one of three paths. ENERGY STAR
 * and IEC 63158 take one capture and evaluate it per flicker unit. IEC 61547 steps the supply
 * through a table of voltage modulations and builds one total result per unit, with one partial
 * result per step. Preparation writes SamplingRate and FlickerOversampling, which the result code
 * reads back, and ValidateInput checks and completes the arguments before a run.
 */
using log4net;
using ELVIFEN.Tools.Math;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.InputValidation;
using VELNENEX.Core;
using VELNENEX.IO.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tools.General;
using Tools.Lighting.Flicker;
using Tools.Lighting.SignalProcessing;
using Tools.Math.Ranges;
using FloatComparer = Tools.Math.FloatComparer;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// A MeasureCommand whose settings and results are repository properties declared further down.
	/// Execute returns whatever StopExecuting returns, while Status and m_ExecuteState carry the
	/// outcome of the run.
	/// </summary>
	public class FlickerCommand : MeasureCommand, VELNENEX.Reports.IIteration
	{
		#region Constructor
		/// <summary>
		/// One log4net logger for the class, named after the declaring type found through
		/// reflection.
		/// </summary>
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Unique class ID of the Flicker command as string.
		/// </summary>
		public const string _ClassIDString = "bfc8c548-4904-4279-be5a-f3e8b0006af7";

		/// <summary>
		/// Unique class ID to identify objects of type Flicker command.
		/// </summary>
		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("bfc8c548-4904-4279-be5a-f3e8b0006af7");

		/// <summary>
		/// The master clock frequency of the flicker unit in Hz
		/// </summary>
		private const float MasterClockFrequency = 60000000.0f;

		/// <summary>
		/// The measurement time in seconds used for IEC 61547 measurements.
		/// </summary>
		private const int IEC61547MeasureDurationSeconds = 180;

		/// <summary>
		/// Set from the laboratory at the start of each Execute and used for every later device
		/// call. It is null when the laboratory does not implement ILaborMeasurement, because it is
		/// assigned with 'as'.
		/// </summary>
		private TORDAVAN.UserClient.Devices.ILaborMeasurement _flickerLab;
		/// <summary>
		/// Flicker unit found by PrepareLaboratory in the repository dictionary and later handed to
		/// AutoAdjustOversampling as its argument.
		/// </summary>
		private VELNENEX.IO.Classes.LogicalDevice _flickerUnit;
		#endregion
		#region Constructor
		/// <summary>
		/// standard constructor
		/// </summary>
		public FlickerCommand(VELNENEX.Core.IComplexProperty parent) : base(parent)
		{ }
		#endregion
		#region SetDefaults
		public override void _Creating(VELNENEX.Core.ComplexValue._CreateReason reason)
		{
			base._Creating(reason);
			// Defaults are written only for objects not created by import, so imported commands
			// keep their stored oversampling and range.
			if (reason != VELNENEX.Core.ComplexValue._CreateReason.Import)
			{
				// The IEC 63158 default of 8x is applied to every new command whatever its
				// regulation. PrepareFlickerDevice later maps it to a sampling rate.
				FlickerOversampling = _iec63158DefaultOversampling;
				FlickerRange = TORDAVAN.UserClient.Datatypes.FlickerRange.RangeAuto;
			}
		}

		/// <summary>
		/// Fallback pair used when an IEC regulation's oversampling multiplier is not 1, 2, 4, 8,
		/// 16 or 32. The IEC 63158 pair below holds the same values.
		/// </summary>
		private readonly VELNENEX.Core.ObjectID _iec61547DefaultSamplingRate = FlickerSamplingRates.SamplingRates.Rate131;
		private readonly VELNENEX.Core.ObjectID _iec61547DefaultOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling8x;
		private readonly VELNENEX.Core.ObjectID _iec63158DefaultSamplingRate = FlickerSamplingRates.SamplingRates.Rate131;
		private readonly VELNENEX.Core.ObjectID _iec63158DefaultOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling8x;

		// IEC61547 fluctuation in percent
		private readonly float[] _fluctuation120V50Hz = new float[] { 1.045f, 0.844f, 0.353f, 0.545f, 3.426f };
		/// <summary>
		/// Each fluctuation table lines up by index with CPM50Hz or CPM60Hz, so entry i is used
		/// with changes-per-minute value i. For example, 230 V at 50 Hz pairs 39 with 0.894 % and
		/// 4000 with 2.343 %.
		/// </summary>
		private readonly float[] _fluctuation120V60Hz = new float[] { 1.04f, 0.844f, 0.353f, 0.548f, 4.837f };
		private readonly float[] _fluctuation230V50Hz = new float[] { 0.894f, 0.722f, 0.275f, 0.407f, 2.343f };
		private readonly float[] _fluctuation230V60Hz = new float[] { 0.895f, 0.723f, 0.275f, 0.409f, 3.263f };
		#endregion
		#region Execute
		#region Measure
		/// <summary>
		/// Make Flicker measurement
		/// </summary>
		public override VELNENEX.Core.ObjectID Execute(TORDAVAN.UserClient.Devices.ILaboratory labor)
		{
			Log.Info("Start FlickerCommand");

			// Old results are cleared and Status is zeroed first, so a run that fails early leaves
			// nothing from the previous run behind.
			ResetResults();
			Status = 0;

			_flickerLab = labor as TORDAVAN.UserClient.Devices.ILaborMeasurement;

			int status;
			// A nonzero status from any stage goes to ErrorExecuting. It records the code in
			// Status, marks the command as errored and still calls StopExecuting.
			status = PrepareLaboratory();
			if (status != 0)
				return ErrorExecuting(_flickerLab, status);

			status = PrepareFlickerDevice();
			if (status != 0)
			{
				// Ranging is the first step of device preparation and may already have set a fixed
				// range, so auto range is restored before giving up.
				SetAutoRange();
				return ErrorExecuting(_flickerLab, status);
			}

			try
			{
				// Dispatch on the regulation GUID. Each measuring method returns 0 or an error
				// code; an unknown regulation or any exception becomes -1, so the cleanup below
				// always runs.
				if (Regulation.ObjectGUID.Equals(FlickerRegulation.EnergyStarRegulation.ToGuid()))
				{
					status = MeasureFlickerEnergyStar();
				}
				else if (Regulation.ObjectGUID.Equals(FlickerRegulation.IEC61547Regulation.ToGuid()))
				{
					status = MeasureFlickerIEC61547();
				}
				else if (Regulation.ObjectGUID.Equals(FlickerRegulation.IEC63158Regulation.ToGuid()))
				{
					status = MeasureFlickerIEC63158();
				}
				else
				{
					Log.Error("Unknown regulation.");
					status = -1;
				}
			}
			catch (Exception e)
			{
				Log.Error("Measure flicker failed. Unknown error: " + e);
				status = -1;
			}


			// Only IEC 61547 modulates the supply. The modulation is switched off here even after
			// a failed measurement, and a failure to switch it off is only logged.
			if (Regulation.ObjectGUID.Equals(FlickerRegulation.IEC61547Regulation.ToGuid()))
				StopVoltageFluctuation();

			// Auto range is restored on success and on failure alike.
			SetAutoRange();

			if (status != 0)
			{
				// Results from a failed run are thrown away, including IEC 61547 totals that
				// earlier steps already appended.
				ResetResults();
				return ErrorExecuting(_flickerLab, status);
			}

			// An abort detected during IEC 61547 returns status 0 with csAbort set. That state is
			// kept here instead of being overwritten with csDone.
			if (m_ExecuteState != TORDAVAN.UserClient.Datatypes.CommandState.csAbort)
				m_ExecuteState = TORDAVAN.UserClient.Datatypes.CommandState.csDone;

			Log.Info("Stop measurement");
			return StopExecuting(_flickerLab);
		}
		#endregion

		#region Prepare measurement
		/// <summary>
		/// Claims the laboratory, finds the flicker unit and registers it as the laboratory's
		/// measure device for this command. Returns 0, or -1 at the first step that fails.
		/// </summary>
		private int PrepareLaboratory()
		{
			if (!StartExecuting(_flickerLab))
				return -1;

			var aCompositeDevice = _flickerLab as VELNENEX.IO.Classes.CompositeDevice;
			// Only a laboratory that is a CompositeDevice is checked for being open; other
			// implementations skip this check.
			if ((aCompositeDevice != null) && (!aCompositeDevice.IsOpen()))
			{
				Log.Error("Laboratory not open.");
				return -1;
			}

			// measurement device settings
			var dict = _Repository.TryGet<VELNENEX.Core.Dictionary>(_Repository.Root);
			// Looks up the dotted path in the repository root dictionary, splitting on '.'.
			// Anything that is not a LogicalDevice counts as not found.
			_flickerUnit = dict._Find("ObmeLix.System.Hardware.Flicker-Unit", '.', false) as VELNENEX.IO.Classes.LogicalDevice;
			if (_flickerUnit == null)
			{
				Log.Error("No flicker unit found.");
				return -1;
			}

			// Binds the flicker unit to this command's ID. IsValid below then confirms that the
			// laboratory accepted the binding.
			if (!_flickerLab._SetMeasureDevice(_flickerUnit.ObjectID, this.ObjectID))
			{
				Log.Error("Could not set measure device.");
				return -1;
			}

			if (!_flickerLab.MeasureDevice.IsValid())
			{
				Log.Error("Could not set valid measure device.");
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Sets the range, turns the oversampling setting into a device sampling rate and pushes
		/// both to the device. The multiplier is 2 raised to the oversampling's DeviceSetting, so
		/// DeviceSetting 3 gives 8, which selects Rate131 in every branch.
		/// </summary>
		private int PrepareFlickerDevice()
		{
			// check range
			if (!Ranging())
			{
				Log.Error("Ranging failed.");
				return -1;
			}

			int status = 0;
			// Each multiplier from 1 to 32 selects its own sampling-rate entry. Any other value,
			// such as 64, falls to the regulation's default branch.
			int multiplier = (int)Math.Pow(2, _Repository.TryGet<TORDAVAN.UserClient.Datatypes.FlickerOversampling>(FlickerOversampling).DeviceSetting);

			// For both IEC regulations an unmatched multiplier is replaced by the fixed 8x /
			// Rate131 pair. FlickerOversampling is rewritten as well, so later rate calculations
			// and stored results see the value actually used.
			if (Regulation.ObjectGUID.Equals(FlickerRegulation.IEC61547Regulation.ToGuid()))
			{
				// IEC61547 only needs one resolution
				if (multiplier == 1)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate016;
				else if (multiplier == 2)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate032;
				else if (multiplier == 4)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate065;
				else if (multiplier == 8)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate131;
				else if (multiplier == 16)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate262;
				else if (multiplier == 32)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate526;
				else
				{
					// default is 8x oversampling / 131 kHz sampling
					SamplingRate = _iec61547DefaultSamplingRate;
					FlickerOversampling = _iec61547DefaultOversampling;
				}
			}
			else if (Regulation.ObjectGUID.Equals(FlickerRegulation.IEC63158Regulation.ToGuid()))
			{
				// IEC63158 only needs one resolution
				if (multiplier == 1)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate016;
				else if (multiplier == 2)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate032;
				else if (multiplier == 4)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate065;
				else if (multiplier == 8)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate131;
				else if (multiplier == 16)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate262;
				else if (multiplier == 32)
					SamplingRate = FlickerSamplingRates.SamplingRates.Rate526;
				else
				{
					// default is 8x oversampling / 131 kHz sampling
					SamplingRate = _iec63158DefaultSamplingRate;
					FlickerOversampling = _iec63158DefaultOversampling;
				}
			}
			else if (multiplier == 1)
			{
				// Other regulations, ENERGY STAR included, use the same multiplier table. An
				// unmatched multiplier there goes to the scan-based auto mode instead of a fixed
				// default.
				SamplingRate = FlickerSamplingRates.SamplingRates.Rate016;
			}
			else if (multiplier == 2)
			{
				SamplingRate = FlickerSamplingRates.SamplingRates.Rate032;
			}
			else if (multiplier == 4)
			{
				SamplingRate = FlickerSamplingRates.SamplingRates.Rate065;
			}
			else if (multiplier == 8)
			{
				SamplingRate = FlickerSamplingRates.SamplingRates.Rate131;
			}
			else if (multiplier == 16)
			{
				SamplingRate = FlickerSamplingRates.SamplingRates.Rate262;
			}
			else if (multiplier == 32)
			{
				SamplingRate = FlickerSamplingRates.SamplingRates.Rate526;
			}
			else // auto mode
			{
				// scan to get analogue base frequency
				status = AutoAdjustOversampling(_flickerUnit);
				// AutoAdjustOversampling has already pushed its scan settings and chosen a new
				// oversampling. Its error code is returned before the final push.
				if (status != 0)
					return status;
			}

			// Pushes the final SamplingRate and FlickerOversampling to the device. After auto mode
			// this replaces the 4x scan settings with the chosen oversampling.
			if (_flickerLab._SetMeasureDeviceParameter(this.ObjectID) != VELNENEX.Core.Status.ID.Success)
			{
				Log.Error("Could not set measure device parameter.");
				status = -1;
			}

			return status;
		}


		private bool Ranging()
		{
			// RangeAuto is passed to the laboratory as ObjectID.Null and any other range ID is
			// passed as it is. Returns true only on Status.ID.Success.
			return _flickerLab._Ranging((FlickerRange == TORDAVAN.UserClient.Datatypes.FlickerRange.RangeAuto) ? VELNENEX.Core.ObjectID.Null : FlickerRange) == VELNENEX.Core.Status.ID.Success;
		}
		#endregion

		#region Measure IEC 63158
		/// <summary>
		/// One capture with a zero MeasureParameter, checked by CheckResultErrors. EvaluateSVM then
		/// turns it into one IEC63158Result per flicker unit.
		/// </summary>
		private int MeasureFlickerIEC63158()
		{
			// measure for SVM
			Log.Info(string.Format("Measure @ {0} kHz", CalculateEffectiveSamplingRatekHz()));
			ResultMultiFlicker results = _flickerLab._Measure(false, false, new MeasureParameter(0)) as ResultMultiFlicker;

			int status;
			status = CheckResultErrors(results);
			if (status != 0)
				return status;

			EvaluateSVM(results);
			return 0;
		}
		#endregion
		#region Measure IEC 61547
		/// <summary>
		/// Steps the supply through each changes-per-minute value and fluctuation for the nominal
		/// voltage and frequency, and computes PstLM at each step for every flicker unit. Results
		/// are grouped as one IEC61547TotalResult per unit, each holding one IEC61547PartialResult
		/// per step. Returns 0 on success or abort, and -1 or a CheckResultErrors code otherwise.
		/// </summary>
		private int MeasureFlickerIEC61547()
		{
			// Nominal voltage and frequency come from the parent Measurement, which selects the
			// tables below; without it the run cannot continue.
			Measurement m = _FindParent<Measurement>();
			if (m == null)
			{
				Log.Error("Internal error. No measurement object found.");
				return -1;
			}

			// get 120 V / 230 V
			bool voltage_230 = true;
			// The voltage must be 230 or 120 within 0.0001. The initial true is overwritten on
			// every path that carries on.
			if (Math.Abs(m.Voltage - 230) < 0.0001)
			{
				voltage_230 = true;
			}
			else if (Math.Abs(m.Voltage - 120) < 0.0001)
			{
				voltage_230 = false;
			}
			else
			{
				Log.Error(string.Format("No valid voltage for IEC 61547 measurement. Voltage must be 230V or 120V. Current voltage {0:F3}", m.Voltage));
				return -1;
			}

			bool nomf_50 = true;
			// The same 0.0001 tolerance applies to the nominal frequency, which must be 50 or 60
			// Hz.
			if (Math.Abs(m.Frequency - 50) < 0.0001)
			{
				nomf_50 = true;
			}
			else if (Math.Abs(m.Frequency - 60) < 0.0001)
			{
				nomf_50 = false;
			}
			else
			{
				Log.Error(string.Format("No valid frequency for IEC 61547 measurement. Frequency must be 50Hz or 60Hz. Current frequency {0:F2}", m.Frequency));
				return -1;
			}

			// get effective sampling rate
			float Fs = CalculateEffectiveSamplingRatekHz();
			// measure duration in samples
			int duration = (int)(1 + Fs * (1000 * IEC61547MeasureDurationSeconds));

			// nominal measurement voltage
			int voltage = voltage_230 ? 230 : 120;

			// CPMs and fluctuations to measure
			int[] cpm;
			float[] fluctuation;

			// Created lazily on the first step that returns data, so older results are cleared
			// only once new data exist. It is sized by that step's unit count and indexed by unit
			// afterwards.
			IEC61547TotalResult[] total = null;

			// The changes-per-minute table follows the nominal frequency, and the fluctuation
			// table follows both frequency and voltage. For example, 120 V at 60 Hz uses CPM60Hz
			// with _fluctuation120V60Hz.
			if (nomf_50)
			{
				cpm = CPM50Hz;
				fluctuation = voltage_230 ? _fluctuation230V50Hz : _fluctuation120V50Hz;
			}
			else
			{
				cpm = CPM60Hz;
				fluctuation = voltage_230 ? _fluctuation230V60Hz : _fluctuation120V60Hz;
			}

			var modulation = _Repository.TryGet<FlickerIEC61547Modulation>(IEC61547Modulations);
			// A missing modulation object is treated like a negative CPM, so every step of the
			// table is run.
			float cpm_single = (modulation != null) ? modulation.CPM : -1;

			if (cpm_single < 0)
			{
				Log.Info("IEC61547 all CPM measurement");
			}
			else
			{
				Log.Info(string.Format("IEC61547 single CPM measurement (cpm={0})", cpm_single));
				// CPM 0 replaces both tables with a single zero entry.
				// PrepareIECVoltageFluctuation turns that entry into an unmodulated run at nominal
				// voltage.
				if (cpm_single == 0)
				{
					cpm = new int[1];
					fluctuation = new float[1];
				}
				else
				{
					int index = -1;
					// Any other CPM must match a table entry within 0.0001, and only that entry
					// and its fluctuation are kept. For example, 1056 at 50 Hz keeps index 2 with
					// 0.275 % at 230 V, while 4800 at 50 Hz matches nothing and returns -1.
					for (int j = 0; j < cpm.Length; j++)
					{
						if (Math.Abs(cpm[j] - cpm_single) < 0.0001)
						{
							index = j;
							break;
						}
					}
					if (index == -1)
					{
						Log.Error("No valid modulation.");
						return -1;
					}
					cpm = new int[] { cpm[index] };
					fluctuation = new float[] { fluctuation[index] };
				}
				Log.Info(string.Format("Measuring CPM {0} / fluctuation {1}", cpm[0], fluctuation[0]));
			}

			// Each step sets the modulation, re-ranges and measures. Any failure returns at once
			// and leaves switching the modulation off to Execute.
			for (int i = 0; i < cpm.Length; i++)
			{
				int c = cpm[i];
				float f = fluctuation[i];

				// set fluctuation
				float measuredVoltage;
				float measuredPulseVoltage;
				// A failed voltage setting stops the run, so no result is stored without the
				// requested modulation.
				if (!PrepareIECVoltageFluctuation(c, voltage, f, out measuredVoltage, out measuredPulseVoltage))
					return -1;

				// Re-ranges after the voltage change, passing the stored FlickerRange ID as it is.
				if (_flickerLab._Ranging(FlickerRange) != VELNENEX.Core.Status.ID.Success)
				{
					return -1;
				}

				// The capture length given to _Measure is 1 + Fs * 1000 * 180 samples. For
				// example, Fs = 150 kHz gives 27,000,001 samples: 180 s of intervals plus the
				// starting sample.
				try
				{
					// measure for PstLM
					ResultMultiFlicker results = _flickerLab._Measure(false, false, new MeasureParameter(duration)) as ResultMultiFlicker;

					// An abort reported after the capture returns 0 with csAbort set, before this
					// step's results are stored. Results of earlier steps stay in FlickerResults.
					if (_flickerLab._AbortCommand())
					{
						m_ExecuteState = CommandState.csAbort;
						return 0;
					}

					int status;
					status = CheckResultErrors(results);
					if (status != 0)
						return status;

					if ((results?.Results == null) || (results.Results.Length < 1))
					{
						return -1;
					}

					// create result container
					if (total == null)
					{
						ResetResults();
						total = new IEC61547TotalResult[results.Results.Length];
						for (int j = 0; j < total.Length; j++)
						{
							total[j] = _Repository.Create<IEC61547TotalResult>(IEC61547TotalResult._ClassID);
							total[j].AC_Frequency = nomf_50 ? 50 : 60;
							total[j].AC_Voltage = voltage_230 ? 230 : 120;
							total[j].ACL = this.ACL;
							total[j].Name = string.IsNullOrWhiteSpace(results.Results[j].DeviceName) ? "Flicker unit No. ?" : results.Results[j].DeviceName;
							FlickerResults.Append(total[j]);
						}
					}

					// For each unit, IEC61548.CalculatePstLM runs on the raw illuminance data at
					// the sampling rate in Hz. Index 0 is stored as PstLM and index 1 as PinstMax,
					// each rounded to three decimals; both are -1 when the unit returned no
					// result.
					for (int j = 0; j < results.Results.Length; j++)
					{
						ResultFlicker rf = results.Results[j];
						double[] pstLM = (rf != null) ? IEC61548.CalculatePstLM(rf.Data, CalculateEffectiveSamplingRatekHz() * 1000) : null;

						// add result
						IEC61547PartialResult ir = _Repository.Create<IEC61547PartialResult>(IEC61547PartialResult._ClassID);
						if (ir != null)
						{
							ir.Name = string.Format("IEC 61547 Measurement {0} cpm", c);
							ir.ACL = this.ACL;
							if (pstLM != null)
							{
								ir.PstLM = (float)Math.Round(pstLM[0], 3);
								ir.PinstMax = (float)Math.Round(pstLM[1], 3);
							}
							else
							{
								ir.PstLM = -1;
								ir.PinstMax = -1;
							}
							// The modulation frequency in Hz is cpm / 120, matching the period of
							// 120 / cpm set in SetVoltageFluctuation. For example, 110 cpm gives
							// 0.9167 Hz, and the unmodulated CPM 0 step gives 0.
							ir.Voltage_ModulationFrequency = c / 120f;
							ir.Voltage_RelativeFluctuation = f;
							ir.Voltage_Measured = measuredVoltage;
							ir.PulseVoltage_Measured = measuredPulseVoltage;
							ir.SamplingRate = Fs;
							ir.Device_SamplingRate = SamplingRate;
							ir.Device_Oversampling = FlickerOversampling;
							ir.Device_Range = FlickerRange;
							ir.Range = (rf != null) ? rf.DeviceRange : 0;
							// ID numbers the step from 1 in table order; it is not the CPM value.
							ir.ID = i + 1;
							if ((rf != null) && (rf.Data != null) && (Fs != 0))
							{
								// The period spans n - 1 sample intervals. For example, n =
								// 27,000,001 at Fs = 150 kHz gives 27,000,000 / 150,000 = 180 s.
								ir.MeasurementPeriod = (rf.Data.Length - 1) / (1000 * Fs);
								Function1D f1d = new Function1D();
								f1d.XUnit = TORDAVAN.General.Result.ResultUnit.RU_s;
								// The X axis starts at 0 s with a step of 0.001 / Fs s, one sample
								// interval: about 6.667 µs at 150 kHz.
								f1d.X = new FloatRange(0, float.NaN, 0.001f / Fs, rf.Data.Length);
								f1d.YUnit = TORDAVAN.General.Result.ResultUnit.RU_lx;
								f1d.Y = new float[rf.Data.Length];
								f1d.XLabel = "Time";
								f1d.YLabel = "Illuminance";
								for (int k = 0; k < rf.Data.Length; k++)
								{
									// the values in rf.Data are in lx
									f1d.Y[k] = (float)rf.Data[k];
								}
								ir.Data = f1d.Pack();
							}
							else
							{
								ir.MeasurementPeriod = 0;
							}
							// Units must come back in the same order and count at every step,
							// because j indexes both results and total. A larger count throws
							// here, and the catch below turns that into -1.
							total[j].Measurements.Append(ir);
							Log.Info(string.Format("PstLM = {0}  /  P_inst_max = {1}", ir.PstLM, ir.PinstMax));
						}
					}
				}
				catch (Exception e)
				{
					Log.Error("Measure flicker failed. Unknown error: " + e);
					return -1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Voltage 0 and cpm -1 give SetVoltageFluctuation a zero swing and a period of -1, which
		/// it logs as disabling the fluctuation.
		/// </summary>
		private bool StopVoltageFluctuation()
		{
			float measuredVoltage;
			float measuredPulseVoltage;
			if (!SetVoltageFluctuation(0, -1, 0, out measuredVoltage, out measuredPulseVoltage))
			{
				Log.Warn("Could not disable Voltage modulation.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Zero cpm or zero fluctuation both mean no modulation and are normalized to cpm -1 with
		/// zero fluctuation before the device call. On an exception the results are cleared and
		/// both measured voltages are reported as 0.
		/// </summary>
		private bool PrepareIECVoltageFluctuation(int cpm, float voltage, float relativeVoltageFluctuation, out float measuredVoltage, out float measuredPulseVoltage)
		{
			// to disable modulation set cpm = -1
			// frequency is cpm/120
			if ((cpm == 0) || (relativeVoltageFluctuation == 0))
			{
				cpm = -1;
				relativeVoltageFluctuation = 0;
			}

			try
			{
				if (!SetVoltageFluctuation(voltage, cpm, relativeVoltageFluctuation, out measuredVoltage, out measuredPulseVoltage))
				{
					Log.Error("Could not set Voltage modulation.");
					return false;
				}
			}
			catch (Exception e)
			{
				ResetResults();
				Log.Error("Set voltage failed. Unknown error: " + e);
				measuredVoltage = 0;
				measuredPulseVoltage = 0;
				return false;
			}

			return true;
		}
		#endregion
		#region Measure ENERGY STAR
		/// <summary>
		/// Measure stroboscopic effect (ENERGY STAR):
		///  - Do measurement
		///  - Evaluate results
		/// </summary>
		/// <returns>0 on success, otherwise an error code</returns>
		private int MeasureFlickerEnergyStar()
		{
			// measure ENERGY STAR
			Log.Info(string.Format("Measure @ {0} kHz", CalculateEffectiveSamplingRatekHz()));
			// One capture with a zero MeasureParameter, checked and then evaluated into one
			// EnergyStarMeasurement per flicker unit.
			ResultMultiFlicker results = _flickerLab._Measure(false, false, new MeasureParameter(0)) as ResultMultiFlicker;

			int status;
			status = CheckResultErrors(results);
			if (status != 0)
				return status;

			EvaluateEnergyStar(results);
			return 0;
		}
		#endregion

		/// <summary>
		/// Turns a relative fluctuation in percent into a symmetric pulse around the given voltage,
		/// with half the peak-to-peak swing equal to voltage * percent / 200. For example, 230 V at
		/// 0.894 % gives 1.0281 V, so the pulse runs from 228.9719 V to 231.0281 V, 2.0562 V apart,
		/// which is 0.894 % of 230 V.
		/// </summary>
		private bool SetVoltageFluctuation(float voltage, float voltageChangesPerMinute, float relativeFluctuation, out float measuredVoltage, out float measuredPulseVoltage)
		{
			// Calculate absolute fluctuation from relative fluctuation
			// and convert voltage changes per minute to duration of one change period

			float abs = (voltageChangesPerMinute <= 0) ? 0 : (voltage * relativeFluctuation) / 200;
			// The period in seconds is 120 / cpm; for example, 110 cpm gives 1.0909 s and a logged
			// 0.9167 Hz. A cpm of 0 or less gives -1 and a zero swing.
			float duration = (voltageChangesPerMinute <= 0) ? -1f : 120 / voltageChangesPerMinute;

			// update status
			if (duration > 0)
			{
				Log.Info(string.Format("Set voltage fluctuation {0:F1} cpm  =  {1} Hz", voltageChangesPerMinute, 1f / duration));
			}
			else
			{
				Log.Info("Disable voltage fluctuation.");
			}

			// voltage changes per second is one over period.
			// use 50% duty.
			measuredVoltage = 0;
			measuredPulseVoltage = 0;
			// Sent with 50 % duty. With no laboratory the method returns false, and both measured
			// values stay 0.
			return _flickerLab?._SetVoltagePulse(voltage - abs, voltage + abs, duration, 50, -1, out measuredVoltage, out measuredPulseVoltage) ?? false;
		}
		#endregion


		#region Results
		/// <summary>
		/// Shared error exit: stores the code in Status, marks the command as errored and still
		/// releases the laboratory through StopExecuting.
		/// </summary>
		private VELNENEX.Core.ObjectID ErrorExecuting(TORDAVAN.UserClient.Devices.ILaboratory labor, int status = -1)
		{
			Status = status;
			m_ExecuteState = TORDAVAN.UserClient.Datatypes.CommandState.csError;
			Log.Info("Stop measurement");
			return StopExecuting(labor);
		}

		/// <summary>
		/// Replaces all stored results with one IEC63158Result per non-null unit result. Each is
		/// filled from the unit's range and status and the effective rate, then recomputed from the
		/// raw result by RecalculateAll.
		/// </summary>
		private void EvaluateSVM(ResultMultiFlicker results)
		{
			// reset result
			ResetResults();

			if ((results == null) || (results.Results.Length < 1))
			{
				Log.Warn("No result. Cannot calculate SVM.");
				return;
			}

			foreach (ResultFlicker result in results.Results)
			{
				if (result != null)
				{
					IEC63158Result energyStarMeasurement = _Repository.Create<IEC63158Result>(TORDAVAN.UserClient.Data.IEC63158Result._ClassID);
					if (energyStarMeasurement != null)
					{
						energyStarMeasurement.Name = string.IsNullOrWhiteSpace(result.DeviceName) ? "Flicker unit No. ?" : result.DeviceName;
						energyStarMeasurement.ACL = this.ACL;
						energyStarMeasurement.Device_Range = result.DeviceRange;
						energyStarMeasurement.Device_Status = result.Status;
						energyStarMeasurement.EffectiveSamplingRate = CalculateEffectiveSamplingRatekHz();
						energyStarMeasurement.RecalculateAll(result);
						FlickerResults.Append(energyStarMeasurement);
					}
				}
			}
		}

		/// <summary>
		/// Replaces all stored results with one EnergyStarMeasurement per non-null unit result.
		/// Each carries the device's flicker index, percent flicker and status plus the sampling
		/// settings used, then is recomputed by RecalculateAll.
		/// </summary>
		private void EvaluateEnergyStar(ResultMultiFlicker results)
		{
			// reset result
			ResetResults();

			if ((results == null) || (results.Results.Length < 1))
			{
				Log.Warn("No result. Cannot evaluate flicker measurement.");
				return;
			}

			foreach (ResultFlicker result in results.Results)
			{
				if (result != null)
				{
					EnergyStarMeasurement energyStarMeasurement = _Repository.Create<EnergyStarMeasurement>(EnergyStarMeasurement._ClassID);
					if (energyStarMeasurement != null)
					{
						float eff_fs = CalculateEffectiveSamplingRatekHz();

						energyStarMeasurement.Name = string.IsNullOrWhiteSpace(result.DeviceName) ? "Flicker unit No. ?" : result.DeviceName;
						energyStarMeasurement.ACL = this.ACL;
						energyStarMeasurement.Device_FlickerIndex = result.FlickerIndex;
						energyStarMeasurement.Device_PercentFlicker = result.PercentFlicker;
						energyStarMeasurement.Device_Oversampling = FlickerOversampling;
						energyStarMeasurement.Device_SamplingRate = SamplingRate;
						energyStarMeasurement.Device_Status = result.Status;
						energyStarMeasurement.Device_Range = result.DeviceRange;
						energyStarMeasurement.EffectiveSamplingRate = eff_fs;
						energyStarMeasurement.RecalculateAll(result);
						FlickerResults.Append(energyStarMeasurement);
					}
				}
			}
		}

		/// <summary>
		/// is executed in measure mode. It scans to measure the base frequency to evaluate desired sample and oversampling rates.
		/// </summary>
		/// <param name="flickerUnit">logical device of flicker unit</param>
		/// <returns>0 on success, otherwise an error code</returns>
		private int AutoAdjustOversampling(VELNENEX.IO.Classes.LogicalDevice flickerUnit)
		{
			float basefrequency = 0;      // base frequency of measured flicker signal

			// scan with low oversampling
			SamplingRate = FlickerSamplingRates.SamplingRates.Rate131;
			// The scan runs at Rate131 with 4x oversampling, and those settings are pushed to the
			// device before measuring.
			FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling4x;
			if (_flickerLab._SetMeasureDeviceParameter(this.ObjectID) != VELNENEX.Core.Status.ID.Success)
				return -1;

			float eff_fs = CalculateEffectiveSamplingRatekHz();
			Log.Info(string.Format("Auto adjust scan @ {0} kHz", eff_fs));

			ResultMultiFlicker results = _flickerLab._Measure(false, true, null) as ResultMultiFlicker;
			int status;
			status = CheckResultErrors(results);
			if (status != 0)
				return status;

			// Each unit's data goes through an FFT at the scan rate in Hz. The highest base
			// frequency across all units decides the oversampling.
			foreach (ResultFlicker result in results.Results)
			{
				if (result != null)
				{
					FrequencyAnalysis.FFT(result.Data, 1000 * eff_fs, true, out FloatRange freq, out double[] amp);
					float fb = (float)FrequencyAnalysis.FindBaseFrequency(amp, freq, 0);
					if (fb > basefrequency)
						basefrequency = fb;
				}
			}

			// use base frequency to evaluate desired sample and oversampling rates
			if (basefrequency < 30)
			{
				// A lower base frequency gets more oversampling at the same Rate131: 64x below 30
				// Hz, 32x below 100 Hz, 16x below 200 Hz, 8x below 400 Hz and 4x otherwise. The
				// bounds are exclusive, so exactly 100 Hz takes 16x, and a base of 0 takes 64x.
				FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling64x;
				Log.Info(string.Format("Auto mode: Sampling rate {0} kHz (64x oversampling)", CalculateEffectiveSamplingRatekHz()));
			}
			else if (basefrequency < 100)
			{
				FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling32x;
				Log.Info(string.Format("Auto mode: Sampling rate {0} kHz (32x oversampling)", CalculateEffectiveSamplingRatekHz()));
			}
			else if (basefrequency < 200)
			{
				FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling16x;
				Log.Info(string.Format("Auto mode: Sampling rate {0} kHz (16x oversampling)", CalculateEffectiveSamplingRatekHz()));
			}
			else if (basefrequency < 400)
			{
				FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling8x;
				Log.Info(string.Format("Auto mode: Sampling rate {0} kHz (8x oversampling)", CalculateEffectiveSamplingRatekHz()));
			}
			else
			{
				FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.Oversampling4x;
				Log.Info(string.Format("Auto mode: Sampling rate {0} kHz (4x oversampling)", CalculateEffectiveSamplingRatekHz()));
			}

			return 0;
		}

		/// <summary>
		/// The effective rate in kHz is 60 MHz divided by the sampling-rate divider, then by
		/// 2^DeviceSetting of the oversampling. For example, a divider of 100 with DeviceSetting 2
		/// gives 600,000 Hz / 4 / 1000 = 150 kHz. Returns -1 when either ID does not resolve in the
		/// repository.
		/// </summary>
		private float CalculateEffectiveSamplingRatekHz()
		{
			if (_Repository.TryGet<FlickerSamplingRates>(SamplingRate) == null || _Repository.TryGet<TORDAVAN.UserClient.Datatypes.FlickerOversampling>(FlickerOversampling) == null)
			{
				return -1.0f;
			}

			// sampling rate is master clock / Divider
			float rates = MasterClockFrequency / _Repository.TryGet<FlickerSamplingRates>(SamplingRate).FrequencyDivider;
			// oversampling shall be 2^n
			int oversampling = (int)Math.Pow(2, _Repository.TryGet<TORDAVAN.UserClient.Datatypes.FlickerOversampling>(FlickerOversampling).DeviceSetting);
			return rates / oversampling / 1000.0f;
		}

		/// <summary>
		/// Returns 0 when at least one unit result exists and none failed, and otherwise the first
		/// nonzero code in unit order. For each unit, the first failing check adds -1 (no data,
		/// unknown sampling rate or unknown oversampling) or -2 (largest sample is 0). Every
		/// non-null unit then also adds 0, and null units add nothing.
		/// </summary>
		private int CheckResultErrors(ResultMultiFlicker results)
		{
			if ((results?.Results == null) || (results.Results.Length == 0))
			{
				Log.Error("Error: no result received!");
				return -1;
			}

			// Results for each measuring unit, check all as any error shall be reported
			List<int> error_codes = new List<int>();

			foreach (ResultFlicker result in results.Results)
			{
				if (result != null)
				{
					if ((result?.Data == null) || (result.Data.Length == 0))
					{
						Log.Error("Error: no data in result!");
						error_codes.Add(-1);
					}
					else if (result.Data.Max() == 0)
					{
						Log.Error("Error: no signal!");
						error_codes.Add(-2);
					}
					else if (_Repository.TryGet<FlickerSamplingRates>(SamplingRate) == null)
					{
						Log.Error("Error: wrong sampling rate!");
						error_codes.Add(-1);
					}
					else if (_Repository.TryGet<TORDAVAN.UserClient.Datatypes.FlickerOversampling>(FlickerOversampling) == null)
					{
						Log.Error("Error: wrong oversampling!");
						error_codes.Add(-1);
					}

					error_codes.Add(0);
				}
			}

			// If every unit result is null the list is empty, and that is reported as -1.
			if (error_codes.Count < 1)
			{
				Log.Error("Error: no results received!");
				error_codes.Add(-1);
			}

			// Codes 2 and 3 get their own log text; every other nonzero code is logged as not ok
			// before being returned.
			foreach (int code in error_codes)
			{
				if (code != 0)
				{
					if (code == 2)
						Log.Error("Status: overrange");
					else if (code == 3)
						Log.Error("Status: underrange");
					else
						Log.Error("Status: not ok");
					return code;
				}
			}
			return 0;
		}
		/// <summary>
		/// Clears both single-result IDs and empties both containers. Each container is emptied by
		/// removing index 0 as many times as its count read beforehand, since every removal shifts
		/// the remaining entries down.
		/// </summary>
		private void ResetResults()
		{
			IEC61547Result = VELNENEX.Core.ObjectID.Null;
			IEC63158Result = VELNENEX.Core.ObjectID.Null;
			int count = EnergyStarResult.Count;
			for (int i = 0; i < count; i++)
			{
				EnergyStarResult.Remove(0);
			}
			count = FlickerResults.Count;
			for (int i = 0; i < count; i++)
			{
				FlickerResults.Remove(0);
			}
		}

		/// <summary>
		/// A failure here is only logged; callers keep their own status.
		/// </summary>
		private void SetAutoRange()
		{
			if (_flickerLab._Ranging(TORDAVAN.UserClient.Datatypes.FlickerRange.RangeAuto) != VELNENEX.Core.Status.ID.Success)
			{
				Log.Error("Set AutoRange failed.");
			}
			else
			{
				Log.Info("Flicker range set to >auto<");
			}
		}
		#endregion

		#region _Update_1v6_14
		/// <summary>
		/// <para>
		///   Converts ObjectID IEC 61547 Result, property EnergyStarResult
		///   and ObjectID IEC 63158 Result for TORDAVAN 1.6.14 backward compatibility.
		///   Work before 1.6.14 is stored in IEC and SVM specific properties, so it needs to be moved.
		/// </para>
		/// </summary>
		public void _Update_1v6_14()
		{
			// Counts for the log summary: f is the number of FlickerResults entries, e the number
			// of EnergyStarResult entries, and i and u are 1 when the single IEC 63158 or IEC
			// 61547 ID is set.
			int f = FlickerResults.Count;
			int e = EnergyStarResult.Count;

			int i = IEC63158Result == VELNENEX.Core.ObjectID.Null ? 0 : 1;
			int u = IEC61547Result == VELNENEX.Core.ObjectID.Null ? 0 : 1;

			string beforeResults = string.Format("{0}/{1}/{2}/{3}", f, e, i, u);
			string name = Parent.GetName(_Repository);

			// When FlickerResults already holds entries, any legacy data alongside it is refused.
			// Otherwise only the entries that load as IEC63158Result are recalculated and counted.
			if (f > 0)
			{
				// no conversion needed, but maybe recalculation is required

				if ((e > 0) || (u > 0) || (i > 0))
				{
					Log.Warn("Processing flicker command " + name + ": Cannot convert! Flicker results already contains data!");
					return;
				}

				int cnt = 0;
				foreach (var id in FlickerResults)
				{
					var iec63158 = _Repository.TryGet<IEC63158Result>(id);
					if (iec63158 != null)
					{
						cnt++;
						iec63158.ReCalculateFlickerAndPeriods();
					}
				}

				if (cnt > 0)
				{
					Log.Info($"Processing flicker command {name}: Updating {cnt} SVM results from a total of {f} flicker results.");
					return;
				}
				else
				{
					Log.Info($"Processing flicker command {name}: No update necassary. {f} flicker results.");
					return;
				}
			}

			// before 1.6.14, this is legacy code

			// move energy star results to flicker results
			for (int j = 0; j < e; j++)
			{
				// Moves the current first entry and then removes it, e times, so the order is kept
				// and the container ends up empty.
				FlickerResults.Append(TORDAVAN.UserClient.Data.FlickerResult._ClassID, EnergyStarResult[0]);
				EnergyStarResult.Remove(0);
			}

			// move single iec63158 result to flicker results
			if (i > 0)
			{
				var iec63158 = _Repository.TryGet<IEC63158Result>(IEC63158Result);
				if (iec63158 == null)
					Log.Error("Processing flicker command " + name + ": Cannot access IEC63158 result for update.");
				else
				{
					Log.Info("Processing flicker command " + name + ": Updating SVM result.");
					iec63158.ReCalculateFlickerAndPeriods();
				}

				// The ID is moved even when the object could not be loaded for recalculation.
				FlickerResults.Append(TORDAVAN.UserClient.Data.FlickerResult._ClassID, IEC63158Result);
				IEC63158Result = VELNENEX.Core.ObjectID.Null;
			}

			// move single iec61547 result to flicker results
			if (u > 0)
			{
				FlickerResults.Append(TORDAVAN.UserClient.Data.FlickerResult._ClassID, IEC61547Result);
				IEC61547Result = VELNENEX.Core.ObjectID.Null;
			}

			f = FlickerResults.Count;
			e = EnergyStarResult.Count;
			i = IEC63158Result == VELNENEX.Core.ObjectID.Null ? 0 : 1;
			u = IEC61547Result == VELNENEX.Core.ObjectID.Null ? 0 : 1;
			string afterResults = string.Format("{0}/{1}/{2}/{3}", f, e, i, u);

			// For example, one ENERGY STAR result plus a single IEC 63158 result logs 0/1/1/0 ->
			// 2/0/0/0.
			Log.Info("Processing flicker command " + name + ": Results Flicker/EnergyStar/IEC63158/IEC61547 before -> after :" + beforeResults + " -> " + afterResults);
		}
		#endregion

		/// <summary>
		/// Without a parent measurement, validation is skipped rather than failing. Otherwise a
		/// regulation is required, missing oversampling and range get fallbacks, and IEC 61547 runs
		/// its extra checks.
		/// </summary>
		public sealed override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
		{
			var m = GetMeasurement();
			if (m == null)
			{
				Log.Info("Cannot validate input. Parent measurement not found.");
				return;
			}

			if (Regulation.IsNull())
			{
				throw new FlickerRegulationRequiredException(this);
			}

			// The fallback for scripts is no oversampling, unlike the 8x default that _Creating
			// sets on new objects.
			if (FlickerOversampling.IsNull())
			{
				// backwards compatibility to scripts that do not contain all arguments of the $Flicker command
				FlickerOversampling = TORDAVAN.UserClient.Datatypes.FlickerOversampling.OversamplingMode.NoOversampling;
			}

			if (FlickerRange.IsNull())
			{
				// backwards compatibility to scripts that do not contain all arguments of the $Flicker command
				FlickerRange = TORDAVAN.UserClient.Datatypes.FlickerRange.RangeAuto;
			}

			if (Regulation == FlickerRegulation.IEC61547Regulation)
			{
				ValidateInputIEC61547(laboratory, m);
			}
		}

		/// <summary>
		/// Skipped with a warning when the program contains $SetPower. Otherwise the checks run in
		/// a fixed order and throw on the first failure: pulse-voltage support of the supply, AC
		/// supply, voltage control, voltage 120 or 230, frequency 50 or 60, and a modulation that
		/// exists at that frequency.
		/// </summary>
		void ValidateInputIEC61547(ILaboratory laboratory, Measurement measurement)
		{
			if (measurement.ProgramContainsSetPower())
			{
				Log.Warn("IEC61547 validation not run. The program contains a $SetPower command. Validation is not implemented yet.");
				return;
			}

			var validationContext = laboratory.GetValidationContext(this);
			validationContext.ValidatePowerSupplyHasPulseVoltageSupport(measurement.Connector);

			var isAC = measurement.SupplyMode == SupplyMode.AlternateCurrent;
			var isControlledByVoltage = measurement.Control == SwitchCurrentVoltage.sllVoltage;
			// The effective voltage and frequency are compared against IEC61547Voltages and
			// IEC61547Frequencies with a 0.0001 tolerance.
			var voltage = measurement.GetEffectiveVoltage();
			var frequency = measurement.GetEffectiveFrequency();
			var frequencyIsValid = IEC61547Frequencies.Any(x => FloatComparer.AreSimilar(frequency, x, 0.0001f));
			var voltageIsValid = IEC61547Voltages.Any(x => FloatComparer.AreSimilar(voltage, x, 0.0001f));
			var measurementFrequency_is_50 = FloatComparer.AreSimilar(frequency, 50, 0.0001f);
			var measurementFrequency_is_60 = FloatComparer.AreSimilar(frequency, 60, 0.0001f);
			var modulation_is_4800 = IEC61547Modulations == FlickerIEC61547Modulation.CPM4800;
			var modulation_is_4000 = IEC61547Modulations == FlickerIEC61547Modulation.CPM4000;

			if (!isAC)
			{
				throw new AcRequiredException(this);
			}

			if (!isControlledByVoltage)
			{
				throw new VoltageControlRequiredException(this, voltage);
			}

			if (!voltageIsValid)
			{
				throw new SpecificVoltageRequiredException(this, voltage, IEC61547Voltages);
			}

			if (!frequencyIsValid)
			{
				throw new SpecificFrequencyRequiredException(this, frequency, IEC61547Frequencies);
			}

			// 4800 cpm exists only in CPM60Hz and 4000 only in CPM50Hz, so each is rejected at the
			// other frequency.
			if (measurementFrequency_is_50 && modulation_is_4800 || measurementFrequency_is_60 && modulation_is_4000)
			{
				throw new IncompatibleFlickerModulationAndFrequencyException(this, IEC61547Modulations, frequency);
			}

			// An unset modulation becomes AllModulations only after every check has passed.
			if (IEC61547Modulations.IsNull())
			{
				IEC61547Modulations = FlickerIEC61547Modulation.AllModulations;
			}
		}

		#region Properties


		/// <summary>
		/// Status code (0 = Okay, everything else = error code)
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<int> _prop_Status
		{
			// Each wrapper property is created on first access through _CreateProperty with its
			// field GUID and cached in the backing field; later reads return the cached instance.
			// The setter replaces the cached instance itself, not its value.
			get
			{
				if (_m_prop_Status == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_Status, ref _m_prop_Status);
				return _m_prop_Status;
			}
			set
			{
				_m_prop_Status = value;
			}
		}

		/// <summary>
		/// Status code (0 = Okay, everything else = error code)
		/// </summary>
		public int Status
		{
			// Reads and writes go through the value property, which is created on first use.
			get { return _prop_Status.Value; }
			set { _prop_Status.Value = value; }
		}

		/// <summary>
		/// Flicker sampling rate
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_SamplingRate
		{
			get
			{
				if (_m_prop_SamplingRate == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_SamplingRate, ref _m_prop_SamplingRate);
				return _m_prop_SamplingRate;
			}
			set
			{
				_m_prop_SamplingRate = value;
			}
		}

		/// <summary>
		/// Flicker sampling rate
		/// </summary>
		public VELNENEX.Core.ObjectID SamplingRate
		{
			get { return _prop_SamplingRate.Value; }
			set { _prop_SamplingRate.Value = value; }
		}

		/// <summary>
		/// Dimming level
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_DimmingLevel
		{
			get
			{
				if (_m_prop_DimmingLevel == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_DimmingLevel, ref _m_prop_DimmingLevel);
				return _m_prop_DimmingLevel;
			}
			set
			{
				_m_prop_DimmingLevel = value;
			}
		}

		/// <summary>
		/// Dimming level
		/// </summary>
		public string DimmingLevel
		{
			get { return _prop_DimmingLevel.Value; }
			set { _prop_DimmingLevel.Value = value; }
		}

		/// <summary>
		/// flicker data format of measurement
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_DataFormat
		{
			get
			{
				if (_m_prop_DataFormat == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_DataFormat, ref _m_prop_DataFormat);
				return _m_prop_DataFormat;
			}
			set
			{
				_m_prop_DataFormat = value;
			}
		}

		/// <summary>
		/// flicker data format of measurement
		/// </summary>
		public VELNENEX.Core.ObjectID DataFormat
		{
			get { return _prop_DataFormat.Value; }
			set { _prop_DataFormat.Value = value; }
		}

		/// <summary>
		/// Flicker over-sampling mode
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_FlickerOversampling
		{
			get
			{
				if (_m_prop_FlickerOversampling == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_FlickerOversampling, ref _m_prop_FlickerOversampling);
				return _m_prop_FlickerOversampling;
			}
			set
			{
				_m_prop_FlickerOversampling = value;
			}
		}

		/// <summary>
		/// Flicker over-sampling mode
		/// </summary>
		public VELNENEX.Core.ObjectID FlickerOversampling
		{
			get { return _prop_FlickerOversampling.Value; }
			set { _prop_FlickerOversampling.Value = value; }
		}

		/// <summary>
		/// comment string of flicker measurement
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<string> _prop_Comment
		{
			get
			{
				if (_m_prop_Comment == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Comment, ref _m_prop_Comment);
				return _m_prop_Comment;
			}
			set
			{
				_m_prop_Comment = value;
			}
		}

		/// <summary>
		/// comment string of flicker measurement
		/// </summary>
		public string Comment
		{
			get { return _prop_Comment.Value; }
			set { _prop_Comment.Value = value; }
		}

		/// <summary>
		/// flicker regulation to use
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Regulation
		{
			get
			{
				if (_m_prop_Regulation == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Regulation, ref _m_prop_Regulation);
				return _m_prop_Regulation;
			}
			set
			{
				_m_prop_Regulation = value;
			}
		}

		/// <summary>
		/// flicker regulation to use
		/// </summary>
		public VELNENEX.Core.ObjectID Regulation
		{
			get { return _prop_Regulation.Value; }
			set { _prop_Regulation.Value = value; }
		}

		/// <summary>
		/// use automatic mode for sampling and over-sampling
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<bool> _prop_AutomaticMode
		{
			get
			{
				if (_m_prop_AutomaticMode == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_AutomaticMode, ref _m_prop_AutomaticMode);
				return _m_prop_AutomaticMode;
			}
			set
			{
				_m_prop_AutomaticMode = value;
			}
		}

		/// <summary>
		/// use automatic mode for sampling and over-sampling
		/// </summary>
		public bool AutomaticMode
		{
			get { return _prop_AutomaticMode.Value; }
			set { _prop_AutomaticMode.Value = value; }
		}

		/// <summary>
		/// Measurement result of IEC 61547 standard.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_IEC61547Result
		{
			get
			{
				if (_m_prop_IEC61547Result == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_IEC61547Result, ref _m_prop_IEC61547Result);
				return _m_prop_IEC61547Result;
			}
			set
			{
				_m_prop_IEC61547Result = value;
			}
		}

		/// <summary>
		/// Measurement result of IEC 61547 standard.
		/// </summary>
		public VELNENEX.Core.ObjectID IEC61547Result
		{
			get { return _prop_IEC61547Result.Value; }
			set { _prop_IEC61547Result.Value = value; }
		}

		/// <summary>
		/// Results of a flicker ENERGY STAR measurement
		/// </summary>
		public virtual VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _prop_EnergyStarResult
		{
			get
			{
				if (_m_prop_EnergyStarResult == null)
					_CreateProperty<VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_EnergyStarResult, ref _m_prop_EnergyStarResult);
				return _m_prop_EnergyStarResult;
			}
			set
			{
				_m_prop_EnergyStarResult = value;
			}
		}

		/// <summary>
		/// Results of a flicker ENERGY STAR measurement
		/// </summary>
		public VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> EnergyStarResult
		{
			// Returns the container itself, so callers append and remove entries on it directly.
			get { return _prop_EnergyStarResult; }
			set { _prop_EnergyStarResult = value; }
		}

		/// <summary>
		/// Measurement result of the IEC 63158 standard.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_IEC63158Result
		{
			get
			{
				if (_m_prop_IEC63158Result == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_IEC63158Result, ref _m_prop_IEC63158Result);
				return _m_prop_IEC63158Result;
			}
			set
			{
				_m_prop_IEC63158Result = value;
			}
		}

		/// <summary>
		/// Measurement result of the IEC 63158 standard.
		/// </summary>
		public VELNENEX.Core.ObjectID IEC63158Result
		{
			get { return _prop_IEC63158Result.Value; }
			set { _prop_IEC63158Result.Value = value; }
		}

		/// <summary>
		/// flicker range to use
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_FlickerRange
		{
			get
			{
				if (_m_prop_FlickerRange == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_FlickerRange, ref _m_prop_FlickerRange);
				return _m_prop_FlickerRange;
			}
			set
			{
				_m_prop_FlickerRange = value;
			}
		}

		/// <summary>
		/// flicker range to use
		/// </summary>
		public VELNENEX.Core.ObjectID FlickerRange
		{
			get { return _prop_FlickerRange.Value; }
			set { _prop_FlickerRange.Value = value; }
		}

		/// <summary>
		/// MeasureFlickerIEC61547 reads the CPM of the object this ID refers to. A missing object
		/// or a negative CPM runs every step, and zero runs one unmodulated step.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_IEC61547Modulations
		{
			get
			{
				if (_m_prop_IEC61547Modulations == null)
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_IEC61547Modulations, ref _m_prop_IEC61547Modulations);
				return _m_prop_IEC61547Modulations;
			}
			set
			{
				_m_prop_IEC61547Modulations = value;
			}
		}

		public VELNENEX.Core.ObjectID IEC61547Modulations
		{
			get { return _prop_IEC61547Modulations.Value; }
			set { _prop_IEC61547Modulations.Value = value; }
		}

		/// <summary>
		/// Container for the results this command produces (IEC61547TotalResult, IEC63158Result or
		/// EnergyStarMeasurement IDs), plus the IDs that _Update_1v6_14 moves in.
		/// </summary>
		public virtual VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _prop_FlickerResults
		{
			get
			{
				if (_m_prop_FlickerResults == null)
					_CreateProperty<VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_FlickerResults, ref _m_prop_FlickerResults);
				return _m_prop_FlickerResults;
			}
			set
			{
				_m_prop_FlickerResults = value;
			}
		}

		public VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> FlickerResults
		{
			get { return _prop_FlickerResults; }
			set { _prop_FlickerResults = value; }
		}
		#endregion

		#region Properties fields and names
		/// <summary>
		/// Backing fields for the lazily created properties; each is null until its first access.
		/// </summary>
		private VELNENEX.Core.IValueProperty<int> _m_prop_Status;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_SamplingRate;
		private VELNENEX.Core.IValueProperty<string> _m_prop_DimmingLevel;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_DataFormat;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_FlickerOversampling;
		private VELNENEX.Core.IValueProperty<string> _m_prop_Comment;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Regulation;
		private VELNENEX.Core.IValueProperty<bool> _m_prop_AutomaticMode;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_IEC61547Result;
		private VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _m_prop_EnergyStarResult;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_IEC63158Result;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_FlickerRange;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_IEC61547Modulations;
		private VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _m_prop_FlickerResults;

		/// <summary>
		/// Field GUIDs passed to _CreateProperty by the matching getters; each identifies one
		/// stored property.
		/// </summary>
		public static readonly System.Guid _fieldID_Status = new System.Guid("5b134d71-084b-4272-8d56-5d296f6bd48b");
		public static readonly System.Guid _fieldID_SamplingRate = new System.Guid("e95d45f0-232b-47d9-821d-a8ca28a33e0f");
		public static readonly System.Guid _fieldID_DimmingLevel = new System.Guid("99b5d5c1-3f89-4ae8-b19f-f885c172c707");
		public static readonly System.Guid _fieldID_DataFormat = new System.Guid("2e2bc38b-bb1b-470e-ac3f-33f0cb7ec7f3");
		public static readonly System.Guid _fieldID_FlickerOversampling = new System.Guid("7af1f97e-62e7-4d7f-8c4e-ff2dddba88e8");
		public static readonly System.Guid _fieldID_Comment = new System.Guid("3ef6fdcd-2af4-4142-a98d-8a0983e1d9d4");
		public static readonly System.Guid _fieldID_Regulation = new System.Guid("5e96bf4d-96b2-43ba-b46b-fef1dc809133");
		public static readonly System.Guid _fieldID_AutomaticMode = new System.Guid("038039ab-1739-4f9e-b910-f1e3cff8d71d");
		public static readonly System.Guid _fieldID_IEC61547Result = new System.Guid("5788bf2e-0a70-420e-a482-b991725c38bb");
		public static readonly System.Guid _fieldID_EnergyStarResult = new System.Guid("d0e36f7b-05ec-4934-9fde-3f19e8924848");
		public static readonly System.Guid _fieldID_IEC63158Result = new System.Guid("dbbbc687-2891-48c6-a22f-31bd5c3a6696");
		public static readonly System.Guid _fieldID_FlickerRange = new System.Guid("74cd9804-a18c-423a-841d-9f435f92646f");
		public static readonly System.Guid _fieldID_IEC61547Modulations = new System.Guid("e96a1220-5b09-49f8-8c72-72ebdae0b50e");
		public static readonly System.Guid _fieldID_FlickerResults = new System.Guid("9f3d89d0-1cb0-45c7-85f1-b6c0e83670db");
		#endregion

		// Internal Data
		public static int[] CPM50Hz = new int[] { 39, 110, 1056, 1620, 4000 };
		/// <summary>
		/// Changes-per-minute steps for IEC 61547, lined up by index with the fluctuation tables.
		/// Only the last entry differs between the two tables: 4000 at 50 Hz, 4800 at 60 Hz.
		/// </summary>
		public static int[] CPM60Hz = new int[] { 39, 110, 1056, 1620, 4800 };
		/// <summary>
		/// Accepted nominal values for ValidateInputIEC61547, compared with a 0.0001 tolerance.
		/// </summary>
		public static float[] IEC61547Frequencies = new float[] { 50f, 60f };
		public static float[] IEC61547Voltages = new float[] { 120f, 230f };
	}
}
