namespace VELNENEX.Core.Expression.Code
{
    /// <summary> node with at most one operand, which is emitted before the node's own operation </summary>
    public class SingleOperand : CodeBase
    {
        public CodeBase Op;

        public SingleOperand(Types.Type resultType, CodeBase op) : base(resultType)
        {
            Op = op;
        }

        public override bool IsConst
        {
            get { return Op != null && Op.IsConst; }
        }

        public override void Generate(ICodeGenerator generator)
        {
            if (Op != null)
                Op.Generate(generator);
        }
    }
}
