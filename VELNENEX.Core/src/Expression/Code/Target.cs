/*
 * Operand-less node of the given type, built with a null operand; its generation emits the target
 * instruction after the base's output.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Target : SingleOperand
    {
        public Target( Type resultType ) : base( resultType, null )
        {
        }


        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenTarget( this );
        }
    }
}
