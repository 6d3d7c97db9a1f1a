/*
 * Base for comparison nodes; unlike the arithmetic and logic bases, it takes an explicit result
 * type and passes it to the two-operand base.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class RelationalOperands : TwoOperands
    {
        public RelationalOperands( CodeBase op1, CodeBase op2, Type resultType ) : base( op1, op2, resultType )
        {
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
        }
    }
}
