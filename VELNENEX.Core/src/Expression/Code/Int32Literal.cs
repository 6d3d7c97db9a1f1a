/*
 * Constant int node; the repository type is passed in by the caller, and Value is handed unchanged
 * to GenInt32Literal.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class Int32Literal : Literal<int>
    {
        public int Value;

        public Int32Literal(Types.Type type, int value) : base(type)
        {
            Value = value;
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenInt32Literal(this);
        }
    }
}
