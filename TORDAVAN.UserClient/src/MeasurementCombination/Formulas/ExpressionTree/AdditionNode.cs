/*
 * Represents binary addition in the formula expression tree. It reports operator status and
 * precedence to the parser, derives its kind from its two children, evaluates scalar or
 * measurement sums, and renders itself for each string mode. Both sides must be of the same kind,
 * so a scalar plus a measurement is rejected both in GetKind and in Evaluate.
 */
using System;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
	public class AdditionNode : Node
	{
		public override int OperatorPrecedence
		{
			get
			{
				return 1;
			}
		}

		public override bool IsOperator
		{
			get
			{
				return true;
			}
		}

		protected override bool NodeEquals(Node other)
		{
			return other is AdditionNode;
		}

		/// <summary>
		/// Both children must share a kind, and that kind becomes the sum's kind: Scalar + Scalar
		/// gives Scalar, while Scalar + Measurement gives NotSupported, or a NodeKindException
		/// carrying this node when throwWhenNotSupported is set.
		/// </summary>
		protected override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
		{
			if (kindsOfChildren[0] == kindsOfChildren[1])
			{
				return kindsOfChildren[0];
			}

			if (throwWhenNotSupported)
			{
				throw new NodeKindException(NodeKindError.AdditionOfMixedKinds, this);
			}

			return NodeKind.NotSupported;
		}

		internal override double EvaluateAsScalar()
		{
			this.ThrowIfNotScalar();
			this.ThrowIfWrongChildCount(2);

			return Children[0].EvaluateAsScalar() + Children[1].EvaluateAsScalar();
		}

		/// <summary>
		/// Scalar sums are computed directly and need no context. Measurement sums are handed,
		/// together with the context, to the shared binary measurement routine as an Addition.
		/// </summary>
		internal override object Evaluate(CombinationContext context)
		{
			this.ThrowIfWrongChildCount(2);

			var leftKind = Children[0].GetKind();
			var rightKind = Children[1].GetKind();

			bool isScalarScalar = leftKind == NodeKind.Scalar && rightKind == NodeKind.Scalar;
			bool isMeasurementMeasurement = leftKind == NodeKind.Measurement && rightKind == NodeKind.Measurement;

			if (isScalarScalar)
			{
				return EvaluateAsScalar();
			}
			else if (isMeasurementMeasurement)
			{
				return EvaluateBinaryMeasurementOperation(BinaryOperation.Addition, context);
			}
			else
			{
				throw new InvalidExpressionTreeException("Invalid operand kinds for addition");
			}
		}

		protected override string NodeToString(StringMode mode, IFormatProvider formatProvider)
		{
			switch (mode)
			{
				case StringMode.Verbatim:
				case StringMode.Pretty:
					return " + ";
				case StringMode.Verbose:
					return "ADD";
				default:
					throw new ArgumentOutOfRangeException(nameof(mode));
			}
		}
	}
}
