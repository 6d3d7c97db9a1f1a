namespace VELNENEX.Core.Expression.Code
{
    /// <summary> unary not x; the result has the type of the operand </summary>
    public class Not : SingleOperand
    {
        protected Not(CodeBase op) : base(op.ResultType, op)
        {
        }

        public static CodeBase Create(CodeBase op)
        {
            if (op == null)
                return null;
            return new Not(op);
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenNot(this);
        }
    }
}
