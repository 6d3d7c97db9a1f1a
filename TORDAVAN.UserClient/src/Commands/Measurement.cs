/*
 * Measurement is a command that sets up a photometric lab for one run and then runs its attached
 * stabilization and program commands. Execute starts execution on the lab and records where it
 * runs. It then sets blinking, power, measuring device and moving table, stabilizes the bulb and
 * executes the program, repeating while Processing is permanent. Power values live in
 * repository-backed properties, which the change handlers, ValidateInput and _PrepairPower keep
 * consistent; shared bulbs and stabilization templates are copied so the measurement owns its own
 * children. The class also walks its command tree for reports and exports, handles legacy OA and
 * LIMES ATF imports, and offers GetMeasurement to find the measurement owning a nested command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.ImportPrograms;
using TORDAVAN.UserClient.InputValidation;
using TORDAVAN.UserClient.Logicals;
using VELNENEX.Core;
using VELNENEX.Core.UsageHints;
using VELNENEX.Reports;
using Tools.General.ELVIFEN;
using Location = VELNENEX.IO.Classes.Location;
using ImportOAContext = VELNENEX.Core.ImportOAContext;
namespace TORDAVAN.UserClient.Commands
{

    /// <summary>
    /// Measurement to evaluate photometric data
    /// </summary>
    public class Measurement : EvaluationCommand, IExcelDataSheet, IListOfObjects, IForceGroupLeader
    {
        /// <summary>
        /// Calibration switch read by Execute. When true, the light-function blink check,
        /// _SetOffset and _SetMovingTable are skipped and blinking is passed as zeros. It is a
        /// plain field rather than a repository property, and Reset sets it back to false.
        /// </summary>
        public bool DoCalibration;

        public const float FrequencyEpsilon = 0.0001f;
        public const float VoltageEpsilon = 0.0001f;

        /// <summary>
        /// Backing fields for the repository properties further down. Each stays null until its
        /// _prop_ getter first calls _CreateProperty with the matching _fieldID_ Guid, so a
        /// property object exists only once it has been touched.
        /// </summary>
        private IValueProperty<string> _m_prop_Country;
        private IValueProperty<string> _m_prop_Location;
        private IValueProperty<string> _m_prop_Machine;
        private IValueProperty<string> _m_prop_GonioVersion;
        private IValueProperty<ObjectID> _m_prop_LaborID;
        private IValueProperty<ObjectID> _m_prop_UserID;
        private IValueProperty<string> _m_prop_UserName;
        private IValueProperty<string> _m_prop_UserDate;
        private IValueProperty<ObjectID> _m_prop_Customer;
        private IValueProperty<ObjectID> _m_prop_ProductType;
        private IValueProperty<ObjectID> _m_prop_Project;
        private IValueProperty<ObjectID> _m_prop_SubProject;
        private IValueProperty<ObjectID> _m_prop_Version;
        private IValueProperty<ObjectID> _m_prop_Ambit;
        private IValueProperty<string> _m_prop_PartNr;
        private IValueProperty<string> _m_prop_Lens;
        private IValueProperty<string> _m_prop_ApprovalMark;
        private IValueProperty<string> _m_prop_Aperture;
        private IValueProperty<ObjectID> _m_prop_Traffic;
        private IValueProperty<ObjectID> _m_prop_Mounting;
        private IValueProperty<ObjectID> _m_prop_SampleType;
        private IValueProperty<string> _m_prop_SampleIdent;
        private IValueProperty<ObjectID> _m_prop_LightFunction;
        private IValueProperty<ObjectID> _m_prop_ProgramType;
        private IValueProperty<ObjectID> _m_prop_Channel;
        private IValueProperty<ObjectID> _m_prop_Range;
        private IValueProperty<ObjectID> _m_prop_MovingTable;
        private IValueProperty<ObjectID> _m_prop_Bulb;
        private IValueProperty<ObjectID> _m_prop_BulbType;
        private IValueProperty<ObjectID> _m_prop_WorkingPoint;
        private IValueProperty<ObjectID> _m_prop_VirtualWorkingPoint;
        private IValueProperty<ObjectID> _m_prop_Stabilize;
        private IValueProperty<float> _m_prop_ManualRatio;
        private IValueProperty<float> _m_prop_lowerLimitAdjust;
        private IValueProperty<float> _m_prop_upperLimitAdjust;
        private IValueProperty<float> _m_prop_Ratio;
        private IValueProperty<ObjectID> _m_prop_RatioBase;
        private IValueProperty<float> _m_prop_Current;
        private IValueProperty<float> _m_prop_Voltage;
        private IValueProperty<ObjectID> _m_prop_Control;
        private IValueProperty<ObjectID> _m_prop_Connector;
        private IValueProperty<ObjectID> _m_prop_Ramping;
        private IValueProperty<ObjectID> _m_prop_ColorArea;
        private IValueProperty<ObjectID> _m_prop_Program;
        private IValueProperty<string> _m_prop_Comment;
        private IValueProperty<ObjectID> _m_prop_Processing;
        private IValueProperty<float> _m_prop_GradeFactor;
        private IValueProperty<float> _m_prop_InterimFactor;
        private IValueProperty<ObjectID> _m_prop_LimitAdjust;
        /// <summary>
        /// The one container-valued backing field: it holds a list of ObjectIDs, and
        /// LimitExtensions exposes the container itself instead of a single Value.
        /// </summary>
        private IContainerValueProperty<ObjectID> _m_prop_LimitExtensions;
        private IValueProperty<float> _m_prop_BlinkFrequency;
        private IValueProperty<int> _m_prop_BlinkPeriodCount;
        private IValueProperty<int> _m_prop_BlinkSamplePerSec;
        private IValueProperty<string> _m_prop_DevelopmentState;
        private IValueProperty<string> _m_prop_UserInfo2;
        private IValueProperty<string> _m_prop_UserInfo3;
        private IValueProperty<int> _m_prop_PowerMuxBits;
        private IValueProperty<ObjectID> _m_prop_SupplyMode;
        private IValueProperty<float> _m_prop_Frequency;
        private IValueProperty<float> _m_prop_DutyCycle;
        private IValueProperty<ObjectID> _m_prop_Offset;
        private IValueProperty<string> _m_prop_CableAndConnectionInformation;
        private IValueProperty<string> _m_prop_OperatingConditions;
        private IValueProperty<string> _m_prop_MeasureDeviceInformation;
        private IValueProperty<string> _m_prop_AdditionalMeasurementInformation;

        /// <summary>
        /// Only forwards the parent to the base; no property is created here, because every
        /// property is built lazily by its getter.
        /// </summary>
        public Measurement(IComplexProperty parent) : base(parent) {}

        /// <summary>
        /// Mirrors the base _IsDone flag, so a measurement counts as having a result exactly when
        /// its command state is done.
        /// </summary>
        public bool _HasResult => _IsDone;

        public override void _Initialize()
        {
            base._Initialize();
            // A new measurement defaults to standard processing. Execute's loop therefore makes a
            // single pass unless Processing is later set to processingPermanent.
            _prop_Processing._Value = ProcessType.processingStandard;
        }

        public override void _InitPhase2()
        {
            base._InitPhase2();
            // With no application object, the change-handler wiring below is skipped and only the
            // base phase two has run.
            if (_Application == null)
                return;

            if (_Application._IsServerApplication)
            {
                // A server instance derives PowerMuxBits from the current connector once, and only
                // while the bits are still 0, so a stored non-zero mask is kept. Later connector
                // changes recompute the mask through the attached handler.
                if (PowerMuxBits == 0)
                    PropConnectorOnValueChanged(null, null);

                // Attention: Work with +=. Without += can't be used in entry application because
                //            if will be overwritten by PropBulbOnValueChanged and/or PropWorkingPointOnValueChanged
                _prop_Connector.ValueChanged += PropConnectorOnValueChanged;
            }
            else
            {
                // Attention: Work with +=. Without += can't be used in entry application because
                //            if will be overwritten by PropBulbOnValueChanged and/or PropWorkingPointOnValueChanged
                _prop_Bulb.ValueChanged += PropBulbOnValueChanged;
                // Client instances instead copy bulb defaults and the working point's control into
                // the measurement as they are picked; no connector handler is attached on this
                // side.
                _prop_WorkingPoint.ValueChanged += PropWorkingPointOnValueChanged;
            }
        }

        /// <summary>
        /// Maps a power connection named "mux N", in any letter case, to a PowerMuxBits mask. If
        /// the connector is not a PowerConnection, or the text after the four-character prefix is
        /// not a positive int, the bits are left untouched. Examples: "Mux 3" parses to 3 and gives
        /// mask 0x04; "MUX 456" gives 0x38, the OR of the masks for 4, 5 and 6.
        /// </summary>
        private void PropConnectorOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
        {
            var objectProperty = _Repository.TryGetObject(Connector);
            if (objectProperty?.ObjectValue is not PowerConnection connection)
                return;

            if (!connection.Name.ToLower().StartsWith("mux "))
                return;

            // Drops the four characters "mux ". For "Mux 12" this leaves "12", which parses but
            // matches no case, so the mask becomes 0x00.
            var str = connection.Name.Substring(4);
            if (!int.TryParse(str, out var result) || result <= 0)
                return;

            // 0.) normal: no Mux
            int muxbits;
            // Single numbers 1 to 7 each select one bit, 1 shifted left by N-1. The combined forms
            // 123, 456 and 123456 select the bits of their digits, 0x07, 0x38 and 0x3F. Any other
            // positive number falls to 0x00.
            switch (result)
            {
                case 1:
                    muxbits = 0x01;
                    break;
                case 2:
                    muxbits = 0x02;
                    break;
                case 3:
                    muxbits = 0x04;
                    break;
                case 4:
                    muxbits = 0x08;
                    break;
                case 5:
                    muxbits = 0x10;
                    break;
                case 6:
                    muxbits = 0x20;
                    break;
                case 7:
                    muxbits = 0x40;
                    break;
                case 123:
                    muxbits = 0x07;
                    break;
                case 456:
                    muxbits = 0x38;
                    break;
                case 123456:
                    muxbits = 0x3F;
                    break;
                default:
                    muxbits = 0x00;
                    break;
            }

            // The property is written only when the computed mask differs from the stored one.
            if (PowerMuxBits == muxbits)
                return;

            _prop_PowerMuxBits.Value = muxbits;
        }

        /// <summary>
        /// Copies the selected StandardBulb's Ramping, SupplyMode, Frequency and DutyCycle into the
        /// measurement, then reapplies the working point's Control. A null Bulb, or an ID that does
        /// not resolve to a StandardBulb, leaves every value as it was.
        /// </summary>
        private void PropBulbOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
        {
            if (Bulb.IsNull())
                return;

            var bulb = _Repository.TryGet<Data.StandardBulb>(Bulb);
            if (bulb == null)
                return;

            Ramping = bulb.Ramping;
            SupplyMode = bulb.SupplyMode;
            Frequency = bulb.Frequency;
            DutyCycle = bulb.DutyCycle;

            // Called directly so that Control follows the working point even when only the bulb
            // changed. It returns early when WorkingPoint is null.
            PropWorkingPointOnValueChanged(null, null);
        }

        /// <summary>
        /// Copies the Control of the selected WorkingPoint object into the measurement. A null or
        /// unresolved ID leaves Control unchanged.
        /// </summary>
        private void PropWorkingPointOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
        {
            if (WorkingPoint.IsNull())
                return;

            var point = _Repository.TryGet<WorkingPoint>(WorkingPoint);
            if (point == null)
                return;

            Control = point.Control;
        }

        /// <summary>
        /// Resets this measurement and then its Stabilize and Program children. The visited set is
        /// created on the first call and passed down. It holds every ObjectID already reset, so a
        /// child that points back to this measurement ends the recursion instead of looping.
        /// DoCalibration is cleared before the base reset runs.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            if (visited == null)
                visited = new HashSet<ObjectID>();

            if (visited.Contains(ObjectID))
                return;

            visited.Add(ObjectID);

            DoCalibration = false;
            base.Reset(visited);

            // Children are looked up by ID. A null or missing Stabilize or Program is skipped by
            // the null-conditional call.
            _Repository.TryGet<Command>(Stabilize)?.Reset(visited);
            _Repository.TryGet<Command>(Program)?.Reset(visited);
        }

        /// <summary>
        /// Runs the measurement on a lab that implements ILaborMeasurement; any other ILaboratory
        /// gets the current state back with nothing done. Each pass starts execution, marks the lab
        /// communication, switches the test controller, then sets up blinking, power, offset,
        /// device, moving table, stabilization and program, stops, and prints unless aborted.
        /// m_ExecuteState is set to csDone early, and the later steps act only while it stays
        /// csDone.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            if (labor is ILaborMeasurement laborMeasurement)
            {
                bool loop;
                // One pass always happens. Further passes repeat while Processing is
                // processingPermanent and no abort is requested. A pass whose StartExecuting
                // returns false does no work but still evaluates the loop condition.
                do // do it at least once (default)
                {
                    if (StartExecuting(laborMeasurement))
                    {
                        // The lab's communication object records which measurement is running. It
                        // is reset to ObjectID.Null at the end of the same pass.
                        LaborCommunication lab = _Repository.TryGet<LaborCommunication>(laborMeasurement.Communication);
                        if (lab != null)
                            lab.Measurement = ObjectID;

                        // The result decides two things. When false, the lab's ID, location name,
                        // country, info and serial number are stamped onto the measurement. When
                        // true, the controller is switched back by passing null once the pass is
                        // finished.
                        bool needInit = laborMeasurement._SwitchTestController(Name);
                        if (!needInit)
                        {
                            // LaborID is set only when the lab object is also a repository object;
                            // otherwise the previous LaborID stays.
                            if (laborMeasurement is VELNENEX.Core.Object laborAsObject)
                                LaborID = laborAsObject.ObjectID;
                            // Location and Country change only when the lab's Location ID
                            // resolves; Machine and GonioVersion are written regardless.
                            if (_Repository.TryGet<Location>(laborMeasurement.Location) is { } laborLocation)
                            {
                                Location = laborLocation.Name;
                                Country = laborLocation.Country;
                            }
                            Machine = laborMeasurement.Info;
                            GonioVersion = laborMeasurement.SerialNumber;
                        }

                        // Program scope is set on the lab when Program resolves to a Program
                        // object and cleared otherwise. This way, a scope left by an earlier
                        // measurement is not reused for this one.
                        var program = _Repository.TryGet<Program>(Program);

                        if (program != null)
                            program._SetScope(labor);
                        else
                            TORDAVAN.UserClient.Commands.Program._ClearScope(labor);

                        // Set before the steps below, because _SetMovingTable,
                        // _SetPowerONandStabilize and _ExecuteProgram each act only while the
                        // state is still csDone.
                        m_ExecuteState = CommandState.csDone;

                        // handle blinking
                        var blinkingAllowed = false;
                        // Blinking needs a resolvable LightFunction that allows it, and it is
                        // never enabled while calibrating.
                        if (!DoCalibration)
                        {
                            if (_Repository.TryGet<LightFunction>(LightFunction) is { } lightFunction)
                                blinkingAllowed = lightFunction.BlinkingAllowed;
                        }

                        // All three blink values must be positive, which also keeps both divisions
                        // away from zero. Example: BlinkFrequency 2 and BlinkSamplePerSec 100 give
                        // a signal period of 0.5 and a sample period of 0.01, passed on together
                        // with BlinkPeriodCount.
                        if (blinkingAllowed && 0 < BlinkFrequency && 0 < BlinkPeriodCount && 0 < BlinkSamplePerSec)
                        {
                            var signalPeriod = 1.0f / BlinkFrequency;
                            var samplePeriod = 1.0f / BlinkSamplePerSec;

                            laborMeasurement._SetBlinkParameter(signalPeriod, BlinkPeriodCount, samplePeriod);
                        }
                        else
                        {
                            // Zero period, count and sample period are passed here and again after
                            // the program, so no blink parameters are left on the lab once the
                            // pass ends.
                            laborMeasurement._SetBlinkParameter(0f, 0, 0f);
                        }

                        // Power is prepared before the device is selected. This step may copy the
                        // bulb and the stabilization template and so change Bulb, WorkingPoint and
                        // Stabilize.
                        _PrepairPower(laborMeasurement);
                        if (!DoCalibration)
                            _SetOffset(laborMeasurement);

                        // If the lab cannot select Channel and Range, the pass skips the table,
                        // stabilization, program, StopExecuting and printing, and ends in csError.
                        if (laborMeasurement._SetMeasureDevice(Channel, Range))
                        {
                            if (!DoCalibration)
                                _SetMovingTable(laborMeasurement);

                            // isReflexDevice stays false when the lab reports no active device, so
                            // stabilization then runs.
                            var isReflexDevice = false;
                            if (laborMeasurement.ActiveMeasureDevice != null)
                                isReflexDevice = laborMeasurement.ActiveMeasureDevice.IsReflexDevice();

                            // workingpoint contains a stabilization time, what is not required
                            // in case of reflex device selected, because in reflex device only static
                            // data should be measured
                            if (!isReflexDevice)
                                _SetPowerONandStabilize(laborMeasurement);
                            // The program runs after stabilization, and its returned state
                            // replaces m_ExecuteState.
                            _ExecuteProgram(laborMeasurement);

                            laborMeasurement._SetBlinkParameter(0f, 0, 0f);

                            StopExecuting(labor);

                            // An abort still lets StopExecuting run but suppresses the print. The
                            // same abort also ends the permanent loop below.
                            if (!AbortCommand())
                                laborMeasurement._Print();
                        }
                        else
                        {
                            m_ExecuteState = CommandState.csError;
                        }

                        // Undoes the marking from the start of the pass, on both the success and
                        // the device-error path.
                        if (lab != null)
                            lab.Measurement = ObjectID.Null;
                        if (needInit)
                            laborMeasurement._SwitchTestController(null);
                    }
                    // Processing is read after each pass, so a change made during a run takes
                    // effect at this check.
                    loop = Processing.Equals(ProcessType.processingPermanent);
                }
                while (!AbortCommand() && loop);
            }

            return m_ExecuteState;
        }

        /// <summary>
        /// Copy the Program to the measurement
        /// </summary>
        public void CopyStabilizationTemplate()
        {
            // A Stabilize whose Parent is some other object is treated as a shared template. It is
            // copied, the copy receives this measurement's ACL, Parent and Group, Stabilize is
            // pointed at the copy, and the repository is synchronized. A Stabilize already
            // parented here is left alone, so repeated calls do not copy it again.
            if (Stabilize.IsValid())
            {
                var commandTemplate = _Repository.TryGet<Stabilize>(Stabilize);
                if (commandTemplate != null)
                {
                    if (!commandTemplate.Parent.Equals(ObjectID))
                    {
                        // The copy keeps the template's settings, while the three assignments
                        // below make it belong to this measurement and its group.
                        var commandCopy = _Repository.Copy<Stabilize>(commandTemplate.ObjectID);
                        commandCopy.ACL = ACL;
                        commandCopy.Parent = ObjectID;
                        commandCopy.Group = Group;
                        Stabilize = commandCopy.ObjectID;
                        _Repository._Synchronize();
                    }
                }
            }
        }

        /// <summary>
        /// Proof if id is a command template
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsStabilizationTemplate(ObjectID id)
        {
            // True only when id is the current Stabilize, its header resolves, and its Parent is
            // not this measurement. That is the exact case CopyStabilizationTemplate would copy.
            // Any other id, or a header that cannot be found, gives false.
            if (Stabilize != id)
                return false; // else

            var measure = _Repository.TryGetHeader<Stabilize>(id);
            if (measure == null)
                return false; // else

            // found means the stabilization already belongs to this measurement, so the result is
            // its negation.
            var found = measure.Parent == ObjectID;
            var bret = !found;
            return bret;
        }

        /// <summary>
        /// Prepaire digital I/O and the power supply modifications
        /// </summary>
        /// <param name="laborMeasurement"></param>
        protected virtual void _PrepairPower(ILaborMeasurement laborMeasurement)
        {
            // set power off or manual connection
            var isRetroch = _Repository.TryGet<VELNENEX.Core.Object>(Channel) is RetrometerDevice;
            // When Channel resolves to a RetrometerDevice, Bulb and Stabilize are cleared, so
            // _SetPower receives a null Bulb. Otherwise the stabilization template is copied, and
            // a non-etalon bulb not parented here is copied with its working points, so the
            // measurement works on private copies.
            if (isRetroch)
            {
                // ReSharper disable once RedundantNameQualifier
                Bulb = VELNENEX.Core.ObjectID.Null;
                Stabilize = ObjectID.Null;
            }
            else
            {
                // set power on
                CopyStabilizationTemplate();

                // if a manual bulb selected a copy of it will be done, so the working points become available
                if (Bulb.IsValid())
                {
                    // Both checks must pass. An ID that does not resolve skips the copy, but
                    // _SetPower below is still called with it.
                    var bulb = _Repository.TryGet<Data.Bulb>(Bulb);
                    if (bulb != null)
                    {
                        // Only a StandardBulb pushes its Ramping into the measurement here. Other
                        // bulb types leave Ramping as it is.
                        if (bulb is StandardBulb)
                            Ramping = bulb.Ramping;
                        // Etalon bulbs are used as they are. Any other bulb whose Parent is not
                        // this measurement is copied together with the selected working point and
                        // virtual working point, and the IDs of those copies come back through the
                        // out parameters.
                        if (!(bulb is EtalonBulb))
                        {
                            if (!bulb.Parent.Equals(ObjectID))
                            {
                                // An invalid returned ID means no copy was made. Bulb and both
                                // working points then keep their old values.
                                var _bulbCopy = bulb.Copy(ObjectID, WorkingPoint, VirtualWorkingPoint, out var _workingPointCopy, out var _virtualWorkingPointCopy);
                                if (_bulbCopy.IsValid())
                                {
                                    // Bulb is switched to the copy and synchronized before the
                                    // working points are set, since the working-point copies
                                    // belong to the new bulb.
                                    Log.Info($"Copy of bulb {bulb._FullPath('.')} created");
                                    Bulb = _bulbCopy;
                                    _Repository._Synchronize();

                                    // "sleep" time to insert the new object's in repository, because setting working point depends on new bulb object
                                    System.Threading.Thread.Sleep(100);
                                    _Repository._Synchronize();

                                    // wait until bulb is available in repository, try three times at most
                                    // because e.g. in automatic processes it can happen that the bulb is not always available after 100ms
                                    var test = false;
                                    // Up to three attempts. Each one writes the working-point
                                    // copies, synchronizes and reads them back. If both match, the
                                    // loop ends; otherwise it waits 100 ms and synchronizes again.
                                    // In the worst case that is 400 ms of sleeping, after which
                                    // the method goes on with whatever WorkingPoint and
                                    // VirtualWorkingPoint hold.
                                    for (var i = 0; i < 3; i++)
                                    {
                                        WorkingPoint = _workingPointCopy;
                                        VirtualWorkingPoint = _virtualWorkingPointCopy;
                                        _Repository._Synchronize();

                                        test = WorkingPoint.Equals(_workingPointCopy) && VirtualWorkingPoint.Equals(_virtualWorkingPointCopy);

                                        if (!test)
                                        {
                                            // bulb not available, wait some time
                                            System.Threading.Thread.Sleep(100);
                                            _Repository._Synchronize();
                                        }
                                        else
                                        {
                                            // bulb is available
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (bulb is EtalonBulb)
                            Log.Info($"Etalonbulb: NO Copy of bulb {bulb._FullPath('.')} created");
                    }
                }
            }

            // _SetPower receives the final Bulb and WorkingPoint after any copying, together with
            // the measurement's own connector, mux bits, ramping, control, current, voltage,
            // supply mode, frequency and duty cycle.
            laborMeasurement._SetPower(Bulb, WorkingPoint, Connector, PowerMuxBits, Ramping, Control, Current, Voltage, SupplyMode, Frequency, DutyCycle);
        }

        /// <summary>
        /// Does nothing in this class. Execute calls it only when DoCalibration is false, and
        /// _BasicMeasurementPosition calls it every time, so a derived class can add positioning
        /// here.
        /// </summary>
        protected virtual void _SetOffset(ILaborMeasurement laborMeasurement)
        {
        }

        /// <summary>
        /// Acts only for a goniometer lab and only while the state is still csDone. The
        /// moving-table result sets the state to csDone or csError, and csError then keeps
        /// stabilization and the program from running in Execute.
        /// </summary>
        protected virtual void _SetMovingTable(ILaborMeasurement laborMeasurement)
        {
            if (laborMeasurement is ILaborGoniometer laborGonio && m_ExecuteState == CommandState.csDone)
            {
                if (laborGonio._SetMovingTable(MovingTable))
                    m_ExecuteState = CommandState.csDone;
                else
                    m_ExecuteState = CommandState.csError;
            }
        }

        /// <summary>
        /// Moves a goniometer to this measurement's offset, moving table, channel and range without
        /// touching m_ExecuteState. The boolean results of the gonio calls are not checked.
        /// </summary>
        public void _BasicMeasurementPosition(ILaborGoniometer gonio)
        {
            _SetOffset(gonio);
            if (gonio != null)
            {
                gonio._SetMovingTable(MovingTable);
                gonio._SetMeasureDevice(Channel, Range);
            }
        }

        /// <summary>
        /// Runs only while the state is csDone. With no bulb selected, a manual bulb is created
        /// first so that the stabilization data has an owner. A resolvable, non-skipped Stabilize
        /// command is executed, and its returned state does not change m_ExecuteState. Otherwise
        /// _Measure is called with false, false and null, followed by _SetPowerON. Bulb last values
        /// are updated unless the lab reports an abort.
        /// </summary>
        protected virtual void _SetPowerONandStabilize(ILaborMeasurement laborMeasurement)
        {
            if (m_ExecuteState == CommandState.csDone)
            {
                // e.g. power supply without a bulb, so create a bulb manually to have a bulb for stabilization
                if (Bulb.IsNull())
                {
                    Log.Info("No bulb selected, so a new manual bulb will be added to store the stabilization data");
                    SetManualBulb();
                    _Repository._Synchronize();
                }

                // only execute if a bulb is selected
                if (Bulb.IsValid())
                {
                    if (_Repository.TryGet<Stabilize>(Stabilize) is { } stabilize && !stabilize.Skip)
                    {
                        stabilize.Execute(laborMeasurement);
                    }
                    else
                    {
                        // Fallback when there is no usable stabilization, including a Stabilize
                        // with Skip set: one _Measure call with both flags false and no target,
                        // then power on.
                        laborMeasurement._Measure(false, false, null);
                        laborMeasurement._SetPowerON();
                    }
                }
                if (!laborMeasurement._AbortCommand())
                    laborMeasurement._UpdateBulbLastValues();
            }
        }

        /// <summary>
        /// Skipped unless the state is csDone. The program's returned state becomes the
        /// measurement's state, and a missing program leaves csDone in place.
        /// </summary>
        protected virtual void _ExecuteProgram(ILaborMeasurement laborMeasurement)
        {
            if (m_ExecuteState == CommandState.csDone)
            {
                var program = _Repository.TryGet<Command>(Program);
                if (program != null)
                    m_ExecuteState = program.Execute(laborMeasurement);
            }
        }

        /// <summary>
        /// The two child commands this measurement drives, in the order Execute runs them:
        /// stabilization first, then the program.
        /// </summary>
        public override IPropertyBase[] _SubCommands => new IPropertyBase[] { _prop_Stabilize, _prop_Program };

        /// <summary>
        /// Measurement has no container property of its own. Its children are reached through
        /// _SubCommands and GetContainedObjects instead.
        /// </summary>
        public override IContainerValueProperty<ObjectID> GetContainer()
        {
            return null;
        }

        /// <summary>
        /// Delegates to Stabilize and then to Program when each implements IExcelDataSheet. ret
        /// keeps only the last delegate's answer, so when both export, the Program result decides.
        /// With neither present, the method returns true.
        /// </summary>
        public bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
        {
            bool ret = true;
            if (Stabilize.IsValid())
            {
                var func = _Repository.TryGet<Stabilize>(Stabilize) as IExcelDataSheet;
                if (func != null)
                    ret = func.ExportExcelData(context, dedicatedObjectID);
            }
            if (Program.IsValid())
            {
                var f2 = _Repository.TryGet<Command>(Program) as IExcelDataSheet;
                if (f2 != null)
                    ret = f2.ExportExcelData(context, dedicatedObjectID);
            }
            return ret;
        }

        /// <summary>
        /// Writes two "name:value" lines, each name padded with spaces up to context.NameLength.
        /// Example: NameLength 20 pads "Messentfernung", which has 14 characters, with 6 spaces.
        /// Names longer than NameLength are not cut. The distance line writes the fixed value 25
        /// with two decimals, formatted with nfi_de.
        /// </summary>
        public override void _ExportCSV(ExportCSVcontext context)
        {
            var sb = new StringBuilder();

            sb.Append("Datensatz-Kennung");
            var charCount = sb.Length;
            if (charCount < context.NameLength)
                sb.Append(' ', context.NameLength - charCount);

            sb.Append(":");
            sb.Append(Name);
            context.WriteLine(sb.ToString());

            var dMeasureDistance = 25F;

            // Setting Length to 0 empties the builder so it can be reused for the second line.
            sb.Length = 0; // Clear
            sb.Append("Messentfernung");
            charCount = sb.Length;
            if (charCount < context.NameLength)
                sb.Append(' ', context.NameLength - charCount);


            sb.AppendFormat(":{0}", dMeasureDistance.ToString("0.00", VELNENEX.Core.Types.Type.nfi_de));

            context.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Same two entries as the CSV export, written through context.WriteString and formatted
        /// with nfi_us instead of nfi_de.
        /// </summary>
        public override void _ExportLSV(ExportLSVcontext context)
        {
            context.WriteString("Datensatz-Kennung", Name);

            var dMeasureDistance = 25F;
            context.WriteString("Messentfernung", dMeasureDistance.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us));
        }

        /// <summary>
        /// After an OA import, moves legacy setup commands out of the program into the
        /// measurement's own properties. The first SetMeasureDevice supplies Channel. The first
        /// SetPower supplies Bulb, WorkingPoint, Current, Voltage and Control. Each command found
        /// is removed from Program's command list even when its object could not be loaded.
        /// </summary>
        public override void _CompleteOAimport(ImportOAContext context)
        {
            // import old stuff like channel, bulb, working point or current voltage

            if (Program.IsNull())
                return;
            var programAlt = _Repository.TryGet<Program>(Program);
            if (programAlt != null)
            {
                // A negative index means the program holds no SetMeasureDevice, and the list is
                // left unchanged.
                var idx = _GetIndexOfFirst<SetMeasureDevice>(programAlt.Commands);
                if (0 <= idx)
                {
                    var obj = _Repository.TryGet<SetMeasureDevice>(programAlt.Commands[idx]);
                    if (obj != null)
                        Channel = obj.MeasureDevice;
                    programAlt.Commands.Remove(idx);
                }

                // Searched after the first removal, so this index refers to the already shortened
                // list.
                var idx2 = _GetIndexOfFirst<SetPower>(programAlt.Commands);
                if (0 <= idx2)
                {
                    var obj=_Repository.TryGet<SetPower>(programAlt.Commands[idx2]);
                    if (obj != null)
                    {
                        Bulb = obj.Bulb;
                        WorkingPoint = obj.WorkingPoint;
                        Current = obj.Current;
                        Voltage = obj.Voltage;
                        Control = obj.Control;
                        // A burn-in time becomes a Stabilize only when none is set yet and
                        // BurninSeconds is positive. The template dictionary is looked up first in
                        // the current user's data and then in the main user's configuration. Its
                        // "Burnin_var" entry is then copied with this measurement's ACL.
                        if (Stabilize.IsNull() && 0 < obj.BurninSeconds)
                        {
                            var cmdTemplate = _Application._User._Locate(new[] { "Data", "Database", "Stabilize" }) as Dictionary ?? _Application._User.GetConfiguration<Dictionary>(new[] { Settings.MainUserAliasName, "Data", "Database", "Stabilize" });
                            if (cmdTemplate != null)
                            {
                                var burnin = cmdTemplate._Locate("Burnin_var", false);
                                if (burnin != null)
                                {
                                    // The copy gets this ACL and ObjectID.Null as its last
                                    // argument; if it cannot be loaded as a Stabilize, Stabilize
                                    // stays null.
                                    var _cmd = _Repository.Copy(burnin.ObjectID, ACL, false, ObjectID.Null);
                                    var _cmdObj = _Repository.TryGet<Stabilize>(_cmd);
                                    if (_cmdObj != null)
                                    {
                                        // Example: BurninSeconds 30 gives a TimeSpan of 30 seconds
                                        // and the name "Burnin 30 s".
                                        _cmdObj.StabilizeTime = new TimeSpan(0, 0, 0, obj.BurninSeconds);

                                        Stabilize = _cmdObj.ObjectID;
                                        _cmdObj.Name = "Burnin " + obj.BurninSeconds + " s";
                                    }
                                }
                            }
                        }
                    }
                    programAlt.Commands.Remove(idx2);
                }
            }
        }

        /// <summary>
        /// Imports a LIMES ATF sample after the base import; any other ATF command stops after the
        /// base call. Name, user name and date come from context.LimesATF.Sample. Channel, comment,
        /// lamp and program come from the sample argument. The channel is set only when the context
        /// has a measuring lab.
        /// </summary>
        public override void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)
        {
            base._ImportLimesATF(context, atfCommand);
            if (!(atfCommand is LimesATFsample sample))
                return;

            // set name of measurement
            Name = context.LimesATF.Sample.TestName;
            // set 'user name' of measurement to test operator of LIMES
            UserName = context.LimesATF.Sample.TestOperator;
            UserDate = context.LimesATF.Sample.TestDate;

            // set measure-device of measurement to measure-device of Labor
            if (context.myMeasureLabor != null)
                Channel = context.myMeasureLabor._GetLimesMeasureDevice(sample.TestHeadNr, UnitType.getUnit(sample.TestUnit));

            // set comment of measurement
            Comment = sample.GetComment();

            // set bulb of measurement
            LimesATFlamp lampAtf = sample.Lamp;
            // The context turns the lamp into a bulb, which imports its own lamp data before Bulb
            // is set. A null bulb leaves Bulb unchanged.
            if (lampAtf != null)
            {
                var bulb = context.CreateBulb(lampAtf);
                if (bulb != null)
                {
                    bulb._ImportLimesATF(context, lampAtf);
                    Bulb = bulb.ObjectID;
                }
            }

            // Program import depends on the line count. Zero lines, or no line list, imports
            // nothing. More than one line creates a command for the whole ATF program. Exactly one
            // line creates a command from that line alone and also marks the measurement csDone. A
            // null command from the context ends the import at that point.
            LimesATFprogram atfProgram = sample.Program;
            if (atfProgram != null)
                if (atfProgram.ProgramLines != null)
                    if (atfProgram.ProgramLines.Count > 0)
                        if (atfProgram.ProgramLines.Count > 1)
                        {
                            Command program = context.CreateCommand(atfProgram);
                            if (program == null)
                                return;
                            program._ImportLimesATF(context, atfProgram);
                            Program = program.ObjectID;
                        }
                        else
                        {
                            Command _program = context.CreateCommand(atfProgram.ProgramLines[0]);
                            if (_program == null)
                                return;
                            _program._ImportLimesATF(context, atfProgram.ProgramLines[0]);
                            Program = _program.ObjectID;
                            State = CommandState.csDone;
                        }
        }

        /// <summary>
        /// Helper to find a command with a requested type. First command hit returns index.
        /// </summary>
        /// <typeparam name="T">Requested type of command</typeparam>
        /// <param name="idlist"></param>
        /// <returns>Index of list or -1 not available in list</returns>
        private int _GetIndexOfFirst<T>(IContainerValueProperty<ObjectID> idlist)
        {
            // Linear scan of the ID list. Null IDs and entries whose object is missing or not a T
            // are skipped. The first match's index is returned, and -1 when nothing matches,
            // including for an empty list. Example: with [null, SetPower, SetMeasureDevice] and T
            // = SetMeasureDevice, the result is 2.
            for (var i = 0; i < idlist.Count; i++)
            {
                var objId = idlist[i];
                if (objId.IsNull())
                    continue;
                var obj = _Repository.TryGetObject(objId);
                if (obj?.ObjectValue is not T)
                    continue;
                // else found
                // ReSharper disable once HeuristicUnreachableCode
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns a scale factor that is 1 unless a rule below applies, including when ratiobase
        /// is null. With RatioBaseType.Manual, a manualratio above 1e-10 is returned as it is. With
        /// Lumen or Ratio, both working points must be present and their flux or ratio must exceed
        /// 1e-10, and the result is wp2 divided by wp1.
        /// </summary>
        public float _func_CalcRatio(IDependenceTarget target, WorkingPoint wp1, WorkingPoint wp2, float manualratio, RatioBaseType ratiobase)
        {
            var retVal = 1f;
            if (ratiobase == null)
                return retVal; // else

            if (ratiobase.ObjectID.Equals(RatioBaseType.Manual))
            {
                // take manual Ratio
                if (0.0000000001f < manualratio)
                    retVal = manualratio;
            }
            else if (wp1 != null && wp2 != null)
            {
                // Example: wp1 flux 1000 and wp2 flux 500 give 0.5. A zero flux on either side
                // keeps the default of 1.
                if (ratiobase.ObjectID.Equals(RatioBaseType.Lumen))
                {
                    if (0.0000000001f < wp1.LuminousFlux && 0.0000000001f < wp2.LuminousFlux)
                        retVal = wp2.LuminousFlux / wp1.LuminousFlux;
                }
                if (ratiobase.ObjectID.Equals(RatioBaseType.Ratio))
                {
                    if (0.0000000001f < wp1.Ratio && 0.0000000001f < wp2.Ratio)
                        retVal = wp2.Ratio / wp1.Ratio;
                }
            }
            return retVal;
        }

        /// <summary>
        /// True when Program's header is a ListOfCommands. A single command or a missing program
        /// gives false.
        /// </summary>
        public override bool ChildIsContainerOfObjects
        {
            get
            {
                var programCommand = _Repository.TryGetHeader<Command>(Program);
                return programCommand is ListOfCommands;
            }
        }

        /// <summary>
        /// A ListOfCommands program contributes its own contained objects, with searchRecursively
        /// passed on. Any other resolvable command is added alone. Stabilize is not included here;
        /// GetReportObjects adds it.
        /// </summary>
        public sealed override IEnumerable<VELNENEX.Core.Object> GetContainedObjects(IObjectAccess repository,
            bool searchRecursively)
        {
            var ret = new List<VELNENEX.Core.Object>();
            if (Program.IsValid())
            {
                var program = repository.TryGet<ListOfCommands>(Program);
                if (program != null)
                    ret.AddRange(program.GetContainedObjects(repository, searchRecursively));
                else
                {
                    var command = repository.TryGet<Command>(Program);
                    if (command != null)
                        ret.Add(command);
                }
            }
            return ret;
        }

        /// <summary>
        /// For reporting, a list of commands has to get the stabilize command added too
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="searchRecursively"></param>
        /// <returns></returns>
        public sealed override IEnumerable<VELNENEX.Core.Object> GetReportObjects(IObjectAccess repository, bool searchRecursively)
        {
            var ret = new List<VELNENEX.Core.Object>();
            ret.AddRange(GetContainedObjects(repository, searchRecursively));

            // add unique commands manually - they are not included in the command group list
            if (Stabilize.IsValid())
            {
                // Stabilize is appended after the program objects, so it comes last in the report
                // list.
                var command = repository.TryGet<Command>(Stabilize);
                if (command != null)
                    ret.Add(command);
            }

            return ret;
        }

        /// <summary>
        /// Collects the measure commands of the program. A Program object contributes one lookup
        /// result per command ID, added without a null check, so the list has one entry per ID. Any
        /// other MeasureCommand is returned alone, and in every other case the list is empty.
        /// </summary>
        internal List<MeasureCommand> GetMeasureCommandList(IRepository repository)
        {
            var measureCommands = new List<MeasureCommand>();

            var programVariable = repository.TryGet<Program>(Program);
            var measureComand = repository.TryGet<MeasureCommand>(Program);

            // A Program that was also found as a MeasureCommand is discarded here, so the list
            // branch below handles it.
            if (measureComand is Program) measureComand = null;

            if (programVariable == null && measureComand != null)
            {
                measureCommands.Add(measureComand);
            }
            else if (programVariable != null && measureComand == null)
            {
                for (int i = 0; i < programVariable.Commands.Count; i++)
                {
                    MeasureCommand mc = _Repository.TryGet<MeasureCommand>(programVariable.Commands[i]);
                    measureCommands.Add(mc);
                }
            }

            return measureCommands;
        }

        /// <summary>
        /// Finds the Measurement that owns a command by walking up Parent links. A Measurement
        /// returns itself. A direct child counts only if it is that measurement's Program or
        /// Stabilize. A child of a ListOfCommands counts only if it is listed in the list's
        /// Commands, and the search then continues from the list. Any other parent type ends with
        /// null.
        /// </summary>
        public static Measurement GetMeasurement(Command command, HashSet<ObjectID> visited=null)
        {
            if (command == null) return null;
            
            if (command is Measurement measurement)
            {
                return measurement;
            }

            if (visited == null)
                visited = new HashSet<ObjectID>();

            // The visited set stops the walk with a warning when the parent chain loops, for
            // example list A parented by list B, which is parented by A.
            if (visited.Contains(command.ObjectID))
            {
                Log.Warn(string.Format("Cannot get measurement of command. Cycle in object tree at {0}", command.ObjectID));
                return null;
            }

            visited.Add(command.ObjectID);
            // ReSharper disable once PossibleNullReferenceException
            var repository = command._Repository;
            // A null Parent, or one that is neither a Measurement nor a ListOfCommands, falls
            // through both checks to the final null.
            var parentCommand = repository.TryGet<Command>(command.Parent);
            var parentMeasurement = parentCommand as Measurement;
            var parentList = parentCommand as ListOfCommands;

            // measurement programs are evaluated at the end of a measurement
            if (parentMeasurement != null)
            {
                if (parentMeasurement.Program == command.ObjectID)
                {
                    return parentMeasurement;
                }

                if (parentMeasurement.Stabilize == command.ObjectID)
                {
                    return parentMeasurement;
                }

                Log.Info($"{parentMeasurement.ObjectID} is the parent of {command.ObjectID}, but not its measurement.");
                return null;
            }

            // list of commands is evaluated if they are used within measurement programs
            if (parentList != null)
            {
                // The list must actually contain the command; a Parent link without membership is
                // logged and rejected.
                if (parentList.Commands.ContainsID(command.ObjectID))
                {
                    return GetMeasurement(parentList, visited);
                }

                Log.Info($"{parentList.ObjectID} is the parent of {command.ObjectID}, but not its program.");
                return null;
            }

            // every other command will be not evaluated

            return null;
        }

        /// <summary>
        /// Checks everything Execute needs in a fixed order and throws the first failing rule's
        /// exception. Several checks also write defaults: Range becomes rangeMax, a single working
        /// point is picked automatically, and a manual bulb is created when none is set. The
        /// visited set is shared with program and stabilization validation, so a command reached
        /// twice is checked once.
        /// </summary>
        public sealed override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            if (visited.Contains(ObjectID))
                return;
            visited.Add(ObjectID);

            ValidateMetadataInput();
            ValidateMeasureInput(laboratory);
            ValidateTestFixtureInput(laboratory);
            ValidateWorkingPointInput();
            ValidatePowerInput(laboratory);
            ValidateBulb();
            ValidateProgramInput(laboratory, visited);
            // Stabilization is validated last and only when it resolves; a missing Stabilize is
            // not an error.
            var stabilize = _Repository.TryGet<Stabilize>(Stabilize);
            if (stabilize != null)
                stabilize.ValidateInput(laboratory, visited);
        }

        /// <summary>
        /// LightFunction, Customer and Project must all be set, and they are checked in that order.
        /// </summary>
        private void ValidateMetadataInput()
        {
            if (LightFunction.IsNull())
                throw new LightFunctionRequiredException(this);
            if (Customer.IsNull())
                throw new CustomerRequiredException(this);
            if (Project.IsNull())
                throw new ProjectRequiredException(this);
        }

        /// <summary>
        /// Channel must be set and available in the lab's validation context. A null Range is
        /// filled with rangeMax instead of failing. With a manual ratio base, a ratio below 0.0001
        /// is rejected, for example 0 or -1.
        /// </summary>
        private void ValidateMeasureInput(ILaboratory laboratory)
        {
            if (Channel.IsNull())
                throw new ChannelRequiredException(this);
            var validationContext = laboratory.GetValidationContext(this);
            validationContext.ValidateDeviceIsAvailable(Channel);
            if (Range.IsNull())
                Range = Datatypes.Range.rangeMax;
            if (RatioBase == RatioBaseType.Manual && ManualRatio < 0.0001)
            {
                throw new InvalidManualRatioException(this, ManualRatio);
            }
        }

        /// <summary>
        /// Applies only when Bulb resolves to a StandardBulb. A missing working point is filled in
        /// when the bulb has exactly one; otherwise the measurement is rejected. With a virtual
        /// working point, RatioBase is required: Lumen needs positive flux on both points, Ratio is
        /// rejected outright, and any other base passes.
        /// </summary>
        private void ValidateWorkingPointInput()
        {
            // if we have no bulb there is no way back. If we have a working point that we didn't expect, then we are in trouble.
            // In fact, the bulb will already be deleted by the measurement command and the edit pane will create a manual bulb
            // tomorrow when you start the program.
            if (_Repository.TryGet<StandardBulb>(Bulb) is not { } bulb)
                return;
            if (WorkingPoint.IsNull())
            {
                // Auto-selection is synchronized straight away, so later checks and the run see
                // the chosen point.
                if (bulb.workingPoints.Count == 1)
                {
                    WorkingPoint = bulb.workingPoints[0];
                    _Repository._Synchronize();
                }
                else
                {
                    throw new WorkingPointRequiredException(this, bulb.ObjectID);
                }
            }

            if (VirtualWorkingPoint.IsNull())
                return;
            
            var wp = _Repository.TryGet<WorkingPoint>(WorkingPoint);
            var virtualWorkingPoint = _Repository.TryGet<WorkingPoint>(VirtualWorkingPoint);
            if (RatioBase.IsNull())
            {
                throw new RatioBaseRequiredException(this);
            }

            if (RatioBase == RatioBaseType.Lumen)
            {
                if (wp.LuminousFlux <= 0f)
                    throw new WorkingPointFluxRequiredException(this, Bulb, WorkingPoint, RatioBase);
                if (virtualWorkingPoint.LuminousFlux <= 0f)
                    throw new WorkingPointFluxRequiredException(this, Bulb, VirtualWorkingPoint, RatioBase);
            }
            else if (RatioBase == RatioBaseType.Ratio)
            {
                throw new RatioBaseNotSupportedException(this, RatioBase);
            }
        }

        /// <summary>
        /// Skipped entirely when no Connector is set. Otherwise the connector must be available and
        /// support the SupplyMode, and Ramping must be set. Control, voltage and current, taken
        /// from the working point when one is selected, must be set and positive. Frequency is
        /// required only in alternating-current mode; for example, AC with Frequency 0 fails.
        /// </summary>
        private void ValidatePowerInput(ILaboratory laboratory)
        {
            if (Connector.IsNull())
                return;
            var validationContext = laboratory.GetValidationContext(this);
            validationContext.ValidateDeviceIsAvailable(Connector);
            if (SupplyMode.IsNull())
                throw new SupplyModeRequiredException(this);
            validationContext.ValidatePowerSupplySupportsSupplyMode(Connector, SupplyMode);
            if (Ramping.IsNull())
                throw new RampingRequiredException(this);

            var voltage = GetEffectiveVoltage();
            var current = GetEffectiveCurrent();
            var frequency = GetEffectiveFrequency();
            var control = GetEffectiveControl();
            // Only strictly positive values count as given, so a working point with voltage 0
            // fails the voltage check.
            var hasVoltage = voltage > 0;
            var hasCurrent = current > 0;
            var hasFrequency = frequency > 0;
            var frequencyExpected = SupplyMode == Datatypes.SupplyMode.AlternateCurrent;

            if (control.IsNull())
                throw new ControlRequiredException(this);
            if (!hasVoltage)
                throw new VoltageRequiredException(this);
            if (!hasCurrent)
                throw new CurrentRequiredException(this);
            if (frequencyExpected && !hasFrequency)
                throw new FrequencyRequiredException(this);
        }

        /// <summary>
        /// Makes sure a bulb exists by creating the manual bulb if needed. A StandardBulb's limits
        /// are then checked against effective current and voltage, and its SupplyMode must match
        /// the measurement's; for example, an effective current of 2.5 against a MaxCurrent of 2.0
        /// fails. An EtalonBulb must not be expired.
        /// </summary>
        private void ValidateBulb()
        {
            if (Bulb.IsNull())
            {
                // create dummy bulb, because for setup measurements it is not necessary. 
                // In future we will create a template setup measurement command, which 
                // allows us to handle situations like these.
                SetManualBulb();
                _Repository._Synchronize();
            }

            var voltage = GetEffectiveVoltage();
            var current = GetEffectiveCurrent();
            if (_Repository.TryGet<StandardBulb>(Bulb) is { } bulb)
            {
                if (current > bulb.MaxCurrent)
                    throw new MaxBulbCurrentExceededException(this, bulb.ObjectID, current, bulb.MaxCurrent);
                if (voltage > bulb.MaxVoltage)
                    throw new MaxBulbVoltageExceededException(this, bulb.ObjectID, voltage, bulb.MaxVoltage);
                if (SupplyMode != bulb.SupplyMode)
                    throw new BulbDoesNotSupportSupplyModeException(this, bulb.ObjectID, SupplyMode, bulb.SupplyMode);
            }

            if (_Repository.TryGet<EtalonBulb>(Bulb) is { } etalon)
            {
                if (etalon.IsExpired())
                    throw new EtalonBulbExpiredException(this, etalon);
            }
        }

        /// <summary>
        /// A program must resolve, a ListOfCommands must hold at least one entry, and the program's
        /// Parent must be this measurement, so a program that belongs to another object is
        /// rejected. Only then is the program validated with the shared visited set.
        /// </summary>
        private void ValidateProgramInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            var program = _Repository.TryGet<Command>(Program);
            if (program == null)
                throw new EmptyProgramException(this);
            if (program is ListOfCommands listOfCommands && listOfCommands.Commands.Count == 0)
                throw new EmptyProgramException(this);

            if (program.Parent != ObjectID)
                throw new UnsupportedHierarchyException(program);

            program.ValidateInput(laboratory, visited);
        }

        /// <summary>
        /// A moving table, when set and resolvable, must pass the context's XYZ check; otherwise
        /// nothing is checked.
        /// </summary>
        private void ValidateTestFixtureInput(ILaboratory laboratory)
        {
            if (_Repository.TryGet<MovingTable>(MovingTable) is not { } movingTable)
                return;
            var validationContext = laboratory.GetValidationContext(this);
            validationContext.ValidateXYZ(movingTable);
        }

        /// <summary>
        /// Unlike voltage, current and control, frequency never comes from the working point.
        /// </summary>
        public float GetEffectiveFrequency()
        {
            // currently, we have the frequency only on the measurement, not on the working point. Thats for legacy, because
            // we couldn't change the database description
            return Frequency;
        }

        /// <summary>
        /// Voltage of the selected working point, or the measurement's own value when none is
        /// selected or the working point cannot be loaded.
        /// </summary>
        public float GetEffectiveVoltage()
        {
            return GetValueFromMeasurementOrWorkingPoint(() => Voltage, w => w.Voltage);
        }

        /// <summary>
        /// Current follows the same rule: the working point wins whenever it can be loaded.
        /// </summary>
        public float GetEffectiveCurrent()
        {
            return GetValueFromMeasurementOrWorkingPoint(() => Current, w => w.Current);
        }

        /// <summary>
        /// Control follows the same rule, which is why ValidatePowerInput can pass with an empty
        /// measurement Control.
        /// </summary>
        public ObjectID GetEffectiveControl()
        {
            return GetValueFromMeasurementOrWorkingPoint(() => Control, w => w.Control);
        }

        /// <summary>
        /// The measurement's own value is used only when WorkingPoint is null or cannot be
        /// resolved, and the second case also logs a warning. Otherwise the working point's value
        /// wins, even when it is zero. Example: measurement Voltage 12 and working-point Voltage
        /// 13.5 give 13.5.
        /// </summary>
        private T GetValueFromMeasurementOrWorkingPoint<T>(Func<T> getFromMeasurement, Func<WorkingPoint, T> getFromWorkingPoint)
        {
            if (WorkingPoint.IsNull())
                return getFromMeasurement();

            var workingPoint = _Repository.TryGet<WorkingPoint>(WorkingPoint);
            if (workingPoint == null)
            {
                Log.Warn("Cannot get value from working point. Working point is set but no object is available.");
                return getFromMeasurement();
            }

            return getFromWorkingPoint(workingPoint);
        }

        /// <summary>
        /// A ListOfCommands yields the headers of its entries in order, and IDs whose header is
        /// missing or not a Command drop out through OfType. A single command is wrapped in a
        /// one-element array, and a missing program gives an empty array.
        /// </summary>
        public Command[] GetProgramCommands()
        {
            var program = _Repository.TryGet<Command>(Program);
            if (program == null)
                return Array.Empty<Command>();
            if (program is ListOfCommands listOfCommands)
            {
                var commands = listOfCommands.Commands.ToArray();
                var objects = commands.Select(x => _Repository.TryGetHeader<VELNENEX.Core.Object>(x));
                
                var programCommands = objects.OfType<Command>().ToArray();
                return programCommands;
            }

            return new[] {program};
        }

        /// <summary>
        /// True if any program command is a SetPower; an empty or missing program gives false.
        /// </summary>
        public bool ProgramContainsSetPower()
        {
            return GetProgramCommands().Any(x => x is SetPower);
        }

        /// <summary>
        /// Creates a plain Bulb named "Manual", owned by this measurement with the same ACL, and
        /// selects it. Both callers synchronize the repository right afterwards.
        /// </summary>
        private void SetManualBulb()
        {
            var manualBulb = _Repository.Create<Bulb>();
            manualBulb.Name = "Manual";
            manualBulb.ACL = ACL;
            manualBulb.Parent = ObjectID;
            Bulb = manualBulb.ObjectID;
        }

        /// <summary>
        /// Pattern shared by every property pair below. The _prop_ getter creates its repository
        /// property on first access with the field's Guid and caches it in the _m_prop_ field, and
        /// the setter replaces the cached property object. The plain-named property beside it reads
        /// and writes that object's Value.
        /// </summary>
        public virtual IValueProperty<string> _prop_Country
        {
            get { if (_m_prop_Country == null) _CreateProperty(_fieldID_Country, ref _m_prop_Country); return _m_prop_Country; }
            set => _m_prop_Country = value;
        }
        public string Country { get => _prop_Country.Value; set => _prop_Country.Value = value; }

        public virtual IValueProperty<string> _prop_Location
        {
            get { if (_m_prop_Location == null) _CreateProperty(_fieldID_Location, ref _m_prop_Location); return _m_prop_Location; }
            set => _m_prop_Location = value;
        }
        public string Location { get => _prop_Location.Value; set => _prop_Location.Value = value; }

        public virtual IValueProperty<string> _prop_Machine
        {
            get { if (_m_prop_Machine == null) _CreateProperty(_fieldID_Machine, ref _m_prop_Machine); return _m_prop_Machine; }
            set => _m_prop_Machine = value;
        }
        public string Machine { get => _prop_Machine.Value; set => _prop_Machine.Value = value; }

        public virtual IValueProperty<string> _prop_GonioVersion
        {
            get { if (_m_prop_GonioVersion == null) _CreateProperty(_fieldID_GonioVersion, ref _m_prop_GonioVersion); return _m_prop_GonioVersion; }
            set => _m_prop_GonioVersion = value;
        }
        public string GonioVersion { get => _prop_GonioVersion.Value; set => _prop_GonioVersion.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_LaborID
        {
            get { if (_m_prop_LaborID == null) _CreateProperty(_fieldID_LaborID, ref _m_prop_LaborID); return _m_prop_LaborID; }
            set => _m_prop_LaborID = value;
        }
        public ObjectID LaborID { get => _prop_LaborID.Value; set => _prop_LaborID.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_UserID
        {
            get { if (_m_prop_UserID == null) _CreateProperty(_fieldID_UserID, ref _m_prop_UserID); return _m_prop_UserID; }
            set => _m_prop_UserID = value;
        }
        public ObjectID UserID { get => _prop_UserID.Value; set => _prop_UserID.Value = value; }

        public virtual IValueProperty<string> _prop_UserName
        {
            get { if (_m_prop_UserName == null) _CreateProperty(_fieldID_UserName, ref _m_prop_UserName); return _m_prop_UserName; }
            set => _m_prop_UserName = value;
        }
        public string UserName { get => _prop_UserName.Value; set => _prop_UserName.Value = value; }

        public virtual IValueProperty<string> _prop_UserDate
        {
            get { if (_m_prop_UserDate == null) _CreateProperty(_fieldID_UserDate, ref _m_prop_UserDate); return _m_prop_UserDate; }
            set => _m_prop_UserDate = value;
        }
        public string UserDate { get => _prop_UserDate.Value; set => _prop_UserDate.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Customer
        {
            get { if (_m_prop_Customer == null) _CreateProperty(_fieldID_Customer, ref _m_prop_Customer); return _m_prop_Customer; }
            set => _m_prop_Customer = value;
        }
        public ObjectID Customer { get => _prop_Customer.Value; set => _prop_Customer.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_ProductType
        {
            get { if (_m_prop_ProductType == null) _CreateProperty(_fieldID_ProductType, ref _m_prop_ProductType); return _m_prop_ProductType; }
            set => _m_prop_ProductType = value;
        }
        public ObjectID ProductType { get => _prop_ProductType.Value; set => _prop_ProductType.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Project
        {
            get { if (_m_prop_Project == null) _CreateProperty(_fieldID_Project, ref _m_prop_Project); return _m_prop_Project; }
            set => _m_prop_Project = value;
        }
        public ObjectID Project { get => _prop_Project.Value; set => _prop_Project.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_SubProject
        {
            get { if (_m_prop_SubProject == null) _CreateProperty(_fieldID_SubProject, ref _m_prop_SubProject); return _m_prop_SubProject; }
            set => _m_prop_SubProject = value;
        }
        public ObjectID SubProject { get => _prop_SubProject.Value; set => _prop_SubProject.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Version
        {
            get { if (_m_prop_Version == null) _CreateProperty(_fieldID_Version, ref _m_prop_Version); return _m_prop_Version; }
            set => _m_prop_Version = value;
        }
        public ObjectID Version { get => _prop_Version.Value; set => _prop_Version.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Ambit
        {
            get { if (_m_prop_Ambit == null) _CreateProperty(_fieldID_Ambit, ref _m_prop_Ambit); return _m_prop_Ambit; }
            set => _m_prop_Ambit = value;
        }
        public ObjectID Ambit { get => _prop_Ambit.Value; set => _prop_Ambit.Value = value; }

        public virtual IValueProperty<string> _prop_PartNr
        {
            get { if (_m_prop_PartNr == null) _CreateProperty(_fieldID_PartNr, ref _m_prop_PartNr); return _m_prop_PartNr; }
            set => _m_prop_PartNr = value;
        }
        public string PartNr { get => _prop_PartNr.Value; set => _prop_PartNr.Value = value; }

        public virtual IValueProperty<string> _prop_Lens
        {
            get { if (_m_prop_Lens == null) _CreateProperty(_fieldID_Lens, ref _m_prop_Lens); return _m_prop_Lens; }
            set => _m_prop_Lens = value;
        }
        public string Lens { get => _prop_Lens.Value; set => _prop_Lens.Value = value; }

        public virtual IValueProperty<string> _prop_ApprovalMark
        {
            get { if (_m_prop_ApprovalMark == null) _CreateProperty(_fieldID_ApprovalMark, ref _m_prop_ApprovalMark); return _m_prop_ApprovalMark; }
            set => _m_prop_ApprovalMark = value;
        }
        public string ApprovalMark { get => _prop_ApprovalMark.Value; set => _prop_ApprovalMark.Value = value; }

        public virtual IValueProperty<string> _prop_Aperture
        {
            get { if (_m_prop_Aperture == null) _CreateProperty(_fieldID_Aperture, ref _m_prop_Aperture); return _m_prop_Aperture; }
            set => _m_prop_Aperture = value;
        }
        public string Aperture { get => _prop_Aperture.Value; set => _prop_Aperture.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Traffic
        {
            get { if (_m_prop_Traffic == null) _CreateProperty(_fieldID_Traffic, ref _m_prop_Traffic); return _m_prop_Traffic; }
            set => _m_prop_Traffic = value;
        }
        public ObjectID Traffic { get => _prop_Traffic.Value; set => _prop_Traffic.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Mounting
        {
            get { if (_m_prop_Mounting == null) _CreateProperty(_fieldID_Mounting, ref _m_prop_Mounting); return _m_prop_Mounting; }
            set => _m_prop_Mounting = value;
        }
        public ObjectID Mounting { get => _prop_Mounting.Value; set => _prop_Mounting.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_SampleType
        {
            get { if (_m_prop_SampleType == null) _CreateProperty(_fieldID_SampleType, ref _m_prop_SampleType); return _m_prop_SampleType; }
            set => _m_prop_SampleType = value;
        }
        public ObjectID SampleType { get => _prop_SampleType.Value; set => _prop_SampleType.Value = value; }

        public virtual IValueProperty<string> _prop_SampleIdent
        {
            get { if (_m_prop_SampleIdent == null) _CreateProperty(_fieldID_SampleIdent, ref _m_prop_SampleIdent); return _m_prop_SampleIdent; }
            set => _m_prop_SampleIdent = value;
        }
        public string SampleIdent { get => _prop_SampleIdent.Value; set => _prop_SampleIdent.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_LightFunction
        {
            get { if (_m_prop_LightFunction == null) _CreateProperty(_fieldID_LightFunction, ref _m_prop_LightFunction); return _m_prop_LightFunction; }
            set => _m_prop_LightFunction = value;
        }
        public ObjectID LightFunction { get => _prop_LightFunction.Value; set => _prop_LightFunction.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_ProgramType
        {
            get { if (_m_prop_ProgramType == null) _CreateProperty(_fieldID_ProgramType, ref _m_prop_ProgramType); return _m_prop_ProgramType; }
            set => _m_prop_ProgramType = value;
        }
        public ObjectID ProgramType { get => _prop_ProgramType.Value; set => _prop_ProgramType.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Channel
        {
            get { if (_m_prop_Channel == null) _CreateProperty(_fieldID_Channel, ref _m_prop_Channel); return _m_prop_Channel; }
            set => _m_prop_Channel = value;
        }
        /// <summary>
        /// Execute passes Channel and Range to _SetMeasureDevice. A RetrometerDevice channel makes
        /// _PrepairPower drop the bulb and the stabilization.
        /// </summary>
        public ObjectID Channel { get => _prop_Channel.Value; set => _prop_Channel.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Range
        {
            get { if (_m_prop_Range == null) _CreateProperty(_fieldID_Range, ref _m_prop_Range); return _m_prop_Range; }
            set => _m_prop_Range = value;
        }
        public ObjectID Range { get => _prop_Range.Value; set => _prop_Range.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_MovingTable
        {
            get { if (_m_prop_MovingTable == null) _CreateProperty(_fieldID_MovingTable, ref _m_prop_MovingTable); return _m_prop_MovingTable; }
            set => _m_prop_MovingTable = value;
        }
        public ObjectID MovingTable { get => _prop_MovingTable.Value; set => _prop_MovingTable.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Bulb
        {
            get { if (_m_prop_Bulb == null) _CreateProperty(_fieldID_Bulb, ref _m_prop_Bulb); return _m_prop_Bulb; }
            set => _m_prop_Bulb = value;
        }
        /// <summary>
        /// On client applications, _InitPhase2 attaches PropBulbOnValueChanged to this property's
        /// ValueChanged event. _PrepairPower may replace the ID with that of a private copy.
        /// </summary>
        public ObjectID Bulb { get => _prop_Bulb.Value; set => _prop_Bulb.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_BulbType
        {
            get { if (_m_prop_BulbType == null) _CreateProperty(_fieldID_BulbType, ref _m_prop_BulbType); return _m_prop_BulbType; }
            set => _m_prop_BulbType = value;
        }
        public ObjectID BulbType { get => _prop_BulbType.Value; set => _prop_BulbType.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_WorkingPoint
        {
            get { if (_m_prop_WorkingPoint == null) _CreateProperty(_fieldID_WorkingPoint, ref _m_prop_WorkingPoint); return _m_prop_WorkingPoint; }
            set => _m_prop_WorkingPoint = value;
        }
        /// <summary>
        /// When set, it supplies voltage, current and control to the GetEffective methods in place
        /// of the measurement's own values.
        /// </summary>
        public ObjectID WorkingPoint { get => _prop_WorkingPoint.Value; set => _prop_WorkingPoint.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_VirtualWorkingPoint
        {
            get { if (_m_prop_VirtualWorkingPoint == null) _CreateProperty(_fieldID_VirtualWorkingPoint, ref _m_prop_VirtualWorkingPoint); return _m_prop_VirtualWorkingPoint; }
            set => _m_prop_VirtualWorkingPoint = value;
        }
        public ObjectID VirtualWorkingPoint { get => _prop_VirtualWorkingPoint.Value; set => _prop_VirtualWorkingPoint.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Stabilize
        {
            get { if (_m_prop_Stabilize == null) _CreateProperty(_fieldID_Stabilize, ref _m_prop_Stabilize); return _m_prop_Stabilize; }
            set => _m_prop_Stabilize = value;
        }
        /// <summary>
        /// ID of the stabilization command. CopyStabilizationTemplate replaces a template owned by
        /// another object with a copy owned here.
        /// </summary>
        public ObjectID Stabilize { get => _prop_Stabilize.Value; set => _prop_Stabilize.Value = value; }

        public virtual IValueProperty<float> _prop_ManualRatio
        {
            get { if (_m_prop_ManualRatio == null) _CreateProperty(_fieldID_ManualRatio, ref _m_prop_ManualRatio); return _m_prop_ManualRatio; }
            set => _m_prop_ManualRatio = value;
        }
        /// <summary>
        /// Read by _func_CalcRatio and checked by ValidateMeasureInput when RatioBase is Manual.
        /// </summary>
        public float ManualRatio { get => _prop_ManualRatio.Value; set => _prop_ManualRatio.Value = value; }

        public virtual IValueProperty<float> _prop_lowerLimitAdjust
        {
            get { if (_m_prop_lowerLimitAdjust == null) _CreateProperty(_fieldID_lowerLimitAdjust, ref _m_prop_lowerLimitAdjust); return _m_prop_lowerLimitAdjust; }
            set => _m_prop_lowerLimitAdjust = value;
        }
        public float lowerLimitAdjust { get => _prop_lowerLimitAdjust.Value; set => _prop_lowerLimitAdjust.Value = value; }

        public virtual IValueProperty<float> _prop_upperLimitAdjust
        {
            get { if (_m_prop_upperLimitAdjust == null) _CreateProperty(_fieldID_upperLimitAdjust, ref _m_prop_upperLimitAdjust); return _m_prop_upperLimitAdjust; }
            set => _m_prop_upperLimitAdjust = value;
        }
        public float upperLimitAdjust { get => _prop_upperLimitAdjust.Value; set => _prop_upperLimitAdjust.Value = value; }

        public virtual IValueProperty<float> _prop_Ratio
        {
            get { if (_m_prop_Ratio == null) _CreateProperty(_fieldID_Ratio, ref _m_prop_Ratio); return _m_prop_Ratio; }
            set => _m_prop_Ratio = value;
        }
        public float Ratio { get => _prop_Ratio.Value; set => _prop_Ratio.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_RatioBase
        {
            get { if (_m_prop_RatioBase == null) _CreateProperty(_fieldID_RatioBase, ref _m_prop_RatioBase); return _m_prop_RatioBase; }
            set => _m_prop_RatioBase = value;
        }
        /// <summary>
        /// Selects how _func_CalcRatio derives its factor and which working-point checks
        /// ValidateWorkingPointInput applies.
        /// </summary>
        public ObjectID RatioBase { get => _prop_RatioBase.Value; set => _prop_RatioBase.Value = value; }

        public virtual IValueProperty<float> _prop_Current
        {
            get { if (_m_prop_Current == null) _CreateProperty(_fieldID_Current, ref _m_prop_Current); return _m_prop_Current; }
            set => _m_prop_Current = value;
        }
        public float Current { get => _prop_Current.Value; set => _prop_Current.Value = value; }

        public virtual IValueProperty<float> _prop_Voltage
        {
            get { if (_m_prop_Voltage == null) _CreateProperty(_fieldID_Voltage, ref _m_prop_Voltage); return _m_prop_Voltage; }
            set => _m_prop_Voltage = value;
        }
        public float Voltage { get => _prop_Voltage.Value; set => _prop_Voltage.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Control
        {
            get { if (_m_prop_Control == null) _CreateProperty(_fieldID_Control, ref _m_prop_Control); return _m_prop_Control; }
            set => _m_prop_Control = value;
        }
        public ObjectID Control { get => _prop_Control.Value; set => _prop_Control.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Connector
        {
            get { if (_m_prop_Connector == null) _CreateProperty(_fieldID_Connector, ref _m_prop_Connector); return _m_prop_Connector; }
            set => _m_prop_Connector = value;
        }
        /// <summary>
        /// On server applications, a change of this ID recomputes PowerMuxBits from the
        /// connection's name.
        /// </summary>
        public ObjectID Connector { get => _prop_Connector.Value; set => _prop_Connector.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Ramping
        {
            get { if (_m_prop_Ramping == null) _CreateProperty(_fieldID_Ramping, ref _m_prop_Ramping); return _m_prop_Ramping; }
            set => _m_prop_Ramping = value;
        }
        public ObjectID Ramping { get => _prop_Ramping.Value; set => _prop_Ramping.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_ColorArea
        {
            get { if (_m_prop_ColorArea == null) _CreateProperty(_fieldID_ColorArea, ref _m_prop_ColorArea); return _m_prop_ColorArea; }
            set => _m_prop_ColorArea = value;
        }
        public ObjectID ColorArea { get => _prop_ColorArea.Value; set => _prop_ColorArea.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Program
        {
            get { if (_m_prop_Program == null) _CreateProperty(_fieldID_Program, ref _m_prop_Program); return _m_prop_Program; }
            set => _m_prop_Program = value;
        }
        /// <summary>
        /// Either a single command or a ListOfCommands. Execute, validation, reporting and the
        /// imports all read through this ID.
        /// </summary>
        public ObjectID Program { get => _prop_Program.Value; set => _prop_Program.Value = value; }

        public virtual IValueProperty<string> _prop_Comment
        {
            get { if (_m_prop_Comment == null) _CreateProperty(_fieldID_Comment, ref _m_prop_Comment); return _m_prop_Comment; }
            set => _m_prop_Comment = value;
        }
        [MultiLineTextProperty]
        public string Comment { get => _prop_Comment.Value; set => _prop_Comment.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Processing
        {
            get { if (_m_prop_Processing == null) _CreateProperty(_fieldID_Processing, ref _m_prop_Processing); return _m_prop_Processing; }
            set => _m_prop_Processing = value;
        }
        /// <summary>
        /// Set to processingStandard by _Initialize. processingPermanent makes Execute repeat until
        /// an abort.
        /// </summary>
        public ObjectID Processing { get => _prop_Processing.Value; set => _prop_Processing.Value = value; }

        public virtual IValueProperty<float> _prop_GradeFactor
        {
            get { if (_m_prop_GradeFactor == null) _CreateProperty(_fieldID_GradeFactor, ref _m_prop_GradeFactor); return _m_prop_GradeFactor; }
            set => _m_prop_GradeFactor = value;
        }
        public float GradeFactor { get => _prop_GradeFactor.Value; set => _prop_GradeFactor.Value = value; }

        public virtual IValueProperty<float> _prop_InterimFactor
        {
            get { if (_m_prop_InterimFactor == null) _CreateProperty(_fieldID_InterimFactor, ref _m_prop_InterimFactor); return _m_prop_InterimFactor; }
            set => _m_prop_InterimFactor = value;
        }
        public float InterimFactor { get => _prop_InterimFactor.Value; set => _prop_InterimFactor.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_LimitAdjust
        {
            get { if (_m_prop_LimitAdjust == null) _CreateProperty(_fieldID_LimitAdjust, ref _m_prop_LimitAdjust); return _m_prop_LimitAdjust; }
            set => _m_prop_LimitAdjust = value;
        }
        public ObjectID LimitAdjust { get => _prop_LimitAdjust.Value; set => _prop_LimitAdjust.Value = value; }

        public virtual IContainerValueProperty<ObjectID> _prop_LimitExtensions
        {
            get { if (_m_prop_LimitExtensions == null) _CreateProperty(_fieldID_LimitExtensions, ref _m_prop_LimitExtensions); return _m_prop_LimitExtensions; }
            set => _m_prop_LimitExtensions = value;
        }
        /// <summary>
        /// Unlike the others, this exposes the container property itself, and its setter swaps the
        /// cached property object.
        /// </summary>
        public IContainerValueProperty<ObjectID> LimitExtensions { get => _prop_LimitExtensions; set => _prop_LimitExtensions = value; }

        public virtual IValueProperty<float> _prop_BlinkFrequency
        {
            get { if (_m_prop_BlinkFrequency == null) _CreateProperty(_fieldID_BlinkFrequency, ref _m_prop_BlinkFrequency); return _m_prop_BlinkFrequency; }
            set => _m_prop_BlinkFrequency = value;
        }
        /// <summary>
        /// Blinking is used only when this, BlinkPeriodCount and BlinkSamplePerSec are all positive
        /// and the light function allows it.
        /// </summary>
        public float BlinkFrequency { get => _prop_BlinkFrequency.Value; set => _prop_BlinkFrequency.Value = value; }

        public virtual IValueProperty<int> _prop_BlinkPeriodCount
        {
            get { if (_m_prop_BlinkPeriodCount == null) _CreateProperty(_fieldID_BlinkPeriodCount, ref _m_prop_BlinkPeriodCount); return _m_prop_BlinkPeriodCount; }
            set => _m_prop_BlinkPeriodCount = value;
        }
        public int BlinkPeriodCount { get => _prop_BlinkPeriodCount.Value; set => _prop_BlinkPeriodCount.Value = value; }

        public virtual IValueProperty<int> _prop_BlinkSamplePerSec
        {
            get { if (_m_prop_BlinkSamplePerSec == null) _CreateProperty(_fieldID_BlinkSamplePerSec, ref _m_prop_BlinkSamplePerSec); return _m_prop_BlinkSamplePerSec; }
            set => _m_prop_BlinkSamplePerSec = value;
        }
        public int BlinkSamplePerSec { get => _prop_BlinkSamplePerSec.Value; set => _prop_BlinkSamplePerSec.Value = value; }

        public virtual IValueProperty<string> _prop_DevelopmentState
        {
            get { if (_m_prop_DevelopmentState == null) _CreateProperty(_fieldID_DevelopmentState, ref _m_prop_DevelopmentState); return _m_prop_DevelopmentState; }
            set => _m_prop_DevelopmentState = value;
        }
        public string DevelopmentState { get => _prop_DevelopmentState.Value; set => _prop_DevelopmentState.Value = value; }

        public virtual IValueProperty<string> _prop_UserInfo2
        {
            get { if (_m_prop_UserInfo2 == null) _CreateProperty(_fieldID_UserInfo2, ref _m_prop_UserInfo2); return _m_prop_UserInfo2; }
            set => _m_prop_UserInfo2 = value;
        }
        public string UserInfo2 { get => _prop_UserInfo2.Value; set => _prop_UserInfo2.Value = value; }

        public virtual IValueProperty<string> _prop_UserInfo3
        {
            get { if (_m_prop_UserInfo3 == null) _CreateProperty(_fieldID_UserInfo3, ref _m_prop_UserInfo3); return _m_prop_UserInfo3; }
            set => _m_prop_UserInfo3 = value;
        }
        public string UserInfo3 { get => _prop_UserInfo3.Value; set => _prop_UserInfo3.Value = value; }

        public virtual IValueProperty<int> _prop_PowerMuxBits
        {
            get { if (_m_prop_PowerMuxBits == null) _CreateProperty(_fieldID_PowerMuxBits, ref _m_prop_PowerMuxBits); return _m_prop_PowerMuxBits; }
            set => _m_prop_PowerMuxBits = value;
        }
        /// <summary>
        /// Bit mask derived from the connector name on server applications. It is passed unchanged
        /// to _SetPower.
        /// </summary>
        public int PowerMuxBits { get => _prop_PowerMuxBits.Value; set => _prop_PowerMuxBits.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_SupplyMode
        {
            get { if (_m_prop_SupplyMode == null) _CreateProperty(_fieldID_SupplyMode, ref _m_prop_SupplyMode); return _m_prop_SupplyMode; }
            set => _m_prop_SupplyMode = value;
        }
        public ObjectID SupplyMode { get => _prop_SupplyMode.Value; set => _prop_SupplyMode.Value = value; }

        public virtual IValueProperty<float> _prop_Frequency
        {
            get { if (_m_prop_Frequency == null) _CreateProperty(_fieldID_Frequency, ref _m_prop_Frequency); return _m_prop_Frequency; }
            set => _m_prop_Frequency = value;
        }
        /// <summary>
        /// Copied from the bulb on clients and required to be positive for alternating-current
        /// supply.
        /// </summary>
        public float Frequency { get => _prop_Frequency.Value; set => _prop_Frequency.Value = value; }

        public virtual IValueProperty<float> _prop_DutyCycle
        {
            get { if (_m_prop_DutyCycle == null) _CreateProperty(_fieldID_DutyCycle, ref _m_prop_DutyCycle); return _m_prop_DutyCycle; }
            set => _m_prop_DutyCycle = value;
        }
        public float DutyCycle { get => _prop_DutyCycle.Value; set => _prop_DutyCycle.Value = value; }

        public virtual IValueProperty<ObjectID> _prop_Offset
        {
            get { if (_m_prop_Offset == null) _CreateProperty(_fieldID_Offset, ref _m_prop_Offset); return _m_prop_Offset; }
            set => _m_prop_Offset = value;
        }
        public ObjectID Offset { get => _prop_Offset.Value; set => _prop_Offset.Value = value; }

        public virtual IValueProperty<string> _prop_CableAndConnectionInformation
        {
            get { if (_m_prop_CableAndConnectionInformation == null) _CreateProperty(_fieldID_CableAndConnectionInformation, ref _m_prop_CableAndConnectionInformation); return _m_prop_CableAndConnectionInformation; }
            set => _m_prop_CableAndConnectionInformation = value;
        }
        [MultiLineTextProperty]
        public string CableAndConnectionInformation { get => _prop_CableAndConnectionInformation.Value; set => _prop_CableAndConnectionInformation.Value = value; }

        public virtual IValueProperty<string> _prop_OperatingConditions
        {
            get { if (_m_prop_OperatingConditions == null) _CreateProperty(_fieldID_OperatingConditions, ref _m_prop_OperatingConditions); return _m_prop_OperatingConditions; }
            set => _m_prop_OperatingConditions = value;
        }
        [MultiLineTextProperty]
        public string OperatingConditions { get => _prop_OperatingConditions.Value; set => _prop_OperatingConditions.Value = value; }

        public virtual IValueProperty<string> _prop_MeasureDeviceInformation
        {
            get { if (_m_prop_MeasureDeviceInformation == null) _CreateProperty(_fieldID_MeasureDeviceInformation, ref _m_prop_MeasureDeviceInformation); return _m_prop_MeasureDeviceInformation; }
            set => _m_prop_MeasureDeviceInformation = value;
        }
        [MultiLineTextProperty]
        public string MeasureDeviceInformation { get => _prop_MeasureDeviceInformation.Value; set => _prop_MeasureDeviceInformation.Value = value; }

        public virtual IValueProperty<string> _prop_AdditionalMeasurementInformation
        {
            get { if (_m_prop_AdditionalMeasurementInformation == null) _CreateProperty(_fieldID_AdditionalMeasurementInformation, ref _m_prop_AdditionalMeasurementInformation); return _m_prop_AdditionalMeasurementInformation; }
            set => _m_prop_AdditionalMeasurementInformation = value;
        }
        [MultiLineTextProperty]
        public string AdditionalMeasurementInformation { get => _prop_AdditionalMeasurementInformation.Value; set => _prop_AdditionalMeasurementInformation.Value = value; }

        /// <summary>
        /// log4net logger shared by all instances and named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fixed ObjectID for this class. The Guids below are passed to _CreateProperty to identify
        /// each property, so changing one would give its getter a different property identity.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("292a446a-677f-490f-b02c-350cec66e036");
        public static readonly Guid _fieldID_Country = new Guid("d979b52e-a44f-4299-a1dd-203d6b369131");
        public static readonly Guid _fieldID_Location = new Guid("1dbabeee-f809-49c4-8877-e7e0795179e4");
        public static readonly Guid _fieldID_Machine = new Guid("137ad394-ca4c-45e7-b564-e1da85cacfd3");
        public static readonly Guid _fieldID_GonioVersion = new Guid("aa747b85-812b-4b24-8b34-46dec90b166f");
        public static readonly Guid _fieldID_LaborID = new Guid("e730ed46-2f1d-4911-b277-02d97a8ae890");
        public static readonly Guid _fieldID_UserID = new Guid("9d6ef4de-b7e4-46f9-846b-2019d3a4de4d");
        public static readonly Guid _fieldID_UserName = new Guid("39af9836-a823-45ae-b329-210f0e9bcadd");
        public static readonly Guid _fieldID_UserDate = new Guid("2da29ec8-ca11-4b11-a196-a26e25e5390d");
        public static readonly Guid _fieldID_Customer = new Guid("86e00f5e-1dd4-43d7-82b9-4c4666a8d2f1");
        public static readonly Guid _fieldID_ProductType = new Guid("ad0d3256-660a-4499-aca0-4aa0b063d54c");
        public static readonly Guid _fieldID_Project = new Guid("f60520a3-2a14-4393-8577-59a757d7bf14");
        public static readonly Guid _fieldID_SubProject = new Guid("c3710c5f-38db-43af-9bf2-3500342d86d2");
        public static readonly Guid _fieldID_Version = new Guid("ca5ea76b-4db2-4928-9b66-2c771d4de626");
        public static readonly Guid _fieldID_Ambit = new Guid("b6d9857a-4a01-492d-a401-17ac466a28ad");
        public static readonly Guid _fieldID_PartNr = new Guid("b8531549-8e1a-4644-a8cf-848a05a69650");
        public static readonly Guid _fieldID_Lens = new Guid("8c4d8c58-c258-49de-88ae-607496bddc35");
        public static readonly Guid _fieldID_ApprovalMark = new Guid("c4eac18a-c965-4c11-a308-c5f37e2d8d54");
        public static readonly Guid _fieldID_Aperture = new Guid("8d2f7fee-e5ed-40a8-9fd0-bef7646cbe7a");
        public static readonly Guid _fieldID_Traffic = new Guid("00cf0a71-dae7-4320-8f00-577c60c9b80c");
        public static readonly Guid _fieldID_Mounting = new Guid("ec27cba3-3348-4833-b2c3-0f8d03f4f5a6");
        public static readonly Guid _fieldID_SampleType = new Guid("509c13bb-1394-4993-a578-77a05a0c90fe");
        public static readonly Guid _fieldID_SampleIdent = new Guid("38b115b6-991c-4ab6-9fba-f8ed3b42f4f9");
        public static readonly Guid _fieldID_LightFunction = new Guid("4a67c28b-708e-4b32-aa84-ccb903c3dc5d");
        public static readonly Guid _fieldID_ProgramType = new Guid("ac864793-87b6-4e61-bdc5-e5a573540c7e");
        public static readonly Guid _fieldID_Channel = new Guid("a72ff44d-2a12-4277-a012-c9768f0c5d67");
        public static readonly Guid _fieldID_Range = new Guid("187da86e-55c6-44a8-98e2-5c32ed2ee531");
        public static readonly Guid _fieldID_MovingTable = new Guid("625f3fe7-2402-49d1-957b-56baf1ffed36");
        public static readonly Guid _fieldID_Bulb = new Guid("80a6bb1e-6f34-4371-ba59-296dd8714e1e");
        public static readonly Guid _fieldID_BulbType = new Guid("db95fd4a-8c2b-4ff8-97e1-4b96065f2679");
        public static readonly Guid _fieldID_WorkingPoint = new Guid("76ce978a-c441-4b80-a485-83e838897bc8");
        public static readonly Guid _fieldID_VirtualWorkingPoint = new Guid("198a172d-539e-4ed3-9e26-378b0f2a5c4b");
        public static readonly Guid _fieldID_Stabilize = new Guid("491ec0e2-a148-4ebd-91e2-8b696d0e9c4e");
        public static readonly Guid _fieldID_ManualRatio = new Guid("14eb0978-f8ec-4186-bcdd-75844b2415cb");
        public static readonly Guid _fieldID_lowerLimitAdjust = new Guid("6551c3f4-548b-4277-b558-bc06fe7ece94");
        public static readonly Guid _fieldID_upperLimitAdjust = new Guid("52a5f3d0-1f4e-475e-b529-2c76ad04230b");
        public static readonly Guid _fieldID_Ratio = new Guid("a41b618c-d448-48c1-9c2c-9e9842d7c67e");
        public static readonly Guid _fieldID_RatioBase = new Guid("30fb822c-7b49-4375-b867-dcf5eb51c4c0");
        public static readonly Guid _fieldID_Current = new Guid("7f0bc27c-cb4b-457b-b7b5-3fa1aefc9cc7");
        public static readonly Guid _fieldID_Voltage = new Guid("a21c0bed-b1c8-43e5-acc3-64c38a827663");
        public static readonly Guid _fieldID_Control = new Guid("efce0407-772f-43f0-a40a-1654f26ba41a");
        public static readonly Guid _fieldID_Connector = new Guid("e6ec6543-22ef-40a2-b8db-3f90f6c150c0");
        public static readonly Guid _fieldID_Ramping = new Guid("65932df7-d41a-4a1c-9c5b-3bf34557ac64");
        public static readonly Guid _fieldID_ColorArea = new Guid("217de1df-032e-4475-95e2-9377acb13c1d");
        public static readonly Guid _fieldID_Program = new Guid("140e179a-d18c-4656-9bf1-786ef20bfb02");
        public static readonly Guid _fieldID_Comment = new Guid("0bbf5b9a-1bb1-444c-a47b-e0dcca60359e");
        public static readonly Guid _fieldID_Processing = new Guid("d1ebb791-aec1-4061-b5b1-fb8925e1a1d4");
        public static readonly Guid _fieldID_GradeFactor = new Guid("495a7385-7d47-4d65-af49-47978dec07b6");
        public static readonly Guid _fieldID_InterimFactor = new Guid("b0b73fbe-7967-47b2-94ca-5641a99a8099");
        public static readonly Guid _fieldID_LimitAdjust = new Guid("9e16529f-608b-4e72-abb5-9711aa043cda");
        public static readonly Guid _fieldID_LimitExtensions = new Guid("f4adef07-21d8-41fa-845e-c3cce4ad5372");
        public static readonly Guid _fieldID_BlinkFrequency = new Guid("88e9b3ca-f5ae-4cb3-8ac2-d1058394439d");
        public static readonly Guid _fieldID_BlinkPeriodCount = new Guid("e9235ab5-bd46-4f56-a302-b140870b583d");
        public static readonly Guid _fieldID_BlinkSamplePerSec = new Guid("dbf58a07-6e59-453e-b819-339cf0c7e7b2");
        public static readonly Guid _fieldID_DevelopmentState = new Guid("1714751e-70df-46d0-8cf5-35ff57a65856");
        public static readonly Guid _fieldID_UserInfo2 = new Guid("25667327-4a2a-492f-a1ae-4cecc9394778");
        public static readonly Guid _fieldID_UserInfo3 = new Guid("d65dc702-9d94-4b97-afe1-4c22e886c46c");
        public static readonly Guid _fieldID_PowerMuxBits = new Guid("18799555-8bfd-4c0e-a621-d260a88635c5");
        public static readonly Guid _fieldID_SupplyMode = new Guid("c7ce933f-d9cc-495d-bbff-29f229c223ea");
        public static readonly Guid _fieldID_Frequency = new Guid("177d2690-458a-4d2e-bc7c-4074f0e46d5d");
        public static readonly Guid _fieldID_DutyCycle = new Guid("6a8903ed-02a9-4550-8d3b-18828060a431");
        public static readonly Guid _fieldID_Offset = new Guid("cec70e65-abc6-421c-af63-ded9e9a6aedf");
        public static readonly Guid _fieldID_CableAndConnectionInformation = new Guid("1487602e-597a-444b-93a7-ade4d2c63006");
        public static readonly Guid _fieldID_OperatingConditions = new Guid("1ea6992a-7634-4e77-ae95-bcc563284150");
        public static readonly Guid _fieldID_MeasureDeviceInformation = new Guid("8b8a3eab-cc5e-487f-88fd-fb27c9b0edb4");
        public static readonly Guid _fieldID_AdditionalMeasurementInformation = new Guid("3048275f-aa94-4391-ae39-ad654344d47d");
    }

}
