/*
 * Extends ScanFunction with three repository-backed fields: Grid and Direction, each holding an
 * ObjectID, and At, a float. Each field is reached through an IValueProperty that _CreateProperty
 * builds from the field's Guid on the first get. The plain properties only read and write that
 * property's Value.
 */
using System;

using VELNENEX.Core;
using VELNENEX.Core.UsageHints;

namespace TORDAVAN.UserClient.Data
{
    public class ScanOfGrid
        : TORDAVAN.UserClient.Data.ScanFunction
    {
        /// <summary>
        /// The GUID is kept both as an ObjectID and as a const string, and `new` hides the base
        /// class's _ClassIDString, so the two values must stay equal.
        /// </summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("f86a5a65-a6d0-4977-8047-5f427889a1fc");
        public new const string _ClassIDString = "f86a5a65-a6d0-4977-8047-5f427889a1fc";

        public ScanOfGrid(IComplexProperty parent)
            : base(parent)
        { }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// On the first get, _CreateProperty is called with _fieldID_Grid and m_prop_Grid by
        /// reference, and that field is returned. The setter replaces the property, and assigning
        /// null makes the next get build it again.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_Grid
        {
            get
            {
                if (null == m_prop_Grid)
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Grid, ref m_prop_Grid);
                return m_prop_Grid;
            }
            set
            {
                m_prop_Grid = value;
            }
        }
        /// <summary>
        /// Identifies the Grid field when its property is created; Direction and At each have their
        /// own Guid.
        /// </summary>
        public static readonly System.Guid _fieldID_Grid = new System.Guid("dd000a99-d812-4829-b3fa-cbd204c60441");
        /// <summary>
        /// Reading or writing Grid for the first time also creates the backing property through
        /// _prop_Grid.
        /// </summary>
        public VELNENEX.Core.ObjectID Grid
        {
            get
            {
                return _prop_Grid.Value;
            }
            set
            {
                _prop_Grid.Value = value;
            }
        }

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_Direction
        {
            get
            {
                if (null == m_prop_Direction)
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Direction, ref m_prop_Direction);
                return m_prop_Direction;
            }
            set
            {
                m_prop_Direction = value;
            }
        }
        public static readonly System.Guid _fieldID_Direction = new System.Guid("8c48f046-db3b-4618-b0cf-cc402182ee2e");
        /// <summary>
        /// Stores only the ID of the direction object, not the object itself.
        /// </summary>
        public VELNENEX.Core.ObjectID Direction
        {
            get
            {
                return _prop_Direction.Value;
            }
            set
            {
                _prop_Direction.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_At
        {
            get
            {
                if (null == m_prop_At)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_At, ref m_prop_At);
                return m_prop_At;
            }
            set
            {
                m_prop_At = value;
            }
        }
        public static readonly System.Guid _fieldID_At = new System.Guid("99d6f2d6-8418-4153-ae4b-5b9986526b84");
        /// <summary>
        /// A float value with no range check here; it is passed straight to the property's Value.
        /// </summary>
        public float At
        {
            get
            {
                return _prop_At.Value;
            }
            set
            {
                _prop_At.Value = value;
            }
        }
        /// <summary>
        /// Each of these fields stays null until its matching getter runs.
        /// </summary>
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_Grid;
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_Direction;
        private IValueProperty<float> m_prop_At;
    }
}
