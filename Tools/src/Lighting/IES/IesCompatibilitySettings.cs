namespace Tools.Lighting.IES
{
    /// <summary>How strictly an IES document is written.</summary>
    public enum IesCompatibilitySettings
    {
        /// <summary>Standard LM-63-2002: line length limits, user keywords written with a leading "_".</summary>
        StrictLm63,
        /// <summary>Keywords written as given, no line length limits.</summary>
        Lenient
    }
}
