/*
 * Status subclass for success outcomes. Unlike the Status base class, it reports IsOk as true.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Success : Status
    {
        #region Constructors
        
        public Success(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods
        
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Always true, whatever the Message holds.
        /// </summary>
        public override Boolean IsOk
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
