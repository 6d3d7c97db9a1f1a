namespace Tools.General.ELVIFEN
{
    /// <summary>Values of a LIMES .ATF result as one flat list of consecutive lines.</summary>
    public class LimesATFvalues
    {
        public float[] _Values { get; set; }
    }
}
