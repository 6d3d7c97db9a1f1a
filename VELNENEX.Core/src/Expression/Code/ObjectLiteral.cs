/*
 * Constant ObjectID node; unlike ObjectReference, its constructor accepts any repository type, not
 * only a ComplexType, and Generate passes it to GenObjectLiteral.
 */
namespace VELNENEX.Core.Expression.Code
{
    public class ObjectLiteral : Literal<ObjectID>
    {
        public ObjectID Value;

        public ObjectLiteral(Types.Type type, ObjectID value) : base(type)
        {
            Value = value;
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenObjectLiteral(this);
        }
    }
}
