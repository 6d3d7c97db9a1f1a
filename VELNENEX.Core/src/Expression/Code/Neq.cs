/*
 * Inequality comparison node with a caller-supplied result type; Create checks operand
 * compatibility, and Generate emits the base's code before the not-equal instruction.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Neq : RelationalOperands
    {
        public Neq( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2, Type resultType )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Neq( op1, op2, resultType );

            // Null means the operands could not be made compatible and no comparison node exists.
            return null;
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenNeq( this );
        }
    }
}
