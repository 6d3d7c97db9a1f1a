namespace TORDAVAN.UserClient.Logicals
{
    using log4net;
    using System.Reflection;

    using VELNENEX.Core;
    using VELNENEX.IO.Classes;

    using Tools.LucidInterop;


    /// <summary>
    /// The class CameraDevice is a logical device based on the device class <see cref="LogicalDevice"/>.
    /// It represents a physical network camera device in tordavan-systems.
    /// </summary>
    public class CameraDevice : MeasureDevice
    {
        /// <summary>
        /// Logger named after the declaring type.
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="CameraDevice"/>.
        /// </summary>
        public const string _ClassIDString = "2631d53c-30d6-450a-9684-b5326400f091";

        /// <summary>
        /// Fixed class ID that identifies stored camera devices; it must not change.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraDevice"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public CameraDevice(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors
    }

}
