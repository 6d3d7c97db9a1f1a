/*
 * Holds two sets of fixed ObjectID constants in two classes. CutoffAreaType lists area choices:
 * all, or above or below for ECE15 and for SAE45. CutoffDisplayType lists display choices. Neither
 * class computes anything; both only pass the parent to Singleton.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Callers compare against these static IDs; instances add nothing beyond the base Singleton.
    /// </summary>
    public class CutoffAreaType : Singleton
    {
        #region constructor
        public CutoffAreaType(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public attributes
        /// <summary>
        /// cutoffAreaAll stands alone, and the other four come in above/below pairs, one pair per
        /// cutoff kind.
        /// </summary>
        public static readonly ObjectID cutoffAreaAll = new ObjectID("7f81c929-53c6-4bee-aa7c-bf89032ee08a");
        public static readonly ObjectID cutoffAreaAboveECE15 = new ObjectID("e86f821a-d2cf-45f2-8624-dd45cb10fd8e");
        public static readonly ObjectID cutoffAreaBelowECE15 = new ObjectID("e2f78bf2-165a-4dd8-b723-cd3a74093b22");
        public static readonly ObjectID cutoffAreaAboveSAE45 = new ObjectID("5339ae8d-c2bc-4bc2-940d-ef51cff33193");
        public static readonly ObjectID cutoffAreaBelowSAE45 = new ObjectID("010346ab-3612-44c5-8cda-4e170bbd734f");
        #endregion

        #region methods for base access
        /// <summary>
        /// Only calls the base, so initialisation is the same as Singleton's.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
    }

    /// <summary>
    /// Constant holder like CutoffAreaType, but it does not override _Initialize.
    /// </summary>
    public class CutoffDisplayType : Singleton
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Eight display IDs, from cutoffDisplayFog to cutoffDisplayNone, each a distinct Guid.
        /// </summary>
        public static readonly ObjectID cutoffDisplayFog = new ObjectID("18f18a9d-32cb-485a-b36d-bd8b6ac8f459");
        public static readonly ObjectID cutoffDisplayLB15 = new ObjectID("c1b8f22d-2d0c-4106-b6b5-8b43dffbe857");
        public static readonly ObjectID cutoffDisplayLB45 = new ObjectID("a9c57fdb-a7d6-4f29-b2d0-21b689e77d5a");
        public static readonly ObjectID cutoffDisplayAFSC = new ObjectID("23bf0778-5f8f-48a6-b16c-f46776b2a2d1");
        public static readonly ObjectID cutoffDisplayAFSE = new ObjectID("bc51fabe-a575-41a8-9889-4755cb87c7d6");
        public static readonly ObjectID cutoffDisplayHB = new ObjectID("31aab070-1253-408d-bacd-10da64d9800f");
        public static readonly ObjectID cutoffDisplayRoad = new ObjectID("9df5f84b-cf22-4e44-881a-305f23313a55");
        public static readonly ObjectID cutoffDisplayNone = new ObjectID("6912ad89-c9aa-4eb6-a3e5-e5cd7c0dab2e");
        #region constructor
        /// <summary>
        /// Only forwards the parent to Singleton.
        /// </summary>
        public CutoffDisplayType(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion


    }
}
