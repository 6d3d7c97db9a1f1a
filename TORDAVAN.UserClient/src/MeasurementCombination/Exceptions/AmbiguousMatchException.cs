/*
 * Signals that a command matched two commands of the other measurement; it keeps the ambiguous
 * command and both candidates, and has no inner exception.
 */
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class AmbiguousMatchException : CombinationException
    {
        /// <summary>
        /// The constructor is internal, so only code in the same assembly can raise this.
        /// </summary>
        internal AmbiguousMatchException(MeasureCommand ambiguousMatch, MeasureCommand match1, MeasureCommand match2)
            : base("Ambiguous match found while matching commands of two measurements.", null)
        {
            AmbiguousMatch = ambiguousMatch;
            Match1 = match1;
            Match2 = match2;
        }

        public MeasureCommand AmbiguousMatch { get; set; }
        public MeasureCommand Match1 { get; set; }
        public MeasureCommand Match2 { get; set; }
    }
}
