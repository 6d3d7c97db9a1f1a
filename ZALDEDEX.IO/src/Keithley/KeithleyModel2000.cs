namespace ZALDEDEX.IO.Keithley
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Hardware definition of a Keithley 2000 DMM
    /// </summary>
    public class KeithleyModel2000 : Device<ResponseData<string>, ITCP, ISERIAL, IGPIB>, IDmm, SoLiTInterfaces.IMultimeterUnit
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static string identficationstring = "KEITHLEY INSTRUMENTS INC.,MODEL 2000";

        private List<SCPI.CQ> _commandTree;

        #region IEEE-488.2 Commands
        // Status and Event Register Commands

        /// <summary>
        /// *CLS  - Clear Status
        /// </summary>
        public const string ClearStatus = "*CLS";

        /// <summary>
        /// *ESE  - Set the event enable register
        /// </summary>
        public const string EventEnableRegister = "*ESE";

        /// <summary>
        /// *ESR  - Query the event enable register
        /// </summary>
        public const string EventStatusRegister = "*ESR";

        // Common Commands

        /// <summary>
        /// *IDN  - Query Instrument Identification*
        /// </summary>
        public const string identification = "*IDN";

        /// <summary>
        /// *OPC  - The operation complete command causes the instrument to set the operation complete
        /// </summary>
        public const string OperationCompleteCommand = "*OPC";

        /// <summary>
        /// *OPT  - Query Instrument Installed Options
        /// </summary>
        public const string OptionIdentificationQuery = "*OPT";

        /// <summary>
        /// *RST  - Reset Instrument to Factory Defaults
        /// </summary>
        public const string reset = "*RST";

        /// <summary>
        /// *SAV  - Save presently active setup
        /// </summary>
        public const string SaveSetup = "*SAV";

        /// <summary>
        /// *SRE  - Set the service request enable register
        /// </summary>
        public const string ServiceRequestEnable = "*SRE";

        /// <summary>
        /// *STB?  - Query the status byte register
        /// </summary>
        public const string StatusByteQuery = "*STB";

        /// <summary>
        /// *TRG  - Bus Trigger
        /// </summary>
        public const string Trigger = "*TRG";

        /// <summary>
        /// *TST  - Self-Test Query
        /// </summary>
        public const string SelfTest = "*TST?";

        /// <summary>
        /// *WAI - Wait to continue
        /// </summary>
        public const string WaitToContinue = "*WAI";

        /// <summary>
        /// *RCL - Recall setup
        /// </summary>
        public const string RecallSetup = "*RCL";
        #endregion IEEE-488.2 Commands

        #region Immediate Measurement Commands

        /// <summary>
        /// FETCh? - Request most recent set of data (stored in buffer)
        /// </summary>
        public const string Fetch = "FETCh";

        /// <summary>
        /// MEASure:DIGitize? {<function>} - One-shot measurement of voltage or current as waveform
        /// </summary>
        public const string MeasureDigitize = "MEASure:DIGitize";

        /// <summary>
        /// MEASure? {<function>} - One-shot measurement of the selected function
        /// </summary>
        public const string Measure = "MEASure";

        /// <summary>
        /// READ:DIGitize? - Request new set of data of voltage or current as waveform
        /// </summary>
        public const string ReadDigitize = "READ:DIGitize";

        /// <summary>
        /// READ? - Request new set of data
        /// </summary>
        public const string _Read = "READ";
        #endregion Immediate Measurement Commands

        #region Initiation Commands

        /// <summary>
        /// ABORt - Cancel measurement in progress
        /// </summary>
        public const string ABORt = "ABORt";

        /// <summary>
        /// INITiate - Trigger instrument to make measurements when trigger system is in Wait-for-Trigger state
        /// </summary>
        public const string INITiate = "INITiate";

        /// <summary>
        /// INITiate:CONTinuous
        /// </summary>
        public const string CONTinuous = "CONTinuous";

        /// <summary>
        /// INITiate:IMMediate
        /// </summary>
        public const string IMMediate = "IMMediate";
        #endregion Initiation Commands

        #region Function Commands

        /// <summary>
        /// VOLTage:DC - DC voltage functiONSense function
        /// </summary>
        public const string VoltageDC = "VOLTage:DC";

        /// <summary>
        /// VOLTage:AC - AC voltage functiONSense function
        /// </summary>
        public const string VoltageAC = "VOLTage:AC";

        /// <summary>
        /// CURRent:AC - AC current functiONSense function
        /// </summary>
        public const string CurrentAC = "CURRent:AC";

        /// <summary>
        /// CURRent:DC - DC current functiONSense function
        /// </summary>
        public const string CurrentDC = "CURRent:DC";

        /// <summary>
        /// RESistance - Two-wire resistance functiONSense function
        /// </summary>
        public const string Resistance = "RESistance";

        /// <summary>
        /// FRESistance - Four-wire resistance functiONSense function
        /// </summary>
        public const string FResistance = "FRESistance";

        /// <summary>
        /// DIODe:REVerse - Dioide funtion - not implemented
        /// </summary>
        public const string Diode = "DIODe";

        /// <summary>
        /// CAPacitance - capacitance function - not implemented
        /// </summary>
        public const string Capacitance = "CAPacitance";

        /// <summary>
        /// TEMPerature - Temperature funtion - not implemented
        /// </summary>
        public const string Temperature = "TEMPerature";

        /// <summary>
        /// CONTinuity - Continuity function - not implemented
        /// </summary>
        public const string Continuity = "CONTinuity";

        /// <summary>
        /// FREQuency - Frequency function
        /// </summary>
        public const string Frequency = "FREQuency";

        /// <summary>
        /// PERiod - Period function
        /// </summary>
        public const string Period = "PERiod";

        /// <summary>
        /// VOLTage:DC:RATio - DC Ratio function - not implemented
        /// </summary>
        public const string VoltageDCRatio = "VOLTage:DC:RATio";

        /// <summary>
        /// DIGitize:VOLTage - Voltage digitize function - not implemented
        /// </summary>
        public const string DigitizeVoltage = "DIGitize:VOLTage";

        /// <summary>
        /// DIGitize:CURRent - Current digitize function - not implemented
        /// </summary>
        public const string DigitizeCurrent = "DIGitize:CURRent";

        /// <summary>
        /// DiodeThreshold functON Parameter defaultminmax - not implemented
        /// </summary>
        public enum defminmax
        {
            /// <summary>
            /// DEFault
            /// </summary>
            DEF,

            /// <summary>
            /// MINimum
            /// </summary>
            MIN,

            /// <summary>
            /// MAXimum
            /// </summary>
            MAX
        };

        /// <summary>
        /// DEFault functON paramenter
        /// </summary>
        public const string DEF = "DEFault";

        /// <summary>
        /// MINimum functON paramenter
        /// </summary>
        public const string MIN = "MINimum";

        /// <summary>
        /// MAXimum functON paramenter
        /// </summary>
        public const string MAX = "MAXimum";

        #endregion Function Commands

        #region Calculate Subsystem

        /// <summary>
        /// Path to Calculate commands
        /// </summary>
        public const string Calculate = "CALCulate";

        /// <summary>
        /// Mathematical operation options
        /// </summary>
        public enum operation
        {
            /// <summary>
            /// No operation
            /// </summary>
            NONE,

            /// <summary>
            /// m&lt;dark&gt;X&lt;/dark&gt;+b
            /// </summary>
            MXB,

            /// <summary>
            /// Percentage
            /// </summary>
            PERCent,

            /// <summary>
            /// 1&lt;dark&gt;/&lt;/dark&gt;X
            /// </summary>
            RECiprocal
        };

        /// <summary>
        /// Calculate math commands
        /// </summary>
        public const string Math = "MATH";

        /// <summary>
        /// CALCulate:<function>:MATH:FORMat<operation>
        /// </summary>
        public const string CalculateMathFormat = "CALCulate:<function>:MATH:FORMat<operation>";

        /// <summary>
        /// MXB
        /// </summary>
        public const string MXB = "MXB";

        /// <summary>
        /// PERCent
        /// </summary>
        public const string PERCent = "PERCent";

        /// <summary>
        /// RECiprocal
        /// </summary>
        public const string RECiprocal = "RECiprocal";

        /// <summary>
        /// CALCulate[1]:<function>:MATH:MBFactor
        /// </summary>
        public const string CalculateMathB = ":CALCulate[1]:<function>:MATH:MBFactor";

        /// <summary>
        /// CALCulate[1]:<function>:MATH:MMFactor
        /// </summary>
        public const string CalculateMathM = ":CALCulate[1]:<function>:MATH:MMFactor";

        /// <summary>
        /// CALCulate[1]:<function>:MATH:<percent>
        /// </summary>
        public const string CalculateMathPercent = ":CALCulate[1]:<function>:MATH:PERCent";

        /// <summary>
        /// CALCulate[1]:<function>:MATH[:STATe]
        /// </summary>
        public const string CalculateMathState = "CALC:VOLT:MATH:STAT";

        #endregion Calculate Subsystem

        #region Digital I/O Subsystem

        /// <summary>
        /// DIGital:LINE<N>:MODE - Digital I/O configMN
        /// </summary>
        public const string DigitalLineMode = "DIGital:LINE<N>:MODE";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string DIGital = "DIGital";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string TRIGger = "TRIGger";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string SYNChronous = "SYNChronous";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string IN = "IN";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string OUT = "OUT";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string OPENdrain = "OPENdrain";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string MASTer = "MASTer";

        /// <summary>
        /// Calculate commands
        /// </summary>
        public const string ACCeptor = "ACCeptor";

        /// <summary>
        /// Values accepted for line direction
        /// </summary>
        public enum lineDirection { IN, OUT, OPENdrain, MASTer, ACCeptor };

        /// <summary>
        /// Values accepted for line types
        /// </summary>
        public enum lineType { DIGital, TRIGger, SYNChronous };

        /// <summary>
        /// DIGital:LINE<n>:STATe - Set and query the state of any digital I/O line
        /// </summary>
        public const string DIGitalLineState = "DIGital:LINE<n>:STATe";

        /// <summary>
        /// DIGital:READ? - Reads the binary value on the digital I/O port
        /// </summary>
        public const string DIGitalRead = "DIGital:READ";

        /// <summary>
        /// DIGital:WRITe - Set a TTL bit pattern on the digital I/O port
        /// </summary>
        public const string DIGitalWrite = "DIGital:WRITe";

        #endregion Digital I/O Subsystem

        #region Display Subsystem

        /// <summary>
        /// DISPlay:BUFFer:ACTive - Set or query the displayed buffer
        /// </summary>
        public const string DISPlayBUFFerACTive = "DISPlay:BUFFer:ACTive";

        /// <summary>
        /// DISPlay:CLEar - Clear the message from the front panel display
        /// </summary>
        public const string DISPlayCLEar = "DISPlay:CLEar";

        /// <summary>
        /// DISPlay:<function>:DIGits - Set or query the resolutiON for the present functiON
        /// </summary>
        public const string DISPlayFUNCtionDIGits = "DISPlay:<function>:DIGits";

        /// <summary>
        /// Display text enabled?
        /// </summary>
        public const string DisplayTextState = "DISP:TEXT:STAT";

        /// <summary>
        /// Display text
        /// </summary>
        public const string DisplayTextData = "DISP:TEXT:DATA";

        /// <summary>
        /// Display commands
        /// </summary>
        public const string DisplayEnabled = "DISP:ENAB";
        #endregion Display Subsystem

        #region Sense Subsystem

        /// <summary>
        /// Sense Functions
        /// </summary>
        public const string SenseFunction = "SENSe:FUNCtion";

        /// <summary>
        /// Range
        /// </summary>
        public const string RANGe = "RANGe";

        /// <summary>
        /// Auto
        /// </summary>
        public const string AUTO = "AUTO";
        #endregion Sense Subsystem

        #region Format Subsystem

        /// <summary>
        /// Data format
        /// </summary>
        public const string Data = "DATA";
        #endregion Format Subsystem

        #region System Subsystem

        /// <summary>
        /// Query the firmware revision of the instrument prescribed by the 1999 version of the ieee-488 standard.         See page 3-94.
        /// </summary>
        public const string SystemVersion = "SYSTem:VERSion";

        /// <summary>
        /// select Remote Operations
        /// </summary>
        public const string Remote = "SYSTem:REMote";

        /// <summary>
        /// Select Local Operations
        /// </summary>
        public const string Local = "SYSTem:LOCal";

        /// <summary>
        /// Select Front PanelKeypad Operations
        /// </summary>
        public const string LockFrontPanel = "SYSTem:RWLock";

        /// <summary>
        /// Query the line frequency
        /// </summary>
        public const string LineFrequency = "SYSTem:LFRequency";

        /// <summary>
        /// Query the instrument's error queue
        /// </summary>
        public const string ErrorQueue = "SYSTem:ERRor";

        /// <summary>
        /// Read the next event in the queue
        /// </summary>
        public const string nextqueueitem = "STATus:QUEue:NEXT";

        /// <summary>
        /// Instrument's preset state
        /// </summary>
        public const string SysPres = "SYSTem:PRESet";
        #endregion System Subsystem

        /// <summary>
        /// Bits of the standard event status register
        /// </summary>
        private enum EventStatusByteFlags
        {
            OperationComplete = 1,
            QueryError = 4,
            DeviceDependentError = 8,
            ExecutionError = 16,
            CommandError = 32,
            UserRequest = 64,
            PowerON = 128
        }

        /// <summary>
        /// Bits of the status byte register
        /// </summary>
        protected enum StatusByteFlags
        {
            MeasureStatus = 1,
            ErrorAvailable = 4,
            QuestionableSummary = 8,
            MessageAvailable = 16,
            EventSummary = 32,
            MasterSummaryStatus = 64,
            OperationSummary = 128
        }

        private bool _initialized;
        private DmmFunctionEnum? _function;
        private double _resolution;
        private IDmmMeasurement _measurement;

        /// <summary>
        /// Raised when a property changes
        /// </summary>
        public event EventHandler OnPropertyChanged;

        /// <summary>
        /// The array index is the numeric value of DmmFunctionEnum, so entries must stay in enum
        /// order; the two empty strings keep later functions aligned, and GetDmmFunction turns a
        /// matched position back into the enum by casting.
        /// </summary>
        private readonly string[] FunctionCommands = new string[] { "VOLTage:DC", "VOLTage:AC", "CURRent:DC", "CURRent:AC", "", "", "RESistance", "FRESistance", "FREQuency", "PERiod", "TEMPerature" };

        /// <summary>
        /// Negative infinity never equals a requested range, so the first Range assignment always
        /// reaches the instrument.
        /// </summary>
        private double _range = double.NegativeInfinity;
        /// <summary>
        /// A value of 1 or less means current is read directly; only a shunt above 1 switches
        /// _MeasureI to a voltage reading.
        /// </summary>
        private double _shuntResistance = 1d;

        /// <summary>
        /// default constructor
        /// </summary>
        public KeithleyModel2000()
        {
            // Default terminator for GPIB and TCP; OnBeforeConnect switches to CR LF for serial
            // links.
            EOL = "\n";
        }

        /// <summary>
        /// SCPI command tree of the instrument
        /// </summary>
        public List<SCPI.CQ> CommandTree
        {
            // Built lazily on first access; the list is not locked, so two threads arriving
            // together could each build one.
            get
            {
                if (_commandTree == null)
                {
                    _commandTree = new List<SCPI.CQ>
                    {
                        SCPI.MN("*IDN?", "*IDN?", new Action<SCPI.CQ>(c => { Query(identification); })),
                        SCPI.MN(":DISP", ":Display", (IEnumerable<SCPI.CQ>)new List<SCPI.CQ>())
                    };
                }
                return _commandTree;
            }
        }

        private void GetData(ResponseData<string> response)
        {
            // Every adapter returns the DC voltage reading as invariant-culture text, whichever
            // function is selected.
            string value = _MeasureU().ToStringIC();
            response.SetData(value);
        }

        protected override void GetData(ITCP adapter, ResponseData<string> response)
        {
            GetData(response);
        }

        protected override void GetData(ISERIAL adapter, ResponseData<string> response)
        {
            GetData(response);
        }

        protected override void GetData(IGPIB adapter, ResponseData<string> response)
        {
            GetData(response);
        }

        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            // 9600 baud, 8 data bits, one stop bit and XON/XOFF must match the instrument's
            // front-panel RS-232 settings, or replies will be garbled or lost.
            adapter.BaudRate = 9600;
            adapter.DataBits = 8;
            adapter.StopBits = System.IO.Ports.StopBits.One;
            adapter.Handshake = System.IO.Ports.Handshake.XOnXOff;
            // The serial link expects CR LF as terminator; it replaces the LF set in the
            // constructor before any command is sent.
            EOL = "\r\n";
        }

        protected override void OnAfterConnect(ISERIAL adapter)
        {
            string idn = Query(identification);
            // A mismatch is only logged, so a different instrument on the port still counts as
            // connected.
            if (!idn.Contains(identficationstring))
                Log.Warn("response (" + idn + ") did not contain the identficationstring (" + identficationstring + ")");
        }

        protected override void OnBeforeDisconnect(Link connection)
        {
            // Abort and wait before the remaining commands so the trigger system is idle when they
            // arrive.
            WriteCommand(ABORt);
            WriteCommand(WaitToContinue);
            // Puts the instrument back in continuous triggering and DC volts, so it keeps
            // measuring on the front panel after the session ends.
            this.WriteCommandLine("INITiate:CONTinuous", true, " ");
            Function = DmmFunctionEnum.DmmFunctionDCVolts;
            this.WriteCommandLine(":CALCulate:STATe", false, " ");
            // Only the serial link is returned to local control here; other adapters skip this
            // command.
            if (this.Link.Adapter is ISERIAL)
                WriteCommand(Local);
            base.OnBeforeDisconnect(connection);
        }

        protected override void OnAfterDisconnect()
        {
            // Clearing the flag makes _Initialize report false until the next connect.
            Initialized = false;
            base.OnAfterDisconnect();
        }

        protected override void OnBeforeWriteCommand(ref string command)
        {
            // Commands starting with a letter get a leading colon so they are parsed from the root
            // of the SCPI tree; "*" commands and ones that already start with ":" are left alone.
            // An empty command throws here.
            base.OnBeforeWriteCommand(ref command);
            char first = command.ToLower()[0];
            if (first >= 'a' && first <= 'z')
                command = ":" + command;
        }

        /// <summary>
        /// true if the instrument is connected
        /// </summary>
        public bool IsConnected
        {
            get { return ConnectionState == IO.ConnectionState.Connected; }
        }

        protected override void OnAfterConnect(ITCP adapter)
        {
            base.OnAfterConnect(adapter);
            string idn = Query(identification);
            this.Query<string>(SystemVersion);
            // The *IDN? reply is comma separated: manufacturer, model, serial number, and possibly
            // more fields, which are ignored.
            if (!string.IsNullOrEmpty(idn))
            {
                string[] parts = idn.Split(new string[] { "," }, StringSplitOptions.None);
                if (parts.Length > 0)
                    Manufacturer = parts[0];
                if (parts.Length > 1)
                    Model = parts[1];
                if (parts.Length > 2)
                    SerialNumber = parts[2];
            }
            GetStatus();
            // Status is cleared before the reset so old errors are not left in the queue after
            // *RST.
            WriteCommand(ClearStatus);
            // The reset returns the instrument to defaults, but cached _function and _range are
            // not cleared, so Function may still return the old value.
            WriteCommand(reset);
            Initialized = true;
        }

        /// <summary>
        /// true after the instrument has been initialized
        /// </summary>
        public bool Initialized
        {
            get { return _initialized; }
            private set { _initialized = value; }
        }

        /// <summary>
        /// measuring function of the instrument
        /// </summary>
        public DmmFunctionEnum Function
        {
            get
            {
                // The function is cached after the first query; changes made on the front panel
                // are not seen until _function is reset.
                if (_function.HasValue)
                    return _function.Value;
                // GetDmmFunction returns null for an unknown reply; DC volts is then reported and
                // nothing is cached.
                _function = GetDmmFunction();
                return _function ?? DmmFunctionEnum.DmmFunctionDCVolts;
            }
            set
            {
                // Compares with the cached function only, so an uncached or unknown function is
                // always written.
                if (_function != value)
                {
                    SetDmmFunction(value);
                    _function = GetDmmFunction();
                }
            }
        }

        /// <summary>
        /// measuring range of the present function (&lt;= 0 for auto range)
        /// </summary>
        public double Range
        {
            get
            {
                // Always queries the instrument; the cached _range is only used to skip identical
                // writes in the setter.
                _range = GetRange();
                return _range;
            }
            set
            {
                if (value != _range)
                {
                    SetRange(value);
                    _range = GetRange();
                }
            }
        }

        /// <summary>
        /// auto range of the present function
        /// </summary>
        public bool AutoRange
        {
            // Frequency, period and temperature report -1, so for them AutoRange reads as true.
            get { return Range <= 0d; }
            set { SetAutoRange(value); }
        }

        private void SetAutoRange(bool value)
        {
            DmmFunctionEnum function = Function;
            // These functions have no range, so the command would be rejected by the instrument.
            if (function == DmmFunctionEnum.DmmFunctionFreq || function == DmmFunctionEnum.DmmFunctionPeriod || function == DmmFunctionEnum.DmmFunctionTemperature)
                return;
            this.WriteCommandLine(GetSenseFunctionString(function) + ":RANGe:AUTO", value, " ");
        }

        /// <summary>
        /// resolution
        /// </summary>
        public double Resolution
        {
            get { return _resolution; }
            set { _resolution = value; }
        }

        /// <summary>
        /// measurement interface
        /// </summary>
        public IDmmMeasurement Measurement
        {
            get
            {
                if (_measurement == null)
                    _measurement = new KeithleyMeasurement(this);
                return _measurement;
            }
        }

        private void SetDmmFunction(DmmFunctionEnum value)
        {
            // The enum value indexes FunctionCommands; a value past the end throws, and the two
            // empty slots send an empty function name.
            string command = FunctionCommands[(int)value];
            this.WriteCommandLine(SenseFunction, command, " ");
        }

        private DmmFunctionEnum? GetDmmFunction()
        {
            DmmFunctionEnum? result = null;
            // The instrument returns the function in quotes, for example "VOLT:DC"; both the long
            // form and its upper-case short form are matched.
            string functionString = this.Query<string>(SenseFunction).TrimStart("\"").TrimEnd("\"");
            int index = -1;
            for (int i = 0; i < FunctionCommands.Length; i++)
            {
                string command = FunctionCommands[i];
                // Keeps only the upper-case letters, for example "VOLTage:DC" becomes "VOLT:DC".
                string shortCommand = command.FilterLowerCase();
                if (functionString == command || functionString == shortCommand)
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
                result = (DmmFunctionEnum)index;
            else
                Log.Warn("Could not parse functionstring(\"" + functionString + "\") as DmmFunctionEnum");
            return result;
        }

        /// <summary>
        /// SCPI sense function string of the given function
        /// </summary>
        public string GetSenseFunctionString(DmmFunctionEnum function)
        {
            return FunctionCommands[(int)function];
        }

        /// <summary>
        /// SCPI sense function string of the present function
        /// </summary>
        public string GetCurrentSenseFunctionString()
        {
            DmmFunctionEnum function = Function;
            return GetSenseFunctionString(function);
        }

        private void SetRange(double value)
        {
            if (Function == DmmFunctionEnum.DmmFunctionFreq || Function == DmmFunctionEnum.DmmFunctionPeriod || Function == DmmFunctionEnum.DmmFunctionTemperature)
                return;
            string function = GetCurrentSenseFunctionString();
            // Zero or a negative value means auto range; a positive value turns auto range off and
            // then sets the fixed range.
            if (value <= 0d)
            {
                this.WriteCommandLine(function + ":RANGe:AUTO", true, " ");
                return;
            }
            this.WriteCommandLine(function + ":RANGe:AUTO", false, " ");
            this.WriteCommandLine(":" + function + ":RANGe", value, " ");
        }

        /// <summary>
        /// queries the range of the present function (-1 if the function has no range)
        /// </summary>
        public double GetRange()
        {
            if (Function == DmmFunctionEnum.DmmFunctionFreq || Function == DmmFunctionEnum.DmmFunctionPeriod || Function == DmmFunctionEnum.DmmFunctionTemperature)
                return -1d;
            string function = GetCurrentSenseFunctionString();
            // The auto-range reply is read but discarded, probably only to consume it; the
            // returned value is the present range either way.
            this.Query<bool>(":" + function + ":RANGe:AUTO");
            return this.Query<double>(":" + function + ":RANGe");
        }

        /// <summary>
        /// connects and initializes the instrument
        /// </summary>
        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionsString)
        {
            // Connects only when not yet connected; a failed connect leaves Initialized unchanged.
            if (!IsConnected)
                Connect(ResourceName);
            if (IsConnected)
            {
                if (IdQuery)
                {
                    string idn = Query(identification);
                    this.Query<string>(SystemVersion);
                    if (!string.IsNullOrEmpty(idn))
                    {
                        string[] parts = idn.Split(new string[] { "," }, StringSplitOptions.None);
                        // Unlike the TCP path, Manufacturer is not set here.
                        if (parts.Length > 1)
                            Model = parts[1];
                        if (parts.Length > 2)
                            SerialNumber = parts[2];
                    }
                }
                GetStatus();
                WriteCommand(ClearStatus);
                if (Reset)
                    WriteCommand(reset);
                Initialized = true;
            }
        }

        /// <summary>
        /// disconnects the instrument
        /// </summary>
        public void Close()
        {
            Disconnect();
        }

        /// <summary>
        /// configures function, range and resolution
        /// </summary>
        public void Configure(DmmFunctionEnum Function, double Range, double Resolution)
        {
            this.Function = Function;
            this.Range = Range;
            // Any real range (including 0 for auto) is above -1; auto range is enabled only when
            // auto was requested, so a fixed range just written is kept. Only range-less
            // functions reach the branch that turns it off, and SetAutoRange ignores those.
            if (this.Range > -1d)
            {
                this.Resolution = Resolution;
                AutoRange = Range <= 0d;
                return;
            }
            AutoRange = false;
        }

        public override bool GetStatus()
        {
            return true;
        }

        /// <summary>
        /// true if the event status register is clear
        /// </summary>
        public bool GetEventStatus()
        {
            // A zero register means no event bits, including error bits, are set.
            byte status = this.Query<byte>(EventStatusRegister);
            return status == 0;
        }

        /// <summary>
        /// shunt resistance used for current measurements
        /// </summary>
        public double ShuntResistance
        {
            get { return _shuntResistance; }
            set { _shuntResistance = value; }
        }

        public float _MeasureU()
        {
            return (float)((KeithleyMeasurement)Measurement).MeasureVoltage();
        }

        public float _MeasureI()
        {
            // Current is derived from the measured voltage divided by ShuntResistance, for example
            // 0.5 V with a 10 ohm shunt gives 0.05.
            if (ShuntResistance > 1d)
                return (float)(((KeithleyMeasurement)Measurement).MeasureVoltage() / ShuntResistance);
            return (float)((KeithleyMeasurement)Measurement).MeasureCurrent();
        }

        public float _MeasureP(float defaultpower)
        {
            return defaultpower;
        }

        public float _MeasurePF(float defaultpowerfactor)
        {
            return defaultpowerfactor;
        }

        public bool _Open()
        {
            return ConnectionState == IO.ConnectionState.Connected;
        }

        public bool _Close()
        {
            Close();
            return ConnectionState == IO.ConnectionState.Disconnected;
        }

        public bool _Initialize()
        {
            return Initialized;
        }
    }
}
