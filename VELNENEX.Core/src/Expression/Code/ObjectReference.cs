namespace VELNENEX.Core.Expression.Code
{
    /// <summary> fixed reference to a stored object; the generator resolves Value to the object </summary>
    public class ObjectReference : CodeBase
    {
        public ObjectID Value;

        protected ObjectReference(Types.ComplexType type, ObjectID id) : base(type)
        {
            Value = id;
        }

        public static CodeBase Create(Types.ComplexType type, ObjectID id)
        {
            return new ObjectReference(type, id);
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenObjectReference(this);
        }
    }
}
