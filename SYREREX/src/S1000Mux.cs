using System;
using ZALDEDEX.IO.ELVIFEN;

namespace SYREREX
{
    /// <summary>
    /// The S1000 multiplexer
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDevice), typeof(IS1000Mux))]
    [System.Runtime.InteropServices.Guid("614AEA60-9EF6-4DC2-8ADC-32927A15F774")]
    public sealed class S1000Mux : Device, IS1000Mux
    {
        #region Internal Properties

        /// <summary>
        /// Typed view of the base device; it throws InvalidCastException if ELVIFEN42Device is not an
        /// S1000Mux.
        /// </summary>
        internal ZALDEDEX.IO.ELVIFEN.S1000Mux _S1000Mux
        {
            get
            {
                return (ZALDEDEX.IO.ELVIFEN.S1000Mux)ELVIFEN42Device;
            }
        }

        #endregion Internal Properties

        #region Constructors

        /// <summary>
        /// Internal so that only code inside this library can wrap an existing multiplexer.
        /// </summary>
        internal S1000Mux(ZALDEDEX.IO.ELVIFEN.S1000Mux s1000Mux)
        {
            ELVIFEN42Device = s1000Mux;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public S1000Mux() : this(new ZALDEDEX.IO.ELVIFEN.S1000Mux())
        {
        }

        #endregion Constructors

        /// <summary>
        /// int Channel
        /// </summary>
        public int Channel
        {
            // Write-only: there is no getter, so COM clients cannot read the current channel back
            // from this wrapper.
            set
            {
                _S1000Mux.Channel = value;
            }
        }

        /// <summary>
        /// int Group
        /// </summary>
        public int Group
        {
            // Write-only like Channel; any range check happens in the wrapped device.
            set
            {
                _S1000Mux.Group = value;
            }
        }

        /// <summary>
        /// Input
        /// </summary>
        public int Input
        {
            // Write-only; the input actually used is reported back through S1000MuxReading.Input.
            set
            {
                _S1000Mux.Input = value;
            }
        }

        /// <summary>
        /// int Range
        /// </summary>
        public int Range
        {
            // Write-only; the meaning of the int value is defined by the wrapped device.
            set
            {
                _S1000Mux.Range = value;
            }
        }

        /// <summary>
        /// void EnableFrontpanelControls()
        /// </summary>
        public void EnableFrontpanelControls()
        {
            // Passed straight through to the device; nothing here tracks whether the front panel
            // is enabled.
            _S1000Mux.EnableFrontpanelControls();
        }
    }

}
