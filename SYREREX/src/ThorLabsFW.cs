/*
 * Exposes a ZALDEDEX.IO.ThorLabs.ThorLabsFW filter wheel to COM clients. The device is held in the
 * base ELVIFEN42Device field. Every property casts it through _ThorLabsFW and reads or writes the
 * matching device property directly, with no checks or caching in this wrapper.
 */
using System;
using ZALDEDEX.IO.ThorLabs;

namespace SYREREX
{
    /// <summary>
    /// The ThorLabs filter wheel
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDevice), typeof(IThorLabsFW))]
    [System.Runtime.InteropServices.Guid("F965E27D-FB35-4201-826F-A94DF789A48A")]
    public class ThorLabsFW : Device, IThorLabsFW
    {
        #region Internal Properties

        internal ZALDEDEX.IO.ThorLabs.ThorLabsFW _ThorLabsFW
        {
            get {
                // Cast on every access, so it throws InvalidCastException if ELVIFEN42Device now
                // holds another type.
                return (ZALDEDEX.IO.ThorLabs.ThorLabsFW)ELVIFEN42Device;
            }
        }

        #endregion Internal Properties

        #region Constructors

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal ThorLabsFW(ZALDEDEX.IO.ThorLabs.ThorLabsFW thorLabsFW)
        {
            // Both constructors end here, and the public one supplies a new ThorLabsFW.
            ELVIFEN42Device = thorLabsFW;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ThorLabsFW() : this(new ZALDEDEX.IO.ThorLabs.ThorLabsFW())
        {
        }

        #endregion Constructors

        /// <summary>
        /// int Baudrate
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _ThorLabsFW.BaudRate;
            }

            set
            {
                // Written through unchanged; this wrapper does not check the value.
                _ThorLabsFW.BaudRate = value;
            }
        }


        /// <summary>
        /// StepperCount
        /// </summary>
        public int StepperCount
        {
            get
            {
                return _ThorLabsFW.StepperCount;
            }

            set
            {
                _ThorLabsFW.StepperCount = value;
            }
        }

        /// <summary>
        /// StepperPosition
        /// </summary>
        public int StepperPosition
        {
            get
            {
                return _ThorLabsFW.StepperPosition;
            }

            set
            {
                // Written through unchanged and not checked against StepperCount here, so any
                // range rule lies with the wrapped device.
                _ThorLabsFW.StepperPosition = value;
            }
        }
        
    }

}
