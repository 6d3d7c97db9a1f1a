namespace ELVIFEN.GeneralPhotometry.Spatial.Metadata
{
    /// <summary>
    /// How a luminance image was taken: the camera and lens, and the exposure time in seconds
    /// (for a high-dynamic series the longest exposure). Written into the header of a PF file.
    /// </summary>
    public class CaptureInfo
    {
        public string Camera { get; set; }
        public string Lens { get; set; }
        public double IntegrationTime { get; set; }
    }
}
