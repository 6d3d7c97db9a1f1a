/*
 * Holds the ObjectID of the Success status class, parsed from a fixed GUID string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Success
    {
        #region Object IDs

        public static readonly ObjectID _ClassID  = new ObjectID("4953DA07-303F-4AD7-B72E-81F810F7E737");

        #endregion
    }
}
