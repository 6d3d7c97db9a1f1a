/*
 * Addition node, built only through Create and emitted after the base generation step.
 */
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Expression.Code
{
    public class Add : ArithmeticOperands
    {
        protected Add(CodeBase op1, CodeBase op2)
            : base(op1, op2)
        {
        }

        public static CodeBase Create(CodeBase op1, CodeBase op2)
        {
            // Operands pass by ref, so the node keeps whatever MakeCompatible leaves; false yields
            // null.
            if (MakeCompatible(ref op1, ref op2))
                return new Add(op1, op2);

            return null;
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenAdd(this);
        }
    }
}
