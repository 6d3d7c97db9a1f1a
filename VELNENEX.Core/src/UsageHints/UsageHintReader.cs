/*
 * Answers questions about model types from attributes on their CLR classes and properties.
 * Type-level queries resolve an object ID through the repository to a VELNENEX type, take its
 * underlying CLR type and look there for the abstract, sealed or primary-derived-type attribute.
 * Property-level queries take a CLR type and a property name directly.
 */
using System;
using System.Linq;
using System.Reflection;

using Tools.General;
using Tools.General.Reflection;

using VELNENEX.Core.Reflection;
using VELNENEX.Core.Types;

using log4net;

namespace VELNENEX.Core.UsageHints
{
    public static class UsageHintReader
    {
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns null when the repository has no such type or its underlying CLR type is missing;
        /// only the second case is logged.
        /// </summary>
        static System.Type GetClrType(ObjectID typeID, IRepository repository)
        {
            VELNENEX.Core.Types.Type oa_type = repository.TryGet<VELNENEX.Core.Types.Type>(typeID);
            if (oa_type == null)
            {
                return null;
            }

            System.Type result = oa_type._UnderlyingType;
            if (result == null)
            {
                Log.Error($"{oa_type}.{nameof(VELNENEX.Core.Types.Type._UnderlyingType)} is unexpectedly null.");
                return null;
            }

            return result;
        }
        public static bool IsAbstractType(ObjectID typeID, IRepository repository)
        {
            var clr_type = GetClrType(typeID, repository);
            // An unresolved type gives false, the same answer as a type without the attribute.
            if (clr_type == null) return false;

            bool result = AttributeHelper.HasCustomClassAttribute<AbstractTypeAttribute>(clr_type, false);
            return result;
        }

        public static bool IsSealedType(ObjectID typeID, IRepository repository)
        {
            System.Type clr_type = GetClrType(typeID, repository);
            if (clr_type == null) return false;

            bool result = AttributeHelper.HasCustomClassAttribute<SealedTypeAttribute>(clr_type, false);
            return result;
        }

        public static System.Type PrimaryDerivedType(ObjectID typeID, IRepository repository)
        {
            var clr_type = GetClrType(typeID, repository);
            // Null stands both for an unresolved type and for a type without the attribute.
            if (clr_type == null) return null;

            PrimaryDerivedTypeAttribute primaryDerivedTypeAttribute = AttributeHelper.GetCustomClassAttribute<PrimaryDerivedTypeAttribute>(clr_type, false);
            return primaryDerivedTypeAttribute?.PrimaryDerivedType;
        }

        /// <summary>
        /// Maps the primary derived CLR type back to an object ID through ClassIdReader.
        /// ObjectID.Null means the attribute is absent or the type was not resolved.
        /// </summary>
        public static ObjectID PrimaryDerivedTypeID(ObjectID typeID, IRepository repository)
        {
            var primaryDerivedType = PrimaryDerivedType(typeID, repository);
            if (primaryDerivedType == null)
                return VELNENEX.Core.ObjectID.Null;

            ObjectID result = ClassIdReader.FromType(primaryDerivedType);
            return result;
        }

        public static SpecialObjectType SpecialObjectPropertyType(System.Type type, string propertyName)
        {
            SpecialObjectPropertyAttribute specialObjectPropertyAttribute = AttributeHelper.GetPropertyAttribute<SpecialObjectPropertyAttribute>(type, propertyName);
            // Gives SpecialObjectType.None when the property has no such attribute.
            return specialObjectPropertyAttribute?.Type ?? SpecialObjectType.None;
        }

        public static bool IsMultiLineTextProperty(System.Type type, string propertyName)
        {
            MultiLineTextPropertyAttribute attribute = AttributeHelper.GetPropertyAttribute<MultiLineTextPropertyAttribute>(type, propertyName);
            // The presence of the attribute alone marks the property as multi-line.
            bool isMultiLineTextProperty = attribute != null;
            return isMultiLineTextProperty;
        }
        public static ObjectID PropertyTypeConstraint(System.Type type, string propertyName)
        {
            // The constraints are class-level attributes, each naming the property it applies to,
            // and are matched here by exact name. None gives ObjectID.Null; two for the same
            // property, for example both naming "Owner", throw InvalidOperationException.
            var attributes = AttributeHelper.GetCustomClassAttributes<PropertyTypeConstraintAttribute>(type, false);
            var applicableAttributes = attributes.Where(attribute => attribute.PropertyName == propertyName).ToArray();
            if (applicableAttributes.Length == 0) return ObjectID.Null;
            if (applicableAttributes.Length > 1) throw new InvalidOperationException("Multiple PropertyTypeConstraintAttributes for the same property");

            // After the checks above exactly one attribute remains, so Single cannot throw.
            System.Type constrainedType = applicableAttributes.Single().ConstrainedType;
            ObjectID ID = VELNENEX.Core.Reflection.ClassIdReader.FromType(constrainedType);
            return ID;
        }
        public static NumericPrecisionAttribute GetNumericPrecision(System.Type type, string propertyName)
        {
            // The attribute is returned as it is, with no default put in its place when it is
            // absent.
            var result = AttributeHelper.GetPropertyAttribute<NumericPrecisionAttribute>(type, propertyName);
            return result;
        }
    }
}
