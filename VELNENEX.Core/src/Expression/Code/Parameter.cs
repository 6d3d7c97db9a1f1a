namespace VELNENEX.Core.Expression.Code
{
    /// <summary> formal parameter of a function; it is loaded from the method arguments, not from the subject </summary>
    public class Parameter : CodeBase
    {
        public Types.Parameter Param;

        protected Parameter(Types.Parameter param) : base(param._ParameterType)
        {
            Param = param;
        }

        public static CodeBase Create(CodeBase subject, Types.Parameter param)
        {
            return new Parameter(param);
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenParameter(this);
        }
    }
}
