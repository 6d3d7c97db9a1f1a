/*
 * Object subclass whose constructor passes the parent to Object and whose _Initialize only calls
 * the base version.
 */
using System;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class Identity : Object
    {
        #region Constructors

        public Identity(IComplexProperty parent)
            : base(parent)
        {
        }

        #endregion

        #region Public methods

        public override void _Initialize()
        {
            base._Initialize();
        }

        #endregion
    }
}
