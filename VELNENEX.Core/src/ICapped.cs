namespace VELNENEX.Core
{
    /// <summary> marks a top object whose parent is itself </summary>
    public interface ICapped
    {
    }
}
