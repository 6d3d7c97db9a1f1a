namespace VELNENEX.Core.Expression.Code
{
    /// <summary> emits the operand and returns it from the generated method </summary>
    public class Return : SingleOperand
    {
        protected Return(CodeBase op) : base(op.ResultType, op)
        {
        }

        public static CodeBase Create(CodeBase op)
        {
            if (op == null)
                return null;
            return new Return(op);
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenReturn(this);
        }
    }
}
