namespace Tools.General.ELVIFEN
{
    /// <summary>Angles of a LIMES .ATF result: horizontal and vertical angle lists and their counts.</summary>
    public class LimesATFangles
    {
        public int _NH { get; set; }

        public int _NV { get; set; }

        public float[] _Hangles { get; set; }

        public float[] _Vangles { get; set; }
    }
}
