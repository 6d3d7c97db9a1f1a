
namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    ///     Allows filtering to what kinds of commands
    ///     it is known this objects (for example batches) wants to
    ///     be excluded from the filtering processes.
    /// </summary>
    /// <remarks>
    /// One such addition is that commands derived from this class
    /// can make it possible to filter out some kinds of commands from command selections.
    /// 
    /// IsIncludedInTypeFilter and IncludeTypeInFilter
    /// are used combine option selection (filter them out) and selecting them as suitable
    /// for the batches.
    ///
    /// Batch and child items with selected option in filter are shown. Others are hidden.
    /// </remarks>
    public interface ICommandTypeFilterTarget
    {
        /// <summary>
        /// Gets its flag about having selected the given filter option
        /// - if commands raising this event having target derived from this interface 
        /// will or will not show on the list of commands to add to batches.
        /// </summary>
        bool IsIncludedInTypeFilter(CommandTypeFilter filter);

        /// <summary>
        /// Sets its flag about the being included into the filtering options - for
        /// example
        /// if commands raising this event having target derived from this interface 
        /// will or will not show on the list of commands to add to batches.
        /// </summary>
        void IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded = true);
    }

}
