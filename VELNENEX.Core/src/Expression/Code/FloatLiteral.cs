/*
 * Constant float node; with Float as its type (rank 3), MakeCompatible against an Int64 operand
 * (rank 2) wraps that operand in Convert.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class FloatLiteral : Literal<float>
    {
        public float Value;

        public FloatLiteral(Types.Type type, float value) : base(type)
        {
            Value = value;
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenFloatLiteral(this);
        }
    }
}
