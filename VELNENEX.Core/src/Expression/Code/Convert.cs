/*
 * Represents converting one operand to a given result type; the operand's code is emitted first,
 * then the conversion itself.
 */
using VELNENEX.Core.Types;


namespace VELNENEX.Core.Expression.Code
{
    public class Convert : SingleOperand
    {
        public Convert( Type resultType, CodeBase op ) : base( resultType, op )
        {
        }

        public override bool IsConst
        {
            get
            {
                // With no operand there is nothing to fold, so the node is not constant.
                if ( Op == null ) return false;
                return Op.IsConst;
            }
        }

        public override void Generate( ICodeGenerator generator )
        {
            base.Generate( generator );
            generator.GenConvert( this );
        }
    }
}
