/*
 * Maps a bool orientation flag to one of two fixed ObjectIDs and back; for those two IDs the two
 * static methods undo each other.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class Direction : Singleton
    {
        public Direction(IComplexProperty parent) : base(parent)
        {
        }
        
        // Enums
        
        public static readonly ObjectID Horizontal = new ObjectID("7e4117e5-4711-e70b-0005-000000000001");
        public static readonly ObjectID Vertical = new ObjectID("7e4117e5-4711-e70b-0005-000000000002");

        public static ObjectID FromIsVertical(bool isVertical)
        {
            return isVertical ? Vertical : Horizontal;
        }

        /// <summary>
        /// Any ID other than Horizontal or Vertical gives null rather than a default, so callers
        /// must handle the unknown case.
        /// </summary>
        public static bool? IsVertical(ObjectID objectID)
        {
            if (objectID == Horizontal)
            {
                return false;
            }

            if (objectID == Vertical)
            {
                return true;
            }

            return null;
        }
    }
}
