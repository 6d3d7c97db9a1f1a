namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Interface for SetDefault function in TORDAVAN.UserClient.Data.
    /// </summary>
    /// <remarks>
    /// Inspired by TORDAVAN.UserClient.Devices.GoniometerControl.ISetDefault
    /// </remarks>
    public interface ISetDefault
    {
        /// <summary>
        /// Set all default values for a complex value.
        /// </summary>
        /// <returns>true if additional memory for a new document is required</returns>
        bool _SetDefault();
    }
}
