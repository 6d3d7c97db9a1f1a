/*
 * Constant double node; with Double as its type it has NumericRank 4, so MakeCompatible converts
 * any other numeric operand to it.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class DoubleLiteral : Literal<double>
    {
        public double Value;

        public DoubleLiteral(Types.Type type, double value) : base(type)
        {
            Value = value;
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenDoubleLiteral(this);
        }
    }
}
