using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Processing modes: standard, permanent and stepwise, each identified by a fixed ObjectID.
    /// </summary>
    public class ProcessType : Singleton
    {
        public static new readonly ObjectID _ClassID = new ObjectID("41cbce22-300e-4406-accd-7fb752d0dc86");
        public static readonly ObjectID processingStandard = new ObjectID("6cf578b3-54d8-4a0a-aba3-bfc90aabf05b");
        public static readonly ObjectID processingPermanent = new ObjectID("0b5cb149-334d-4b72-87df-8e8e911e0527");
        public static readonly ObjectID processingStepwise = new ObjectID("bb0637cf-ec94-43cb-8f5e-70e0b6b1481e");
        // CONSTRUCTION
        public ProcessType(IComplexProperty parent) : base(parent)
        {
        }
        #region Initialization

        // Initializes the object after creation, but not as part of the constructor because initialization requires an
        // already established CoreClient connection
        public override void _Initialize()
        {
            // No extra setup beyond the base class; it runs after construction because it needs
            // the CoreClient connection.
            base._Initialize();
        }
        #endregion
    }
}
