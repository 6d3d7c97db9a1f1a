/*
 * Defines a field by a Name and a DataType ObjectID, both held in repository properties that are
 * created on first access from fixed field GUIDs. The DataType ID is resolved through the
 * repository into a Types.Type object, and from that into two System.Type values: the underlying
 * type and the value type. Each result is computed lazily and cached in its member field, so
 * reading _UnderlyingFieldType or _UnderlyingFieldValueType runs the repository lookup in
 * _FieldType first.
 */
using System;
using VELNENEX.Core.Properties;

namespace VELNENEX.Core
{
    public class InterfaceField : ComplexValue
    {
        public static readonly ObjectID _ClassID = new ObjectID("5a0fd829-0f92-4f8d-9375-f6122afdc9c6");
        public static readonly ObjectID _ContainerTypeID = new ObjectID("164c56bc-db30-43b0-81d4-ad87aacd571a");

        /// <summary>
        /// The repository's type object; the two fields below hold System.Type results derived from
        /// it.
        /// </summary>
        protected Types.Type m_FieldType;
        protected Type m_UnderlyingFieldType;
        protected Type _m_UnderlyingFieldValueType;

        /// <summary>
        /// Static, so it is shared by every InterfaceField instance rather than kept per object.
        /// </summary>
        internal static ComplexField _m_field_Name = null;
        public static ComplexField _field_Name
        {
            get { return InterfaceField._m_field_Name; }
            set { InterfaceField._m_field_Name = value; }
        }
        private IValueProperty<string> _m_prop_Name = null;
        public static readonly Guid _fieldID_Name = new Guid("1efdc03a-9199-412c-bcd2-9764eb021d3d");
        /// <summary>
        /// Created on first read through _CreateProperty with _fieldID_Name and stored in the
        /// backing field, so later reads return the same property until the setter replaces it.
        /// </summary>
        public virtual IValueProperty<string> _prop_Name
        {
            get
            {
                if (this._m_prop_Name == null)
                {
                    this._CreateProperty<IValueProperty<String>>(InterfaceField._fieldID_Name, ref this._m_prop_Name);
                }
                return _m_prop_Name;
            }
            set { _m_prop_Name = value; }
        }
        /// <summary>
        /// Reads and writes both go through _prop_Name, so the first access of either creates the
        /// property.
        /// </summary>
        public string Name
        {
            get
            {
                return this._prop_Name.Value;
            }
            set
            {
                this._prop_Name.Value = value;
            }
        }

        internal static ComplexField _m_field_DataType = null;
        public static ComplexField _field_DataType
        {
            get { return InterfaceField._m_field_DataType; }
            set { InterfaceField._m_field_DataType = value; }
        }
        private IValueProperty<ObjectID> _m_prop_DataType = null;
        public static readonly Guid _fieldID_DataType = new Guid("d891e154-2c7b-428b-ba80-b0a14f974c72");
        /// <summary>
        /// Same lazy creation as _prop_Name, keyed by _fieldID_DataType.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_DataType
        {
            get
            {
                if (this._m_prop_DataType == null)
                {
                    this._CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(InterfaceField._fieldID_DataType, ref this._m_prop_DataType);
                }
                return _m_prop_DataType;
            }
            set { _m_prop_DataType = value; }
        }
        public ObjectID DataType
        {
            get
            {
                return this._prop_DataType.Value;
            }
            set
            {
                this._prop_DataType.Value = value;
            }
        }

        public InterfaceField(IComplexProperty parent)
            : base(parent)
        {
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        /// <summary>
        /// A null DataType is only logged and the lookup still runs. If the repository has no
        /// object for the ID, the miss is logged and null is returned without caching, so the next
        /// read tries again; an object that is found but is not a Types.Type throws.
        /// </summary>
        public Types.Type _FieldType
        {
            get
            {
                if (this.m_FieldType == null)
                {
                    if (this.DataType.IsNull())
                    {
                        Console.WriteLine("ERROR: (ComplexField) DataType is NULL.");
                    }
                    IComplexProperty cp = this._Repository.getObject(this.DataType);

                    if (cp != null)
                    {
                        this.m_FieldType = cp.ComplexValue as Types.Type;
                        if (this.m_FieldType == null)
                        {
                            throw new Exception("_FieldType in Field Definition not initialized.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("DataType {0} of Field: {1} not found!", this.DataType, this.Name);
                    }
                }
                return m_FieldType;
            }
            // The internal setter fills the cache directly, so the repository lookup is skipped.
            internal set
            {
                this.m_FieldType = value;
            }
        }
        /// <summary>
        /// Stays null while _FieldType cannot be resolved; throws when the resolved type has no
        /// underlying type, so any non-null result gets cached.
        /// </summary>
        public Type _UnderlyingFieldType
        {
            get
            {
                if (this.m_UnderlyingFieldType == null)
                {
                    Types.Type _m_GenericFieldType = this._FieldType;
                    if (_m_GenericFieldType != null)
                    {
                        this.m_UnderlyingFieldType = this._FieldType._UnderlyingType;
                        if (this.m_UnderlyingFieldType == null)
                        {
                            throw new Exception("_GenericFieldType in Field Definition not initialized.");
                        }
                    }
                }
                return m_UnderlyingFieldType;
            }
            internal set
            {
                this.m_UnderlyingFieldType = value;
            }
        }
        public Type _UnderlyingFieldValueType
        {
            get
            {
                if (this._m_UnderlyingFieldValueType == null)
                {
                    Types.Type _m_GenericFieldType = this._FieldType;
                    if (_m_GenericFieldType != null)
                    {
                        // A field whose type is a Types.ObjectType gets typeof(ObjectID) as its
                        // value type instead of the type's own _UnderlyingValueType; every other
                        // type supplies its own.
                        if (_m_GenericFieldType is Types.ObjectType)
                            _m_UnderlyingFieldValueType = typeof(ObjectID);
                        else
                            _m_UnderlyingFieldValueType = _m_GenericFieldType._UnderlyingValueType;

                        if (this._m_UnderlyingFieldValueType == null)
                        {
                            throw new Exception("_m_GenericFieldValueType in Field Definition not initialized.");
                        }
                    }
                }
                return _m_UnderlyingFieldValueType;
            }
        }
    }
}
