namespace TORDAVAN.UserClient.Logicals
{
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    /// <summary>
    /// The class RetrometerDevice is a logical device based on the device class <see cref="LogicalDevice" />.
    /// It represents a physical retrometer device in tordavan-systems.
    /// </summary>
    public class RetrometerDevice : MeasureDevice
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="RetrometerDevice" />.
        /// </summary>
        public const string _ClassIDString = "8a262ee1-56a5-4871-9c0d-38abddf0fadf";

        /// <summary>
        /// Fixed class ID for stored retrometer devices; changing it would leave existing records
        /// unmatched.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RetrometerDevice" /> class based upon the <see cref="_ClassID" />. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository" /> for a global object).</param>
        public RetrometerDevice(IComplexProperty parent)
            : base(parent) { }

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
