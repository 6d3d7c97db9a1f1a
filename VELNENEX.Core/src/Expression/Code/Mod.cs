/*
 * Remainder node over two arithmetic operands; Create checks operand compatibility before
 * construction.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Mod : ArithmeticOperands
    {
        protected Mod( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2 )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Mod(op1, op2);
            // Incompatible operands yield null instead of a node, so callers must test for it.
            return null;
        }
        public override void Generate( ICodeGenerator generator )
        {
            // The base's output is emitted before the remainder instruction.
            base.Generate( generator );
            generator.GenMod( this );
        }
    }
}
