/*
 * Temperature sensor built from a type string that reads the current temperature as a number and
 * maps failures to error codes.
 */
using System;
using System.Runtime.InteropServices;
using ZALDEDEX.IO;
using ZALDEDEX;
using ZALDEDEX.Quantities;
using ZALDEDEX.DevCom;
using ZALDEDEX.DevCom.Bluetooth;

using ZALDEDEX.WinForms.TypeSelect;
using ZALDEDEX.IO.ELVIFEN;
using System.Windows.Forms;
using ZALDEDEX.IO.ELVIFEN.Sensor;
using Tools.Lighting;
using ZALDEDEX.CIE.Photometry;
using System.Net.Sockets;
using log4net;
using ZALDEDEX.Quantities.SI;

namespace SYREREX
{
    /// <summary>
    /// Class representing a temperature sensor (or an IDevice). For time being, it is a subclass of Sensor.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(ITemperatureSensor))]
    [Guid("55210A54-9F9A-43A7-A3A0-75F6AC536016")]
    public class TemperatureSensor : Sensor, ITemperatureSensor
    {
        /// <summary>
        /// typeName goes through Sensor's string constructor, where it is parsed and checked to be
        /// a sensor.
        /// </summary>
        public TemperatureSensor(string typeName) : base(typeName)
        {
            if (!ZALDEDEX.IO.Device.IsSensor(ELVIFEN42Device.GetType())) throw new ArgumentException(typeName + " is not a temperature sensor or IMeasureDevice");
        }

        /// <summary>
        /// Returns the temperatur in °C of a temperatur sensor
        /// </summary>
        /// <returns></returns>
        public double GetTemperature()
        {
            // Fetches fresh data via IComponent.GetDataGeneric and returns the Value of its
            // Quantity. Timeouts map to DeviceTimeout. Socket errors and every other failure map
            // to DeviceSocket, the latter with the type appended, for example
            // "...[System.InvalidCastException]".
            try { return ((ZALDEDEX.Quantities.Quantity)((ZALDEDEX.IO.IComponent)ELVIFEN42Device).GetDataGeneric().DataObj).Value; }
            catch (System.TimeoutException ex) { ThrowException(ex.Message, ErrCode.DeviceTimeout); }
            catch (System.Net.Sockets.SocketException ex) { ThrowException(ex.Message, ErrCode.DeviceSocket); }
            catch (System.Exception ex) { ThrowException(ex.Message + "[" + ex.GetType().FullName + "]", ErrCode.DeviceSocket); }
            // Needed as a return path after the catch blocks; ThrowException throws, so it does
            // not return normally.
            return 0;
        }
    }
}
