using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Tools.General
{
    /// <summary>Compares objects by reference, ignoring any Equals override.</summary>
    public class IdentityEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            // RuntimeHelpers.GetHashCode ignores GetHashCode overrides and so stays consistent
            // with reference equality.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
