namespace VELNENEX.Core
{
    /// <summary> source that activates an action object (timer, command) </summary>
    public interface IActionSource
    {
    }
}
