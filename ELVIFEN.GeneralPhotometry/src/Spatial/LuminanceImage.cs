namespace ELVIFEN.GeneralPhotometry.Spatial
{
    /// <summary>
    /// A spatially resolved luminance measurement in cd/m². Values is indexed [x, y, channel];
    /// channel 0 holds the luminance.
    /// </summary>
    public class LuminanceImage
    {
        public double[,,] Values { get; set; }
    }
}
