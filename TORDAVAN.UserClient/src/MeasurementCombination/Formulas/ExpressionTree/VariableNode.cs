/*
 * Leaf node standing for one input measurement, identified by a zero-based index and shown as a
 * letter from A to Z. It always has kind Measurement and evaluates by looking up its index in the
 * context's measurement list. It reports its index through GetVariableIndices, from which the tree
 * works out how many measurements a formula needs.
 */
using System;
using System.Collections.Generic;

using TORDAVAN.UserClient.MeasurementCombination.Matching;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;

using VELNENEX.Core;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    public class VariableNode : Node
    {
        public VariableNode(int index)
        {
            Name = IndexToName(index);
            Index = index;
        }

        /// <summary>
        /// Maps 0 to A and 1 to B, up to 25 to Z. Any other index throws ArgumentException, so the
        /// constructor rejects an out-of-range index before Index is set.
        /// </summary>
        private string IndexToName(int index)
        {
            if (index < 0 || index > 25)
            {
                throw new ArgumentException("Invalid variable index.");
            }
            var baseCode = (int)'A';
            var charCode = baseCode + index;
            return new string((char)charCode, 1);
        }

        public string Name { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// Maximum precedence, so a variable is never bracketed because of precedence.
        /// </summary>
        public override int OperatorPrecedence => int.MaxValue;
        public override bool IsOperator => false;

        /// <summary>
        /// Two variables are equal only when their indices match; the base Equals has already
        /// checked that both are leaves.
        /// </summary>
        protected sealed override bool NodeEquals(Node other)
        {
            var variableOther = other as VariableNode;
            if (variableOther == null)
                return false;
            return Index == variableOther.Index;
        }

        protected sealed override NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren)
            => NodeKind.Measurement;

        internal override double EvaluateAsScalar()
            => throw new InvalidExpressionTreeException(
                "A variable node does not represent a scalar.");

        /// <summary>
        /// Returns the object stored at this index. The context list must hold at least Index + 1
        /// entries, the count FindRequiredNumberOfMeasurements reports for the tree.
        /// </summary>
        internal sealed override object Evaluate(CombinationContext context)
        {
            ThrowIfWrongChildCount(0);

            return context.Measurements[Index];
        }

        protected sealed override string NodeToString(StringMode mode, IFormatProvider formatProvider)
        {
            switch (mode)
            {
                case StringMode.Pretty: return IndexToName(Index);
                case StringMode.Verbatim: return IndexToName(Index);
                // The Verbose form uses the number, so index 2 prints as VAR2 here and as C in the
                // other modes.
                case StringMode.Verbose: return String.Format("VAR{0}", Index);
            }
            throw new ArgumentOutOfRangeException(nameof(mode));
        }

        /// <summary>
        /// Replaces the base walk, which would yield nothing for a leaf.
        /// </summary>
        public sealed override IEnumerable<int> GetVariableIndices()
        {
            yield return Index;
        }
    }
}
