namespace Tools.Lighting.Stitching
{
    /// <summary>Step of the stitched grid; the value is the step in millidegrees.</summary>
    public enum GridResolution
    {
        /// <summary>0.01° (the camera grid resolution).</summary>
        grid1 = 10,
        /// <summary>0.01°.</summary>
        Degrees0_01 = 10,
        /// <summary>10 millidegrees = 0.01°.</summary>
        UM_10 = 10
    }
}
