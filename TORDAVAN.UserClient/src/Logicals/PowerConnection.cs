/*
 * A logical power-connection device class that also holds static helpers for telling fixed
 * connection IDs apart. The power-supply, mux and channel IDs are constants, and the helpers test
 * an ID against them or list them. Mux IDs are numbered 1 to 7 through a two-way map, so a mux can
 * be found from its number and a number from its ID. A bit mask is decoded into mux IDs by reading
 * bit i-1 as mux i.
 */
namespace TORDAVAN.UserClient.Logicals
{
    using System.Linq;

    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    using Tools.General.DataStructures;

    /// <summary>
    /// The class PowerConnection is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical power supply unit in tordavan-systems.
    /// </summary>
    public class PowerConnection : LogicalDevice
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="PowerConnection"/>.
        /// </summary>
        public const string _ClassIDString = "e36ba49b-a5aa-4e67-a20d-45696dd52c61";

        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// The two supply IDs; GetPowerSupplyIndex numbers them 1 and 2 in this order.
        /// </summary>
        public static readonly ObjectID PowerSupply1 = new ObjectID("fd543c1f-a86c-4242-8147-bde36bab0c61");
        public static readonly ObjectID PowerSupply2 = new ObjectID("c9446502-ebae-4110-8faa-1d3321316207");

        /// <summary>
        /// Mux1 to Mux7 get the numbers 1 to 7 in MuxIndexToId, and MuxBitsToMuxIds reads bit 0 as
        /// Mux1 up to bit 6 as Mux7.
        /// </summary>
        public static readonly ObjectID Mux1 = new ObjectID("fe80d39e-1cf2-4695-ab25-65feda42f019");
        public static readonly ObjectID Mux2 = new ObjectID("e30145fb-22c9-44bc-955a-e9bce5bbb25a");
        public static readonly ObjectID Mux3 = new ObjectID("95b0cd3a-fd98-4904-a8b0-b79e47a184ec");
        public static readonly ObjectID Mux4 = new ObjectID("8718a0d7-cf1e-4781-a15f-49aecabff1c5");
        public static readonly ObjectID Mux5 = new ObjectID("19d9b3b7-9c9e-48f5-9cf6-4d5936d59f16");
        public static readonly ObjectID Mux6 = new ObjectID("6dd10797-e7b0-4cf3-bf8e-f1cf2d43aca6");
        public static readonly ObjectID Mux7 = new ObjectID("56626584-0c4b-431f-a6da-3e15cb6b8f93");

        /// <summary>
        /// The six channel IDs, listed by GetAllJaegerChannels and tested by IsJaegerChannel; they
        /// have no number mapping.
        /// </summary>
        public static readonly ObjectID JaegerChannel1 = new ObjectID("868c4af4-9b19-45b1-bdf4-f0bb515b4ed6");
        public static readonly ObjectID JaegerChannel2 = new ObjectID("6493f39c-ddf8-41ac-827c-f2ae0ca947f7");
        public static readonly ObjectID JaegerChannel3 = new ObjectID("7f740a48-6bbd-4d2f-a587-f7d813154d25");
        public static readonly ObjectID JaegerChannel4 = new ObjectID("e5ab3e8f-6930-4ef9-b21d-7728951a0e4a");
        public static readonly ObjectID JaegerChannel5 = new ObjectID("b66a8d20-a9ba-4b4b-832d-0412613b0c41");
        public static readonly ObjectID JaegerChannel6 = new ObjectID("7314641f-917b-44ef-ba51-7660128c2762");

        #endregion Public Fields

        /// <summary>
        /// Keys 1 to 7 are the only mux numbers; both directions of lookup come from this one
        /// table, so adding a mux means adding it here and in IsMux.
        /// </summary>
        private static readonly ITwoWayMap<int, ObjectID> MuxIndexToId = new TwoWayDictionary<int, ObjectID>
        {
            [1] = Mux1,
            [2] = Mux2,
            [3] = Mux3,
            [4] = Mux4,
            [5] = Mux5,
            [6] = Mux6,
            [7] = Mux7,
        };

        /// <summary>
        /// Reverse lookup from mux ID to number, taken from the same map so the two directions
        /// cannot disagree.
        /// </summary>
        private static readonly ITwoWayMap<ObjectID, int> MuxIdToIndex = MuxIndexToId.Inverse;

        #region Public Methods

        public static ObjectID[] GetAllPowerSupplies()
        {
            // A new array is built on every call, so a caller that changes it does not affect
            // other callers.
            return new[] { PowerSupply1, PowerSupply2 };
        }

        public static ObjectID[] GetAllJaegerChannels()
        {
            return new[] { JaegerChannel1, JaegerChannel2, JaegerChannel3, JaegerChannel4, JaegerChannel5, JaegerChannel6 };
        }

        public static bool IsPowerSupply(ObjectID id)
        {
            return id == PowerSupply1
                || id == PowerSupply2;
        }

        public static bool IsMux(ObjectID id)
        {
            return id == Mux1
                || id == Mux2
                || id == Mux3
                || id == Mux4
                || id == Mux5
                || id == Mux6
                || id == Mux7;
        }

        public static bool IsJaegerChannel(ObjectID id)
        {
            return id == JaegerChannel1
                || id == JaegerChannel2
                || id == JaegerChannel3
                || id == JaegerChannel4
                || id == JaegerChannel5
                || id == JaegerChannel6;
        }

        /// <summary>
        /// Gives 1 or 2 for the two supplies and null for every other ID, including mux and channel
        /// IDs.
        /// </summary>
        public static int? GetPowerSupplyIndex(ObjectID id)
        {
            if (id == PowerSupply1) return 1;
            if (id == PowerSupply2) return 2;
            return null;
        }




        /// <summary>
        /// Numbers outside 1 to 7, such as 0 or 8, give ObjectID.Null instead of throwing.
        /// </summary>
        public static ObjectID GetMuxByNumber(int x)
        {
            if (MuxIndexToId.ContainsKey(x))
            {
                return MuxIndexToId[x];
            }
            return ObjectID.Null;
        }

        /// <summary>
        /// Unknown IDs give 0, which is never a mux number, so 0 reads as "not a mux".
        /// </summary>
        public static int GetMuxNumber(ObjectID id)
        {
            if (MuxIdToIndex.ContainsKey(id))
            {
                return MuxIdToIndex[id];
            }
            return 0;
        }

        /// <summary>
        /// Lazily decodes a mux bit mask, yielding IDs in ascending mux order; for example 5
        /// (binary 101) yields Mux1 and then Mux3, and 64 yields only Mux7. Bits above bit 6 are
        /// ignored.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ObjectID> MuxBitsToMuxIds(int muxBits)
        {
            // Zero and every negative value yield nothing, even when a negative value has some of
            // its low bits set.
            if (muxBits <= 0)
            {
                yield break;
            }

            foreach (var i in Enumerable.Range(1, 7))
            {
                // 1 = 0001
                // 2 = 0010
                // 4 = 0100
                // 8 = 1000

                var mask = 1 << (i - 1);
                var masked = muxBits & mask;

                // The mask is at most 64 here, so any set bit makes the result positive.
                var isAktive = masked > 0;
                if (isAktive)
                {
                    // i is always 1 to 7, so this lookup always finds a mux and never returns
                    // ObjectID.Null.
                    yield return GetMuxByNumber(i);
                }
            }
        }

        #endregion Public Methods

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerConnection"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public PowerConnection(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <see cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }

        #endregion Public Methods
    }
}
