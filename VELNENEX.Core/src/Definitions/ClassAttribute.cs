using System;

namespace VELNENEX.Core.Definitions.Attributes
{
    /// <summary>
    /// The database class a code-defined class declares: its default name and its version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ClassAttribute : Attribute
    {
        public string DefaultName { get; set; }
        public int Version { get; set; }
    }
}
