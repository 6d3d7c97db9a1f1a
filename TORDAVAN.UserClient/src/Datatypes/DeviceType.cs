/*
 * Defines a settings type for the kind of measuring device, whose static ObjectIDs serve as its
 * selectable device kinds and as meter identifiers. GetType and GetID translate between the eight
 * device-kind IDs and single-bit int flags, so several kinds can travel as one mask and be turned
 * back into an ID. Instances hold no state of their own: the constructor only hands the parent to
 * the Singleton base. Everything else is static and read-only.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Settings type for the kind of measuring device; the static ObjectIDs below are its
    /// selectable values and the meter identifiers.
    /// </summary>
    public class DeviceType : Singleton
    {
        /// <summary>
        /// Holds the same string as _ClassID below, so the two must be edited together or they
        /// disagree; being const, this form can appear where the language requires a compile-time
        /// constant.
        /// </summary>
        public const string _ClassIDString = "7e4117e5-4711-e747-0004-000000000001";

        /// <summary>
        /// Only passes the parent property through to the Singleton base; no fields are set here.
        /// </summary>
        public DeviceType(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Maps a device-kind ID to a single bit flag (1, 2, 4 … 128) so kinds can be combined into
        /// one int mask; any unknown ID, including ObjectID.Null, gives 0.
        /// </summary>
        public static int GetType(ObjectID devtypeID)
        {
            // The eight IDs are distinct, so the order of these checks does not change the result;
            // at most one comparison can match.
            if (devtypeID.Equals(Headlamp))
                return 1;
            if (devtypeID.Equals(SignalLamp))
                return 2;
            if (devtypeID.Equals(Cutoff))
                return 4;
            if (devtypeID.Equals(Color))
                return 8;
            if (devtypeID.Equals(Reflex))
                return 16;
            if (devtypeID.Equals(PWM))
                return 32;
            if (devtypeID.Equals(InfraRed))
                return 64;
            if (devtypeID.Equals(Luminance))
                return 128;
            // Returning 0 means no bit is set, so OR-ing an unknown kind into a mask leaves the
            // mask unchanged.
            return 0;
        }

        /// <summary>
        /// Inverse of GetType for a bitmask: only the lowest set bit counts, so a mask of 6
        /// (SignalLamp | Cutoff) yields SignalLamp. Returns ObjectID.Null when none of the eight
        /// low bits is set; higher bits are ignored.
        /// </summary>
        public static ObjectID GetID(int devtype)
        {
            // Bits are tested from lowest to highest, which is what makes the lowest set bit win.
            // For example, mask 40 (Color 8 | PWM 32) passes the test for 8 before reaching 32 and
            // yields Color. A negative mask such as -1 has bit 1 set and yields Headlamp.
            if ((devtype & 1) != 0)
                return Headlamp;
            if ((devtype & 2) != 0)
                return SignalLamp;
            if ((devtype & 4) != 0)
                return Cutoff;
            if ((devtype & 8) != 0)
                return Color;
            if ((devtype & 16) != 0)
                return Reflex;
            if ((devtype & 32) != 0)
                return PWM;
            if ((devtype & 64) != 0)
                return InfraRed;
            if ((devtype & 128) != 0)
                return Luminance;
            // Reached for 0 and for masks like 256 whose set bits all lie above bit 128. For each
            // of the eight kinds, GetID(GetType(id)) returns id. GetType(GetID(m)) keeps only the
            // lowest of m's low eight bits.
            return ObjectID.Null;
        }

        // Enums

        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-e747-0004-000000000001");
        /// <summary>
        /// The kind IDs differ only in their final digit, 1 to 8, and GetType's flag is 2 raised to
        /// that digit minus one. For example, Color ends in 4 and maps to 8.
        /// </summary>
        public static readonly ObjectID Headlamp = new ObjectID("7e4117e5-4711-e70b-0004-000000000001");
        public static readonly ObjectID SignalLamp = new ObjectID("7e4117e5-4711-e70b-0004-000000000002");
        public static readonly ObjectID Cutoff = new ObjectID("7e4117e5-4711-e70b-0004-000000000003");
        public static readonly ObjectID Color = new ObjectID("7e4117e5-4711-e70b-0004-000000000004");
        public static readonly ObjectID Reflex = new ObjectID("7e4117e5-4711-e70b-0004-000000000005");
        public static readonly ObjectID PWM = new ObjectID("7e4117e5-4711-e70b-0004-000000000006");
        public static readonly ObjectID InfraRed = new ObjectID("7e4117e5-4711-e70b-0004-000000000007");
        public static readonly ObjectID Luminance = new ObjectID("7e4117e5-4711-e70b-0004-000000000008");

        /// <summary>
        /// Meter identifiers are persisted values: changing a string breaks lookup of stored
        /// settings. Name parts give distance, unit (cd or lx) and fast or slow mode.
        /// </summary>
        public static readonly ObjectID photometer_10_m_cd_fast = new ObjectID("82bb7567-46b6-446d-b1fa-650c6519cdff");
        public static readonly ObjectID photometer_10_m_cd_slow = new ObjectID("cc27cfd8-138d-4516-b9e9-0789063bc755");
        public static readonly ObjectID photometer_10_m_lx_fast = new ObjectID("e72f2381-3ea7-49d0-b3f5-56f163b8c1e8");
        public static readonly ObjectID photometer_10_m_lx_slow = new ObjectID("fb26e91b-8794-481e-98d7-651c9d85bca1");
        /// <summary>
        /// These values do not follow one scheme: some share a prefix with the class ID and others
        /// do not. A meter ID therefore cannot be built from its name and must be matched by its
        /// full value.
        /// </summary>
        public static readonly ObjectID photometer_25_m_cd_fast = new ObjectID("7e4117e5-4711-0bec-0014-000000000001");
        public static readonly ObjectID photometer_25_m_cd_slow = new ObjectID("5f2ee95c-4d70-4ae4-a873-5706f08ef141");
        public static readonly ObjectID photometer_25_m_lx_fast = new ObjectID("7e4117e5-4711-0bec-0013-000000000001");
        public static readonly ObjectID photometer_25_m_lx_slow = new ObjectID("59ca7c36-1c6d-4e98-86a3-8b2283426772");
        public static readonly ObjectID photometer_316_m_cd_fast = new ObjectID("7e4117e5-4711-0bec-0016-000000000001");
        public static readonly ObjectID photometer_316_m_cd_slow = new ObjectID("97ee284f-04eb-4d5b-8c2f-f33166e749ed");
        public static readonly ObjectID photometer_316_m_lx_fast = new ObjectID("7e4117e5-4711-0bec-0015-000000000001");
        public static readonly ObjectID photometer_316_m_lx_slow = new ObjectID("fa7c6fe8-2e32-40aa-9c67-87cacc188be7");
        public static readonly ObjectID photometer_5_m_cd_fast = new ObjectID("02d1eba4-b025-4d42-9c29-6011174654f3");
        public static readonly ObjectID photometer_5_m_cd_slow = new ObjectID("edc079e2-0255-46f9-92af-876e886d0d4a");
        public static readonly ObjectID photometer_5_m_lx_fast = new ObjectID("6677569d-05b6-48d4-8023-e9f7ce4a102f");
        public static readonly ObjectID photometer_5_m_lx_slow = new ObjectID("e48b02de-e182-4db4-9dbf-ae9c6aec6e3f");
        public static readonly ObjectID colormeter_10_m_lx_fast = new ObjectID("b6d0ca9d-73a4-4c4e-92a4-9b24f92668ee");
        public static readonly ObjectID colormeter_10_m_lx_slow = new ObjectID("419f7de0-c919-4e8f-8e71-a50364eb8afe");
        public static readonly ObjectID colormeter_25_m_lx_fast = new ObjectID("7e4117e5-4711-0bec-0018-000000000001");
        public static readonly ObjectID colormeter_25_m_lx_slow = new ObjectID("7e4117e5-4711-0bec-0017-000000000001");
        public static readonly ObjectID colormeter_316_m_lx_fast = new ObjectID("2ffd8442-4143-4e96-a7d7-a5013c59259c");
        public static readonly ObjectID colormeter_316_m_lx_slow = new ObjectID("ea57f749-2752-4d8c-8add-aa1aae08e85a");
        public static readonly ObjectID colormeter_5_m_lx_fast = new ObjectID("0e587917-361a-4916-a048-abc47d3a7a5c");
        public static readonly ObjectID colormeter_5_m_lx_slow = new ObjectID("7aba0c37-3a58-4384-98f3-dbe2a6069dc3");
        /// <summary>
        /// Unlike the meters above, the retrometer and luminancemeter entries do not carry the
        /// distance, unit and mode parts in their names.
        /// </summary>
        public static readonly ObjectID retrometer_1000_012_SAE = new ObjectID("7e4117e5-4711-0bec-0019-000000000001");
        public static readonly ObjectID retrometer_1000_020_ECE = new ObjectID("8909840f-9ec5-478f-8117-a85ebb8a1a34");
        public static readonly ObjectID retrometer_1000_130 = new ObjectID("e77f9e10-5bb2-41b8-b98c-690f230fdbba");
        public static readonly ObjectID luminancemeter = new ObjectID("74920d3a-8a40-4729-b843-f3397ef6ddb6");
    }
}
