/*
 * Field definition for a record's access-control entry, stored as an ObjectID reference. Property
 * creation uses the generic source, babbling and proxy property kinds over ObjectID. Traversal and
 * export only happen when the context enables them, and copying assigns the ACL chosen by the copy
 * context instead of the source value.
 */
using System;
using VELNENEX.Core.Tasks;

namespace VELNENEX.Core
{
   public class ComplexFieldACL : ComplexFieldHeader
   {
      public ComplexFieldACL(IComplexProperty parent)
         : base(parent)
      {
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         // The property is built over ObjectID, because ACL values are references.
         return _FieldType._CreateProperty(typeof(SourceProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         return _FieldType._CreateProperty(typeof(BabblingProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      public override IPropertyBase _CreateProxyProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         return _FieldType._CreateProperty(typeof(ProxyProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, null, null);
      }

      public override TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>
         (TContextType context, IPropertyBase prop, Types.Type._TraverseObjectHandler<TContextType> objectHandler, 
                                                    Types.Type._DescendTestHandler<TContextType> descendTest, 
                                                    Types.Type._DescendTestField<TContextType> descendFieldTest, 
                                                    Types.Type._TraverseHandler<TReturnType,TContextType> handler, 
                                                    TP1 P1, TP2 P2)
      {
         // ACL fields are visited only when the traversal context enables them; otherwise
         // traversal yields the default of TReturnType.
         if (context.TraverseACL)
         {
            return base._Traverse<TReturnType,TContextType,TP1,TP2>(context, prop, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
         }
         else
         {
            return default(TReturnType);
         }
      }

      public override bool _Import(IPropertyBase target, ImportContext context)
      {
         bool result = base._Import(target, context);
         return result;
      }

      public override void _Export(IExportContext context, IPropertyBase prop)
      {
         // With the SkipACL option set, nothing is written for this field, not even the name
         // comment.
         if ((context.Options & ExportOptions.SkipACL) == 0)
         {
            base._Export(context, prop);
         }
      }

      public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
      {
         IValueProperty<ObjectID> prop = target as IValueProperty<ObjectID>;
         // A local copy takes the ACL from the copy context, not from the source property, and the
         // method returns null rather than a new property; the remote variant pushes the same ACL
         // as its bytes.
         prop.Value = context.NewACL;
         return null;
      }

      public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail)
      {
         ((IPropertyBase)context.DstRepository).PushModification(new Modification.ValueChanged(detailHead, context.NewACL.ToByteArray()));
      }
   }
}
