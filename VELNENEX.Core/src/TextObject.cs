/*
 * Stored object class holding one string field, MultilineText. Its value property is built lazily
 * from the field ID and cached in the instance.
 */
using System;

namespace VELNENEX.Core
{
    /// <summary> stored object holding a multi-line text </summary>
    public class TextObject : Object
    {
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000275");

        public static readonly Guid _fieldID_MultilineText = new Guid("0AC0AC0A-C0AC-0BEC-0275-000000000001");
        /// <summary>
        /// This static field description is shared by all TextObject instances. Within this class
        /// it changes only through the _field_MultilineText setter.
        /// </summary>
        internal static ComplexField _m_field_MultilineText;
        private IValueProperty<string> _m_prop_MultilineText;

        public TextObject(IComplexProperty parent) : base(parent)
        {
        }

        public static ComplexField _field_MultilineText
        {
            get { return _m_field_MultilineText; }
            set { _m_field_MultilineText = value; }
        }

        public virtual IValueProperty<string> _prop_MultilineText
        {
            // The wrapper is created once, on the first get, by passing the backing field by ref
            // to _CreateProperty. Later gets reuse it, and the setter can swap it without creating
            // a new one.
            get { if (_m_prop_MultilineText == null) _CreateProperty(_fieldID_MultilineText, ref _m_prop_MultilineText); return _m_prop_MultilineText; }
            set { _m_prop_MultilineText = value; }
        }

        public string MultilineText
        {
            // Reading or writing the text first goes through _prop_MultilineText, so it triggers
            // that lazy creation.
            get { return _prop_MultilineText.Value; }
            set { _prop_MultilineText.Value = value; }
        }
    }
}
