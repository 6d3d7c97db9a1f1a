using System;
using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// A photometric system of planes (CIE 121 / EN 13032-1). Directions are given in the
    /// luminaire frame: x to the right, y up, z along the optical axis (towards the wall).
    /// Angles are in degrees and come as (azimuth = plane angle, polar = angle within the plane).
    /// </summary>
    public interface ISystemOfPlanes
    {
        /// <summary>
        /// (azimuth, polar) of a direction vector in degrees.
        /// </summary>
        Tuple<double, double> GetAngles(Vector<double> direction);

        /// <summary>
        /// Unit direction vector for (azimuth, polar) in degrees.
        /// </summary>
        Vector<double> GetVector(double azimuth, double polar);

        /// <summary>
        /// Direction vector for (azimuth, polar) in degrees with the length distance * scale.
        /// </summary>
        Vector<double> GetVector(double azimuth, double polar, double distance, double scale);
    }
}
