namespace VELNENEX.Core.Expression.Code
{
    /// <summary> unary -x; the result has the type of the operand </summary>
    public class Neg : SingleOperand
    {
        protected Neg(CodeBase op) : base(op.ResultType, op)
        {
        }

        public static CodeBase Create(CodeBase op)
        {
            if (op == null)
                return null;
            return new Neg(op);
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenNeg(this);
        }
    }
}
