/*
 * Subtraction operator in the expression tree. Both operands must have the same kind, which also
 * becomes the result kind, so a scalar minus a measurement is rejected. Two scalars are subtracted
 * directly, while two measurements are combined pair by pair through
 * Node.EvaluateBinaryMeasurementOperation.
 */
using System;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    public class SubtractionNode : Node
    {
        /// <summary>
        /// Lowest precedence, so a subtraction under a multiplication is bracketed, as in A×(B −
        /// C).
        /// </summary>
        public override int OperatorPrecedence => 1;
        public override bool IsOperator => true;

        protected sealed override bool NodeEquals(Node other) => other is SubtractionNode;

        /// <summary>
        /// Equal kinds pass through, so Measurement − Measurement is a Measurement. Any mix throws
        /// SubtractionOfMixedKinds when requested and otherwise returns NotSupported.
        /// </summary>
        protected sealed override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
        {
            if (kindsOfChildren[0] == kindsOfChildren[1])
                return kindsOfChildren[0];

            if (throwWhenNotSupported)
                throw new NodeKindException(NodeKindError.SubtractionOfMixedKinds, this);

            return NodeKind.NotSupported;
        }

        internal override double EvaluateAsScalar() 
        {
            ThrowIfNotScalar();
            ThrowIfWrongChildCount(2);
            return Children[0].EvaluateAsScalar() - Children[1].EvaluateAsScalar();
        }

        /// <summary>
        /// Mirrors GetKind: matching scalar or measurement pairs are evaluated, and anything else,
        /// including a NotSupported subtree, throws InvalidExpressionTreeException.
        /// </summary>
        internal sealed override object Evaluate(CombinationContext context)
        {
            ThrowIfWrongChildCount(2);

            var leftKind = Children[0].GetKind();
            var rightKind = Children[1].GetKind();

            var bothScalars = leftKind == NodeKind.Scalar && rightKind == NodeKind.Scalar;
            var bothMeasurements = leftKind == NodeKind.Measurement && rightKind == NodeKind.Measurement;

            if (bothScalars)
            {

                return EvaluateAsScalar();
            }
            if (bothMeasurements)
            {
                return EvaluateBinaryMeasurementOperation(
                    BinaryOperation.Subtraction, context);
            }

            throw new InvalidExpressionTreeException(
                "Invalid operand kinds for subtraction");
        }

        protected sealed override string NodeToString(StringMode mode, IFormatProvider formatProvider)
        {
            switch (mode)
            {
                // Pretty and Verbatim surround the minus sign U+2212 with spaces, giving A − B;
                // Verbose uses SUB.
                case StringMode.Pretty: return " − ";
                case StringMode.Verbatim: return " − ";
                case StringMode.Verbose: return "SUB";
            }
            throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }
}
