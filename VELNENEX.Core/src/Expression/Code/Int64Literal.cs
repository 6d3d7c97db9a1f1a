/*
 * Constant long node; typed Int64 it ranks 2, so MakeCompatible with an Int32 operand (rank 1)
 * converts the Int32 side.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class Int64Literal : Literal<long>
    {
        public long Value;

        public Int64Literal(Types.Type type, long value) : base(type)
        {
            Value = value;
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenInt64Literal(this);
        }
    }
}
