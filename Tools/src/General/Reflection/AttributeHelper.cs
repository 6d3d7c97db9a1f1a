using System;
using System.Linq;
using System.Reflection;

namespace Tools.General.Reflection
{
    /// <summary>
    /// Typed look-ups of custom attributes on classes and on properties named by string.
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>All attributes of type T on the class (with inherit also from base classes).</summary>
        public static T[] GetCustomClassAttributes<T>(Type type, bool inherit) where T : Attribute
        {
            return type.GetCustomAttributes(typeof(T), inherit).Cast<T>().ToArray();
        }

        /// <summary>The first attribute of type T on the class, or null.</summary>
        public static T GetCustomClassAttribute<T>(Type type, bool inherit) where T : Attribute
        {
            return GetCustomClassAttributes<T>(type, inherit).FirstOrDefault();
        }

        public static bool HasCustomClassAttribute<T>(Type type, bool inherit) where T : Attribute
        {
            return type.IsDefined(typeof(T), inherit);
        }

        /// <summary>
        /// The attribute of type T on the public or non-public instance or static property
        /// propertyName of type (the most derived declaration when a property is hidden with
        /// "new"; attributes of overridden base properties count), or null if there is no such
        /// property or attribute.
        /// </summary>
        public static T GetPropertyAttribute<T>(Type type, string propertyName) where T : Attribute
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                | BindingFlags.Static | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperties(flags).FirstOrDefault(p => p.Name == propertyName);
                if (property != null)
                    return (T)Attribute.GetCustomAttribute(property, typeof(T), true);
            }
            return null;
        }
    }
}
