namespace VELNENEX.Core.Expression.Code
{
    /// <summary> object named Name in the group of the subject (#Name) </summary>
    public class GroupMember : Member
    {
        public string Name;

        public GroupMember(CodeBase subject, Types.ComplexType resultType, string name) : base(subject, resultType)
        {
            Name = name;
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenGroupMember(this);
        }
    }
}
