/*
 * Syntax error for a formula whose tree has a kind other than measurement, such as a scalar. The
 * position is fixed at 0 and the resulting NodeKind is kept.
 */
using TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class ResultIsNoMeasurementException : SyntaxErrorException
    {
        internal ResultIsNoMeasurementException(string formula, NodeKind resultKind)
            : base(formula, 0,
                string.Format("The formula result is not a measurement, but a {0}", resultKind))
        {
            ResultKind = resultKind;
        }

        public NodeKind ResultKind { get; private set; }
    }
}
