/*
 * Decides whether a grid command matches another command under a MatchingRule. It runs a type
 * check, a name check and a range check in that order and stops at the first that fails. The name
 * and range checks apply only when the rule's GridMatchingRule asks for them; otherwise they pass.
 */
using System;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common;
using Tools.Math;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    static class GridHelper
    {
        public static bool Match(IGrid left, MeasureCommand right, MatchingRule rule)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }
            // A right-hand command that is not a grid never matches, while null arguments throw
            // instead of returning false.
            return right is IGrid && Match(left, (IGrid)right, rule);
        }

        private static bool Match(IGrid left, IGrid right, MatchingRule rule)
        {
            return MatchByType(left, right, rule)
                   && MatchByName(left, right, rule)
                   && MatchByRange(left, right, rule);
        }

        /// <summary>
        /// TypeMatchMatrix yields true for runtime type pairs that have no entry in either order.
        /// </summary>
        private static bool MatchByType(IGrid left, IGrid right, MatchingRule rule)
        {
            var typeMatchMatrix = new TypeMatchMatrix(rule);
            return typeMatchMatrix[left, right];
        }

        private static bool MatchByName(IGrid left, IGrid right, MatchingRule rule)
        {
            var gridMatchingRule = rule.GridMatchingRule;
            if (gridMatchingRule == RangeMatchingRule.ByName || gridMatchingRule == RangeMatchingRule.ByNameAndRange)
            {
                return NameHelper.Match(left, right, rule);
            }
            return true;
        }

        private static bool MatchByRange(IGrid left, IGrid right, MatchingRule rule)
        {
            var gridMatchingRule = rule.GridMatchingRule;
            if (gridMatchingRule == RangeMatchingRule.ByRange || gridMatchingRule == RangeMatchingRule.ByNameAndRange)
            {
                return MatchByRange(left, right, rule.PositionEpsilon);
            }
            return true;
        }

        /// <summary>
        /// Both the horizontal and the vertical range must agree within epsilon. The helper is
        /// called with its full namespace because inside this class the plain name GridHelper
        /// refers to this class.
        /// </summary>
        private static bool MatchByRange(IGrid grid1, IGrid grid2, float epsilon)
        {
            FloatInterval horizontalRange1 = CombinedData.Common.GridHelper.GetHorizontalRange(grid1);
            FloatInterval horizontalRange2 = CombinedData.Common.GridHelper.GetHorizontalRange(grid2);
            FloatInterval verticalRange1 = CombinedData.Common.GridHelper.GetVerticalRange(grid1);
            FloatInterval verticalRange2 = CombinedData.Common.GridHelper.GetVerticalRange(grid2);
            return horizontalRange1.IsEqualOrSimilarTo(horizontalRange2, epsilon)
                   && verticalRange1.IsEqualOrSimilarTo(verticalRange2, epsilon);
        }
    }
}
