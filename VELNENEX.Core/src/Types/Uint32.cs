/*
 * Handles unsigned 32-bit values, binding to uint. Serialization writes the value with
 * BinaryWriter and deserialization reads it back with ReadUInt32, so both sides must agree on the
 * width. Deserialization either assigns silently or goes through SetValue with the context's
 * notification and modification flags. Local copy assigns in place, and OA import reads an integer
 * and stores its magnitude.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.Types;
using VELNENEX.Core;

namespace VELNENEX.Core.Types
{
    public class UInt32 : Type
    {
        public UInt32(IComplexProperty parent)
            : base(parent, typeof(uint))
        {

        }

        public override bool IsPrimitive()
        {
            return true;
        }

        #region reorganizing...

        /// <summary>
        /// Overrides the base error log with a no-op, because a plain number has nothing to
        /// reorganize.
        /// </summary>
        public override void _Reorganize(ReorganisationContext context, IPropertyBase prop)
        {
        }

        #endregion
        #region Serialization / Deserialization / Cloning....
        public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            var x = prop as IValueProperty<uint>;
            if (x != null)
            {
                // BinaryWriter writes a uint as four little-endian bytes, matching ReadUInt32
                // below.
                output.Write(x.Value);
            }
        }

        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            var x = target as IValueProperty<uint>;
            if (x != null)
            {
                var val = input.ReadUInt32();
                // Silent mode sets _Value directly, skipping change notification and modification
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
            var x = source as IValueProperty<uint>;
            var y = target as IValueProperty<uint>;
            if (x != null && y != null)
                y.Value = x.Value;
            // The copy happens in place on target, so nothing new is returned.
            return null;
        }
        #endregion

        #region Import ....

        public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<VELNENEX.Core.ImportOAContext.ImportSymbol> followers)
        {
            IValueProperty<uint> val = target as IValueProperty<uint>;
            int value;
            // Returns false when the target is not a uint property or no integer was read, leaving
            // the target unchanged.
            if (val == null || !context._ImportInteger(followers, out value))
                return false;
            // A negative input is stored as its magnitude, so -5 becomes 5; int.MinValue makes
            // Math.Abs throw OverflowException.
            val.Value = (uint)Math.Abs(value);
            return true;
        }

        #endregion

    }
}
