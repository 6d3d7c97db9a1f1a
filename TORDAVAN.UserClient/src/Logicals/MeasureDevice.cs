namespace TORDAVAN.UserClient.Logicals
{
    using Commands;
    using InputValidation;
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    /// <summary>
    /// The class MeasureDevice is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical color measure device in tordavan-systems.
    /// </summary>
    public class MeasureDevice : LogicalDevice
    {
        public const string _ClassIDString = "8d83c890-e81a-4dd4-8954-40fad3c5d5d2";

        /// <summary>
        /// Class ID of the shared base type; stored objects depend on it staying fixed.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);



        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureDevice"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public MeasureDevice(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <see cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            // Only forwards to the base initialization.
            base._Initialize();
        }
        #endregion Public Methods
    }
}
