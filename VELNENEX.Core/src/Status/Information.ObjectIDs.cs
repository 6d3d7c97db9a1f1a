/*
 * Holds the ObjectID of the Information status class, parsed from a fixed GUID string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Information
    {
        #region Object IDs

        public static readonly ObjectID _ClassID  = new ObjectID("58CEF96A-D8AE-41BF-BD1B-26BF8F92AB9E");

        #endregion
    }
}
