/*
 * Exclusive-or node derived from the arithmetic operand base; Create checks both operands for
 * compatibility before construction.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Xor : ArithmeticOperands
    {
        protected Xor( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2 )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Xor(op1, op2);
            // Incompatible operands give null rather than a node, so callers must test the result.
            return null;
        }
        public override void Generate( ICodeGenerator generator )
        {
            // The base's output precedes the exclusive-or instruction.
            base.Generate( generator );
            generator.GenXor( this );
        }
    }
}
