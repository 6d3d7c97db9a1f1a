namespace VELNENEX.Core.Types
{
    /// <summary> dictionaries whose objects are enumerated as members of the value </summary>
    public interface IEnumeratable
    {
    }
}
