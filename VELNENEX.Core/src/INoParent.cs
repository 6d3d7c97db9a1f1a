namespace VELNENEX.Core
{
    /// <summary> objects of this kind are not given a parent when linked </summary>
    public interface INoParent
    {
    }
}
