/*
 * Holds the ObjectID of the Error status class, parsed from a fixed GUID string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Error
    {
        #region Object IDs

        public static readonly ObjectID _ClassID  = new ObjectID("00F1C606-0F60-4F3E-B43A-FF98AF6B894C");

        #endregion
    }
}
