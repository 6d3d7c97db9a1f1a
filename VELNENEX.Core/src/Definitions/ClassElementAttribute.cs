using System;

namespace VELNENEX.Core.Definitions.Attributes
{
    /// <summary>
    /// The database field a property of a code-defined class stands for, by its field ID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ClassElementAttribute : Attribute
    {
        public string FieldID { get; set; }
    }
}
