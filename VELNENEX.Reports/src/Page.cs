/*
 * Declares the Page report object with two single ObjectID properties, Body and Footer. Both
 * follow the same pattern: a field ID Guid, a property object created through _CreateProperty on
 * first access and cached, and a public accessor that reads and writes that object's Value.
 */
using System;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Report page with a body and a footer group.
    /// </summary>
    public class Page : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "6eb208f1-9971-4dab-beb1-2b6bf7399718";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Page(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Passed to _CreateProperty to identify the Body field of this class.
        /// </summary>
        public static readonly Guid _fieldID_Body = new Guid("5b340ce0-e72b-4b38-8255-9753c7e8c0f3");
        private IValueProperty<ObjectID> _m_prop_Body;
        public virtual IValueProperty<ObjectID> _prop_Body
        {
            get
            {
                // Created only on the first get and cached; assigning _prop_Body swaps the object
                // that Body reads and writes.
                if (_m_prop_Body == null)
                    _CreateProperty(_fieldID_Body, ref _m_prop_Body);
                return _m_prop_Body;
            }
            set { _m_prop_Body = value; }
        }
        public ObjectID Body
        {
            // Goes through _prop_Body, so the first read or write of Body also triggers the lazy
            // creation.
            get { return _prop_Body.Value; }
            set { _prop_Body.Value = value; }
        }

        public static readonly Guid _fieldID_Footer = new Guid("ce757a02-fdda-4cce-8e55-235344e816ac");
        private IValueProperty<ObjectID> _m_prop_Footer;
        public virtual IValueProperty<ObjectID> _prop_Footer
        {
            get
            {
                // Same lazy creation as _prop_Body, keyed by _fieldID_Footer.
                if (_m_prop_Footer == null)
                    _CreateProperty(_fieldID_Footer, ref _m_prop_Footer);
                return _m_prop_Footer;
            }
            set { _m_prop_Footer = value; }
        }
        public ObjectID Footer
        {
            get { return _prop_Footer.Value; }
            set { _prop_Footer.Value = value; }
        }
    }
}
