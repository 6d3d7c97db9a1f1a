using VELNENEX.Core;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// Resolving stored references of the source and target measurements.
    /// </summary>
    public static class ObjectIDExtensions
    {
        /// <summary>
        /// The object the ID refers to in the repository, or null if the ID is null, the
        /// repository is missing or the object is not a T.
        /// </summary>
        public static T _TryGet<T>(this ObjectID id, IObjectAccess repository) where T : Object
        {
            if (repository == null || id.IsNull())
                return null;
            return repository.TryGet<T>(id);
        }
    }
}
