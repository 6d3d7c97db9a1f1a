/*
 * Holds a pair of ObjectIDs, Key and Value, each kept in a repository property that is created the
 * first time it is read. The static ComplexField holders are shared by all instances, while the
 * property objects belong to each instance; the class also implements IGroupBarrier.
 */
using System;
using VELNENEX.Core.Properties;

namespace VELNENEX.Core
{
    public class KeyValue : Object, IGroupBarrier
    {
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0001-000000000203");

        /// <summary>
        /// Shared across all KeyValue instances and writable through the public static setter.
        /// </summary>
        internal static ComplexField _m_field_Key = null;
        public static ComplexField _field_Key
        {
            get { return KeyValue._m_field_Key; }
            set { KeyValue._m_field_Key = value; }
        }
        private IValueProperty<ObjectID> _m_prop_Key = null;
        public static readonly Guid _fieldID_Key = new Guid("7D51A693-822F-4470-8AC6-1BD332744F96");
        /// <summary>
        /// Created once via _CreateProperty with _fieldID_Key and cached, so Key reads and writes
        /// reach the same property unless the setter replaces it.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Key
        {
            get
            {
                if (this._m_prop_Key == null)
                {
                    this._CreateProperty<IValueProperty<ObjectID>>(KeyValue._fieldID_Key, ref this._m_prop_Key);
                }
                return _m_prop_Key;
            }
            set { _m_prop_Key = value; }
        }
        public ObjectID Key
        {
            get
            {
                return this._prop_Key.Value;
            }
            set
            {
                this._prop_Key.Value = value;
            }
        }

        internal static ComplexField _m_field_Value = null;
        public static ComplexField _field_Value
        {
            get { return KeyValue._m_field_Value; }
            set { KeyValue._m_field_Value = value; }
        }
        private IValueProperty<ObjectID> _m_prop_Value = null;
        public static readonly Guid _fieldID_Value = new Guid("7D51A693-822F-4470-8AC6-1BD332744F97");
        /// <summary>
        /// Same lazy creation as _prop_Key, keyed by _fieldID_Value instead.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Value
        {
            get
            {
                if (this._m_prop_Value == null)
                {
                    this._CreateProperty<IValueProperty<ObjectID>>(KeyValue._fieldID_Value, ref this._m_prop_Value);
                }
                return _m_prop_Value;
            }
            set { _m_prop_Value = value; }
        }
        /// <summary>
        /// Like Key, getting or setting Value first creates its property if needed.
        /// </summary>
        public ObjectID Value
        {
            get
            {
                return this._prop_Value.Value;
            }
            set
            {
                this._prop_Value.Value = value;
            }
        }

        public KeyValue(IComplexProperty parent)
            : base(parent)
        {
        }
    }
}
