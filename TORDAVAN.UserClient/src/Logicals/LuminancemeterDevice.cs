namespace TORDAVAN.UserClient.Logicals
{
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    /// <summary>
    /// The class LuminancemeterDevice is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical luminancemeter device in tordavan-systems.
    /// </summary>
    public class LuminancemeterDevice : MeasureDevice
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="LuminancemeterDevice"/>.
        /// </summary>
        public const string _ClassIDString = "d8f5cf5f-c719-4b0f-9c9a-96a413174054";

        /// <summary>
        /// Fixed class ID for stored luminancemeter devices; changing it would detach existing
        /// records.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LuminancemeterDevice"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public LuminancemeterDevice(IComplexProperty parent) : base(parent) { }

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
