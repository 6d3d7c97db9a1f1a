namespace TORDAVAN.UserClient.Data.Blocks
{
    /// <summary>
    /// Stored as a byte with explicit values 0 to 8; new members should keep the existing numbers
    /// unchanged.
    /// </summary>
    public enum BlockType : byte
    {
        ByMimeType = 0,
        Scan = 1,
        Grid = 2,
        Burnin = 3,
        MultiScan = 4,
        ColorScan = 5,
        FloatArray = 6,
        Function1D = 7,
        DoubleArray = 8
    }
}
