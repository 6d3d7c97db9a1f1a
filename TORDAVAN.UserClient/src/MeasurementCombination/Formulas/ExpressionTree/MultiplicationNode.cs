/*
 * Multiplication operator in the expression tree. A scalar times a measurement, in either order,
 * is a measurement, two scalars give a scalar, and two measurements are not supported. Evaluate
 * checks the children's kinds and either multiplies two scalars or scales the measurement operand
 * with CombinerResult.Multiply. Unlike subtraction and division, it never uses the pairwise
 * measurement combination.
 */
using System;
using System.Linq;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    public class MultiplicationNode : Node
    {
        public override int OperatorPrecedence => 2;
        public override bool IsOperator => true;

        protected sealed override bool NodeEquals(Node other) => other is MultiplicationNode;

        /// <summary>
        /// The checks work over the whole children array. With one scalar and one measurement, both
        /// hasNumber and hasMeasurement are true and the result is a measurement. Two measurements
        /// match neither rule and are rejected with MultiplicationOfTwoMeasurements when throwing
        /// is requested.
        /// </summary>
        protected sealed override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
        {
            var hasNumber = kindsOfChildren.Any(kind => kind == NodeKind.Scalar);
            var hasMeasurement = kindsOfChildren.Any(kind => kind == NodeKind.Measurement);
            var allNumbers = kindsOfChildren.All(kind => kind == NodeKind.Scalar);
            var allMeasurements = kindsOfChildren.All(kind => kind == NodeKind.Measurement);

            if (hasNumber & hasMeasurement)
            {
                return NodeKind.Measurement;
            }
            if (allNumbers)
            {
                return NodeKind.Scalar;
            }
            if (throwWhenNotSupported)
                throw new NodeKindException(NodeKindError.MultiplicationOfTwoMeasurements, this);

            return NodeKind.NotSupported;
        }

        internal override double EvaluateAsScalar()
        {
            ThrowIfNotScalar();
            ThrowIfWrongChildCount(2);
            return Children[0].EvaluateAsScalar() * Children[1].EvaluateAsScalar();
        }


        /// <summary>
        /// scalarIsLeft selects which child is the factor, so 2×A and A×2 reach the same Multiply
        /// call. The factor is evaluated as a double and cast to float.
        /// </summary>
        CombinerResult EvaluateScaledMeasurement(bool scalarIsLeft, CombinationContext context)
        {
            ThrowIfWrongChildCount(2);
            var firstChild = Children[0];
            var secondChild = Children[1];
            var scalarChild = scalarIsLeft ? firstChild : secondChild;
            var measurementChild = scalarIsLeft ? secondChild : firstChild;

            scalarChild.ThrowIfNotScalar();
            measurementChild.ThrowIfNotMeasurement();

            var factor = scalarChild.EvaluateAsScalar();
            var measurement = measurementChild.EvaluateAsMeasurement(context);

            return measurement.Multiply((float)factor, context);
        }

        /// <summary>
        /// Mirrors GetKind. Two scalars go to EvaluateAsScalar, a mixed pair goes to
        /// EvaluateScaledMeasurement, and anything else, including two measurements, throws.
        /// </summary>
        internal sealed override object Evaluate(CombinationContext context)
        {
            ThrowIfWrongChildCount(2);

            var leftKind = Children[0].GetKind();
            var rightKind = Children[1].GetKind();

            var bothScalars = leftKind == NodeKind.Scalar && rightKind == NodeKind.Scalar;
            var leftScalarRightMeasurement = leftKind == NodeKind.Scalar && rightKind == NodeKind.Measurement;
            var leftMeasurementRightScalar = leftKind == NodeKind.Measurement && rightKind == NodeKind.Scalar;
            // True for either mixed order; leftScalarRightMeasurement then tells
            // EvaluateScaledMeasurement which side holds the scalar.
            var result = leftScalarRightMeasurement || leftMeasurementRightScalar;

            if (bothScalars)
            {

                return EvaluateAsScalar();
            }

            if (result)
            {
                return EvaluateScaledMeasurement(
                    scalarIsLeft: leftScalarRightMeasurement, context);
            }

            throw new InvalidExpressionTreeException(
                "Invalid operand kinds for multiplication");
        }

        /// <summary>
        /// Multiplication sign in Pretty and Verbatim, MUL in Verbose.
        /// </summary>
        protected sealed override string NodeToString(StringMode mode, IFormatProvider formatProvider)
        {
            switch (mode)
            {
                case StringMode.Pretty: return "\u00D7";
                case StringMode.Verbatim: return "\u00D7";
                case StringMode.Verbose: return "MUL";
            }
            throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }
}
