using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.GOCL
{
    public interface IComputeDSHV
    {
        /// <summary>
        /// photometer is a plain VELNENEX.Core.Object, so its type is unchecked at compile time.
        /// </summary>
        double ComputeLuminousIntensity(double illuminance, double h, double v, VELNENEX.Core.Object photometer);
    }
}
