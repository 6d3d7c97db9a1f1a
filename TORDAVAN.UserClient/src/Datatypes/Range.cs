using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the measuring ranges of a photometer: automatic ranging, the highest range,
    /// and the ranges by number (0 = most sensitive). getRange converts between number and ID;
    /// automatic ranging is number -1.
    /// </summary>
    public class Range : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f05";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public const int rangeAutoNumber = -1;

        public static readonly ObjectID rangeAuto = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2000");
        public static readonly ObjectID rangeMax = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b20ff");
        public static readonly ObjectID range0 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2100");
        public static readonly ObjectID range1 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2101");
        public static readonly ObjectID range2 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2102");
        public static readonly ObjectID range3 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2103");
        public static readonly ObjectID range4 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2104");
        public static readonly ObjectID range5 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2105");
        public static readonly ObjectID range6 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2106");
        public static readonly ObjectID range7 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2107");

        private static readonly ObjectID[] s_Ranges = { range0, range1, range2, range3, range4, range5, range6, range7 };

        // CONSTRUCTION
        public Range(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The ID of range number; -1 gives rangeAuto, a number without range gives ObjectID.Null.
        /// </summary>
        public static ObjectID getRange(int range)
        {
            if (range == rangeAutoNumber)
                return rangeAuto;
            if (0 <= range && range < s_Ranges.Length)
                return s_Ranges[range];
            return ObjectID.Null;
        }

        /// <summary>
        /// The number of a range ID; rangeAuto and unknown IDs give -1, rangeMax the highest number.
        /// </summary>
        public static int getRange(ObjectID range)
        {
            if (range.Equals(rangeMax))
                return s_Ranges.Length - 1;
            for (int i = 0; i < s_Ranges.Length; i++)
            {
                if (s_Ranges[i].Equals(range))
                    return i;
            }
            return rangeAutoNumber;
        }
    }
}
