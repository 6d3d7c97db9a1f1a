/*
 * Adapts the CLR float to the framework's Type model. It decides when a value is empty, formats
 * values through the nfi_us provider, and moves values between properties and XML, MDB, OA and
 * binary streams. It also offers static _func_ helpers for expressions. Most instance methods
 * first cast the property to IValueProperty<float>; when the cast fails they do nothing, return an
 * empty string or return false. Binary serialization writes four bytes per float and
 * deserialization reads them back in the same order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tools;
using Tools.General;

namespace VELNENEX.Core.Types
{
  public class Float : Type
  {
    public Float (IComplexProperty parent)
      : base (parent, typeof(float))
    {
    }

    public override bool IsPrimitive ()
    {
      return true;
    }

    public override bool IsEmpty (IPropertyBase prop)
    {
      var value = prop as IValueProperty<float>;
      // Null or non-float properties count as empty. Otherwise magnitudes below 1e-19, compared as
      // double, count as empty: 1e-20f is empty, 1e-18f is not.
      return value == null || Math.Abs (value.Value) < 0.0000000000000000001;
    }

    public override string _ToString (IPropertyBase prop)
    {
      var type = prop as IValueProperty<float>;
      if(type != null)
      {
        // Passing the nfi_us provider explicitly means the current thread culture is not used for
        // the output.
        return type.Value.ToString (nfi_us);
      }
      return "";
    }

    public override string _ToString (IPropertyBase prop, string format, bool blankwhenzero)
    {
      var type = prop as IValueProperty<float>;
      if(type == null)
      {
        return "";
      }
      if(blankwhenzero)
      {
        // With blankwhenzero set, any magnitude not above 1e-10 gives an empty string, e.g. 5e-11
        // gives "" while 0.001 is formatted. NaN also fails the comparison and gives "".
        if(!(0.0000000001 < Math.Abs (type.Value)))
        {
          return "";
        }
      }
      // Util.AutoFloatFormat derives the format actually used from the value and the requested
      // format; both are logged if formatting fails.
      string autoFormat = Util.AutoFloatFormat (type.Value, format);
      try
      {
        return type.Value.ToString (autoFormat, nfi_us);
      }
      catch (Exception x)
      {
        // A format that float.ToString rejects is logged with the value, the requested format and
        // the derived format, and the caller gets the marker string instead of an exception.
        Log.Error (string.Format ("float value:{0} format:{1} => local format:{2} ==>> {3}", 
          type.Value, format, autoFormat, x.Message)); 
        return "?E?.?E?";
      }
    }

    public override void _Export (IExportContext context, IPropertyBase prop)
    {
      var type = prop as IValueProperty<float>;
      context.Writer.WriteValue (type.Value.ToString (nfi_us));
    }

    public override bool _Import (IPropertyBase target, ImportContext context)
    {
      var targetValue = target as IValueProperty<float>;
      if (targetValue != null)
      {
        try
        {
          // On XmlException the message and document URI are logged and the target keeps its
          // previous value; the result is still the reader's EOF state.
          targetValue._Value = context.Reader.ReadContentAsFloat ();
        }
        catch (System.Xml.XmlException error)
        {
          Log.ErrorFormat ("{0} in {1}", error.Message, context.Reader.BaseURI);
        }     
      }
      return context.Reader.EOF;
    }

    public override bool _RemoteImport (ImportContext context, Modification.Detail detailHead, Modification.Detail detail)
    {
      // No property is written here: the parsed value is queued as a ValueChanged modification
      // carrying its four BitConverter bytes in machine byte order.
      float value = context.Reader.ReadContentAsFloat ();
      context.Repository.PushModification (new Modification.ValueChanged (detailHead, BitConverter.GetBytes (value)));
      return context.Reader.EOF;
    }

    public override bool _ImportMDB (IPropertyBase target, string mdbfieldname, ImportMDBContext context)
    {
      var targetValue = target as IValueProperty<float>;
      if (targetValue != null)
      {
        // Always reports success, even when the target is not a float property.
        targetValue.Value = context.GetFloat (mdbfieldname);
      }
      return true;
    }

    public override bool _ImportOA (IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
    {
      var targetValue = target as IValueProperty<float>;
      float value;
      if (targetValue != null)
      {
        // The target is set only when the OA context parses a float; otherwise false is returned
        // and the target is left as it was.
        if (context._ImportFloat (followers, out value))
        {
          targetValue.Value = value;
          return true;
        }
      }
      return false;
    }

    public override void _Reorganize (ReorganisationContext context, IPropertyBase prop)
    {
    }

    public override void _Serialize (SerializationContext context, IPropertyBase prop, System.IO.BinaryWriter output)
    {
      // Nothing is written for a non-float property, so such a slot adds no bytes to the stream.
      var floatValue = prop as IValueProperty<float>;
      if (floatValue != null)
        output.Write (floatValue.Value);
    }

    public override void _Deserialize (IDeserializationContext context, System.IO.BinaryReader input, IPropertyBase target)
    {
      var floatValue = target as IValueProperty<float>;
      if (floatValue != null)
      {
        float value = input.ReadSingle ();
        // Silent mode assigns _Value directly; otherwise SetValue is given the context's notify
        // and modification callbacks.
        if (context.Silent)
        {
          floatValue._Value = value;
        }
        else
        {
          floatValue.SetValue (value,
                               context.NotifyValueChanged,
                               context.PushModification);
        }
      }
    }

    public override IPropertyBase _LocalCopy (LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
    {
      var sourceValue = source as IValueProperty<float>;
      var targetValue = target as IValueProperty<float>;
      if (sourceValue != null && targetValue != null)
      {
        targetValue.Value = sourceValue.Value;
      }
      // Always returns null; the copy happens only when both sides are float properties.
      return null;
    }
        /// <summary>
        /// The _func_ helpers take the value first and an IDependenceTarget that none of them uses.
        /// </summary>
        public static float _func_Abs (float value, IDependenceTarget target)
        {
            return Math.Abs(value);
        }
        public static int _func_Int(float value, IDependenceTarget target)
        {
            // The cast truncates toward zero: 2.7f gives 2 and -2.7f gives -2.
            return (int)value;
        }
        public static float _func_Trunc(float value, IDependenceTarget target)
        {
            return (float) Math.Truncate(value);
        }
        public static float _func_Round(float value, IDependenceTarget target)
        {
            // Math.Round rounds halves to even, so 2.5f gives 2 and 3.5f gives 4.
            return (float)Math.Round(value);
        }
        public static float _func_Ceiling(float value, IDependenceTarget target)
        {
            return (float)Math.Ceiling(value);
        }
        public static float _func_Floor(float value, IDependenceTarget target)
        {
            return (float)Math.Floor(value);
        }
        public static float _func_Sqrt(float value, IDependenceTarget target)
        {
            // Negative input yields NaN.
            return (float)Math.Sqrt(value);
        }
        public static string _func_ToString(float value, IDependenceTarget target, string format)
        {
            // Uses the same derived-format path as _ToString but has no exception handler, so a
            // rejected format throws to the caller.
            return value.ToString(Util.AutoFloatFormat (value,format), nfi_us);
        }
        
        /// <summary>
        /// log4net logger named after the declaring type, found through reflection.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
