/*
 * Holds the ObjectID of the Severe status class, parsed from a fixed GUID string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Severe
    {
        #region Object IDs

        public static readonly ObjectID _ClassID  = new ObjectID("2CBC26DD-392F-4B47-9C27-E8A5AA1AC23C");

        #endregion
    }
}
