/*
 * Declares only fixed identifiers, the class ID and four action IDs, each built from a constant
 * string, and adds no behaviour beyond the Singleton base constructor.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the actions of the SetRelativeZero command.
    /// </summary>
    public class SetRelativeZero : Singleton
    {
        /// <summary>
        /// _ClassID is built from this constant, so the two always agree.
        /// </summary>
        public const string _ClassIDString = "8d4e1c72-3a6b-4f95-b2c8-5e7a9d1f3c01";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        /// <summary>
        /// Each action is identified only by its ObjectID value, so changing a string changes the
        /// identity any compared value must match.
        /// </summary>
        public static readonly ObjectID SetActualPosAsRelativeZero = new ObjectID("8d4e1c72-3a6b-4f95-b2c8-5e7a9d1f3d01");
        public static readonly ObjectID SetGivenPosAsRelativeZero = new ObjectID("8d4e1c72-3a6b-4f95-b2c8-5e7a9d1f3d02");
        public static readonly ObjectID ShowAbsPosOfRelativeZero = new ObjectID("8d4e1c72-3a6b-4f95-b2c8-5e7a9d1f3d03");
        public static readonly ObjectID AddPosToRelativeZero = new ObjectID("8d4e1c72-3a6b-4f95-b2c8-5e7a9d1f3d04");
        // CONSTRUCTION
        public SetRelativeZero(IComplexProperty parent) : base(parent) { }
    }
}
