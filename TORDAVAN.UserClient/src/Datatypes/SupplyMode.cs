using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the kind of supply of a lamp: direct or alternating current.
    /// </summary>
    public class SupplyMode : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f01";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID DirectCurrent = new ObjectID("1a6a6852-19b2-48ad-bdec-3e82b8ab6bfa");
        public static readonly ObjectID AlternateCurrent = new ObjectID("8d146be6-c9c6-44e5-b6f9-9637bf040beb");
        // CONSTRUCTION
        public SupplyMode(IComplexProperty parent) : base(parent) { }
    }
}
