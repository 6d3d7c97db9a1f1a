using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers telling whether a goto position is absolute or relative to the current position.
    /// </summary>
    public class SwitchAbsoluteRelative : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f03";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID sarAbsolute = new ObjectID("5f9ba5be-e5aa-48f2-aca1-8dd96612e6fe");
        public static readonly ObjectID sarRelative = new ObjectID("f431c889-8854-490b-b6ad-d69180854cd9");
        // CONSTRUCTION
        public SwitchAbsoluteRelative(IComplexProperty parent) : base(parent) { }
    }
}
