namespace TORDAVAN.UserClient.Logicals
{
    using log4net;

    using System;
    using System.Windows.Controls;

    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Management;

    /// <summary>
    /// The class PowerSupply is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical power supply unit in tordavan-systems.
    /// </summary>
    public class PowerSupply : PowerConnection
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="PowerSupply"/>.
        /// </summary>
        public const string _ClassIDString = "6be3400c-38aa-441e-abe3-775416f9dad8";

        /// <summary>
        /// Fixed class ID for stored power supplies; it is distinct from the PowerConnection ID.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion Public Fields


        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerSupply"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public PowerSupply(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// This method is called after an object has been created and all its defined properties have been initialized (i.e. <see cref="VELNENEX.Core.IBaseProperty.IsInitialized" /> returns true).
        /// </summary>
        public override void _Initialize()
        {
            // Only forwards to the base initialization; no additional setup is done.
            base._Initialize();
        }

        #endregion Public Methods
    }
}
