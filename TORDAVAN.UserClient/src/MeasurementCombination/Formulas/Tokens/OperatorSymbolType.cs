namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens
{
    /// <summary>
    /// Textual symbol which classifies the type of operator (function) in the formula.
    /// 
    /// There will be some arguments of type scalar or measurement, and the return value can be again one of them.
    /// </summary>
    public enum OperatorSymbolType
    {
        /// <summary>
        /// Order of members sets their underlying values; reordering changes any stored numbers.
        /// </summary>
        Plus,
        Minus,
        Times,
        Division
    }
}
