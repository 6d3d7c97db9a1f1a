using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using VELNENEX.Core;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Reports;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.General.Time;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;
using MathNet.Numerics.Interpolation;
using Tools.Math;

namespace TORDAVAN.UserClient.Commands
{
	public class Stabilize : EvaluationCommand, IWaitCommand, IExcelDataSheet,
		IConvertCommand<Stabilize, Stabilize>,
		IConvertCommands,
		IConvertCommand<Stabilize, StabilizeTolerance>,
		IConvertCommand<Stabilize, StabilizeLED>,
		IConvertCommand<Stabilize, StabilizeLEDTolerance>,
		IConvertCommand<Stabilize, StabilizeInterimLEDTolerance>

	{
		protected TORDAVAN.UserClient.Data.Blocks.Burnin _burninData;

		protected int Index
		{
			get
			{
				return _index;
			}
		}
		private int _threadSafeBoolBackValue;
		private bool TimerCallbackEntered
		{
			get
			{
				// Exchanging 1 for 1 never changes the value, so this is an atomic read of the
				// flag; 1 means a tick is inside the measurement step.
				return Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 1, 1) == 1;
			}
			set
			{
				if (value)
				{
					// Sets the flag only when it is clear and clears it only when it is set, so
					// repeated assignments of the same value leave it unchanged.
					Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 1, 0);
				}
				else
				{
					Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 0, 1);
				}
			}
		}
		protected double SampleMsecs
		{
			get
			{
				return _sampleMsecs;
			}
		}

		public bool StabilizeCompleted 
		{ 
			get { return _StabilizeCompleted; }
		}
		int m_TickCounter;
		DateTime _startTime;
		System.Threading.Timer _stabilizeTimer;

		bool m_StopWaiting;
		protected TORDAVAN.UserClient.Devices.ILaboratory m_labor;
		protected float scopeMValue;
		protected float _scopeFactor;
		private List<(DateTime, float)> measurementList;
		int _index;
		double _sampleMsecs;
		protected bool _StabilizeCompleted;

		public override ObjectID ReportBaseClass
		{
			get
			{
				return _ClassID;
			}
		}

		public Stabilize(IComplexProperty parent) : base(parent)
		{
		}

		protected virtual void _PrepareStabilization(ILaboratory labor)
		{
			m_labor = labor;
			m_StopWaiting = false;
			this.StopWaiting = false;
			((INotificationProperty)_prop_StopWaiting).ValueChanged += _prop_StopWaiting_ValueChanged;
			TimeSpan doW=TimeSpan.Zero;
			TimerCallbackEntered = false;
			_index = 0;
			this.m_TickCounter = 1;
			labor._SetCompletionState(CompletionState.csWaiting);
			int dueTime = (int)_sampleMsecs;
			this.DoneTime = doW;
			this.WaitTime = this.StabilizeTime;
			// A default DateTime marks "not started"; the first tick replaces it with the real
			// start time, so this reset is what makes each run measure its time from its own first
			// tick.
			this._startTime = new DateTime();
			if (labor is VirtualGoniometer.VirtualGoniometer)
			{
				// On the virtual goniometer the timer fires once, with no period, because
				// _SyncTimerTick then loops over every sample itself; a hardware run uses a
				// periodic timer at the sample interval.
				_stabilizeTimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerTick), null, dueTime, 0);
			}
			else
			{
				_stabilizeTimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerTick), null, dueTime, (int)_sampleMsecs);
			}
		}
		private object burninlockobject = new object();
		double burninduration_msec;
		/// <summary>
		/// Creates an empty burn-in block from 0 to StabilizeTime with steps of the sample
		/// interval, both in seconds, and starts a new list of readings.
		/// </summary>
		protected virtual void _PrepareBurninData()
		{
			float sampleTime = (float)_sampleMsecs / 1000;
			float stabilizeTime = (float)StabilizeTime.TotalMilliseconds/1000;
			this._burninData = new TORDAVAN.UserClient.Data.Blocks.Burnin(0, stabilizeTime, 0, sampleTime, false, DeviceDistance, UnitType.getUnit(DeviceUnit));
			this._burninData.TolerancePerc = 0;
			this._burninData.ToleranceCount = 0;
			this._burninData.IndexStart = 0;
			this._burninData.IndexInterim = 0;
			measurementList = new List<(DateTime, float)>();
		}

		/// <summary>
		/// Runs the stabilization: takes a reference measurement to fix unit, distance and scope
		/// factor, switches the lamp on, then blocks in the message loop while timer ticks collect
		/// readings, and finalizes after the loop stops.
		/// </summary>
		public override ObjectID Execute(ILaboratory labor)
		{
			// A WaitTime of zero falls back to StabilizeTime; _PrepareStabilization later
			// overwrites it with StabilizeTime anyway.
			if (this.WaitTime.TotalSeconds == 0)
			{
				this.WaitTime = this.StabilizeTime;
			}
			bool isvirtual = labor is VirtualGoniometer.VirtualGoniometer;
			Type myType = GetType();
			DeviceDistance = 0;
			DeviceUnit = UnitType.None;
			this._scopeFactor = 1;
			this._StabilizeCompleted = false;
			lock (burninlockobject)
			{
				burninduration_msec = 0;
			}

			if (StartExecuting(labor))
			{
				if (labor is ILaborMeasurement measurement)
				{
					ResultValue spResult = null;
					spResult = ((ILaboratory)measurement)._Measure(true, true, new MeasureParameter("Stabilize")) as ResultValue;
					if (measurement is ILaborGoniometer gonioMeasurement)
					{
						var scope = gonioMeasurement.Scope;
						ResultPoint deviceresult = gonioMeasurement._MeasurePoint(this.H, this.V) as ResultPoint;
						if (deviceresult != null)
						{
							DeviceDistance = deviceresult.Distance;
							DeviceUnit = UnitType.getUnit(deviceresult.Unit);
							DeviceResult = deviceresult.E;
							if (scope != null)
							{
								// With a scope the result is translated into the scope's unit and
								// distance, and the factor converts every later reading the same
								// way.
								spResult = scope.Translate(deviceresult);
								this._scopeFactor = scope.UnitFactor(deviceresult.Distance, deviceresult.Unit, deviceresult.X, deviceresult.Y);
							}
							else
							{
								spResult = deviceresult;
							}
						}
					}
					if (spResult != null)
					{
						Distance = spResult.Distance;
						ResultUnit = UnitType.getUnit(spResult.Unit);
						Log.Info(String.Format("Result Unit:{0} Dist:{1}",
						UnitType.getUnitString(spResult.Unit), spResult.Distance));
					}

					measurement._SetPowerON();
					measurement._UpdateCommand(ObjectID);

					// Sampling runs only when the interval is at least 500 ms and fits at least
					// twice into StabilizeTime; e.g. 1000 ms against 60 s passes, 1000 ms against
					// 1.5 s is skipped and the command goes straight to the completion check with
					// no curve.
					if ((499 < SampleTime.TotalMilliseconds) && (SampleTime.TotalMilliseconds * 2 < this.StabilizeTime.TotalMilliseconds))
					{
						this._sampleMsecs = SampleTime.TotalMilliseconds;
						this._Application._MessageLoopReset();
						this._PrepareStabilization(measurement);
						this._PrepareBurninData();
						this.Data = this._burninData.Pack();
						this._Application._MessageLoopRun();
						this._FinalizeStabilization(measurement);
					}
					// The command is marked done and the lamp's last values are updated unless the
					// laboratory reports an abort; a skipped sampling window still ends as done.
					if (!measurement._AbortCommand())
					{
						measurement._UpdateBulbLastValues();
						m_ExecuteState = CommandState.csDone;
					}
				}
			}
			return StopExecuting(labor);
		}
		/// <summary>
		/// Takes one reading, retrying on a value of 1E-4 or less, adds it to the list and rebuilds
		/// the curve; returns true once the readings span WaitTime, the virtual device has no more
		/// data, or StopWaiting was set.
		/// </summary>
		protected virtual bool NextSingleMeasurement(TimeSpan runtime)
		{
			bool isvirtual = m_labor is VirtualGoniometer.VirtualGoniometer;
			lock (burninlockobject)
			{
				this.burninduration_msec = runtime.TotalMilliSeconds();
			}
			TimeSpan waittime = this.WaitTime;
			int loopCount = 0;

			float lastMeasure = -1;
			DateTime measuredate;
			bool virtualFinished = false;
			for (; ; )
			{
				Tools.General.Result measureResult = m_Laboratory._Measure(false, true, null);
				measuredate = DateTime.Now;
				if (isvirtual)
				{
					// A virtual run stamps each reading with the simulated run time, so the curve
					// does not depend on how fast the simulation runs.
					measuredate = _startTime + runtime;
				}
				// A null result from the virtual device means its recorded data is exhausted and
				// ends the run.
				if(isvirtual && measureResult==null)
				{
					virtualFinished = true;
					break;
				}
				// Result.Empty is compared by reference, so only that exact instance counts as an
				// empty reading.
				if((object)measureResult==(object)Result.Empty)
				{
					lastMeasure = -1;
				}
				else if (measureResult is ResultValue)
				{
					lastMeasure = (measureResult as ResultValue).E;
				}
				else if (measureResult is ResultMultiFlicker flickerResult)
				{
					// A flicker result counts as the mean of its first channel's samples, or as no
					// reading when it has no channels.
					lastMeasure = (float)(flickerResult.Results.Length == 0 ? -1 : flickerResult.Results[0].Data.Average());
				}
				if (0.0001 < lastMeasure)
				{
					break;
				}
				Log.Debug(String.Format("measured value is {0}<= 1E-4", lastMeasure));
				loopCount += 1;
				// Hardware retries up to six readings 100 ms apart; a virtual run takes one
				// reading, since retrying would return the next recorded value.
				if (isvirtual || 5 < loopCount)
				{
					break;
				}
				if (!isvirtual)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
			if (loopCount > 1)
			{
				Log.Debug(String.Format("loopCount={0}", loopCount));
			}
			scopeMValue = lastMeasure * _scopeFactor;
			// Readings that are still -1 after the retries are left out of the list, but a small
			// non-negative value of 1E-4 or less is kept.
			if(lastMeasure>=0)
				measurementList.Add((measuredate, lastMeasure));
			FillArrayWithMeasurements(measurementList);
			if(measurementList!=null && measurementList.Count>0)
			{
				// The stop check uses the span from the first to the last kept reading, not the
				// run time, so readings dropped at the start delay the end.
				var tdif = measurementList.Last().Item1.Subtract(measurementList.First().Item1);
				if (tdif >= WaitTime || virtualFinished)
				{
					this.m_StopWaiting = true;
				}
			}
			return this.m_StopWaiting;
		}

		/// <summary>
		/// Resamples the irregularly timed readings onto the fixed sample grid by linear
		/// interpolation, starting at the first reading's time; e.g. readings at 0, 1100 and 1950
		/// ms with a 1000 ms interval fill slots 0 and 1 (at 0 and 1000 ms), and _index becomes 1.
		/// </summary>
		private void FillArrayWithMeasurements(List<(DateTime, float)> measurementList)
		{
			var sampletimemilliseconds = this.SampleMsecs;
			var sampleTime = this.SampleTime;
			try
			{
				if (measurementList != null && measurementList.Count > 0)
				{
					var starttime = measurementList.First().Item1;
					double[] timeInMilliseconds = measurementList.Select(m => m.Item1.Subtract(starttime).TotalMilliseconds).ToArray();
					double[] measurements = measurementList.Select(m => (double)m.Item2).ToArray();

					// Capping at WaitTime keeps the interpolation from writing slots beyond the
					// requested duration.
					double lastmilliseconds = Math.Min(timeInMilliseconds.Last(), WaitTime.TotalMilliseconds);
					// At least two points are needed for the spline, so a single reading leaves
					// the curve untouched.
					if (measurementList.Count > 1)
					{
						#region Linear Interpolator
						var interpol = MathNet.Numerics.Interpolation.LinearSpline.Interpolate(timeInMilliseconds, measurements);
						double tick = 0;
						int index = 0;
						while (tick <= lastmilliseconds)
						{
							double interpolvalue = interpol.Interpolate(tick);
							this._burninData[index] = (float)interpolvalue;
							index++;
							tick += sampletimemilliseconds;
						}
						// _index is the last filled slot, so it is one less than the number of
						// slots written.
						this._index = index-1;
						this._burninData.SampleIndex = _index;
						Interlocked.Decrement(ref m_TickCounter);
						this._burninData.UpdateMinMax();
						#endregion
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message + "\r\n" + ex.StackTrace, ex);
			}


		}

		/// <summary>
		/// Detaches the StopWaiting handler and disposes the timer before the final resample, so no
		/// further tick can change the readings while the last curve is built.
		/// </summary>
		protected virtual void _FinalizeStabilization(ILaboratory labor)
		{
			((INotificationProperty)this._prop_StopWaiting).ValueChanged -= this._prop_StopWaiting_ValueChanged;
			if (_stabilizeTimer != null)
			{
				_stabilizeTimer.Dispose();
				_stabilizeTimer = null;
			}
			FillArrayWithMeasurements(measurementList);
			labor._SetCompletionState(CompletionState.csExecuting);
		}
		/// <summary>
		/// Clearing Data also clears the recorded curve that Measure and the Excel export read
		/// from.
		/// </summary>
		public override void Reset(HashSet<ObjectID> visited = null)
		{
			base.Reset(visited);
			this.Data = VELNENEX.Core.Types.Blob.BlobData.Empty;
			this._StabilizeCompleted = false;
		}
		/// <summary>
		/// Setting StopWaiting raises the property handler, which ends the run at the next
		/// measurement.
		/// </summary>
		public override void SkipCommand()
		{
			this.StopWaiting = true;
			_Repository._Synchronize();
		}

		/// <summary>
		/// The result scope comes from the enclosing Program, or from the program of the parent
		/// Measurement; without one the command's own unit and distance are used, and a geometry is
		/// set only for a Lx program.
		/// </summary>
		public Scope _GetScope()
		{
			
			var program = _FindParent<Program>();
			if (program == null)
			{
				var parentMeasurement = _FindParent<Measurement>();
				if (parentMeasurement != null)
				{
					program = ((IObjectAccess)_Repository).TryGet<Program>(parentMeasurement.Program);
				}
			}
			Scope.GeometryType geo = 0;
			ObjectID unit = ResultUnit;
			float dist = Distance;
			if (program != null)
			{
				if (program.ResultUnit.Equals(UnitType.Lx))
				{
					geo = TORDAVAN.UserClient.Datatypes.Geometry.GetGeometry(program.ResultGeometry);
				}
				unit = program.ResultUnit;
				dist = program.ResultDistance;
			}
			Scope scope = new Scope(UnitType.getUnit(unit), dist, H, V, geo);
			return scope;
		}

		/// <summary>
		/// When a particular object is requested, any other command returns true without writing,
		/// so the export of the others goes on.
		/// </summary>
		public bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
		{
			if (dedicatedObjectID.IsValid() && !dedicatedObjectID.Equals(ObjectID))
				return true;
			var burnin = TORDAVAN.UserClient.Data.Blocks.BlockData.TryUnpack(this.Data, this._GetScope()) as TORDAVAN.UserClient.Data.Blocks.Burnin;
			if (context == null || burnin == null)
				return false;
			var ws = context.NewWorkSheet(Name, false);
			if (ws == null)
				return false;
			int row = 1;
			int col = 1;
			ws.Cell(row, col).SetValue("Timestamp");
			ws.Cell(row, col + 1).SetValue("Value");
			row++;
			// Timestamps start at the block's start and grow by its step, which is in seconds as
			// set in _PrepareBurninData.
			float timestamp = burnin.From;
			// Row 1 holds the headers, so data rows run from 2 to Length + 1.
			var timestampRange = ws.Range(row, col, burnin.Length + 1, col);
			timestampRange.Style.NumberFormat.Format = "0.00";
			var valuesRange = ws.Range(row, col + 1, burnin.Length + 1, col + 1);
			valuesRange.Style.NumberFormat.Format = "0.0000";
			for (int i = 0; i < burnin.Length; i++)
			{
				ws.Cell(row, col).SetValue(timestamp);
				ws.Cell(row, col + 1).SetValue(burnin[i]);
				timestamp += burnin.Step;
				row++;
			}
			context.CloseWorkSheet();
			return true;
		}

		void TimerTick(object stateinfo)
		{
			// The timer fires on a pool thread, so the work is posted to the application's message
			// loop and each measurement runs there rather than on the timer thread.
			_Application.BeginInvoke(new Action(_SyncTimerTick));
		}

		private void _SyncTimerTick()
		{
			bool isvirtual = m_labor != null && m_labor is VirtualGoniometer.VirtualGoniometer;
			// Only the first tick of a run sets the start time; later ticks measure their run time
			// against it.
			if(_startTime==default(DateTime))
			{
				_startTime = DateTime.Now;
			}
			DateTime measuredate = DateTime.Now;
			bool finished = false;
			do
			{
				_ = Interlocked.Increment(ref m_TickCounter);
				// A tick that arrives while the previous one is still measuring does nothing; the
				// flag stays set after the final tick, so no further measurement starts once the
				// loop is stopped.
				if (!TimerCallbackEntered)
				{

					TimerCallbackEntered = true;
					TimeSpan runTime = measuredate.Subtract(_startTime);
					finished = this.NextSingleMeasurement(runTime);

					// The burn-in block has a fixed length derived from StabilizeTime and the
					// sample interval; once the interpolated index reaches it the run ends as
					// completed even if WaitTime has not passed yet.
					if (!finished && this._burninData.Length <= _index)
					{
						finished = true;
						this._StabilizeCompleted = true;
					}
					if (!isvirtual)
					{
						this.MeasureResult = scopeMValue;
						this.Data = this._burninData.Pack();
						this.DoneTime = runTime;
					}
					// Stopping the message loop returns control to Execute, which then finalizes;
					// on a hardware run the flag is cleared again only when the run continues.
					if (finished || this.AbortCommand())
					{
						finished = true;
						_Application._MessageLoopStop();
					}
					else
					{
						TimerCallbackEntered = false;
					}
					// The virtual run advances simulated time by one sample interval per pass
					// instead of waiting for the clock.
					if(isvirtual)
					{
						measuredate += this.SampleTime;
						this._Application._Tumalwas(1);
					}
				}
				// A virtual run finalizes here, inside the tick, and takes DoneTime from the last
				// recorded run time rather than from the clock.
				if (finished && isvirtual==true)
				{
					MeasureResult = scopeMValue;
					this.Data = this._burninData.Pack();
					lock (burninlockobject)
					{
						this.DoneTime = this.burninduration_msec.FromMilliSeconds();
					}
					this._FinalizeStabilization(m_labor);
				}
			}
			while (isvirtual == true && finished == false);
		}

		private void _prop_StopWaiting_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
		{
			this.m_StopWaiting = this.StopWaiting;
		}

		TORDAVAN.UserClient.Data.Blocks.Burnin _measuredBurnIn;
		private float[] _measuredBurnInValues;
		private float _lastValidMillisecond;
		private float[] _burnInMilliseconds;
		private int _measuredCount;

		/// <summary>
		/// Unpacks Data once and caches it; the cache is not cleared when Data changes later.
		/// </summary>
		public TORDAVAN.UserClient.Data.Blocks.Burnin MeasuredBurnIn
		{
			get
			{
				if (_measuredBurnIn == null)
				{
					if (this.Data.HasData && this.Data.Size > 0)
					{
						_measuredBurnIn = BlockData.TryUnpack(this.Data, this._GetScope()) as TORDAVAN.UserClient.Data.Blocks.Burnin;
						if (_measuredBurnIn == null)
							return null;
						_measuredBurnInValues = _measuredBurnIn.GetAllValues().ToArray();
						// The last positive value marks how far the recorded curve reaches; with
						// no positive value this is -1 and every run time counts as beyond the curve.
						int lastvalidindex = Array.FindLastIndex(_measuredBurnInValues, value => value > 0);
						lastvalue = _measuredBurnInValues.Last();
						_burnInMilliseconds = GenerateMilliseconds(this.SampleTime, this.StabilizeTime);
						LastValidMillisecond = lastvalidindex >= 0 ? _burnInMilliseconds[lastvalidindex] : -1f;

						// The first exact zero is taken as the end of the measured part; with no
						// zero the whole block counts as measured.
						MeasuredCount = Array.IndexOf(this._measuredBurnInValues, 0f);
						if (MeasuredCount < 0)
							MeasuredCount = this._measuredBurnInValues.Length;
					}
				}
				return _measuredBurnIn;
			}
		}

		/// <summary>
		/// Builds the sample time grid in ms, one entry more than the number of intervals; e.g.
		/// 1000 ms over 60 s gives 61 entries, 0 to 60000.
		/// </summary>
		public static float[] GenerateMilliseconds(TimeSpan sampleTime, TimeSpan stabilizeTime)
		{
			int max = (int)Math.Round(stabilizeTime.TotalMilliseconds / sampleTime.TotalMilliseconds, 0) + 1;
			float[] result = new float[max];
			for (int i = 0; i < max; i++)
			{
				result[i] = (float)(sampleTime.TotalMilliseconds * i);
			}
			return result;
		}

		public float[] MeasuredBurnInValues
		{
			get { return _measuredBurnInValues; }
		}

		public float LastValidMillisecond
		{
			get { return _lastValidMillisecond; }
			private set { _lastValidMillisecond = value; }
		}

		public float[] BurnInMilliseconds
		{
			get { return _burnInMilliseconds; }
		}

		public int MeasuredCount
		{
			get { return _measuredCount; }
			private set { _measuredCount = value; }
		}

		float lastvalue;
		/// <summary>
		/// Simulates a reading of target at its elapsed run time from this command's recorded
		/// curve; returns null once that time lies beyond the last positive sample.
		/// </summary>
		public Result Measure(Stabilize target, float[] relativezero)
		{
			Result result = null;
			if (this.MeasuredBurnIn != null)
			{
				double measuredduration = 0;
				lock (target.burninlockobject)
				{
					measuredduration = target.burninduration_msec;
				}
				if (measuredduration > LastValidMillisecond)
				{
					result = null;
				}
				else
				{
					Scope burninScope = null;
					if (this.MeasuredBurnIn != null)
						burninScope = new Scope(MeasuredBurnIn.Unit, MeasuredBurnIn.Distance, Scope.GeometryType.Circle);
					Scope targetScope = new Scope(ConversionHelper.GetResultUnit(target.ResultUnit), target.Distance, Scope.GeometryType.Circle);

					var sampledvalue = this.SampleMeasuredValues(measuredduration.FromMilliSeconds());
					var burninresult = new ResultPoint(0, MeasuredBurnIn.Distance, MeasuredBurnIn.Unit, 0, 0, sampledvalue, false);
					var result2target = targetScope.Translate(burninresult);
					// A zero sample keeps the target's unit and distance but puts the relative
					// zero coordinates into the point.
					if (sampledvalue == 0)
					{
						result = new ResultPoint(0, result2target.Distance, result2target.Unit, relativezero[0], relativezero[1], 0, false);
					}
					else
						result = result2target;
				}
			}
			else
				Log.Warn("No BurnIn data available");
			return result;
		}

		/// <summary>
		/// Linearly interpolates the recorded curve at the given time; past the measured part or
		/// past the grid it returns the block's last value.
		/// </summary>
		private float SampleMeasuredValues(TimeSpan burninduration)
		{
			float result = 0;
			if (this.MeasuredBurnIn == null)
				return 0;
			float measuredtimestamp = (float)burninduration.TotalMilliseconds;
			int leftindex = Tools.Math.Searching.BinarySearch.LeftIndex(BurnInMilliseconds, measuredtimestamp);
			// A time on or after the last grid point moves the left index back one, so the pair
			// index, index + 1 stays inside the array.
			if (leftindex >= BurnInMilliseconds.Length - 1)//No right Neighbour
			{
				leftindex--;
			}
			if (leftindex > MeasuredCount)
			{
				return lastvalue;
			}
			else if (this.BurnInMilliseconds.Last() < measuredtimestamp)
			{
				return lastvalue;
			}
			else
			{
				result = Tools.Math.Interpolation.Linear(measuredtimestamp, BurnInMilliseconds[leftindex], BurnInMilliseconds[leftindex + 1],
					MeasuredBurnInValues[leftindex], MeasuredBurnInValues[leftindex + 1]);

			}
			return result;
		}


		public Result Measure(StabilizeTolerance target, float[] relativezero)
		{
			Result result = null;
			return result;
		}

		public Result Measure(StabilizeLED target, float[] relativezero)
		{
			Result result = null;
			return result;
		}

		public Result Measure(StabilizeLEDTolerance target, float[] relativezero)
		{
			Result result = null;
			return result;
		}
		public Result Measure(StabilizeInterimLEDTolerance target, float[] relativezero)
		{
			Result result = null;
			return result;
		}
		/// <summary>
		/// Only Stabilize targets are supported; every other type gives Result.Empty.
		/// </summary>
		public Result Measure(Command target, float[] relativezero)
		{
			Result _result = Result.Empty;
			Log.Info(string.Format("Virtually measuring {0} from {1}", target.GetType(), this.GetType()));
			if (target is Stabilize)
			{
				_result = this.Measure((Stabilize)target, relativezero);
			}
			else
			{
				Log.Warn(String.Format("Measure of {0} of type {1} is not supported so far", target, target.GetType()));
				_result = Result.Empty;
			}
			return _result;
		}


		public List<MatchMessage> CanConvert(Stabilize source, Stabilize target, float[] relativezero)
		{
			List<MatchMessage> matches = new List<MatchMessage>();
			return matches;
		}
		public List<MatchMessage> CanConvert(Stabilize source, StabilizeTolerance target, float[] relativezero)
		{
			List<MatchMessage> matches = new List<MatchMessage>();
			return matches;
		}
		public List<MatchMessage> CanConvert(Stabilize source, StabilizeLED target, float[] relativezero)
		{
			List<MatchMessage> matches = new List<MatchMessage>();
			return matches;
		}
		public List<MatchMessage> CanConvert(Stabilize source, StabilizeLEDTolerance target, float[] relativezero)
		{
			List<MatchMessage> matches = new List<MatchMessage>();
			return matches;
		}
		public List<MatchMessage> CanConvert(Stabilize source, StabilizeInterimLEDTolerance target, float[] relativezero)
		{
			List<MatchMessage> matches = new List<MatchMessage>();
			return matches;
		}

		/// <summary>
		/// Rates conversion by resolution and range: a target sample interval at least as long as
		/// the source's is sufficient resolution, and a target StabilizeTime no longer than the
		/// source's is in range.
		/// </summary>
		public List<MatchMessage> CanConvert(Command source, Command target, float[] relativezero)
		{
			List<MatchMessage> matches = new List<MatchMessage>();
			Type sourceType = source.GetType();
			Type targetType = target.GetType();

			//Rating additional for Stabilize <-> Stabilize
			if ((target as Stabilize).SampleTime >= (source as Stabilize).SampleTime)
			{
				matches.Add(new MatchMessage(String.Format("SampleTime of source ({0}) <= target ({1})", (source as Stabilize).SampleTime, (target as Stabilize).SampleTime), MatchRatings.SufficientResolution));
			}
			else
			{
				matches.Add(new MatchMessage(String.Format("SampleTime of source ({0}) > target ({1})", (source as Stabilize).SampleTime, (target as Stabilize).SampleTime), MatchRatings.InsufficientResolution));
			}
			if ((target as Stabilize).StabilizeTime <= (source as Stabilize).StabilizeTime)
			{
				matches.Insert(0, new MatchMessage(String.Format("StabilizeTime of source ({0}) >= target ({1})", (source as Stabilize).StabilizeTime, (target as Stabilize).StabilizeTime), MatchRatings.InRange));
			}
			else if ((target as Stabilize).SampleTime >= (source as Stabilize).SampleTime)
			{
				matches.Insert(0, new MatchMessage(String.Format("StabilizeTime of source ({0}) >= target ({1})", (source as Stabilize).StabilizeTime, (target as Stabilize).StabilizeTime), MatchRatings.NotInRange));
			}
			else
			{
				matches.Add(new MatchMessage(String.Format("StabilizeTime of source ({0}) >= target ({1})", (source as Stabilize).StabilizeTime, (target as Stabilize).StabilizeTime), MatchRatings.NotInRange));
			}

			// The specific overload is chosen by reflection from the runtime types of source and
			// target, so each new target type needs its own CanConvert overload here.
			MethodInfo canConvert = GetType().GetMethod("CanConvert", new Type[] { sourceType, targetType, typeof(float[]) });
			if (canConvert == null)
			{
				Log.Error(String.Format("No \"CanConvert\"-method found to invoke for source={0} and target={1}", sourceType, targetType));
				Debugger.Break();
				Log.Warn(String.Format("CanConvert from {0} of type {1} to {2} of type {3} is not supported so far", new object[]
				{
					source,
					sourceType,
					target,
					targetType
				}));
				matches.AddRange(new List<MatchMessage>());
			}
			else
			{
				matches.AddRange((List<MatchMessage>)canConvert.Invoke(this, new object[] { source, target, relativezero }));
			}

			return matches;
		}

		public bool Convert(Stabilize source, Stabilize target, float[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			return result;
		}
		public bool Convert(Stabilize source, StabilizeTolerance target, float[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			return result;
		}
		public bool Convert(Stabilize source, StabilizeLED target, float[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			return result;
		}
		public bool Convert(Stabilize source, StabilizeLEDTolerance target, float[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			return result;
		}
		public bool Convert(Stabilize source, StabilizeInterimLEDTolerance target, float[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			return result;
		}


		/// <summary>
		/// Only Stabilize to Stabilize is dispatched; any other pair raises and logs an exception,
		/// and the method returns false.
		/// </summary>
		public bool Convert(Command source, Command target, float[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			try
			{
				if (source is Stabilize && target is Stabilize)
				{
					result = this.Convert((Stabilize)source, (Stabilize)target, relativezero, sourceScope, targetScope);
				}
				else
				{
					throw new TORDAVAN.UserClient.VirtualGoniometer.Exceptions.ConversionNotSupportedException(String.Format("Convert from {0} of type {1} to {2} of type {3} is not supported so far", new object[]
				{
				source,
				source.GetType(),
				target,
				target.GetType()
				}), source, target);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return result;
		}

		#region Autogenerated properties


		public static readonly ObjectID _ClassID = new ObjectID("bc2b291a-4d99-4c2f-8f9e-197e8690af6c");

		/// <summary>Field ID of the WaitTime declaration</summary>
		public static readonly Guid _fieldID_WaitTime = new Guid("f2eb9801-f0e4-4311-9228-ff6a940035f9");
		/// <summary>WaitTime property (field name: WaitTime)</summary>
		/// <remarks>
		/// Timespan value used to wait to complete execution of the command
		/// </remarks>
		/// <seealso cref="_fieldID_WaitTime"/>
		public virtual IValueProperty<System.TimeSpan> _prop_WaitTime
		{
			get
			{
				if (this._m_prop_WaitTime == null)
				{
					base._CreateProperty<IValueProperty<System.TimeSpan>>(Commands.Stabilize._fieldID_WaitTime, ref this._m_prop_WaitTime);
				}
				return this._m_prop_WaitTime;
			}
			set { this._m_prop_WaitTime = value; }
		}

		/// <summary>Backing field for property <see cref="WaitTime"/></summary>
		/// <seealso cref="_prop_WaitTime"/>
		private VELNENEX.Core.IValueProperty<System.TimeSpan> _m_prop_WaitTime;
		/// <summary>property (field name: WaitTime) access.</summary>
		/// <remarks>Timespan value used to wait to complete execution of the command</remarks>
		/// <seealso cref="_prop_WaitTime"/>
		public System.TimeSpan WaitTime
		{
			get { return this._prop_WaitTime.Value; }
			set { this._prop_WaitTime.Value = value; }
		}


		/// <summary>Field ID of the StopWaiting declaration</summary>
		public static readonly Guid _fieldID_StopWaiting = new Guid("8f52091a-7ea1-4a4f-bbd6-8d42752c4678");
		/// <summary>StopWaiting property (field name: StopWaiting)</summary>
		/// <remarks>
		/// Stopping the execution of the command
		/// </remarks>
		/// <seealso cref="_fieldID_StopWaiting"/>
		public virtual IValueProperty<bool> _prop_StopWaiting
		{
			get
			{
				if (this._m_prop_StopWaiting == null)
				{
					base._CreateProperty<IValueProperty<bool>>(Commands.Stabilize._fieldID_StopWaiting, ref this._m_prop_StopWaiting);
				}
				return this._m_prop_StopWaiting;
			}
			set { this._m_prop_StopWaiting = value; }
		}

		/// <summary>Backing field for property <see cref="StopWaiting"/></summary>
		/// <seealso cref="_prop_StopWaiting"/>
		private VELNENEX.Core.IValueProperty<bool> _m_prop_StopWaiting;
		/// <summary>property (field name: StopWaiting) access.</summary>
		/// <remarks>Stopping the execution of the command</remarks>
		/// <seealso cref="_prop_StopWaiting"/>
		public bool StopWaiting
		{
			get { return this._prop_StopWaiting.Value; }
			set { this._prop_StopWaiting.Value = value; }
		}


		/// <summary>Field ID of the Message declaration</summary>
		public static readonly Guid _fieldID_Message = new Guid("9c0054c8-f3cd-4648-a004-7188f52597df");
		/// <summary>Message property (field name: Message)</summary>
		/// <remarks>
		/// Message displayed to describe the currently executing command via a dialog box
		/// </remarks>
		/// <seealso cref="_fieldID_Message"/>
		public virtual IValueProperty<System.String> _prop_Message
		{
			get
			{
				if (this._m_prop_Message == null)
				{
					base._CreateProperty<IValueProperty<System.String>>(Commands.Stabilize._fieldID_Message, ref this._m_prop_Message);
				}
				return this._m_prop_Message;
			}
			set { this._m_prop_Message = value; }
		}

		/// <summary>Backing field for property <see cref="Message"/></summary>
		/// <seealso cref="_prop_Message"/>
		private VELNENEX.Core.IValueProperty<System.String> _m_prop_Message;
		/// <summary>property (field name: Message) access.</summary>
		/// <remarks>Message displayed to describe the currently executing command via a dialog box</remarks>
		/// <seealso cref="_prop_Message"/>
		public System.String Message
		{
			get
			{
				if (!String.IsNullOrEmpty(this._prop_Message.Value))
					return this._prop_Message.Value;
				else
					return this._prop_Name.Value;
			}
			set { this._prop_Message.Value = value; }
		}


		/// <summary>Field ID of the StabilizeTime declaration</summary>
		public static readonly Guid _fieldID_StabilizeTime = new Guid("59fcecf3-b277-4c5f-aa0e-95d5a7ea4616");
		/// <summary>StabilizeTime property (field name: StabilizeTime)</summary>
		/// <remarks>
		/// Time to stabilize a measurement value
		/// </remarks>
		/// <seealso cref="_fieldID_StabilizeTime"/>
		public virtual IValueProperty<System.TimeSpan> _prop_StabilizeTime
		{
			get
			{
				if (this._m_prop_StabilizeTime == null)
				{
					base._CreateProperty<IValueProperty<System.TimeSpan>>(Commands.Stabilize._fieldID_StabilizeTime, ref this._m_prop_StabilizeTime);
				}
				return this._m_prop_StabilizeTime;
			}
			set { this._m_prop_StabilizeTime = value; }
		}

		/// <summary>Backing field for property <see cref="StabilizeTime"/></summary>
		/// <seealso cref="_prop_StabilizeTime"/>
		private VELNENEX.Core.IValueProperty<System.TimeSpan> _m_prop_StabilizeTime;
		/// <summary>property (field name: StabilizeTime) access.</summary>
		/// <remarks>Time to stabilize a measurement value</remarks>
		/// <seealso cref="_prop_StabilizeTime"/>
		public System.TimeSpan StabilizeTime
		{
			get { return this._prop_StabilizeTime.Value; }
			set { this._prop_StabilizeTime.Value = value; }
		}


		/// <summary>Field ID of the SampleTime declaration</summary>
		public static readonly Guid _fieldID_SampleTime = new Guid("8aeb44e6-c836-4fe0-9cc4-8ebfabd44a9c");
		/// <summary>SampleTime property (field name: SampleTime)</summary>
		/// <remarks>
		/// Intervall time of two measurements
		/// </remarks>
		/// <seealso cref="_fieldID_SampleTime"/>
		public virtual IValueProperty<System.TimeSpan> _prop_SampleTime
		{
			get
			{
				if (this._m_prop_SampleTime == null)
				{
					base._CreateProperty<IValueProperty<System.TimeSpan>>(Commands.Stabilize._fieldID_SampleTime, ref this._m_prop_SampleTime);
				}
				return this._m_prop_SampleTime;
			}
			set { this._m_prop_SampleTime = value; }
		}

		/// <summary>Backing field for property <see cref="SampleTime"/></summary>
		/// <seealso cref="_prop_SampleTime"/>
		private VELNENEX.Core.IValueProperty<System.TimeSpan> _m_prop_SampleTime;
		/// <summary>property (field name: SampleTime) access.</summary>
		/// <remarks>Intervall time of two measurements</remarks>
		/// <seealso cref="_prop_SampleTime"/>
		public System.TimeSpan SampleTime
		{
			get { return this._prop_SampleTime.Value; }
			set { this._prop_SampleTime.Value = value; }
		}


		/// <summary>Field ID of the DeviceDistance declaration</summary>
		public static readonly Guid _fieldID_DeviceDistance = new Guid("1cdcaa80-fc9e-47ac-a6dc-f97b485e9527");
		/// <summary>DeviceDistance property (field name: DeviceDistance)</summary>
		/// <remarks>
		/// The distance of the result of the measurement, can be from 1 Meter/Feet or others. On order to compare results the distance cane be converted to dedicated scope.
		/// </remarks>
		/// <seealso cref="_fieldID_DeviceDistance"/>
		public virtual IValueProperty<System.Single> _prop_DeviceDistance
		{
			get
			{
				if (this._m_prop_DeviceDistance == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_DeviceDistance, ref this._m_prop_DeviceDistance);
				}
				return this._m_prop_DeviceDistance;
			}
			set { this._m_prop_DeviceDistance = value; }
		}

		/// <summary>Backing field for property <see cref="DeviceDistance"/></summary>
		/// <seealso cref="_prop_DeviceDistance"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_DeviceDistance;
		/// <summary>property (field name: DeviceDistance) access.</summary>
		/// <remarks>The distance of the result of the measurement, can be from 1 Meter/Feet or others. On order to compare results the distance cane be converted to dedicated scope.</remarks>
		/// <seealso cref="_prop_DeviceDistance"/>
		public System.Single DeviceDistance
		{
			get { return this._prop_DeviceDistance.Value; }
			set { this._prop_DeviceDistance.Value = value; }
		}


		/// <summary>Field ID of the DeviceUnit declaration</summary>
		public static readonly Guid _fieldID_DeviceUnit = new Guid("10bcca07-d859-46f2-972d-a409032eebad");
		/// <summary>DeviceUnit property (field name: DeviceUnit)</summary>
		/// <remarks>
		/// Unit where the result is measured, e.g. Lx, Cd, Imol
		/// </remarks>
		/// <seealso cref="_fieldID_DeviceUnit"/>
		public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_DeviceUnit
		{
			get
			{
				if (this._m_prop_DeviceUnit == null)
				{
					base._CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(Commands.Stabilize._fieldID_DeviceUnit, ref this._m_prop_DeviceUnit);
				}
				return this._m_prop_DeviceUnit;
			}
			set { this._m_prop_DeviceUnit = value; }
		}

		/// <summary>Backing field for property <see cref="DeviceUnit"/></summary>
		/// <seealso cref="_prop_DeviceUnit"/>
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_DeviceUnit;
		/// <summary>property (field name: DeviceUnit) access.</summary>
		/// <remarks>Unit where the result is measured, e.g. Lx, Cd, Imol</remarks>
		/// <seealso cref="_prop_DeviceUnit"/>
		public VELNENEX.Core.ObjectID DeviceUnit
		{
			get { return this._prop_DeviceUnit.Value; }
			set { this._prop_DeviceUnit.Value = value; }
		}


		/// <summary>Field ID of the DeviceResult declaration</summary>
		public static readonly Guid _fieldID_DeviceResult = new Guid("d02d12d3-cc6d-44b4-afa4-868a8c610fa2");
		/// <summary>DeviceResult property (field name: DeviceResult)</summary>
		/// <seealso cref="_fieldID_DeviceResult"/>
		public virtual IValueProperty<System.Single> _prop_DeviceResult
		{
			get
			{
				if (this._m_prop_DeviceResult == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_DeviceResult, ref this._m_prop_DeviceResult);
				}
				return this._m_prop_DeviceResult;
			}
			set { this._m_prop_DeviceResult = value; }
		}

		/// <summary>Backing field for property <see cref="DeviceResult"/></summary>
		/// <seealso cref="_prop_DeviceResult"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_DeviceResult;
		/// <summary>property (field name: DeviceResult) access.</summary>
		/// <seealso cref="_prop_DeviceResult"/>
		public System.Single DeviceResult
		{
			get { return this._prop_DeviceResult.Value; }
			set { this._prop_DeviceResult.Value = value; }
		}


		/// <summary>Field ID of the Distance declaration</summary>
		public static readonly Guid _fieldID_Distance = new Guid("6e704dc1-ac40-42f3-a2d9-47a8ae588594");
		/// <summary>Distance property (field name: Distance)</summary>
		/// <remarks>
		/// The distance of the result of the measurement, can be from 1 Meter/Feet or others. On order to compare results the distance cane be converted to dedicated scope.
		/// </remarks>
		/// <seealso cref="_fieldID_Distance"/>
		public virtual IValueProperty<System.Single> _prop_Distance
		{
			get
			{
				if (this._m_prop_Distance == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_Distance, ref this._m_prop_Distance);
				}
				return this._m_prop_Distance;
			}
			set { this._m_prop_Distance = value; }
		}

		/// <summary>Backing field for property <see cref="Distance"/></summary>
		/// <seealso cref="_prop_Distance"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_Distance;
		/// <summary>property (field name: Distance) access.</summary>
		/// <remarks>The distance of the result of the measurement, can be from 1 Meter/Feet or others. On order to compare results the distance cane be converted to dedicated scope.</remarks>
		/// <seealso cref="_prop_Distance"/>
		public System.Single Distance
		{
			get { return this._prop_Distance.Value; }
			set { this._prop_Distance.Value = value; }
		}


		/// <summary>Field ID of the MeasureResult declaration</summary>
		public static readonly Guid _fieldID_MeasureResult = new Guid("a41b202e-d691-4591-ad4b-d17241329db5");
		/// <summary>MeasureResult property (field name: MeasureResult)</summary>
		/// <seealso cref="_fieldID_MeasureResult"/>
		public virtual IValueProperty<System.Single> _prop_MeasureResult
		{
			get
			{
				if (this._m_prop_MeasureResult == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_MeasureResult, ref this._m_prop_MeasureResult);
				}
				return this._m_prop_MeasureResult;
			}
			set { this._m_prop_MeasureResult = value; }
		}

		/// <summary>Backing field for property <see cref="MeasureResult"/></summary>
		/// <seealso cref="_prop_MeasureResult"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_MeasureResult;
		/// <summary>property (field name: MeasureResult) access.</summary>
		/// <seealso cref="_prop_MeasureResult"/>
		public System.Single MeasureResult
		{
			get { return this._prop_MeasureResult.Value; }
			set { this._prop_MeasureResult.Value = value; }
		}


		/// <summary>Field ID of the ResultUnit declaration</summary>
		public static readonly Guid _fieldID_ResultUnit = new Guid("44239523-0cfe-41fe-adcd-f1f86862e4fe");
		/// <summary>ResultUnit property (field name: ResultUnit)</summary>
		/// <remarks>
		/// The unit of the result measured, e.g. Lx, Cd, Imol
		/// </remarks>
		/// <seealso cref="_fieldID_ResultUnit"/>
		public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_ResultUnit
		{
			get
			{
				if (this._m_prop_ResultUnit == null)
				{
					base._CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(Commands.Stabilize._fieldID_ResultUnit, ref this._m_prop_ResultUnit);
				}
				return this._m_prop_ResultUnit;
			}
			set { this._m_prop_ResultUnit = value; }
		}

		/// <summary>Backing field for property <see cref="ResultUnit"/></summary>
		/// <seealso cref="_prop_ResultUnit"/>
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_ResultUnit;
		/// <summary>property (field name: ResultUnit) access.</summary>
		/// <remarks>The unit of the result measured, e.g. Lx, Cd, Imol</remarks>
		/// <seealso cref="_prop_ResultUnit"/>
		public VELNENEX.Core.ObjectID ResultUnit
		{
			get { return this._prop_ResultUnit.Value; }
			set { this._prop_ResultUnit.Value = value; }
		}


		/// <summary>Field ID of the Data declaration</summary>
		public static readonly Guid _fieldID_Data = new Guid("059bbe9e-c272-4edf-bc0a-113e28234ae2");
		/// <summary>Data property (field name: Data)</summary>
		/// <remarks>
		/// In this section you will find optional information about the command including:<br/><br/>
		/// * V- Stabilize Voltage<br/>
		/// * I- Requested current<br/>
		/// * A- Actual current<br/>
		/// * AV- Actual Voltage<br/>
		/// * W- Requested Power<br/>
		/// * AW- Actual Power<br/>
		/// * 
		/// </remarks>
		/// <seealso cref="_fieldID_Data"/>
		public virtual IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_Data
		{
			get
			{
				if (this._m_prop_Data == null)
				{
					base._CreateProperty<IValueProperty<VELNENEX.Core.Types.Blob.BlobData>>(Commands.Stabilize._fieldID_Data, ref this._m_prop_Data);
				}
				return this._m_prop_Data;
			}
			set { this._m_prop_Data = value; }
		}

		/// <summary>Backing field for property <see cref="Data"/></summary>
		/// <seealso cref="_prop_Data"/>
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_Data;
		/// <summary>property (field name: Data) access.</summary>
		/// <remarks>In this section you will find optional information about the command including:<br/><br/>
		/// * V- Stabilize Voltage<br/>
		/// * I- Requested current<br/>
		/// * A- Actual current<br/>
		/// * AV- Actual Voltage<br/>
		/// * W- Requested Power<br/>
		/// * AW- Actual Power<br/>
		/// * </remarks>
		/// <seealso cref="_prop_Data"/>
		public VELNENEX.Core.Types.Blob.BlobData Data
		{
			get { return this._prop_Data.Value; }
			set { this._prop_Data.Value = value; }
		}


		/// <summary>Field ID of the GoAhead declaration</summary>
		public static readonly Guid _fieldID_GoAhead = new Guid("a93b2a56-2b14-4c37-b076-90b33d191213");
		/// <summary>GoAhead property (field name: GoAhead)</summary>
		/// <remarks>
		/// Command to be executed if measurement is valid
		/// </remarks>
		/// <seealso cref="_fieldID_GoAhead"/>
		public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_GoAhead
		{
			get
			{
				if (this._m_prop_GoAhead == null)
				{
					base._CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(Commands.Stabilize._fieldID_GoAhead, ref this._m_prop_GoAhead);
				}
				return this._m_prop_GoAhead;
			}
			set { this._m_prop_GoAhead = value; }
		}

		/// <summary>Backing field for property <see cref="GoAhead"/></summary>
		/// <seealso cref="_prop_GoAhead"/>
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_GoAhead;
		/// <summary>property (field name: GoAhead) access.</summary>
		/// <remarks>Command to be executed if measurement is valid</remarks>
		/// <seealso cref="_prop_GoAhead"/>
		public VELNENEX.Core.ObjectID GoAhead
		{
			get { return this._prop_GoAhead.Value; }
			set { this._prop_GoAhead.Value = value; }
		}


		/// <summary>Field ID of the H declaration</summary>
		public static readonly Guid _fieldID_H = new Guid("e9511e6c-788a-4eed-8cf1-244af3f195fc");
		/// <summary>H property (field name: H)</summary>
		/// <remarks>
		/// Horizontal angle
		/// </remarks>
		/// <seealso cref="_fieldID_H"/>
		public virtual IValueProperty<System.Single> _prop_H
		{
			get
			{
				if (this._m_prop_H == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_H, ref this._m_prop_H);
				}
				return this._m_prop_H;
			}
			set { this._m_prop_H = value; }
		}

		/// <summary>Backing field for property <see cref="H"/></summary>
		/// <seealso cref="_prop_H"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_H;
		/// <summary>property (field name: H) access.</summary>
		/// <remarks>Horizontal angle</remarks>
		/// <seealso cref="_prop_H"/>
		public System.Single H
		{
			get { return this._prop_H.Value; }
			set { this._prop_H.Value = value; }
		}


		/// <summary>Field ID of the V declaration</summary>
		public static readonly Guid _fieldID_V = new Guid("530755a6-a2d6-4405-929a-fae1cd9fe656");
		/// <summary>V property (field name: V)</summary>
		/// <remarks>
		/// Vertical angle
		/// </remarks>
		/// <seealso cref="_fieldID_V"/>
		public virtual IValueProperty<System.Single> _prop_V
		{
			get
			{
				if (this._m_prop_V == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_V, ref this._m_prop_V);
				}
				return this._m_prop_V;
			}
			set { this._m_prop_V = value; }
		}

		/// <summary>Backing field for property <see cref="V"/></summary>
		/// <seealso cref="_prop_V"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_V;
		/// <summary>property (field name: V) access.</summary>
		/// <remarks>Vertical angle</remarks>
		/// <seealso cref="_prop_V"/>
		public System.Single V
		{
			get { return this._prop_V.Value; }
			set { this._prop_V.Value = value; }
		}


		/// <summary>Field ID of the Grade declaration</summary>
		public static readonly Guid _fieldID_Grade = new Guid("e7e36ea4-a948-4d3e-a191-d9c3b25ce91a");
		/// <summary>Grade property (field name: Grade)</summary>
		/// <remarks>
		/// Inclination according to angle V
		/// </remarks>
		/// <seealso cref="_fieldID_Grade"/>
		public virtual IValueProperty<System.Single> _prop_Grade
		{
			get
			{
				if (this._m_prop_Grade == null)
				{
					base._CreateProperty<IValueProperty<System.Single>>(Commands.Stabilize._fieldID_Grade, ref this._m_prop_Grade);
				}
				return this._m_prop_Grade;
			}
			set { this._m_prop_Grade = value; }
		}

		/// <summary>Backing field for property <see cref="Grade"/></summary>
		/// <seealso cref="_prop_Grade"/>
		private VELNENEX.Core.IValueProperty<System.Single> _m_prop_Grade;
		/// <summary>property (field name: Grade) access.</summary>
		/// <remarks>Inclination according to angle V</remarks>
		/// <seealso cref="_prop_Grade"/>
		public System.Single Grade
		{
			get { return this._prop_Grade.Value; }
			set { this._prop_Grade.Value = value; }
		}




		#endregion

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
