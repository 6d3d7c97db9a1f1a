/*
 * Internal signal from the node kind checks. GetKind implementations throw it with the
 * NodeKindError and the node at fault, and OperandKindException wraps it; its own message is
 * empty.
 */
using TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    internal class NodeKindException : FormulaException
    {
        internal NodeKindException(NodeKindError nodeKindError, Node node)
            : base("")
        {
            NodeKindError = nodeKindError;
            Node = node;
        }

        internal NodeKindError NodeKindError { get; private set; }
        internal Node Node { get; private set; }
    }
}
