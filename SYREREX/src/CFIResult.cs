/*
 * Presents a color fidelity result from Tools.Lighting.Colorimetry.ColorFidelity to COM clients as
 * read-only properties. The wrapped result is kept in m_WrappedObject, and each getter casts it
 * back and returns the matching value on every call. The object therefore mirrors whatever the
 * wrapped result holds.
 */
using ZALDEDEX.Logging;
using System;
using Tools.Lighting.Colorimetry;
using Tools.Lighting.Colorimetry.ColorFidelity;
using Tools.Lighting.Colorimetry.ColorSpaces;

namespace SYREREX
{
    /// <summary>
    /// Color fidelity result
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(ICFIResult))]
    [System.Runtime.InteropServices.Guid("61CEF783-142D-4EEC-B32B-6E16541E0192")]
    public sealed class CFIResult : AOBase, ICFIResult
    {
        /// <summary>
        /// Cast on every read, so it throws InvalidCastException if m_WrappedObject holds another
        /// type.
        /// </summary>
        internal Tools.Lighting.Colorimetry.ColorFidelity.CFIResult _CFIResult
        {
            get
            {
                return (Tools.Lighting.Colorimetry.ColorFidelity.CFIResult)m_WrappedObject;
            }
            set
            {
                m_WrappedObject = value;
            }
        }

        private CFIResult()
        {

        }

        /// <summary>
        /// Internal, so code in the assembly hands results to COM clients rather than the clients
        /// creating them.
        /// </summary>
        internal CFIResult(Tools.Lighting.Colorimetry.ColorFidelity.CFIResult CFIResult)
        {
            _CFIResult = CFIResult;
        }

        /// <summary>
        /// The bin properties pair with per-item ones: DeltaA with BinDeltaA, DeltaB with BinDeltaB
        /// and Rfi with BinRfi. All are taken from the same wrapped result.
        /// </summary>
        public float[] BinDeltaA
        {
            get
            {
                return _CFIResult.BinDeltaA;
            }
        }

        public float[] BinDeltaB
        {
            get
            {
                return _CFIResult.BinDeltaB;
            }
        }

        public float[] BinRfi
        {
            get
            {
                return _CFIResult.BinRfi;
            }
        }

        public float[] DeltaA
        {
            get
            {
                return _CFIResult.DeltaA;
            }
        }

        public float[] DeltaB
        {
            get

            {
                return _CFIResult.DeltaB;
            }
        }

        public float Rf
        {
            get
            {
                return _CFIResult.Rf;
            }
        }

        public float[] Rfi
        {
            get
            {
                return _CFIResult.Rfi;
            }
        }

        public float Rg
        {
            get
            {
                return _CFIResult.Rg;
            }
        }
    }
}
