/*
 * Value subclass holding one float; the constructor passes the parent to Value and _Initialize
 * only calls the base version.
 */
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Status.Exceptions;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class FloatValue : Value
    {
        #region Constructors

        public FloatValue(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods

        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
    }
}
