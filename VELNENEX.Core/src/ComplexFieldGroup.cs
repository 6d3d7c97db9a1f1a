/*
 * Field definition for a record's group membership, stored as an ObjectID reference. It creates
 * group-specific source and babbling properties, never traverses or copies its value, and on
 * remote import records the referenced group in the import context instead of setting a value.
 */
using System;
using VELNENEX.Core.Tasks;

namespace VELNENEX.Core
{
   public class ComplexFieldGroup : ComplexFieldHeader
   {
      public ComplexFieldGroup(IComplexProperty parent)
         : base(parent)
      {
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         // Group-specific property kinds over ObjectID are used here, while proxies use the
         // generic ProxyProperty.
         return _FieldType._CreateProperty(typeof(GroupSourceProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         return _FieldType._CreateProperty(typeof(GroupBabblingProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      public override IPropertyBase _CreateProxyProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         return _FieldType._CreateProperty(typeof(ProxyProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, null, null);
      }

      public override TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>(TContextType context, IPropertyBase prop, Types.Type._TraverseObjectHandler<TContextType> objectHandler, Types.Type._DescendTestHandler<TContextType> descendTest, Types.Type._DescendTestField<TContextType> descendFieldTest, Types.Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
      {
         // Traversal never descends into the group reference, whatever the context requests.
         return default(TReturnType);
      }

      public override void _Export(IExportContext context, IPropertyBase prop)
      {
         base._Export(context, prop);
      }

      public override Boolean _Import(IPropertyBase target, ImportContext context)
      {
         Boolean result = base._Import(target, context);
         return (result);
      }

      public override bool _RemoteImport(ImportContext context, Modification.Detail detailHead, Modification.Detail detail)
      {
         // The reader's current value is resolved to an ObjectID reference; only a valid result is
         // recorded, mapping the object being imported to that group in context.ObjectsGroup.
         String value = context.Reader.Value;
         ObjectID other = context.GetReference(value, true);
         if (other.IsValid())
         {
            context.ObjectsGroup.Add(context.CurrentObjectID, other);
         }

         // The reader is advanced past the value whether or not the reference resolved, and the
         // method reports success either way.
         context.Reader.Read();

         return true;
      }

      public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
      {
         // Local copies leave the group untouched and return null; remote copies likewise push
         // nothing.
         return null;
      }

      public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail)
      {
      }
   }
}
