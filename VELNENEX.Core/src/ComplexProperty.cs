/*
 * Wraps a complex value in a property node and reaches that value's fields through the value's own
 * Guid and name indexers. The public constructor picks the concrete value class from the given
 * type or from the generic argument, builds it with this property as its only constructor
 * argument, and can run its initialization. ComplexValueType must be set before _GetChildType or
 * _Obsolete_Type is read, because its getter throws while it is null. Modifications with a
 * FieldDetail are passed on to the named field together with the rest of the detail chain.
 */
using System;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
  public class ComplexProperty<TPropertyType, TParentIndexType>
    : 
    SourceProperty<TPropertyType, TParentIndexType>, 
    IComplexProperty
  where TPropertyType : ComplexValue
  {
    private ComplexType m_ComplexValueType;

    internal ComplexProperty (IPropertyBase parent, TParentIndexType parentIndex, ComplexType complexValueType)
      :
      base (complexValueType, parent, parentIndex, default (TPropertyType))
    {
      ComplexValueType = complexValueType;
    }

    public ComplexProperty (IPropertyBase parent, TParentIndexType parentIndex, bool callInitialize, VELNENEX.Core.Types.Type valueType)
      :
      base (valueType, parent, parentIndex, default (TPropertyType)) // PropertyType is our definition of how to create 'Value'
    {
      // ComplexValueType is set only when the type is a ComplexType; any other type leaves it null
      // unless the ObjectTypeID case below fills it in.
      if (valueType != null)
      {
        if (valueType is ComplexType)
        {
          ComplexValueType = valueType as ComplexType;
        }
      }

      // A value is created only when it is a reference type and the base constructor left it null.
      // Activator passes exactly one argument, so the concrete class needs a constructor that
      // takes this property.
      if (typeof (TPropertyType).IsClass && (_Value == null) )
      {
        if ((valueType != null) && (valueType._UnderlyingType != null))
        {
          _Value = (TPropertyType) Activator.CreateInstance (valueType._UnderlyingType, new object [] { this });
        }
        else
        {
          _Value = (TPropertyType) Activator.CreateInstance (typeof (TPropertyType), new object[] { this });
        }

        if (valueType == null)
        {
          // When no type is given, a property indexed by Standard.ObjectTypeID uses its own new
          // value as both its complex type and its property type. In that case parentIndex must be
          // castable to ObjectID.
          if ((ObjectID) (object) parentIndex == Standard.ObjectTypeID)
          {
            ComplexValueType = _Value as ComplexType;
            PropertyType = _Value as VELNENEX.Core.Types.Type;
          }
        }

        // Initialization runs only after the value and its types are in place.
        if (callInitialize)
        {
          _Value._CallInitialize ();
        }
      }
    }

    public ComplexProperty (IPropertyBase parent, TParentIndexType parentIndex, ComplexType complexValueType, VELNENEX.Core.Types.Type valueType)
      :
      this (parent, parentIndex, true, valueType)
    {
    }

    #region Properties

    public VELNENEX.Core.Types.ComplexType ComplexValueType
    {
      get
      {
        if (m_ComplexValueType == null)
        {
          throw new Exception (string.Format ("ComplexValueType not set !"));
        }

        return m_ComplexValueType;
      }

      set
      {
        m_ComplexValueType = value;
      }
    }

    public override ComplexValue _ComplexScope
    {
      get
      {
        return Value;
      }
    }

    public object ComplexValue
    {
      get
      {
        return Value;
      }

      set
      {
        Value = (TPropertyType) value;
      }
    }

    public Object ObjectValue
    {
      get
      {
        return Value as Object;
      }
    }

    public override VELNENEX.Core.Types.Type _GetChildType (object childIndex)
    {
      ComplexField componentType;

      // childIndex must be a Guid. A field ID that is not in the type's table returns null instead
      // of throwing.
      if (ComplexValueType._FieldIDTable.TryGetValue ((Guid) childIndex, out componentType))
      {
        return componentType._FieldType;
      }

      return null;
    }

    public override VELNENEX.Core.Types.Type _Obsolete_Type
    {
      get
      {
        return ComplexValueType;
      }
    }

    #endregion

    #region IModificationAgent

    public IPropertyBase this[Guid index]
    {
      get
      {
        return Value[index];
      }
    }

    /// <summary>
    /// The as-cast returns null both for an unknown field and for a field whose value type is not
    /// T.
    /// </summary>
    public IValueProperty<T> Field<T> (Guid fieldID)
    {
      return this[fieldID] as IValueProperty<T>;
    }

    public IPropertyBase this[string index]
    {
      get
      {
        return Value[index];
      }
    }

    public IValueProperty<T> Field<T> (string fieldName)
    {
      return this[fieldName] as IValueProperty<T>;
    }

    /// <summary>
    /// Only a FieldDetail is handled. The field is found by ID and receives the inner Link, so each
    /// property consumes one level of the detail path. Any other detail, or an unknown field, is
    /// ignored.
    /// </summary>
    public override void ApplyModification (Modification.Modification modification, Modification.Detail detail)
    {
      FieldDetail fieldDetail = detail as FieldDetail;

      if (fieldDetail != null)
      {
        IPropertyBase subject = this[fieldDetail.FieldID];
        ValueChanged modVC = modification as ValueChanged;

        if (subject != null)
        {
          subject.ApplyModification (modification, fieldDetail.Link);
        }
      }
    }

    #endregion
  }
}
