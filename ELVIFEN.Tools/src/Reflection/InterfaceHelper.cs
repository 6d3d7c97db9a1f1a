using System;
using System.Linq;

namespace ELVIFEN.Tools.Reflection
{
    /// <summary>
    /// Reflection helpers for interfaces.
    /// </summary>
    public static class InterfaceHelper
    {
        /// <summary>
        /// True if type is a class or struct (not the interface itself) that implements
        /// interfaceType, a generic interface definition included.
        /// </summary>
        public static bool ImplementsInterface(Type type, Type interfaceType)
        {
            if (type == null || interfaceType == null || type.IsInterface || !interfaceType.IsInterface)
                return false;
            return type.GetInterfaces().Any(i => i == interfaceType
                || (interfaceType.IsGenericTypeDefinition && i.IsGenericType && i.GetGenericTypeDefinition() == interfaceType));
        }
    }
}
