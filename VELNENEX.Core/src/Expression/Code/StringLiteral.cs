/*
 * Constant string node; it has no operands, so Generate emits nothing before passing itself to
 * GenStringLiteral.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class StringLiteral : Literal<string>
    {
        public string Value;

        public StringLiteral(Types.Type type, string value) : base(type)
        {
            Value = value;
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenStringLiteral(this);
        }
    }
}
