namespace Tools.Lighting.Colorimetry.ColorFidelity
{
    /// <summary>
    /// Result of a colour fidelity calculation (IES TM-30 / CIE 224): the fidelity index Rf, the
    /// gamut index Rg, per colour evaluation sample the special indices Rfi and the shifts in a'
    /// and b', and per hue bin the same averaged.
    /// </summary>
    public class CFIResult
    {
        public float Rf { get; }
        public float Rg { get; }
        public float[] Rfi { get; }
        public float[] DeltaA { get; }
        public float[] DeltaB { get; }
        public float[] BinRfi { get; }
        public float[] BinDeltaA { get; }
        public float[] BinDeltaB { get; }

        public CFIResult(float rf, float rg, float[] rfi, float[] deltaA, float[] deltaB, float[] binRfi, float[] binDeltaA, float[] binDeltaB)
        {
            Rf = rf;
            Rg = rg;
            Rfi = rfi;
            DeltaA = deltaA;
            DeltaB = deltaB;
            BinRfi = binRfi;
            BinDeltaA = binDeltaA;
            BinDeltaB = binDeltaB;
        }
    }
}
