/*
 * Declares the class ID of Identity twice: once as a string constant and once as an ObjectID built
 * from that string.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class Identity
    {
        public const string _ClassIDString = "651b0e68-4f34-4826-8116-d669f4999497";
        #region Object IDs

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
    }
}
