/*
 * Operand-less node of the given type with a null operand; generation emits the this instruction
 * after whatever the base produces.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class This : SingleOperand
    {
        public This( Type resultType ) : base( resultType, null )
        {
        }


        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenThis( this );
        }
    }
}
