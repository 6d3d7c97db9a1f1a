using System;

namespace VELNENEX.Core
{
    /// <summary> marks the backing field of a stored value property with the ID of its field type </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ComplexValuePropertyAttribute : Attribute
    {
        public string Type { get; set; }
    }
}
