using System;
using System.IO;
using VELNENEX.Core.Tasks;

namespace VELNENEX.Core
{
   public class ComplexFieldClass : ComplexFieldHeader
   {
      public ComplexFieldClass(IComplexProperty parent)
         : base(parent)
      {
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         // Class fields always store an ObjectID.
         return _FieldType._CreateProperty(typeof(SourceProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         return _FieldType._CreateProperty(typeof(BabblingProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      public override TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>
         (TContextType context, IPropertyBase prop, Types.Type._TraverseObjectHandler<TContextType> objectHandler,
                                                    Types.Type._DescendTestHandler<TContextType> descendTest,
                                                    Types.Type._DescendTestField<TContextType> descendFieldTest,
                                                    Types.Type._TraverseHandler<TReturnType, TContextType> handler,
                                                    TP1 P1, TP2 P2)
      {
         // Class fields are only visited when the context asks for them.
         if (context.TraverseClass)
         {
            return base._Traverse<TReturnType, TContextType, TP1, TP2>(context, prop, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
         }
         else
         {
            return default(TReturnType);
         }
      }

      public override void _Serialize(SerializationContext context, IPropertyBase prop, System.IO.BinaryWriter output)
      {
         // IMPORTANT: Always skip serialization of the 'Class' property, because this is a serialization artefakt that is
         // not suppoted internally. The class field will be added by the serialization source and it is expected that the
         // target (this) has already a property to set the 'Class' field of the containging group to.
         // 
         // Intentionally left blanck.
      }

      public override void _Deserialize(IDeserializationContext context, System.IO.BinaryReader input, IPropertyBase target)
      {
         Console.WriteLine("WARNING: ComplexFieldClass::_Deserialize should skip \"Class\" Property");
         // Nothing is skipped despite the warning. The value is still read from the stream, so the
         // reader stays aligned for any data that does contain this field.
         _FieldType._Deserialize(context, input, target);
      }

      public override void _Export(IExportContext context, IPropertyBase prop)
      {
         // IMPORTANT: Always skip export of the 'Class' property, because this is a serialization artefakt that is
         // not suppoted internally. The class field will be added by the serialization source and it is expected that the
         // target (this) has already a property to set the 'Class' field of the containing group to.
         // 
         // Intentionally left blanck.
      }

      public override Boolean _Import(IPropertyBase target, ImportContext context)
      {
         Console.WriteLine("WARNING: ComplexFieldClass::_Import should skip \"Class\" Property");
         bool result = base._Import(target, context);
         return result;
      }

      public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
      {
         // Copies never carry the Class field; the destination is expected to supply its own value
         // for it.
         return null;
      }

      /// <summary>
      /// Remote copies likewise push nothing for this field.
      /// </summary>
      public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail)
      {
      }
   }
}
