namespace Tools.LucidInterop.LID
{
    /// <summary>Angle range of the samples along U and V (degrees).</summary>
    public class LidParameterRange
    {
        public float UMin { get; set; }
        public float UMax { get; set; }
        public float VMin { get; set; }
        public float VMax { get; set; }
    }
}
