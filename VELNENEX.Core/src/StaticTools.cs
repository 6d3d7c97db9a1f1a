/*
 * Removes one ObjectID from an ObjectID container. It scans from the end, so when the ID appears
 * more than once, only the last occurrence is removed. It returns true only if something was
 * removed, and false for a null container or when the ID is not found.
 */
using System;
using System.Collections.Generic;

using Tools.General.Crypto;
using Tools.General;
using System.Linq;


namespace VELNENEX.Core
{
	public class StaticTools
	{

        /// <summary>
        /// Removes value from the ObjectIDContainer
        /// </summary>
        /// <param name="container">Container containing objects</param>
        /// <param name="removeID">Object to remove</param>
        public static bool RemoveObjectIDFromContainer(IContainerProperty<ObjectID> container, ObjectID removeID)
        {
            if (container == null)
            {
                return false;
            }

            // The index starts at Count and is decremented before use, so an empty container skips
            // the loop and returns false. For Count 3, the checks run on indices 2, 1 and 0.
            int i = container.Count;
            while (0 < i)
            {
                i--;
                if (container[i].Equals(removeID))
                {
                    container.Remove(i);
                    return true;
                }
            }
            return false;
        }



    }
}
