using System;

namespace VELNENEX.Core
{
    /// <summary> marks the backing field of a stored container property with its field type and CLR collection type </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ComplexContainerValuePropertyAttribute : Attribute
    {
        public string Type { get; set; }
        public string CollectionType { get; set; }
    }
}
