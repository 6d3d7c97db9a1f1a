using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers choosing how the ratio between two working points is found: entered by hand,
    /// from the luminous flux of the working points, or from their stored ratio.
    /// </summary>
    public class RatioBaseType : Singleton
    {
        public const string _ClassIDString = "3f6b2a91-7c4d-4e58-a1b3-9d2e6f0c4a01";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID Manual = new ObjectID("3f6b2a91-7c4d-4e58-a1b3-9d2e6f0c4b01");
        public static readonly ObjectID Lumen = new ObjectID("3f6b2a91-7c4d-4e58-a1b3-9d2e6f0c4b02");
        public static readonly ObjectID Ratio = new ObjectID("3f6b2a91-7c4d-4e58-a1b3-9d2e6f0c4b03");
        // CONSTRUCTION
        public RatioBaseType(IComplexProperty parent) : base(parent) { }
    }
}
