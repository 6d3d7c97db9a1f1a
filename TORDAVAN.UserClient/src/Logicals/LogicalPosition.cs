namespace TORDAVAN.UserClient.Logicals
{
    using System;
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    /// <summary>
    /// The class LogicalPosition is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents the front and back mirror in tordavan-systems.
    /// </summary>
    public class LogicalPosition : LogicalDevice
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="LogicalPosition"/>.
        /// </summary>
        public const string _ClassIDString = "9debc096-4ba2-4984-8d70-0e0ed95ae4e1";

        /// <summary>
        /// Fixed class ID for stored position devices; it must not change.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Well-known IDs for the two mirror positions, referenced directly by other code.
        /// </summary>
        public static readonly ObjectID Mirror1 = new ObjectID("1d373e53-31c8-4ee7-9e84-24550228bdc1");

        public static readonly ObjectID Mirror2 = new ObjectID("aaf55a8e-9348-4ef4-a5b8-3bbdc2d8d2f5");

        #endregion Public Fields


        #region Public Properties

        /// <summary>
        /// Gets the list of all mirror positions.
        /// </summary>
        public static ObjectID[] AllMirrors => new[] { Mirror1, Mirror2 };

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalPosition"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public LogicalPosition(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <see cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            // Only forwards to the base class; no position-specific setup is done.
            base._Initialize();
        }

        #endregion Public Methods
    }
}
