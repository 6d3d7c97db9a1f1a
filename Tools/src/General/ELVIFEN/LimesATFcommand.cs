namespace Tools.General.ELVIFEN
{
    /// <summary>Base of the records of a LIMES .ATF measurement file (sample, program, program line).</summary>
    public abstract class LimesATFcommand
    {
    }
}
