namespace VELNENEX.Core.Expression.Code
{
    /// <summary> if Condition then Then else Else; the generator emits the three parts itself </summary>
    public class Conditional : CodeBase
    {
        public CodeBase Condition;
        public CodeBase Then;
        public CodeBase Else;

        protected Conditional(CodeBase condition, CodeBase then, CodeBase otherwise) : base(then.ResultType)
        {
            Condition = condition;
            Then = then;
            Else = otherwise;
        }

        /// <summary> null when a part is missing, the condition is no Bool or the branches have no common type </summary>
        public static CodeBase Create(CodeBase condition, CodeBase then, CodeBase otherwise)
        {
            if (condition == null || !(condition.ResultType is Types.Bool))
                return null;
            if (!TwoOperands.MakeCompatible(ref then, ref otherwise))
                return null;
            return new Conditional(condition, then, otherwise);
        }

        public override bool IsConst
        {
            get { return Condition.IsConst && Then.IsConst && Else.IsConst; }
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenConditional(this);
        }
    }
}
