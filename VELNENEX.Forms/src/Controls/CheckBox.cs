/*
 * Stored control object with two fields. FieldID is a Guid naming the shown field, and Enabled
 * holds a boolean expression value. Each field has a lazily created value property, and the
 * FieldID and Enabled accessors read and write through it.
 */
namespace VELNENEX.Forms.Controls
{
    using System;
    using VELNENEX.Core;
    using VELNENEX.Core.Expression;

    /// <summary>
    /// Stored check box of a View or report, bound to the field FieldID of the shown object;
    /// Enabled is an expression deciding whether it can be changed.
    /// </summary>
    public class CheckBox : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c06";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Each stored field is keyed by a Guid like this one. FieldID holds a value of that same
        /// kind to name the bound field.
        /// </summary>
        public static readonly Guid _fieldID_FieldID = new Guid("6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d06");
        public static readonly Guid _fieldID_Enabled = new Guid("6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d07");

        /// <summary>
        /// A null backing field means the property has not been created yet. The getters below
        /// check exactly that.
        /// </summary>
        private IValueProperty<Guid> _m_prop_FieldID;
        private IValueProperty<ExpressionValue<bool>> _m_prop_Enabled;

        public CheckBox(IComplexProperty parent) : base(parent) { }

        public virtual IValueProperty<Guid> _prop_FieldID
        {
            get
            {
                // On first access, _CreateProperty fills the backing field by ref for the FieldID
                // field ID, and the same wrapper is returned afterwards.
                if (_m_prop_FieldID == null)
                    _CreateProperty(_fieldID_FieldID, ref _m_prop_FieldID);
                return _m_prop_FieldID;
            }
            set { _m_prop_FieldID = value; }
        }

        public Guid FieldID
        {
            get { return _prop_FieldID.Value; }
            set { _prop_FieldID.Value = value; }
        }

        public virtual IValueProperty<ExpressionValue<bool>> _prop_Enabled
        {
            get
            {
                // This works the same way for Enabled, with a property typed as
                // ExpressionValue<bool>. The stored value is the expression object itself, not a
                // computed bool.
                if (_m_prop_Enabled == null)
                    _CreateProperty(_fieldID_Enabled, ref _m_prop_Enabled);
                return _m_prop_Enabled;
            }
            set { _m_prop_Enabled = value; }
        }

        public ExpressionValue<bool> Enabled
        {
            // The getter returns the expression value unevaluated. Whoever uses it decides when to
            // evaluate it.
            get { return _prop_Enabled.Value; }
            set { _prop_Enabled.Value = value; }
        }
    }
}
