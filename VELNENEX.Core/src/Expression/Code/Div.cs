/*
 * Division node over two arithmetic operands; Create checks operand compatibility before building
 * it.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Div : ArithmeticOperands
    {
        protected Div( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2 )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Div(op1, op2);
            // Incompatible operands give null rather than an exception, so callers must check the
            // result.
            return null;
        }
        public override void Generate( ICodeGenerator generator )
        {
            // The base's output is emitted before the division instruction that follows.
            base.Generate( generator );
            generator.GenDiv( this );
        }
    }
}
