// Stand-in for the laboratory hardware of the ObmeLix client (goniometer with photometer head,
// power supply with relays and PWM, moving table, external devices). No real laboratory exists
// here, so this class keeps the laboratory's state (position, relative zero, offsets, scope,
// measuring device and range, power, relays, PWM, moving table, abort) and computes every reading
// from a light distribution it is given (a GridData, e.g. read with the project's GridDataImporter):
// the distribution is interpolated at the goniometer position, scaled by the lamp's operating
// point and converted by the scope. Scans, areas and time scans are sampled from it.
// Flicker readings (when the active measuring device is the one the flicker settings were sent
// to) sample a given light waveform (one or more periods, repeated) at the device's sampling rate.
// It is a stored class too: created by the repository it keeps its communication object, the
// path of its distribution file (read with GridDataImporter), its waveform and the outcome of the
// last hardware check in stored fields. As a goniometer laboratory it hands out its goniometer
// (SimulatedGoniometer).
namespace Laboratory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TORDAVAN.General;
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Data.Blocks;
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using TORDAVAN.UserClient.GridDataImport;
    using TORDAVAN.UserClient.InputValidation;

    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    using static VELNENEX.Core.Types.Blob;

    using Result = Tools.General.Result;
    using ResultUnit = TORDAVAN.General.Result.ResultUnit;

    public class SimulatedLaboratory : CompositeDevice, ILaborGoniometer, IMeasureDevice, IGoniometerLab
    {
        public new const string _ClassIDString = "9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1e01";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Communication = new Guid("9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1f01");
        public static readonly Guid _fieldID_DistributionFile = new Guid("9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1f02");
        public static readonly Guid _fieldID_FlickerWaveform = new Guid("9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1f03");
        public static readonly Guid _fieldID_HardwareOK = new Guid("9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1f04");

        private IValueProperty<ObjectID> _m_prop_Communication;
        private IValueProperty<string> _m_prop_DistributionFile;
        private IValueProperty<BlobData> _m_prop_FlickerWaveform;
        private IValueProperty<bool> _m_prop_HardwareOK;

        private GridData m_Distribution;
        private Function1D m_Waveform;
        private ObjectID m_Communication;
        private ObjectID m_StartChannel;
        private ObjectID m_MeasureDevice;
        private ObjectID m_LogicalDevice;
        private Scope m_Scope = new Scope();   // no target unit/distance until a program sets one

        /// <summary>
        /// The laboratory measures the given distribution (absolute goniometer angles H/V in degrees,
        /// values in the grid's unit at the grid's distance).
        /// </summary>
        public SimulatedLaboratory(GridData distribution) : base(null)
        {
            m_Distribution = distribution;
            _Defaults();
        }

        /// <summary> a stored laboratory; it reads its distribution from DistributionFile </summary>
        public SimulatedLaboratory(IComplexProperty parent) : base(parent)
        {
            _Defaults();
        }

        private void _Defaults()
        {
            Relays = new bool[16];
            AvailableDevices = new HashSet<ObjectID>();
            Log = new List<string>();
            MaxH = 180f;
            MaxV = 90f;
            MaxCurrent = 10f;
            MaxVoltage = 60f;
            NominalCurrent = 0f;
            ColorX = 0.3333f;
            ColorY = 0.3333f;
            relativeZero = ObjectID.Null;
            Camera = new SimulatedCamera(this);
        }

        #region state

        /// <summary> the distribution given, else the one read from DistributionFile (null if it cannot be read) </summary>
        public GridData Distribution
        {
            get
            {
                if (m_Distribution == null && IsStored && !string.IsNullOrEmpty(DistributionFile))
                {
                    try
                    {
                        m_Distribution = new GridDataImporter().ImportGridData(DistributionFile);
                    }
                    catch (GridDataImportException e)
                    {
                        Log.Add("Distribution " + DistributionFile + ": " + e.Message);
                    }
                }
                return m_Distribution;
            }
        }

        /// <summary> stored in the repository (else an object in memory only) </summary>
        private bool IsStored { get { return _Property != null; } }

        public virtual IValueProperty<string> _prop_DistributionFile
        {
            get
            {
                if (_m_prop_DistributionFile == null && IsStored)
                    _CreateProperty(_fieldID_DistributionFile, ref _m_prop_DistributionFile);
                return _m_prop_DistributionFile;
            }
            set { _m_prop_DistributionFile = value; }
        }
        /// <summary> light distribution file (IES, EULUMDAT, LVK, KRS) of a stored laboratory </summary>
        public string DistributionFile
        {
            get { return IsStored ? _prop_DistributionFile.Value : null; }
            set { _prop_DistributionFile.Value = value; m_Distribution = null; }
        }

        public virtual IValueProperty<BlobData> _prop_FlickerWaveform
        {
            get
            {
                if (_m_prop_FlickerWaveform == null && IsStored)
                    _CreateProperty(_fieldID_FlickerWaveform, ref _m_prop_FlickerWaveform);
                return _m_prop_FlickerWaveform;
            }
            set { _m_prop_FlickerWaveform = value; }
        }
        /// <summary>
        /// Light output over time (X: time in seconds, Y: relative output), repeated; null = a steady lamp.
        /// A stored laboratory keeps it packed in FlickerWaveform.
        /// </summary>
        public Function1D Waveform
        {
            get
            {
                if (!IsStored) return m_Waveform;
                return BlockData.TryUnpack(_prop_FlickerWaveform.Value) as Function1D;
            }
            set
            {
                if (IsStored) _prop_FlickerWaveform.Value = value == null ? BlobData.Empty : value.Pack();
                else m_Waveform = value;
            }
        }

        public virtual IValueProperty<bool> _prop_HardwareOK
        {
            get
            {
                if (_m_prop_HardwareOK == null && IsStored)
                    _CreateProperty(_fieldID_HardwareOK, ref _m_prop_HardwareOK);
                return _m_prop_HardwareOK;
            }
            set { _m_prop_HardwareOK = value; }
        }
        /// <summary> outcome of the last hardware check of a stored laboratory </summary>
        public bool HardwareOK
        {
            get { return _prop_HardwareOK.Value; }
            set { _prop_HardwareOK.Value = value; }
        }
        /// <summary> absolute goniometer position </summary>
        public float AbsH { get; private set; }
        public float AbsV { get; private set; }
        /// <summary> absolute position of the relative zero </summary>
        public float ZeroH { get; private set; }
        public float ZeroV { get; private set; }
        public bool Mirrored { get; private set; }
        public bool PowerOn { get; set; }
        public float Current { get; private set; }
        public float Voltage { get; private set; }
        /// <summary> current at which the distribution was taken; 0 = readings do not depend on the current </summary>
        public float NominalCurrent { get; set; }
        public float MaxCurrent { get; set; }
        public float MaxVoltage { get; set; }
        public float MaxH { get; set; }
        public float MaxV { get; set; }
        public bool[] Relays { get; private set; }
        public float PwmFrequency { get; private set; }
        public float PwmDutyCycle { get; private set; }
        public float TableX { get; private set; }
        public float TableY { get; private set; }
        public float TableZ { get; private set; }
        public ObjectID MovingTable { get; private set; }
        public ObjectID Range { get; private set; }
        public ObjectID CompletionState { get; private set; }
        public ObjectID CurrentCommand { get; private set; }
        public bool Aborting { get; set; }
        public bool Printed { get; private set; }
        /// <summary> logical devices this laboratory has; empty = every device </summary>
        public HashSet<ObjectID> AvailableDevices { get; private set; }
        /// <summary> chromaticity of the lamp for colour readings </summary>
        public float ColorX { get; set; }
        public float ColorY { get; set; }
        /// <summary> messages, dialogs and external-device traffic, in order </summary>
        public List<string> Log { get; private set; }
        public float FluxCalibrationFactor { get; private set; } = 1f;

        #endregion

        #region readings

        /// <summary> light output of the lamp relative to the distribution (0 when the power is off) </summary>
        public float OutputFactor
        {
            get
            {
                if (!PowerOn) return 0f;
                if (NominalCurrent <= 0f) return 1f;
                return Current / NominalCurrent;
            }
        }

        private void ToAbsolute(float x, float y, out float h, out float v)
        {
            h = ZeroH + (Mirrored ? -x : x) + offsetCH;
            v = ZeroV + y + offsetGV;
        }

        /// <summary> raw reading at an absolute position, in the distribution's unit </summary>
        public float ValueAt(float h, float v)
        {
            if (Distribution == null) return 0f;
            return Distribution.InterpolatedValueAt(h, v) * OutputFactor;
        }

        internal float Distance { get { return Distribution != null ? Distribution.Distance : 0f; } }
        internal ResultUnit Unit { get { return Distribution != null ? Distribution.Unit : ResultUnit.Candela; } }

        /// <summary>
        /// Luminous flux of the distribution (candela grid on H-V angles, see
        /// IntensityDistribution.TotalFlux) times the output factor.
        /// </summary>
        public float Flux()
        {
            GridData grid = Distribution;
            if (grid == null) return 0f;
            var intensities = new double[grid.XCount, grid.YCount];
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    intensities[x, y] = grid[y, x];
            var distribution = new ELVIFEN.GeneralPhotometry.IntensityDistribution(new ELVIFEN.GeneralPhotometry.VHSystem(),
                new ELVIFEN.GeneralPhotometry.AngleList(grid.XPositions.Select(p => (double)p)), new ELVIFEN.GeneralPhotometry.AngleList(grid.YPositions.Select(p => (double)p)), intensities);
            return (float)distribution.TotalFlux * OutputFactor * FluxCalibrationFactor;
        }

        #endregion

        #region ILaboratory

        public TResult _PhysicalDevice<TResult>(ObjectID logicalDeviceID) where TResult : VELNENEX.Core.Object
        {
            // the camera answers to its own logical device; otherwise the laboratory itself is the device
            if (Camera.LogicalDevice.Equals(logicalDeviceID))
                return Camera as TResult;
            return this as TResult;
        }

        /// <summary> the camera mounted in the laboratory, answering to SimulatedCamera.ScreenCameraID </summary>
        public SimulatedCamera Camera { get; private set; }

        public virtual IValueProperty<ObjectID> _prop_Communication
        {
            get
            {
                if (_m_prop_Communication == null && IsStored)
                    _CreateProperty(_fieldID_Communication, ref _m_prop_Communication);
                return _m_prop_Communication;
            }
            set { _m_prop_Communication = value; }
        }
        public ObjectID Communication
        {
            get { return IsStored ? _prop_Communication.Value : m_Communication; }
            set { if (IsStored) _prop_Communication.Value = value; else m_Communication = value; }
        }
        ObjectID ILaboratory.Location { get { return ObjectID.Null; } }
        string ILaboratory.Name { get { return "Simulated laboratory"; } }
        public string Info { get { return "simulated goniophotometer"; } }
        public string SerialNumber { get { return "SIM-1"; } }

        public void _UpdateCommand(ObjectID nextCommand) { CurrentCommand = nextCommand; }
        public ObjectID _SetCompletionState(ObjectID state) { CompletionState = state; return state; }
        public bool _AbortCommand() { return Aborting; }
        public void _SetAbort() { Aborting = true; }
        public void _WaitBeforeCommand() { }
        public void _ExecutePrePostFinalProcessing(ObjectID CommandClassID, string processingPhase)
        {
            Log.Add("Processing " + processingPhase);
        }
        public void _Print() { Printed = true; }
        public bool _MessageDialog(ObjectID messageID) { Log.Add("Dialog " + messageID); return true; }
        public bool _MessageWaitDialog(ObjectID messageID, int totalMsecs, int doneMsecs, string message) { Log.Add("WaitDialog " + message); return true; }
        /// <summary> the laboratory works when it has a distribution to measure (a stored one reads its file again) </summary>
        public bool _CheckHardware()
        {
            if (!IsStored) return m_Distribution != null;
            m_Distribution = null;
            HardwareOK = Distribution != null;
            return HardwareOK;
        }
        public bool _CheckMovingTable() { return MovingTable.IsValid(); }
        public bool _CheckStatus() { return !Aborting; }
        public bool _HCGLSystemMessage(string message, bool logAck = false) { Log.Add("HCGL " + message); return true; }
        public void _HCGLCancel() { Log.Add("HCGL cancel"); }
        public void _HCGLRemote() { Log.Add("HCGL remote"); }
        public bool _SetDebugMask(int debugMask) { return true; }

        public Scope Scope { get { return m_Scope; } }
        public Scope _SetScope(TORDAVAN.General.Result.ResultUnit unit, float distance, Scope.GeometryType geometry = Scope.GeometryType.Cart)
        {
            m_Scope = new Scope(unit, distance, geometry);
            return m_Scope;
        }
        public void _ClearScope() { m_Scope = new Scope(); }

        public void _ResetMeasureDevice() { Range = TORDAVAN.UserClient.Datatypes.Range.rangeAuto; }
        public bool _SetMeasureDevice(ObjectID measuredeviceID, ObjectID rangeID)
        {
            if (measuredeviceID.IsNull() || (AvailableDevices.Count > 0 && !AvailableDevices.Contains(measuredeviceID)))
                return false;
            m_LogicalDevice = measuredeviceID;
            m_MeasureDevice = measuredeviceID;
            Range = rangeID;
            return true;
        }

        public Result _Measure(bool waitmeasuredelay, bool allowblinking = true, MeasureParameter measureParameter = null)
        {
            if (m_FlickerDevice.IsValid() && m_FlickerDevice == m_MeasureDevice)
                return MeasureFlicker(measureParameter);
            float x, y;
            FromAbsolute(out x, out y);
            float e = ValueAt(AbsH, AbsV);
            // colour reading: tristimulus values of the given chromaticity with Y = the reading
            float xc = ColorX / ColorY * e;
            float zc = (1f - ColorX - ColorY) / ColorY * e;
            float tc = (float)Tools.Lighting.Colorimetry.Calculations.GetCCT(ColorX, ColorY);
            return new ResultColor(1, Distance, Unit, x, y, Saturate(xc), Saturate(e), Saturate(zc), tc);
        }

        /// <summary> a fixed range (not auto) overdrives: a channel reads at most the range's maximum </summary>
        private float Saturate(float value)
        {
            int range = TORDAVAN.UserClient.Datatypes.Range.getRange(Range);
            return range < 0 ? value : (float)Math.Min(value, GetMeasureDeviceMaxValue(range));
        }

        public ObjectID LogicalDeviceID { get { return m_LogicalDevice; } }

        public ResultPoint TranslateIntoScope(ResultPoint input)
        {
            if (input == null || !Scope.ValidScope(m_Scope)) return input;
            return m_Scope.Translate(input);
        }
        public ResultPointReaim TranslateIntoScope(ResultPointReaim input)
        {
            if (input == null || !Scope.ValidScope(m_Scope)) return input;
            return m_Scope.Translate(input);
        }

        /// <summary> repository in which the laboratory looks up the objects commands name by ID </summary>
        public IRepository Repository
        {
            get { return m_Repository ?? (IsStored ? _Repository : null); }
            set { m_Repository = value; }
        }
        private IRepository m_Repository;

        /// <summary> applies the operating point of a stored SetPower command </summary>
        public bool _SetPower(ObjectID setPowerCommand)
        {
            SetPower command = Repository?.TryGet<SetPower>(setPowerCommand);
            if (command == null) return false;
            return _SetPower(command.Bulb, command.WorkingPoint, command.Connector, command.PowerMuxBits, command.Ramping, command.Control,
                command.Current, command.Voltage, command.SupplyMode, command.Frequency, command.DutyCycle);
        }
        public bool _SetPower(ObjectID bulbID, ObjectID workingpointID, ObjectID connectorID, int MuxBits, ObjectID rampingID, ObjectID controlID, float current, float voltage, ObjectID supplymodeID, float frequency = 0, float dutycycle = 0)
        {
            if (current > MaxCurrent || voltage > MaxVoltage) return false;
            Current = current;
            Voltage = voltage;
            return true;
        }
        public bool _SetPowerON() { PowerOn = true; return true; }
        public bool _SetPowerOFF(ObjectID connectorID) { PowerOn = false; return true; }
        public bool _SetVoltagePulse(float voltage, float pulsVoltage, float periodSeconds, float dutyCyclePercent, int count, out float measuredVoltage, out float measuredPulseVoltage)
        {
            measuredVoltage = voltage;
            measuredPulseVoltage = pulsVoltage;
            return voltage <= MaxVoltage && pulsVoltage <= MaxVoltage;
        }
        public bool _TogglePower() { PowerOn = !PowerOn; return true; }
        public bool _StartBlinker(int msecsOFF, int msecsON) { return true; }
        public bool _StopBlinker() { return true; }
        public void _UpdateBulbLastValues() { }
        public float _GetPowerAccuracy(bool controlVoltage) { return controlVoltage ? 0.01f : 0.001f; }
        public bool _GetActualPower(out float current, out float voltage, out float power)
        {
            current = PowerOn ? Current : 0f;
            voltage = PowerOn ? Voltage : 0f;
            power = current * voltage;
            return true;
        }
        public void _SetRelays(bool[] relays) { Array.Copy(relays, Relays, Math.Min(relays.Length, Relays.Length)); }
        public void _SetRelay(int irelay, bool relayvalue) { Relays[irelay] = relayvalue; }
        public void _ToggleRelay(int irelay) { Relays[irelay] = !Relays[irelay]; }
        public void _SetPWM(bool[] switches, float frequeny, float dutycycle, bool groundswitch)
        {
            PwmFrequency = frequeny;
            PwmDutyCycle = dutycycle;
            _SetRelays(switches);
        }
        public void _SetPWM(int iswitch, float frequeny, float dutycycle, bool groundswitch)
        {
            PwmFrequency = frequeny;
            PwmDutyCycle = dutycycle;
            Relays[iswitch] = true;
        }

        private int m_NextExternal = 1;
        public int _OpenExternalDevice(ObjectID logicalDeviceID) { Log.Add("Open " + logicalDeviceID); return m_NextExternal++; }
        public int _SendExternalDevice(int externalID, byte[] buffer, int length)
        {
            Log.Add("Send " + externalID + " " + BitConverter.ToString(buffer, 0, length));
            return length;
        }
        public int _ReadExternelDevice(int externalID, out byte[] buffer, int timeout_msecs)
        {
            buffer = new byte[0];
            return 0;
        }
        public void _CloseExternalDevice(int externalID) { Log.Add("Close " + externalID); }

        public ILaboratoryValidationContext GetValidationContext(Command command)
        {
            return new SimulatedValidationContext(this, command);
        }

        public override bool IsOpen() { return Distribution != null; }

        #endregion

        #region ILaborMeasurement

        public float ColorUncertainty { get { return 0.002f; } }
        public ObjectID LastRangeID { get { return Range; } }
        public IValueProperty<ObjectID> _prop_StartChannel { get; set; }
        public ObjectID StartChannel { get { return m_StartChannel; } set { m_StartChannel = value; } }
        public IValueProperty<ObjectID> _prop_MeasureDevice { get; set; }
        public ObjectID MeasureDevice { get { return m_MeasureDevice; } set { m_MeasureDevice = value; } }
        public IValueProperty<ObjectID> _prop_LogicalDevice { get; set; }
        public ObjectID LogicalDevice { get { return m_LogicalDevice; } set { m_LogicalDevice = value; } }
        public IMeasureDevice ActiveMeasureDevice { get { return m_MeasureDevice.IsValid() ? this : null; } }
        public void _SetBlinkParameter(float periodTime = 0.0f, int periodCount = 0, float sampleTime = 0.0f) { }
        public ObjectID _GetLimesMeasureDevice(int headNr, ObjectID deviceUnit) { return m_LogicalDevice; }
        /// <summary>
        /// Settings of a flicker command go to the active measuring device, which then samples at
        /// master clock / divider of the sampling rate / 2^oversampling setting.
        /// </summary>
        public ObjectID _SetMeasureDeviceParameter(ObjectID deviceSettings)
        {
            FlickerCommand flicker = Repository?.TryGet<FlickerCommand>(deviceSettings);
            if (flicker == null) return VELNENEX.Core.Status.ID.Success;
            FlickerSamplingRates rate = Repository.TryGet<FlickerSamplingRates>(flicker.SamplingRate);
            FlickerOversampling oversampling = Repository.TryGet<FlickerOversampling>(flicker.FlickerOversampling);
            if (rate == null || oversampling == null || rate.FrequencyDivider <= 0)
                return VELNENEX.Core.Status.ID.ObjectNotFound;
            FlickerSamplingRateHz = FlickerMasterClock / rate.FrequencyDivider / Math.Pow(2, oversampling.DeviceSetting);
            m_FlickerDevice = m_MeasureDevice;
            return VELNENEX.Core.Status.ID.Success;
        }

        private const double FlickerMasterClock = 60000000.0;
        private ObjectID m_FlickerDevice;
        /// <summary> effective sampling rate of the flicker device </summary>
        public double FlickerSamplingRateHz { get; private set; }
        /// <summary> samples of a flicker reading without a given length: one second </summary>
        public double FlickerDefaultSeconds { get; set; } = 1.0;

        /// <summary>
        /// One flicker reading: the waveform sampled at the device's rate (counts = reading at the
        /// position times the relative output), with the device's percent flicker and flicker index.
        /// </summary>
        private Result MeasureFlicker(MeasureParameter measureParameter)
        {
            int count = measureParameter?.ParameterA is int ? (int)measureParameter.ParameterA : 0;
            if (count <= 0) count = (int)Math.Round(FlickerSamplingRateHz * FlickerDefaultSeconds);
            float level = ValueAt(AbsH, AbsV);
            Function1D waveform = Waveform;
            int[] data = new int[count];
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
            {
                data[i] = (int)Math.Round(level * WaveformAt(waveform, i / FlickerSamplingRateHz));
                values[i] = data[i];
            }
            FlickerRange range = Repository?.TryGet<FlickerRange>(Range);
            string name = Repository?.TryGet<VELNENEX.Core.Object>(m_MeasureDevice)?.Name ?? "Flicker unit";
            var result = new ResultFlicker(name, 0, Tools.Lighting.Flicker.FlickerCalculations.PercentFlicker(values),
                Tools.Lighting.Flicker.FlickerCalculations.FlickerIndex(values), range != null ? range.Index : 0, data);
            return new ResultMultiFlicker(0, new[] { result });
        }

        /// <summary> relative output at time t (s): the waveform repeated, linear between its samples </summary>
        private static float WaveformAt(Function1D waveform, double t)
        {
            if (waveform?.Y == null || waveform.Y.Length == 0 || waveform.X.Step <= 0) return 1f;
            int n = waveform.Y.Length;
            double p = t / waveform.X.Step % n;
            int i = (int)Math.Floor(p);
            double f = p - i;
            return (float)(waveform.Y[i % n] * (1 - f) + waveform.Y[(i + 1) % n] * f);
        }
        public ObjectID _Ranging(ObjectID rangeID) { Range = rangeID; return VELNENEX.Core.Status.ID.Success; }
        public bool GetMeasureDeviceRanges(out int currentrange, out int minrange, out int maxrange)
        {
            currentrange = TORDAVAN.UserClient.Datatypes.Range.getRange(Range);
            minrange = 0;
            maxrange = 3;
            return true;
        }
        public double GetMeasureDeviceMaxValue() { return GetMeasureDeviceMaxValue(TORDAVAN.UserClient.Datatypes.Range.getRange(Range)); }
        /// <summary> each range reaches ten times further than the one below it (range 0: 10 units) </summary>
        public double GetMeasureDeviceMaxValue(int range) { return range < 0 ? double.MaxValue : 10 * Math.Pow(10, range); }
        public void _UpdateTime(int done, int total) { }
        public bool _SwitchTestController(string commandname = null) { return false; }

        #endregion

        #region ILaborGoniometer

        public event EventHandler<Tuple<ScanData, GridData>> OnNewAreaScan;
        public float ReaimRadius { get; set; }
        public float ReaimStart { get; set; }
        public float ReaimStep { get; set; }
        public bool ReaimRotation { get; set; }
        public int ReaimCount { get; set; }
        public bool ReaimTakeFirst { get; set; }
        public bool IsLaboratoryType(string labType) { return labType == DefaultLaboratoryType; }
        public string DefaultLaboratoryType { get { return "Goniometer"; } }
        public ObjectID relativePosition { get; set; }
        public ObjectID relativeZero { get; set; }
        public ObjectID relativeHardware { get; set; }
        public float offsetCH { get; set; }
        public float offsetGV { get; set; }
        public ObjectID absolutePosition { get; set; }
        public ObjectID StartTable { get; set; }
        public ObjectID ActualTable { get; set; }
        public ObjectID SpeedMap { get; set; }
        public ObjectID GoniometerType { get { return ObjectID.Null; } }
        public float MinStepSize() { return 0.01f; }
        public float MinStepSize(bool vertical) { return 0.01f; }

        public void _Reset()
        {
            AbsH = 0f; AbsV = 0f;
            ZeroH = 0f; ZeroV = 0f;
            Mirrored = false;
            Aborting = false;
        }

        public ScanShiftParameter LastScanShiftParameter { get; private set; }
        public float ScanShiftHigh { get; private set; }
        public void _SetScanLRShift(float xshiftHighRange, float yshiftHighRange, float xshiftLowRange, float yshiftLowRange) { ScanShiftHigh = xshiftHighRange; }
        public void _ResetScanLRShift() { ScanShiftHigh = 0f; }
        public bool SaveScanShift(ObjectID logicalDeviceID, ObjectID speedID, float shift, bool vertical)
        {
            LastScanShiftParameter = new ScanShiftParameter(shift, vertical, false, 0);
            return true;
        }
        public ObjectID _GetCorrespondingVerticalSpeed(ObjectID horSpeedID) { return horSpeedID; }
        public bool _ToggleRelativeCoordsMirrored() { Mirrored = !Mirrored; return true; }

        private void FromAbsolute(out float x, out float y)
        {
            x = AbsH - ZeroH - offsetCH;
            if (Mirrored) x = -x;
            y = AbsV - ZeroV - offsetGV;
        }

        public Result _GetActualPosition()
        {
            float x, y;
            FromAbsolute(out x, out y);
            return new ResultPosition(1, x, y);
        }
        public Result _GetOffset() { return new ResultPosition(1, offsetCH, offsetGV); }

        public Result _GotoPosition(float x, float y)
        {
            float h, v;
            ToAbsolute(x, y, out h, out v);
            if (Math.Abs(h) > MaxH || Math.Abs(v) > MaxV)
                return TORDAVAN.General.Result.Empty;
            AbsH = h;
            AbsV = v;
            return new ResultPosition(1, x, y);
        }

        public Result _MeasurePoint(float x, float y)
        {
            if (!(_GotoPosition(x, y) is ResultPosition)) return TORDAVAN.General.Result.Empty;
            return _Measure(false);
        }

        public Result _MeasurePointReaim(float x, float y, float factor, float interimfactor, float gradefactor, float lowerlimit, float upperlimit)
        {
            Result point = _MeasurePoint(x, y);
            if (!(point is ResultPoint)) return point;
            return TORDAVAN.UserClient.Commands.ReAimer.ReaimPoint(point as TORDAVAN.General.Result, x, y, factor * interimfactor, lowerlimit, upperlimit,
                _MeasurePoint, MinStepSize, _AbortCommand, _SetAbort, ReaimRadius, ReaimStart, ReaimStep, ReaimRotation, ReaimCount);
        }

        /// <summary> scans are taken with a colour head: X, Y, Z of the given chromaticity (Y = the reading), as a ColorScanData </summary>
        public bool ColorHead { get; set; }

        public Result _MeasureScan(float from, float to, float at, float step, bool vertical, ObjectID speedID, bool firstScan)
        {
            if (ColorHead)
                return MeasureColorScan(from, to, at, step, vertical);
            ScanData scan = new ScanData(from, to, at, step, vertical, Distance, Unit);
            int n = scan.Length;
            float[] values = new float[n];
            // values in travel order (from -> to); ScanData turns a backward scan around itself
            float direction = to < from ? -1f : 1f;
            for (int i = 0; i < n; i++)
            {
                float pos = from + direction * i * scan.Step;
                float h, v;
                if (vertical) ToAbsolute(at, pos, out h, out v); else ToAbsolute(pos, at, out h, out v);
                values[i] = ValueAt(h, v);
            }
            scan.Set(values);
            if (vertical) _GotoPosition(at, to); else _GotoPosition(to, at);
            return new ResultData(1, Distance, Unit, scan);
        }

        private Result MeasureColorScan(float from, float to, float at, float step, bool vertical)
        {
            ColorScanData scan = new ColorScanData(from, to, at, step, vertical, Distance, Unit);
            // index i lies at From + i * Step of the scan
            for (int i = 0; i < scan.Length; i++)
            {
                float pos = scan.From + i * scan.Step;
                float h, v;
                if (vertical) ToAbsolute(at, pos, out h, out v); else ToAbsolute(pos, at, out h, out v);
                float e = ValueAt(h, v);
                scan[0, i] = Saturate(ColorX / ColorY * e);
                scan[1, i] = Saturate(e);
                scan[2, i] = Saturate((1f - ColorX - ColorY) / ColorY * e);
            }
            scan.UpdateMinMax();
            if (vertical) _GotoPosition(at, to); else _GotoPosition(to, at);
            return new ResultData(1, Distance, Unit, scan);
        }

        public Result _MeasureArea(float xa, float ya, float xe, float ye, float xs, float ys, ObjectID speedID)
        {
            GridData grid = new GridData(Math.Min(xa, xe), Math.Max(xa, xe), Math.Abs(xs), Math.Min(ya, ye), Math.Max(ya, ye), Math.Abs(ys), false, Distance, Unit);
            for (int y = 0; y < grid.YCount; y++)
            {
                float vpos = grid.YMin + y * grid.YStep;
                for (int x = 0; x < grid.XCount; x++)
                {
                    float h, v;
                    ToAbsolute(grid.XMin + x * grid.XStep, vpos, out h, out v);
                    grid[y, x] = ValueAt(h, v);
                }
                if (OnNewAreaScan != null)
                    OnNewAreaScan(this, new Tuple<ScanData, GridData>(null, grid));
                if (_AbortCommand())
                    return TORDAVAN.General.Result.Empty;
            }
            grid.UpdateMinMax();
            return new ResultData(1, Distance, Unit, grid);
        }

        /// <summary> intensity over time at the current position (the simulated lamp is steady) </summary>
        public Result _MeasureTimeScan(float start, float periodTime, float step, int periodCount = 1)
        {
            float end = start + periodTime * periodCount;
            ScanData scan = new ScanData(start, end, AbsH, step, false, Distance, Unit);
            float[] values = new float[scan.Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = ValueAt(AbsH, AbsV);
            scan.Set(values);
            return new ResultData(1, Distance, Unit, scan);
        }

        public bool _GetAbsoluteMinPosition(out float x, out float y) { x = -MaxH; y = -MaxV; return true; }
        public bool _GetAbsoluteMaxPosition(out float x, out float y) { x = MaxH; y = MaxV; return true; }
        public bool _SetMovingTable(ObjectID movingTable) { MovingTable = movingTable; return true; }
        public Result _ReadTablePosition() { return new ResultTable(1, TableX, TableY, TableZ, TableInitialized); }
        public bool TableInitialized { get; private set; }
        public Result _InitializeMovingTable(float x, bool xfix, float y, bool yfix, float z, bool zfix)
        {
            // an axis whose flag is set is initialized to the given value
            if (xfix) TableX = x;
            if (yfix) TableY = y;
            if (zfix) TableZ = z;
            TableInitialized = true;
            return new ResultTable(1, TableX, TableY, TableZ, true);
        }
        public bool _GotoXYZabsPosition(float x, float y, float z) { TableX = x; TableY = y; TableZ = z; return true; }
        public bool _GotoXYZrelPosition(float x, float y, float z) { TableX += x; TableY += y; TableZ += z; return true; }
        public void _SetHVoffset(float h, float v, bool moveOrChange) { offsetCH = h; offsetGV = v; }
        public void _SetXYZoffset(float x, float y, float z) { TableX += x; TableY += y; TableZ += z; }
        public bool TeleControlActive { get; private set; }
        public bool _StartStopTeleControlAdjustMovingTable(bool startstop) { TeleControlActive = startstop; return true; }
        public float TableStep { get; private set; } = 1f;
        public void _MoveXYZstep(char axis, int direction)
        {
            switch (char.ToUpper(axis))
            {
                case 'X': TableX += direction * TableStep; break;
                case 'Y': TableY += direction * TableStep; break;
                case 'Z': TableZ += direction * TableStep; break;
            }
        }
        public void _CCTincreaseSpeed(char axis, int direction) { _IncreaseStepSize(direction); }
        public void _IncreaseStepSize(int direction) { TableStep = direction > 0 ? TableStep * 10f : Math.Max(0.01f, TableStep / 10f); }
        public void _ReadMovingTableOffset() { }
        public bool _ToggleRelativeHardware(ObjectID relativePosition)
        {
            relativeHardware = relativeHardware == relativePosition ? ObjectID.Null : relativePosition;
            return true;
        }
        public bool _GetAbsPositionOfRelzero(out float x, out float y) { x = ZeroH; y = ZeroV; return true; }
        public bool _SetActualPosAsRelativeZero() { ZeroH = AbsH; ZeroV = AbsV; return true; }
        public bool _SetAsRelativeZero(float x, float y) { ZeroH = x; ZeroV = y; return true; }
        public bool _AddToRelativeZero(float x, float y) { ZeroH += x; ZeroV += y; return true; }
        public void _GotoLastRelativePosition() { }

        #endregion

        #region IGoniometerLab

        private SimulatedGoniometer m_Goniometer;
        public Type GetGoniometerType() { return typeof(SimulatedGoniometer); }
        public IGoniometer GetGoniometer() { return m_Goniometer ?? (m_Goniometer = new SimulatedGoniometer(this)); }

        #endregion

        #region IMeasureDevice

        public bool IsReflexDevice() { return false; }
        public bool _SaveFluxCalibrationFactor(float factor) { FluxCalibrationFactor = factor; return true; }
        public int MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message) { totalMsecs = 0; message = ""; return 0; }
        public void ResetWaitBeforeMeasurement() { }
        public Result _MeasureLux(ILaboratory labor) { return _Measure(false); }
        public Result _MeasureLumen(ILaboratory labor) { return new ResultValue(1, 0f, ResultUnit.Lumen, Flux()); }

        #endregion
    }
}
