namespace Tools.Lighting
{
    /// <summary>
    /// Photometric quantities. The values are those of the result unit codes of the measurement
    /// results (Candela = 2), so a value can be cast to a result unit.
    /// </summary>
    public enum Radiometry
    {
        Candela = 2
    }
}
