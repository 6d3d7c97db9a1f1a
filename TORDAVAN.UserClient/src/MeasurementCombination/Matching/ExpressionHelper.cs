/*
 * Compares two expressions by their text; two null or empty texts count as equal, and a null
 * wrapper on either side gives false.
 */
using VELNENEX.Core.Expression;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    public static class ExpressionHelper
    {
        public static bool Match<T>(ExpressionValue<T> expressionValue1, ExpressionValue<T> expressionValue2)
        {
            if (expressionValue1 == null || expressionValue2 == null)
            {
                return false;
            }

            return Match(expressionValue1.Expression, expressionValue2.Expression);
        }

        public static bool Match(string expression1, string expression2)
        {
            // Null and empty are treated alike; otherwise the texts must be equal by ordinal
            // string equality, so null against a non-empty text differs.
            if (string.IsNullOrEmpty(expression1) && string.IsNullOrEmpty(expression2))
            {
                return true;
            }
            return expression1 == expression2;
        }
    }
}
