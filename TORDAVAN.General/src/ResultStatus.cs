namespace TORDAVAN.General
{
    /// <summary>
    /// Status codes carried by results; a device reading that succeeded has the status Ok.
    /// </summary>
    public enum ResultStatus
    {
        Ok = 1
    }
}
