/*
 * Adapts Guid to the Type model. XML import parses a textual GUID, and remote import queues the
 * GUID as a modification. Binary serialization writes the 16 bytes of Guid.ToByteArray, and
 * deserialization reads them back in the same layout.
 */
using System;
using System.IO;

using VELNENEX.Core.Attributes;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
  public class ID : Type
  {
    public ID (IComplexProperty parent)
      : base(parent, typeof(Guid))
    {
    }

    public override bool IsPrimitive ()
    {
      return true;
    }

    public override bool _Import (IPropertyBase target, ImportContext context)
    {
      var targetValue = target as IValueProperty<Guid>;
      if (targetValue != null)
      {
        string value = context.Reader.ReadContentAsString ();
        // A string the Guid constructor cannot parse throws FormatException, and nothing here
        // catches it.
        targetValue._Value = new Guid(value);
      }
      return context.Reader.EOF;
    }

    public override bool _RemoteImport (ImportContext context, Detail detailHead, Detail detail)
    {
      string value = context.Reader.ReadContentAsString ();
      Guid guid = new Guid(value);
      // The modification payload is the 16-byte array form, the same bytes _Serialize writes.
      context.Repository.PushModification (new ValueChanged(detailHead, guid.ToByteArray ()));
      return context.Reader.EOF;
    }

    public override void _Reorganize (ReorganisationContext context, IPropertyBase prop)
    {
    }

    public override void _Serialize (SerializationContext context, IPropertyBase prop, BinaryWriter output)
    {
      // Nothing is written for a non-Guid property.
      var typedValue = prop as IValueProperty<Guid>;
      if (typedValue != null)
        output.Write (typedValue.Value.ToByteArray ());
    }

    public override void _Deserialize (IDeserializationContext context, BinaryReader input, IPropertyBase target)
    {
      var typedValue = target as IValueProperty<Guid>;
      if (typedValue != null)
      {
        // Exactly 16 bytes are consumed. If the stream ends early, ReadBytes returns fewer and the
        // Guid constructor throws ArgumentException.
        Guid value = new Guid(input.ReadBytes (16));
        if (context.Silent)
        {
          typedValue._Value = value;
        }
        else
        {
          typedValue.SetValue (value, context.NotifyValueChanged, context.PushModification);
        }
      }
    }

    public override IPropertyBase _LocalCopy (LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
    {
      var sourceValue = source as IValueProperty<Guid>;
      var targetValue = target as IValueProperty<Guid>;
      if (sourceValue != null && targetValue != null)
      {
        targetValue.Value = sourceValue.Value;
      }
      // Always returns null.
      return null;
    }
  }
}
