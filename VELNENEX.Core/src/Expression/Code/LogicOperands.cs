/*
 * Shared base for two-operand logical nodes; it adds no state, and its Generate only defers to the
 * two-operand base.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class LogicOperands : TwoOperands
    {
        protected LogicOperands( CodeBase op1, CodeBase op2 ) : base( op1, op2 )
        {
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
        }
    }
}
