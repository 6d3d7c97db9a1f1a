/*
 * Base for arithmetic binary nodes; the protected constructor leaves construction to subclasses
 * such as Add.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class ArithmeticOperands : TwoOperands
    {
        protected ArithmeticOperands(CodeBase op1, CodeBase op2)
            : base(op1, op2)
        {
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
        }
    }
}
