/*
 * Wraps a ZALDEDEX.IO.ELVIFEN.I1000SD sensor for COM clients and exposes the two channels of its
 * latest data. Unlike the L1009, MarCator1075R and TFIndustrialDual020mA wrappers, it stores the
 * device in m_WrappedObject rather than in ELVIFEN42Device.
 */
using System;
using ZALDEDEX.IO.ELVIFEN;
using ZALDEDEX.Quantities;

namespace SYREREX
{
    /// <summary>
    /// The I1000SD photocurrent sensor
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(II1000SD))]
    [System.Runtime.InteropServices.Guid("E2992121-EE74-4281-858C-1C9990B19C5E")]
    public class I1000SD : Sensor, II1000SD
    {
        #region Internal Properties

        /// <summary>
        /// Typed view of m_WrappedObject; it throws InvalidCastException if another object was
        /// stored there.
        /// </summary>
        internal ZALDEDEX.IO.ELVIFEN.I1000SD ZALDEDEX_I1000SD
        {
            get
            {
                return (ZALDEDEX.IO.ELVIFEN.I1000SD)m_WrappedObject;
            }
            set
            {
                m_WrappedObject = value;
            }
        }

        #endregion Internal Properties

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public I1000SD()
        {
            // The public parameterless constructor is what lets COM clients create the sensor, and
            // it always starts with a new device object.
            ZALDEDEX_I1000SD = new ZALDEDEX.IO.ELVIFEN.I1000SD();
        }

        #endregion Constructors

        /// <summary>
        /// Retrieve last measurement from sensor channel A
        /// </summary>
        public double LastA
        {
            get
            {
                // Reads LastDataGeneric on each call. The cast throws InvalidCastException if that
                // object is not an I1000SD.Data, and a null last data gives
                // NullReferenceException.
                return (double)((ZALDEDEX.IO.ELVIFEN.I1000SD.Data)ZALDEDEX_I1000SD.LastDataGeneric).ChannelA;
            }
        }

        /// <summary>
        /// Retrieve last measurement from sensor channel B
        /// </summary>
        public double LastB
        {
            get
            {
                // Follows the same path as LastA but reads ChannelB of the last data object.
                return (double)((ZALDEDEX.IO.ELVIFEN.I1000SD.Data)ZALDEDEX_I1000SD.LastDataGeneric).ChannelB;
            }
        }
    }
}
