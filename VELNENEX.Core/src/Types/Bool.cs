/*
 * Handles bool-valued properties: the text "true" or "false" in XML, and one byte in binary
 * streams and in remote modifications. For display it uses "yes" and "no" or a format supplied by
 * the caller. Copies between properties assign the value directly, and a non-bool property is
 * treated as false or skipped, depending on the method.
 */
using System;
using System.Collections.Generic;

using System.IO;


using Tools.General;
using Tools.General.IO;

using VELNENEX.Core.Modification;

using log4net;

namespace VELNENEX.Core.Types
{
    public class Bool : VELNENEX.Core.Types.Type
    {
        public Bool(IComplexProperty parent) : base(parent, typeof(bool)) { }

        // IsPrimitive methods
        public override bool IsPrimitive() { return true; }

        // IsEmpty methods
        public override bool IsEmpty(IPropertyBase prop)
        {
            IValueProperty<bool> value=prop as IValueProperty<bool>;
            // A missing or non-bool property counts as empty, and so does false.
            return value==null || value.Value==false;
        }

        // _ToString methods
        public override string _ToString(IPropertyBase prop)
        {
            IValueProperty<bool> b=prop as IValueProperty<bool>;
            if(b!=null)
            {
                if(b.Value)
                    return "yes";
                else
                    return "no";
            }
            else
                return "<Bool._ToString(1)>";
        }
        public override string _ToString(IPropertyBase prop, string format, bool blankwhenzero)
        {
            // in this method format is something like "no|yes".
            if(format!=null)
            {
                // Splits a format such as "off|on" into the false and true texts, so true gives
                // "on". With a single part such as "off", true falls back to "yes"; an empty
                // format gives an empty text for false.
                string[] formats=format.Split(new []{'|'});
                IValueProperty<bool> b=prop as IValueProperty<bool>;
                if(b!=null)
                {
                    if(b.Value)
                    {
                        if(formats.Length>1)
                            return formats[1];
                        else
                            return "yes";
                    }
                    else
                    {
                        if(formats.Length>0)
                            return formats[0];
                        else
                            return "no";
                    }
                }
                else
                    return "<Bool._ToString(2)>";
            }
            else
                return _ToString(prop);
        }

        // _Export method

        public override void _Export(IExportContext context, IPropertyBase /* src */ prop)
        {
            IValueProperty<bool> b=prop as IValueProperty<bool>;

            // write in lower case ("True" to "true").
            context.Writer.WriteValue(b.Value.ToString().ToLower());
        }

        // _Import, _RemoteImport, _ImportMDB and _ImportOA methods

        public override bool _Import(IPropertyBase target, ImportContext context)
        {
            IValueProperty<bool> b=target as IValueProperty<bool>;

            try {
                // ReadContentAsBoolean accepts the XML Schema forms "true", "false", "1" and "0";
                // anything else throws and is reported through context.Error.
                if( b!=null) b._Value=context.Reader.ReadContentAsBoolean();
            } catch(Exception) {
                context.Error("Error reading bool, set to false");
                b._Value=false;
            }

            // Returns whether the reader has reached the end of the document.
            return context.Reader.EOF;
        }
        public override bool _RemoteImport(ImportContext context, VELNENEX.Core.Modification.Detail detailHead, VELNENEX.Core.Modification.Detail detail)
        {
            bool val=context.Reader.ReadContentAsBoolean();
            // BitConverter.GetBytes(bool) gives one byte, 1 for true and 0 for false, the same
            // size that _Serialize writes.
            context.Repository.PushModification(new ValueChanged(detailHead, BitConverter.GetBytes(val)));

            return context.Reader.EOF;
        }
        public override bool _ImportMDB(IPropertyBase target, string mdbfieldname, ImportMDBContext context)
        {
            IValueProperty<bool > b=target as IValueProperty<bool >;
            if(b!=null)
            {
                b.Value=context.GetBoolean(mdbfieldname);
            }
            // Returns true even when the target is not a bool property, in which case nothing is
            // set.
            return true;
        }
        public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
        {
            IValueProperty<bool> b=target as IValueProperty<bool>;
            bool value;
            if(b!=null && context._ImportBoolean(followers, out value))
            {
                b.Value=value;
                return true;
            }
            else
                return false;
        }

        // _Reorganize method

        public override void _Reorganize(ReorganisationContext context, IPropertyBase prop)
        {
            ;
        }

        // _Serialize and _Deserialize methods

        public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            IValueProperty<bool> value=prop as IValueProperty<bool>;
            if(value!=null)
            {
                // BinaryWriter stores a bool as one byte.
                output.Write(value.Value);
            }
            else
            {
                // A non-bool property still writes false, so the stream keeps one byte for this
                // field.
                output.Write(false);
            }
        }
        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            IValueProperty<bool> value=target as IValueProperty<bool>;
            if(value!=null)
            {
                bool val=input.ReadBoolean();
                // Silent mode sets the value directly; otherwise SetValue gets the context's flags
                // for change notification and for pushing a modification.
                if (context.Silent)
                {
                    value._Value = val;
                }
                else
                {
                    value.SetValue(val, context.NotifyValueChanged, context.PushModification);
                }
            }
        }

        // _LocalCopy method

        public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase /* src */ source, IRepository dstRepository, IPropertyBase target)
        {
            IValueProperty<bool> srcValueProperty, dstValueProperty;

            srcValueProperty=source as IValueProperty<bool>;
            dstValueProperty=target as IValueProperty<bool>;
            // Copies only when both sides are bool properties.
            if(srcValueProperty!=null && dstValueProperty!=null)
            {
                // Copy "Value"
                dstValueProperty.Value=srcValueProperty.Value;
            }

            return null;
        }

        public static string _func_ToString(bool value, IDependenceTarget target)
        {
            // Gives "True" or "False", not the yes and no of _ToString.
            return value.ToString();
        }
    }
}
