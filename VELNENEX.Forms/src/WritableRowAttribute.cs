namespace VELNENEX.Forms
{
    using System;

    /// <summary>
    /// Marks a property that stays writable in a row that is otherwise read-only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WritableRowAttribute : Attribute
    {
    }
}
