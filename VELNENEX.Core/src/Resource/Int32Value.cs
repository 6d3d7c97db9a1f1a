/*
 * Value subclass holding one 32-bit integer; the constructor passes the parent to Value and
 * _Initialize only calls the base version.
 */
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Status.Exceptions;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class Int32Value : Value
    {
        #region Constructors

        public Int32Value(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods

        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
    }
}
