/*
 * Strict less-than comparison node with an explicit result type, built by Create after its two
 * operands pass the compatibility check.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Lss : RelationalOperands
    {
        public Lss( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2, Type resultType )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Lss( op1, op2, resultType );

            return null;
        }

        /// <summary>
        /// The base's output precedes the less-than instruction that the generator emits next.
        /// </summary>
        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenLss( this );
        }
    }
}
