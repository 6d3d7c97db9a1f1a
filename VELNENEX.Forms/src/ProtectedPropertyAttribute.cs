namespace VELNENEX.Forms
{
    using System;

    /// <summary>
    /// Marks a property that only users with the right to change protected values may edit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ProtectedPropertyAttribute : Attribute
    {
    }
}
