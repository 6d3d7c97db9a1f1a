/*
 * Syntax error reporting that an operator cannot take the kinds of its operands. It copies the
 * NodeKindError out of the wrapped NodeKindException into both the message and KindErrror.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class OperandKindException : SyntaxErrorException
    {
        internal OperandKindException(string formula, int position, NodeKindException innerException)
            : base(formula, position,
                   string.Format("Operator at position {0} cannot be assigned to its operands: {1}",
                    position, innerException.NodeKindError),
                   innerException)
        {
            KindErrror = innerException.NodeKindError;
        }

        public NodeKindError KindErrror { get; private set; }
    }
}
