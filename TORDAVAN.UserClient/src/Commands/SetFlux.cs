/*
 * Drives a lamp toward a target luminous flux by repeatedly setting the power, waiting, measuring
 * lumens and scaling the controlled quantity, which is voltage or current, up or down. Execute
 * takes its starting set point from the parent Measurement, or from the bulb's stored working
 * point when the bulb is a StandardBulb. It then loops until the flux is within FluxAccuracy, the
 * command is aborted, the results diverge too often, or the measured power stops following the
 * requested changes. After a successful run with a StandardBulb, a new working point holding the
 * reached values is appended to the bulb.
 */
using System;

namespace TORDAVAN.UserClient.Commands
{
    using log4net;
    using TORDAVAN.General;
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using VELNENEX.Core;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;

    public class SetFlux : Command
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region ClassID

        public new const string _ClassIDString = "877b0bf5-ec00-45c5-9a32-afec972d16a4";
        public static readonly new ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion
        #region Constructor

        public SetFlux(IComplexProperty parent) :
            base(parent)
        {
        }

        #endregion

        /// <summary>
        /// After each power setting the loop waits 3000 ms, polling in 100 ms steps so that an
        /// abort is noticed within about one step.
        /// </summary>
        private const int WaitAfterPowerSetMsecs = 3000;
        private const int WaitStepMsecs = 100;
        /// <summary>
        /// maxWorseCount is how many bad iterations (a direction flip or a growing error) are
        /// tolerated; maxPowerCount is how many times the measured power may lag the request;
        /// maxProcent caps each relative step at 10 %.
        /// </summary>
        private const int maxWorseCount = 5;
        private const int maxPowerCount = 3;
        private const float maxProcent = 0.1f;

