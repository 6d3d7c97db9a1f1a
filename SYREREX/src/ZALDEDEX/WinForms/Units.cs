namespace ZALDEDEX.WinForms
{
    /// <summary>
    /// Unit shown behind the value of an LCDValue (see LCDValue.UnitText).
    /// </summary>
    public enum Units
    {
        None = 0,
        lx,
        cd,
        cdm2,
        lm,
        W,
        V,
        A,
        degC,
        deg,
        percent
    }
}
