using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the unit of goniometer positions: degrees or percent.
    /// </summary>
    public class UnitDegPerc : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f04";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID unitDeg = new ObjectID("e226a1fb-8487-4f0a-bbc5-08a435c60b77");
        public static readonly ObjectID unitPerc = new ObjectID("60de93b4-bcdc-4cf3-a984-510ee1898f83");
        // CONSTRUCTION
        public UnitDegPerc(IComplexProperty parent) : base(parent) { }
    }
}
