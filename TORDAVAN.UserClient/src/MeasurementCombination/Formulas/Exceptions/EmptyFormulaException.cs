/*
 * Syntax error for a formula with no variables, numbers or operators, so its position is always
 * fixed at 0.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class EmptyFormulaException : SyntaxErrorException
    {
        internal EmptyFormulaException(string formula)
                    : base(formula, 0, "The formula is empty: "
                                      + "It contains no variables, numbers or operators.")
        { }
    }
}
