/*
 * Declares an ID subtype that adds nothing but a constructor passing its parent to ID.
 */
using Tools.General;
using Tools.General.IO;

using VELNENEX.Core.Modification;

using log4net;

namespace VELNENEX.Core.Types
{
    public class ClassFieldID : ID
    {
        public ClassFieldID(IComplexProperty parent)
            : base(parent)
        { }
    }
}
