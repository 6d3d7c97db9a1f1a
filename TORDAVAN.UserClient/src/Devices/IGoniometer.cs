namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Interface to be implemented for all goniometer devices (for the goniomter-illuminance meter combination)
    /// </summary>
    public interface IGoniometer
    {
        /// <summary>
        /// Gives the goniometer's current angular position
        /// </summary>
        /// <returns>an array where [0] is horizontal angle and [1] is vertical angle</returns>
        float[] GetCurrentAngularPosition();
    }
}
