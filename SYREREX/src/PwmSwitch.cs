/*
 * Exposes a ZALDEDEX.IO.ELVIFEN.PwmSwitch to COM clients. The device is kept in ELVIFEN42Device,
 * and frequency and duty cycle settings are forwarded to it.
 */
using System;
using ZALDEDEX.IO.ELVIFEN;

namespace SYREREX
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients see only the listed interfaces, not an
    /// automatically generated class interface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IAOBase), typeof(IDevice), typeof(IPwmSwitch))]
    [System.Runtime.InteropServices.Guid("14E2D858-991D-43DE-B53B-2640595F35BD")]
    public class PwmSwitch : Device, IPwmSwitch
    {
        internal PwmSwitch(ZALDEDEX.IO.ELVIFEN.PwmSwitch pwmSwitch)
        {
            ELVIFEN42Device = pwmSwitch;
        }

        /// <summary>
        /// The version string goes to the device constructor, and the public default constructor
        /// passes "V2.0".
        /// </summary>
        internal PwmSwitch(string version) : this(new ZALDEDEX.IO.ELVIFEN.PwmSwitch(version))
        {
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PwmSwitch() : this("V2.0")
        {
        }

        /// <summary>
        /// Casts the base device on each call, so it throws InvalidCastException if ELVIFEN42Device was
        /// replaced with another type.
        /// </summary>
        public void SetFrequency(float frequency)
        {
            ((ZALDEDEX.IO.ELVIFEN.PwmSwitch)ELVIFEN42Device).SetFrequency(frequency);
        }

        /// <summary>
        /// Casts on every call like SetFrequency and passes the value on unchanged; any range rule
        /// lies with the wrapped device.
        /// </summary>
        public void SetDutyCycle(float dutyCycle)
        {
            ((ZALDEDEX.IO.ELVIFEN.PwmSwitch)ELVIFEN42Device).SetDutyCycle(dutyCycle);
        }
    }
}
