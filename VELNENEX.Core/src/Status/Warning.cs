/*
 * Status subclass for warnings. It keeps the inherited IsOk of false, and its constructor and
 * _Initialize only defer to Status.
 */
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Warning : Status
    {
        #region Constructors
        
        public Warning(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods
        
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
    }
}
