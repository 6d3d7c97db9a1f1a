/*
 * PositionType is a Singleton whose only content is its class ID and two static ObjectIDs,
 * MaximumPosition and MinimumPosition; its constructor just passes the parent to the base.
 */
using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    public class PositionType : Singleton
    {
        public const string _ClassIDString = "4c69a428-f0c2-44dc-858e-195e00f37b6c";
        public static new readonly ObjectID _ClassID = new ObjectID("4c69a428-f0c2-44dc-858e-195e00f37b6c");
        public static readonly ObjectID MaximumPosition = new ObjectID("6665f782-2901-4380-a680-3bd8d7446a60");
        public static readonly ObjectID MinimumPosition = new ObjectID("7ff8c6f9-557b-4322-bade-bf07b3e21904");
        // CONSTRUCTION
        public PositionType(IComplexProperty parent) : base(parent) { }
    }
}
