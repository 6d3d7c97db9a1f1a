namespace VELNENEX.Core.Expression.Code
{
    /// <summary> subject { Condition }: the elements of the subject container for which Condition holds </summary>
    public class Selection : Member
    {
        public CodeBase Condition;

        protected Selection(CodeBase subject) : base(subject, subject.ResultType)
        {
        }

        public static Selection Create(CodeBase subject)
        {
            if (subject == null || !(subject.ResultType is Types.Container))
                return null;
            return new Selection(subject);
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenSelection(this);
        }
    }
}
