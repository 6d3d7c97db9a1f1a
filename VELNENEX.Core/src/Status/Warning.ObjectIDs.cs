/*
 * Holds the ObjectID of the Warning status class, parsed from a fixed GUID string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Warning
    {
        #region Object IDs

        public static readonly ObjectID _ClassID  = new ObjectID("64809ABA-339F-4B2F-88BB-04517BE1081E");

        #endregion
    }
}