        public override ObjectID Execute(ILaboratory labor)
        {
            ILaborMeasurement lab = labor as ILaborMeasurement;
            // Only a laboratory that implements ILaborMeasurement can run this command; any other
            // returns csError without StartExecuting or StopExecuting being called.
            if (lab == null) return CommandState.csError;

            if (StartExecuting(lab))
            {
                Measurement parent = _FindParent<Measurement>();
                // Without an enclosing Measurement there are no power parameters, so execution
                // stops before any power is set.
                if (parent == null) return StopExecuting(lab);

                float current = parent.Current;
                float voltage = parent.Voltage;
                ObjectID control = parent.Control;

                Bulb bulb = _Repository.TryGetObject(parent.Bulb)?.ObjectValue as Bulb;

                // For a StandardBulb, the working point replaces the Measurement's current,
                // voltage and control, but only when that working point resolves.
                if (bulb is StandardBulb)
                {
                    WorkingPoint wp = _Repository.TryGetObject(parent.WorkingPoint)?.ObjectValue as WorkingPoint;
                    if (wp != null)
                    {
                        current = wp.Current;
                        voltage = wp.Voltage;
                        control = wp.Control;
                    }
                }

                IMeasureDevice measureDevice = _Repository.TryGetObject(lab.MeasureDevice)?.ObjectValue as IMeasureDevice;

                // The control mode decides whether voltage or current is adjusted; PowerAccuracy
                // is then used as the smallest step for that quantity.
                bool bIsVoltageControl = control == SwitchCurrentVoltage.sllVoltage;
                float PowerAccuracy = lab._GetPowerAccuracy(bIsVoltageControl);
                // lastFlux, lastPower and lastOtherPower use -1 to mean "no previous valid
                // measurement", and LastChangeDirection uses 0 for the same.
                int LastChangeDirection = 0;
                float lastFlux = -1;
                int worseCount = 0;
                float actFlux = 0;
                float lastPower = -1;
                float lastOtherPower = -1;
                int equalPowerCounter = 0;

                Stopwatch sw = new Stopwatch();
                while (true)
                {
                    // Abort is checked around each hardware call and during the wait, so the loop
                    // can leave between any two steps.
                    if (lab._AbortCommand()) break;

                    // Every iteration sends the complete power setting again with the current set
                    // point, and then switches the power on.
                    lab._SetPower(parent.Bulb, ObjectID.Null, parent.Connector, parent.PowerMuxBits, parent.Ramping, control, 
                        current, voltage, parent.SupplyMode, parent.Frequency, parent.DutyCycle);

                    if (lab._AbortCommand()) break;

                    lab._SetPowerON();

                    sw.Restart();
                    while (sw.ElapsedMilliseconds < WaitAfterPowerSetMsecs)
                    {
                        Thread.Sleep(WaitStepMsecs);
                        // This break only leaves the wait loop; the check after it leaves the
                        // outer loop.
                        if (lab._AbortCommand()) break;
                    }
                    sw.Stop();
                    if (lab._AbortCommand()) break;

                    // When there is no device, the result is not a ResultValue, or the flux is not
                    // above 1e-10, nothing is updated and the next iteration sets the same power
                    // again.
                    ResultValue value = measureDevice?._MeasureLumen(lab) as ResultValue;
                    if (value != null)
                    {
                        if (1e-10 < value.E)
                        {
                            actFlux = value.E;
                            lab._GetActualPower(out float pcurr, out float pvolt, out float ppow);
                            Log.Info($"{pcurr} A  {pvolt} V : {actFlux} lm");

                            float lastCheckPower, lastCheckOtherPower;

                            if (bIsVoltageControl)
                            {
                                lastCheckPower = pvolt;
                                lastCheckOtherPower = voltage;
                            }
                            else
                            {
                                lastCheckPower = pcurr;
                                lastCheckOtherPower = current;
                            }

                            // From the second valid measurement on, a measured change smaller than
                            // half the requested change counts as a stall, e.g. requested
                            // 10.0→11.0 V while measured 10.0→10.3 V (0.3 < 0.5). The counter is
                            // never reset, so three stalls in total abort the run with csNotDone.
                            if (0 < lastOtherPower)
                            {
                                float powerChange = Math.Abs(lastPower - lastCheckPower);
                                float otherpowerChange = Math.Abs(lastOtherPower - lastCheckOtherPower);
                                if (powerChange < otherpowerChange / 2)
                                {
                                    equalPowerCounter++;
                                    if (maxPowerCount <= equalPowerCounter)
                                    {
                                        Log.Warn($"Process of setting luminous flux will be aborted due to not changing power values");
                                        m_ExecuteState = CommandState.csNotDone;
                                        break;
                                    }
                                }
                            }
                            lastPower = lastCheckPower;
                            lastOtherPower = lastCheckOtherPower;

                            // A positive delta means the flux is below the target, so the power
                            // must rise; a delta of exactly 0 is also treated as direction +1.
                            float delta = FluxTarget - actFlux;
                            int lumensChangeDirection;
                            if (delta < 0)
                            {
                                lumensChangeDirection = -1;
                            }
                            else lumensChangeDirection = 1;

                            float deltaLumens = Math.Abs(delta);

                            if (deltaLumens <= FluxAccuracy)
                            {
                                m_ExecuteState = CommandState.csDone;
                                break;
                            }
                            // An iteration is bad when the needed direction flipped or the
                            // absolute error grew. worseCount is never reset, so five bad
                            // iterations in total abort the run, not five in a row.
                            bool bBadResult = LastChangeDirection != 0 && LastChangeDirection != lumensChangeDirection;
                            if (0 < lastFlux)
                            {
                                if (lastFlux < deltaLumens) bBadResult = true;
                            }

                            if (bBadResult)
                            {
                                worseCount++;
                                if (maxWorseCount <= worseCount)
                                {
                                    Log.Warn($"Process of setting luminous flux will be aborted due to diverging results");
                                    m_ExecuteState = CommandState.csNotDone;
                                    break;
                                }
                            }

                            LastChangeDirection = lumensChangeDirection;
                            lastFlux = deltaLumens;

                            // The step factor is 1 + (delta/target)·0.1, capped at ±0.1. For a
                            // target of 1000 lm and 800 lm measured: 0.2·0.1 = 0.02, so 12 V
                            // becomes 12.24 V. For 3000 lm measured: -2·0.1 = -0.2, which is
                            // capped to -0.1, giving a factor of 0.9.
                            float relChange = delta / FluxTarget * maxProcent;
                            if (maxProcent < Math.Abs(relChange)) relChange = maxProcent * lumensChangeDirection;
                            relChange++;
                            float newVoltage = voltage;
                            float newCurrent = current;
                            if (bIsVoltageControl)
                            {
                                newVoltage *= relChange;
                                // When the scaled step is no larger than PowerAccuracy, a step of
                                // exactly PowerAccuracy is forced in the needed direction, so the
                                // set point always moves.
                                if (Math.Abs(voltage - newVoltage) <= PowerAccuracy)
                                    newVoltage = voltage + PowerAccuracy * lumensChangeDirection;

                                voltage = newVoltage;
                            }
                            else
                            {
                                newCurrent *= relChange;
                                if (Math.Abs(current - newCurrent) <= PowerAccuracy)
                                    newCurrent = current + PowerAccuracy * lumensChangeDirection;

                                current = newCurrent;
                            }
                        }
                    }


                }

                // Only a completed run on a StandardBulb records a working point. It holds the
                // bulb's actual current and voltage, the last measured flux and the control mode,
                // is named after the current date and time, and shares the bulb's ACL.
                if (bulb is StandardBulb && m_ExecuteState == CommandState.csDone)
                {
                    WorkingPoint wp = bulb._Repository.Create<WorkingPoint>();
                    if (wp != null)
                    {
                        wp.Current = bulb.actualCurrent;
                        wp.Voltage = bulb.actualVoltage;
                        wp.LuminousFlux = actFlux;
                        wp.Control = control;
                        wp.Name = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                        wp.ACL = bulb.ACL;
                        bulb.workingPoints.Append(wp);
                    }
                }
            }
            // m_ExecuteState is csDone or csNotDone when the loop decided the outcome; after an
            // abort it keeps whatever value it had before.
            return StopExecuting(labor);
        }

