namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Backed by int with implicit values X=0, Y=1, Z=2, so reordering the members changes their
    /// numbers.
    /// </summary>
    public enum Axis : int
    {
        X,
        Y,
        Z
    }
}
