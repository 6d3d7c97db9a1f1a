namespace VELNENEX.Forms
{
    using System;

    /// <summary>
    /// Marks a property whose change rebuilds the row it is shown in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ChangeRowAttribute : Attribute
    {
    }
}
