/*
 * Field definition for a record's creation date, held as a DateTime. Creation builds the generic
 * property kinds over DateTime, export honours the SkipDate option, and local and remote copies
 * set the date supplied by the copy context instead of the source's date.
 */
using System;

namespace VELNENEX.Core
{
   public class ComplexFieldCreationDate : ComplexFieldHeader
   {
      public ComplexFieldCreationDate(IComplexProperty parent)
         : base(parent)
      {
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         // Unlike the object-reference header fields, the value type here is DateTime.
         return _FieldType._CreateProperty(typeof(SourceProperty<,>), typeof(DateTime), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      /// <summary>
      /// Erzeigt für ein Objektfeld SourceProperty .
      /// </summary>
      public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
      {
         return _FieldType._CreateProperty(typeof(BabblingProperty<,>), typeof(DateTime), parent, parentIndexType, parentIndex, initExpression, expression);
      }

      public override IPropertyBase _CreateProxyProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex)
      {
         // Proxy creation passes no init value or expression.
         return _FieldType._CreateProperty(typeof(ProxyProperty<,>), typeof(DateTime), parent, parentIndexType, parentIndex, null, null);
      }

      public override void _Export(IExportContext context, IPropertyBase prop)
      {
         // ExportOptions need to be considered.
         if ((context.Options & ExportOptions.SkipDate) == 0)
         {
            base._Export(context, prop);
         }
         // else do not export creation date
      }

      public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
      {
         IValueProperty<DateTime> prop = target as IValueProperty<DateTime>;
         // Copies get context.NewCreationDate, so a copied record carries a new creation date
         // rather than the original one; the remote variant sends that date in its binary DateTime
         // encoding as eight bytes.
         prop.Value = context.NewCreationDate;
         return null;
      }

      public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail)
      {
         ((IPropertyBase)context.DstRepository).PushModification(new Modification.ValueChanged(detailHead, BitConverter.GetBytes(context.NewCreationDate.ToBinary())));
      }
   }
}
