namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common
{
    using TORDAVAN.UserClient.Datatypes;
    /// <summary>
    /// 2D grid formed by the given horizontal and vertical axis. Consider as a spheric coordinate system.
    /// </summary>
    public interface IGrid : INameProvider
    {
        /// <summary>
        /// Start corner of the grid; paired with To, which marks the opposite end.
        /// </summary>
        Position From
        {
            get;
        }
        Position To
        {
            get;
        }
    }
}
