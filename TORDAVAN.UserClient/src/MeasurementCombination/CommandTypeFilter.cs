namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// Which kinds of commands take part in a combination. Commands set and read their own flag
    /// through <see cref="ICommandTypeFilterTarget"/>. All kinds are included by default.
    /// </summary>
    public class CommandTypeFilter
    {
        public bool IncludeArea { get; set; } = true;

        public bool IncludeZone { get; set; } = true;

        public bool IncludeMaximum { get; set; } = true;

        public bool IncludePoint { get; set; } = true;

        public bool IncludeScan { get; set; } = true;

        /// <summary>
        /// True when the object is a filter target whose kind is included; objects that are no
        /// filter target are never included.
        /// </summary>
        public bool Includes(object command)
        {
            return command is ICommandTypeFilterTarget target && target.IsIncludedInTypeFilter(this);
        }
    }
}
