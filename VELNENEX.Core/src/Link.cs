/*
 * A repository object holding one ObjectID, Reference, which also serves as its distinguished
 * property. The reference property is created lazily from _fieldID_Reference, so asking for the
 * distinguished property creates it too.
 */
using System;
using VELNENEX.Core.Properties;

namespace VELNENEX.Core
{
    public class Link : Object, IGroupBarrier
    {
        /// <summary>
        /// String form of the same ID as _ClassID, usable where a compile-time constant is
        /// required, such as attribute arguments.
        /// </summary>
        public const String _ClassIDString = "0AC0AC0A-C0AC-0BEC-0002-000000000119";
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000119");

        /// <summary>
        /// Goes through _prop_Reference rather than the backing field, so reading it creates the
        /// reference property if it is missing.
        /// </summary>
        public override IPropertyBase _DistinguishedProperty
        {
            get
            {
                return _prop_Reference;
            }
        }

        internal static ComplexField _m_field_Reference = null;
        public static ComplexField _field_Reference
        {
            get { return Link._m_field_Reference; }
            set { Link._m_field_Reference = value; }
        }
        private IValueProperty<ObjectID> _m_prop_Reference = null;
        public static readonly Guid _fieldID_Reference = new Guid("7D51A693-822F-4470-8AC6-1BD332743E95");
        public virtual IValueProperty<ObjectID> _prop_Reference
        {
            get
            {
                if (this._m_prop_Reference == null)
                {
                    this._CreateProperty<IValueProperty<ObjectID>>(Link._fieldID_Reference, ref this._m_prop_Reference);
                }
                return _m_prop_Reference;
            }
            set { _m_prop_Reference = value; }
        }
        public ObjectID Reference
        {
            get
            {
                return this._prop_Reference.Value;
            }
            set
            {
                this._prop_Reference.Value = value;
            }
        }

        public Link(IComplexProperty parent)
            : base(parent)
        {
        }
    }
}
