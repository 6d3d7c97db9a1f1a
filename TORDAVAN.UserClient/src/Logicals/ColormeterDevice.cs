namespace TORDAVAN.UserClient.Logicals
{
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    /// <summary>
    /// The class ColormeterDevice is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical color measure device in tordavan-systems.
    /// </summary>
    public class ColormeterDevice : MeasureDevice
    {

        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="ColormeterDevice"/>.
        /// </summary>
        public const string _ClassIDString = "583bea3c-5fbc-455f-879f-f21c9de855f1";

        /// <summary>
        /// Fixed class ID for stored colormeter devices; changing it would leave existing records
        /// unmatched.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColormeterDevice"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public ColormeterDevice(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <see cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            // Only forwards to the base class; property initialization happens there.
            base._Initialize();
        }
        #endregion Public Methods
    }
}
