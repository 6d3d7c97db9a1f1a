/*
 * Exposes the status text as a string, read and written through the lazily created _prop_Message
 * property.
 */
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Status
    {
        #region Accessors (get/set)
        public string Message
        {
            get { return _prop_Message.Value; }
            set { _prop_Message.Value = value; }
        }
        #endregion
    }
}
