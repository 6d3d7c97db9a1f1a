namespace TORDAVAN.UserClient.InputValidation
{
    /// <summary>
    /// Separate from Data.Axis although the members match; implicit values are X=0, Y=1, Z=2.
    /// </summary>
    public enum AxisXYZ : int
    {
        X,
        Y,
        Z
    }
}
