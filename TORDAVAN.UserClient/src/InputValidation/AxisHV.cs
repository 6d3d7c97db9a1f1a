namespace TORDAVAN.UserClient.InputValidation
{
    /// <summary>
    /// Implicit values H=0, V=1, so reordering the members changes their numbers.
    /// </summary>
    public enum AxisHV : int
    {
        H,
        V
    }
}
