/*
 * Status subclass for errors. It keeps the inherited IsOk of false, and its constructor and
 * _Initialize only defer to Status.
 */
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Error : Status
    {
        #region Constructors
        
        public Error(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods
        
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
    }
}
