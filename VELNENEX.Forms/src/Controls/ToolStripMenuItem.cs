/*
 * Stored menu entry with one field, Click, which holds an object ID. Its property is created on
 * first use and cached.
 */
namespace VELNENEX.Forms.Controls
{
    using System;
    using VELNENEX.Core;

    /// <summary>
    /// Stored menu entry of a View; Click holds the ID of the action object run on a click.
    /// </summary>
    public class ToolStripMenuItem : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c05";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// This Guid keys the Click field when the property is created.
        /// </summary>
        public static readonly Guid _fieldID_Click = new Guid("6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d05");

        private IValueProperty<ObjectID> _m_prop_Click;

        public ToolStripMenuItem(IComplexProperty parent) : base(parent) { }

        public virtual IValueProperty<ObjectID> _prop_Click
        {
            get
            {
                // The first get calls _CreateProperty with the Click field ID and stores the
                // result by ref. Later gets return that stored wrapper, and the setter replaces it
                // outright.
                if (_m_prop_Click == null)
                    _CreateProperty(_fieldID_Click, ref _m_prop_Click);
                return _m_prop_Click;
            }
            set { _m_prop_Click = value; }
        }

        public ObjectID Click
        {
            // Reading Click goes through _prop_Click, so it also triggers the lazy creation.
            get { return _prop_Click.Value; }
            set { _prop_Click.Value = value; }
        }
    }
}
