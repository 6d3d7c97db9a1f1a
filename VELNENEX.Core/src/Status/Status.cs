/*
 * A static ComplexField for Message, shared by every Status instance and null until something
 * assigns it through _field_Message.
 */
using VELNENEX.Core.Attributes;

namespace VELNENEX.Core.Status
{
    public partial class Status
    {
        internal static ComplexField _m_field_Message;

        #region Properties

        public static ComplexField _field_Message
        {
            get { return _m_field_Message; }
            set { _m_field_Message = value; }
        }
        #endregion
    }
}
