namespace Tools.Lighting.Colorimetry
{
    /// <summary>
    /// Interpolation of spectral data (e.g. colour matching functions) onto another wavelength grid.
    /// </summary>
    public enum InterpolationMethod
    {
        Linear,
        Lagrange2ndOrder,
        Lagrange3rdOrder,
        Histogram
    }
}
