/*
 * Matches two named objects by name using the rule's string comparison; a null or empty name on
 * either side never matches, not even against another empty name.
 */
using TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    public static class NameHelper
    {
        public static bool Match(INameProvider left, INameProvider right, MatchingRule rule)
        {
            if (string.IsNullOrEmpty(left.Name) || string.IsNullOrEmpty(right.Name))
            {
                return false;
            }

            return left.Name.Equals(right.Name, rule.NameComparison);
        }
    }
}
