/*
 * Equality comparison node carrying a caller-supplied result type; Create checks operand
 * compatibility, and Generate emits the base's code before the equality instruction.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Eql : RelationalOperands
    {
        public Eql( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2, Type resultType )
        {
            // Both operands are passed by ref, so the node may be built from operands replaced
            // during this check.
            if (MakeCompatible( ref op1, ref op2 ))
                return new Eql( op1, op2, resultType );

            return null;
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenEql( this );
        }
    }
}
