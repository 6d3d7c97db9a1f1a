/*
 * Logical-or node over two operands, built through Create after the compatibility check on both
 * operands.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Or : LogicOperands
    {
        protected Or( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2 )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Or(op1, op2);
            // Returns null when the operands cannot be made compatible.
            return null;
        }
        public override void Generate( ICodeGenerator generator )
        {
            // The base's output comes before the or instruction.
            base.Generate( generator );
            generator.GenOr( this );
        }
    }
}
