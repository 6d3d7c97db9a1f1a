/*
 * Holds a CIE XYZ tristimulus value in its own readonly field rather than in m_WrappedObject. It
 * exposes the three components and a color temperature calculation to COM clients.
 */
using ZALDEDEX.Logging;
using System;
using Tools.Lighting.Colorimetry;
using Tools.Lighting.Colorimetry.ColorSpaces;

namespace SYREREX
{
    /// <summary>
    /// CIE XYZ tristimulus vector
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(ICIEXYZVector))]
    [System.Runtime.InteropServices.Guid("ED488354-5DA8-44C5-B92B-8E7EA3E136AB")]
    public sealed class CIEXYZVector : AOBase, ICIEXYZVector
    {
        internal readonly CIEXYZ _ciexyz_vector;

        /// <summary>
        /// This public parameterless constructor is what lets COM clients create an instance; the
        /// value is whatever new CIEXYZ() produces.
        /// </summary>
        public CIEXYZVector()
        {
            _ciexyz_vector = new CIEXYZ();
        }

        internal CIEXYZVector(double cieX, double cieY, double cieZ)
        {
            _ciexyz_vector = new CIEXYZ(cieX, cieY, cieZ);
        }

        /// <summary>
        /// Keeps the given CIEXYZ as is; the readonly field cannot be replaced after construction.
        /// </summary>
        internal CIEXYZVector(CIEXYZ ciexyz)
        {
            _ciexyz_vector = ciexyz;
        }

        public double CIEX
        {
            get
            {
                return _ciexyz_vector.CIEX;
            }
        }

        public double CIEY
        {
            get
            {
                return _ciexyz_vector.CIEY;
            }
        }

        public double CIEZ
        {
            get
            {
                return _ciexyz_vector.CIEZ;
            }
        }

        /// <summary>
        /// Both bounds are passed through unchanged, and CIEXYZ.CalculateCCT applies whatever range
        /// they set.
        /// </summary>
        public double CalculateCCT(int startTemperature, int endTemperature)
        {
            return _ciexyz_vector.CalculateCCT(startTemperature, endTemperature);
        }
    }
}
