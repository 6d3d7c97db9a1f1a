/*
 * Base type of the formula expression tree. Each node holds its operands in Children, and
 * subclasses supply the operator-specific parts: kind rules, scalar and measurement evaluation,
 * equality and text. Kinds are inferred bottom-up, and a NotSupported child makes every ancestor
 * NotSupported. Binary measurement operations share EvaluateBinaryMeasurementOperation, which
 * pairs the commands of two results with a Matcher and combines each pair. A tree prints either as
 * an infix formula with only the brackets that precedence needs, or in a prefix form such as
 * SUB(VAR0; VAR1).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    public abstract class Node
    {
        /// <summary>
        /// Stays null until Add is called or the list is assigned. ChildCount, GetKind and
        /// ThrowIfWrongChildCount treat null as having no children.
        /// </summary>
        public List<Node> Children { get; set; }
        public int ChildCount => Children?.Count ?? 0;
        /// <summary>
        /// Creates the list on first use and appends in argument order. Order matters because index
        /// 0 is the left operand and index 1 the right.
        /// </summary>
        public void Add(params Node[] nodes)
        {
            if (Children == null)
                Children = new List<Node>();
            foreach (var node in nodes)
                Children.Add(node);
        }
        public bool IsLeaf => ChildCount == 0;
        /// <summary>
        /// Unary and binary operators are told apart only by child count, so an operator with one
        /// child prints as prefix and one with two as infix.
        /// </summary>
        public bool IsUnaryPrefixOperator => ChildCount == 1
            && IsOperator;
        public bool IsBinaryInfixOperator => ChildCount == 2
            && IsOperator;

        /// <summary>
        /// Structural equality. Two nodes are equal when NodeEquals matches their node types and
        /// their children are equal pairwise and in order, checked recursively through Equals. A
        /// leaf equals only another leaf.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as Node;
            if (other == null)
                return false;

            bool childrenEqual;

            if (IsLeaf || other.IsLeaf)
                childrenEqual = IsLeaf && other.IsLeaf;
            else
                childrenEqual = Children.SequenceEqual(other.Children);

            return childrenEqual && NodeEquals(other);
        }


        /// <summary>
        /// Hashes the verbose string, so equal trees get equal hash codes; for example, every A − B
        /// tree hashes "SUB(VAR0; VAR1)".
        /// </summary>
        public sealed override int GetHashCode() => ToString().GetHashCode();

        protected abstract bool NodeEquals(Node other);

        public NodeKind GetKind()
            => GetKind(false);

        /// <summary>
        /// Computes the kind bottom-up: all children first, left to right, then this node's own
        /// rule. If any child is NotSupported, the own rule is skipped. When throwWhenNotSupported
        /// is set, the NodeKindException therefore comes from the deepest failing node of the first
        /// failing subtree.
        /// </summary>
        internal NodeKind GetKind(bool throwWhenNotSupported)
        {
            var kindsOfChildren =
                Children == null ?
                new NodeKind[0] :
                Children.Select(child => child.GetKind(throwWhenNotSupported)).ToArray();

            var mustBeNotSupported = kindsOfChildren.Any(
                kind => kind == NodeKind.NotSupported);

            if (mustBeNotSupported)
                return NodeKind.NotSupported;

            return GetKind(throwWhenNotSupported, kindsOfChildren);
        }

        protected abstract NodeKind GetKind(bool throwWhenNotSupported, NodeKind[] kindsOfChildren);

        /// <summary>
        /// Counts this node plus all its descendants; for example, A×(B − C) has 5 nodes.
        /// </summary>
        public int CountNodes()
        {
            if (IsLeaf)
                return 1;

            return 1 + Children.Select(node => node.CountNodes()).Sum();
        }

        /// <summary>
        /// Yields variable indices in left-to-right leaf order, repeats included. VariableNode
        /// overrides this to yield its own index.
        /// </summary>
        public virtual IEnumerable<int> GetVariableIndices()
        {
            if (IsLeaf)
                yield break;

            foreach (var child in Children)
            {
                foreach (var index in child.GetVariableIndices())
                    yield return index;
            }
        }

        /// <summary>
        /// Returns -1 for a tree without variables, such as a formula made only of numbers;
        /// FindHighestVariableIndex does the same.
        /// </summary>
        public int FindLowestVariableIndex()
        {
            var allIndices = GetVariableIndices().ToList();
            if (allIndices.Count == 0)
                return -1;

            return allIndices.Min();
        }

        public int FindHighestVariableIndex()
        {
            var allIndices = GetVariableIndices().ToList();
            if (allIndices.Count == 0)
                return -1;

            return allIndices.Max();
        }

        /// <summary>
        /// Highest index plus one. For example, A×C uses indices 0 and 2, so 3 measurements are
        /// needed even though B is absent; a tree without variables gives 0.
        /// </summary>
        public int FindRequiredNumberOfMeasurements()
            => FindHighestVariableIndex() + 1;

        internal abstract double EvaluateAsScalar();

        /// <summary>
        /// Checks the kind first, then requires the object returned by Evaluate to be a
        /// CombinerResult, because Evaluate returns a double for scalar subtrees.
        /// </summary>
        internal CombinerResult EvaluateAsMeasurement(CombinationContext context)
        {
            ThrowIfNotMeasurement();

            if (!(Evaluate(context) is CombinerResult result))
            {
                throw new CombinationException("Evaluation of measurement node did not create a Measurement");
            }
            return result;
        }

        internal abstract object Evaluate(CombinationContext context);

        /// <summary>
        /// Shared by subtraction and division of two measurements. Both operands are evaluated to
        /// CombinerResults, a Matcher pairs their commands, and each pair is combined with the
        /// given operation into a new result created in the target repository.
        /// </summary>
        internal CombinerResult EvaluateBinaryMeasurementOperation(
            BinaryOperation operation,
            CombinationContext context)
        {
            ThrowIfWrongChildCount(2);
            ThrowIfNotOperator();

            var firstChild = Children[0];
            var secondChild = Children[1];
            firstChild.ThrowIfNotMeasurement();
            secondChild.ThrowIfNotMeasurement();

            var left = firstChild.EvaluateAsMeasurement(context);
            var right = secondChild.EvaluateAsMeasurement(context);

            var result = context.Input.TargetRepository.Create<CombinerResult>();
            // The new result takes its metadata from the context's master measurement, not from
            // either operand.
            result.Metadata.CopyFrom(context.GetMaster().Metadata);

            var matcher = new Matcher(
                measurement1: left,
                measurement2: right,
                context);

            // Run must finish before GetPairs is read.
            matcher.Run();

            // Starts at 1 and is overwritten by each combined command whose local grade factor is
            // valid, so the last valid one wins. If none is valid, the result keeps 1.
            float gradeFactor = 1;

            foreach (var mcTuple in matcher.GetPairs())
            {
                var mc1 = mcTuple.Item1;
                var mc2 = mcTuple.Item2;

                // Units and distance of the pair are aligned where possible before the two
                // commands are combined.
                MeasureCommand.TryEqualizeResultUnit(mc1, mc2);
                MeasureCommand.TryEqualizeDistance(mc1, mc2);

                var combined = mc1.Combine(operation, mc2, context);

                if (combined.LocalGradeFactorValid)
                {
                    gradeFactor = (float)combined.LocalGradeFactor;
                }

                result.Commands.Append(combined);
            }

            result.GradeFactor = gradeFactor;

            return result;
        }

        /// <summary>
        /// Pretty and Verbatim give infix formulas, with Verbatim bracketing every non-leaf
        /// operand; Verbose gives the prefix form.
        /// </summary>
        public enum StringMode
        {
            Pretty = 0,
            Verbatim = 1,
            Verbose = 2,
        }

        /// <summary>
        /// A higher value binds more tightly, and the printing code compares it with the parent's
        /// value when deciding on brackets.
        /// </summary>
        public abstract int OperatorPrecedence { get; }
        public abstract bool IsOperator { get; }

        /// <summary>
        /// The default string is the Verbose form in the invariant culture, which GetHashCode
        /// relies on.
        /// </summary>
        public override string ToString() => ToString(StringMode.Verbose);

        public string ToString(StringMode mode) => ToString(
                mode: mode,
                formatProvider: CultureInfo.InvariantCulture);

        public string ToString(StringMode mode,
            IFormatProvider formatProvider)
        {
            switch (mode)
            {
                case StringMode.Pretty:
                case StringMode.Verbatim:
                    return ToFormulaString(mode, formatProvider);
                case StringMode.Verbose:
                    return ToVerboseString(formatProvider);
            }
            throw new ArgumentOutOfRangeException(nameof(mode));
        }

        protected abstract string NodeToString(StringMode mode,
            IFormatProvider formatProvider);

        /// <summary>
        /// Both checks call GetKind() without throwing, so an unsupported subtree fails here with
        /// InvalidExpressionTreeException rather than NodeKindException.
        /// </summary>
        internal void ThrowIfNotScalar()
        {
            if (GetKind() != NodeKind.Scalar)
            {
                throw new InvalidExpressionTreeException(
                    "This (sub)tree does not correpond to a scalar value.");
            }
        }

        internal void ThrowIfNotMeasurement()
        {
            if (GetKind() != NodeKind.Measurement)
            {
                throw new InvalidExpressionTreeException(
                    "This (sub)tree does not correpond to a measurement.");
            }
        }

        protected void ThrowIfWrongChildCount(int expectedChildCount)
        {
            var childCount = Children == null ? 0 : Children.Count;
            if (expectedChildCount != childCount)
            {
                throw new InvalidExpressionTreeException(
                    $"Expected {expectedChildCount} children/operands, but found {childCount}.");
            }
        }

        protected void ThrowIfNotOperator()
        {
            if (!IsOperator)
            {
                throw new InvalidExpressionTreeException(
                    $"Operator node expected, but type is {GetType()?.ToString()}");
            }
        }

        /// <summary>
        /// Prefix form. For example, A×(B − C) becomes MUL(VAR0; SUB(VAR1; VAR2)), and a leaf
        /// prints only its own name.
        /// </summary>
        private string ToVerboseString(IFormatProvider formatProvider)
        {
            var name = NodeToString(StringMode.Verbose, formatProvider);
            if (IsLeaf)
                return name;


            var childStrings = Children
                .Select(child => child.ToVerboseString(formatProvider));

            var children = string.Join("; ", childStrings);
            var result = $"{name}({children})";
            return result;
        }

        /// <summary>
        /// Infix form: a unary operator is written before its operand and a binary one between its
        /// operands. Each operand is bracketed as ToFormulaOperandString decides, and a non-leaf
        /// node that is neither unary nor binary throws.
        /// </summary>
        private string ToFormulaString(StringMode mode, IFormatProvider formatProvider)
        {
            if (IsLeaf)
                return NodeToString(mode, formatProvider);

            Node firstChild;
            Node secondChild;
            if (IsUnaryPrefixOperator)
            {
                ThrowIfWrongChildCount(1);
                // A null first operand prints as an empty string, so the operator ends up in front
                // of its single operand.
                firstChild = null;
                secondChild = Children[0];
            }
            else if (IsBinaryInfixOperator)
            {
                ThrowIfWrongChildCount(2);
                firstChild = Children[0];
                secondChild = Children[1];
            }
            else
            {
                throw new InvalidExpressionTreeException(
                    "Unexpected number of children");
            }

            var firstChildString = ToFormulaOperandString(
                firstChild, mode, formatProvider);
            var secondChildString = ToFormulaOperandString(
                secondChild, mode, formatProvider);

            var operatorString = NodeToString(mode, formatProvider);

            return firstChildString + operatorString + secondChildString;
        }


        /// <summary>
        /// Returns the empty string for the missing left operand of a prefix operator; every other
        /// operand is printed recursively and then possibly bracketed.
        /// </summary>
        private string ToFormulaOperandString(Node child,
            StringMode mode, IFormatProvider formatProvider)
        {
            if (child == null)
                return "";

            var childString = child.ToFormulaString(mode, formatProvider);

            // Brackets are used when the child binds weaker (or equally, as the right operand of a
            // subtraction or division), always in Verbatim mode for non-leaf
            // children, and always around a negation. For example A×(B − C) in Pretty mode, and
            // (A×B) − C in Verbatim mode.
            var brackets = child.OperatorPrecedence < OperatorPrecedence
                || ((this is SubtractionNode || this is DivisionNode)
                    && child.OperatorPrecedence == OperatorPrecedence
                    && ReferenceEquals(child, Children[1]))
                || (mode == StringMode.Verbatim && !child.IsLeaf)
                || child.IsUnaryPrefixOperator;
            // Always put brackets around unary negation, because we
            // don't want to see a lot of "--" double dash in a row.

            return brackets ? "(" + childString + ")" : childString;
        }
    }
}
