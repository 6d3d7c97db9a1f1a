/*
 * Copies a list into a new list, either sharing the same items or cloning each one through
 * ICloneable; a null source returns null.
 */
using System;
using System.Collections.Generic;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    public static class ListExtension
    {
        public static List<T> CopyList<T>(this List<T> source)
        {
            List<T> commands = new List<T>();
            if (source != null)
            {
                commands = new List<T>();
                foreach (var item in source)
                {
                    commands.Add(item);
                }
            }
            else
            {
                return null;
            }
            return commands;

        }

        /// <summary>
        /// Each Clone result is cast back to T, so a Clone that returns another type throws
        /// InvalidCastException, and a null item makes the Clone call throw.
        /// </summary>
        public static List<T> CloneList<T>(this List<T> source) where T:ICloneable
        {
            List<T> commands = new List<T>();
            if (source != null)
            {
                commands = new List<T>();
                foreach (var item in source)
                {
                    commands.Add((T)item.Clone());
                }
            }
            else
            {
                return null;
            }
            return commands;

        }
    }
}
