/*
 * Supplies the Message property object, created on the first get through base._CreateProperty
 * keyed by _fieldID_Message. Assigning null makes the next get create a new one.
 */
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Status
    {
        #region Locators
        public virtual IValueProperty<string> _prop_Message
        {
            get
            {
                if (this._m_prop_Message == null)
                {
                    base._CreateProperty(_fieldID_Message, ref _m_prop_Message);
                }
                return _m_prop_Message;
            }
            set { _m_prop_Message = value; }
        }
        private IValueProperty<string> _m_prop_Message;
        #endregion
    }
}
