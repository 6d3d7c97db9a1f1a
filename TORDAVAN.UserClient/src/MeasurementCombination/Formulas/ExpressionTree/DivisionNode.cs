/*
 * Division operator in the formula expression tree. GetKind decides which operand kinds are
 * allowed: a measurement divided by a measurement or by a scalar gives a measurement, two scalars
 * give a scalar, and a scalar divided by a measurement is rejected. Evaluate reads the children's
 * kinds and picks one of three paths: scalar arithmetic, the shared pairwise measurement
 * combination in Node, or scaling a measurement by the divisor's reciprocal. A divisor close to
 * zero raises DivisionByZeroTermException.
 */
using System;

using Tools.Math;

using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    public class DivisionNode : Node
    {
        public override int OperatorPrecedence => 2;
        public override bool IsOperator => true;

        protected sealed override bool NodeEquals(Node other) => other is DivisionNode;

        /// <summary>
        /// Index 0 is the dividend and index 1 the divisor; both kinds were already computed by
        /// Node.GetKind. An unsupported pair throws ScalarDividedByMeasurement only when
        /// throwWhenNotSupported is set, and otherwise returns NotSupported.
        /// </summary>
        protected sealed override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
        {
            var dividendKind = kindsOfChildren[0];
            var divisorKind = kindsOfChildren[1];
            if (dividendKind == NodeKind.Measurement && divisorKind == NodeKind.Measurement)
            {
                return NodeKind.Measurement;
            }
            if (dividendKind == NodeKind.Measurement && divisorKind == NodeKind.Scalar)
                return NodeKind.Measurement;
            else if (dividendKind == NodeKind.Scalar && divisorKind == NodeKind.Scalar)
                return NodeKind.Scalar;
            else
            {
                if (throwWhenNotSupported)
                    throw new NodeKindException(NodeKindError.ScalarDividedByMeasurement, this);

                return NodeKind.NotSupported;
            }
        }

        internal override double EvaluateAsScalar()
        {
            ThrowIfNotScalar();
            ThrowIfWrongChildCount(2);
            var dividend = Children[0].EvaluateAsScalar();
            var divisor = Children[1].EvaluateAsScalar();

            // The divisor is compared to zero with a 1E-8 tolerance rather than exactly, so a tiny
            // but nonzero divisor is also reported as a zero term.
            if (DoubleComparer.IsZeroOrSimilar(divisor, 1E-8))
            {
                throw new DivisionByZeroTermException(this, divisor);
            }

            return dividend / divisor;
        }

        /// <summary>
        /// Handles measurement ÷ scalar by multiplying the measurement by the reciprocal, which
        /// reuses CombinerResult.Multiply. For example, dividing by 4 multiplies by 0.25.
        /// </summary>
        CombinerResult EvaluateScaledMeasurement(CombinationContext context)
        {
            ThrowIfWrongChildCount(2);
            var measurementNode = Children[0];
            var scalarNode = Children[1];

            measurementNode.ThrowIfNotMeasurement();
            scalarNode.ThrowIfNotScalar();

            var measurement = measurementNode.EvaluateAsMeasurement(context);

            var scalarValue = scalarNode.EvaluateAsScalar();
            if (DoubleComparer.IsZeroOrSimilar(scalarValue, 1E-8))
            {
                throw new DivisionByZeroTermException(this, scalarValue);
            }
            // The reciprocal is computed as a double and cast to float for the Multiply call.
            var reciprocal = 1.0 / scalarValue;
            return measurement.Multiply((float)reciprocal, context);
        }

        /// <summary>
        /// Dispatches on the children's kinds at evaluation time. GetKind() does not throw here, so
        /// a NotSupported subtree matches none of the three cases and ends in
        /// InvalidExpressionTreeException.
        /// </summary>
        internal sealed override object Evaluate(CombinationContext context)
        {
            ThrowIfWrongChildCount(2);

            var leftKind = Children[0].GetKind();
            var rightKind = Children[1].GetKind();

            var bothScalars = leftKind == NodeKind.Scalar
                && rightKind == NodeKind.Scalar;
            var bothMeasurements = leftKind == NodeKind.Measurement
                && rightKind == NodeKind.Measurement;
            var leftMeasurementRightScalar = leftKind == NodeKind.Measurement
                && rightKind == NodeKind.Scalar;

            if (bothScalars)
            {

                return EvaluateAsScalar();
            }
            if (bothMeasurements)
            {
                return EvaluateBinaryMeasurementOperation(
                    BinaryOperation.Division, context);
            }
            if (leftMeasurementRightScalar)
            {
                return EvaluateScaledMeasurement(context);
            }

            throw new InvalidExpressionTreeException(
                "Invalid operand kinds for division");
        }

        /// <summary>
        /// Pretty and Verbatim both use the division sign, and Verbose uses DIV, so A÷B prints as
        /// DIV(VAR0; VAR1).
        /// </summary>
        protected sealed override string NodeToString(StringMode mode, IFormatProvider formatProvider)
        {
            switch (mode)
            {
                case StringMode.Pretty: return "\u00F7";
                case StringMode.Verbatim: return "\u00F7";
                case StringMode.Verbose: return "DIV";
            }
            throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }
}