        #region Opt_FluxAccuracy

        /// <summary>Notify when Opt_FluxAccuracy is changed.</summary>
        public static readonly Guid _fieldID_FluxAccuracy = new Guid("790050b7-1c4e-40cb-bfeb-146a73eb9955");
        /// <summary>
        /// The property object is created on first access through _CreateProperty with the field
        /// ID; the setter replaces the property object itself, not its value.
        /// </summary>
        public virtual IValueProperty<System.Single> _prop_FluxAccuracy
        {
            get
            {
                if (_m_prop_FluxAccuracy == null) this._CreateProperty(_fieldID_FluxAccuracy, ref this._m_prop_FluxAccuracy);
                return _m_prop_FluxAccuracy;
            }
            set { _m_prop_FluxAccuracy = value; }
        }
        private VELNENEX.Core.IValueProperty<System.Single> _m_prop_FluxAccuracy;
        /// <summary>
        /// This is the allowed absolute deviation between the measured flux and FluxTarget, in the
        /// same unit as the measured value.
        /// </summary>
        public System.Single FluxAccuracy
        {
            get { return _prop_FluxAccuracy.Value; }
            set { _prop_FluxAccuracy.Value = value; }
        }

        #endregion // Opt_FluxAccuracy

        #region Opt_FluxTarget

        /// <summary>Notify when Opt_FluxTarget is changed.</summary>
        public static readonly Guid _fieldID_FluxTarget = new Guid("fa2a491d-5a84-467f-8211-35ae9edf96fb");
        public virtual IValueProperty<System.Single> _prop_FluxTarget
        {
            get
            {
                if (_m_prop_FluxTarget == null) this._CreateProperty(_fieldID_FluxTarget, ref this._m_prop_FluxTarget);
                return _m_prop_FluxTarget;
            }
            set { _m_prop_FluxTarget = value; }
        }
        private VELNENEX.Core.IValueProperty<System.Single> _m_prop_FluxTarget;
        /// <summary>
        /// This is the flux the loop aims for; it is also the divisor in the relative step
        /// calculation.
        /// </summary>
        public System.Single FluxTarget
        {
            get { return _prop_FluxTarget.Value; }
            set { _prop_FluxTarget.Value = value; }
        }

        #endregion // Opt_FluxTarget

    }

}
