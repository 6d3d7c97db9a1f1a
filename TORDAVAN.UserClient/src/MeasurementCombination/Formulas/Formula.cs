using System;
using System.Linq;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Parsing;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas
{
    /// <summary>
    /// A checked formula for a given number of measurements: the text and its expression tree.
    /// The variables A, B, ... stand for the measurements in their order.
    /// </summary>
    public class Formula
    {
        /// <summary>
        /// Parses the text (throws <see cref="FormulaException"/>s with a position on bad input)
        /// and checks that the formula needs no more measurements than given.
        /// </summary>
        public Formula(string text, int numberOfMeasurements)
        {
            Text = text;
            ExpressionTree = Parser.Parse(text);

            int required = ExpressionTree.FindRequiredNumberOfMeasurements();
            if (numberOfMeasurements < required)
            {
                throw new MoreMeasurementsExpectedException(
                    string.Format("The formula uses {0} measurements, but only {1} are given.", required, numberOfMeasurements),
                    numberOfMeasurements, required);
            }
        }

        /// <summary>
        /// Builds one of the prebuilt formulas for the given number of measurements: the sum
        /// A+B+..., the difference A-B, the average (A+B+...)/n or the ratio A/B.
        /// </summary>
        public Formula(PrebuiltFormula prebuiltFormula, int numberOfMeasurements)
            : this(CreateText(prebuiltFormula, numberOfMeasurements), numberOfMeasurements)
        {
        }

        public string Text { get; private set; }

        public Node ExpressionTree { get; private set; }

        public override string ToString() => ExpressionTree.ToString(Node.StringMode.Pretty);

        private static string CreateText(PrebuiltFormula prebuiltFormula, int numberOfMeasurements)
        {
            switch (prebuiltFormula)
            {
                case PrebuiltFormula.Addition:
                    ThrowIfTooFew(numberOfMeasurements, 1);
                    return JoinVariables("+", numberOfMeasurements);
                case PrebuiltFormula.Average:
                    ThrowIfTooFew(numberOfMeasurements, 1);
                    return "(" + JoinVariables("+", numberOfMeasurements) + ")/" + numberOfMeasurements;
                case PrebuiltFormula.Subtraction:
                    ThrowIfNotExactly(numberOfMeasurements, 2);
                    return "A-B";
                case PrebuiltFormula.Ratio:
                    ThrowIfNotExactly(numberOfMeasurements, 2);
                    return "A/B";
            }
            throw new ArgumentOutOfRangeException(nameof(prebuiltFormula));
        }

        private static string JoinVariables(string operatorSign, int numberOfMeasurements)
        {
            if (numberOfMeasurements > 26)
            {
                throw new DifferentNumberOfMeasurementsExpectedException(
                    "At most 26 measurements can be combined.", numberOfMeasurements, 26);
            }
            return string.Join(operatorSign, Enumerable.Range(0, numberOfMeasurements).Select(i => ((char)('A' + i)).ToString()));
        }

        private static void ThrowIfTooFew(int numberOfMeasurements, int minimum)
        {
            if (numberOfMeasurements < minimum)
            {
                throw new MoreMeasurementsExpectedException(
                    string.Format("At least {0} measurements are needed, but {1} are given.", minimum, numberOfMeasurements),
                    numberOfMeasurements, minimum);
            }
        }

        private static void ThrowIfNotExactly(int numberOfMeasurements, int expected)
        {
            if (numberOfMeasurements != expected)
            {
                throw new DifferentNumberOfMeasurementsExpectedException(
                    string.Format("Exactly {0} measurements are needed, but {1} are given.", expected, numberOfMeasurements),
                    numberOfMeasurements, expected);
            }
        }
    }
}
