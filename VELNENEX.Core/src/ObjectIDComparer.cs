/*
 * Compares objects by their ObjectID. Two nulls are equal, a null and a non-null are not, and
 * otherwise the IDs decide with ==. Hashing follows the same rule, so null hashes to 0 and objects
 * with equal IDs share a hash.
 */
using System;
using System.Collections.Generic;

namespace VELNENEX.Core
{
    public class ObjectIDComparer : IEqualityComparer<Object>
    {
        #region IEqualityComparer<Object> Members

        public Boolean Equals(Object x, Object y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return (x.ObjectID == y.ObjectID);
        }

        public int GetHashCode(Object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return obj.ObjectID.GetHashCode();
        }
        #endregion
    }
}
