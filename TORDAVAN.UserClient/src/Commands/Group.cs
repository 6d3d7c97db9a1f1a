using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using VELNENEX.Core.Expression;
using System;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Class representing Group.
    /// </summary>
    public class Group : MeasureCommand
    {
        #region Static Properties
        /// <summary>
        /// Shared Group class identifier.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("d42fff7e-90a6-4b91-b218-2e6cb51fa9a4");
        #endregion

        #region  maxGroupResult

        /// <summary>
        /// Property for reflection of 'maxGroupResult'.
        /// </summary>
        public static readonly Guid _fieldID_maxGroupResult = new Guid("3376c1ee-3f73-4fe9-b595-0749ca018a58");

        /// <summary>
        /// Property 'maxGroupResult'.
        /// </summary>
        /// <value>
        /// The maxGroupResult property.
        /// </value>
        public virtual IValueProperty<ExpressionValue<float>> _prop_maxGroupResult
        {
            get
            {

                if (_m_prop_maxGroupResult == null)
                {
                    _CreateProperty(_fieldID_maxGroupResult, ref _m_prop_maxGroupResult);
                }
                return _m_prop_maxGroupResult;
            }
            set { _m_prop_maxGroupResult = value; }
        }
        private IValueProperty<ExpressionValue<float>> _m_prop_maxGroupResult;

        /// <summary>
        /// Value of property 'maxGroupResult'.
        /// </summary>
        /// <value>
        /// The maxGroupResult.
        /// </value>
        public ExpressionValue<float> maxGroupResult
        {
            get { return _prop_maxGroupResult.Value; }
            set { _prop_maxGroupResult.Value = value; }
        }
        #endregion

        #region  minGroupResult

        /// <summary>
        /// Property for reflection of 'minGroupResult'.
        /// </summary>
        public static readonly Guid _fieldID_minGroupResult = new Guid("c4297455-a30f-431e-8ac9-10de725a68c7");

        /// <summary>
        /// Property 'minGroupResult'.
        /// </summary>
        /// <value>
        /// The minGroupResult property.
        /// </value>
        public virtual IValueProperty<ExpressionValue<float>> _prop_minGroupResult
        {
            get
            {

                if (_m_prop_minGroupResult == null)
                {
                    _CreateProperty(_fieldID_minGroupResult, ref _m_prop_minGroupResult);
                }
                return _m_prop_minGroupResult;
            }
            set { _m_prop_minGroupResult = value; }
        }
        private IValueProperty<ExpressionValue<float>> _m_prop_minGroupResult;

        /// <summary>
        /// Value of property 'minGroupResult'.
        /// </summary>
        /// <value>
        /// The minGroupResult.
        /// </value>
        public ExpressionValue<float> minGroupResult
        {
            get { return _prop_minGroupResult.Value; }
            set { _prop_minGroupResult.Value = value; }
        }
        #endregion

        #region  FreeUnitSwitch

        /// <summary>
        /// Property for reflection of 'FreeUnitSwitch'.
        /// </summary>
        public static readonly Guid _fieldID_FreeUnitSwitch = new Guid("6e3f541a-c17d-46be-a31d-1b6a5eb21e9f");

        /// <summary>
        /// Property 'FreeUnitSwitch'.
        /// </summary>
        /// <value>
        /// The FreeUnitSwitch property.
        /// </value>
        public virtual IValueProperty<bool> _prop_FreeUnitSwitch
        {
            get
            {

                if (_m_prop_FreeUnitSwitch == null)
                {
                    _CreateProperty(_fieldID_FreeUnitSwitch, ref _m_prop_FreeUnitSwitch);
                }
                return _m_prop_FreeUnitSwitch;
            }
            set { _m_prop_FreeUnitSwitch = value; }
        }
        private IValueProperty<bool> _m_prop_FreeUnitSwitch;

        /// <summary>
        /// Value of property 'FreeUnitSwitch'.
        /// </summary>
        /// <value>
        /// The FreeUnitSwitch.
        /// </value>
        public bool FreeUnitSwitch
        {
            get { return _prop_FreeUnitSwitch.Value; }
            set { _prop_FreeUnitSwitch.Value = value; }
        }
        #endregion

        #region  FreeUnitSelect

        /// <summary>
        /// Property for reflection of 'FreeUnitSelect'.
        /// </summary>
        public static readonly Guid _fieldID_FreeUnitSelect = new Guid("5f1e0eac-1fcc-4ead-a5c4-f5ddc18a6298");

        /// <summary>
        /// Property 'FreeUnitSelect'.
        /// </summary>
        /// <value>
        /// The FreeUnitSelect property.
        /// </value>
        public virtual IValueProperty<ObjectID> _prop_FreeUnitSelect
        {
            get
            {

                if (_m_prop_FreeUnitSelect == null)
                {
                    _CreateProperty(_fieldID_FreeUnitSelect, ref _m_prop_FreeUnitSelect);
                }
                return _m_prop_FreeUnitSelect;
            }
            set { _m_prop_FreeUnitSelect = value; }
        }
        private IValueProperty<ObjectID> _m_prop_FreeUnitSelect;

        /// <summary>
        /// Value of property 'FreeUnitSelect'.
        /// </summary>
        /// <value>
        /// The FreeUnitSelect.
        /// </value>
        public ObjectID FreeUnitSelect
        {
            get { return _prop_FreeUnitSelect.Value; }
            set { _prop_FreeUnitSelect.Value = value; }
        }
        #endregion

        /// <summary>
        /// Create a new empty instance of Gonio.Group.
        /// </summary>
        /// <param name="parent">Value property of type Gonio.Group.</param>
        public Group(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Resets the result unit.
        /// </summary>
        protected override void ResetResultUnit()
        {
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public override ObjectID Execute(ILaboratory labor)
        {
            // StartExecuting is not called here; the state goes straight to done before
            // StopExecuting.
            m_ExecuteState = CommandState.csDone;
            return StopExecuting(labor);
        }
    }
}
