namespace VELNENEX.Presentation.Design
{
    using System;

    /// <summary>
    /// Names the translation key of a property's description shown in the property editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field)]
    public class DescriptionI18NAttribute : Attribute
    {
        public DescriptionI18NAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
