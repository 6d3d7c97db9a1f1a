namespace VELNENEX.Core.Expression.Code
{
    /// <summary> constant of the given repository type </summary>
    public abstract class Literal<T> : CodeBase
    {
        protected Literal(Types.Type type) : base(type)
        {
        }

        public override bool IsConst
        {
            get { return true; }
        }
    }
}
