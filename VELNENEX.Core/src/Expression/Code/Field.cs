namespace VELNENEX.Core.Expression.Code
{
    /// <summary> value of field F of the subject object; Scope is the class the field is read from </summary>
    public class Field : Member
    {
        public ComplexField F;
        public Types.Type Scope;

        public Field(CodeBase subject, ComplexField field) : base(subject, field._FieldType)
        {
            F = field;
            Scope = subject != null ? subject.ResultType : null;
        }

        public override void Generate(ICodeGenerator generator)
        {
            base.Generate(generator);
            generator.GenField(this);
        }
    }
}
