namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// Implicit values 0 to 2 in declared order; Subtraction and Division depend on operand order.
    /// </summary>
    public enum BinaryOperation : int
    {
        Addition,
        Subtraction,
        Division
    }
}
