namespace VELNENEX.Core
{
    /// <summary> an object of this kind always leads its own group </summary>
    public interface IForceGroupLeader
    {
    }
}
