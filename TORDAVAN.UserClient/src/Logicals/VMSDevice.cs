namespace TORDAVAN.UserClient.Logicals
{
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    /// <summary>
    /// The class VMSDevice is a logical device based on the device class <see cref="LogicalDevice" />.
    /// </summary>
    public class VMSDevice : LogicalDevice
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="VMSDevice" />.
        /// </summary>
        public const string _ClassIDString = "623c5963-4b0a-4f92-b30f-d915c6b4a440";

        /// <summary>
        /// Fixed class ID for stored VMSDevice objects.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Well-known object ID of the default instance.
        /// </summary>
        public static readonly ObjectID defaultDevice = new ObjectID("5ee39aa9-b7bc-4a71-9166-4929ee8b71aa");

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VMSDevice" /> class based upon the <see cref="_ClassID" />. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository" /> for a global object).</param>
        public VMSDevice(IComplexProperty parent) :
            base(parent)
        { }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <seealso cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            // Only forwards to the base initialization.
            base._Initialize();
        }

        #endregion Public Methods
    }
}
