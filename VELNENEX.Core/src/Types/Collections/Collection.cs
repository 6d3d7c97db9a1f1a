namespace VELNENEX.Core.Types.Collections
{
    /// <summary> field type of object-ID collections (container of objects) </summary>
    public static class Collection
    {
        public const string PROPERTY_TYPE_ID_STRING = Standard.ContainerObjectTypeTypeIDString;
    }
}
