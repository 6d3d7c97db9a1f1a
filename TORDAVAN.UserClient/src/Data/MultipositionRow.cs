/*
 * Describes one row as a ComplexValue with a verticalPosition float and a Columns container of
 * MultipositionColumn objects. Each column carries its own horizontalPosition, so every row and
 * column pair joins a vertical and a horizontal position.
 */
using System;

using VELNENEX.Core;

namespace TORDAVAN.UserClient.Data
{
    public class MultipositionRow : ComplexValue
    {
        public MultipositionRow(VELNENEX.Core.IComplexProperty parent) : base(parent) { }
        /// <summary>
        /// Must differ from MultipositionColumn's class ID, which shares most of this string.
        /// </summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("7e4117e5-4711-c1a5-0201-000000000001");

        public override void _Initialize()
        {
            base._Initialize();
        }

        public static readonly Guid _fieldID_verticalPosition = new Guid("3c006bee-804e-4d0a-999d-cb8a1456c24e");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_verticalPosition;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_verticalPosition
        {
            get
            {
                // The first access creates the property from its field GUID and caches it.
                if (null == _m_prop_verticalPosition)
                    _CreateProperty(_fieldID_verticalPosition, ref _m_prop_verticalPosition);
                return _m_prop_verticalPosition;
            }
            set
            {
                _m_prop_verticalPosition = value;
            }
        }

        public float verticalPosition
        {
            get { return this._prop_verticalPosition.Value; }
            set { this._prop_verticalPosition.Value = value; }
        }


        public static readonly Guid _fieldID_Columns = new Guid("dbe4b39e-94ca-458e-a8f9-9d07ce694d59");        //!< field id is key to metadata

        private VELNENEX.Core.IContainerValueProperty<MultipositionColumn> _m_prop_Columns;
        public virtual VELNENEX.Core.IContainerValueProperty<MultipositionColumn> _prop_Columns
        {
            get
            {
                if (null == _m_prop_Columns)
                    _CreateProperty(_fieldID_Columns, ref _m_prop_Columns);
                return _m_prop_Columns;
            }
            set
            {
                _m_prop_Columns = value;
            }
        }

        /// <summary>
        /// Returns the container property object itself, not a copy of its entries. The setter
        /// swaps in a whole container object, and a null assignment makes the next read create a
        /// new one.
        /// </summary>
        public VELNENEX.Core.IContainerValueProperty<MultipositionColumn> Columns
        {
            get { return this._prop_Columns; }
            set { this._prop_Columns = value; }
        }

    }
}
