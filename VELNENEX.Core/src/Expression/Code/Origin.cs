/*
 * Operand-less node of the given type; it passes null as its single operand, so generation only
 * emits the origin instruction after the base's output.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Origin : SingleOperand
    {
        public Origin( Type resultType ) : base( resultType, null )
        {
        }


        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenOrigin( this );
        }
    }
}
