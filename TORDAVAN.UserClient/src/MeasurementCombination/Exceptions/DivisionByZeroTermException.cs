/*
 * Signals that a formula divides by a scalar term whose value counts as zero. It keeps the
 * offending expression-tree node and the divisor value, and passes no inner exception.
 */
using TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class DivisionByZeroTermException : CombinationException
    {
        internal DivisionByZeroTermException(Node node, double divisorValue)
            : base("The given formula contains a division by a scalar 0 term.",
                  null)
        {
            Node = node;
            DivisorValue = divisorValue;
        }

        public Node Node { get; private set; }
        public double DivisorValue { get; private set; }
    }
}
