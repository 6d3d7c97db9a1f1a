namespace VELNENEX.Core.UsageHints
{
    /// <remarks>
    /// Sealed has no meaning on core types.
    /// </remarks>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class AbstractTypeAttribute
        : UsageHintAttribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class NumericPrecisionAttribute
        : UsageHintAttribute
    {
        public float DefaultIncrement { get; }
        public string DefaultStringFormat { get; }

        public NumericPrecisionAttribute(float defaultIncrement)
            : this(defaultIncrement, "G")
        {
        }

        public NumericPrecisionAttribute(string defaultStringFormat)
            :this(1.0f, defaultStringFormat)
        {
        }

        /// <summary>
        /// Increments of zero or less are logged and replaced with 1.0, so DefaultIncrement is
        /// always positive.
        /// </summary>
        public NumericPrecisionAttribute(float defaultIncrement, string defaultStringFormat)
        {
            // Only the value is checked. A null string format is stored as given.
            if (defaultIncrement <= 0.0f)
            {
                Log.Error($"Invalid increment {defaultIncrement}");
                defaultIncrement = 1.0f;
            }
            DefaultIncrement = defaultIncrement;
            DefaultStringFormat = defaultStringFormat;
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    public class MultiLineTextPropertyAttribute
        : UsageHintAttribute
    {
    }

    /// <remarks>
    /// Primary derived type is the marker which tells a parameter dictionary shall be
    /// added to a parameter class on the UI.
    /// </remarks>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class PrimaryDerivedTypeAttribute
        : UsageHintAttribute
    {
        /// <summary>
        /// The type that marks a parameter dictionary shall be added to a parameter class on the
        /// UI. Null is stored as given.
        /// </summary>
        public PrimaryDerivedTypeAttribute(System.Type primaryDerivedType)
        {
            PrimaryDerivedType = primaryDerivedType;
        }

        public System.Type PrimaryDerivedType { get; }
    }

    /// <summary>
    /// Derives from Attribute directly rather than UsageHintAttribute and declares no
    /// AttributeUsage, so the defaults apply: any target, once per element.
    /// </summary>
    public class PropertyTypeConstraintAttribute
        : System.Attribute
    {
        public PropertyTypeConstraintAttribute(string propertyName, System.Type constrainedType, string comment = null)
        {
            PropertyName = propertyName;
            ConstrainedType = constrainedType;
            Comment = comment;
        }

        public string PropertyName { get; }
        public System.Type ConstrainedType { get; }
        public string Comment { get; }
    }


    /// <remarks>
    /// Sealed types are those which can be added to parameter and other category dictionaries
    /// and cannot have derived ones.
    /// </remarks>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public class SealedTypeAttribute
        : UsageHintAttribute
    {
        public string Comment { get; }
        public SealedTypeAttribute(string comment = null)
        {
            Comment = comment;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SpecialObjectPropertyAttribute
        : UsageHintAttribute
    {
        public SpecialObjectType Type { get; }

        /// <summary>
        /// Identifies which special object the marked property stands for.
        /// </summary>
        public SpecialObjectPropertyAttribute(SpecialObjectType type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// Inherited is left at its default (true), so the marker also applies to overriding
    /// properties.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class SystemPropertyAttribute
        : UsageHintAttribute
    {
    }

    /// <summary>
    /// Hints wich may help the UI work in a certain way.
    /// </summary>
    public abstract class UsageHintAttribute : System.Attribute
    {
    }
}
