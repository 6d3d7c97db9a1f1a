/*
 * Leaf node holding a literal double. Its kind is always Scalar, it evaluates to its own value and
 * accepts no children, and it prints the value through the given format provider.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
	public class NumberNode : Node
	{
		public NumberNode(double value)
		{
			this.Value = value;
		}

		public double Value { get; set; }

		public override int OperatorPrecedence
		{
			get
			{
				return Int32.MaxValue;
			}
		}

		public override bool IsOperator
		{
			get
			{
				return false;
			}
		}

		protected override bool NodeEquals(Node other)
		{
			var numberNode = other as NumberNode;

			if (numberNode == null)
			{
				return false;
			}

			// Equal only to another NumberNode with exactly the same double value. NaN never
			// matches, because NaN == NaN is false.
			return (Value == numberNode.Value);
		}

		protected override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
		{
			return NodeKind.Scalar;
		}

		internal override double EvaluateAsScalar()
		{
			ThrowIfWrongChildCount(0);
			return this.Value;
		}

		internal override object Evaluate(CombinationContext context)
		{
			return EvaluateAsScalar();
		}

		protected override string NodeToString(StringMode mode, IFormatProvider formatProvider)
		{
			return Value.ToString(formatProvider);
		}
	}
}
