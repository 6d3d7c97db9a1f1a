using System;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Tasks;

namespace VELNENEX.Core
{
   /// <summary>
   /// Erzeugt für ein Objektfeld ComplexProperty auf das das SyncModel nicht reagiert. 
   /// Wirft aber auch keinen Fehler.
   /// </summary>
   internal class ComplexFieldInternal : ComplexField
   {
      /// <summary>
      /// Konstruktor
      /// </summary>
      /// <param name="parent"></param>
      public ComplexFieldInternal(IComplexProperty parent)
         : base(parent)
      {
      }
      /// <summary>
      /// Erzeugt für ein Objektfeld ComplexProperty
      /// </summary>
      public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         // Init and expression are deliberately left out, so this field never computes or
         // initialises a value.
         IPropertyBase result = _FieldType._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
         return result;
      }
   }
}
