namespace VELNENEX.Core.Expression.Code
{
    /// <summary> member access on a subject; the subject (an object) is emitted first </summary>
    public class Member : CodeBase
    {
        public CodeBase Subject;

        public Member(CodeBase subject, Types.Type resultType) : base(resultType)
        {
            Subject = subject;
        }

        public override void Generate(ICodeGenerator generator)
        {
            if (Subject != null)
                Subject.Generate(generator);
        }
    }
}
