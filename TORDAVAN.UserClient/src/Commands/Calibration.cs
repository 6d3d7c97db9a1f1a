/*
 * Calibrates a measuring device's flux factor as one command step. Execute resolves the parent
 * Measurement's bulb, working point and stabilization objects through the repository and stops
 * early if any is missing or stabilization has not completed. It then measures illuminance and
 * stores the working point's luminous flux divided by that reading on the device. Reset re-flags
 * the parent measurement for calibration.
 */
using System.Reflection;
using System.Collections.Generic;
using log4net;
using VELNENEX.Core;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using CommandState = TORDAVAN.UserClient.Datatypes.CommandState;
using TORDAVAN.UserClient.Data;

namespace TORDAVAN.UserClient.Commands
{
    public class Calibration : Command
    {
        #region Construction

        public Calibration(IComplexProperty parent) : base(parent) { }

        #endregion
        #region Properties

        public const string _ClassIDString = "baa8e33b-905b-47f8-a58f-e063ad0627d5";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("baa8e33b-905b-47f8-a58f-e063ad0627d5");
        #endregion


        #region ProtectedMethods

        public override ObjectID Execute(ILaboratory labor)
        {
            // A laboratory that is not a measurement yields csError without StartExecuting being
            // called.
            if (!(labor is ILaborMeasurement measurement))
            {
                return CommandState.csError;
            }

            // If StartExecuting declines, control falls through to the final StopExecuting with
            // nothing measured.
            if (StartExecuting(measurement))
            {
                var meas = _FindParent<Measurement>();
                if (meas == null)
                {
                    return StopExecuting(labor);
                }
                // The bulb is only checked for presence; its value is not used further.
                EtalonBulb bulb = _Repository.TryGetObject(meas.Bulb)?.ObjectValue as EtalonBulb;
                if (bulb == null)
                {
                    return StopExecuting(labor);
                }
                WorkingPoint workPoint = _Repository.TryGetObject(meas.WorkingPoint)?.ObjectValue as WorkingPoint;
                if (workPoint == null)
                {
                    return StopExecuting(labor);
                }
                Stabilize stab = _Repository.TryGetObject(meas.Stabilize)?.ObjectValue as Stabilize;
                if (stab == null)
                {
                    return StopExecuting(labor);
                }
                if (!stab.StabilizeCompleted)
                {
                    return StopExecuting(labor);
                }
                IMeasureDevice dev = _Repository.TryGetObject(measurement.MeasureDevice)?.ObjectValue as IMeasureDevice;
                ResultValue res = dev?._MeasureLux(measurement) as ResultValue;
                // The threshold keeps the division below away from zero or negative readings. For
                // example, a flux of 1000 over E = 500 gives a coefficient of 2. A null result or
                // a tiny E leaves the state unchanged.
                if (res != null && 1e-10 < res.E)
                {
                    float CalibrationCoeff = workPoint.LuminousFlux / res.E;
                    // dev is non-null here, because res could only come from it.
                    if (!dev._SaveFluxCalibrationFactor(CalibrationCoeff))
                    {
                        return StopExecuting(labor);
                    }
                    // This is the only path that marks the command done.
                    m_ExecuteState = CommandState.csDone;
                }
            }

            return StopExecuting(labor);
        }

        public override void Reset(HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);
            // установка DoCalibration для корректного завершения (запуска) базовой команды
            var meas = this._FindParent<Measurement>();
            // Without a parent measurement, only the base reset takes effect.
            if (meas == null)
            {
                return;
            }
            meas.DoCalibration = true;
        }
        #endregion

    }
}
