namespace TORDAVAN.UserClient.Logicals
{
    using System;
    using MathNet.Numerics.LinearAlgebra.Double;
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;
    using VELNENEX.Core;
    using VELNENEX.IO.Classes;


    /// <summary>
    /// The class PhotometerDevice is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical photometer device in tordavan-systems.
    /// </summary>
    public class PhotometerDevice : MeasureDevice
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="PhotometerDevice"/>.
        /// </summary>
        public const string _ClassIDString = "7cc21e3b-8d4f-4057-b465-6803024d5ad7";

        /// <summary>
        /// Fixed class ID for stored photometer devices; it must not change.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotometerDevice"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public PhotometerDevice(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <see cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            // Only forwards to the base initialization; no photometer-specific setup is done here.
            base._Initialize();
        }

        #endregion Public Methods
    }
}
