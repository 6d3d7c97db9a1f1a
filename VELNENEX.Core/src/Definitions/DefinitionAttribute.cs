using System;

namespace VELNENEX.Core.Definitions
{
    /// <summary>
    /// Marks a class whose database class definition is declared in code by the Class and
    /// ClassElement attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DefinitionAttribute : Attribute
    {
    }
}
