/*
 * Models one function parameter as a complex value with a Name and a Type reference, both lazily
 * created properties. It resolves the referenced Type, reports the parameter's index in its owning
 * list and builds expression code for itself.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.UsageHints;

namespace VELNENEX.Core.Types
{
    [SealedType(null)]
    public class Parameter : ComplexValue, IMember
    {
        public static readonly Guid _fieldID_Name = new Guid(@"0AC0AC0A-C0AC-F1ED-0113-000000000001");
        public static readonly Guid _fieldID_Type = new Guid(@"0AC0AC0A-C0AC-F1ED-0113-000000000002");

        /// <summary>
        /// Static slots shared by every Parameter instance, read and written through _field_Name
        /// and _field_Type.
        /// </summary>
        internal static ComplexField _m_field_Name;
        IValueProperty<string> _m_prop_Name = default(IValueProperty<string>);
        internal static ComplexField _m_field_Type;
        IValueProperty<ObjectID> _m_prop_Type = default(IValueProperty<ObjectID>);

        public Parameter(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The resolved Type is cached only when the lookup finds one, so a failed lookup is
        /// retried on the next read. Once cached, a later change to Type is not picked up.
        /// </summary>
        private Type _m_ParameterType = null;
        public Type _ParameterType {
            get {
                if(_m_ParameterType == null) {
                    _m_ParameterType = this._Repository.tryGet<Type>(this.Type);
                }
                return this._m_ParameterType;
            }
        }
        /// <summary>
        /// The index under which a ChildProperty&lt;int&gt; holds this parameter; -3 when it is
        /// held any other way.
        /// </summary>
        public int _Number {
            get {
                ChildProperty<int> prop = this._Property as ChildProperty<int>;
                if(prop != null) {
                    return prop._ParentIndex;
                }
                return -3;
            }
        }
        /// <summary>
        /// Builds a Parameter code node for this parameter from subject; the parameter list is not
        /// used.
        /// </summary>
        public virtual CodeBase GenerateCode(CodeBase subject, List<CodeBase> parameter) {
            return VELNENEX.Core.Expression.Code.Parameter.Create(subject, this);
        }

        public static ComplexField _field_Name
        {
            get {
                return _m_field_Name;
            }
            set {
                _m_field_Name = value;
            }
        }
        public virtual IValueProperty<string> _prop_Name
        {
            get {
                if(_m_prop_Name == null) this._CreateProperty<IValueProperty<string>>(_fieldID_Name, ref _m_prop_Name);
                return _m_prop_Name;
            }
            set {
                _m_prop_Name = value;
            }
        }
        public string Name
        {
            get {
                return _prop_Name.Value;
            }
            set {
                _prop_Name.Value = value;
            }
        }

        public static ComplexField _field_Type
        {
            get {
                return _m_field_Type;
            }
            set {
                _m_field_Type = value;
            }
        }
        public virtual IValueProperty<ObjectID> _prop_Type
        {
            get {
                if(_m_prop_Type == null) this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Type, ref _m_prop_Type);
                return _m_prop_Type;
            }
            set {
                _m_prop_Type = value;
            }
        }
        public ObjectID Type
        {
            get {
                return _prop_Type.Value;
            }
            set {
                _prop_Type.Value = value;
            }
        }
    }
}
