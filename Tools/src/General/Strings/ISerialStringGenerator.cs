namespace Tools.General.Strings
{
    /// <summary>
    /// Builds the variant number serial of a base text, for example "Name (2)".
    /// </summary>
    public interface ISerialStringGenerator
    {
        string Generate(string text, int serial);
    }
}
