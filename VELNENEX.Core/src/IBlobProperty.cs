namespace VELNENEX.Core
{
    /// <summary> property holding a blob reference </summary>
    public interface IBlobProperty
    {
    }
}
