/*
 * Subtraction node over two arithmetic operands; Create checks the operands for compatibility
 * before construction.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Sub : ArithmeticOperands
    {
        protected Sub( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2 )
        {
            // Operand order is kept, which matters because subtraction is not commutative.
            if (MakeCompatible( ref op1, ref op2 ))
                return new Sub(op1, op2);
            // Null means the operands could not be made compatible.
            return null;
        }
        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenSub( this );
        }
    }
}
