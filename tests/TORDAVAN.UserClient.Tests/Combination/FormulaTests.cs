using TORDAVAN.UserClient.MeasurementCombination.Formulas;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Parsing;
using Xunit;

namespace TORDAVAN.UserClient.Tests.Combination
{
    public class FormulaTests
    {
        [Fact]
        public void Formula_is_parsed_printed_and_counts_its_measurements()
        {
            var formula = new Formula("(a+B)/2 - 3C", 4);
            Node tree = formula.ExpressionTree;

            Assert.Equal("SUB(DIV(ADD(VAR0; VAR1); 2); MUL(3; VAR2))", tree.ToString(Node.StringMode.Verbose));
            Assert.Equal("(A + B)÷2 − 3×C", tree.ToString(Node.StringMode.Pretty));
            Assert.Equal("((A + B)÷2) − (3×C)", tree.ToString(Node.StringMode.Verbatim));
            Assert.Equal(3, tree.FindRequiredNumberOfMeasurements());
            Assert.Equal(NodeKind.Measurement, tree.GetKind());
        }

        [Fact]
        public void Subtraction_is_left_associative_and_unary_minus_negates()
        {
            Assert.Equal("SUB(SUB(VAR0; VAR1); VAR2)", Parser.Parse("A-B-C").ToString());
            Assert.Equal("NEG(ADD(VAR0; VAR1))", Parser.Parse("-(A+B)").ToString());
            Assert.Equal("MUL(2.5; VAR0)", Parser.Parse("2,5A").ToString());
        }

        [Fact]
        public void Right_operand_of_a_subtraction_keeps_its_brackets()
        {
            Assert.Equal("A − (B − C)", Parser.Parse("A-(B-C)").ToString(Node.StringMode.Pretty));
            Assert.Equal("A÷(B÷2)", Parser.Parse("A/(B/2)").ToString(Node.StringMode.Pretty));
        }

        [Theory]
        [InlineData("A+", typeof(MissingOperandException), 1)]
        [InlineData("A+(B", typeof(MissingClosedParanthesisException), 4)]
        [InlineData("A)+B", typeof(UnexpectedClosedParanthesisException), 1)]
        [InlineData("A+()", typeof(EmptyParanthesesException), 3)]
        [InlineData("A + 1.2.3", typeof(SecondDecimalMarkException), 7)]
        [InlineData("A+2.", typeof(DigitExpectedException), 4)]
        [InlineData("A & B", typeof(UnsupportedCharacterException), 2)]
        [InlineData("2 3 A", typeof(ConsecutiveNumbersException), 2)]
        [InlineData("AB", typeof(SyntaxErrorException), 0)]
        [InlineData("A+2", typeof(OperandKindException), 1)]
        [InlineData("2/A", typeof(OperandKindException), 1)]
        [InlineData("2*3", typeof(ResultIsNoMeasurementException), 0)]
        [InlineData("  ", typeof(EmptyFormulaException), 0)]
        public void Bad_formula_throws_with_its_position(string text, System.Type exceptionType, int position)
        {
            var e = Assert.Throws(exceptionType, () => Parser.Parse(text));
            Assert.Equal(position, ((SyntaxErrorException)e).Position);
        }

        [Fact]
        public void Formula_needing_more_measurements_than_given_is_rejected()
        {
            var e = Assert.Throws<MoreMeasurementsExpectedException>(() => new Formula("A+C", 2));
            Assert.Equal(3, e.ExpectedMinNumberOfMeasurements);
            Assert.Equal("(A + B + C)÷3", new Formula(PrebuiltFormula.Average, 3).ToString());
            Assert.Throws<DifferentNumberOfMeasurementsExpectedException>(() => new Formula(PrebuiltFormula.Ratio, 3));
        }
    }
}
