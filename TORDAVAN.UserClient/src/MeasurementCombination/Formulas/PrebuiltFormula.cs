namespace TORDAVAN.UserClient.MeasurementCombination.Formulas
{
    /// <summary>
    /// Special functions built into the program. They cannot be changed by the user.
    /// 
    /// Under the hood, they need not to use compiler at all.
    /// </summary>
    public enum PrebuiltFormula
    {
        /// <summary>
        /// None is the default value, meaning no prebuilt formula is selected.
        /// </summary>
        None,

        Addition,
        Subtraction,

        Average,
        Ratio
    }



}
