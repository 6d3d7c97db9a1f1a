/*
 * Multiplication node over two arithmetic operands, built only by Create once the operands are
 * made compatible.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Mul : ArithmeticOperands
    {
        protected Mul( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2 )
        {
            // The operands are passed by ref, so the product may use replacements produced by this
            // check.
            if (MakeCompatible( ref op1, ref op2 ))
                return new Mul(op1, op2);
            return null;
        }
        public override void Generate( ICodeGenerator generator )
        {
            // The base's output precedes the multiplication instruction.
            base.Generate( generator );
            generator.GenMul( this );
        }
    }
}
