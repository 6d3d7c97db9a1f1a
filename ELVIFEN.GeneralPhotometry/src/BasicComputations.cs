using System;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Photometric distance law.
    /// </summary>
    public static class BasicComputations
    {
        /// <summary>
        /// Illuminance in lx from the intensity I (cd) at the distance d (m) with the angle of
        /// incidence to the surface normal in degrees: E = I cos(angle) / d².
        /// </summary>
        public static double EfromI(double intensity, double distance, double incidenceangledeg)
        {
            return intensity * Math.Cos(incidenceangledeg * Math.PI / 180.0) / (distance * distance);
        }
    }
}
