namespace VELNENEX.Core.Resource
{
    /// <summary> object that provides resources to the resource manager </summary>
    public interface IResourceProvider
    {
    }
}
