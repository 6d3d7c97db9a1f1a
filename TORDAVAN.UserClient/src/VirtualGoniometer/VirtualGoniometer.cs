/*
 * Simulates a goniometer laboratory by answering measurement calls from data already stored in a
 * source measurement rather than from hardware. The private constructor sets the source
 * measurement, which supplies SourceScope and the flattened list of measured commands, then sets
 * the target program or single command and the target Scope. PrepareConversion builds a virtual
 * measurement holding a copy of the target, and CanConvert pairs each target command with a
 * measured source command in MatchResults and rates every pair. Convert walks MatchResults,
 * publishes each pair as CurrentCommandMatchResult and executes the target command with this
 * object as its laboratory. _MeasurePoint, _MeasureScan and _MeasureArea read that current pair to
 * let the source command produce the value. Positions, zero offsets, table position and power
 * history are only recorded in fields, and most hardware members return fixed values.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using log4net;

using VELNENEX.Core;
using VELNENEX.Core.Status;
using static VELNENEX.Core.Types.Blob;

using TORDAVAN.General;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Datatypes;

using Tools.Math;

using Result = Tools.General.Result;
using Exception = System.Exception;
using FloatInterval = Tools.Math.FloatInterval;
#endregion

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    public class VirtualGoniometer : ILaborGoniometer, ILaborMeasurement, ILaboratory
    {
        /// <summary>
        /// One logger for the class, keyed by the declaring type found through reflection, so every
        /// message from any instance goes to the same log4net logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Goniometer Interface

        #region Scope

        /// <summary>
        /// Backing field for the target scope. It is written by _SetScope, by the SourceScope
        /// setter and by the fallback in Convert, and it is null after _ClearScope.
        /// </summary>
        private TORDAVAN.General.Scope _scope;

        public TORDAVAN.General.Scope Scope
        {
            get => _scope;
            private set => _scope = value;
        }

        /// <summary>
		/// Sets the Scope of the virtual measurement.
        /// Needed because many functions in the InverseImageConroller check the scope, but it is not actually given to the measurement so far
		/// </summary>
		/// <param name="unit">The ResultUnit.</param>
		/// <param name="distance">The measuring distance / domains extent.</param>
		/// <returns>True, if successfull.</returns>
		public TORDAVAN.General.Scope _SetScope(TORDAVAN.General.Result.ResultUnit unit, float distance, TORDAVAN.General.Scope.GeometryType geometry = TORDAVAN.General.Scope.GeometryType.None)
        {
            // The new scope is stored whether or not IsValid succeeds; validity only picks the log
            // level. Callers that need a usable scope must check it themselves, as Convert does
            // before falling back to SourceScope.
            var scope = new TORDAVAN.General.Scope(unit, distance, geometry);

            if (!scope.IsValid())
            {
                Log.Warn(string.Format("Scope set with unit={0}, distance={1} and geometry={2} is NOT VALID", unit, distance, geometry));
            }
            else
            {
                Log.Debug(string.Format("Scope is set with unit={0}, distance={1} and geometry={2} is valid", unit, distance, geometry));
            }

            // Replaces any earlier scope, including the one the SourceScope setter copied in.
            // DifferentChannels compares against SourceScope from here on.
            this.Scope = scope;

            return Scope;
        }

        public void _ClearScope()
        {
            Log.Info("NO idea what the consequences of clearing the scope are...");
            // Leaves Scope null. Convert, _MeasurePoint, _MeasureScan, _MeasureArea and
            // TranslateIntoScope read Scope members without a null check, so a scope has to be set
            // again before any of them runs.
            this.Scope = null;
        }

        #endregion

        #region Event RaiseNewAreaScan

        /// <summary>
        /// Carries a pair of scan data and grid data. Inside this class it is raised only through
        /// RaiseNewAreaScan.
        /// </summary>
        public event EventHandler<Tuple<ScanData, GridData>> OnNewAreaScan;

        /// <summary>
        /// just to raise event, also for reaims, even without the need to listen to the event...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RaiseNewAreaScan(object sender, Tuple<ScanData, GridData> e)
        {
            // The null-conditional call makes raising with no subscribers a no-op instead of a
            // NullReferenceException.
            OnNewAreaScan?.Invoke(sender, e);
        }

        #endregion

        #region Information

        /// <summary>
        /// Fixed type string of the virtual laboratory. IsLaboratoryType tests it against a
        /// caller's type name.
        /// </summary>
        public string DefaultLaboratoryType => "VirtELVIFEN";

        /// <summary>
        /// Case-insensitive substring test against "VirtELVIFEN", so "virt" and "ELVIFEN" both match. A
        /// null labType throws.
        /// </summary>
        public bool IsLaboratoryType( string labType ) => DefaultLaboratoryType.ToUpper().Contains(labType.ToUpper());
      
        #region Hidden for ILaboratory

        /// <summary>
        /// Get the current MeaseDevice
        /// </summary>
        public IMeasureDevice ActiveMeasureDevice => null;

        #endregion


        /// <summary>
        /// There is no speed map in the virtual setting: reads give ObjectID.Null and the setter
        /// discards the value.
        /// </summary>
        public ObjectID SpeedMap { get => ObjectID.Null; set { } }

        #endregion Information

        #region Source - measurement or program (internal)

        #region SourceMeasurement

        /// <summary>
        /// Backing field for SourceMeasurement. Only the private constructor assigns the property,
        /// so the source is fixed for the lifetime of an instance.
        /// </summary>
        private Commands.Measurement _sourceMeasurement;

        public Commands.Measurement SourceMeasurement
        {
            get { return _sourceMeasurement; }
            private set {
                // The field is assigned before ResetResults runs because SourceRepository, which
                // ResetResults uses for its lookups, is derived from SourceMeasurement.
                _sourceMeasurement = value;

                // whenever the source measurement changes, reset all results
                ResetResults();

                // A null source takes the else branch and clears the derived command list and
                // stabilization.
                if (_sourceMeasurement != null)
                {
                    // get the program for the scope
                    Command sourceprogram = _sourceMeasurement.Program._TryGet<Program>(SourceRepository);
                    // or measurecommand
                    Command sourcemeasurecommand = _sourceMeasurement.Program._TryGet<MeasureCommand>(SourceRepository);
                    // A Program takes precedence over a MeasureCommand. Either one supplies
                    // SourceScope, and the SourceScope setter also overwrites the target Scope, so
                    // the constructor resets the target scope afterwards.
                    if (sourceprogram != null && sourceprogram is Commands.Program)
                    {
                        this.SourceScope = ((Commands.Program)sourceprogram).Scope;
                    }
                    else if (sourcemeasurecommand != null && sourcemeasurecommand is Commands.MeasureCommand)
                    {
                        this.SourceScope = ((Commands.MeasureCommand)sourcemeasurecommand).Scope;
                    }
                    else
                    {
                        Log.Warn("_sourceMeasurement.Program appears to be empty, or not of Type Program, nor MeasureCommand. This is not expected!");
                        // The early return skips filling MeasuredCommands, so later matching has
                        // no source candidates for this measurement.
                        return;
                    }

                    // Nested programs are flattened into their leaf commands. These leaves are the
                    // candidates every CommandMatchResult searches.
                    MeasuredCommands = GetMeasuredCommands(_sourceMeasurement);

                    // Reading the getter lazily loads the stabilize command from the source
                    // measurement. A missing one is only reported and does not block the setter.
                    if (this.MeasuredStabilization == null)
                    {
                        Log.Info("No stabilization data found in source");
                    }
                }
                else
                {
                    // Clearing the source drops both derived caches so no stale source commands
                    // remain for matching.
                    this.MeasuredCommands = null;
                    this.MeasuredStabilization = null;
                }
            }
        }
        #endregion // SourceMeasurement


        #endregion // Source

        #region Target - program (internal)

        /// <summary>
        /// Backing field for the target program. PrepareConversion copies this program into the
        /// virtual measurement.
        /// </summary>
        private Commands.Program _program;

        public Commands.Program Program
        {
            get { return _program; }
            // Any new target program invalidates the cached convertibility, so CanConvert must run
            // again before Convert will execute anything.
            set { _program = value; ResetResults(); }
        }

        /// <summary>
        /// If SourceMeasurement does not contain a program, it could also contain only a MeasureCommand, which is converted via SingleCommand
        /// this has to be a measurecommand which is also in the SourceMeasurement
        /// </summary>
        private Commands.Command _singleCommand;

        /// <summary>
        /// Holds a target that is a lone command, the counterpart of Program. HasProgram expects at
        /// most one of the two to be set.
        /// </summary>
        public Commands.Command SingleCommand
        {
            get { return _singleCommand; }
            // The setter warns when a MeasureCommand carries an invalid scope but stores it
            // anyway, then resets the cached results just as the Program setter does.
            set { _singleCommand = value; if (_singleCommand != null && _singleCommand is MeasureCommand && !((MeasureCommand)_singleCommand).Scope.IsValid()) { Log.Warn("Invalid Scope"); } ResetResults(); }
        }

        #endregion

        #region Target

        /// <summary>
        /// Cached display name of the virtual measurement. It stays empty until it is set or
        /// composed on first read.
        /// </summary>
        private string _targetName;

        public string TargetName
        {
            get
            {
                // The name is composed only while the field is empty and both the program and the
                // source exist. Once composed it is cached, so a later change of Program keeps the
                // old name until the field is cleared.
                if (string.IsNullOrEmpty(_targetName) && Program != null && SourceMeasurement != null)
                {
                    // compose from program and measurement...
                    _targetName = ConversionHelper.GetVirtualMeasurementName(Program.Name, SourceMeasurement.Name);
                   
                }
                // May return null or empty when neither a name was set nor the composing
                // conditions were met.
                return _targetName;
            }
            set
            {
                // Empty names are stored but not pushed into the virtual measurement, so an empty
                // value never blanks an existing measurement name.
                _targetName = value;

                if (!(string.IsNullOrEmpty(_targetName))
                    && VirtualMeasurement != null)
                {
                    VirtualMeasurement.Name = _targetName;
                }
            }
        }

        /// <summary>
        /// generate a stabilize measurand containing data with the stabilize commands related scope 
        /// </summary>
        /// <param name="targetcommand"></param>
        /// <returns></returns>
		internal BlobData GenerateStabilizeData( Commands.Stabilize targetcommand )
        {
            // Returns an empty default blob when there is no target command, or when the source
            // has no stabilization to derive from. The measured stabilization only gates the
            // result; the stored values come from the target command.
            if (targetcommand == null || this.MeasuredStabilization == null)
            {
                return default(BlobData);
            }
            else
            {
                // Times are converted to seconds as floats. A StabilizeTime of 2 minutes becomes
                // 120 and a SampleTime of 500 ms becomes 0.5. The distance and unit of the target
                // command are carried over.
                Burnin inttosave = new Burnin(0, (float)targetcommand.StabilizeTime.TotalSeconds, 0, (float)targetcommand.SampleTime.TotalSeconds, false, targetcommand.Distance, Datatypes.UnitType.getUnit( targetcommand.ResultUnit ));
                
                // Packing turns the Burnin record into the blob form returned to the caller.
                return inttosave.Pack();
            }
        }

        #endregion // Target

        #region General

        /// <summary>
        /// Tri-state target selector: true when only Program is set, false when only SingleCommand
        /// is set, and null when both or neither are set. PrepareConversion and CanConvert treat
        /// null as nothing to convert.
        /// </summary>
        public bool? HasProgram
        {
            get
            {
                // Both conditions are needed: a Program with a leftover SingleCommand falls
                // through to null rather than true.
                if (Program != null && SingleCommand == null)
                {
                    return true;
                }
                else if (Program == null && SingleCommand != null)
                {
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Repository lookups for source, target and virtual commands all go through this. It is
        /// null while no source measurement is set.
        /// </summary>
        public IRepository SourceRepository
        {
            get {
                if (SourceMeasurement != null)
                {
                    return SourceMeasurement._Repository;
                }
                return null;
            }
        }

        /// <summary>
        /// Temporary repository used by _MeasurePoint and _MeasureScan to create throw-away sample
        /// commands. It is null while no source measurement is set.
        /// </summary>
        public IRepository LocalTmpRepository
        {
            get {
                if (SourceMeasurement != null)
                {
                    return SourceRepository.LocalTempRepository;
                }
                return null;
            } 
        }

        /// <summary>
        /// Flattened leaf commands of the source measurement, in program order. CanConvert matches
        /// against them, and the border queries scan them.
        /// </summary>
        private List<Commands.Command> _measuredCommands;

        /// <summary>
        /// Written only by the SourceMeasurement setter, so it always describes the current source,
        /// or is null when there is none.
        /// </summary>
        public List<Commands.Command> MeasuredCommands
        {
            get { return _measuredCommands; }
            private set { _measuredCommands = value; }
        }
       
        /// <summary>
        /// Backing field for the lazily loaded source stabilize command.
        /// </summary>
        private Commands.Stabilize _measuredStabilization;

        public Commands.Stabilize MeasuredStabilization
        {
            get {
                // try to get the correct stabilize command from the data
                if (_measuredStabilization == null && this.SourceMeasurement != null && this.SourceMeasurement.Stabilize.IsValid())
                {
                    _measuredStabilization = this.SourceMeasurement.Stabilize._TryGet<Stabilize>(this.SourceMeasurement._Repository);
                }
                return _measuredStabilization; 
            }
            private set { _measuredStabilization = value; }
        }

        /// <summary>
        /// Pairing of target commands with source candidates in the order Convert executes them.
        /// CanConvert may put a stabilize match at index 0.
        /// </summary>
        private List<CommandMatchResult> _matchResults;

        public List<CommandMatchResult> MatchResults
        {
            // Null until CanConvert runs. CanConvert also sets it back to null before rebuilding.
            get { return _matchResults; }
            private set { _matchResults = value; }
        }

        /// <summary>
        /// The measurement that receives the converted results. Convert may replace its backing
        /// field through PrepareConversion without going through this setter.
        /// </summary>
        public VirtualMeasurement VirtualMeasurement
        {
            get { return _virtualMeasurement; }
            set {
                // A null value is stored as is and skips renaming and resetting.
                _virtualMeasurement = value;

                if (_virtualMeasurement != null)
                {
                    // update the name...
                    _virtualMeasurement.Name = TargetName;

                    // Renaming comes first and the reset second, so ResetResults resets the
                    // commands of the measurement just assigned.
                    ResetResults();
                }
            }
        }

        /// <summary>
        /// Backing field passed by ref to PrepareConversion, which can fill it without running the
        /// setter's renaming and reset.
        /// </summary>
        private VirtualMeasurement _virtualMeasurement;
 

		#endregion //General

		#region Camera
		/// <summary>
		/// Created on first read. The CurrentCommandMatchResult setter touches it, so the first
		/// match that is published creates it.
		/// </summary>
		private VirtualCamera _virtualCamera;

		public VirtualCamera VirtualCamera
		{
			get
			{
				// Lazy creation lets any member use VirtualCamera without a null check.
				if (_virtualCamera == null)
				{
					_virtualCamera = new VirtualCamera();
				}
				return _virtualCamera;
			}
			private set
			{
				_virtualCamera = value;
			}
		}

		#endregion //Camera

		#region MovingWindow


		/// <summary>
		/// Absolute position as a two-element array, horizontal first and vertical second. The
		/// relative position is derived from it and RelativeZero.
		/// </summary>
		float[] _absolutePosition = new float[2];

		/// <summary>
		/// Exposes the relative position, not the absolute one.
		/// </summary>
		public Result ActualPosition
		{
			// Builds a new ResultPosition on every read, with the relative coordinates taken from
			// RelativePosition.
			get { return new ResultPosition(1, RelativePosition[0], RelativePosition[1]); }
			// The setter casts to ResultPosition, so any other Result subtype throws
			// InvalidCastException. The relative coordinates go through the RelativePosition
			// setter and are stored as absolute.
			private set { this.RelativePosition = new float[2] { ((ResultPosition)value).X , ((ResultPosition)value).Y }; }
		}

		/// <summary>
		/// Returns the stored array itself, so a caller that writes its elements changes the
		/// position directly.
		/// </summary>
		public float[] AbsolutePosition
		{
			get { return _absolutePosition; }
			private set { _absolutePosition = value; }
		}
		public float[] RelativePosition
		{
			// Relative equals absolute minus zero: absolute (5, 3) with zero (1, 1) gives (4, 2).
			// Each read returns a new array, so writing into the result changes nothing.
			get { return new float[2] { AbsolutePosition[0] - RelativeZero[0], AbsolutePosition[1] - RelativeZero[1] }; }
			private set {
                // Inverse of the getter: a relative (4, 2) with zero (1, 1) is stored as absolute
                // (5, 3).
                float[] valueCorrected = new float[2] { value[0] + RelativeZero[0], value[1] + RelativeZero[1] };
                AbsolutePosition = valueCorrected;
			}
		}

		/// <summary>
		/// Two-element zero offset, horizontal first and vertical second. Changing it leaves the
		/// absolute position unchanged and so shifts every relative reading.
		/// </summary>
		private float[] _relativeZero = new float[2];

		/// <summary>
		/// It is passed as the offset to CommandMatchResult and to every IConvertCommands call, so
		/// changing it also changes how target commands map onto source data.
		/// </summary>
		public float[] RelativeZero
		{
			get { return _relativeZero; }
			// The setter replaces the reference. Code that holds the old array keeps seeing the
			// old values.
			set { _relativeZero = value; }
		}




		#endregion

		#region MovingTable

		/// <summary>
		/// Recorded by _SetMovingTable; no other member reads it.
		/// </summary>
		ObjectID _movingTable;

		public ObjectID MovingTable
		{
			get { return _movingTable; }
			private set { _movingTable = value; }
		}

		/// <summary>
		/// Last table position recorded by _GotoXYZabsPosition or _InitializeMovingTable.
		/// _ReadTablePosition does not return it.
		/// </summary>
		ResultTable _currentTablePosition;

		public ResultTable CurrentTablePosition
		{
			get { return _currentTablePosition; }
			private set { _currentTablePosition = value; }
		}

		/// <summary>
		/// Within this class nothing writes it after initialization, so it stays false and
		/// _GotoXYZabsPosition reports false.
		/// </summary>
		bool _tableInitialized = false;

		public bool TableInitialized
		{
			get { return _tableInitialized; }
			private set { _tableInitialized = value; }
		}

		/// <summary>
		/// Three-axis zero offset set by _SetXYZoffset. RelativeCCTPosition subtracts it from the
		/// absolute table position.
		/// </summary>
		private float[] _cctRelativeZero = new float[3];

		public float[] CCTRelativeZero
		{
			get { return _cctRelativeZero; }
			set { _cctRelativeZero = value; }
		}

		/// <summary>
		/// Three-axis absolute table position, stored as given.
		/// </summary>
		private float[] _absoluteCCTPosition = new float[3];

		public float[] AbsoluteCCTPosition
		{
			get { return _absoluteCCTPosition; }
			set { _absoluteCCTPosition = value; }
		}



		/// <summary>
		/// Derived per axis as absolute minus zero.
		/// </summary>
		public float[] RelativeCCTPosition
		{
			get {
                // Absolute (10, 5, 2) with zero (1, 1, 0) reads as (9, 4, 2). Each read returns a
                // new array.
                return new float[3] { AbsoluteCCTPosition[0] - CCTRelativeZero[0], AbsoluteCCTPosition[1] - CCTRelativeZero[1], AbsoluteCCTPosition[2] - CCTRelativeZero[2] }; }
			private set { 
				// The setter subtracts CCTRelativeZero from the given value before storing the
				// result as the absolute position.
				float[] valueCorrected = new float[3] { value[0] - CCTRelativeZero[0], value[1] - CCTRelativeZero[1], value[2] - CCTRelativeZero[2] };
				AbsoluteCCTPosition = valueCorrected;
			}
		}

		#endregion // MovingTable

		#region Conversion

		/// <summary>
		/// Scope of the stored data, taken from the source program or measure command when the
		/// source measurement is set.
		/// </summary>
		public TORDAVAN.General.Scope SourceScope
		{
			get { return _sourceScope; }
			// The setter also overwrites Scope. This is why the constructor calls _SetScope
			// afterwards to reinstate the target program's scope.
			private set { _sourceScope = value;
                          this.Scope = value; }
		}


        private TORDAVAN.General.Scope _sourceScope;

        /// <summary>
        /// True when the target Scope and SourceScope differ under Scope's inequality operator.
        /// </summary>
        public bool DifferentChannels
		{
			get { return Scope != SourceScope; }
		}

        /// <summary>
        /// Fraction from 0 to 1 of match results that CanConvert counts as convertible.
        /// ResetResults puts it back to 0.
        /// </summary>
        public float CanConvertPercentage
        {
            get { return _canConvertPercentage; }
            private set { _canConvertPercentage = value; }
        }

        private float _canConvertPercentage;

        /// <summary>
        /// Null means not yet evaluated. Convert calls CanConvert only in that state and otherwise
        /// trusts the cached value.
        /// </summary>
        public bool? CanConvertResult
        {
            get { return _canConvertResult; }
            private set { _canConvertResult = value; }
        }

        private bool? _canConvertResult;

        /// <summary>
        /// Abort flag. Convert clears it before each command it executes, and _UpdateCommand clears
        /// it as well.
        /// </summary>
        public bool Aborting
        {
            get { return _aborting; }
            set { _aborting = value; }
        }

        /// <summary>
        /// volatile so a write from one thread is seen by reads in _AbortCommand on another without
        /// stale caching.
        /// </summary>
        volatile bool _aborting = false;

        /// <summary>
        /// With the values fixed here, Convert takes only its execute branch. Both flags have no
        /// setter.
        /// </summary>
        private bool convertstyle = false;

        private bool executestyle = true;

		#region Reaim Data

		/// <summary>
		/// The reaim settings are handed to ReAimer.ReaimPoint unchanged; their interpretation
		/// belongs to that method.
		/// </summary>
		public float ReaimRadius
		{
			get { return _reaimRadius; }
			set { _reaimRadius = value; }
		}

		/// <summary>
		/// Default radius passed to ReaimPoint.
		/// </summary>
		float _reaimRadius = 0.25F;
		public float ReaimStart
		{
			get { return _reaimStart; }
			set { _reaimStart = value; }
		}

		/// <summary>
		/// Default start value passed to ReaimPoint.
		/// </summary>
		float _reaimStart = 0F;

		public float ReaimStep
		{
			get { return _reaimStep; }
			set { _reaimStep = value; }
		}

		/// <summary>
		/// Default step passed to ReaimPoint.
		/// </summary>
		float _reaimStep = 45F;

		public bool ReaimRotation
		{
			get { return _reaimRotation; }
			set { _reaimRotation = value; }
		}

		/// <summary>
		/// Default rotation flag passed to ReaimPoint.
		/// </summary>
		bool _reaimRotation = true;

		public int ReaimCount
		{
			get { return _reaimCount; }
			set { _reaimCount = value; }
		}

		/// <summary>
		/// Default count passed to ReaimPoint.
		/// </summary>
		int _reaimCount = 8;

        public bool ReaimTakeFirst
        {
            get { return _reaimTakeFirst; }
            set { _reaimTakeFirst = value; }
        }

        /// <summary>
        /// Not among the arguments _MeasurePointReaim passes to ReaimPoint, so it has no effect in
        /// this class.
        /// </summary>
        bool _reaimTakeFirst = false;

        #endregion

        #endregion // Conversion
        #endregion //Goniometer Interface

        #region VirtualDevice as GonioMeter Interface

        /// <summary>
        /// Backing field for MeasureDevice. It starts as ObjectID.Null until _SetMeasureDevice or
        /// the property setter writes it.
        /// </summary>
        private ObjectID _measureDevice = ObjectID.Null;

        /// <summary>
        /// Backing field for LogicalDevice. It starts as ObjectID.Null.
        /// </summary>
        ObjectID _logicalDevice = ObjectID.Null;

        #endregion

        #region Device as Labormeasrurement Interface

        /// <summary>
        /// Interface-required property pairs. The virtual device only stores whatever is assigned
        /// and reads none of them itself, apart from StartChannel and relativeHardware.
        /// </summary>
        public IValueProperty<ObjectID> _prop_relativePosition { get; set; }
        public ObjectID relativePosition { get; set; }
        public IValueProperty<ObjectID> _prop_relativeZero { get; set; }
        public ObjectID relativeZero { get; set; }
        public IValueProperty<ObjectID> _prop_relativeHardware { get; set; }
        public ObjectID relativeHardware { get; set; }
        public IValueProperty<System.Single> _prop_offsetCH { get; set; }
        public float offsetCH { get; set; }
        public IValueProperty<System.Single> _prop_offsetGV { get; set; }
        public float offsetGV { get; set; }
        public IValueProperty<ObjectID> _prop_absolutePosition { get; set; }
        public ObjectID absolutePosition { get; set; }
        public IValueProperty<ObjectID> _prop_StartTable { get; set; }
        public ObjectID StartTable { get; set; }
        public IValueProperty<ObjectID> _prop_ActualTable { get; set; }
        public ObjectID ActualTable { get; set; }

        /// <summary>
        /// No scan-shift calibration exists in the virtual setting, so this is null.
        /// </summary>
        public ScanShiftParameter LastScanShiftParameter => null;

        /// <summary>
        /// Reports zero color uncertainty, since no instrument is involved.
        /// </summary>
        public float ColorUncertainty => 0F;

        /// <summary>
        /// No range has been used, so the id is Null.
        /// </summary>
        public ObjectID LastRangeID => ObjectID.Null;

        public IValueProperty<ObjectID> _prop_StartChannel { get; set; }
        public ObjectID StartChannel { get; set; }
        public IValueProperty<ObjectID> _prop_MeasureDevice { get; set; }
        /// <summary>
        /// Returned by _GetLimesMeasureDevice whatever arguments that method receives.
        /// </summary>
        public ObjectID MeasureDevice
        {
            get { return _measureDevice; }
            set {
                _measureDevice = value;
            }
        }

        #region Camera / LogicalDevice
        public IValueProperty<ObjectID> _prop_LogicalDevice { get; set; }
        /// <summary>
        /// Plain stored id. _PhysicalDevice compares its own argument against a fixed id and does
        /// not use this value.
        /// </summary>
        public ObjectID LogicalDevice
        {
            get
            {
                return _logicalDevice;
            }
            set
            {
                _logicalDevice = value;
            }
        }
        #endregion

        public IValueProperty<ObjectID> _prop_Communication { get; set; }
        public ObjectID Communication { get; set; }
        /// <summary>
        /// Fixed identity values for the virtual device. The Name string is what callers display.
        /// </summary>
        public ObjectID Location => ObjectID.Null;

        public string Name => "Virtual Goniometer";

        public string Info => "";

        public string SerialNumber => "";

        public ObjectID LogicalDeviceID => ObjectID.Null;

        /// <summary>
        /// Recorded by _SetMeasureDeviceParameter and not read anywhere in this class.
        /// </summary>
        public ObjectID MeasureDeviceParameter { get; set; }

        /// <summary>
        /// Recorded by _Ranging and not read anywhere in this class.
        /// </summary>
        public ObjectID RangeID { get; set; }
        #endregion Device as Labormeasrurement Interface


        #region methods - Uninteresting////
        #region CanConvert - Convert - what the whole virtual measurement is about
        /// <summary>
        /// Decides whether the stored data can answer the target and caches the answer in
        /// CanConvertResult and CanConvertPercentage. It uses the virtual measurement's copy of the
        /// target, so PrepareConversion, or an assigned VirtualMeasurement, must come first;
        /// otherwise the lookups throw and the catch logs the error.
        /// </summary>
        public bool CanConvert()
        {
            // Stays false unless the percentage and stabilization checks below succeed.
            var cc = false;

            if (SourceMeasurement != null)
            {
                // A null HasProgram, meaning both or neither target is set, skips matching
                // entirely.
                if (HasProgram != null)
                {
                    try
                    {
                        // Reads the copied program from the virtual measurement. When it differs
                        // from Program it replaces it, and the Program setter resets cached
                        // results.
                        var program = this.VirtualMeasurement.Program._TryGet<Program>(this.SourceRepository);
                        if (program != null && this.Program != program)
                        {
                            this.Program = program;
                
                        }
                        // The same id is read as a generic command to tell a program from a lone
                        // command.
                        var command = this.VirtualMeasurement.Program._TryGet<Command>(this.SourceRepository);
                        if ( command is Program )
                            this.SingleCommand = null;

                        // A lone command becomes SingleCommand, and its setter resets cached
                        // results again.
                        if ( command != null && ! ( command is Program ) && this.SingleCommand != command )
                        {
                            this.SingleCommand = command;
                        }


                        // Cleared before rebuilding, so a throw in the matching below leaves
                        // MatchResults null and the method returns false further down.
                        MatchResults = null;
                        // The cast throws InvalidOperationException when HasProgram has turned
                        // null; the catch below absorbs it.
                        if ((bool)HasProgram)
                        {
                            if (Program != null && this.Program != null)
                            {
                                // Every command of the copied program is matched against the
                                // flattened source commands, with RelativeZero as the position
                                // offset.
                                MatchResults = CommandMatchResult.MatchCommands(program, MeasuredCommands, RelativeZero);
                            }
                            
                        }
                        else if (SingleCommand != null && this.SingleCommand is MeasureCommand)
                        {
                            // A lone measure command yields a one-element result list.
                            MatchResults = new List<CommandMatchResult>();
                            MatchResults.Add(CommandMatchResult.MatchCommand(command, MeasuredCommands, RelativeZero));
                        }
               
                    }
                    catch (Exception e)
                    {
                        // After an error the method still goes on to the stabilization and
                        // counting steps; a null MatchResults then makes it return false.
                        Log.Error(e.Message, e);
                        CanConvertPercentage = 0F;
                        cc = false;
                    }
                }

            }
            // Null means the source has no stabilization, which counts neither for nor against
            // conversion.
            bool? canconvertStabilize = null;
            if (MeasuredStabilization != null)
            {
                // When the virtual measurement still points at the source's stabilize object, it
                // is given its own copy so that conversion writes to the copy and not to the
                // source.
                if (MeasuredStabilization.ObjectID == VirtualMeasurement.Stabilize)
                {
                    VirtualMeasurement.Stabilize = VirtualMeasurement._Repository.Copy(MeasuredStabilization.ObjectID);
                }
                var virtualstabilization = VirtualMeasurement.Stabilize._TryGet<Stabilize>(VirtualMeasurement._Repository);
                if (virtualstabilization != null)
                {
                    var sourcecommands = new List<Command>(new Command[] { MeasuredStabilization });
                    // Stabilization is matched with a zero offset against a single-candidate list
                    // holding only the measured stabilization.
                    var result = new CommandMatchResult(virtualstabilization, sourcecommands, new float[2] { 0F, 0F });

                    // Ratings are compared by enum order, so Exact and anything ordered above it
                    // qualify.
                    canconvertStabilize = result.MatchRating >= MatchRatings.Exact;
                    if (canconvertStabilize.Value )
                    {
                        // The stabilize match goes to the front so that Convert executes it before
                        // any measurement command.
                        MatchResults.Insert(0, result);
                        Log.Info(string.Format("Stabilize MatchRating={0}, canconvertStabilize={1}", result.MatchRating.ToString(), canconvertStabilize));
                    }
                }
            }

            //command matching can convert
            int ignoredcounter = 0;
            int metacounter = 0;
            int exactcounter = 0;
            int inrangecounter = 0;
            int sufficientresolutioncounter = 0;
            int insufficientresolutioncounter = 0;
            int notinrangecounter = 0;
            int notimplementedcounter = 0;
            int unknowncounter = 0;

            // No match results means nothing can be converted. The cache records false so that
            // Convert does not call CanConvert again.
            if (MatchResults == null)
            {
                CanConvertPercentage = 0F;
                CanConvertResult = false;
                return false;
            }

            GetMatchResultsCounts(MatchResults, out ignoredcounter, out metacounter, out exactcounter, out inrangecounter, out sufficientresolutioncounter, out insufficientresolutioncounter, out notinrangecounter, out notimplementedcounter, out unknowncounter);
 
            // Weighted tally of convertible ratings. For example, two Exact, one InRange and one
            // NotInRange out of four give 3, so the percentage is 3 / 4 = 0.75.
            var convertcounter = exactcounter + sufficientresolutioncounter + insufficientresolutioncounter + inrangecounter - ignoredcounter + metacounter;

            // The float cast avoids integer division, which would turn 3 / 4 into 0.
            CanConvertPercentage = (convertcounter / (float)MatchResults.Count);

            // A single convertible match is enough. The stabilization outcome, when there is one,
            // then decides.
            if (CanConvertPercentage  > 0)
            {
                if (canconvertStabilize.HasValue)
                {
                    cc = canconvertStabilize.Value;
                }
                else
                {
                    cc = true; // NAPA-2775: not necessary to have stabilize defined...
                }
            }
            else
            {
                cc = false;
            }
            // Cached so that Convert can reuse the answer until a reset clears it.
            CanConvertResult = cc;
         
            return cc;
        }

        /// <summary>
        /// Counts each rating with its own pass over the list. A rating not among these nine is
        /// counted nowhere, and an empty list gives zeros.
        /// </summary>
        private void GetMatchResultsCounts(List<CommandMatchResult> matchResults, out int ignoredcounter, out int metacounter, out int exactcounter, out int inrangecounter, out int sufficientresolutioncounter, out int insufficientresolutioncounter, out int notinrangecounter, out int notimplementedcounter, out int unknowncounter)
        {
            ignoredcounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.Ignored).Count();
            metacounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.MetaCommand).Count();
            exactcounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.Exact).Count();
            inrangecounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.InRange).Count();
            sufficientresolutioncounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.SufficientResolution).Count();
            insufficientresolutioncounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.InsufficientResolution).Count();
            notinrangecounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.NotInRange).Count();
            notimplementedcounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.NotImplemented).Count();
            unknowncounter = matchResults.Where(mr => mr.MatchRating == MatchRatings.Unknown).Count();
        }

        /// <summary>
        /// Builds the virtual measurement that will receive results. A new measurement is generated
        /// each time, but it is stored into the ref parameter only when the caller passed null;
        /// otherwise the caller's object gets the metadata, stabilize copy and target copy. Returns
        /// false on any exception.
        /// </summary>
        public static bool PrepareConversion( Commands.Measurement sourceMeasurement, IRepository sourcerepository, bool? hasprogram, Commands.Program targetprogram, Commands.Command singlecommand, ref VirtualMeasurement virtualMeasurement )
        {
            var result = false;
            

            try
            {
                // Without a source measurement or with an undecided HasProgram the method returns
                // false and does nothing.
                if ( sourceMeasurement != null && hasprogram != null )
                {
                    // The resultname
                    var containerdict = sourcerepository.TryGet<Dictionary>(sourceMeasurement.Parent);

                    Commands.Program sourceprog = null;
                    Commands.Program targetprog = null;
                    Commands.Command[] sourceprogcommands = null;
                    Commands.Command[] targetprogcommands = null;

                    VirtualMeasurement virtualmeas = GenerateNewVirtualMeasurement(sourceMeasurement, sourcerepository, hasprogram, targetprogram, singlecommand);

                    // An existing virtual measurement is kept and filled in; the one just
                    // generated is used only when none existed.
                    if (virtualMeasurement == null)
                        virtualMeasurement = virtualmeas;

                    ConversionHelper.CopyMeasurementMetaData(sourceMeasurement, virtualMeasurement, false, false);    // copy as much as possible: name, description,...

                    // Generate a stabilize command with the same stabilize data as the source measurement
                    if (sourceMeasurement.Stabilize.IsValid())
                    {
                        // The virtual measurement gets its own copy of the source stabilize
                        // command instead of a shared reference.
                        virtualMeasurement.Stabilize = sourceMeasurement._Repository.Copy(sourceMeasurement.Stabilize);
                    }

                    // -> Distance is tricky, when Command in Program has different Distance than topmost program. which to use?
                    List<MeasureCommand> mcs = sourceMeasurement.GetMeasureCommandList(sourcerepository);
                    // An empty measure command list makes First throw. The catch at the end turns
                    // that into a false result.
                    Scope effectivesourcescope = mcs.First().Scope;

                    // Differing scopes only produce warnings. The first command's scope is the one
                    // kept.
                    for (int i = 1; i < mcs.Count; i++)
                    {
                        if (mcs.Count > i)
                        {
                            Scope scopecommand = mcs.ElementAt(i).Scope;
                            if (effectivesourcescope != scopecommand)
                            {
                                Log.Warn(string.Format("First Scope {0} does not match local scope of the command {1} of type {2}", effectivesourcescope, mcs.ElementAt(i), mcs.ElementAt(i).GetType()));
                            }
                        }
                    }

                    // Selecting nothing still counts as success: the virtual measurement exists,
                    // but it has no program.
                    if (targetprogram == null && singlecommand == null)
                    {
                        Log.Info("No measurement program or command selected");
                        result = true;
                    }
                    else if (hasprogram == true)
                    {
                        if (targetprogram != null)
                        {
                            // Copy the entire program to be changed to the new repo.
                            virtualMeasurement.Program = sourcerepository.Copy(targetprogram.ObjectID);
                            // Cast it to Program to get fast acces to the MeasureCommands
                            targetprog = virtualMeasurement.Program._TryGet<Program>(sourcerepository);
                            // get a reference to the sourcecommands
                            sourceprog = targetprogram;
                            // Get all the MeasureCommands in the sourceprogram.
                            sourceprogcommands = new Commands.Command[sourceprog.Commands.Count];
                            // internal array for copied commands
                            targetprogcommands = new Commands.Command[targetprog.Commands.Count];

                            for (int i = 0; i < sourceprog.Commands.Count; i++)
                            {
                                ObjectID sourcecommandID = sourceprog.Commands[i];
                                sourceprogcommands[i] = sourcecommandID._TryGet<TORDAVAN.UserClient.Commands.Command>(sourcerepository);

                                ObjectID targetcommandID = targetprog.Commands[i];
                                targetprogcommands[i] = targetcommandID._TryGet<TORDAVAN.UserClient.Commands.Command>(sourcerepository);

                                // just to be sure, this would also be done in constructor/converter, if necessary. problem: too many repositories, but uses singletons in the TORDAVANBlob.cs
                                EnsureBlobCopy(sourcerepository, sourcecommandID, sourcerepository, targetcommandID);

                                if (targetprogcommands[i] is TORDAVAN.UserClient.Commands.Scan)
                                {
                                    // A copied scan without data takes its orientation from the
                                    // original scan.
                                    if (!((TORDAVAN.UserClient.Commands.Scan)targetprogcommands[i]).Data.HasData)
                                    {
                                        ((TORDAVAN.UserClient.Commands.Scan)targetprogcommands[i]).Vertical = ((TORDAVAN.UserClient.Commands.Scan)sourceprogcommands[i])._Vertical();
                                    }
                                }
                                // Each copied command is reset before conversion.
                                targetprogcommands[i].Reset();
                            }
                            result = true;
                        }
                        else
                        {
                            Log.Warn("Selected Program is no MeasureCommand and can not be converted");
                            result = false;
                        }
                    }
                    else
                    {
                        if (singlecommand != null)
                        {
                            // For a lone command, the Program id of the virtual measurement holds
                            // a copy of that command rather than a program.
                            virtualMeasurement.Program = sourcerepository.Copy(singlecommand.ObjectID);
                            var sourcecommand = singlecommand.ObjectID._TryGet<TORDAVAN.UserClient.Commands.Command>(sourcerepository);
                            var targetcommand = virtualMeasurement.Program._TryGet<TORDAVAN.UserClient.Commands.Command>(sourcerepository);
                            if (targetcommand!=null)
                                targetcommand.Reset();
                            result = true;
                        }
                        else
                        {
                            Log.Warn("Selected Program is no MeasureCommand and can not be converted");
                            result = false;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Errors are logged and reported as false, so callers see a failed preparation
                // rather than an exception.
                Log.Error(e.Message, e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Runs the conversion. It ensures a valid scope, prepares the virtual measurement when
        /// needed and checks convertibility. It then executes every well-rated target command with
        /// this object as laboratory and marks the virtual measurement done when at least one
        /// command succeeds.
        /// </summary>
        public bool Convert()
		{
            bool result = false;
            // Scope must not be null here. An invalid scope falls back to SourceScope, and with no
            // valid scope on either side nothing is converted.
            if (!Scope.IsValid())
            {
                Log.Warn("Scope not valid, setting Scope to SourceScope");
                if (SourceScope.IsValid())
                {
                    this.Scope = SourceScope;
                }
                else
                {
                    Log.Warn("SourceScope not valid. No valid scope to Convert from and to!");
                    return false;
                }
            }
            // Preparation runs when there is no virtual measurement or it lives in another
            // repository. The field is passed by ref, so the property setter's renaming and reset
            // are bypassed.
            if ( VirtualMeasurement == null || this.VirtualMeasurement._Repository != this.SourceRepository )
            {
                Log.Info("Preparing Conversion");
                if (!PrepareConversion(SourceMeasurement, SourceRepository, HasProgram, Program, SingleCommand, ref _virtualMeasurement ) )
                {
                    Log.Warn("Preparing Conversion failed");
                    return false;
                }
            }
            bool canconvert = false;
            // CanConvert runs only when no cached answer exists. The logged canconvert value
            // therefore reflects only a fresh evaluation, while the decision below uses the cache.
            if (CanConvertResult==null)
                canconvert = CanConvert();

         
            Log.Info(string.Format( "VirtualGoniometer.Convert(), canconvert={0}", canconvert));
            if (CanConvertResult != null && (bool)CanConvertResult)
            {
                try
                {
                    Log.Info("Starting Convert()");

                    if (!convertstyle && !executestyle)
                    {
                        Log.Error("No convertstyle set!");
                    }
                   
                    // Start time used for the DoneTime of the virtual measurement.
                    var starttimer = DateTime.Now;

                    float sourcedistance = SourceScope.TargetDistance;
                    TORDAVAN.General.Result.ResultUnit sourceunit = SourceScope.TargetUnit;
                    float deviceMeasurand = Scope.TargetDistance;
                    TORDAVAN.General.Result.ResultUnit devicecommandUnit = Scope.TargetUnit;

                    List<bool> mathresult = new List<bool>();

                    // A non-positive distance with a non-percent unit is replaced by 1. For
                    // example, 0 becomes 1.
                    if (devicecommandUnit != TORDAVAN.General.Result.ResultUnit.Percent && deviceMeasurand <= 0F)
                    {
                        // fixing wrong units where distance is wrong, but target unit is known...
                        deviceMeasurand = 1F; 
                    }


                    // Progress is reported as (done, total): (0, n) first and (i + 1, n) after
                    // each result.
                    _UpdateTime( 0, MatchResults.Count); // deliver first status value 


                    for (int mrIndex=0;mrIndex < MatchResults.Count; mrIndex++)      // Matchresult list contains all relevant data to reference commands to each other
                    {
                        bool commandexecuted = false;
                        // Publishing the pair here is what the measurement callbacks read during
                        // Execute; the setter also forwards it to VirtualCamera.
                        CurrentCommandMatchResult = MatchResults[mrIndex];

                        Commands.Command combinedTargetCommand = null;
                        Commands.Command combinedSourceCommand = null;
                        // An exact type check. An ignored match leaves both commands null, is
                        // recorded as not executed, and is not executed.
                        if (CurrentCommandMatchResult.GetType() != typeof(IgnoredCommandMatch))
                        {
                            combinedTargetCommand = CurrentCommandMatchResult.TargetCommand;
                            combinedSourceCommand = CurrentCommandMatchResult.BestSourceCommandCandidate;

                            if (combinedTargetCommand != null)
                            {
                                if (combinedTargetCommand is MeasureCommand)
                                {
                                    MeasureCommand combinedMeasureCommand = combinedTargetCommand as MeasureCommand;
                                    // The target command is forced to the target scope, with the
                                    // same distance and unit for its device and its result.
                                    combinedMeasureCommand.DeviceDistance = Scope.TargetDistance;
                                    combinedMeasureCommand.Distance = Scope.TargetDistance;
                                    combinedMeasureCommand.DeviceUnit = ConversionHelper.GetResultUnitID(Scope.TargetUnit);
                                    combinedMeasureCommand.ResultUnit = ConversionHelper.GetResultUnitID(Scope.TargetUnit);
                                }
                                else if (combinedTargetCommand is Stabilize)
                                {
                                    Stabilize combinedstabilize = combinedTargetCommand as Stabilize;
                                    combinedstabilize.DeviceDistance = Scope.TargetDistance;
                                    combinedstabilize.Distance = Scope.TargetDistance;
                                    combinedstabilize.DeviceUnit = ConversionHelper.GetResultUnitID(Scope.TargetUnit);
                                    combinedstabilize.ResultUnit = ConversionHelper.GetResultUnitID(Scope.TargetUnit);
                                }
                                else
                                {
                                    // Other command types are only logged. They are still executed
                                    // below when a source candidate exists.
                                    Log.Error(string.Format("TargetCommand {0} is not a MeasureCommand", combinedTargetCommand));
                                }
                            }
                        }

                        if (combinedTargetCommand != null && combinedSourceCommand != null)
                        {
                            if (executestyle)
                            {
                                if (combinedTargetCommand != null)
                                {
                                    // Distance and unit of the matched source measure command
                                    // replace the scope-level defaults for this iteration.
                                    if (combinedSourceCommand is MeasureCommand)
                                    {
                                        MeasureCommand combinedMeasureCommand = combinedSourceCommand as MeasureCommand;
                                        sourcedistance = combinedMeasureCommand.Distance;
                                        sourceunit = ConversionHelper.GetResultUnit(combinedMeasureCommand.ResultUnit);
                                    }

                                    Commands.Command target = combinedTargetCommand;

                                    MatchRatings matchrating = CurrentCommandMatchResult.MatchRating;

                                    // Only Exact or better is executed; lower ratings are recorded
                                    // as not executed.
                                    if (matchrating >= MatchRatings.Exact)
                                    {
                                        // Cleared per command so that an abort of an earlier
                                        // command does not cancel this one.
                                        Aborting = false;

                                        if (combinedTargetCommand is MeasureCommand)
                                        {
                                            var scope = (combinedTargetCommand as MeasureCommand).Scope;
                                            scope.IsValid();
                                        }

                                        // Execute receives this goniometer, whose _MeasurePoint,
                                        // _MeasureScan and _MeasureArea answer from the
                                        // CurrentCommandMatchResult set above.
                                        ObjectID sourcestate = target.Execute(this);
                                        // Only csDone counts as success; abort, error, still
                                        // executing and not done are logged and count as failures.
                                        if (sourcestate == CommandState.csDone)
                                        {
                                            Log.Debug("targetcommand " + target.Name + " successfully executed");
                                            commandexecuted = true;
                                        }
                                        else if (sourcestate == CommandState.csAbort)
                                        {
                                            Log.Info("Command execution aborted");
                                        }
                                        else if (sourcestate == CommandState.csError)
                                        {
                                            Log.Info("Error executing Command");
                                        }
                                        else if (sourcestate == CommandState.csExecuting)
                                        {
                                            Log.Info("Command still executing");
                                        }
                                        else if (sourcestate == CommandState.csNotDone)
                                        {
                                            Log.Info("Command execution not done");
                                        }
                                    }

                                    if (combinedSourceCommand == null)
                                    {
                                        Log.Debug("sourcecommand is null");
                                    }
                                }
                                else
                                {
                                    Log.Debug("targetcommand is null");
                                }
                            }

                            if (convertstyle)
                            {
                                if (CurrentBestSourceCommand is MeasureCommand)
                                {
                                    MeasureCommand combinedMeasureCommand = CurrentBestSourceCommand as MeasureCommand;
                                    sourcedistance = combinedMeasureCommand.Distance;
                                    sourceunit = ConversionHelper.GetResultUnit(combinedMeasureCommand.ResultUnit);
                                }

                                // Only InRange, InsufficientResolution, SufficientResolution and
                                // Exact call IConvertCommands.Convert. Every other rating leaves
                                // commandexecuted false.
                                switch ( CurrentCommandMatchResult.MatchRating )
                                {
                                    case MatchRatings.InRange:
                                        commandexecuted = ((IConvertCommands)CurrentBestSourceCommand).Convert(CurrentBestSourceCommand, CurrentTargetCommand, RelativeZero, SourceScope, Scope );
                                        break;
                                    case MatchRatings.InsufficientResolution:
                                        commandexecuted = ((IConvertCommands)CurrentBestSourceCommand).Convert(CurrentBestSourceCommand, CurrentTargetCommand, RelativeZero, SourceScope, Scope);
                                        break;
                                    case MatchRatings.SufficientResolution:
                                        commandexecuted = ((IConvertCommands)CurrentBestSourceCommand).Convert(CurrentBestSourceCommand, CurrentTargetCommand, RelativeZero, SourceScope, Scope);
                                        break;
                                    case MatchRatings.Exact:
                                        commandexecuted = ((IConvertCommands)CurrentBestSourceCommand).Convert(CurrentBestSourceCommand, CurrentTargetCommand, RelativeZero, SourceScope, Scope);
                                        break;
                                    case MatchRatings.Unknown:
                                        break;
                                    case MatchRatings.Ignored:
                                        break;
                                    case MatchRatings.NotImplemented:
                                        break;
                                    case MatchRatings.NotInRange:
                                        break;
                                    default:
                                        break;
                                }

                                if (commandexecuted)
                                {
                                    Log.Debug(string.Format("Conversion from {0} to {1} was successful", CurrentBestSourceCommand, CurrentTargetCommand ));
                                }
                                else
                                {
                                    Log.Info(string.Format("Conversion from {0} to {1} was NOT successful", CurrentBestSourceCommand, CurrentTargetCommand));
                                }
                            }
                        }
                        // Cleared after each command, so callbacks made outside the loop find no
                        // current pair and return an empty result.
                        CurrentCommandMatchResult = null;

                        mathresult.Add(commandexecuted);

                        _UpdateTime( mrIndex + 1, MatchResults.Count); // deliver more status values
                    }
                    if (mathresult.Count > 0)
                    {
                        // Share of successful commands: 3 of 4 gives 0.75, logged as 75.0%.
                        float percentagesucceeded = (float)mathresult.Where(scr => scr == true).Count() / (float)(mathresult.Count);
                        Log.Info("Percentage of successsfully converted commands = " + (percentagesucceeded * 100).ToString("f1") + "%");
                        // One success is enough to mark the virtual measurement done, stamp it
                        // with the current time and store the elapsed time since starttimer.
                        if (percentagesucceeded > 0F)
                        {
                            // and measurementdone
                            VirtualMeasurement._IsDone = true;
                            VirtualMeasurement.DateTime = DateTime.Now;
                            VirtualMeasurement.DoneTime = VirtualMeasurement.DateTime.Subtract(starttimer);
                            result = true;
                        }
                    }
                    else
                    {
                        Log.Info("0 conversions done");
                    }

           
                }
                catch (Exception e)
                {
                    // Exceptions inside the loop abort the whole conversion with false; a
                    // partially converted measurement keeps whatever was already written.
                    Log.Error(e.Message, e);
                    result = false;
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Creates and names a virtual measurement for PrepareConversion. The name part comes from
        /// the target program or the lone command, or is empty when that target is null. Returns
        /// null when there is no source or HasProgram is null.
        /// </summary>
        private static VirtualMeasurement GenerateNewVirtualMeasurement(Commands.Measurement sourcemeasurement, IRepository sourcerepository, bool? hasprogram, Commands.Program targetprogram, Commands.Command singlecommand)
        {
            VirtualMeasurement result = null;
            if (sourcemeasurement != null && hasprogram != null)
            {
                // The resultname
                var containerdict = sourcerepository.TryGet<Dictionary>(sourcemeasurement.Parent);


                // The cast cannot fail here because null was excluded above.
                if ((bool)hasprogram)
                {
                    if (targetprogram == null)
                    {
                        // A null target program still produces a measurement, with an empty name
                        // part.
                        result = VirtualGoniometer.CreateNewVirtualMeasurement(containerdict, sourcemeasurement, "");
                    }
                    else
                    {
                        result = VirtualGoniometer.CreateNewVirtualMeasurement(containerdict, sourcemeasurement, targetprogram.Name);
                    }
                    if (result!=null )
                    {
                        if (targetprogram == null)
                        {
                            ConversionHelper.SetVirtualMeasurementName(result, "", sourcemeasurement.Name);
                        }
                        else
                        {
                            ConversionHelper.SetVirtualMeasurementName(result, targetprogram.Name, sourcemeasurement.Name);
                        }
                    }
                    else
                    {
                        Log.Error("GenerateNewVirtualMeasurement result==null");
                    }

                }
                else
                {

                    // The lone-command branch follows the same naming rule, using the command's
                    // name.
                    if (singlecommand == null)
                    {
                        result = VirtualGoniometer.CreateNewVirtualMeasurement(containerdict, sourcemeasurement, "");
                    }
                    else
                    {
                        result = VirtualGoniometer.CreateNewVirtualMeasurement(containerdict, sourcemeasurement, singlecommand.Name);
                    }
                    if (singlecommand == null)
                    {
                        ConversionHelper.SetVirtualMeasurementName(result, "", sourcemeasurement.Name);
                    }
                    else
                    {
                        ConversionHelper.SetVirtualMeasurementName(result, singlecommand.Name, sourcemeasurement.Name);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Flattens a program depth-first into its leaf commands, keeping order. [A, P2[B, C], D]
        /// becomes [A, B, C, D]. A null or empty program gives an empty list.
        /// </summary>
        public static List<Commands.Command> GetMeasuredCommands(Commands.Program program)
		{
            List<Commands.Command> cmdlist = new List<Commands.Command>();
            if (program != null && !program.Commands.IsEmpty)
			{
				foreach (ObjectID entry in program.Commands) // NAPA-1138 (2.2.4.1and13)
				{
					// Each id is resolved in the program's own repository. A null lookup result is
					// not a Program, so it is added as a null entry.
					Command item = entry._TryGet<Command>(program._Repository);

					if (item is Commands.Program)
					{
						// Recursion replaces a nested program with its leaves in place.
						cmdlist.AddRange(GetMeasuredCommands((Commands.Program)item));
					}
					else
					{
						cmdlist.Add(item);
					}
				}
			}
			return cmdlist;
		}

        /// <summary>
        /// Resolves a measurement's target into a flat list. A program is flattened, any other
        /// ListOfCommands yields an empty list, and a lone command yields one entry.
        /// measurement.Program must resolve, because GetType is called on the result.
        /// </summary>
        public static List<Commands.Command> GetMeasuredCommands(Commands.Measurement measurement)
        {
			List<Commands.Command> cmdlist = new List<Commands.Command>();
			var program = measurement.Program._TryGet<Command>(measurement._Repository);

            var typ = program.GetType();

            // IsAssignableFrom also accepts subclasses of Program.
            if (typeof(Commands.Program).IsAssignableFrom(program.GetType()))
            {
                Commands.Program prog = (Commands.Program)program;
				cmdlist = GetMeasuredCommands(prog);
			}
            else if (!typeof(ListOfCommands).IsAssignableFrom(program.GetType()))
            {
                try
                {
                    cmdlist.Add(program);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }

            }

            return cmdlist;
        }
        /// <summary>
        /// Creates a new VirtualMeasurement in the same container as the sourcemeasurement
        /// </summary>
        /// <param name="container"></param>
        /// <param name="sourcemeasurement"></param>
        /// <param name="virtualprogramname"></param>
        /// <returns></returns>
        public static VirtualMeasurement CreateNewVirtualMeasurement(Dictionary container, Measurement sourcemeasurement, string virtualprogramname)
        {
            VirtualMeasurement result = null;
            try
            {
                IRepository rep = null;
                // Prefers the container's repository so that the new measurement ends up beside
                // the source.
                if (container != null && container._Repository != null)
                {
                    rep = container._Repository;
                }
                else
                {
                    rep = sourcemeasurement._Repository;
                }

                try
                {
                    // Created by class id through the repository.
                    result = rep.Create<VirtualMeasurement>(VirtualMeasurement._ClassID);
                    result.ACL = sourcemeasurement.ACL;
                    if (result == null)
                    {
                        // internal error while checking IRepository abilities...
                        Log.Error("Error creating a new virtual measurement: result==null");
                        return null;
                    }
                    // Reset before naming so that the new measurement starts without results.
                    result.Reset();
                    ConversionHelper.SetVirtualMeasurementName(result, virtualprogramname, sourcemeasurement.Name);
                }
                catch (NullReferenceException nex)
                {
                    Log.Error(nex.Message);
                }
            }
            catch (Exception ex)
            {
                // we tried as hard as we could...
                Log.Error(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Clears the cached convertibility so that Convert calls CanConvert again. When a virtual
        /// measurement exists, it also resets every command of its copied program, or the lone
        /// command copy. MatchResults itself is left as it is.
        /// </summary>
        public void ResetResults()
        {
            // The fields are written directly; a null CanConvertResult is what makes Convert
            // re-evaluate.
            _canConvertResult = null;
            _canConvertPercentage = 0F;

            if (VirtualMeasurement != null)
            {
                // update the matchresults  - reset at least
                Commands.Program converterpg = VirtualMeasurement.Program._TryGet<Commands.Program>(SourceRepository);
                Commands.Command command = VirtualMeasurement.Program._TryGet<Commands.Command>(SourceRepository);
                // set the local cache to the currently measured commands and match rules
                Commands.Command[] commandscollection = null;
                if (converterpg != null)
                {
                    commandscollection = new Commands.Command[converterpg.Commands.Count];
                    for (int commandIndex = 0; commandIndex < converterpg.Commands.Count; commandIndex++)
                    {
                        ObjectID converterId = converterpg.Commands[commandIndex];
                        // Null ids in the copied program are skipped. Lookups that fail are
                        // tolerated through ?.Reset.
                        if (converterId != ObjectID.Null)
                        {
                            commandscollection[commandIndex] = converterId._TryGet<Command>(SourceRepository);
                            commandscollection[commandIndex]?.Reset();
                        }
                    }
                }
                else
                {
                    // Not a program: the single copied command, possibly null, is the only one
                    // reset.
                    commandscollection = new Commands.Command[] { command };
                    command?.Reset();
                }
            }
        }

        #endregion


        #region Virtualgoniometer specific members, for simulation/debugging, do not know yet, what is necessary in the future...
        #region status
        /// <summary>
        /// Reported by _CheckStatus. It starts true and changes only through the Status setter.
        /// </summary>
        private bool _status = true;
        #endregion // status

        #region powerstatelist
        /// <summary>
        /// Timestamped power history. _SetPowerON and _SetPowerOFF append to it, and _TogglePower
        /// reads its last entry.
        /// </summary>
        private List<Tuple<DateTime, bool>> PowerStateList = new List<Tuple<DateTime, bool>>();
        #endregion // powerstatelist

        #region constructors
        /// <summary>
        /// Creates an instance without source or target. Members that need SourceMeasurement or
        /// Scope do not work until those are supplied.
        /// </summary>
        public VirtualGoniometer()
        {
        }

        /// <summary>
        /// Target is a lone command; Program stays null, so HasProgram is false.
        /// </summary>
        public VirtualGoniometer(Commands.Measurement sourcemeasurement, Commands.Command measurecommand)
            : this(sourcemeasurement, null, measurecommand)
        {


        }

        /// <summary>
        /// Target is a program; SingleCommand stays null, so HasProgram is true.
        /// </summary>
        public VirtualGoniometer(Commands.Measurement sourcemeasurement, Commands.Program measureprogram)
            :this(sourcemeasurement, measureprogram, null)
        {
        }

         /// <summary>
         /// The order matters. Setting the source first sets both SourceScope and Scope to the
         /// source scope. The target setters then reset results, and _SetScope finally overrides
         /// Scope with the target's scope while SourceScope keeps the source's.
         /// </summary>
         private VirtualGoniometer(Commands.Measurement sourcemeasurement, Commands.Program measureprogram, Commands.Command measurecommand)
         {
            this.SourceMeasurement = sourcemeasurement;
            this.Program = measureprogram;
            this.SingleCommand = measurecommand;

            if ( this.Program != null)
            {
                // The program's full scope is used, geometry included.
                this._SetScope(Program.Scope.TargetUnit, this.Program.Scope.TargetDistance, this.Program.Scope.TargetGeometry);
            }
            else if (this.SingleCommand != null && this.SingleCommand is MeasureCommand)
            {
                MeasureCommand measureCmd = this.SingleCommand as MeasureCommand;
                
                if ( measureCmd!=null )
                {
                    Scope scope = measureCmd.Scope;
                    if ( scope!=null)
                    {
                        // A lone command contributes unit and distance only; geometry is fixed to
                        // None.
                        _SetScope(scope.TargetUnit, scope.TargetDistance, TORDAVAN.General.Scope.GeometryType.None );
                    }
                }
            }
            else
            {
                // Without any target the scope stays the source scope copied in by the SourceScope
                // setter.
                Log.Warn("(this.Program == null && this.SingleCommand == null");
            }


         }
        /// <summary>
        /// The chained constructor runs first. The name is then set, and assigning
        /// VirtualMeasurement renames it with TargetName and resets its commands.
        /// </summary>
        public VirtualGoniometer(VirtualMeasurement virtualMeasurement, Measurement sourcemeasurement, Commands.Program measureprogram, Commands.Command measurecommand)
            :this( sourcemeasurement, measureprogram, measurecommand )
        {
            string name = virtualMeasurement.Name;
            this.TargetName = name;
            this.VirtualMeasurement = virtualMeasurement;
        }

        #endregion // constructors

        /// <summary>
        /// The pair being executed, shared by Convert and the measurement callbacks.
        /// </summary>
        public CommandMatchResult CurrentCommandMatchResult
        {
            get { return _currentCommandMatchResult; }
            set { _currentCommandMatchResult = value;
				// Forwarding keeps the virtual camera on the same pair; reading VirtualCamera here
				// creates it if needed.
				this.VirtualCamera.CurrentCommandMatchResult = value;}
        }

        private CommandMatchResult _currentCommandMatchResult = null;

        /// <summary>
        /// Null whenever no pair is current, which makes the measurement callbacks return an empty
        /// result.
        /// </summary>
        public Commands.Command CurrentTargetCommand
        {
            get
            {
                if (CurrentCommandMatchResult!=null)
                    return CurrentCommandMatchResult.TargetCommand;
                else
                    return null;
            }
        }

        /// <summary>
        /// Source counterpart of CurrentTargetCommand; it too is null whenever no pair is current.
        /// </summary>
        public Commands.Command CurrentBestSourceCommand
        {
            get
            {
                if (CurrentCommandMatchResult != null)
                    return CurrentCommandMatchResult.BestSourceCommandCandidate;
                else
                    return null;
            }
        }



        /// <summary>
        /// Status of the goniometer
        /// </summary>
        /// <returns>True, if everything is ok.</returns>
        public bool Status
        {
            // Reported by _CheckStatus.
            set { _status = value; }
            get { return _status; }
        }

        #region active commands
        /// <summary>
		/// Sets a delay. The time will be get from Wait after commands block: "Time after each command (ms)"
		/// </summary>
		public void _WaitBeforeCommand()
        {
            // nothing to do in virtual setting
        }

        /// <summary>
        /// Select start measure device and sets the values for it.
        /// </summary>
        public bool _SetMeasureDevice(ObjectID measuredeviceID, ObjectID rangeID)
        {
            // Only the device id is recorded; rangeID is ignored and success is reported.
            this.MeasureDevice = measuredeviceID;

            return true;
        }
        #endregion
        #region information
        #region position
        /// <summary>
		/// Get actual position.
		/// </summary>
		public Result _GetActualPosition()
		{
            // Relative coordinates: an absolute (5, 3) with zero (1, 1) is reported as (4, 2).
            return ActualPosition;
        }

        /// <summary>
        /// Get probe offset. (Offset of the optical system relatively to the absolute position)
        /// </summary>
        public Result _GetOffset()
        {
            // The virtual device has no optical offset, so this is (0, 0).
            return new ResultPosition(1, 0.0F, 0.0F);
        }
        #endregion
        #endregion
        #region moving commands

        /// <summary>
        /// Goto position.
        /// </summary>
        public Result _GotoPosition(float x, float y)
         {
            // The coordinates are relative. With zero (1, 1), going to (4, 2) stores an absolute
            // (5, 3).
            this.ActualPosition = new ResultPosition(1, x, y);
            return ActualPosition;
        }


        /// <summary>
		/// Measure at actual position.
		/// </summary>
		/// <returns>Result of measurement</returns>
		public Result _Measure( bool waitmeasuredelay, bool allowblinking = true )
		{
			// Both _Measure overloads ignore their parameters and measure at the current relative
			// position through _MeasurePoint.
			ObjectID mdID = MeasureDevice;
			ObjectID localstartchannel = this.StartChannel;
			Result result = _MeasurePoint(this.RelativePosition[0], this.RelativePosition[1]);
            return result;
		}

        /// <summary>
		/// Measure at actual position.
		/// </summary>
		/// <returns>Result of measurement</returns>
		public Result _Measure( bool waitmeasuredelay, bool allowblinking = true, MeasureParameter measureParameter = null )
        {
            // Same behavior as the overload above; measureParameter is not used.
            ObjectID mdID = MeasureDevice;
            ObjectID localstartchannel = this.StartChannel;
            Result result = _MeasurePoint( this.RelativePosition[ 0 ], this.RelativePosition[ 1 ] );
            return result;
        }


		#region measure commands

		/// <summary>
		/// Point measurement
		/// </summary>
		/// <param name="x">Horizontal position</param>
		/// <param name="y">Vertical position</param>
		/// <returns></returns>
		public Result _MeasurePoint(float x, float y)
        {
            // Starts as the empty result, which is also returned when no pair is current, in which
            // case the position is not moved.
            Result result = TORDAVAN.General.Result.Empty;

            if (this.CurrentBestSourceCommand == null || this.CurrentTargetCommand == null)
                return result;

            // The position moves before measuring, so it changes even when the measurement then
            // fails.
            this.ActualPosition = new ResultPosition(1, x, y);

            // Point targets take the requested coordinates, and a change of coordinates triggers a
            // new match.
            if (CurrentTargetCommand is Point)
            {
                Point pointcommand = CurrentTargetCommand as Point;
                
                bool pointchanged = false;
                if (pointcommand.H != x)
                {
                    pointcommand.H = x;
                    pointchanged = true;
                }
                if (pointcommand.V != y)
                {
                    pointcommand.V = y;
                    pointchanged = true;
                }
                if (pointchanged)
                {
                    // A fresh match is made against the flattened source commands, because a new
                    // point may fall into a different source command or rating. This replaces the
                    // pair that Convert published.
                    CurrentCommandMatchResult = new CommandMatchResult(pointcommand, MeasuredCommands, RelativeZero);
                }
                if ( ConversionHelper.SupportsIConvert(CurrentBestSourceCommand, CurrentTargetCommand) )
                {
                    // Exact or better is required; otherwise the empty result is returned with
                    // only a log line.
                    if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                    {
                        result = ((IConvertCommands)CurrentBestSourceCommand).Measure(pointcommand, RelativeZero);
                        if (result is ResultPoint)
                        {
                            ResultPoint resultmeasurement = (ResultPoint)result;
                            // The non-short-circuit | evaluates both comparisons. A result at 10 m
                            // against a target of 25 m, or in another unit, is translated into the
                            // target scope.
                            if (resultmeasurement.Distance != this.Scope.TargetDistance | resultmeasurement.Unit != this.Scope.TargetUnit)
                            {
                                Log.Debug(string.Format("Unit and Distance are NOT matching. Converting from {0} @ {1}m to {2} @ {3}m", resultmeasurement.Unit, resultmeasurement.Distance, this.Scope.TargetUnit, this.Scope.TargetDistance));
                                result = this.Scope.Translate(resultmeasurement);
                            }
                            else
                            {
                                Log.Debug("Unit and Distance are matching, so no conversion");
                            }
                           
                        }
                        else if (result == TORDAVAN.General.Result.Empty)
                        {
                            Log.Info("Empty result");
                            return result;
                        }
                    }
                    else
                    {
                        Log.Info(string.Format("Measurement of {0} from {1} not possible. MatchRating={2}", CurrentTargetCommand, CurrentBestSourceCommand, CurrentCommandMatchResult.MatchRating));
                    }
                }
            }
            else   // generic measurements, per default there has to be a virtual position created, since only topgraphy makes use of CurrentCommandMatchResult
            {
                // For non-point targets a sample point is created in the temporary repository with
                // the coordinates; the Measure call below is made with CurrentTargetCommand
                // itself.
                Point samplecommand = this.LocalTmpRepository.Create<Point>();
                samplecommand.H = x;
                samplecommand.V = y;

                bool supportsconvert = ConversionHelper.SupportsIConvert(CurrentBestSourceCommand, CurrentTargetCommand);

                if (supportsconvert)
                {
                    if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                    {
                        result = ((IConvertCommands)CurrentBestSourceCommand).Measure(CurrentTargetCommand, RelativeZero);
                        if (result != TORDAVAN.General.Result.Empty)
                        {
                            // A non-empty result marks the target command as done.
                            CurrentTargetCommand._IsDone = true;
                        }
                    }
                    else
                    {
                        Log.Info(string.Format("Measurement of {0} from {1} not possible. MatchRating={2}", CurrentTargetCommand, CurrentBestSourceCommand, CurrentCommandMatchResult.MatchRating));
                    }

                }
                else
                {
                    Log.Info(string.Format("Conversion from {0} to {1} not supported", CurrentBestSourceCommand, CurrentTargetCommand));
                    // do virtually nothing...
                }
            }

            return result;
        }
        #region MeasurePointReaim
        /// <summary>
		/// Point measurement, with reaim possibility. For this, we search for the gradient command provided by: _MeasurePoint(x, xiScribeGauge)
        /// if Gradient value times factor > Value at Cursor's Position, we reaim the cursor to the area of higher gradients.
		/// </summary>
		/// <param name="x">Horizontal position</param>
		/// <param name="y">Vertical position</param>
		/// <param name="factor">scaling factor > 0. values >=1 are good. For color values factor should be < 0 - this should be stripped off by ResultPointreaim</param>
		/// <param name="interimfactor">test maximum between Value * factor and Interimvalue (reaim phase) * interimfactor * lastfactor</param>
		/// <param name="gradefactor">test maximum between Value * factor and Gradientvalue @ cursor * gradefactor * lastfactor</param>
		/// <param name="lowerlimit">perform reaim if value below lowerlimit</param>
		/// <param name="upperlimit">perform reaim if value exceeds upperlimit</param>

		/// <returns>Result of measurement</returns>
		public Result _MeasurePointReaim(float x, float y, float factor, float interimfactor, float gradefactor, float lowerlimit, float upperlimit)
		{
			// The as cast yields null for any non-point result, including the empty one, and the
			// method then returns null.
			ResultPoint resultPoint = _MeasurePoint(x, y) as ResultPoint;


            if (resultPoint != null)
            {
                // With E = 100, factor 1, interimfactor 0.5 and gradefactor 2, v is 100, valMax
                // 200 and valMin 50.
                float v = resultPoint.E * factor;
                float valMax = Math.Max(v, Math.Max(v * interimfactor, v * gradefactor));
                float valMin = Math.Min(v, Math.Min(v * interimfactor, v * gradefactor));

			    // The lower test is active only for a positive lowerlimit, and the upper test only
			    // when upperlimit exceeds lowerlimit. With limits 60 and 150, the example above
			    // triggers both: 50 < 60 and 200 > 150.
			    bool Low = 0.0 < lowerlimit && valMin < lowerlimit;
			    bool Upp = lowerlimit < upperlimit && upperlimit < valMax;
			    bool doreaim = Low || Upp ;

                // Each limit appears in the log only when it is positive.
                string strLow = 0.0 < lowerlimit ? string.Format("lowLim {0} {1} ", lowerlimit, Low ? "!>" : "<<") : "";
                string strUpp = 0.0 < upperlimit ? string.Format("{0} uppLim {1} ", Upp ? "!>" : "<<", upperlimit) : "";

                Log.InfoFormat("Test Reaim  {0}lowVal {1} <= uppVal {2} {3}: doreaim={4}", strLow, valMin, valMax, strUpp, doreaim);
                if (doreaim)
                {
                    // Reaiming measures again through _MeasurePoint, limited by MinStepSize, and
                    // honors the abort flag through the two delegates. The reaim settings are
                    // passed as configured.
                    return ReAimer.ReaimPoint(resultPoint, x, y, factor * interimfactor,
                        lowerlimit, upperlimit, 
                        this._MeasurePoint, 
                        this.MinStepSize, 
                        this._AbortCommand, 
                        this._SetAbort, 
                        this.ReaimRadius,  this.ReaimStart,  this.ReaimStep,  this.ReaimRotation, this.ReaimCount);
                    
                }
                else
                {
                    // Values within the limits are returned as first measured.
                    return resultPoint;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion // MeasurePointReaim
        /// <summary>
		/// Scan measurement
		/// </summary>
		/// <param name="from">Start position</param>
		/// <param name="to">End position</param>
		/// <param name="at">Position vertical to from-to (this is independent from vertical, horizontal cuts at specific location)</param>
		/// <param name="step">Step size for measurement</param>
		/// <param name="vertical">Vertical scan (true) or horizontal scan (false)</param>
		/// <returns></returns>
		public Result _MeasureScan(float from, float to, float at, float step, bool vertical, ObjectID speedID, bool firstScan)
        {


            // Dispatches on the source kind (Area, Scan, Maximum or other) and the target kind,
            // and returns the empty result when conversion is not supported.
            Result result = TORDAVAN.General.Result.Empty;

            bool supportsconvert = ConversionHelper.SupportsIConvert(CurrentBestSourceCommand, CurrentTargetCommand);

            if (supportsconvert)
            {
                // An Area source can feed Scan or Maximum targets.
                if (CurrentBestSourceCommand is Area && (CurrentTargetCommand is Scan || CurrentTargetCommand is Maximum))
                {
                    // WARN: this step causes all previous measurements to be invalid!
                    if (CurrentTargetCommand is Scan)
                    {
                        // The requested orientation is applied only while the target scan has no
                        // data, so existing data keeps its orientation.
                        if (((Scan)CurrentTargetCommand).Data.IsEmpty)
                        {
                            ((Scan)CurrentTargetCommand).Vertical = vertical;
                        }
                    }

                    if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                    {
                        result = ((IConvertCommands)CurrentBestSourceCommand).Measure(CurrentTargetCommand, RelativeZero);
                        if (result != TORDAVAN.General.Result.Empty)
                        {
                            CurrentTargetCommand._IsDone = true;
                        }
                    }
                    else
                    {
                        Log.Info(string.Format("_MeasureScan from {0} to {1} @ {2} (vertical={3}) not possible from source {4}. MatchRating={5}", from,to,at, vertical, CurrentBestSourceCommand, CurrentCommandMatchResult.MatchRating));
                    }

                    // The position ends at the scan's end point. A vertical scan from 0 to 10 at 3
                    // leaves (3, 10); a horizontal one leaves (10, 3).
                    if (CurrentTargetCommand is Scan)
                    {
                        if (((Scan)CurrentTargetCommand).Vertical)
                            ActualPosition = new ResultPosition(1, at, to);
                        else
                            ActualPosition = new ResultPosition(1, to, at);
                    }  
                }
                else if (CurrentBestSourceCommand is Scan)
                {
                    if (CurrentTargetCommand is Scan)
                    {
                        // WARN: this step causes all previous measurements to be invalid!
                        if (((Scan)CurrentTargetCommand).Data.IsEmpty)
                        {
                            ((Scan)CurrentTargetCommand).Vertical = vertical;
                        }
                        if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                        {
                            result = ((IConvertCommands)CurrentBestSourceCommand).Measure(CurrentTargetCommand, RelativeZero);
                            if (result != TORDAVAN.General.Result.Empty)
                            {
                                CurrentTargetCommand._IsDone = true;
                            }
                        }
                        else
                        {
                            Log.Info(string.Format("_MeasureScan from {0} to {1} @ {2} (vertical={3}) not possible from source {4}. MatchRating={5}", from,to,at, vertical, CurrentBestSourceCommand, CurrentCommandMatchResult.MatchRating));
                        }

                        if (((Scan)CurrentTargetCommand).Vertical)
                            ActualPosition = new ResultPosition(1, at, to);
                        else
                            ActualPosition = new ResultPosition(1, to, at);
                    }
                    else if (CurrentTargetCommand is Maximum)
                    {
                        // are not / can not be converted, but at least they could be measured...
                        if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                        {
                            result = ((IConvertCommands)CurrentBestSourceCommand).Measure(CurrentTargetCommand, RelativeZero);
                            if (result != TORDAVAN.General.Result.Empty)
                            {
                                CurrentTargetCommand._IsDone = true;
                            }
                        }
                        else
                        {
                            Log.Warn("This conversion/virtual measurement is currently not supported");
                        }
                    }
                }
                else if (CurrentBestSourceCommand is Maximum)
                {
                    if (CurrentTargetCommand is Maximum)
                    {
                        if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                        {
                            result = ((IConvertCommands)CurrentBestSourceCommand).Measure(CurrentTargetCommand, RelativeZero);
                            if (result != TORDAVAN.General.Result.Empty)
                            {
                                CurrentTargetCommand._IsDone = true;
                            }
                        }
                        else
                        {
                            Log.Warn("This conversion/virtual measurement is currently not supported");
                        }
                    }
                    else
                    {
                        Log.Warn(string.Format("Conversion from {0} to {1} is not supported", CurrentBestSourceCommand, CurrentTargetCommand));
                    }
                }
                else
                {
                    // Other sources are asked through a sample scan built from the arguments. It
                    // takes the target's distance and unit, and it is measured only when the
                    // source supports converting into that sample.
                    Scan samplecommand = this.LocalTmpRepository.Create<Scan>();
                    samplecommand.From = from;
                    samplecommand.To = to;
                    samplecommand.At = at;
                    samplecommand.Step = step;
                    if (CurrentTargetCommand is MeasureCommand)
                    {
                        samplecommand.Distance = (CurrentTargetCommand as MeasureCommand).Distance;
                        samplecommand.ResultUnit = (CurrentTargetCommand as MeasureCommand).ResultUnit;
                    }
                    samplecommand.Vertical = vertical;

                    if (!samplecommand.Scope.IsValid())
                    {
                        Log.Warn("Scope is NOT VALID");
                    }

                    if (ConversionHelper.SupportsIConvert(CurrentBestSourceCommand, samplecommand))
                    {
                        result = ((IConvertCommands)CurrentBestSourceCommand).Measure(samplecommand, RelativeZero);  
                        if (samplecommand.Vertical)
                            ActualPosition = new ResultPosition(1, at, to);
                        else
                            ActualPosition = new ResultPosition(1, to, at);
                    }
                    else
                    {
                        Log.Warn(string.Format("Conversion from {0} to {1} is not supported", CurrentBestSourceCommand, samplecommand)); // through scope, one could calculate the lines/columns and just copy from sources...
                    }
                }

                

                // The checks only log mismatches against the target scope; the result is returned
                // either way.
                if (result != null && result is ResultData && ((ResultData)result).Data is ScanData)
                {
                    if (((ScanData)((ResultData)result).Data).Distance != this.Scope.TargetDistance)
                    {
                        Log.Error(string.Format("ResultDistance with {0}m is not as expected ({1}m)", ((ScanData)((ResultData)result).Data).Distance, Scope.TargetDistance));
                    }
                    if (((ScanData)((ResultData)result).Data).Unit != this.Scope.TargetUnit)
                    {
                        Log.Error(string.Format("ResultUnit with {0} is not as expected ({1})", ((ScanData)((ResultData)result).Data).Unit, Scope.TargetUnit));
                    }

                }
                else if (result is ResultPoint)
                {
                    // assumed to be caused by mismatching scales...
                }
                else
                {
                    if (result == TORDAVAN.General.Result.Empty)
                    {
                        Log.Warn("Empty result");
                    }
                    else
                    {
                        Log.Error("Result was not expected");
                    }
                }
            }
            else
            {
                Log.Info(string.Format("Conversion from {0} to {1} not supported", CurrentBestSourceCommand, CurrentTargetCommand));
                // do virtually nothing...
            }

			return result;
        }

        /// <summary>
        /// Area measurement
        /// </summary>
        /// <param name="xa">Horizontal begin position</param>
        /// <param name="ya">Vertical begin position</param>
        /// <param name="xe">Horizontal end position</param>
        /// <param name="ye">Vertical end position</param>
        /// <param name="xs">Horizontal step</param>
        /// <param name="ys">Vertical step</param>
        /// <returns></returns>
        public Result _MeasureArea(float xa, float ya, float xe, float ye, float xs, float ys, ObjectID speedID)
        {
            // Only Area targets with an Exact or better pair are measured; everything else returns
            // the empty result.
            Result result = TORDAVAN.General.Result.Empty;
            bool measuresuccess = false;
            if (this.CurrentBestSourceCommand != null && this.CurrentTargetCommand != null)
            {
                if (CurrentTargetCommand is Area)
                {
                    Area areacommand = CurrentTargetCommand as Area;

                    bool supportsconvert = ConversionHelper.SupportsIConvert(CurrentBestSourceCommand, CurrentTargetCommand);

                    if (supportsconvert)
                    {
                        if (CurrentCommandMatchResult.MatchRating >= MatchRatings.Exact)
                        {
                            // The area target itself is passed, with RelativeZero as offset.
                            result = ((IConvertCommands)CurrentBestSourceCommand).Measure(areacommand, RelativeZero);
                            if (result != TORDAVAN.General.Result.Empty)
                            {
                                measuresuccess = true;
                            }                     
                        }
                    }
                }
            }
            if (!measuresuccess)
                Log.Warn(string.Format("_MeasureArea: measuresuccess={0}",measuresuccess));

            // Anything that is not grid data, the empty result included, is logged as unexpected
            // and returned unchanged.
            if (result != null && result is ResultData && ((ResultData)result).Data is GridData)
            {
                if (((GridData)((ResultData)result).Data).Distance != this.Scope.TargetDistance)
                {
                    Log.Error(string.Format("ResultDistance with {0}m is not as expected ({1}m)", ((GridData)((ResultData)result).Data).Distance, Scope.TargetDistance));
                }
                if (((GridData)((ResultData)result).Data).Unit != this.Scope.TargetUnit)
                {
                    Log.Error(string.Format("ResultUnit with {0} is not as expected ({1})", ((GridData)((ResultData)result).Data).Unit, Scope.TargetUnit));
                }

            }
            else
            {
                Log.Error("Result was not expected");
            }

            return result;
        }
        #endregion //measure commands

        #endregion // moving commands

        #region borders
        /// <summary>
        /// Get absolute measurement area borders of scan commands.
        /// </summary>
        /// <param name="x">Horizontal border position</param>
        /// <param name="y">Vertical border position</param>
        /// <returns>True, if scan commands exists.</returns>
        public bool _GetAbsoluteMinPosition(out float x, out float y)
        {
            // Smallest coordinate over every measured command with an area interval. Both bounds
            // of the horizontal [0] and vertical [1] intervals are compared. Commands [2, 8]x[1,
            // 4] and [-3, 5]x[0, 6] give (-3, 0). Without any such command it returns false with
            // float.MaxValue left in both outputs.
            bool coordinateExists = true;
            bool commandsExists = false;

            x = float.MaxValue;
            y = float.MaxValue;

            try
            {
                foreach (Commands.Command command in MeasuredCommands)
                {
                    if (command is IHaveAreaInterval)
                    {
                        // Index 0 is horizontal and index 1 is vertical. A null bound is skipped.
                        FloatInterval[] hvIntervals = ((IHaveAreaInterval)command).GetAreaInterval();
                        if (hvIntervals[0].RightBound != null)
                        {
                            x = (float)Math.Min(x, (double)hvIntervals[0].RightBound);
                        }
                        if (hvIntervals[0].LeftBound != null)
                        {
                            x = (float)Math.Min(x, (double)hvIntervals[0].LeftBound);
                       
                        }
                        if (hvIntervals[1].RightBound != null)
                        {
                            y = (float)Math.Min(y, (double)hvIntervals[1].RightBound);
                       
                        }
                        if (hvIntervals[1].LeftBound != null)
                        {
                            y = (float)Math.Min(y, (double)hvIntervals[1].LeftBound);
                        }
                        // coordinateExists is fixed at true, so the first command with an area
                        // interval makes the result true.
                        commandsExists |= coordinateExists;                                                            
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure, such as a null MeasuredCommands, reports (0, 0) and false.
                x = 0;
                y = 0;
                commandsExists = false;
                Log.Error(ex.Message, ex);
            }

            return commandsExists;
		}

        /// <summary>
        /// Get absolute measurement area borders of scan commands.
        /// </summary>
        /// <param name="x">Horizontal border position</param>
        /// <param name="y">Vertical border position</param>
        /// <returns>True, if scan commands exists.</returns>
        public bool _GetAbsoluteMaxPosition(out float x, out float y)
        {
            // Mirror of _GetAbsoluteMinPosition with maxima, starting from float.MinValue. The
            // same two commands give (8, 6).
            bool coordinateExists = true;
            bool commandsExists = false;

            x = float.MinValue;
            y = float.MinValue;

            try
            {
                foreach (Commands.Command command in MeasuredCommands)
                {
                    if (command is IHaveAreaInterval)
                    {
                        FloatInterval[] hvIntervals = ((IHaveAreaInterval)command).GetAreaInterval();
                        if (hvIntervals[0].RightBound != null)
                        {
                            x = (float)Math.Max(x, (double)hvIntervals[0].RightBound);
                        }
                        if (hvIntervals[0].LeftBound != null)
                        {
                            x = (float)Math.Max(x, (double)hvIntervals[0].LeftBound);

                        }
                        if (hvIntervals[1].RightBound != null)
                        {
                            y = (float)Math.Max(y, (double)hvIntervals[1].RightBound);

                        }
                        if (hvIntervals[1].LeftBound != null)
                        {
                            y = (float)Math.Max(y, (double)hvIntervals[1].LeftBound);
                        }
                        commandsExists |= coordinateExists;
                    }
                }
            }
            catch (Exception ex)
            {
                // As for the minimum, a failure reports (0, 0) and false.
                x = 0;
                y = 0;
                commandsExists = false;
                Log.Error(ex.Message, ex);
            }

            return commandsExists;
		}
		#endregion

		#region XYZ-Table / moving commands
	
		/// <summary>
		/// Set table offset for all X,Y and Z axis. This offsets are used that at the rim of the area the optics are 
        /// perpendicular to the probe.
		/// </summary>
		public void _SetXYZoffset(float x, float y, float z)
        {
            // Replaces the three-axis zero. The absolute table position is unchanged, so
            // RelativeCCTPosition shifts by the difference.
            CCTRelativeZero = new float[] { x, y, z };

        }

        /// <summary>
        /// Get absolute position of the relative zero.
        /// </summary>
        /// <param name="x">Horizontal offset</param>
        /// <param name="y">Vertical offset</param>
        /// <returns>True, if positions available.</returns>
        public bool _GetAbsPositionOfRelzero(out float x, out float y)
        {
            // The relative zero is itself stored in absolute coordinates, so it is returned as is,
            // and the result is always true.
            x = this.RelativeZero[0];
            y = this.RelativeZero[1];
            return true;
        }

        public bool _SetActualPosAsRelativeZero()
        {
            // Built from the absolute position, so the new zero lands exactly where the device
            // stands now.
            ResultPosition absoluteActualPosition = new ResultPosition(1, this.AbsolutePosition[0], this.AbsolutePosition[1]);
            if (absoluteActualPosition == null)
                return false;
            float[] rz = this.RelativeZero;
            if (rz == null)
                return false;
            // The new zero is the absolute position. With absolute (5, 3) and
            // zero (1, 1) it becomes (5, 3).
            _SetAsRelativeZero(absoluteActualPosition.X, absoluteActualPosition.Y);
            return true;
        }


        /// <summary>
        /// Moves the zero to absolute (x, y) while the absolute position stays put. With absolute
        /// (5, 3) and a new zero of (5, 3), the relative position becomes (0, 0).
        /// </summary>
        public bool _SetAsRelativeZero(float x, float y)
        {
            // RelativePosition returns a new array, so changes to rp do not reach the stored
            // position.
            var rp = RelativePosition;
            if (rp == null)
                return false;
            var rz = RelativeZero;
            if (rz == null)
                return false;
            rp[0] += rz[0] - x;
            rp[1] += rz[1] - y;
            // rz is the stored array, so these writes change RelativeZero in place; the assignment
            // below keeps the same reference.
            rz[0] = x;
            rz[1] = y;
            this.RelativeZero = rz;

            return true;
        }

        /// <summary>
        /// Shifts the zero by (x, y) and then goes to the relative position derived from the new
        /// zero. With absolute (5, 3), zero (1, 1) and a shift of (1, 0), the zero becomes (2, 1),
        /// the relative position (3, 2), and the absolute position stored back is (5, 3) again.
        /// </summary>
        public bool _AddToRelativeZero(float x, float y)
        {
            var rz = RelativeZero;

            if (rz == null)
                return false;
            // Writes into the stored array, as in _SetAsRelativeZero.
            rz[0] += x;
            rz[1] += y;
            this.RelativeZero = rz;
                        
            _GotoPosition(RelativePosition[0], RelativePosition[1]);
            
            return true;
        }

        /// <summary>
        /// Gets to the last known positions (after interrupt of command)
        /// </summary>
        public void _GotoLastRelativePosition()
        {
        }
		#endregion
		#region other functions

		/// <summary>
		/// Abort attribute for commands.
		/// </summary>
		public bool _AbortCommand()
        {
            // ReaimPoint polls this through a delegate; it turns true after _SetAbort.
            return this.Aborting;
        }

        public void _SetAbort()
        {
            // Convert and _UpdateCommand clear the flag again.
            this.Aborting = true;
        }

        /// <summary>
		/// Check the status for new scan commands.
		/// </summary>
		public bool _CheckStatus()
        {
            // Reflects the Status property, which starts true.
            return this.Status;
        }

        /// <summary>
        /// Indicator for the next command.
        /// </summary>
        /// <param name="nextCommand"> ObjectID of the next command</param>

        public void _UpdateCommand(ObjectID nextCommand)
		{
            // Moving on to the next command clears any pending abort; the id is not used.
            Aborting = false;
        }

        /// <summary>
        /// Set status bar for time dependent commands.
        /// </summary>
        /// <param name="done">Actual position in milliseconds.</param>
        /// <param name="total">Iverall time length in milliseconds</param>
        public void _UpdateTime(int done, int total)
        {
        }

		/// <summary>
		/// Switch between the two test controllers of HCGL.
		/// </summary>
		/// <param name="commandname">commandname (i.e. "Controller 1 to 2", "Controller 2 to 1")</param>
		public bool _SwitchTestController(string commandname)
        {
            // There is no controller to switch in the virtual setting, so false is returned.
            return false;
        }
        
        /// <summary>
		/// returns minimum step size for moving table, such that average resolution will theoretically (!) be fine enough AND vigobarrel accuracy will not get lost 
		/// </summary>
		/// <returns></returns>
		public float MinStepSize()
        {
            // get extension of scan
            float x = MinStepSize(false);
            // The length of the diagonal of both directions. With 0.01 each, that is sqrt(0.0002),
            // about 0.01414.
            float y = MinStepSize(true);
            return (float)Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// returns minimum step size for moving table, such that average resolution will theoretically (!) be fine enough AND vigobarrel accuracy will not get lost
        /// </summary>
        /// <param name="vertical">The scan is vertical</param>
        /// <returns>step size</returns>
        public float MinStepSize(bool vertical)
        {
            // Fixed step for either direction; the argument is not used.
            return 0.01F;
        }


        /// <summary>
        /// Returns the absolute position to (0, 0) while leaving RelativeZero alone, so the
        /// relative position becomes the negated zero: zero (1, 1) gives (-1, -1).
        /// </summary>
        public void _Reset()
        {
            this.AbsolutePosition = new float[2];
            this.AbsolutePosition = new float[2];
        }

        #endregion // other functions

        #endregion // Virtualgoniometer specific members
        #region further ideas / unclear / not possible / dangerous? //////
        #region high/low sensitivity
        
		  /// <summary>
        /// Set the range of the sensitivity of the scan shift unit.
        /// </summary>
        /// <param name="xshiftHighRange">Horizontal high sensitivity</param>
        /// <param name="yshiftHighRange">Vertical high sensitivity</param>
        /// <param name="xshiftLowRange">Horizontal low sensitivity</param>
        /// <param name="yshiftLowRange">Vertical low  sensitivity</param>
        public void _SetScanLRShift(float xshiftHighRange, float yshiftHighRange, float xshiftLowRange, float yshiftLowRange)
        {
            // can not be interesting in a virtual setting 
        }

        /// <summary>
        /// Resets the scan shift to the last saved values
        /// </summary>
        public void _ResetScanLRShift()
        {
            // can not be interesting in a virtual setting 
        }

		#endregion // high/low sensitivity


		/// <summary>
        /// Stores the scan controllers speed-dependent offsets to the device parameter of the LogicalDevice with the actual measure device selected
        /// </summary>
        /// <param name="logicalDeviceID">the logical device containing the scan controllers</param>
        /// <param name="speedID">the speed stored</param>
        /// <param name="shift">the value to store</param>
        /// <param name="vertical">true=vertical scan speeds, false=horizontal scan speeds</param>
        /// <returns>true if everything was stored properly</returns>
        public bool SaveScanShift(ObjectID logicalDeviceID, ObjectID speedID, float shift, bool vertical)
        {
            // can not be interesting in a virtual setting (otherwise we would have to store some cherrypicking speeckmaps or so)
            return true;
        }
        
        /// <summary>
        /// Returns the other (horizontal/vertical) scan speed suitable for isotropic scanning in correspondence to the given horizontal/vertical scan speed.
        /// </summary>
        /// <param name="horSpeedID">the other speed to return the corresponding isotropic scan speed for</param>
        /// <returns>the isotropic speed</returns>
        public ObjectID _GetCorrespondingVerticalSpeed(ObjectID horSpeedID)
        {
            // No speed mapping exists, so ObjectID.Null is returned for any input.
            ObjectID verSpeedID = ObjectID.Null;
            // can not be interesting in a virtual setting (otherwise we would have to abstract away from the speed ids to speed values and ratios)
            return verSpeedID;
        }

        /// <summary>
        /// Set the offset to (0, 0) of the probe position, by driving the moving table.
		/// retained for easy migration to HwWizard code, but makes no real sense in this context (no offset)
        /// </summary>
        /// <param name="h">Horizontal offset</param>
        /// <param name="v">Vertical offset</param>
        /// <param name="moveOrChange">True = to change selected scan range. False = to move selected scan range</param>
        public virtual void _SetHVoffset(float h, float v, bool moveOrChange)
        {
        }

        /// <summary>
        /// Toggle the relative coordinates between mirrored/not mirrored.
        /// </summary>
        /// <returns>True, if position relative B is absolute.</returns>
        public bool _ToggleRelativeCoordsMirrored()
        {
            // Reports true without changing any coordinates.
            return true;
        }

        #region Table stuff

        /// <summary>
        /// Sets the moving table to adjust the moving window or the moving table of the selected device.
        /// </summary>
        /// <param name="movingTable">ID of the table device.</param>
        /// <returns>True, if successful.</returns>
        public bool _SetMovingTable(ObjectID movingTable)
        {
            // Only records the table id and reports success.
            MovingTable = movingTable;

            return true;
        }

        /// <summary>
        /// Read the position of the moving table.
        /// </summary>
        /// <returns>The table position, not initialized in virtual setting.</returns>
        public Result _ReadTablePosition()
        {
            // Returns a zero, uninitialized position and ignores what _GotoXYZabsPosition
            // recorded.
            ResultTable result = new ResultTable(1, 0F, 0F, 0F, false);
            return result;
        }

        #endregion // Table stuff

		#region WhyNot? only the relative coordinates with mm???
		/// <summary>
		/// Go to absolute position.
		/// </summary>
		/// <param name="x">X position in mm.</param>
		/// <param name="y">Y position in mm.</param>
		/// <param name="z">Z position in mm.</param>
		/// <returns>True if successful, false if table is not initialized.</returns>
		public bool _GotoXYZabsPosition(float x, float y, float z)
		{
			// The target is recorded, and the return value mirrors TableInitialized.
			CurrentTablePosition = new ResultTable(1, x, y, z, TableInitialized);

			return TableInitialized;
		}

		/// <summary>
		/// Goto X-Y-Z position.
		/// </summary>
		/// <param name="x">X position in mm.</param>
		/// <param name="y">Y position in mm.</param>
		/// <param name="z">Z position in mm.</param>
		/// <returns>True if successful.</returns>
		public bool _GotoXYZrelPosition(float x, float y, float z)
		{
			// Goes through the RelativeCCTPosition setter, which derives the absolute table
			// position from the values and CCTRelativeZero.
			RelativeCCTPosition = new float[] { x, y, z };

			return true;
		}
		#endregion // relative coordinates with mm

		#region TeleController
		/// <summary>
		/// Start/Stop telecontroller (welding hand controller)
		/// </summary>
		/// <param name="startstop">Start = True, Stop = False</param>
		/// <returns>True, if operation was successful.</returns>
		public bool _StartStopTeleControlAdjustMovingTable(bool startstop)
        {
            // Logged and reported as successful, so callers continue as if the controller had
            // switched.
            Log.Debug("\"_StartStopTeleControlAdjustMovingTable\" not implemented");

            return true;
        }

        /// <summary>
		/// Start the moving the moving table with a defined step.
		/// </summary>
		/// <param name="axis">'X', 'x', 'H' or 'h' means horizontal move.
		///					  'Y', 'y', 'V' or 'v' means vertical move.
		///					  'Z', 'z' means height move.
		/// </param>
		/// <param name="direction">-1 means to minus direction, 1 plus direction</param>
		public void _MoveXYZstep(char axis, int direction)
        {
            // Only logged; no position changes.
            Log.Debug("\"\" not implemented");
            
        }

        /// <summary>
        /// Start/Stop changing the step size of telecontroller (distance of a single move action).
        /// </summary>
        /// <param name="axis"> 'X', 'x', 'H' or 'h' means horizontal axis.
		///					      'Y', 'y', 'V' or 'v' means vertical axis.
		///					      'Z', 'z' means height axis.
        /// </param>
        /// <param name="direction"> -1 : Decrease, 1 : Increase. 
		///         </param>
        public void _CCTincreaseSpeed(char axis, int direction)
        {
            // Only logged; no step size changes.
            Log.Debug("\"\" not implemented");
           
        }

        /// <summary>
        /// Reads the offset of the moving table.
        /// </summary>
        public void _ReadMovingTableOffset()
        {
        }
        #endregion // TeleController

        #region Not interesting things, if not to turn around things that will identify them selves once again anyway.

        /// <summary>
        /// Returns the virtual camera only while the current target is a CameraGrid and the id
        /// equals the fixed id below. Otherwise it returns default. The as cast also yields null
        /// when VirtualCamera is not a TResult.
        /// </summary>
        public TResult _PhysicalDevice<TResult>(ObjectID logicalDeviceID) where TResult : VELNENEX.Core.Object
        {
            TResult r = default(TResult);
	        try
	        {
                if (CurrentTargetCommand is CameraGrid)
                {
                    if (logicalDeviceID == new ObjectID("a236fed7-571e-41dc-8bee-68f1ba599049"))
                    {
                        r = this.VirtualCamera as TResult;
                    }
                }
	        }
	        catch (Exception ex)
	        {
		        Log.Error(ex.Message, ex);
	        }
	        // Errors are logged and the default value is returned.
	        return r;
        }

        /// <summary>
        /// Last completion state handed to _SetCompletionState; nothing in this class reads it
        /// back.
        /// </summary>
        private ObjectID _currentCompletionState;

        public ObjectID CurrentCompletionState
        {
            get { return _currentCompletionState; }
            set { _currentCompletionState = value; }
        }

        /// <summary>
        /// Records the state and echoes it back unchanged.
        /// </summary>
        public ObjectID _SetCompletionState(ObjectID state)
        {
            CurrentCompletionState = state;
            return state;
        }

        public void _ResetMeasureDevice()
        {
            // do nothing in virtual setting
        }

        #endregion // not interesting for virtual stuff? who cares...
        #region Virtual power related stuff


        /// <summary>
        /// Power commands are accepted without effect.
        /// </summary>
        public bool _SetPower(ObjectID setPowerCommandID)
		{
			return true;
		}

        /// <summary>
        /// Every parameter is ignored and success is reported.
        /// </summary>
        public bool _SetPower(ObjectID bulbID, ObjectID workingpointID,
            ObjectID connectorID, int MuxBits, ObjectID rampingID, ObjectID controlID, float current,
            float voltage, ObjectID supplymodeID, float frequency, float dutycycle)
		{
			return true;
		}

        public bool _SetPowerON()
        {
            // Each call appends a timestamped entry, so the history grows with every switch.
            PowerStateList.Add(new Tuple<DateTime, bool>(DateTime.Now, true));
            return true;
        }

        public bool _SetPowerOFF()
        {
            PowerStateList.Add(new Tuple<DateTime, bool>(DateTime.Now, false));
            return true;
        }
        
        /// <summary>
		/// Switchs the power between on and off.
		/// </summary>
		/// <returns>True, if successful.</returns>
		public bool _TogglePower()
        {
            // An empty history counts as off, so the first toggle records on.
            bool state = false;
            if (PowerStateList.Count > 0)
            {
                state = PowerStateList.Last().Item2;
            }
            // The new entry is the inverse of the last recorded state.
            PowerStateList.Add(new Tuple<DateTime, bool>(DateTime.Now, !state ));
            return true;
        }

        /// <summary>
		/// Switchs the power between on and off.
		/// </summary>
		/// <param name="msecsON"> msecsOFF of a Power cycle</param>
		/// <param name="msecsOFF">msecsON of a Power cycle</param>
		/// <returns>True, if successful.</returns>
		public bool _StartBlinker(int msecsOFF, int msecsON)
        {
			// Blinking is accepted without effect; both durations are ignored.
			return true;
        }

        /// <summary>
		/// Stops Blink Sequence
		/// </summary>
		/// <returns>True, if successful.</returns>
		public bool _StopBlinker()
        {
            return true;
        }

        /// <summary>
		/// Reread power set point values from the hard/softwarecomponent
		/// </summary>
        public void _UpdatePowerValues()
		{
		}
        #endregion // power related stuff
        
        
		#region deprc

        public void _SetRelay(int irelay, bool relayvalue)
        {
            // do nothing in virtual setting
        }


        /// <summary>
		/// Set each switch at a time to new values
		/// </summary>
        /// <param name="frequeny">Frequency in Hz</param>
		/// <param name="dutycycle">DutyCycle in percent</param>
        public void _SetPWM(bool[] switches, float frequeny, float dutycycle, bool groundswitch)
        {
            // do nothing in virtual setting
        }

        /// <summary>
        /// Toggle one switch value at a time
        /// </summary>
        /// <param name="frequeny">Frequency in Hz</param>
        /// <param name="dutycycle">DutyCycle in percent</param>
		/// <param name="groundswitch">Activates or deactiavtes groundswitch (some version of the Limes do not have the groundswitch that gets activated with L2I relays</param>
		/// <remarks>
		/// Use "undefined value" for frequency or dutycycle to keep the old setting.
		/// </remarks>
        public void _SetPWM(int iswitch, float frequeny, float dutycycle, bool groundswitch)
        {
            // do nothing in virtual setting
        }

        /// <summary>
        /// No external devices exist; every call reports 0.
        /// </summary>
        public int _OpenExternalDevice( ObjectID logicalDeviceID )
		{
			return 0;
		}

		public int _SendExternalDevice( int externalID, byte[] buffer, int length )
		{
			return 0;
		}

		/// <summary>
		/// No bytes are delivered: the buffer is null and 0 is returned.
		/// </summary>
		public int _ReadExternelDevice( int externalID, out byte[] buffer, int timeout_msecs )
		{
			buffer = null;
			return 0;
		}

		public void _CloseExternalDevice( int externalID )
		{
		}

        /// <summary>
        /// Records the parameters and returns ID.Success.
        /// </summary>
        public ObjectID _SetMeasureDeviceParameter(ObjectID deviceSettings)
        {
            this.MeasureDeviceParameter = deviceSettings;
            return ID.Success;
        }

        /// <summary>
        /// Records the range and returns ID.Success.
        /// </summary>
        public ObjectID _Ranging(ObjectID rangeID)
        {
            this.RangeID = rangeID;
            return ID.Success;
        }

        /// <summary>
        /// Reports the automatic range with zero bounds and returns false, meaning ranging is not
        /// available.
        /// </summary>
        public bool GetMeasureDeviceRanges(out int current, out int minimum, out int maximum)
        {
            Log.Debug("VirtualGoniometer does not supprt ranging so far");
            current = Datatypes.Range.getRange(Datatypes.Range.rangeAuto);
            minimum = 0;
            maximum = 0;
            return false;
        }

        public double GetMeasureDeviceMaxValue()
        {
            // -1 serves as the answer for every range.
            return -1;
        }

        public double GetMeasureDeviceMaxValue(int range)
        {
            return -1;
        }

        /// <summary>
        /// Per-connector power off is accepted without a history entry.
        /// </summary>
        public bool _SetPowerOFF(ObjectID connectorID)
        {
            return true;
        }

        public bool _SetVoltagePulse(float voltage, float pulsVoltage, float periodSeconds, float dutyCyclePercent, int count, out float measuredVoltage, out float measuredPulseVoltage)
        {
            // Measured voltages are reported as 0 with success.
            measuredVoltage = 0;
            measuredPulseVoltage = 0;
            return true;
        }

        public void _UpdateBulbLastValues()
        {
        }

        /// <summary>
        /// Zero accuracy is reported whichever voltage is controlled.
        /// </summary>
        public float _GetPowerAccuracy( bool controlVoltage )
        {
            return 0;
        }

        public bool _GetActualPower(out float current, out float voltage, out float power)
        {
            // All readings are zero, reported with success.
            current = 0;
            voltage = 0;
            power = 0;
            return true;
        }

		/// <summary>
		/// Converts input (with scope of source measurement) to target scope
		/// </summary>
		public virtual TORDAVAN.General.ResultPoint TranslateIntoScope(TORDAVAN.General.ResultPoint input)
		{
			// Points already at the target distance and unit are returned unchanged; all others go
			// through Scope.Translate, so Scope must be set.
			if (Scope.TargetDistance == input.Distance && Scope.TargetUnit == input.Unit)
			{
				return input;
			}
			TORDAVAN.General.ResultPoint result = Scope.Translate(input);
			return result;
		}

		public virtual TORDAVAN.General.ResultPointReaim TranslateIntoScope(TORDAVAN.General.ResultPointReaim input)
		{
			// Reaim points are passed through without translation.
			return input;
		}
		#endregion // deprc

        #region BlobData handling

        /// <summary>
        /// Gives a copied command its own copy of the blob data. Both commands are resolved in
        /// their own repositories, and only matching kinds (Area, Gradient or Scan) are handled;
        /// other pairs are left untouched.
        /// </summary>
        public static void EnsureBlobCopy(IRepository sourcerepository, ObjectID sourcecommand, 
            IRepository targetrepository, ObjectID targetcommand)
        {
            TORDAVAN.UserClient.Commands.Command sourcec = sourcecommand._TryGet<TORDAVAN.UserClient.Commands.Command>(sourcerepository);
            TORDAVAN.UserClient.Commands.Command targetc = targetcommand._TryGet<TORDAVAN.UserClient.Commands.Command>(targetrepository);
            if (sourcec is TORDAVAN.UserClient.Commands.Area && targetc is TORDAVAN.UserClient.Commands.Area)
            {
                TORDAVAN.UserClient.Commands.Area areacommand = (TORDAVAN.UserClient.Commands.Area)sourcec;
                BlobData dataarea = areacommand.Data;
                // An area whose data is invalid is not copied, and only an error is logged.
                if (!areacommand.DataIsValid)
                {
                    Log.Error("source Data not valid");
                    return;
                }
                ((TORDAVAN.UserClient.Commands.Area)targetc).Data = ((TORDAVAN.UserClient.Commands.Area)sourcec).Data.Clone();
                GridData data = (GridData)GridData.TryUnpack(((TORDAVAN.UserClient.Commands.Area)targetc).Data);
            }
            else if (sourcec is TORDAVAN.UserClient.Commands.Gradient && targetc is TORDAVAN.UserClient.Commands.Gradient)
            {
                ((TORDAVAN.UserClient.Commands.Gradient)targetc).Data = ((TORDAVAN.UserClient.Commands.Gradient)sourcec).Data.Clone();
                ScanData data = (ScanData)ScanData.TryUnpack(((TORDAVAN.UserClient.Commands.Gradient)targetc).Data);
                // Unpacking can yield null, which is why min and max are refreshed only for a
                // non-null result.
                if (data != null)
                    data.UpdateMinMax();
            }
            else if (sourcec is TORDAVAN.UserClient.Commands.Scan && targetc is TORDAVAN.UserClient.Commands.Scan)
            {
                ((TORDAVAN.UserClient.Commands.Scan)targetc).Data = ((TORDAVAN.UserClient.Commands.Scan)sourcec).Data.Clone();
                // Same cloning and min/max refresh as for Gradient.
                ScanData data = (ScanData)ScanData.TryUnpack(((TORDAVAN.UserClient.Commands.Scan)targetc).Data); 
                if (data != null)
                    data.UpdateMinMax();
            }
        }

        #endregion // BlobData handling 


        #endregion // Further ideas / unclear / not possible / dangerous?

        #region Laboratory members without an effect on the virtual device

        /// <summary>
        /// The virtual device is no rotation or scan goniometer of a known type.
        /// </summary>
        public ObjectID GoniometerType => ObjectID.Null;

        /// <summary>
        /// Stored measurements hold no time scans, so nothing can be re-evaluated.
        /// </summary>
        public Result _MeasureTimeScan(float start, float periodTime, float step, int periodCount = 1)
        {
            // Returns the empty result for every argument.
            return TORDAVAN.General.Result.Empty;
        }

        /// <summary>
        /// Recorded like _GotoXYZabsPosition; the fix flags are ignored.
        /// </summary>
        public Result _InitializeMovingTable(float x, bool xfix, float y, bool yfix, float z, bool zfix)
        {
            // the table is only recorded, as in _GotoXYZabsPosition
            CurrentTablePosition = new ResultTable(1, x, y, z, TableInitialized);
            // Returns the record just stored, with the initialization flag from TableInitialized.
            return CurrentTablePosition;
        }

        public void _IncreaseStepSize(int direction)
        {
            // do nothing in virtual setting
        }

        public bool _ToggleRelativeHardware(ObjectID relativePosition)
        {
            // Records the id in relativeHardware and reports success.
            this.relativeHardware = relativePosition;
            return true;
        }

        public void _SetBlinkParameter(float periodTime = 0.0f, int periodCount = 0, float sampleTime = 0.0f)
        {
            // do nothing in virtual setting
        }

        public ObjectID _GetLimesMeasureDevice(int headNr, ObjectID deviceUnit)
        {
            // The head number and unit are ignored; the stored MeasureDevice is returned.
            return this.MeasureDevice;
        }

        public void _ExecutePrePostFinalProcessing(ObjectID CommandClassID, string processingPhase)
        {
            // do nothing in virtual setting
        }

        public void _Print()
        {
            // do nothing in virtual setting
        }

        public bool _MessageDialog(ObjectID messageID)
        {
            // no operator to ask; the message counts as acknowledged
            return true;
        }

        /// <summary>
        /// Waiting dialogs return true at once, without waiting for totalMsecs.
        /// </summary>
        public bool _MessageWaitDialog(ObjectID messageID, int totalMsecs, int doneMsecs, string message)
        {
            return true;
        }

        /// <summary>
        /// Hardware and table checks report success, since nothing physical can fail.
        /// </summary>
        public bool _CheckHardware()
        {
            return true;
        }

        public bool _CheckMovingTable()
        {
            return true;
        }

        public bool _HCGLSystemMessage(string message, bool logAck = false)
        {
            // The message goes to the log at info level; logAck is ignored.
            Log.Info(message);
            return true;
        }

        public void _HCGLCancel()
        {
            // do nothing in virtual setting
        }

        public void _HCGLRemote()
        {
            // do nothing in virtual setting
        }

        /// <summary>
        /// The mask is accepted and discarded.
        /// </summary>
        public bool _SetDebugMask(int debugMask)
        {
            return true;
        }

        public void _SetRelays(bool[] relays)
        {
            // do nothing in virtual setting
        }

        public void _ToggleRelay(int irelay)
        {
            // do nothing in virtual setting
        }

        /// <summary>
        /// The virtual device reaches every position and has no power supplies to check.
        /// </summary>
        public ILaboratoryValidationContext GetValidationContext(Command command)
        {
            // Each call gets a new context object.
            return new VirtualValidationContext();
        }

        #endregion
    }
}
