namespace TORDAVAN.UserClient.VirtualGoniometer
{
    public enum MatchRatings
    {
        /// <summary>
        /// Default value, so an unset rating reads as Unknown.
        /// </summary>
        Unknown,
        Ignored,
        /// <summary>
        /// Command can work with area or range, but has not been implemented for that situation.
        /// </summary>
        NotImplemented,
        NotInRange,
        InRange,
        InsufficientResolution,
        SufficientResolution,
        Exact,

        /// <summary>
        /// Fixed at 10, apart from the ordered ratings above.
        /// </summary>
        MetaCommand = 10
    }

    public enum ResolutionCompareResults
    {
        /// <summary>
        /// Value 1 is unused; Higher starts at 2.
        /// </summary>
        Unknown,

        [System.ComponentModel.Description("the target has HIGHER resolution relative to source")]
        Higher = 2,
        [System.ComponentModel.Description("the target has HIGHER resolution relative to source AND is a integer multiple of the source resolution")]
        HigherAndMatching = 3,
        /// <summary>
        /// SlightlyHigher and Equal share the value 4, so they compare equal and converting 4 back
        /// to a name cannot tell them apart.
        /// </summary>
        SlightlyHigher = 4,
        [System.ComponentModel.Description("the resolutions are equal and the grids are NOT shifted to one another")]
        Equal = 4,
        /// <summary>
        /// The boundary the callers test against: values above it mean the target is coarser than
        /// the source, so the source has enough resolution.
        /// </summary>
        SundsRight = 4,
        /// <summary>
        /// SlightlyLower shares no value but follows Equal, so larger values mean lower target
        /// resolution.
        /// </summary>
        SlightlyLower = 5,
        [System.ComponentModel.Description("the target has LOWER resolution relative to source AND is a integer multiple of the source resolution")]
        LowerAndMatching = 6,
        [System.ComponentModel.Description("the target has LOWER resolution relative to source")]
        Lower = 7
    }
}
