namespace Tools.General.CrashReport
{
    /// <summary>
    /// An exception that adds details to its crash signature, so crashes of the same exception
    /// type at different data are told apart.
    /// </summary>
    public interface IVerboseCrashSignature
    {
        string GetExtraSignatureText();
    }
}
