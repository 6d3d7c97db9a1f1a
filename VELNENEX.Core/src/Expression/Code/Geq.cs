/*
 * Greater-or-equal comparison node with an explicit result type; Create checks the operands for
 * compatibility, and Generate emits the base's output ahead of the comparison.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Geq : RelationalOperands
    {
        public Geq( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2, Type resultType )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Geq( op1, op2, resultType );

            // A null result means the operands could not be made compatible; no node is built.
            return null;
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenGeq( this );
        }
    }
}
