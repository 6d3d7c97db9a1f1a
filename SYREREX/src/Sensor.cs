/*
 * Base COM sensor over a ZALDEDEX device. It rejects non-sensor types when constructed and reads
 * an OpenCircuit value through reflection.
 */
using System;
using System.Runtime.InteropServices;
using ZALDEDEX.IO;
using ZALDEDEX;
using ZALDEDEX.IO.ELVIFEN;
using log4net;
using System.Reflection;
using ZALDEDEX.Quantities;
using System.Windows.Forms;

namespace SYREREX
{
    /// <summary>
    /// Base class for all sensors
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IAOBase), typeof(IDevice), typeof(ISensor))]
    [Guid("E61CCB9A-C806-44C2-8DB4-B919E4DC32BA")]
    public class Sensor : Device, ISensor
    {
        /// <summary>
        /// Negates OpenCircuit: 1 becomes -1 and 0 stays 0.
        /// </summary>
        [Obsolete("Use (inverse!) OpenCircuit property")]
        public short SensorConnected { get { return (short)(OpenCircuit * -1); } }

        protected Sensor() : base() { }

        internal Sensor(ZALDEDEX.IO.IDevice device) 
        {
            // Checked before assigning, so an object is never built around a non-sensor device.
            if (!ZALDEDEX.IO.Device.IsSensor(device.GetType())) throw new ArgumentException("Wrong/illegal sensor type");
            ELVIFEN42Device = device;
        }

        /// <summary>
        /// The string is first parsed into a device, which then goes through the same sensor check.
        /// </summary>
        internal Sensor(string nameAndOpts) : this(ZALDEDEX.IO.Device.Parse(nameAndOpts)) { }

        public short OpenCircuit
        {
            get
            {
                short oc = 0;
                // Read through reflection because OpenCircuit is not part of IDevice. A missing
                // property, or a value that is not a boxed short (an int, for example), is caught
                // and gives 0.
                try { oc = (short)ELVIFEN42Device.GetType().GetProperty("OpenCircuit").GetValue(ELVIFEN42Device, null); }
                catch (Exception) { }
                return oc;
            }
        }
    }
}
