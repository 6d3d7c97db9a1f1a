namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common
{
    /// <summary>
    /// Data source having some user-friendly identifier.
    /// Used in some lists of selectable data.
    /// </summary>
    public interface INameProvider
    {
        /// <summary>
        /// User-friendly identifier.
        /// </summary>
        string Name
        {
            // Read-only here; implementers decide whether the name may change.
            get;
        }
    }
}
