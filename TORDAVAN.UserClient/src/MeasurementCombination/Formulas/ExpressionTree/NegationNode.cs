/*
 * Unary minus in the expression tree. Its kind is simply the kind of its single child, so both
 * scalars and measurements can be negated. Evaluate either negates the scalar value or calls
 * CombinerResult.Negate on the evaluated measurement.
 */
using System;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    public class NegationNode : Node
    {
        /// <summary>
        /// The highest precedence of the operators shown: above 2 for multiplication and division
        /// and 1 for subtraction.
        /// </summary>
        public override int OperatorPrecedence => 3;
        public override bool IsOperator => true;

        protected sealed override bool NodeEquals(Node other) => other is NegationNode;

        /// <summary>
        /// Passes the operand's kind through unchanged, so this rule never throws a
        /// NodeKindException of its own.
        /// </summary>
        protected sealed override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
        {
            return kindsOfChildren[0];
        }

        internal override double EvaluateAsScalar()
        {
            ThrowIfNotScalar();
            ThrowIfWrongChildCount(1);
            return -Children[0].EvaluateAsScalar();
        }

        /// <summary>
        /// Unlike the other operators, it does not check the operand kind itself;
        /// EvaluateAsMeasurement performs the measurement check.
        /// </summary>
        CombinerResult EvaluateNegatedMeasurement(CombinationContext context)
        {
            ThrowIfWrongChildCount(1);
            var measurmentNode = Children[0];
            var measurement = measurmentNode.EvaluateAsMeasurement(context);
            return measurement.Negate(context);
        }

        internal sealed override object Evaluate(CombinationContext context)
        {
            ThrowIfWrongChildCount(1);

            var childKind = Children[0].GetKind();

            if (childKind == NodeKind.Scalar)
            {
                return EvaluateAsScalar();
            }
            if (childKind == NodeKind.Measurement)
            {
                return EvaluateNegatedMeasurement(context);
            }
            throw new InvalidExpressionTreeException(
                "Invalid operand kind for negation");
        }

        protected sealed override string NodeToString(StringMode mode, IFormatProvider formatProvider)
        {
            switch (mode)
            {
                // Pretty and Verbatim use the minus sign U+2212 rather than a hyphen. A negation
                // that is itself an operand is always bracketed by the parent.
                case StringMode.Pretty: return "\u2212";
                case StringMode.Verbatim: return "\u2212";
                case StringMode.Verbose: return "NEG";
            }
            throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }
}
