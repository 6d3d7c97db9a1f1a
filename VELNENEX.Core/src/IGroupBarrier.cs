namespace VELNENEX.Core
{
    /// <summary> an owner of this kind never pulls referenced objects into its group </summary>
    public interface IGroupBarrier
    {
    }
}
