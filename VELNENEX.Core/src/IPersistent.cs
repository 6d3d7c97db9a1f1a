namespace VELNENEX.Core
{
    /// <summary> objects of this kind are kept in memory (never released by the lax cache) </summary>
    public interface IPersistent
    {
    }
}
