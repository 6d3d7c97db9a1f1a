/*
 * A Link subclass whose _func_Internal ignores its target argument and returns the application's
 * internal folder.
 */
using System.Collections.Generic;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class InternalLink : Link
    {
        public static readonly ObjectID _ClassID = new ObjectID("187C3057-47D0-4D32-8C16-2BDDEB30E49F");

        public InternalLink(IComplexProperty parent)
            : base(parent)
        {
        }

        public Dictionary _func_Internal(IDependenceTarget target)
        {
            Dictionary folder = this._Application._InternalFolder;
            return folder;
        }
    }
}
