namespace Tools.Lighting.IES
{
    /// <summary>Photometric type of an IES file (LM-63 code in brackets).</summary>
    public enum IesPhotometricType
    {
        TypeC = 1,
        TypeB = 2,
        TypeA = 3
    }
}
