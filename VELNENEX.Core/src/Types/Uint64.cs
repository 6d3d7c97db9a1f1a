/*
 * Handles unsigned 64-bit values, binding to ulong. Values are written and read as eight bytes.
 * Deserialization chooses between silent assignment and SetValue with the context's flags. Without
 * an OA import override, importing falls back to the base, which logs and returns false.
 */
using System;
using System.IO;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.Types;
using VELNENEX.Core;

namespace VELNENEX.Core.Types
{
    public class UInt64 : Type
    {
        public UInt64(IComplexProperty parent)
            : base(parent, typeof(ulong))
        {

        }

        public override bool IsPrimitive()
        {
            return true;
        }

        #region reorganizing...

        /// <summary>
        /// A no-op replaces the base error log.
        /// </summary>
        public override void _Reorganize(ReorganisationContext context, IPropertyBase prop)
        {

        }

        #endregion
        #region Serialization / Deserialization / Cloning....

        public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            var x = prop as IValueProperty<ulong>;
            if (x != null)
            {
                // BinaryWriter writes a ulong as eight little-endian bytes, matching ReadUInt64
                // below.
                output.Write(x.Value);
            }
        }

        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            var x = target as IValueProperty<ulong>;
            if (x != null)
            {
                var val = input.ReadUInt64();
                // Silent mode assigns _Value directly, skipping notification and modification
                // tracking.
                if (context.Silent)
                {
                    x._Value = val;
                }
                else
                {
                    x.SetValue(val, context.NotifyValueChanged, context.PushModification);

                }
            }
        }
        public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
        {
            var x = source as IValueProperty<ulong>;
            var y = target as IValueProperty<ulong>;
            if (x != null && y != null)
                y.Value = x.Value;
            // The copy is done in place on target; null is returned.
            return null;
        }
        #endregion
    }
}
