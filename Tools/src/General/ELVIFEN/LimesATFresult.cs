namespace Tools.General.ELVIFEN
{
    /// <summary>Raw result data of a LIMES .ATF program line: the angles and the values line by line.</summary>
    public class LimesATFresult
    {
        public LimesATFangles Angles { get; set; }

        public LimesATFvalues Values { get; set; }
    }
}
