/*
 * Strict greater-than comparison node with an explicit result type, built by Create once its two
 * operands pass the compatibility check.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Gtr : RelationalOperands
    {
        public Gtr( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public static CodeBase Create( CodeBase op1, CodeBase op2, Type resultType )
        {
            if (MakeCompatible( ref op1, ref op2 ))
                return new Gtr( op1, op2, resultType );

            return null;
        }

        /// <summary>
        /// The base's output comes first, so the greater-than instruction is generated after it.
        /// </summary>
        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenGtr( this );
        }
    }
}
