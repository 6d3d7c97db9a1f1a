using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the goniometer scan speeds by number (1 = slowest .. 6 = fastest), as the
    /// LIMES and Clipper programs give them. The laboratory maps a speed ID to its own speed
    /// through its speed map.
    /// </summary>
    public class ScanSpeed : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f06";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly ObjectID Speed1 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2201");
        public static readonly ObjectID Speed2 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2202");
        public static readonly ObjectID Speed3 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2203");
        public static readonly ObjectID Speed4 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2204");
        public static readonly ObjectID Speed5 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2205");
        public static readonly ObjectID Speed6 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2206");

        private static readonly ObjectID[] s_Speeds = { Speed1, Speed2, Speed3, Speed4, Speed5, Speed6 };

        // CONSTRUCTION
        public ScanSpeed(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The ID of speed number (1..6); other numbers give ObjectID.Null.
        /// </summary>
        public static ObjectID GetSpeed(int speed)
        {
            if (1 <= speed && speed <= s_Speeds.Length)
                return s_Speeds[speed - 1];
            return ObjectID.Null;
        }
    }
}
