namespace Tools.LucidInterop.LID
{
    /// <summary>Angle parametrisation of a LID intensity distribution.</summary>
    public enum LidAngleType
    {
        Spherical,
        Planar
    }
}
