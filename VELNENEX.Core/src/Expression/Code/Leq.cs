/*
 * Less-or-equal comparison node with a caller-chosen result type; Create checks operand
 * compatibility, and Generate emits the base's code before the comparison.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Leq : RelationalOperands
    {
        public Leq( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2, Type resultType )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Leq( op1, op2, resultType );

            // Null signals operands that could not be made compatible; callers must handle it.
            return null;
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenLeq( this );
        }
    }
}
