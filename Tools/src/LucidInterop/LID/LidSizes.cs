namespace Tools.LucidInterop.LID
{
    /// <summary>Number of samples along U and V.</summary>
    public class LidSizes
    {
        public int USize { get; set; }

        public int VSize { get; set; }
    }
}
