/*
 * Field definition for a record's name. Both creation methods first fetch the cached init value
 * and expression for the field's scope, then pick the property kind by whether an expression
 * exists: a stored name property without one, a computed name property with one. Proxies go
 * straight to the field type.
 */
using System;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Tasks;
using VELNENEX.Core.Expression.Code;

namespace VELNENEX.Core
{
   /// <summary>
   /// INTERNAL CLASS -----------------------------------
   /// User Defined Fields are represented internally within a Complex type by an instance of
   /// a class that is derived from ComplexField.
   /// </summary>
   public class ComplexFieldName : ComplexFieldHeader
   {
      public ComplexFieldName(IComplexProperty parent)
         : base(parent)
      {
      }

      

      /// <summary>
      /// Erzeigt für ein Namensfeld SourceProperty. 
      /// </summary>
      /// <param name="parent"></param>
      /// <param name="parentIndexType"></param>
      /// <param name="parentIndex"></param>
      /// <returns></returns>
      public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         System.Object initValue;
         Delegate expressionDelegate;
         // The two-argument _GetVirtualValues returns nulls for a frozen field object, which leads
         // to the stored property kind below.
         _GetVirtualValues(parent, out initValue, out expressionDelegate);
         IPropertyBase newProp;
         // Without an expression the name is stored in a NameSourceProperty; with one it is
         // computed by a NameTargetProperty, both over the field type's underlying value type.
         if (expressionDelegate == null)
         {
            newProp = _FieldType._CreateProperty(typeof(NameSourceProperty<,>), _FieldType._UnderlyingValueType, parent, parentIndexType, parentIndex, initValue, expressionDelegate);
         }
         else
         {
            newProp = _FieldType._CreateProperty(typeof(NameTargetProperty<,>), _FieldType._UnderlyingValueType, parent, parentIndexType, parentIndex, initValue, expressionDelegate);
         }
         return newProp;
      }

      /// <summary>
      /// Erzeigt für ein Namensfeld SourceProperty.
      /// </summary>
      /// <param name="parent"></param>
      /// <param name="parentIndexType"></param>
      /// <param name="parentIndex"></param>
      /// <returns></returns>
      public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         System.Object initValue;
         Delegate expressionDelegate;
         _GetVirtualValues(parent, out initValue, out expressionDelegate);
         IPropertyBase newProp;
         // Same choice for babbling properties: NameBabblingProperty without an expression,
         // NameGossipProperty with one.
         if (expressionDelegate == null)
         {
            newProp = _FieldType._CreateProperty(typeof(NameBabblingProperty<,>), _FieldType._UnderlyingValueType, parent, parentIndexType, parentIndex, initValue, expressionDelegate);
         }
         else
         {
            newProp = _FieldType._CreateProperty(typeof(NameGossipProperty<,>), _FieldType._UnderlyingValueType, parent, parentIndexType, parentIndex, initValue, expressionDelegate);
         }

         return newProp;
      }

     

      public override IPropertyBase _CreateProxyProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         // Unlike the other header fields, proxy creation keeps the field type's own handling and
         // the given value type.
         return _FieldType._CreateProxyProperty(valueType, parent, parentIndexType, parentIndex);
      }
   }
}
