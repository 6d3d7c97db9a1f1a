/*
 * Handles System.Drawing.Color properties. XML text holds eight hex digits in AARRGGBB order, and
 * an empty colour is written as no text. Binary streams hold the 32-bit ARGB integer, and copies
 * assign the value directly. The class is marked obsolete, pointing to the presentation colour
 * type.
 */
using System;
using System.Collections.Generic;

using System.IO;


using System.Drawing;

using Tools.General;
using Tools.General.IO;

using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
    [Obsolete("Use VELNENEX.Presentation.Types.Color instead")]
    public class OBSOLETE_Color : Type
    {
        public OBSOLETE_Color(IComplexProperty parent) : base(parent, typeof(Color)) { }

        // IsPrimitive methods
        public override bool IsPrimitive() { return true; }

        // IsEmpty methods
        public override bool IsEmpty(IPropertyBase prop)
        {
            // A non-colour property counts as empty. Color.IsEmpty is true only for Color.Empty,
            // not for transparent black.
            IValueProperty<Color> value=prop as IValueProperty<Color>;

            if(value!=null)
            {
                return value.Value.IsEmpty;
            }

            return true;
        }

        // _Import, _RemoteImport, _ImportOA methods

        public override bool _Import(IPropertyBase target, ImportContext context)
        {
            IValueProperty<Color> value=target as IValueProperty<Color>;

            if(value!=null)
            {
                // hex string in AARRGGBB order
                string str_color=context.Reader.ReadContentAsString();

                // No text means the colour was exported as empty.
                if(str_color.Length==0)
                {
                    value._Value=Color.Empty;
                    return context.Reader.EOF;
                }

                // Each pair of hex digits is one channel. Example: "FF336699" gives A=255, R=51,
                // G=102, B=153.
                byte A=byte.Parse(str_color.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
                byte R=byte.Parse(str_color.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
                byte G=byte.Parse(str_color.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
                byte B=byte.Parse(str_color.Substring(6,2), System.Globalization.NumberStyles.HexNumber);

                Color converted_color=Color.FromArgb(A, R, G, B);

                string fieldName;
                ComplexField f;
                // The field name is looked up only for the console line below; an unknown field ID
                // shows as "???".
                if(target._This._ComplexType._FieldIDTable.TryGetValue(value._TopField, out f))
                    fieldName=f.Name;
                else
                    fieldName="???";
                // Writes a trace line to standard output for every colour imported.
                Console.WriteLine("IMPORT Color -- Class: {0}  Field: {1}  Color: {2} : {3}", target._This._ComplexType.Name, fieldName, converted_color.ToString(), str_color);

                value._Value=converted_color;
            }

            return context.Reader.EOF;
        }
        public override bool _RemoteImport(ImportContext context, VELNENEX.Core.Modification.Detail detailHead, VELNENEX.Core.Modification.Detail detail)
        {
            int num_read;
            byte[] buffer=new byte[6];
            // Decodes up to six bytes of BinHex text; only the first four are used.
            num_read=context.Reader.ReadContentAsBinHex(buffer, 0, 6);
            int R=buffer[0];
            int G=buffer[1];
            int B=buffer[2];
            int A=buffer[3];
            Color converted_color=Color.FromArgb(R, G, B, A);
            // The modification carries the BitConverter bytes of the 32-bit ARGB value, the same
            // integer that _Serialize writes.
            context.Repository.PushModification(new ValueChanged(detailHead, BitConverter.GetBytes(converted_color.ToArgb())));

            return context.Reader.EOF;
        }

        public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
        {
            IValueProperty<Color> value=target as IValueProperty<Color>;

            Color color;
            // Parsing is done by the context. The value is set, and true returned, only when the
            // target holds colours and parsing succeeded.
            if(value!=null && context._ImportColor(followers, out color))
            {
                value.Value=color;
                return true;
            }
            else
            {
                return false;
            }
        }

        // _Reorganize method

        public override void _Reorganize(ReorganisationContext context, IPropertyBase prop)
        {
            ;
        }

        // _Serialize and _Deserialize methods

        public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            IValueProperty<Color> value=prop as IValueProperty<Color>;

            if(value!=null)
            {
                // ToArgb packs alpha, red, green and blue into one int, with alpha in the top
                // byte.
                output.Write(value.Value.ToArgb());
            }
            else
            {
                // A non-colour property still writes an int, so the stream layout stays fixed.
                output.Write(Color.Empty.ToArgb());
            }
        }

        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            IValueProperty<Color> value=target as IValueProperty<Color>;

            if(value!=null)
            {
                // Color.FromArgb(int) unpacks the same layout, with alpha in the top byte.
                value._Value=Color.FromArgb(input.ReadInt32());
            }
            else
            {
                // Unlike the other methods, which skip a non-colour target, this one throws.
                throw new Exception("Target is NULL");
            }
        }

        // _LocalCopy method

        public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase /* src */ source, IRepository dstRepository, IPropertyBase target)
        {
            IValueProperty<Color> srcValueProperty, dstValueProperty;

            srcValueProperty=source as IValueProperty<Color>;
            dstValueProperty=target as IValueProperty<Color>;
            // Copies only when both sides hold colours; Color is a struct, so the value itself is
            // copied.
            if(srcValueProperty!=null && dstValueProperty!=null)
            {
                // Copy "Value"
                dstValueProperty.Value=srcValueProperty.Value;
            }

            return null;
        }

        // _Export const method

        public override void _Export(IExportContext context, IPropertyBase /* src */ prop)
        {
            IValueProperty<Color> color;

            color=prop as IValueProperty<Color>;
            if(color!=null )
            {
                // An empty colour writes no text, which _Import reads back as an empty colour.
                if(!color.Value.IsEmpty)
                {
                    // X8 prints the int as eight hex digits, negative values included. Example:
                    // opaque red, whose ToArgb is 0xFFFF0000, is written "FFFF0000".
                    context.Writer.WriteValue(color.Value.ToArgb().ToString("X8"));
                }
            }
        }
    }
}
