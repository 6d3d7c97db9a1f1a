/*
 * Type-conversion node wrapping one operand with a target type; Create guards against nulls, and
 * Generate emits the cast after base generation.
 */
using System;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Cast : SingleOperand
    {
        public Cast(Types.Type castType, CodeBase op)
            : base(castType, op)
        {
        }

        public static CodeBase Create(Types.Type castType, CodeBase op)
        {
            // A null target type or operand yields null instead of a node.
            if (op != null && castType != null)
            {
                return new Cast(castType, op);
            }
            else
            {
                return null;
            }
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenCast(this);
        }
    }
}
