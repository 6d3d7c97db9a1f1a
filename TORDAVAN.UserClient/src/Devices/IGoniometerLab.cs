using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Interface to be implemented for all labs with a goniometer attached
    /// </summary>
    public interface IGoniometerLab
    {
        /// <summary>
        /// get the type of the goniometer device
        /// </summary>
        Type GetGoniometerType();

        /// <summary>
        /// Provides access to the goniometer device
        /// </summary>
        IGoniometer GetGoniometer();

    }
}
