/*
 * Reads the X inclination of a device reached through the bus library. Connecting takes the
 * measuring device from the link's bus address, copies its type name, serial number and version,
 * and starts sampling with spans of 100 ms and 350 ms. GetData then polls the samples that this
 * sampling collects.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using ZALDEDEX.Quantities;
using Wyler.WyBus;

namespace ZALDEDEX.IO.Wyler
{
    /// <summary>
    /// Clinotronic S gesamt implementiert - immer via Bus / DLL
    /// </summary>
    public sealed class ClinotronicS : Device<ResponseData<Angle>, IWYDLL, ITEXT>
    {
        /// <summary>
        /// Dividing by this converts radians to degrees, so 0.5 becomes 28.6479.
        /// </summary>
        private const double pi_180 = Math.PI / 180.0;

        public ClinotronicS()
        {
            Manufacturer = "Wyler";
            GetDataDelay = 110;
        }

        protected override void OnAfterConnect(IWYDLL adapter)
        {
            WyBusMeasuringDevice dev = ((LinkBus<IWYDLL, WYDLLAddress>)Link).Address.WyBusMeasuringDevice;
            base.OnAfterConnect(adapter);

            Model = dev.DeviceTypeName;
            SerialNumber = dev.SerialNumber;
            Version = dev.Version;

            WYDLL.WyBus.StartSampling(WyBusValueType.InclinationX, TimeSpan.FromMilliseconds(100),
                TimeSpan.FromMilliseconds(350), new[] {dev});
        }

        protected override void GetData(IWYDLL adapter, ResponseData<Angle> data)
        {
            WyBusMeasuringDevice dev = ((LinkBus<IWYDLL, WYDLLAddress>)Link).Address.WyBusMeasuringDevice;
            List<WyBusValue> angles;
            int tried = 1;
            do
            {
                // Only the newest sample is used; an empty list means none has arrived yet.
                angles = dev.GetSampledAngles();
                if (angles.Count > 0)
                {
                    data.SetData(Angle.New<degree>(angles[angles.Count - 1].Value / pi_180));
                    if (tried > 1)
                        Log.Warn($"Got sampled angle from {GetType().Name} after {tried} attempts.");
                    return;
                }

                Thread.Sleep(10); // data not (yet) available, try again
                tried++;
            } while (adapter.ReadTimeout == Timeout.Infinite || data.Duration < adapter.ReadTimeout);

            string msg = "Can't get sampled angles from " + GetType().Name;
            Log.Error(msg);
            throw new TimeoutException(msg);
        }

        protected override void GetData(ITEXT adapter, ResponseData<Angle> data)
        {
            data.SetData(Angle.Parse(adapter.ReadLine()));
        }
    }
}
