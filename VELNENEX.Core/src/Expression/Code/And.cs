/*
 * Logical AND node, built only through Create and emitted after the base generation step.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class And : LogicOperands
    {
        protected And(CodeBase op1, CodeBase op2)
            : base(op1, op2)
        {
        }

        public static CodeBase Create(CodeBase op1, CodeBase op2)
        {
            // Returns null instead of a node when MakeCompatible rejects the possibly adjusted
            // operands.
            if (MakeCompatible(ref op1, ref op2))
                return new And(op1, op2);

            return null;
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenAnd(this);
        }
    }
}
