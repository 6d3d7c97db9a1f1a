using System;
using System.Linq;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    /// <summary>
    /// Represents an override of a field in a base class.  This class uses properties to define it's
    /// contents from the XMLDB.  The <c>FieldProperty</c>'s have been made directly accessible
    /// here for performance sake.  They can be accesed through the general property handler
    /// <c>Field</c> as well.
    /// </summary>
#if !ALLOWRECOMP
	[VELNENEX.Core.UsageHints.SealedType()]
#endif
    public class ComplexOverride : ComplexValue, INameProvider
    {
        private static readonly ILog Log = LogManager.GetLogger
            (MethodInfo.GetCurrentMethod().DeclaringType);

        #region Field Properties

        #region BaseField

        public static readonly Guid _fieldID_BaseField = new Guid("0AC0AC0A-C0AC-F1ED-0115-000000000001");

        // WARNING: Do _NOT_ ever try to create this property in an update (only in a create), 
        // otherwise you will loose inheritance !!!!!  DO NOT CHANGE THE BELOW LINE TO NULL !!!!!
        internal  static ComplexField   _m_field_BaseField = null;
        public static ComplexField      _field_BaseField
        {
            get { return _m_field_BaseField; }
            set { _m_field_BaseField = value; }
        }


        private IValueProperty<Guid>    _m_prop_BaseField = null;
        public virtual IValueProperty<Guid>      _prop_BaseField
        {
            get
            {
                if (_m_prop_BaseField == null)
                    this._CreateProperty(_fieldID_BaseField, ref _m_prop_BaseField);
                return _m_prop_BaseField;
            }
            set { _m_prop_BaseField = value; }
        }

        /// <summary>
        /// Gets/Sets the ID of the field being overriden from the base class.
        /// </summary>
        public Guid BaseField
        {
            get { return _prop_BaseField.Value; }
            set { _prop_BaseField.Value = value; }
        }
        #endregion

        #region Expression

        public static readonly Guid _fieldID_Expression = new Guid("0AC0AC0A-C0AC-F1ED-0115-000000000002");


        // WARNING: Do _NOT_ ever try to create this property in an update (only in a create), 
        // otherwise you will loose inheritance !!!!!  DO NOT CHANGE THE BELOW LINE TO NULL !!!!!
        internal static ComplexField _m_field_Expression = null;
        public static ComplexField _field_Expression
        {
            get { return _m_field_Expression; }
            set { _m_field_Expression = value; }
        }

        private IValueProperty<string>  _m_prop_Expression = null;
        public virtual IValueProperty<string>    _prop_Expression
        {
            get
            {
                if (_m_prop_Expression == null)
                    this._CreateProperty(_fieldID_Expression, ref _m_prop_Expression);
                return _m_prop_Expression;
            }
            set { _m_prop_Expression = value; }
        }

        /// <summary>
        /// Gets/Sets the static expression will be used by FieldTypeProperty for expressions in
        /// a class derived from us.
        /// </summary>
        public string Expression
        {
            get { return _prop_Expression.Value; }
            set { _prop_Expression.Value = value; }
        }
        #endregion

        #region Init

        public static readonly Guid _fieldID_Init = new Guid("0AC0AC0A-C0AC-F1ED-0115-000000000003");

        // WARNING: Do _NOT_ ever try to create this property in an update (only in a create), 
        // otherwise you will loose inheritance !!!!!  DO NOT CHANGE THE BELOW LINE TO NULL !!!!!
        internal static ComplexField _m_field_Init = null;
        public static ComplexField _field_Init
        {
            get { return _m_field_Init; }
            set { _m_field_Init = value; }
        }

        private IValueProperty<string> _m_prop_Init = null;
        public virtual IValueProperty<string> _prop_Init
        {
            get
            {
                if (_m_prop_Init == null)
                    this._CreateProperty(_fieldID_Init, ref _m_prop_Init);
                return _m_prop_Init;
            }
            set { _m_prop_Init = value; }
        }

        /// <summary>
        /// Gets/Sets the static Init, this Init will be used by FieldTypeProperty for Inits in
        /// a class derived from us.
        /// </summary>
        public string Init
        {
            get { return _prop_Init.Value; }
            set { _prop_Init.Value = value; }
        }
        #endregion

        #endregion

        #region Constructors

		public ComplexOverride(IComplexProperty parent) : base(parent) { }

		#endregion

		#region GetName

		/// <summary>
        /// Gets the name of this object.
        /// </summary>
        /// <returns>The name of this object.</returns>
        public string GetName(IRepository repository)
        {
            ComplexField baseField = GetBaseField();
            return baseField?.Name;
        }

        /// <summary>
        /// Gets the base field this item overrides from the type descriptor.
        /// </summary>
        /// <returns>Base Field helper object if found, null otherwise.</returns>
        public ComplexField GetBaseField()
        {
            if (BaseField == Guid.Empty)
            {
                Log.Debug("GetBaseField: BaseField ID not set. Returning null.");
                return null;
            }

            // find the field with the defined guid
            // get info about the classes that the overrides belong to
            ObjectType extensionClass = _This as ObjectType;
            if (extensionClass == null)
            {
                Log.Error("GetBaseField: Cannot determine declaring class");
                return null;
            }

            Dictionary<Guid, ComplexField> fieldIds = extensionClass._FieldIDTable;

            if (fieldIds == null)
            {
                Log.Error("GetBaseField: _FieldIDTable is null");
                return null;
            }

            // return the field with the defined guid
            if(!fieldIds.ContainsKey(BaseField))
            {
                Log.Error($"GetBaseField: {nameof(extensionClass._FieldIDTable)} does not contain {nameof(BaseField)} ({BaseField})");
                return null;
            }
            return (fieldIds[BaseField]);
        }
        #endregion
    }
}
