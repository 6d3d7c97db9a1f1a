/*
 * Adapts int to the Type model: zero counts as empty. Values are read from XML and OA input,
 * queued as four-byte remote modifications, serialized as four bytes and copied locally. Static
 * _func_ helpers expose conversions and formatting to expressions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using VELNENEX.Core.Attributes;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Types
{
  public class Int32 : VELNENEX.Core.Types.Type
  {
    public Int32(IComplexProperty parent)
      : base(parent, typeof(int))
    {
    }

    public override bool IsPrimitive()
    {
      return true;
    }

    public override bool IsEmpty(IPropertyBase prop)
    {
      var intValue = prop as IValueProperty<int>;
      // Null or non-int properties, and the value 0, count as empty.
      return intValue == null || intValue.Value == 0;
    }

    public override bool _Import(IPropertyBase target, ImportContext context)
    {
      var targetValue = target as IValueProperty<int>;
      if (targetValue != null)
        targetValue._Value = context.Reader.ReadContentAsInt();
      return context.Reader.EOF;
    }

    public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
    {
      var targetValue = target as IValueProperty<int>;
      int value;
      if (targetValue == null)
        return false;
      // Returns false when the target is not an int property or the OA context cannot parse an
      // integer; the target changes only on success.
      if (!context._ImportInteger(followers, out value))
        return false;
      targetValue.Value = value;
      return true;
    }

    public override bool _RemoteImport (ImportContext context, Detail detailHead, Detail detail)
    {
      var value = context.Reader.ReadContentAsInt();
      context.Repository.PushModification(new ValueChanged(detailHead, BitConverter.GetBytes(value)));
      return context.Reader.EOF;
    }

    public override void _Reorganize (ReorganisationContext context, IPropertyBase prop)
    {
    }

    public override void _Serialize(SerializationContext context, IPropertyBase prop, System.IO.BinaryWriter output)
    {
      var intValue = prop as IValueProperty<int>;
      // A non-int property still writes 0. This keeps every slot at four bytes, so later values in
      // the stream stay aligned for the reader.
      if (intValue != null)
        output.Write(intValue.Value);
      else
        output.Write((int)0);
    }

    public override void _Deserialize(IDeserializationContext context, System.IO.BinaryReader input, IPropertyBase target)
    {
      var intValue = target as IValueProperty<int>;
      // A non-int target throws without consuming its four bytes, unlike the serializer's zero
      // fallback.
      if (intValue != null)
      {
        int value = input.ReadInt32();
        if (context.Silent)
          intValue._Value = value;
        else
          intValue.SetValue(value, context.NotifyValueChanged, context.PushModification);
      }
      else
        throw new Exception("Target is NULL");
    }

    public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
    {
      var sourceValue = source as IValueProperty<int>;
      var targetValue = target as IValueProperty<int>;
      if ((sourceValue != null) && (targetValue != null))
        targetValue.Value = sourceValue.Value;
      return null;
    }
    public static float _func_Float(int value, IDependenceTarget target)
    {
        return (float)value;
    }
    public static int _func_Abs (int value, IDependenceTarget target)
    {
      // Math.Abs(int.MinValue) throws OverflowException, since +2147483648 does not fit in an int.
      return Math.Abs (value);
    }
    public static double _func_Pow2(int value, IDependenceTarget target)
    {
        // Returns a double: 10 gives 1024 and -1 gives 0.5.
        return Math.Pow(2, value);
    }
    public static string _func_ToString(int value, IDependenceTarget target)
    {
        return value.ToString();
    }
    public static string _func_ToString(int value, IDependenceTarget target, string format)
    {
        try
        {
            // For example, format "D5" on 42 gives "00042".
            return value.ToString(format);
        }
        catch ( Exception e)
        {
            // An invalid format string is reported on the console and default formatting is
            // returned, so callers never see the exception.
            Console.WriteLine("ERROR: int32.ToString(format) Wrong format-string:{0}", format);
            return value.ToString();
        }
    }
  }
}
