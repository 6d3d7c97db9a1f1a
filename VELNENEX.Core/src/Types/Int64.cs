/*
 * Converts 64-bit integer properties between repository storage and four other forms: XML element
 * content, queued remote modifications, an eight-byte binary stream and a copy into another
 * property. _Serialize and _Deserialize form a pair that writes and reads exactly eight bytes per
 * value. Deserializing uses the context to choose between a silent field write and a notifying
 * set.
 */
using System;
using System.IO;
using System.Text;

using VELNENEX.Core.Attributes;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
  /// <summary>
  /// Repository type for 64-bit integers.
  /// </summary>
  public class Int64 : Type
  {
    public Int64(IComplexProperty parent)
      : base(parent, typeof(long))
    {
    }

    public override bool IsPrimitive()
    {
      return true;
    }

    /// <summary>
    /// A malformed number is not caught here, unlike in the float type, so the reader's exception
    /// reaches the caller. The result reports whether the reader is at the end of input.
    /// </summary>
    public override bool _Import(IPropertyBase target, ImportContext context)
    {
      var targetValue = target as IValueProperty<long>;
      if (targetValue != null)
        targetValue._Value = context.Reader.ReadContentAsLong();
      return context.Reader.EOF;
    }

    public override bool _RemoteImport (ImportContext context, Detail detailHead, Detail detail)
    {
      long value = context.Reader.ReadContentAsLong();
      // The change is queued as eight bytes in machine byte order, the same width that ReadInt64
      // consumes.
      context.Repository.PushModification (new ValueChanged(detailHead, BitConverter.GetBytes (value)));
      return context.Reader.EOF;
    }

    public override void _Reorganize (ReorganisationContext context, IPropertyBase prop)
    {
    }

    public override void _Deserialize(IDeserializationContext context, System.IO.BinaryReader input, IPropertyBase target)
    {
      var intValue = target as IValueProperty<long>;
      // A target that is not a long property consumes nothing from the stream.
      if (intValue != null)
      {
        long value = input.ReadInt64();
        if (context.Silent)
          intValue._Value = value;
        else
          intValue.SetValue(value, context.NotifyValueChanged, context.PushModification);
      }
    }

    public override void _Serialize(SerializationContext context, IPropertyBase prop, System.IO.BinaryWriter output)
    {
      // A missing property is written as a zero value, so a reader expecting eight bytes keeps
      // its alignment.
      var longValue = prop as IValueProperty<long>;
      if (longValue != null)
        output.Write(longValue.Value);
      else
        output.Write(0L);
    }

    public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
    {
      var sourceValue = source as IValueProperty<long>;
      var targetValue = target as IValueProperty<long>;
      // Both sides must be long properties. The copy goes through Value, and the method returns
      // null in every case.
      if (sourceValue != null && targetValue != null)
        targetValue.Value = sourceValue.Value;
      return null;
    }
  }
}
