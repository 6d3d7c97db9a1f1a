namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// One finding of a CanConvert check: a text, the rating it leads to and, where the check
    /// compared resolutions, the horizontal and vertical comparison results.
    /// </summary>
    public class MatchMessage
    {
        public string Message { get; }
        public MatchRatings MatchRating { get; }
        public ResolutionCompareResults HorizontalResolution { get; }
        public ResolutionCompareResults VerticalResolution { get; }

        public MatchMessage(string message, MatchRatings rating,
            ResolutionCompareResults horizontalResolution = ResolutionCompareResults.Unknown,
            ResolutionCompareResults verticalResolution = ResolutionCompareResults.Unknown)
        {
            Message = message;
            MatchRating = rating;
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
        }

        public override string ToString()
        {
            return $"{MatchRating}: {Message}";
        }
    }
}
