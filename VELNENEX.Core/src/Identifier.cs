/*
 * Identifier is a Dictionary subtype that also implements IEnumeratable; it adds only its class
 * IDs and a constructor that passes the parent to the base.
 */
using System.Collections.Generic;

namespace VELNENEX.Core
{
    public class Identifier : Dictionary, Types.IEnumeratable
    {
        public const string _ClassIDString = "0AC0AC0A-C0AC-0BEC-0002-000000000118";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly ObjectID _ClassID_Write = new ObjectID("22E627EA-F2B2-4915-9786-062598181EA7");

        public Identifier(IComplexProperty parent)
            : base(parent)
        {
        }
    }
}
