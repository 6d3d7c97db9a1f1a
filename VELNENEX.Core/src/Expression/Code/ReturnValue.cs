namespace VELNENEX.Core.Expression.Code
{
    /// <summary> turns the operand's object into its ObjectID when the result is an object </summary>
    public class ReturnValue : SingleOperand
    {
        protected ReturnValue(CodeBase op) : base(op.ResultType, op)
        {
        }

        public static CodeBase Create(CodeBase op)
        {
            if (op == null)
                return null;
            return new ReturnValue(op);
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenReturnValue(this);
        }
    }
}
