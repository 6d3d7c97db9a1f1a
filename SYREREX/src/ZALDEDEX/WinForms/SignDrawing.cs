namespace ZALDEDEX.WinForms
{
    /// <summary>
    /// How an LCDValue shows the sign of its value.
    /// </summary>
    public enum SignDrawing
    {
        /// <summary>no sign place: the magnitude is shown</summary>
        None = 0,
        /// <summary>a minus for negative values, a blank place otherwise</summary>
        Negative,
        /// <summary>a minus or a plus</summary>
        Always
    }
}
