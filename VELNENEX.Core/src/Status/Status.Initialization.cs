/*
 * Base class of status objects. IsOk is virtual and defaults to false; Information and Success
 * override it to true, while Error, Severe and Warning keep false.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Status : Object
    {
        #region Constructors
        
        public Status(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods
        
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion

        #region Public properties

        public virtual Boolean IsOk
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
