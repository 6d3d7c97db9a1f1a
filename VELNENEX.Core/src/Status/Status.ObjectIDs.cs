/*
 * Holds the Message field ID that _prop_Message uses as its key, the ObjectID of the Status class,
 * and a further ObjectID named _StatusDictID, each parsed from a fixed GUID string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Status
{
    public partial class Status
    {
        #region Object IDs
        public static readonly Guid _fieldID_Message = new Guid("534AF798-9672-4E82-B395-B5E56A7CDAF9");

        public static readonly ObjectID _ClassID  = new ObjectID("C944F0AB-8F18-49B2-AE64-AE2B39E3AF80");
        public static readonly ObjectID _StatusDictID  = new ObjectID("F5771BD0-62C0-45F0-A9BF-15E37957F277");

        #endregion
    }
}
