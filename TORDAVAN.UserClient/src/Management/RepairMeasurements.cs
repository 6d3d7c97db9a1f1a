namespace TORDAVAN.UserClient.Management
{
    using System;

    using VELNENEX.Core;
    using VELNENEX.Core.Expression;
    using VELNENEX.IO;
    using VELNENEX.Reports;

    using TORDAVAN.General;
    using System.Windows.Forms;

    /// <summary>
    /// Persistent object that holds one root dictionary reference; its class ID must stay fixed
    /// because stored instances are matched to this type through it.
    /// </summary>
    public class RepairMeasurements : VELNENEX.Core.Object
    {
        #region Public Fields

        /// <summary>
        /// String representation of the class ID for type <see cref="RepairMeasurements"/>.
        /// </summary>
        public const string _ClassIDString = "b9b475c3-0d17-4671-85c7-eaf8b6797d30";

        /// <summary>
        /// Parsed once from the string constant so both forms always name the same class.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Field ID under which the root dictionary value is stored; changing it detaches values
        /// that are already saved.
        /// </summary>
        public static readonly Guid _fieldID_RootDict = new Guid("8c740614-6471-4374-81b2-6d4799a4fede");

        #endregion Public Fields

        private IValueProperty<ObjectID> _m_prop_RootDict;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairMeasurements"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public RepairMeasurements(IComplexProperty parent) : base(parent) { }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The property wrapper is created lazily on first access and then reused.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_RootDict
        {
            get
            {
                if (_m_prop_RootDict is null)
                {
                    _CreateProperty(_fieldID_RootDict, ref _m_prop_RootDict);
                }
                return _m_prop_RootDict;
            }
            set => _m_prop_RootDict = value;
        }

        /// <summary>
        /// Reads and writes pass straight through to the underlying property value.
        /// </summary>
        public ObjectID RootDict
        {
            get => _prop_RootDict.Value;
            set => _prop_RootDict.Value = value;
        }

        #endregion Public Properties
    }

}
