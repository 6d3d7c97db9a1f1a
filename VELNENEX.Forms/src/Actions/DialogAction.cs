/*
 * Menu action type storing one object ID, Dialog. It gives its own class ID, which hides the
 * inherited one, and creates its Dialog property on demand.
 */
namespace VELNENEX.Forms.Actions
{
    using System;
    using VELNENEX.Core;

    /// <summary>
    /// Menu action that opens a dialog; Dialog holds the class ID of the dialog to open.
    /// </summary>
    public class DialogAction : VELNENEX.Core.Actions.Action
    {
        /// <summary>
        /// The new modifier hides the base action's constant, so DialogAction._ClassIDString yields
        /// this value, while code typed as the base still sees the base value.
        /// </summary>
        public new const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c01";
        /// <summary>
        /// The ObjectID is built from the constant above, so the two always agree.
        /// </summary>
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Dialog = new Guid("6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d01");

        private IValueProperty<ObjectID> _m_prop_Dialog;

        public DialogAction(IComplexProperty parent) : base(parent) { }

        public virtual IValueProperty<ObjectID> _prop_Dialog
        {
            get
            {
                // The property is created on the first get only, and later gets reuse the cached
                // wrapper.
                if (_m_prop_Dialog == null)
                    _CreateProperty(_fieldID_Dialog, ref _m_prop_Dialog);
                return _m_prop_Dialog;
            }
            set { _m_prop_Dialog = value; }
        }

        public ObjectID Dialog
        {
            get { return _prop_Dialog.Value; }
            set { _prop_Dialog.Value = value; }
        }
    }
}
